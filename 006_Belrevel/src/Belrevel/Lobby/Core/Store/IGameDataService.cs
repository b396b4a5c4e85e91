/*
 * Loads the game list and per-game settings and reports a user's points.
 */
using Belrevel.Lobby.Model;
using System.Collections.Generic;

namespace Belrevel.Lobby.Core.Store
{
    public interface IGameDataService
    {
        List<GameInfo> UpdateGameData();
        string GetGameSetting(string sessionOCode, string gameCode);
        List<GameInfo> GetListOfGames();
        /// <summary>
        /// This overload takes the account and returns a GameListModel instead of a plain list.
        /// </summary>
        GameListModel GetListOfGames(AccountModel account);

        void SendPointUpdate(string username, double point);
    }
}
