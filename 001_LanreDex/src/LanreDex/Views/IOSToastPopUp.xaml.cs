/*
 * Shows a message in a popup that closes itself. Appearing starts a background delay, and when the
 * delay ends every popup is closed, unless disappearing has cancelled the delay first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Norrivio.Chargers.FrontendCommon;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IOSToastPopup : PopupPage
    {
        private int timeoutDelay = 0;
        private CancellationTokenSource timeoutCancelTokenSource;
        public IOSToastPopup(string message, int timeoutDelay)
        {

            InitializeComponent();

            this.timeoutDelay = timeoutDelay;
            LabelToastMessage.Text = message;
        }

        protected override void OnAppearing()
        {
            timeoutCancelTokenSource = new CancellationTokenSource();

            // The delay runs on a background task, so OnAppearing returns at once. Each appearance
            // gets a new token, so each showing has its own timeout.
            Task.Run(Timeout, timeoutCancelTokenSource.Token).Forget();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Cancelling stops a pending Timeout, so a popup closed early does not close other
            // popups later.
            timeoutCancelTokenSource?.Cancel();

            base.OnDisappearing();
        }

        async Task Timeout()
        {
            try
            {
                await Task.Delay(timeoutDelay, timeoutCancelTokenSource.Token);
                // This check catches a cancel that arrives just after the delay has finished.
                timeoutCancelTokenSource.Token.ThrowIfCancellationRequested();

                // This closes every popup on the stack, not only this one.
                await this.Navigation.PopAllPopupAsync();
            }
            catch
            {
                //ignored
            }
        }
    }
}
