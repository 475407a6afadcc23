/*
 * Lets the user pick a charging mode (time, energy or open charging) and shows a price estimate
 * for it. The three mode buttons restyle themselves, set the shared chargingMode field and then
 * call ChargeModeChanged. The hour, minute and kWh entries check and pad their text into the curH,
 * curM and curKw fields. SetCost reads those fields, together with chargingMode, isReserv and
 * selectedPort, asks App.DataManager for an estimate and writes it to LabelValue. UpdatePortData
 * reloads the port limits and resets the entries. FindLastSession sets lastSession, which
 * StartingLastSession needs, and the back and swipe handlers leave the page by the reservation,
 * map or station-info route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;

using Microsoft.AppCenter.Crashes;

using Plugin.Connectivity;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using LanreDex.Helpers;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using CheckBox = Xamarin.Forms.CheckBox;
using ListView = Xamarin.Forms.ListView;

namespace LanreDex.Views
{
    public partial class ChargingModeView : ContentPage
    {
        /// <summary>
        /// Runs as async void, so callers don't wait for it and errors from the awaited estimate
        /// are not caught here. The price label is hidden and the busy indicator shown until the
        /// await finishes. Each branch formats cost with nfi and appends currency. If chargingMode
        /// matches none of the three modes, or the tariff step matches no case, the label is shown
        /// again with its old text.
        /// </summary>
        async void SetCost()
        {
            LabelValue.IsVisible = false;
            IndicatorPrice.IsVisible = true;
            
            if (chargingMode == ChargingMode.Minute)
            {
                // Converts the chosen hours and minutes to seconds: curH = 1, curM = 30 gives 3600
                // + 1800 = 5400.
                long totalSec = curH * 60 * 60 + curM * 60;
                // The duration is passed as the second argument when reserving and as the third
                // otherwise, so the estimate service can tell a reservation from a charging
                // session.
                if (isReserv)
                {
                    cost = await App.RunTaskWithDelay(App.DataManager.GetPaymentAmountEstimation(selectedPort.Id, totalSec, null, null, PaymentServiceEnum.LiqPay));
                }
                else
                {
                    cost = await App.RunTaskWithDelay(App.DataManager.GetPaymentAmountEstimation(selectedPort.Id, null, totalSec, null, PaymentServiceEnum.LiqPay));
                }
                LabelValue.Text = cost.ToString("n", nfi) + " " + currency;
            }
            else 
            if (chargingMode == ChargingMode.Kilowatt)
            {
                // Reads EntryKW directly rather than trusting curKw, so the estimate matches the
                // text on screen.
                curKw = Convert.ToDouble(EntryKW.Text);
                cost = await App.RunTaskWithDelay(App.DataManager.GetPaymentAmountEstimation(selectedPort.Id, null, null, curKw, PaymentServiceEnum.LiqPay));
                LabelValue.Text = cost.ToString("n", nfi) + " " + currency;
            }
            else 
            if (chargingMode == ChargingMode.OpenCharge)
            {
                // Picker index 0 means no car, so the car list is offset by one: index 2 selects
                // Cars[1].
                var car = PickerChangeCar.SelectedIndex != 0 ? App.CustomerData.Cars[PickerChangeCar.SelectedIndex - 1] : null;
                // If PriceType cannot be parsed, the step falls back to PerHour.
                var step = App.ParseEnum<PriceTypeEnum>(currentTariff.PriceType, PriceTypeEnum.PerHour);

                if (step != null)
                    switch (step)
                    {
                        // For an open session, both time-based tariffs are estimated for 10 hours
                        // (36000 seconds) of charging.
                        case PriceTypeEnum.PerMinute:
                            cost = await App.RunTaskWithDelay(App.DataManager.GetPaymentAmountEstimation(selectedPort.Id, null,3600 * 10, null, PaymentServiceEnum.LiqPay));
                            LabelValue.Text = cost.ToString("n", nfi) + " " + currency;

                            break;
                        case PriceTypeEnum.PerHour:
                            cost = await App.RunTaskWithDelay(App.DataManager.GetPaymentAmountEstimation(selectedPort.Id, null, 3600 * 10, null, PaymentServiceEnum.LiqPay));
                            LabelValue.Text = cost.ToString("n", nfi) + " " + currency;
                            break;

                        // With no car selected the estimate uses 100; otherwise it uses the
                        // battery capacity rounded up, so 52.3 becomes 53.
                        case PriceTypeEnum.PerKWh:
                            if (car == null)
                                cost = await App.RunTaskWithDelay(
                                    App.DataManager.GetPaymentAmountEstimation(selectedPort.Id, null, null, 100,
                                        PaymentServiceEnum.LiqPay));
                            else
                                cost = await App.RunTaskWithDelay(
                                    App.DataManager.GetPaymentAmountEstimation(
                                        selectedPort.Id, null, null, Math.Ceiling((double) car.BatteryCapacity),
                                        PaymentServiceEnum.LiqPay));
                            LabelValue.Text = cost.ToString("n", nfi) + " " + currency;
                            break;
                    }
            }

            LabelValue.IsVisible = true;
            IndicatorPrice.IsVisible = false;
        }

        /// <summary>
        /// Leaves lastSession unchanged when there are no sessions at all or none for the selected
        /// port.
        /// </summary>
        void FindLastSession()
        {
            if (App.LastChargingSessions != null && App.LastChargingSessions.Count() != 0)
            {
                var portSessions = App.LastChargingSessions.FindAll(session => session.Port.Id == selectedPort.Id);

                if (portSessions.Count != 0)
                {
                    // Sorts the port's sessions by stop date, oldest first, so Last() returns the
                    // most recently stopped session. The cast expects every matching session to
                    // have a stop date.
                    portSessions.Sort((a, b) =>
                    {
                        var dateA = (DateTime) a.ChargeStopDate;
                        var dateB = (DateTime) b.ChargeStopDate;
                        return DateTime.Compare(dateA, dateB);
                    });
                    
                    lastSession = portSessions.Last();
                }
            }
        }
        /// <summary>
        /// The open-charge button is highlighted and the other two are dimmed. EntryKW becomes
        /// read-only because this mode takes no amount.
        /// </summary>
        async void FreeChargers_Clicked(object sender, EventArgs e)
        {
            GridInfoFree.IsVisible = true;
            GridInfoTime.IsVisible = false;
            GridInfoKwt.IsVisible = false;
            LabelEnterKw.Text = Res.ChargingResource.UnlimitCharge + ":";
            LabelSelectReserv.IsVisible = true;
            FreeChargers.BackgroundColor = Color.FromHex("#41A250");
            FreeChargers.TextColor = Color.FromHex("#FFFFFF");
            TimeChargers.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            KWChargers.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            TimeChargers.BackgroundColor = (Color)Application.Current.Resources["personalButtonBackground"];
            KWChargers.BackgroundColor = (Color)Application.Current.Resources["personalButtonBackground"];
            TimeChargers.BorderWidth = 0;
            KWChargers.BorderWidth = 0;
            FreeChargers.BorderWidth = 2;
            KWChargers.Opacity = 0.7;
            FreeChargers.Opacity = 1;
            TimeChargers.Opacity = 0.7;
            FreeChargers.FontAttributes = FontAttributes.Bold;
            TimeChargers.FontAttributes = FontAttributes.None;
            KWChargers.FontAttributes = FontAttributes.None;
            EntryKW.IsReadOnly = true;
            EntryKW.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            chargingMode = ChargingMode.OpenCharge;
            // A stored "IsShow" preference of "false" turns the info popup off. Nothing in this
            // handler sets isNeedToShowModal back to true.
            if (Preferences.Get("IsShow", "default") == "false")
            {
                isNeedToShowModal = false;
            }
            if (isNeedToShowModal == true)
            {
                await Navigation.PushPopupAsync(new InfoCharge(ChargingMode.OpenCharge, true));
            }

            // Runs after chargingMode is set, so it sees the new mode.
            ChargeModeChanged();
        }
        /// <summary>
        /// Unlike the other two mode buttons, this one shows no info popup and does not change
        /// EntryKW.
        /// </summary>
        void TimeChargers_Clicked(object sender, EventArgs e)
        {
            GridInfoFree.IsVisible = false;
            GridInfoTime.IsVisible = true;
            GridInfoKwt.IsVisible = false;
            TimeChargers.BackgroundColor = Color.FromHex("#41A250");
            TimeChargers.TextColor = Color.FromHex("#FFFFFF");
            FreeChargers.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            KWChargers.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            FreeChargers.BackgroundColor = (Color)Application.Current.Resources["personalButtonBackground"];
            KWChargers.BackgroundColor = (Color)Application.Current.Resources["personalButtonBackground"];
            TimeChargers.BorderWidth = 2;
            KWChargers.BorderWidth = 0;
            FreeChargers.BorderWidth = 0;
            LabelSelectReserv.IsVisible = false;
            KWChargers.Opacity = 0.7;
            FreeChargers.Opacity = 0.7;
            TimeChargers.Opacity = 1;
            FreeChargers.FontAttributes = FontAttributes.None;
            TimeChargers.FontAttributes = FontAttributes.Bold;
            KWChargers.FontAttributes = FontAttributes.None;
            chargingMode = ChargingMode.Minute;
            ChargeModeChanged();
        }
        /// <summary>
        /// EntryKW is reset to "0" and made editable so the user can type an energy amount.
        /// </summary>
        async void KWChargers_Clicked(object sender, EventArgs e)
        {
            EntryKW.Text = "0";
            GridInfoKwt.IsVisible = true;
            GridInfoFree.IsVisible = false;
            GridInfoTime.IsVisible = false;
            LabelEnterKw.Text = Res.ChargingResource.EnterKwH;
            LabelSelectReserv.IsVisible = true;
            KWChargers.BackgroundColor = Color.FromHex("#41A250");
            KWChargers.BorderWidth = 2;
            FreeChargers.BackgroundColor = (Color)Application.Current.Resources["personalButtonBackground"];
            FreeChargers.BorderWidth = 0;
            TimeChargers.BackgroundColor = (Color)Application.Current.Resources["personalButtonBackground"];
            TimeChargers.BorderWidth = 0;
            KWChargers.Opacity = 1;
            FreeChargers.Opacity = 0.7;
            TimeChargers.Opacity = 0.7;
            FreeChargers.FontAttributes = FontAttributes.None;
            TimeChargers.FontAttributes = FontAttributes.None;
            KWChargers.FontAttributes = FontAttributes.Bold;
            EntryKW.IsReadOnly = false;
            KWChargers.TextColor = Color.FromHex("#FFFFFF");
            FreeChargers.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            TimeChargers.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            var car = PickerChangeCar.SelectedIndex == 0 ? null : App.CustomerData.Cars[PickerChangeCar.SelectedIndex - 1];
            chargingMode = ChargingMode.Kilowatt;
            EntryKW.Text = "0";
            if (Preferences.Get("IsShow", "default") == "false")
            {
                isNeedToShowModal = false;

            }
            if (isNeedToShowModal == true)
            {
                await Navigation.PushPopupAsync(new InfoCharge(ChargingMode.Kilowatt, true));
            }

            ChargeModeChanged();
        }
        /// <summary>
        /// Checks the hours together with the current minutes once the hours entry loses focus. Any
        /// conversion error is logged and curH keeps its previous value.
        /// </summary>
        void EntryHours_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                var hours = EntryHours.Text;
                // An empty entry means zero hours. The method returns before the minute checks.
                if (hours == string.Empty)
                {
                    EntryHours.Placeholder = "00";
                    curH = 0;
                    return;
                }
                curH = Convert.ToInt32(hours);
                if (EntryMinutes.Text == string.Empty)
                    curM = 0;
                else
                    curM = Convert.ToInt32(EntryMinutes.Text);

                // More than 10 hours is rejected and the hours are cleared.
                if (curH > 10 || curH < 0)
                {
                    EntryHours.Text = string.Empty;
                    Toast.ToastShort(Navigation, Res.ChargingResource.IncorrectTime);
                    EntryHours.Placeholder = "00";
                    curH = 0;
                }
                else
                if ((curM + curH * 60) > 60 && isReserv == true)
                {
                    EntryMinutes.Text = string.Empty;
                    EntryHours.Text = string.Empty;
                    Toast.ToastShort(Navigation, Res.ChargingResource.CannotReservePort);
                    EntryMinutes.Placeholder = "00";
                    curM = 0;
                    curH = 0;
                }
                else
                if ((curM + curH * 60) > 600)
                {
                    Toast.ToastShort(Navigation, Res.ChargingResource.Charge10Hours);
                    curM = 0;
                    EntryHours.Placeholder = "00";
                    curH = 0;
                    EntryMinutes.Text = string.Empty;
                    EntryHours.Text = string.Empty;
                }
                else
                if (((Convert.ToInt32(hours)) < 10) && ((Convert.ToInt32(hours)) >= 0) && (hours.Length == 1))
                {
                    EntryHours.Text = "0" + hours;
                }
            }
            catch (Exception exc)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
                Console.WriteLine(exc.Message);
            }
        }
        /// <summary>
        /// Ignores taps that come within 500 ms of the previous click.
        /// </summary>
        async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
                return;
            // If the user came here to cancel a reservation and start charging, Back returns to
            // the reservation process page for reservSession.
            if (isCancelReservAndStartCharging)
            {
                await App.PushAsync(new ReservProcessPage(reservSession, false));
            }
            else if (isFromReserv || isFromMap)
                await App.PopToMainMenuPage(new MapPage());
            else
            {
                try
                {
                    // These static fields are set before StationInfoPage is created so that page
                    // can pick up the port that was clicked.
                    StationInfoPage.PortDataOnClick = selectedPort;
                    NativeStationInfoView.ClickFlagg = true;
                    // Swaps in the fresher copy of the station from App.AllStations when one
                    // exists. Otherwise the current station object is kept.
                    var newStation = App.AllStations.FirstOrDefault(s => s.Value.Id == station.Id).Value;

                    if (newStation != null)
                    {
                        station = newStation;
                    }

                    await Navigation.PushModalAsync(new StationInfoPage(station: station));
                    // This page is popped after the station page is pushed modally, and it is also
                    // popped in the catch block, so the user always leaves this page.
                    await App.PopAsync();
                }
                catch (Exception exc)
                {
                    await App.PopAsync();
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
                }
            }
        }

        async void SupportInfo_Clicked(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
                return;
            await App.PushAsync(new SupportPage());
        }
        /// <summary>
        /// Pads the kWh text to three digits and limits it to 100. Decimal separators are removed
        /// before parsing, so "0.5" is read as 5 and shown as "005". Setting Text inside this
        /// handler raises the event again with the new text.
        /// </summary>
        void EntryKW_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var kwh = EntryKW.Text;
                int KWH;
                // A null text counts as 1.
                if (EntryKW.Text == null)
                    KWH = 1;
                else
                {
                    KWH = Convert.ToInt32(EntryKW.Text.Replace(".", string.Empty)
                        .Replace(",", string.Empty));
                }

                if (KWH > 100)
                {
                    // Above 100, the last typed character is dropped, so "1234" becomes "123".
                    EntryKW.Text = EntryKW.Text.Remove(EntryKW.Text.Length - 1);
                }
                if (KWH >= 0 && KWH < 10)
                {
                    EntryKW.Text = "00" + System.Convert.ToString(KWH);
                }
                if (KWH >= 10 && KWH < 100)
                {
                    EntryKW.Text = "0" + System.Convert.ToString(KWH);
                }
                if (KWH == 100)
                {
                    EntryKW.Text = System.Convert.ToString(KWH);
                }
                if (EntryKW.Text == ".")
                {
                    EntryKW.Text = EntryKW.Text.Remove(EntryKW.Text.Length - 1);
                }
                curKw = Convert.ToDouble(EntryKW.Text);
                // The estimate is only requested for values up to 100.
                if (KWH <= 100) SetCost();
            }
            catch (Exception exc)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
                // A text that cannot be parsed lands here, and an empty entry is reset to "000".
                if (EntryKW.Text == "")
                {
                    EntryKW.Text = "000";
                }
                Console.WriteLine(exc.Message);
            }
        }
        /// <summary>
        /// Shared by the hour and minute entries. Each keeps at most two digits.
        /// </summary>
        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var entry = (CustomEntry)sender;

                if (entry.Text == string.Empty)
                    return;

                // A non-digit is assumed to be the last character typed and is removed.
                if (!entry.Text.All(char.IsDigit))
                {
                    entry.Text = entry.Text.Remove(entry.Text.Length - 1);
                    return;
                }

                if (entry.Text.Length > 2)
                    entry.Text = entry.Text.Remove(entry.Text.Length - 1);

                var value = Convert.ToInt32(entry.Text);

                // A zero value clears the text so the placeholder shows instead.
                if (value == 0)
                    entry.Text = string.Empty;

            }
            catch (Exception exc)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
                Console.WriteLine(exc.Message);
            }

        }
        /// <summary>
        /// These tap handlers open the same info popup the mode buttons use, with the popup's
        /// second argument varying by mode.
        /// </summary>
        async void InfoOpenChargeTapped(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new InfoCharge(ChargingMode.OpenCharge, false));
        }
        async void InfoTimeTapped(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new InfoCharge(ChargingMode.Minute, true));
        }

        async void InfoKwtTapped(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new InfoCharge(ChargingMode.Kilowatt, false));
        }
        /// <summary>
        /// Replaces an empty or padded-zero entry with "0" when the entry gets focus.
        /// </summary>
        void EntryKW_Focused(object sender, FocusEventArgs e)
        {
            if (EntryKW.Text == null || EntryKW.Text == "000")
                EntryKW.Text = System.Convert.ToString(0);
        }
        /// <summary>
        /// Reloads the port from the server and resets every amount entry to empty, using the new
        /// limits as placeholders. Errors are only written to the console.
        /// </summary>
        async Task UpdatePortData()
        {
            try
            {
                await App.CheckConnectionAsync("ChargingModePage.cs UpdatePortData method 535");
                var updatePort = await App.RunTaskWithDelay(App.DataManager.GetPortById(portInfo.Port.Id));

                // ShowOldValue is given the new value first and the cached port value second for
                // each limit.
                var maxEnergy = (long) ShowOldValue(updatePort.MaxAvailableEnergy, portInfo.Port.MaxOutputPower);
                var kWh = Math.Round(ShowOldValue(updatePort.MaxKwhSessionLimit, portInfo.Port.MaxKwhSessionLimit), 1);

                var maxPortTime = (double) ShowOldValue((updatePort.MaxAvailableTime/3600),
                    (portInfo.Port.MaxAvailableTime/3600));

                // The energy value is divided by 1000 and rounded to one decimal: 22000 becomes
                // 22.
                var maxPowerKw = Math.Round((double) maxEnergy/1000, 1);
                LabelMaxPower.Text = maxPowerKw + " kW ";
                LabelMaxSession.Text = Convert.ToInt32(kWh).ToString("0");
                ChangeColorFabAsync();

                if (chargingMode == ChargingMode.Minute)
                {
                    // Splits the hour limit into hours and minutes: 2.5 gives the placeholder "02"
                    // and 150 − 120 = 30 minutes, shown as "30". Ten hours or more, or a negative
                    // value, shows "00" hours.
                    var hourPart = maxPortTime >= 10 || maxPortTime < 0 ? 0 : Math.Abs((int) maxPortTime);

                    EntryHours.Placeholder = hourPart.ToString("00");
                    EntryHours.Text = null;
                    curH = 0;

                    var minutesPart = Convert.ToInt32(maxPortTime * 60 - (int) maxPortTime * 60);

                    curM = 0;
                    EntryMinutes.Placeholder = minutesPart.ToString("00");
                    EntryMinutes.Text = null;
                }

                if (chargingMode == ChargingMode.Kilowatt)
                {
                    curKw = 0;
                    EntryKW.Placeholder = Convert.ToInt32(kWh).ToString("000");
                    EntryKW.Text = null;
                }

                if (chargingMode == ChargingMode.OpenCharge)
                {
                    curKw = 0;
                    EntryKW.Placeholder = Convert.ToInt32(kWh).ToString("000");
                    EntryKW.Text = null;
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
            }
        }

        /// <summary>
        /// Applies only when both the main and the bonus account are empty or zero. It finds the
        /// index of the main card, using 0 if the main card is first or none is marked main.
        /// </summary>
        void SetPaymentIndex()
        {
            if ((App.MainAcc.AvailableAmount == null || App.MainAcc.AvailableAmount == 0) &&
                (App.BonusAcc.AvailableAmount == null || App.BonusAcc.AvailableAmount == 0))
            {
                var mainCardIndex = App.Cards.FindIndex(card => card.IsMain);
                mainCardIndex = mainCardIndex > 0 ? mainCardIndex : 0;
            }
        }

        /// <summary>
        /// Same route as ButtonBack_Tapped, but without the reservation-cancel case.
        /// </summary>
        async void OnSwipedLeft(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
                return;
            if (isFromReserv || isFromMap)
                await App.PopToMainMenuPage(new MapPage());
            else
            {
                try
                {
                    StationInfoPage.PortDataOnClick = selectedPort;
                    NativeStationInfoView.ClickFlagg = true;
                    var newStation = App.AllStations.FirstOrDefault(s => s.Value.Id == station.Id).Value;

                    if (newStation != null)
                    {
                        station = newStation;
                    }

                    await Navigation.PushModalAsync(new StationInfoPage(station: station));
                    await App.PopAsync();
                }
                catch (Exception exc)
                {
                    await App.PopAsync();
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
                }
            }
        }

        /// <summary>
        /// Sends the stop request only while the reservation has no stop date yet.
        /// </summary>
        async Task StopReservation()
        {
            if (reservSession.ReservationStopDate == null)
            {
                await App.RunTaskWithDelay(App.DataManager.StopReservation(reservSession.Id));
            }
        }

        public async Task<bool> ShowAlert()
        {
            bool answer = await DisplayAlert(Res.ChargingResource.ConfirmAction, Res.ChargingResource.RepeatSession, Res.ChargingResource.Yes, Res.ChargingResource.No);
            return answer;
        }

        /// <summary>
        /// Needs lastSession to have been set by FindLastSession and MaxEnergyConsumed to have a
        /// value, because both are read to build the question.
        /// </summary>
        async void StartingLastSession(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert(Res.ChargingResource.ConfirmAction, Res.ChargingResource.RepeatSession + " " + Res.ChargingResource.On + " " + lastSession.MaxEnergyConsumed.Value.ToString() + " " + Res.ChargingResource.kW + " ?", Res.ChargingResource.Yes, Res.ChargingResource.No);
            if (answer == true)
            {
                Console.WriteLine("StartingLastSession");
                var result = false;
                // Repeats the previous session through StartCharging, and the returned status is
                // written to the console.
                result = await StartCharging(lastSession);

                Console.WriteLine("StartingLastSession[status]: " + result.ToString());
            }
        }
    }
}
