namespace Belrevel.Lobby.View
{
    /// <summary>
    /// The lobby that the AlroTo sign-in opens: the same main window, whose images the AlroTo
    /// publisher shares with Joker (LobbyViewModel.PublisherImagePath).
    /// </summary>
    public class AlroToMainWindow : LobbyMainWindow
    {
    }
}
