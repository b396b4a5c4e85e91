using Daltetec.Contract.Models;
using Newtonsoft.Json;

namespace Belrevel.Lobby.Model
{
    /// <summary>
    /// The lobby sign-in answer: the game access plus the lobby's own addresses. GameDataURL and
    /// DataURL are decrypted from GameDataUrl on the client and are not sent.
    /// </summary>
    public class AccountModel : GameAccess
    {
        [JsonIgnore]
        public string DataURL { get; set; }

        [JsonIgnore]
        public string GameDataURL { get; set; }

        /// <summary>
        /// "port;domain;host" of the message server.
        /// </summary>
        public string MessageURL { get; set; }
    }
}
