using System.ComponentModel;

namespace LanreDex.Helpers
{
    /// <summary>
    /// One payment-option card of the RefillPage and ChargingModeView carousels. SecureCardNumber
    /// notifies because ChargingModeView.Selections rewrites the account balances on cards already shown.
    /// </summary>
    public class CardsModelCarousel : INotifyPropertyChanged
    {
        string secureCardNumber;

        public event PropertyChangedEventHandler PropertyChanged;

        public string AboutCard { get; set; }
        public string SecureCardNumber
        {
            get => secureCardNumber;
            set { secureCardNumber = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SecureCardNumber))); }
        }
        public string SvgSourceImage { get; set; }
        public bool IsVisibleDescription { get; set; }
        public bool IsVisibleSvg { get; set; }
        public bool IsVisibleDescriptionNumber { get; set; }
        public string CardDescription { get; set; }
    }
}
