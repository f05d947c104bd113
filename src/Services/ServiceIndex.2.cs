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
        /// The request, client and options are public and replaced on every call, so each fetch
        /// starts fresh and only the options object carries over between calls.
        /// </summary>
        public RestRequest _request = new RestRequest();
        public RestClient _restClient = new RestClient();
        public JsonSerializerOptions _JsonOptions = new JsonSerializerOptions();
    }
}
