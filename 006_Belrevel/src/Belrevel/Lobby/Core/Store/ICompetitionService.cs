/*
 * Asynchronous access to competition data keyed by the caller's session code. It covers active and
 * completed competitions with their participants and winners, rankings and their participants, and
 * looking up and claiming prizes.
 */
using Daltetec.Contract.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belrevel.Lobby.Core.Store
{
    public interface ICompetitionService
    {
        Task<IList<ActiveCompetitionResponse>> GetActiveCompetitions(string sessionOCode);
        /// <summary>
        /// The size and skip pair pages through a list, and the winner and ranking-participant
        /// queries page the same way.
        /// </summary>
        Task<IList<ActiveParticipant>> GetActiveParticipants(string sessionOCode, string competitionOCode, int size, int skip);
        Task<IList<CompletedCompetitionResponse>> GetCompletedCompetitions(string sessionOCode);
        Task<IList<CompleteWinner>> GetCompletedWinners(string sessionOCode, string competitionOCode, int size, int skip);
        Task ClaimPrize(string sessionOCode, string prizeOCode, string signature);
        Task<LobbyCompetitionPrize> GetPrize(string sessionOCode, string competitionOCode);
        Task<IList<RankingResponse>> GetRanking(string sessionOCode);
        Task<IList<RankingParticipant>> GetRankingParticipants(string sessionOCode, string rankingOCode, int size, int skip);

    }
}
