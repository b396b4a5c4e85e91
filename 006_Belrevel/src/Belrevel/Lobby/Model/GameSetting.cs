/*
 * Game settings: per-category JSON kept as raw JObject values, an EnableCompetitionCategory list
 * of ints, and per-currency flags and balance and point formats.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Belrevel.Lobby.Model
{
    public class CurrencyData
    {
        public string Currency { get; set; }
        public bool EnableCurency { get; set; }
        public string BalanceFormat { get; set; } 
        public string PointFormat { get; set; } 
    }

    public class GameSetting
    {
        public Dictionary<string, JObject> Categories { get; set; } 
        public List<int> EnableCompetitionCategory { get; set; }
        public List<CurrencyData> CurrencyData { get; set; }
    }
}
