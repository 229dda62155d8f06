// Stand-in for the WooCommerceNET library (a client for the WooCommerce REST API), which no
// registry serves: real HTTP to the store, with only the members the program calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace WooCommerceNET
{
    public class RestAPI
    {
        private static readonly HttpClient client = new HttpClient();
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        private readonly string url;
        private readonly string key;
        private readonly string secret;
        private readonly bool authorizedHeader;

        /// <summary>
        /// url is the store's API base address, e.g. "https://store/wp-json/wc/v3/". With
        /// authorizedHeader the key and secret go as HTTP Basic, else as consumer_key and
        /// consumer_secret query parameters.
        /// </summary>
        public RestAPI(string url, string key, string secret, bool authorizedHeader = true)
        {
            this.url = url.TrimEnd('/') + "/";
            this.key = key;
            this.secret = secret;
            this.authorizedHeader = authorizedHeader;
        }

        public Task<string> GetRestful(string endpoint, Dictionary<string, string> parms = null)
        {
            return SendRestful(endpoint, HttpMethod.Get, null, parms);
        }

        /// <summary>
        /// Sends data as JSON, leaving out null fields, and returns the answer's body; an answer
        /// that is not a success throws with its status and body.
        /// </summary>
        public async Task<string> SendRestful(string endpoint, HttpMethod method, object data = null, Dictionary<string, string> parms = null)
        {
            var query = new Dictionary<string, string>(parms ?? new Dictionary<string, string>());
            if (!authorizedHeader)
            {
                query["consumer_key"] = key;
                query["consumer_secret"] = secret;
            }

            var address = url + endpoint + (query.Count > 0 ? "?" + string.Join("&", query.Select(x => Uri.EscapeDataString(x.Key) + "=" + Uri.EscapeDataString(x.Value))) : "");
            using (var request = new HttpRequestMessage(method, address))
            {
                if (authorizedHeader)
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(key + ":" + secret)));
                if (data != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(data, settings), Encoding.UTF8, "application/json");

                using (var response = await client.SendAsync(request))
                {
                    var body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        throw new Exception((int)response.StatusCode + " " + response.ReasonPhrase + ": " + body);
                    return body;
                }
            }
        }

        internal async Task<T> Send<T>(string endpoint, HttpMethod method, object data = null, Dictionary<string, string> parms = null)
        {
            return JsonConvert.DeserializeObject<T>(await SendRestful(endpoint, method, data, parms), settings);
        }
    }

    /// <summary>
    /// Prices travel as strings ("12.50", or "" for none).
    /// </summary>
    public class PriceConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(decimal?);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var texto = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
            return string.IsNullOrWhiteSpace(texto) ? (decimal?)null : decimal.Parse(texto, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((decimal)value).ToString(CultureInfo.InvariantCulture));
        }
    }
}

namespace WooCommerceNET.Base
{
    public class BatchObject<T>
    {
        public List<T> create { get; set; }
        public List<T> update { get; set; }
    }
}
