/*
 * Sound categories; the members take implicit values 0 through 3 in declaration order.
 */
namespace Belrevel.Lobby.View
{
    public enum VolumeType
    {
        SelectGame,
        SelectMenu,
        Login,
        ButtonClick
    }
}
