/*
 * Sends charge-point control requests through the injected REST service: starting a transaction on
 * a connector, stopping it, and reading meter values.
 */
using System;
using System.Threading.Tasks;
using Norrivio.Chargers.FrontendCommon;

namespace LanreDex.Services
{
    public class OCPPManager
    {
        private IRestService restService;
        public OCPPManager(IRestService restService)
        {
            this.restService = restService;
        }
        
        /// <summary>
        /// The response body is read and then discarded, so callers get no result.
        /// </summary>
        public async Task StartTransaction(int connectorId)
        {
            var response = await restService.GetData("/start/" + connectorId);
            var json = await response.Content.ReadAsStringAsync();
        }

        public async Task StopTransaction()
        {
            var response = await restService.GetData("/stop");
            var json = await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Returns the raw response body without parsing it.
        /// </summary>
        public async Task<string> GetMeterValues()
        {
            var response = await restService.GetData("/get_values");
            return await response.Content.ReadAsStringAsync();
        }

    }
}
