/*
 * Scanner page that records the first scanned code and reports it through OnDisappearingEvent,
 * which forwards subscriptions to a private event. Until a scan arrives, ScannedBacode holds a
 * fallback message.
 */
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace LanreDex.Helpers
{
    public class QRScanner : ZXingScannerPage
    {
        public QRScanner() : base()
        {
            this.ScannedBacode = "Barcode was not found";
            this.OnScanResult += QRScanner_OnScanResult;
        }

        #region Events

        public event OnDisappearing OnDisappearingEvent
        {
            add
            {
                this.DisappearingEvent += value;
            }
            remove
            {
                this.DisappearingEvent -= value;
            }
        }

        private event OnDisappearing DisappearingEvent;

        #endregion

        public string ScannedBacode { get; private set; }
        public bool IsResultOpen { get; set; }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press after the main menu is opened.
            App.OpenMainMenu();
            return true;
        }

        /// <summary>
        /// Scanning stops at once, while the result is handled on the main thread. IsResultOpen
        /// lets only the first result through, so callers must reset it before another scan can be
        /// accepted.
        /// </summary>
        private void QRScanner_OnScanResult(Result result)
        {
            IsScanning = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!IsResultOpen)
                {
                    this.ScannedBacode = result.Text;
                    IsResultOpen = true;
                    DisappearingEvent?.Invoke(this.ScannedBacode);
                }
            });
        }
    }
}
