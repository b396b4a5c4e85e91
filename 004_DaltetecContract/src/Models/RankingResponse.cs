using System;
using System.Collections.Generic;

namespace Daltetec.Contract.Models
{
    /// <summary>
    /// A ranking as the competition window lists it; a date in year 9999 means no date range.
    /// </summary>
    public class RankingResponse
    {
        public RankingResponse()
        {
            Participants = new List<RankingParticipant>();
        }
        public string OCode { get; set; }
        public string Name { get; set; }
        public DateTime StartDateUTC { get; set; }
        public DateTime EndDateUTC { get; set; }
        public IList<RankingParticipant> Participants { get; set; }
    }
}
