using Lornezo.Engines;
using Lornezo.Models;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace Lornezo.Services
{
    public partial class ServiceIndex
    {
        /// <summary>
        /// A request, client and JSON options of the service's own, public; GetSessionStats reads
        /// the app's API through Utils.RestAPICall and does not use them.
        /// </summary>
        public RestRequest _request = new RestRequest();
        public RestClient _restClient = new RestClient();
        public JsonSerializerOptions _JsonOptions = new JsonSerializerOptions();
    }
}
