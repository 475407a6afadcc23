/*
 * Starts the Android app: the activity stores itself in Instance, initialises Xamarin.Forms, binds
 * each shared helper interface to its Android class, and then hands control to App.
 */
using Android.App;
using Android.OS;
using LanreDex.Droid.Helpers;
using LanreDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace LanreDex.Droid
{
    /// <summary>
    /// The Android entry: sets up Xamarin.Forms, registers the platform helpers with
    /// DependencyService and loads the shared App.
    /// </summary>
    [Activity(Label = "LanreDex", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// This is set first in OnCreate, so it is available before any registered helper or App
        /// runs; it holds the most recently created activity.
        /// </summary>
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Instance = this;
            base.OnCreate(savedInstanceState);
            // Forms.Init must run before LoadApplication creates App.
            Forms.Init(this, savedInstanceState);

            // These registrations come before LoadApplication, because App may resolve these
            // helpers through DependencyService as it starts.
            DependencyService.Register<IAlert, AndroidAlert>();
            DependencyService.Register<ICardsManager, CardsManager>();
            DependencyService.Register<ICloseApp, CloseApp>();
            DependencyService.Register<ICloseApplication, CloseApplication>();
            DependencyService.Register<ICredentialsManager, CredentialsManager>();
            DependencyService.Register<IGetDistance, GetDistance>();
            DependencyService.Register<IKeyboardInteractions, KeyboardInteractions>();
            DependencyService.Register<ILogManager, LogManager>();
            DependencyService.Register<IMapSiteUrl, MapSiteUrl>();
            DependencyService.Register<IMediaService, MediaService>();
            DependencyService.Register<IScreenHelper, ScreenHelper>();
            DependencyService.Register<ISettingsService, SettingsServiceAndroid>();
            DependencyService.Register<IToast, Helpers.Toast>();

            LoadApplication(new App());
        }
    }
}
