using Belrevel.Lobby.Model;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;

namespace Belrevel.Lobby.Core.Store
{
    /// <summary>
    /// Base of the lobby API clients: one RestClient on the API base URL.
    /// </summary>
    public abstract class WebApiBaseClient
    {
        protected WebApiBaseClient(string baseUrl)
        {
            RestClient = new RestClient(baseUrl);
        }

        protected RestClient RestClient { get; }
    }

    public static class WebApiExtensions
    {
        public static void RegisterHeader(this RestRequest request)
        {
            request.AddHeader("Accept", "application/json");
        }

        public static void RegisterHeaderPOST(this RestRequest request)
        {
            // Form values go in the body; RestSharp sets its content type.
            request.RegisterHeader();
        }

        /// <summary>
        /// Throws a LobbyException for a transport failure (StatusCode 0) or a status outside
        /// 2xx, other than 304 Not Modified; the message is the server's HttpError.Message.
        /// </summary>
        public static void ThrowOnError(this IRestResponse response)
        {
            var code = (int)response.StatusCode;
            if ((code >= 200 && code < 300) || response.StatusCode == HttpStatusCode.NotModified)
            {
                return;
            }
            string message = null;
            try
            {
                message = JsonConvert.DeserializeObject<HttpError>(response.Content)?.Message;
            }
            catch (Exception)
            {
            }
            throw new LobbyException(response.StatusCode, message ?? response.ErrorMessage ?? response.StatusDescription ?? response.StatusCode.ToString());
        }
    }
}
