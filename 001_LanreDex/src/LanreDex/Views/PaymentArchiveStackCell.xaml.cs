/*
 * A list cell that shows one archived payment, with its BindingContext expected to be a Payment.
 * The constructor builds the XAML layout and then fills the caption labels from resource strings.
 * Tapping the cell shows or hides its details and recolours it. Tapping the charging session opens
 * a popup for it, and swiping left pops the page.
 */
using System;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using LanreDex.Models;
using LanreDex.Res;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentArchiveStackCell : ContentView
    {
        public PaymentArchiveStackCell()
        {
            InitializeComponent();

            // The captions must be set after InitializeComponent, because the labels only exist
            // once the XAML has been loaded.
            SetStaticLabels();
        }

        public void SetStaticLabels()
        {
            LabelNoOfPayment.Text = PaymentArchiveResource.PaymentNo;
            LabelStatus.Text = PaymentArchiveResource.Status;
            LabelPaymentMethod.Text = PaymentArchiveResource.PaymentMethod;
            LabelChargingSession.Text = PaymentArchiveResource.ChargingSession;
            LabelBalance.Text = PaymentArchiveResource.Balance;
        }

        public void ArchiveCell_Tapped(object sender, EventArgs e)
        {
            // The sender must be a Grid whose name scope holds an element called "Details". If it
            // does not, the cast or the lookup fails.
            var Details = ((Grid)sender).FindByName<Grid>("Details");
            ChargingSession curChargingSession = ((Payment)BindingContext).CurChargingSession;

            Details.IsVisible = !Details.IsVisible;


            if (Details.IsVisible)
            {
                AmountPaidText.TextColor = Color.FromHex("#FFFFFF");
                AmountHGVText.TextColor = Color.FromHex("#FFFFFF");
                DateText.TextColor = Color.FromHex("#FFFFFF");
                TypeText.TextColor = Color.FromHex("#FFFFFF");
                // A null session takes the else branch, so a payment with no session is shown in
                // green like any non-reservation.
                if (curChargingSession != null &&
                    curChargingSession.SessionType == SessionTypeEnum.Reservation)
                {
                    frame.BackgroundColor = Color.FromHex("#a558de");
                    frame.BorderColor = Color.FromHex("#a558de");
                }
                else
                {
                    frame.BackgroundColor = Color.FromHex("#41A250");
                    frame.BorderColor = Color.FromHex("#41A250");
                }
            }
            else
            {
                frame.BackgroundColor = (Color)Application.Current.Resources["personalButtonBackground"];
                frame.BorderColor = (Color)Application.Current.Resources["personalButtonBackground"];
                // The amount and type colours are bound again because the direct white assignment
                // above replaced their bindings.
                AmountPaidText.SetBinding(Label.TextColorProperty, "AmoundColor");
                TypeText.SetBinding(Label.TextColorProperty, "TypeColor");
                AmountHGVText.TextColor = (Color)Application.Current.Resources["mainTextColor"];
                DateText.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            }
        }

        private async void ChargingSession_Tapped(object sender, EventArgs e)
        {
            ChargingSession paymentTransaction = ((Payment)BindingContext).CurChargingSession;
            // A payment without a charging session opens no popup, so the tap does nothing.
            if (paymentTransaction != null)
            {
                await Navigation.PushPopupAsync(new PaymentArchiveCSPopUp(paymentTransaction));
            }
        }

        private async void OnSwipedLeft(object sender, EventArgs e)
        {
            // When App.IsClickDelayed returns true the swipe is dropped and the page stays.
            if (App.IsClickDelayed())
                return;

            await App.PopAsync();
        }
    }
}
