/*
 * Reads announcements from the web API through the inherited RestClient. Each method builds a
 * request, adds the shared headers, executes it synchronously, throws through ThrowOnError on an
 * error response and deserializes the JSON body with Json.NET.
 */
using Newtonsoft.Json;
using RestSharp;
using Daltetec.Contract.Models;
using Belrevel.Lobby.Model;
using System.Collections.Generic;
using System.Linq;

namespace Belrevel.Lobby.Core.Store
{
    public class AnnouncementClient : WebApiBaseClient, IAnnouncementService
    {

        public AnnouncementClient(string url) : base(url)
        {
        }

        public List<LOBAnnouncementModel> GetAnnouncement(string publisher, string type)
        {
            var restRequest = new RestRequest($"broadcast/by/{publisher}/{type}", Method.GET);
            restRequest.RegisterHeader();
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            return JsonConvert.DeserializeObject<List<LOBAnnouncementModel>>(response.Content);
        }

        public IList<PersonAnnouncement> GetBroadcastMessages(IList<AnnouncementType> types, string ocode = default, bool broadcast = false)
        {
            var restRequest = new RestRequest("announcement");
            restRequest.RegisterHeader();

            // The types are sent as a single value, joined by commas from their ToString forms; an
            // empty list sends an empty string.
            restRequest.AddParameter("annoucementTypes", string.Join(",", types.Select(d => d.ToString()).ToArray()));
            // ocode is left out entirely when it is null or empty, while broadcast is always sent,
            // even when false.
            if (!string.IsNullOrEmpty(ocode))
            {
                restRequest.AddParameter("ocode", ocode);
            }
            restRequest.AddParameter("broadcast", broadcast);

            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            return JsonConvert.DeserializeObject<IList<PersonAnnouncement>>(response.Content);
        }
    }
}
