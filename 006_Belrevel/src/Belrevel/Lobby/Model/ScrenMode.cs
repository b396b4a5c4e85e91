/*
 * Names the four window display modes for the lobby.
 */
namespace Belrevel.Lobby.Model
{
    public enum ScrenMode
    {
        FullScreen,
        Small,
        Medium,
        Maximize
    }
}
