using System.Windows.Controls;

namespace Belrevel.Lobby.View
{
    /// <summary>
    /// Interaction logic for CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        /// <summary>
        /// Holds no logic; the scale and rotate transforms are named in XAML so they can be
        /// animated from outside.
        /// </summary>
        public CircularProgressBar()
        {
            InitializeComponent();
        }
    }
}
