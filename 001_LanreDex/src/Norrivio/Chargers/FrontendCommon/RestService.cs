using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Norrivio.Chargers.FrontendCommon
{
    /// <summary>
    /// GET requests against one base address; a url may be a path ("/start/1") or
    /// protocol-relative ("//host/path"), both resolved against the base.
    /// </summary>
    public class RestService : IRestService
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly Uri baseUri;

        public RestService(string baseUrl)
        {
            baseUri = new Uri(baseUrl);
        }

        public Task<HttpResponseMessage> GetData(string url)
        {
            return client.GetAsync(new Uri(baseUri, url));
        }
    }
}
