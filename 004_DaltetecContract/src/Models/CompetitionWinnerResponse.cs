/*
 * Describes a competition's result: the competition's details plus a list of winners. Each winner
 * carries rank, prize and amount fields along with the display fields inherited from
 * LobbyCompetitionPerson.
 */
using System;
using System.Collections.Generic;

namespace Daltetec.Contract.Models
{
    public class CompetitionWinnerResponse
    {
        public string CompetitionOCode { get; set; }
        public string CompetitionName { get; set; }
        public DateTime CompetitionStartDate { get; set; }
        public DateTime CompetitionEndDate { get; set; }
        public string CompetitionDescription { get; set; }
        public CompetitionStatusType CompetitionStatus { get; set; }
        /// <summary>
        /// No constructor sets this, so it stays null until a caller assigns it.
        /// </summary>
        public IList<CompetitionWinner> Winners { get; set; }
    }

    public class CompetitionWinner : LobbyCompetitionPerson
    {
        public string Username { get; set; }
        public int Order { get; set; }
        public decimal WinningAmount { get; set; }
        public string DisplayName { get; set; }
        public string CurrencyCode { get; set; }
        public string PrizeName { get; set; }
        public decimal CompetitionAmount { get; set; }
        public string Description { get; set; }
        public bool ShowAward { get; set; }

    }
}
