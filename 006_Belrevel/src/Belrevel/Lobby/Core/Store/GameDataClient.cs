/*
 * Builds the game list by decrypting lobby data obtained through ILobbyDataService. The
 * constructor resolves that service from the common service locator, so it must be registered
 * before this client is created. Decryption uses a passphrase of the lower-cased username and
 * session ocode joined by a colon, plus the session hash. The UTF-8 plaintext is deserialized as
 * LobbySettingResponse. The client also reads a person's game setting and posts point updates
 * directly to the web API.
 */
using Newtonsoft.Json;
using RestSharp;
using Encryptions = extractor.EncryptionUtilities;
using Belrevel.Lobby.Helpers;
using Belrevel.Lobby.Model;
using System;
using System.Collections.Generic;
using System.Text;

namespace Belrevel.Lobby.Core.Store
{
    public class GameDataClient : WebApiBaseClient, IGameDataService
    {
        private readonly ILobbyDataService lobbyDataService;
        private static object lockObj = new object();
        public GameDataClient(string baseUrl) : base(baseUrl)
        {
            this.lobbyDataService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILobbyDataService>();
        }

        public List<GameInfo> UpdateGameData()
        {
            // This requests data for the locally saved version number. When the data service
            // returns null, as it does for a 304 Not Modified reply, this method returns null
            // instead of a list.
            var lobbyData = lobbyDataService.GetLobbyDataByVersion(RegistryHelper.GetCurrentVersionNumber(SessionData.AccountModel.Username));
            if (lobbyData != null)
            {
                // Example: username "User1" and ocode "AB12" give the passphrase "user1:ab12".
                var passphrase = $"{lobbyData.Username.ToLower()}:{lobbyData.SessionOCode.ToLower()}";
                var json = Encoding.UTF8.GetString(Encryptions.Decrypt(passphrase, lobbyData.SessionHash, lobbyData.Data));
                var model = JsonConvert.DeserializeObject<LobbySettingResponse>(json);
                return model.Game;
            }
            return null;
        }

        public List<GameInfo> GetListOfGames()
        {
            try
            {
                // GetLobbyData serves the local cache when its version matches and otherwise
                // downloads with version 0, so this path expects data back rather than null.
                var lobbyData = lobbyDataService.GetLobbyData();
                var passphrase = $"{lobbyData.Username.ToLower()}:{lobbyData.SessionOCode.ToLower()}";
                var json = Encoding.UTF8.GetString(Encryptions.Decrypt(passphrase, lobbyData.SessionHash, lobbyData.Data));
                var model = JsonConvert.DeserializeObject<LobbySettingResponse>(json);
                return model.Game;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The same games, as the GameListModel the JJ88 window reads.
        /// </summary>
        public GameListModel GetListOfGames(AccountModel account)
        {
            return new GameListModel { Game = GetListOfGames() };
        }

        public string GetGameSetting(string sessionOCode, string gameCode)
        {
            var restRequest = new RestRequest($"game-data/setting/game-person", Method.GET);
            restRequest.RegisterHeader();
            restRequest.AddParameter("SessionOCode", sessionOCode);
            restRequest.AddParameter("GameCode", gameCode);
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            // The setting is returned as the raw response body, without deserialization.
            return response.Content;
        }

        public void SendPointUpdate(string username, double point)
        {
            var restRequest = new RestRequest($"store/balance/{username}", Method.POST);
            restRequest.RegisterHeaderPOST();
            // The point value is sent as a POST parameter named value.
            restRequest.AddParameter("value", point);
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
        }
    }
}
