/*
 * Asks the web API whether a given app version needs updating; the reply is read as a
 * string-to-string dictionary.
 */
using Newtonsoft.Json;
using RestSharp;
using Belrevel.Lobby.Model;
using System.Collections.Generic;

namespace Belrevel.Lobby.Core.Store
{
    public class AppStore : WebApiBaseClient, IAppStore
    {
        public AppStore(string baseUrl) : base(baseUrl)
        {
        }

        public bool NeedToUpdate(string app, string version)
        {
            var restRequest = new RestRequest("app-version/{app}", Method.GET);
            restRequest.RegisterHeader();
            restRequest.AddUrlSegment("app", app);
            restRequest.AddParameter("version", version, ParameterType.QueryString);
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            var appDetail = JsonConvert.DeserializeObject<Dictionary<string, string>>(response.Content);
            // An explicit UpdateRequired entry decides the result. Otherwise the server's Version
            // is compared with the given version as exact strings, so any difference, even in
            // formatting, means an update is needed. A reply lacking both keys throws
            // KeyNotFoundException.
            if (appDetail.ContainsKey("UpdateRequired"))
            {
                return System.Convert.ToBoolean(appDetail["UpdateRequired"]);
            }
            return version != appDetail["Version"];
        }
    }
}
