namespace Belrevel.Lobby.LSService
{
    /// <summary>
    /// The JSON payloads of the Lightstreamer adapters, and what the handler hands on from them.
    /// </summary>
    public class LSAnnouncementData
    {
        public string ID { get; set; }
        public string Message { get; set; }
        public string Preset { get; set; }
        public object PresetData { get; set; }
        public string Type { get; set; }
    }

    public class AnnouncementData : LSAnnouncementData
    {
    }

    public class PointData
    {
        public long Change { get; set; }
        public long FreeChange { get; set; }
    }

    public class MiniGameProcessData
    {
        public string OCode { get; set; }
        public string Type { get; set; }
        public object Data { get; set; }
    }

    /// <summary>Sent to the web game as it is.</summary>
    public class PowerBarData
    {
        public string OCode { get; set; }
        public string Key { get; set; }
        public long Value { get; set; }
        public bool IsHighRoller { get; set; }
    }

    public class LSPowerBarData
    {
        public string Name { get; set; }
        public long Point { get; set; }
        public bool IsHighRoller { get; set; }
    }

    public class LSJackpotData
    {
        public string Name { get; set; }
        public long Point { get; set; }
        public int Timeout { get; set; }
    }

    /// <summary>Type is one of DirectMessageType; Data is read again as that type.</summary>
    public class DirectSubscriptionMessage
    {
        public string Type { get; set; }
        public object Data { get; set; }
    }

    public class BroadcastSubscriptionMessage
    {
        public LSAnnouncementData Data { get; set; }
    }

    /// <summary>A reply of the Request adapter; Data of a next power-bar level has name and point.</summary>
    public class RequestSubscriptionMessage
    {
        public string ResponseStatus { get; set; }
        public int RequestCode { get; set; }
        public dynamic Data { get; set; }
    }
}
