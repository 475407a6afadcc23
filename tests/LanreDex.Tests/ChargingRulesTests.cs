using Norrivio.Chargers.BackendCommon;
using Xunit;

namespace LanreDex.Tests
{
    // The backend stand-in prices sessions with these BackendCommon rules.
    public class ChargingRulesTests
    {
        static TariffData Tariff(double price, PriceTypeEnum type) =>
            new TariffData { Price = price, PriceType = type.ToString(), PaymentReqired = true };

        [Fact]
        public void PaymentAmountAddsReservationAndEnergyAndRoundsHalfCentsDown()
        {
            // Traced: 2.40 per hour over 1800 s gives 1.20 for the reservation, and 0.30 per kWh
            // over 10 kWh gives 3.00, so the total is 4.20. Next, 0.05 per minute over 600 s (10
            // minutes) gives 0.50. Then 0.125 over 1 kWh is 0.125, which rounds down to 0.12. A
            // zero price gives 0.
            Assert.Equal(4.20, ChargingCommon.GetPaymentAmount("Account", Tariff(2.40, PriceTypeEnum.PerHour), 1800, Tariff(0.30, PriceTypeEnum.PerKWh), null, 10));
            Assert.Equal(0.50, ChargingCommon.GetPaymentAmount("Account", null, null, Tariff(0.05, PriceTypeEnum.PerMinute), 600, null));
            Assert.Equal(0.12, ChargingCommon.GetPaymentAmount("Account", null, null, Tariff(0.125, PriceTypeEnum.PerKWh), null, 1));
            Assert.Equal(0, ChargingCommon.GetPaymentAmount("Account", null, null, Tariff(0, PriceTypeEnum.PerKWh), null, 10));
        }
    }
}
