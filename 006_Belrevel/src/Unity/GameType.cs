/// <summary>
/// The local player's role, stored in LobbyHandler.playerType: hosting or joining.
/// </summary>
public enum GameType
{
    Host,
    Client
}
