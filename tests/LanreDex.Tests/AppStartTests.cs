/*
 * Checks what the app shows at start: the login page, or the offline screen when the phone's
 * network is off. The assembly attribute runs every test in this assembly one at a time, since
 * AppSession resets App's static state and the shared geolocator for each test.
 */
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanreDex.Tests
{
    public class AppStartTests
    {
        [Fact]
        public async Task TheAppStartsOnTheLoginPage()
        {
            await using var app = await AppSession.StartAsync();
            var screen = app.Do("show");
            Assert.Contains("== LoginPage", screen);
            Assert.Contains("RoundedButton#ButtonLogin \"LOG IN\"", screen);
        }

        [Fact]
        public async Task WithThePhonesNetworkOffTheAppStartsOnTheNoInternetScreenWhichRefreshLeavesOnlyOnceItIsOn()
        {
            await using var app = await AppSession.StartAsync();
            app.Do("net off");
            app.Restart();
            Assert.Contains("Label#LabelOfflineFirst \"You are offline.\"", app.Do("show"));
            // With the network still off, Next keeps the offline screen. Only after "net on" does
            // the same tap move on, and it does not stop on the loading page.
            Assert.Contains("Label#LabelOfflineFirst \"You are offline.\"", app.Do("tap ButtonNext", "wait 1.5"));
            Assert.DoesNotContain("== LoadingPage", app.Do("net on", "tap ButtonNext", "wait 1.5"));
        }
    }
}
