namespace Belrevel.Lobby.Model
{
    /// <summary>
    /// Encrypted lobby data (Base64) with what decrypts it: the key is "username:sessionocode"
    /// in lower case and the IV is SessionHash.
    /// </summary>
    public class LobbyDataModel
    {
        public string Data { get; set; }
        public string SessionOCode { get; set; }
        public string Username { get; set; }
        public string SessionHash { get; set; }
    }
}
