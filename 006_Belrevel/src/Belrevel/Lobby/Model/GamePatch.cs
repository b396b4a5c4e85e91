namespace Belrevel.Lobby.Model
{
    /// <summary>
    /// A game package asked of a peer on the LAN, copied from its GameInfo.
    /// </summary>
    public class GamePatch
    {
        public string GameOCode { get; set; }
        public string Version { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string MutexName { get; set; }
        public string GameHeader { get; set; }
    }
}
