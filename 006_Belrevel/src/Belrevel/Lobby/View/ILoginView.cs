namespace Belrevel.Lobby.View
{
    /// <summary>
    /// Marks a sign-in window, so SessionData can keep the one that is open.
    /// </summary>
    public interface ILoginView
    {
    }
}
