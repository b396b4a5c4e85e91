using System;
using System.Net;

namespace Belrevel.Lobby.Model
{
    /// <summary>
    /// A failed lobby API call; StatusCode 0 means the server could not be reached.
    /// </summary>
    public class LobbyException : Exception
    {
        public LobbyException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
