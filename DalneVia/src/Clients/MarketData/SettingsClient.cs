using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using DalneVia.Models;
using CyleNia.Logging;

namespace DalneVia.Clients.MarketData
{
    public class SettingsClient
    {
        private readonly string _apiServer;
        private readonly string _scheme;
        private readonly HttpClient _httpClient;

        public SettingsClient(string server)
        {
            // A server named with http:// is a service without TLS, as in MarketDataClient.
            _scheme = server.StartsWith("http://") ? "http" : "https";
            server = server.Replace("http://", "");
            server = server.Replace("wss://", "");
            server = server.Replace("https://", "");
            server = server.Replace("/MarketData", "");
            server = server.Replace("/marketdata", "");

            _apiServer = server;
            _httpClient = new HttpClient();
        }

        /// <summary>
        /// Blocks on the request. A non-2xx status or a body that fails to parse returns null, but
        /// an exception from the send itself reaches the caller.
        /// </summary>
        public IReadOnlyList<MarketScheduleModel> GetMarketHours()
        {
            string url = $"{_scheme}://{_apiServer}/Settings/market-schedule?markets=us_equities";
            var response = _httpClient.GetAsync(url).GetAwaiter().GetResult();

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            try
            {
                var responseData = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                return JsonConvert.DeserializeObject<List<MarketScheduleModel>>(responseData);
            }
            catch (Exception e)
            {
                TILogger.Error(e.Message, e, "", "", null);
            }

            return null;
        }
    }
}
