/*
 * The helpers are resolved after a full boot through AppSession, and each test starts and disposes
 * its own session. Results are checked either from the helper's return value or from the text
 * screen that app.Do returns. Waiting on the device, as with alerts, is done by holding the
 * helper's task and driving the screen with commands.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanreDex.Helpers;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace LanreDex.Tests
{
    // The Android helpers, as MainActivity registers them, called on the phone's main loop.
    public class AndroidTests
    {
        /// <summary>
        /// The DependencyService lookup runs inside DeviceScreen.Invoke, so it happens on the main
        /// loop, as does every helper call below that goes through Invoke.
        /// </summary>
        static T Get<T>() where T : class => DeviceScreen.Invoke(() => DependencyService.Get<T>());

        [Fact]
        public async Task TheRegisteredRendererRoundsTheLogInButton()
        {
            await using var app = await AppSession.StartAsync();
            Assert.Contains("RoundedButton#ButtonLogin \"LOG IN\" (corner radius 20)", app.Do("show"));
        }

        [Fact]
        public async Task AnAlertsAnswerReachesTheCaller()
        {
            await using var app = await AppSession.StartAsync();
            // Display's task is held without awaiting, since it completes only once the alert is
            // answered through the screen commands that follow.
            var answer = DeviceScreen.Invoke(() => Get<IAlert>().Display("Card", "Which one?", "RFID", "PnC", "Cancel"));
            var screen = app.Do("show");
            Assert.Contains("Which one?", screen);
            Assert.Contains("Cancel", screen);
            // Answering by a button's text completes the held task with that same text.
            app.Do("answer PnC");
            Assert.Equal("PnC", await answer);
        }

        [Fact]
        public async Task TheLogManagerWritesListsReadsAndDeletesAFile()
        {
            await using var app = await AppSession.StartAsync();
            var log = Get<ILogManager>();
            // Two entries go into one file, a request tagged "list" and then an error; the reads
            // below check both type headers and that the request was written first.
            await DeviceScreen.Invoke(() => log.SaveTextAsync("api.log", "GET /stations", "list", isRequest: true));
            await DeviceScreen.Invoke(() => log.SaveTextAsync("api.log", "timeout", isError: true));
            Assert.Contains("api.log", await DeviceScreen.Invoke(() => log.GetFilesAsync()));
            var text = await DeviceScreen.Invoke(() => log.LoadTextAsync("api.log"));
            Assert.Contains("Type: Request (list)\n", text);
            Assert.Contains("Type: Error\n", text);
            Assert.True(text.IndexOf("GET /stations") < text.IndexOf("timeout"));

            await DeviceScreen.Invoke(() => log.DeleteAsync("api.log"));
            Assert.False(await DeviceScreen.Invoke(() => log.ExistsAsync("api.log")));
        }

        [Fact]
        public async Task AnImageIsResizedWithinItsBoundsAndABadOneIsLeftAsItIs()
        {
            await using var app = await AppSession.StartAsync();
            static byte[] Png(int width, int height)
            {
                using var bitmap = new SKBitmap(width, height);
                bitmap.Erase(SKColors.Green);
                return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
            }
            var media = Get<IMediaService>();
            // The expected sizes keep the aspect ratio inside the bounds: 100×200 into 50×50
            // scales by 0.25 to 25×50, and 300×100 into 60×60 scales by 0.2 to 60×20.
            using (var tall = SKBitmap.Decode(DeviceScreen.Invoke(() => media.ResizeImage(Png(100, 200), 50, 50))))
            {
                Assert.Equal((25, 50), (tall.Width, tall.Height));
            }
            using (var wide = SKBitmap.Decode(DeviceScreen.Invoke(() => media.ResizeImage(Png(300, 100), 60, 60))))
            {
                Assert.Equal((60, 20), (wide.Width, wide.Height));
            }
            // A photo already at the size asked for, as a file.
            var photo = Path.Combine(app.DataDir, "photo.png");
            // A fresh session's data directory may not exist yet, so it is created before the
            // photo is written.
            Directory.CreateDirectory(app.DataDir);
            File.WriteAllBytes(photo, Png(50, 50));
            using (var sameSize = SKBitmap.Decode(DeviceScreen.Invoke(() => media.ResizeImage(photo, 50, 50))))
            {
                Assert.Equal((50, 50), (sameSize.Width, sameSize.Height));
            }
            var notAnImage = new byte[] { 1, 2, 3 };
            // Bytes that do not decode come back as the very same array, while a path with no file
            // yields an empty array.
            Assert.Same(notAnImage, DeviceScreen.Invoke(() => media.ResizeImage(notAnImage, 50, 50)));
            Assert.Empty(DeviceScreen.Invoke(() => media.ResizeImage("/nonexistent.png", 50, 50)));
        }

        [Fact]
        public async Task AShortToastIsShortAndALongOneReplacesIt()
        {
            await using var app = await AppSession.StartAsync();
            var toast = Get<IToast>();
            // Run performs the call on the main loop; the toast is then read from
            // DeviceScreen.Toasts, where the last one shown is last.
            DeviceScreen.Run(() => toast.ToastShort(null, "Saved"));
            var shortToast = DeviceScreen.Toasts.Last();
            Assert.Equal(("Saved", false), (shortToast.Text, shortToast.IsLong));

            DeviceScreen.Run(() => toast.ToastLong(null, "Card removed"));
            Assert.True(DeviceScreen.Toasts.Last().IsLong);
            // Showing the long toast cancels the short one, so the flag is checked on the earlier
            // object still held from above.
            Assert.True(shortToast.Cancelled);
        }
    }
}
