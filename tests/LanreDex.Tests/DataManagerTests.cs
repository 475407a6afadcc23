using System.Threading.Tasks;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Xunit;

namespace LanreDex.Tests
{
    public class DataManagerTests
    {
        [Fact]
        public async Task SignUpSignInAndAChargingSessionChargesTheMainAccount()
        {
            await using var backend = await Backend.StartAsync();

            var newCustomer = new CustomerData { Email = "ivan@example.com", Password = "pass1234", FirstName = "Ivan", LastName = "Koval", Country = "UA" };
            Assert.Equal(200, await new DataManager(backend.Url).AddCustomerData(newCustomer, string.Empty));
            var ivan = new DataManager(backend.Url);
            Assert.False(await ivan.LogIn("ivan@example.com", "wrong", null, string.Empty));
            Assert.True(await ivan.LogIn("ivan@example.com", "pass1234", null, string.Empty));
            Assert.Equal("Koval", (await ivan.GetCustomerData()).LastName);

            var olena = new DataManager(backend.Url);
            Assert.True(await olena.LogIn("olena@example.com", "secret123", null, string.Empty));
            double before = (await olena.GetCustomerData()).Accounts.Find(a => a.AccountType == "Main").AvailableAmount.Value;
            var start = await olena.StartChargingSession(11, FrontEndEnum.Xamarin, "test", null, 1, 1, null, null, 10, PaymentServiceEnum.Account, string.Empty);
            await backend.Test("/test/clock?seconds=600");
            var session = await olena.GetChargingSession(start.ChargingSessionId);
            Assert.True(session.EnergyConsumed > 0);
            Assert.Single(await olena.GetActiveChargingSessions(1));

            await olena.StopChargingSession(start.ChargingSessionId);
            Assert.Empty(await olena.GetActiveChargingSessions(1));
            double after = (await olena.GetCustomerData()).Accounts.Find(a => a.AccountType == "Main").AvailableAmount.Value;
            Assert.Equal(before - after, (double)(await olena.GetChargingSession(start.ChargingSessionId)).PaymentAmount, 2);
            Assert.True(after < before);

            var error = await Assert.ThrowsAsync<RestException>(() => olena.ChangeCustomerData(new CustomerData { Id = 1, OldPassword = "wrong", Password = "new12345" }, true));
            Assert.False(string.IsNullOrEmpty(error.Message));
        }
    }
}
