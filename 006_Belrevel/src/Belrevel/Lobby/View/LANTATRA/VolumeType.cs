/*
 * Names four lobby sound cases: game or menu selection, login, button click.
 */
namespace Belrevel.Lobby.View.LANTATRA
{
    public enum VolumeType
    {
        SelectGame,
        SelectMenu,
        Login,
        ButtonClick
    }
}
