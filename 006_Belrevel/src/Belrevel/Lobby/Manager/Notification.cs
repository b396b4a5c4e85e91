using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Belrevel.Lobby.Manager
{
    /// <summary>
    /// One ticker line: a text block and the storyboard that flies it across the announcement bar.
    /// NotificationManager sets Anim's From, To and Duration before each Begin.
    /// </summary>
    class Notification
    {
        public Storyboard SBFly { get; private set; }
        public TextBlock TextBlock { get; private set; }
        public DoubleAnimation Anim { get; private set; }

        public Notification(Storyboard sbFly, TextBlock textBlock)
        {
            SBFly = sbFly;
            TextBlock = textBlock;
            Anim = sbFly.Children[0] as DoubleAnimation;
            // The storyboard is begun without a containing element, so its target is set here.
            Storyboard.SetTarget(sbFly, textBlock);
        }

        public void Reset()
        {
            SBFly.Stop();
            TextBlock.Text = string.Empty;
        }
    }
}
