/*
 * Changes a person's password through the web API: the ocode fills the path, the token goes in the
 * query string as t, and the SavePasswordRequest is sent as a JSON body. The reply is deserialized
 * into SavePasswordStatus, and an error response throws through ThrowOnError.
 */
using Newtonsoft.Json;
using RestSharp;
using Daltetec.Contract.Models;
using Belrevel.Lobby.Model;

namespace Belrevel.Lobby.Core.Store.Person
{
    public class PersonClient : WebApiBaseClient, IPersonService
    {
        public PersonClient(string baseUrl) : base(baseUrl)
        {
        }

        public SavePasswordStatus SavePassword(string ocode, string token, SavePasswordRequest passwordRequest)
        {
            var restRequest = new RestRequest("person/{ocode}/change-password"
                                                 , Method.POST);
            restRequest.RegisterHeader();
            restRequest.AddUrlSegment("ocode", ocode);
            restRequest.AddParameter("t", token, ParameterType.QueryString);
            var request = JsonConvert.SerializeObject(passwordRequest);
            restRequest.AddParameter("application/json", request, ParameterType.RequestBody);
            var response = this.RestClient.Execute(restRequest);
            response.ThrowOnError();
            return JsonConvert.DeserializeObject<SavePasswordStatus>(response.Content);
        }
    }
}
