using XLabs.Ioc;
using ZXing;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZXing.Net.Mobile.Forms.ZXingScannerPage;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QrScanView : ContentView
    {
        public event ScanResultDelegate OnScanResult;
        public QrScanView(bool isVisible = true, Grid flashGrid = null)
        {
            InitializeComponent();

            zxingDefaultOverlay.TopText = Resource.TextBringTheSmartphone;
            // Kept blank so no caption appears under the frame. The top text carries the hint.
            zxingDefaultOverlay.BottomText = string.Empty;

            if (flashGrid != null)
            {
                zxingDefaultOverlay.Children.Add(flashGrid);
                // Places the caller's grid in the overlay's row 2, under the scan frame. It is
                // added first so it belongs to the overlay grid when its row is set.
                Grid.SetRow(flashGrid, 2);
            }
        }


        /// <summary>
        /// Indicates whether the camera preview is scanning
        /// </summary>
        /// <value><c>true</c> if this instance is scanning; otherwise, <c>false</c>.</value>
        public bool IsScanning
        {
            get { return zxingScannerView.IsScanning; }
            set { zxingScannerView.IsScanning = value; }
        }

        /// <summary>
        /// Indicates whether the page should be analyzing the video feed
        /// </summary>
        /// <value><c>true</c> if this instance is analyzing; otherwise, <c>false</c>.</value>
        public bool IsAnalyzing
        {
            get { return zxingScannerView.IsAnalyzing; }
            set { zxingScannerView.IsAnalyzing = value; }
        }


        public void ToggleTorch()
        {
            zxingScannerView.ToggleTorch();
        }

        public void UnToggleTorch()
        {
            // Sets the torch off directly instead of toggling, so calling this while it is already
            // off leaves it off.
            zxingScannerView.IsTorchOn = false;
        }

        private void ZXingScannerView_OnScanResult(Result result)
        {
            // With no subscribers, the scan result is dropped.
            OnScanResult?.Invoke(result);
        }
    }
}
