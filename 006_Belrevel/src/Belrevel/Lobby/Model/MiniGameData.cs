using System.Collections.Generic;

namespace Belrevel.Lobby.Model
{
    /// <summary>
    /// A mini game pushed by Lightstreamer; each of Values has a Prize, and Others goes to the
    /// mini game's page as it is.
    /// </summary>
    public class MiniGameData
    {
        public string OCode { get; set; }
        public string Type { get; set; }
        public IEnumerable<object> Values { get; set; }
        public object Others { get; set; }
    }
}
