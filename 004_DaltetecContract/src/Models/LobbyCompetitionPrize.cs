using System.Linq;

namespace Daltetec.Contract.Models
{
    /// <summary>
    /// A won prize as the claim window shows it; OCode is the prize transaction to claim.
    /// </summary>
    public class LobbyCompetitionPrize
    {
        public string OCode { get; set; }
        public string Username { get; set; }
        public string CompetitionName { get; set; }
        public string PrizeName { get; set; }
        public decimal Amount { get; set; }
    }

    public static class LobbyCompetitionPrizeExtensions
    {
        /// <summary>
        /// Display is the prize name and Data[0] the competition name; the names are never null.
        /// </summary>
        public static LobbyCompetitionPrize ConvertToLobbyCompetitionPrize(this CompetitionPrizeResponse response)
        {
            return new LobbyCompetitionPrize
            {
                OCode = response.OCode,
                Username = response.Username ?? string.Empty,
                PrizeName = response.Display ?? string.Empty,
                CompetitionName = response.Data?.FirstOrDefault() ?? string.Empty,
                Amount = response.Value
            };
        }
    }
}
