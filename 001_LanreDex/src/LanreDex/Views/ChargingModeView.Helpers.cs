using System;
using System.Threading.Tasks;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Xamarin.Forms;

namespace LanreDex.Views
{
    public partial class ChargingModeView : ContentPage
    {
        /// <summary>
        /// The selected port as UpdatePortData knows it before asking the backend; the limits the
        /// port data does not carry read as null.
        /// </summary>
        PortInfo portInfo => new PortInfo { Port = new PortLimits { Id = selectedPort.Id, MaxPower = selectedPort.MaxPower } };

        class PortInfo { public PortLimits Port { get; set; } }

        /// <summary>
        /// MaxOutputPower is in watts, like MaxAvailableEnergy; MaxPower is in kW.
        /// </summary>
        class PortLimits : PortLimitsData { public double? MaxOutputPower => MaxPower * 1000; }

        /// <summary>
        /// The fresh value, or the old one when the backend sent none.
        /// </summary>
        T ShowOldValue<T>(T? value, T? oldValue) where T : struct => value ?? oldValue ?? default;

        /// <summary>
        /// Marks the start button (the page's action button) as ready once the port limits are shown.
        /// </summary>
        void ChangeColorFabAsync() => ButtonNext.BackgroundColor = Color.FromHex("#41A250");

        /// <summary>
        /// Follows the started session: its updates come through App's subscription.
        /// </summary>
        Task MonitorChargingSessionAsync(ChargingSessionData session) => App.SubscribeChargingSessionById(session.Id);

        /// <summary>
        /// A tapped payment card becomes the carousel's current item.
        /// </summary>
        void TapCarouselItem_Tapped(object sender, EventArgs e) => FramePayment.CurrentItem = ((BindableObject)sender).BindingContext;
    }
}
