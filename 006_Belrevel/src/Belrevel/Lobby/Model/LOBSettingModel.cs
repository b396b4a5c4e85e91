using System.Collections.Generic;

namespace Belrevel.Lobby.Model
{
    /// <summary>
    /// Lobby settings read from LobbySettingResponse.SettingData.
    /// </summary>
    public class LOBSettingModel
    {
        public Dictionary<string, LOBCommon> Common { get; set; }
        public CompetitionConfig CompetitionConfig { get; set; }
        public List<LOBCurrencyModel> CurrencyData { get; set; }
        public bool DisableCustomAPIBaseURL { get; set; }
        public bool DisableCustomDomainAndPort { get; set; }
        public bool EnableDownloadFromCloud { get; set; }
        public bool IsShowCurrencyByDefault { get; set; }
        public bool LockedCurrency { get; set; }
        /// <summary>
        /// 0 = active competitions, 1 = completed, 2 = rankings.
        /// </summary>
        public List<int> EnableCompetitionCategory { get; set; }
        public string GameIconUrl { get; set; }
        public string LiveCasinoIconUrl { get; set; }
        public List<string> HideProgressiveJackpotByCurrency { get; set; }
        /// <summary>
        /// Jackpot key to the codes of the games that show it.
        /// </summary>
        public Dictionary<string, List<string>> JackpotLink { get; set; } = new Dictionary<string, List<string>>();
        public int? MaxGameCounter { get; set; }
        public int? RefreshTimeThreshold { get; set; }
        public int? TotalKeptPreviousVersion { get; set; }
    }

    public class LOBCommon
    {
        public string Key { get; set; }
        public List<string> Include { get; set; }
        public List<string> Exclude { get; set; }
    }

    public class LOBCurrencyModel
    {
        public string Currency { get; set; }
        /// <summary>
        /// Game code to [min, max] bet.
        /// </summary>
        public Dictionary<string, int[]> BetLimits { get; set; }
    }

    public class CompetitionConfig
    {
        public CompetitionHeaders Headers { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>
    /// Column header texts of the competition lists, as the settings JSON gives them.
    /// </summary>
    public class CompetitionHeaders
    {
    }
}
