namespace Client.Lightstreamer
{
    /// <summary>
    /// Adapter set, adapters and modes of the lobby's Lightstreamer session, and the request
    /// codes of its client messages ("RQ$$token$$code").
    /// </summary>
    public static class LSStatic
    {
        public const string AdapterSet = "Lobby";
        public const string AdapterDirect = "Direct";
        public const string AdapterJackpot = "Jackpot";
        public const string AdapterBroadcast = "Broadcast";
        public const string AdapterRequest = "Request";
        public const string AdapterPowerBar = "PowerBar";
        public const string ModeDistinct = "DISTINCT";
        public const string ModeMerge = "MERGE";
        /// <summary>The name of the main jackpot, as in the lobby's message service.</summary>
        public static readonly string LobbyServiceCode = Belrevel.LobbyService.LobbyClientParameter.LobbyServiceCode;
        public const int HeartBeatCode = 1;
        public const int LastActiveSessionCode = 2;
        public const int NextPowerBarLevelCode = 3;
    }
}
