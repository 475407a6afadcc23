/*
 * Builds in code a popup for one archived charging session: nine labelled rows, from the session
 * id to the payment method, followed by an OK button that pops the popup. Each value is read
 * through Row. Row turns a getter's exception into an empty value and reports it to App Center
 * Crashes, so one broken field cannot stop the popup from opening.
 */
using System;
using LanreDex.Models;
using LanreDex.Res;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace LanreDex.Views
{
    /// <summary>
    /// The charging session behind a payment of the archive (PaymentArchiveStackCell): its main
    /// values and a button that closes the popup.
    /// </summary>
    public class PaymentArchiveCSPopUp : PopupPage
    {
        public PaymentArchiveCSPopUp(ChargingSession session)
        {
            var stack = new StackLayout { Padding = new Thickness(20), Spacing = 8 };
            stack.SetDynamicResource(VisualElement.BackgroundColorProperty, "mainBackgroundColor");
            // Each value is passed as a lambda and not read here, so the getter runs inside Row's
            // try block.
            stack.Children.Add(Row(PaymentArchiveResource.ChargingSession, () => session.IdStr));
            stack.Children.Add(Row(ChargingResource.Station, () => session.StationNameStr));
            stack.Children.Add(Row(ChargingResource.Connector, () => session.PortNameStr));
            stack.Children.Add(Row(ChargingResource.Since, () => session.StartTimeStr));
            stack.Children.Add(Row(ChargingResource.SessionCompleted, () => session.StopTimeStr));
            stack.Children.Add(Row(ChargingResource.Charge, () => session.PassedKWHourHistoryStr));
            stack.Children.Add(Row(ChargingResource.Tariff, () => session.TariffStr));
            stack.Children.Add(Row(ChargingResource.Total, () => session.CostStr));
            stack.Children.Add(Row(ChargingResource.PaymentMethod, () => session.PaymentMethod));
            var buttonOk = new Button { Text = ChargingResource.ok };
            // The button only closes the popup; nothing is saved or sent.
            buttonOk.Clicked += async (sender, e) => await Navigation.PopPopupAsync();
            stack.Children.Add(buttonOk);
            // The margin and centered vertical options show the stack as a card in the middle of
            // the popup.
            Content = new Frame { Margin = new Thickness(20), VerticalOptions = LayoutOptions.Center, Content = stack };
        }

        /// <summary>
        /// The session's display getters read Station, Tariff or Payment without null checks; a
        /// value that cannot be computed is shown empty.
        /// </summary>
        static Label Row(string name, Func<string> value)
        {
            string text;
            try
            {
                text = value();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                text = string.Empty;
            }
            // A failed value still gives a row, with the name and colon followed by nothing, so
            // all nine rows are always present.
            var label = new Label { Text = $"{name}: {text}" };
            label.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            return label;
        }
    }
}
