// Stand-in for the ZXing.Net.Mobile.Forms package (not served by NuGet here): only the members LanreDex calls; a headless scanner whose camera is the driver's Scan(text).
using Xamarin.Forms;
using ZXing;

namespace ZXing.Mobile
{
    // Keeps the namespace in the assembly so the app's `using` line compiles.
    internal static class NamespaceMarker
    {
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }
    }

    public class ZXingScannerView : View
    {
        public event ZXingScannerPage.ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        public bool IsAnalyzing { get; set; } = true;

        public bool IsTorchOn { get; set; }

        public void ToggleTorch()
        {
            IsTorchOn = !IsTorchOn;
        }

        // Driver entry point: the camera sees a QR code holding this text; it is delivered only while scanning and analyzing.
        public bool Scan(string text)
        {
            if (!IsScanning || !IsAnalyzing)
            {
                return false;
            }
            OnScanResult?.Invoke(CreateResult(text));
            return true;
        }

        internal static Result CreateResult(string text)
        {
            return new Result(text, null, null, BarcodeFormat.QR_CODE);
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
        public string TopText { get; set; }

        public string BottomText { get; set; }
    }
}
