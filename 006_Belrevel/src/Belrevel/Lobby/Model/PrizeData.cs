namespace Belrevel.Lobby.Model
{
    /// <summary>A prize pushed by Lightstreamer (direct message PrizeAction).</summary>
    public class PrizeData
    {
        public string OCode { get; set; }
        public string Type { get; set; }
        public decimal Value { get; set; }
    }
}
