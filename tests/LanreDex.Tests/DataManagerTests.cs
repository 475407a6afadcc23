/*
 * Starts a fresh backend, signs the seeded customer in through DataManager, and checks that a
 * customer-data change with a wrong old password throws a RestException whose message is not
 * empty.
 */
using System.Threading.Tasks;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Xunit;

namespace LanreDex.Tests
{
    public class DataManagerTests
    {
        [Fact]
        public async Task AWrongOldPasswordComesBackAsARestExceptionWithTheBackendsMessage()
        {
            await using var backend = await Backend.StartAsync();
            var olena = new DataManager(backend.Url);
            Assert.True(await olena.LogIn("olena@example.com", "secret123", null, string.Empty));
            var error = await Assert.ThrowsAsync<RestException>(() => olena.ChangeCustomerData(new CustomerData { Id = 1, OldPassword = "wrong", Password = "new12345" }, true));
            Assert.False(string.IsNullOrEmpty(error.Message));
        }
    }
}
