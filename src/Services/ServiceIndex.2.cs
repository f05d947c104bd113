using Lornezo.Engines;
using Lornezo.Models;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace Lornezo.Services
{
    internal class ServiceIndex
    {
        /// <summary>
        /// The request, client and options are public and replaced on every call, so each fetch
        /// starts fresh and only the options object carries over between calls.
        /// </summary>
        public RestRequest _request = new RestRequest();
        public RestClient _restClient = new RestClient();
        public JsonSerializerOptions _JsonOptions = new JsonSerializerOptions();

        public async Task<List<ModelIndex>> GetSessionStats()
        {
            try
            {
                _request = new RestRequest("session/stats/v1", Method.Get);
                // The client base address is UtilsWebService.BaseUrl followed by
                // UtilsWebService.Dashboard; the request path "session/stats/v1" is resolved
                // against it.
                _restClient = new RestClient(UtilsWebService.BaseUrl + UtilsWebService.Dashboard);
                var Servis = await _restClient.ExecuteAsync(_request);
                // Any failure, including a non-JSON body, is logged and turned into null, so
                // callers must treat null as "no data" rather than an empty list.
                return JsonSerializer.Deserialize<List<ModelIndex>>(Servis.Content, _JsonOptions.AppJsonOptions());
            }
            catch (Exception Error)
            {
                Logs.LogException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, Error);
                return null;
            }
        }
    }
}
