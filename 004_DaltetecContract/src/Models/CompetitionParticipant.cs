/*
 * Carries one competition's details and its participants, with UTC views of the start and end
 * dates that convert to and from the stored local values.
 */
using System;
using System.Collections.Generic;

namespace Daltetec.Contract.Models
{
    public class CompetitionParticipant
    {
        public CompetitionParticipant()
        {
            // Starts empty rather than null, so participants can be added without a null check.
            Participants = new List<PersonParticipant>();
        }

        public string CompetitionOCode { get; set; }
        public string CompetitionName { get; set; }
        public DateTime CompetitionStartDate { get; set; }
        public DateTime CompetitionEndDate { get; set; }
        public string CompetitionDescription { get; set; }
        public CompetitionStatusType CompetitionStatus { get; set; }
        public IList<PersonParticipant> Participants { get; set; }
        /// <summary>
        /// The getter converts the stored local time to UTC. The setter converts to local time
        /// before storing, so a value whose Kind is Unspecified is treated as UTC.
        /// </summary>
        public DateTime CompetitionStartDateUTC{
              get{
                  return CompetitionStartDate.ToUniversalTime();
              }
              set{
                  CompetitionStartDate = value.ToLocalTime();
              }
          }
         public DateTime CompetitionEndDateUTC{
             get{    
                 return CompetitionEndDate.ToUniversalTime();
              }
              set{
                  CompetitionEndDate = value.ToLocalTime();
              }
         }
    }
    
}
