using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanreDex.Droid;
using LanreDex.Headless;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Platform.Android;

namespace LanreDex.Tests
{
    /// <summary>
    /// The app booted through MainActivity on the headless phone, against a backend stand-in, as
    /// the README's start runs it. Restart keeps the phone's storage.
    /// </summary>
    public sealed class AppSession : IAsyncDisposable
    {
        public Backend Backend { get; private set; }
        public Phone Phone { get; private set; }
        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "lanredex-test-" + Guid.NewGuid().ToString("N"));

        public static async Task<AppSession> StartAsync()
        {
            var session = new AppSession { Backend = await Backend.StartAsync() };
            // A new phone: its network on, no position yet, and none of an earlier test's stations or filter.
            Phone.SetNetwork(true);
            Plugin.Geolocator.CrossGeolocator.Current.CurrentPosition = null;
            App.CurrentPosition = null;
            App.AllStations.Clear();
            App.FilterSettings = new Models.FilterSettings();
            App.FilterSettings.Initialize();
            Services.MapManager.GpsRange = 50000;
            session.Restart();
            return session;
        }

        public void Restart()
        {
            Environment.SetEnvironmentVariable("LANREDEX_BACKEND", Backend.Url);
            Environment.SetEnvironmentVariable("LANREDEX_DATA_DIR", DataDir);
            DeviceScreen.Exit = code => { };
            DeviceScreen.Run(() =>
            {
                foreach (var popup in PopupNavigation.PopupStack.Reverse())
                {
                    PopupNavigation.RemovePageAsync(popup);
                }
            });
            App.ClearStaticProperties();
            // A new process has no last tap, so the first tap after a restart is not taken for a double tap.
            typeof(App).GetField("lastClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, DateTime.MinValue);
            Phone = Phone.Start(() => new MainActivity());
        }

        /// <summary>Runs phone commands, one a line, and returns the last screen.</summary>
        public string Do(params string[] commands)
        {
            string screen = null;
            foreach (var command in commands)
            {
                screen = Phone.Execute(command);
                if (screen.StartsWith("error:"))
                {
                    throw new InvalidOperationException(command + "\n" + screen);
                }
            }
            return screen;
        }

        /// <summary>Runs the commands, then waits up to ten seconds for the screen to show the text.</summary>
        public string DoUntil(string text, params string[] commands)
        {
            var screen = Do(commands);
            for (int i = 0; i < 40 && !screen.Contains(text); i++)
            {
                screen = Do("wait 0.25");
            }
            return screen;
        }

        // What the phone prints beside the screen: "dial: …", "open: …".
        public static string Printed(Action act)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            DeviceScreen.Output = output;
            try
            {
                act();
            }
            finally
            {
                Console.SetOut(console);
                DeviceScreen.Output = console;
            }
            return output.ToString();
        }

        /// <summary>The seeded customer signed in to the backend from another phone.</summary>
        public async Task<Norrivio.Chargers.FrontendCommon.DataManager> OlenaOnAnotherPhone()
        {
            var olena = new Norrivio.Chargers.FrontendCommon.DataManager(Backend.Url);
            Xunit.Assert.True(await olena.LogIn("olena@example.com", "secret123", null, string.Empty));
            return olena;
        }

        public string SignIn(string login = "olena@example.com", string password = "secret123") =>
            Do($"type EntryLogin {login}", $"type EntryPassword {password}", "tap ButtonLogin");

        public async ValueTask DisposeAsync()
        {
            await Backend.DisposeAsync();
            try
            {
                Directory.Delete(DataDir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
