/*
 * Shows a busy popup that cannot be dismissed with the back button. The animation shown matches
 * the resolved theme. Each time the popup appears, it starts a background timeout tied to a fresh
 * cancellation source. If 15 seconds pass before it disappears, every open popup is closed.
 * Disappearing cancels that source, so the pending delay throws and the exception is swallowed.
 */
using System.Threading;
using System.Threading.Tasks;
using Norrivio.Chargers.FrontendCommon;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityIndicatorPopUp
    {
        /// <summary>
        /// Milliseconds, so the popup is force-closed after 15 seconds.
        /// </summary>
        private const int TimeoutDelay = 15000;

        /// <summary>
        /// Replaced on each appearance; OnDisappearing cancels the current instance to stop its
        /// pending timeout.
        /// </summary>
        private CancellationTokenSource timeoutCancelTokenSource;

        public ActivityIndicatorPopUp()
        {
            InitializeComponent();

            var theme = SettingsView.CurrTheme;
            // The system-theme setting is stored, then mapped to a concrete theme for picking the
            // animation; dark and unspecified both map to Black.
            if (theme == SettingsView.Theme.SystemTheme)
            {
                App.SetProperty("Theme", SettingsView.Theme.SystemTheme);
                App.currTheme = SettingsView.Theme.SystemTheme.ToString();

                switch (Application.Current.RequestedTheme)
                {
                    case OSAppTheme.Dark:
                        theme = SettingsView.Theme.Black;
                        break;
                    case OSAppTheme.Light:
                        theme = SettingsView.Theme.White;
                        break;
                    case OSAppTheme.Unspecified:
                    default:
                        theme = SettingsView.Theme.Black;
                        break;
                }
            }
            // Any theme other than Black shows the light animation.
            if (theme == SettingsView.Theme.Black)
            {
                AnimationViewDark.IsVisible = true;
                AnimationViewWhite.IsVisible = false;
            }
            else
            {
                AnimationViewDark.IsVisible = false;
                AnimationViewWhite.IsVisible = true;
            }
        }

        protected override void OnAppearing()
        {
            timeoutCancelTokenSource = new CancellationTokenSource();
            // Not awaited, so OnAppearing returns while the timeout runs.
            Task.Run(Timeout, timeoutCancelTokenSource.Token).Forget();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            timeoutCancelTokenSource?.Cancel();
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Disable back button when activity indicator is active.
            return true;
        }

        private async Task Timeout()
        {
            try
            {
                await Task.Delay(TimeoutDelay, timeoutCancelTokenSource.Token);
                // Catches a cancellation that arrives just after the delay completes, so a popup
                // that has already gone does not close others.
                timeoutCancelTokenSource.Token.ThrowIfCancellationRequested();
                // Pops all popups, not only this one.
                await Navigation.PopAllPopupAsync();
            }
            catch
            {
                // When everything OK
            }
        }
    }
}
