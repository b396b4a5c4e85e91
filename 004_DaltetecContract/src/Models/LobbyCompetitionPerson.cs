/*
 * Base of the competition person types, holding ranking and award text for display, plus flags
 * choosing whether the rank shows as an image or as text.
 */
namespace Daltetec.Contract.Models
{
    public class LobbyCompetitionPerson
    {
        public string CompetitionDisplayAward { get; set; }
        public string CompetitionDisplayAmount { get; set; }
        public string OrderDisplay { get; set; }
        public string OrderImagePath { get; set; }
        public bool ShowOrderByImage { get; set; }
        public bool ShowOrderByString { get; set; }
    }
}
