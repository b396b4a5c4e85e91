/*
 * Fetches lobby data, either the current data or the data for a given numeric version.
 */
using Belrevel.Lobby.Model;

namespace Belrevel.Lobby.Core.Store
{
    public interface ILobbyDataService
    {
        LobbyDataModel GetLobbyData();
        LobbyDataModel GetLobbyDataByVersion(long version);
    }
}
