/*
 * Names the three popup kinds: confirm, warning and countdown.
 */
namespace Belrevel.Lobby
{
    public enum PopupType
    {
        Confirm,
        Warning,
        Countdown
    }
}
