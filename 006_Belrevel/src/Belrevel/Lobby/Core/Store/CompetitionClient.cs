/*
 * Reads competition, ranking and prize data from the web API and claims prizes, with every call
 * keyed by the session's ocode. Each method builds a RestRequest, adds the shared headers,
 * executes it on the inherited RestClient, throws through ThrowOnError on failure and deserializes
 * the JSON body with Json.NET. The HTTP call runs synchronously before each method returns its
 * Task, so a caller that awaits it waits for the whole request on its own thread. List results are
 * deserialized as List and returned as IList.
 */
using Newtonsoft.Json;
using RestSharp;
using Daltetec.Contract.Models;
using Belrevel.Lobby.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belrevel.Lobby.Core.Store
{
    public class CompetitionClient : WebApiBaseClient, ICompetitionService
    {
        public CompetitionClient(string baseUrl) : base(baseUrl)
        {
        }

        public async Task ClaimPrize(string sessionOCode, string prizeOCode, string signature)
        {
            // The prize ocode fills the path, the signature goes in the query string and the
            // session ocode is sent as a POST parameter; nothing is read from the reply.
            var restRequest = new RestRequest("prize/transaction/{ocode}/claim", Method.POST);
            restRequest.RegisterHeaderPOST();
            restRequest.AddUrlSegment("ocode", prizeOCode);
            restRequest.AddParameter("signature", signature, ParameterType.QueryString);
            restRequest.AddParameter(nameof(sessionOCode), sessionOCode);
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
        }

        /// <summary>
        /// Active and completed competitions each have a list call and a paged call for their
        /// participants or winners, all under the session-scoped game-access path.
        /// </summary>
        public async Task<IList<ActiveCompetitionResponse>> GetActiveCompetitions(string sessionOCode)
        {
            string str = $"game-access/{sessionOCode}/active-competitions";
            var restRequest = new RestRequest(str, Method.GET);
            restRequest.RegisterHeader();
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            return JsonConvert.DeserializeObject<List<ActiveCompetitionResponse>>(response.Content);
        }

        public async Task<IList<ActiveParticipant>> GetActiveParticipants(string sessionOCode, string competitionOCode, int size, int skip)
        {
            // size and skip are written straight into the path's query string; for example, size
            // 20 and skip 40 end the path with ?size=20&skip=40.
            string str = $"game-access/{sessionOCode}/active-competitions/{competitionOCode}/participants?size={size}&skip={skip}";
            var restRequest = new RestRequest(str, Method.GET);
            restRequest.RegisterHeader();
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            return JsonConvert.DeserializeObject<List<ActiveParticipant>>(response.Content);
        }

        public async Task<IList<CompletedCompetitionResponse>> GetCompletedCompetitions(string sessionOCode)
        {
            string str = $"game-access/{sessionOCode}/completed-competitions";
            var restRequest = new RestRequest(str, Method.GET);
            restRequest.RegisterHeader();
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            return JsonConvert.DeserializeObject<List<CompletedCompetitionResponse>>(response.Content);
        }

        public async Task<IList<CompleteWinner>> GetCompletedWinners(string sessionOCode, string competitionOCode, int size, int skip)
        {
            string str = $"game-access/{sessionOCode}/completed-competitions/{competitionOCode}/winners?size={size}&skip={skip}";
            var restRequest = new RestRequest(str, Method.GET);
            restRequest.RegisterHeader();
            restRequest.AddUrlSegment(nameof(sessionOCode), sessionOCode);
            restRequest.AddUrlSegment(nameof(competitionOCode), competitionOCode);
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            return JsonConvert.DeserializeObject<List<CompleteWinner>>(response.Content);
        }

        public async Task<LobbyCompetitionPrize> GetPrize(string sessionOCode, string competitionOCode)
        {
            // The doubled braces leave a literal {competitionOCode} token for AddUrlSegment to
            // fill, while the session ocode travels as a query-string value.
            string str = $"prize/transaction/{{competitionOCode}}";
            var restRequest = new RestRequest(str, Method.GET);
            restRequest.RegisterHeader();
            restRequest.AddUrlSegment("competitionOCode", competitionOCode);
            restRequest.AddParameter(nameof(sessionOCode), sessionOCode, ParameterType.QueryString);
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            var result = JsonConvert.DeserializeObject<CompetitionPrizeResponse>(response.Content);
            // The API's CompetitionPrizeResponse is mapped to the lobby's own prize model before
            // it is returned.
            return result.ConvertToLobbyCompetitionPrize();
        }

        public async Task<IList<RankingResponse>> GetRanking(string sessionOCode)
        {
            string str = $"game-access/{sessionOCode}/rankings";
            var restRequest = new RestRequest(str, Method.GET);
            restRequest.RegisterHeader();
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            return JsonConvert.DeserializeObject<List<RankingResponse>>(response.Content);
        }

        public async Task<IList<RankingParticipant>> GetRankingParticipants(string sessionOCode, string rankingOCode, int size, int skip)
        {
            // This uses the same size and skip paging as the competition participant calls, keyed
            // here by the ranking's ocode.
            string str = $"game-access/{sessionOCode}/ranking/{rankingOCode}/participants?size={size}&skip={skip}";
            var restRequest = new RestRequest(str, Method.GET);
            restRequest.RegisterHeader();
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            return JsonConvert.DeserializeObject<List<RankingParticipant>>(response.Content);
        }
    }
}
