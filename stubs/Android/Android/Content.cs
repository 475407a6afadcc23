// Stand-in for Mono.Android's Android.Content, Android.Content.Res and Android.Util (called members only).
using System.IO;
using Xamarin.Forms.Platform.Android;

namespace Android.Content
{
    public class Context
    {
        /// <summary>The app's private files folder: files/ under the data folder.</summary>
        public Java.IO.File FilesDir
        {
            get
            {
                var path = Path.Combine(DeviceScreen.DataDir, "files");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }
    }

    public class Intent
    {
        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        /// <summary>The system's resources; its display has density 3 (a 360x780 dp, 1080x2340 px screen).</summary>
        public static Resources System { get; } = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics { Density = 3f };
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public float Density { get; set; }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}
