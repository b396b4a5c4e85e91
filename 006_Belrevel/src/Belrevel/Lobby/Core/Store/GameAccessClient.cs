/*
 * Wraps the web API's game-access endpoints for one session: reading the access record and the
 * balance, changing the display name or password, and transferring credit. Each call adds the
 * shared headers, executes synchronously on the inherited RestClient and throws through
 * ThrowOnError on failure. The write calls send their request object as a JSON body, with a
 * signature in the query string. The read calls return the body deserialized with Json.NET.
 */
using Newtonsoft.Json;
using RestSharp;
using Daltetec.Contract.Models;
using Belrevel.Lobby.Model;

namespace Belrevel.Lobby.Core.Store
{
    public class GameAccessClient : WebApiBaseClient, IGameAccessService
    {
        public GameAccessClient(string baseUrl) : base(baseUrl)
        {
        }

        /// <summary>
        /// The ocode fills the path token; validateKey is only sent when it is not empty.
        /// </summary>
        public GameAccess GetGameAccess(string ocode, bool desktop = false, bool lobby = false, string validateKey = null)
        {
            var restRequest = new RestRequest("game-access/{ocode}", Method.GET);
            restRequest.RegisterHeader();
            restRequest.AddUrlSegment(nameof(ocode), ocode);
            // desktop and lobby are sent on every call, even when false.
            restRequest.AddParameter(nameof(desktop), desktop);
            restRequest.AddParameter(nameof(lobby), lobby);
            if (!string.IsNullOrEmpty(validateKey))
            {
                restRequest.AddParameter(nameof(validateKey), validateKey);
            }
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            return JsonConvert.DeserializeObject<GameAccess>(response.Content);
        }

        public void ChangeDisplayName(string ocode, DisplayNameRequest displayNameRequest, string signature)
        {
            // The signature is a query value: RestSharp 106 fills URL segments in the path only.
            var restRequest = new RestRequest("game-access/{ocode}/display-name", Method.POST);
            restRequest.RegisterHeader();
            restRequest.AddUrlSegment("ocode", ocode);
            restRequest.AddParameter("signature", signature, ParameterType.QueryString);
            var request = JsonConvert.SerializeObject(displayNameRequest);
            // The body is serialized by hand and added as a raw request body; RestSharp uses the
            // parameter name, application/json, as its content type.
            restRequest.AddParameter("application/json", request, ParameterType.RequestBody);
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
        }

        public SavePasswordStatus SavePassword(string ocode, SavePasswordRequest passwordRequest, string signature)
        {
            // Here the ocode is interpolated into the path rather than filled as a URL segment.
            // The body is serialized before the headers are registered, which has no effect
            // because nothing is sent until Execute.
            var restRequest = new RestRequest($"game-access/{ocode}/change-password", Method.POST);
            var request = JsonConvert.SerializeObject(passwordRequest);
            restRequest.RegisterHeader();
            restRequest.AddParameter("signature", signature, ParameterType.QueryString);
            restRequest.AddParameter("application/json", request, ParameterType.RequestBody);
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            return JsonConvert.DeserializeObject<SavePasswordStatus>(response.Content);
        }

        public long GetCurrentBalance(string sessionOCode)
        {
            var restRequest = new RestRequest($"game-access/{sessionOCode}/balance", Method.GET);
            restRequest.RegisterHeader();
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            // The balance body is a bare JSON number read as a long; for example, "1500" gives
            // 1500.
            return JsonConvert.DeserializeObject<long>(response.Content);
        }

        public decimal TransferCredit(string sessionOCode, MemberTransferRequest transferRequest, string signature)
        {
            var restRequest = new RestRequest($"game-access/{sessionOCode}/transfer", Method.POST);
            restRequest.RegisterHeader();
            restRequest.AddParameter("signature", signature, ParameterType.QueryString);
            restRequest.AddParameter("application/json", JsonConvert.SerializeObject(transferRequest), ParameterType.RequestBody);
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            // The transfer reply is also a bare number, but it is read as a decimal rather than a
            // long.
            return JsonConvert.DeserializeObject<decimal>(response.Content);
        }
    }
}
