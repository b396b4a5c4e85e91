/*
 * Fetches the lobby's encrypted game data and keeps one copy on disk for each user and version.
 * GetLobbyData returns the cached file when the account's VersionNumber equals the version saved
 * in the registry; otherwise it downloads with version 0. GetLobbyDataByVersion downloads from the
 * account's GameDataURL, optionally through a forwarding base URL. When the reply carries a
 * VersionNumber header, it saves that version to the registry and writes the cache file. The file
 * holds an encrypted ocode and username pair, the session hash and the data, separated by "::".
 */
using RestSharp;
using EncryptionUtilities = extractor.EncryptionUtilities;
using Belrevel.Lobby.Helpers;
using Belrevel.Lobby.Model;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;

namespace Belrevel.Lobby.Core.Store
{
    public class LobbyDataService : WebApiBaseClient, ILobbyDataService
    {
        public LobbyDataService(string baseUrl) : base(baseUrl)
        {

        }

        public LobbyDataModel GetLobbyData()
        {
            var lobbyData = new LobbyDataModel();
            var newVersion = SessionData.AccountModel.VersionNumber;
            var currentVersion = RegistryHelper.GetCurrentVersionNumber(SessionData.AccountModel.Username);
            if (newVersion == currentVersion)
            {
                lobbyData = GetCachedLobbyData();
                if (lobbyData != null)
                {
                    return lobbyData;
                }
            }
            // Both a version mismatch and an unreadable cache fall through to a download with
            // version 0.
            return GetLobbyDataByVersion(0);
        }

        public LobbyDataModel GetLobbyDataByVersion(long version)
        {
            var lobbyData = new LobbyDataModel();
            // The options are appended with &, so GameDataURL is expected to end in a query
            // string. For example, publisher "ABC" and version 7 add
            // &json=true&type=abc&versionnumber=7.
            var restUrl = $"{SessionData.AccountModel.GameDataURL}&json=true&type={Setting.Publisher.ToLower()}&versionnumber={version}";
            if (!string.IsNullOrEmpty(Setting.CustomAPIBaseURL))
            {
                // The whole target URL is URL-encoded into a single url query value on the
                // forwarding endpoint, so its own ? and & do not split the outer query.
                var encodedUrl = HttpUtility.UrlEncode(restUrl);
                restUrl = $"{Setting.CustomAPIBaseURL}/forward?url={encodedUrl}";
            }
            // A new RestClient is built on each call because the full URL, including its query,
            // serves as the base address, and the request resource is left empty.
            var clientQuery = new RestClient
            {
                BaseUrl = new Uri(restUrl)
            };

            var restRequest = new RestRequest("", Method.GET);
            restRequest.RegisterHeader();
            var response = clientQuery.Execute(restRequest);
            response.ThrowOnError();
            // A 304 Not Modified reply yields null instead of a model.
            if (response.StatusCode == HttpStatusCode.NotModified)
            {
                return null;
            }
            var versionNumberHeader = response.Headers.Where(h => h.Name.Equals("VersionNumber", StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).FirstOrDefault();
            // Without a VersionNumber header nothing is saved, and a model with all fields unset
            // is returned.
            if (versionNumberHeader != null)
            {
                // The registry version and cache file are written before the model is filled, so a
                // later GetLobbyData at this version can read the file back.
                var versionNumber = Convert.ToInt64(versionNumberHeader);
                RegistryHelper.SaveVersionNumber(SessionData.AccountModel.Username, versionNumber);
                SaveLobbyDataToCache(versionNumber, response.Content);
                lobbyData.Data = response.Content;
                lobbyData.SessionOCode = SessionData.AccountModel.SessionOCode;
                lobbyData.Username = SessionData.AccountModel.Username;
                lobbyData.SessionHash = SessionData.AccountModel.SessionHash;
            }
            return lobbyData;
        }
        private LobbyDataModel GetCachedLobbyData()
        {
            var lobbyDataLocation = GetCacheLocation(SessionData.AccountModel.Username, SessionData.AccountModel.VersionNumber);
            if (File.Exists(lobbyDataLocation))
            {
                var text = File.ReadAllText(lobbyDataLocation);
                if(!string.IsNullOrEmpty(text))
                {
                    // Exactly three parts are required. Because RemoveEmptyEntries drops empty
                    // parts, an empty hash or data part lowers the count, while data containing
                    // "::" raises it; either way the cache counts as missing.
                    var splitText = text.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
                    if(splitText.Length == 3)
                    {
                        // The first part decrypts to "ocode::USERNAME". Only the ocode is used,
                        // and the username comes from the current account instead.
                        var first = EncryptionUtilities.Decrypt(splitText[0]);
                        var firstSplit = first.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
                        if (firstSplit.Length == 2)
                        {
                            return new LobbyDataModel()
                            {
                                SessionOCode = firstSplit[0],
                                SessionHash = splitText[1],
                                Data = splitText[2],
                                Username = SessionData.AccountModel.Username
                            };
                        }
                    }
                }
            }
            return null;
        }

        private void SaveLobbyDataToCache(long version, string lobbyData)
        {
            // The username is upper-cased inside the encrypted part, but the reader ignores that
            // part's username, so its case has no effect on loading.
            var first = EncryptionUtilities.Encrypt($"{SessionData.AccountModel.SessionOCode}::{SessionData.AccountModel.Username.ToUpper()}");
            var text = $"{first}::{SessionData.AccountModel.SessionHash}::{lobbyData}";
            var lobbyDataLocation = GetCacheLocation(SessionData.AccountModel.Username, version);
            File.WriteAllText(lobbyDataLocation, text);
        }

        private string GetCacheLocation(string username, long version)
        {
            // Example: user "user1" at version 7 maps to user1_7.data in Setting.DataCacheFolder.
            // Each version gets its own file, and older files are not removed here.
            return Path.Combine(Setting.DataCacheFolder, $"{username}_{version}.data");
        }
    }
}
