namespace Belrevel.Lobby.View
{
    /// <summary>
    /// Marks a panel that the main lobby window hosts.
    /// </summary>
    public interface IUserControl
    {
    }
}
