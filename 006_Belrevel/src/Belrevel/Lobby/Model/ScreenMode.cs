/*
 * Screen size modes; FullScreen is implicitly 0, so it is the default value.
 */
namespace Belrevel.Lobby.Model
{
    public enum ScreenMode
    {
        FullScreen,
        Small,
        Medium,
        Maximize
    }
}
