namespace Belrevel.Lobby.Model
{
    /// <summary>
    /// A session event pushed by Lightstreamer; Type is one of the LSService.SessionEventType names.
    /// </summary>
    public class SessionEventData
    {
        public string Type { get; set; }
        public string Reason { get; set; }
    }
}
