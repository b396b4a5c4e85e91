/*
 * Sends the sign-in, status and sign-out calls to the web API through the inherited RestClient.
 * Each call throws through ThrowOnError on an error response, and only sign-in returns data,
 * deserialized as an AccountModel.
 */
using Newtonsoft.Json;
using RestSharp;
using Belrevel.Lobby.Model;
using System;

namespace Belrevel.Lobby.Core.Store
{
    public class AuthenticationClient : WebApiBaseClient, IAuthenticationService
    {
        public AuthenticationClient(string baseUrl) : base(baseUrl)
        {
        }

        public AccountModel LobbySignIn(string userName, string password, string type = null, string platform = null)
        {
            var restRequest = new RestRequest("game-access/lobby-sign-in", Method.POST);
            // Sign-in uses the POST header variant, and every field, including Setting.Version,
            // goes as a request parameter; type and platform may be null.
            restRequest.RegisterHeaderPOST();
            restRequest.AddParameter("UserName", userName);
            restRequest.AddParameter("Password", password);
            restRequest.AddParameter("Type", type);
            restRequest.AddParameter("Platform", platform);
            restRequest.AddParameter(nameof(Setting.Version), Setting.Version);
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            return JsonConvert.DeserializeObject<AccountModel>(response.Content);
        }

        public void SendAuthenticationStatus(string userName, string status)
        {
            var restRequest = new RestRequest($"store/status/{userName}", Method.POST);
            restRequest.RegisterHeader();
            restRequest.AddParameter("value", status);
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
        }

        public void SignOut(string ocode)
        {
            // The doubled braces in the interpolated string leave a literal {ocode} token, which
            // the UrlSegment parameter then fills.
            var restRequest = new RestRequest($"game-access/sign-out/{{ocode}}", Method.POST);
            restRequest.RegisterHeader();
            restRequest.AddParameter("ocode", ocode, ParameterType.UrlSegment);
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
        }
    }
}
