/*
 * Declares a private three-value enum nested in the partial page class, and a settable data class
 * pairing a name and text with a payment flag.
 */
using OnScreenSizeMarkup.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    public partial class ChargingProcessView : ContentPage
    {
        private enum ShownInfo
        {
            KwhPassed,
            Percents,
            Payments
        }
    }

    public class CircleData
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public bool IsPay { get; set; }
    }
}
