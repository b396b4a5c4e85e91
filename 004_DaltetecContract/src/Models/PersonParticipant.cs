/*
 * Describes one competition entrant, with the same fields as CompetitionWinner except its prize
 * name and winning amount.
 */
namespace Daltetec.Contract.Models
{
    public class PersonParticipant : LobbyCompetitionPerson
    {
        public string Username { get; set; }
        public string DisplayName { get; set; }
        public string CurrencyCode { get; set; }
        public decimal CompetitionAmount { get; set; }
        public int Order { get; set; }
        public string Description { get; set; }
        public bool ShowAward { get; set; }
    }
}
