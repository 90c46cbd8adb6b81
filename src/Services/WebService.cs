using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CALBEVEX.Mobile.Services
{
    /// <summary>
    /// Talks to the station's API. The CALBEVEX_API setting (for example http://127.0.0.1:5080), when
    /// set, puts its scheme, host and port in place of each request URL's; unset, URLs go out as written.
    /// </summary>
    public static class WebService
    {
        static readonly HttpClient _client = new HttpClient();

        public static async Task<T> GetAsync<T>(string url)
        {
            return JsonConvert.DeserializeObject<T>(await GetStringAsync(url));
        }

        public static Task<string> GetStringAsync(string url)
        {
            return _client.GetStringAsync(ApiUri(url));
        }

        public static async Task PostAsync(string url, object content)
        {
            var body = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
            var response = await _client.PostAsync(ApiUri(url), body);
            response.EnsureSuccessStatusCode();
        }

        static Uri ApiUri(string url)
        {
            var api = Environment.GetEnvironmentVariable("CALBEVEX_API");
            if (string.IsNullOrEmpty(api))
                return new Uri(url);

            var apiUri = new Uri(api);
            return new UriBuilder(url) { Scheme = apiUri.Scheme, Host = apiUri.Host, Port = apiUri.Port }.Uri;
        }
    }
}
