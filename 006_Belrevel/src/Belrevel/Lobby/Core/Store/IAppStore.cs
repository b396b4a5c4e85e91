/*
 * Reports whether a named app at a given version needs updating.
 */
namespace Belrevel.Lobby.Core.Store
{
    public interface IAppStore
    {
        bool NeedToUpdate(string app, string version);
    }
}
