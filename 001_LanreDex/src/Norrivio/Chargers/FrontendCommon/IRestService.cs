/*
 * HTTP GET abstraction; RestService resolves each url against its base address.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Norrivio.Chargers.FrontendCommon
{
    public interface IRestService
    {
        Task<HttpResponseMessage> GetData(string url);
    }
}
