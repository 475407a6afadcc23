/*
 * Drives the selection logic of a Xamarin.Forms charging page. RefreshPage reads the current
 * tariff's price type to highlight either the time or the kWh button group and set chargingMode.
 * It then fills the price labels and shows the car picker only to logged-in users, and calls
 * ChargeModeChanged and SetCost last. The other handlers react to events: opening the single
 * active session or the session list, relabelling the next button as the payment carousel moves,
 * rewriting account balances when the app reports an "Accounts" change, and prefilling the kWh
 * entry from the chosen car.
 */
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using Xamarin.Forms;

namespace LanreDex.Views
{
    public partial class ChargingModeView : ContentPage
    {
        private void RefreshPage()
        {
            // PerHour is passed as the default value for the tariff's price type. PerHour and
            // PerMinute share one branch, and both end in ChargingMode.Minute.
            switch (App.ParseEnum<PriceTypeEnum>(currentTariff.PriceType, PriceTypeEnum.PerHour))
            {
                case PriceTypeEnum.PerHour:
                case PriceTypeEnum.PerMinute:
                    {
                        TimeChargers.IsVisible = true;
                        GridInfoTime.IsVisible = true;
                        KWChargers_Grid.IsVisible = false;
                        shadowKWChargers.IsVisible = false;
                        GridInfoKwt.IsVisible = false;

                        // The selected button gets a green background, white text, border 2 and
                        // full opacity. The other two get theme resource colours, no border and
                        // opacity 0.7. The kWh branch uses the same scheme.
                        TimeChargers.BackgroundColor = Color.FromHex("#41A250");
                        KWChargers.BackgroundColor = (Color)Application.Current.Resources["personalButtonBackground"];
                        FreeChargers.BackgroundColor = (Color)Application.Current.Resources["personalButtonBackground"];

                        TimeChargers.TextColor = Color.FromHex("#FFFFFF");
                        KWChargers.TextColor = (Color)Application.Current.Resources["mainTextColor"];
                        FreeChargers.TextColor = (Color)Application.Current.Resources["mainTextColor"];

                        TimeChargers.BorderWidth = 2;
                        KWChargers.BorderWidth = 0;
                        FreeChargers.BorderWidth = 0;

                        KWChargers.Opacity = 0.7;
                        FreeChargers.Opacity = 0.7;

                        TimeChargers.Opacity = 1.0;

                        chargingMode = ChargingMode.Minute;
                        break;
                    }
                case PriceTypeEnum.PerKWh:
                    {
                        KWChargers_Grid.IsVisible = true;
                        GridInfoKwt.IsVisible = true;

                        TimeChargers_Grid.IsVisible = false;
                        GridInfoTime.IsVisible = false;

                        TimeChargers.BackgroundColor = (Color)Application.Current.Resources["personalButtonBackground"];
                        KWChargers.BackgroundColor = Color.FromHex("#41A250");
                        FreeChargers.BackgroundColor = (Color)Application.Current.Resources["personalButtonBackground"];

                        TimeChargers.BorderWidth = 0;
                        KWChargers.BorderWidth = 2;
                        FreeChargers.BorderWidth = 0;

                        KWChargers.Opacity = 1.0;

                        FreeChargers.Opacity = 0.7;
                        TimeChargers.Opacity = 0.7;

                        TimeChargers.TextColor = (Color)Application.Current.Resources["mainTextColor"];
                        KWChargers.TextColor = Color.FromHex("#FFFFFF");
                        FreeChargers.TextColor = (Color)Application.Current.Resources["mainTextColor"];

                        chargingMode = ChargingMode.Kilowatt;
                        break;
                    }
            }

            // Anything but true, including null on a nullable flag, takes the free branch. The
            // value label is reset to a fixed comma-formatted zero either way.
            if (currentTariff.PaymentReqired == true)
            {
                LabelPrice.Text = currentTariff.Description;
                LabelValue.Text = $"0,00 {currency}";
            }
            else
            {
                // A free tariff forces the kWh grid visible, whatever the price-type branch above
                // set.
                KWChargers_Grid.IsVisible = true;
                LabelPrice.Text = ChargingResource.Free;
                LabelValue.Text = $"0,00 {currency}";
            }

            if (!App.DataManager.IsLoggedIn)
            {
                PickerChangeCar.IsVisible = false;
                LabelCarInfo.IsVisible = false;
            }
            else
            {
                PickerChangeCar.IsVisible = true;
                LabelCarInfo.IsVisible = true;
            }

            // These run last so they see the chargingMode and labels just set above.
            ChargeModeChanged();

            SetCost();
        }

        private async void ActiveSessionClicked(object sender, EventArgs e)
        {
            //список сессий с условием для одной активной сессии, остальные с завершенной зарядкой и 
            var activeSessionsUser = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            // The JSON round trip builds a separate list, so RemoveAll does not touch
            // App.ChargingSessions. Finished sessions that have an idle tariff but no idle start
            // date are excluded from the count.
            activeSessionsUser.RemoveAll(s => s.IdleTariffId != null
                                        && s.IdleStartDate == null
                                        && s.Status == ChargingSessionStatusEnum.SessionDone.ToString());

            // Exactly one remaining session is opened directly. Zero or several open the session
            // list through the main menu handler.
            switch (activeSessionsUser.Count)
            {
                case 1:
                    {
                        // The negated filter finds, in the original collection, the first session
                        // that survived the filter above.
                        var activeSession = App.ChargingSessions.FirstOrDefault(s => !(s.IdleTariffId != null
                                        && s.IdleStartDate == null
                                        && s.Status == ChargingSessionStatusEnum.SessionDone.ToString()));
                        ChargingSessionStatusEnum status;

                        // If the status is null or unparseable, status keeps the enum's zero value
                        // and falls through the switch like any other value.
                        Enum.TryParse(activeSession?.Status, out status);

                        switch (status)
                        {
                            case ChargingSessionStatusEnum.SessionStart:
                                await App.PushAsync(new ChargingProcessView(activeSession, false));
                                break;
                            case ChargingSessionStatusEnum.ReservationStarted:
                                await App.PushAsync(new ReservProcessPage(activeSession, true));
                                break;
                            // Unrecognised statuses open the charging process view, the same as
                            // SessionStart.
                            default:
                                await App.PushAsync(new ChargingProcessView(activeSession, false));
                                break;
                        }

                        break;
                    }
                // The cast throws if MasterCommonPage is not a MainMenuView.
                default:
                    {
                        ((MainMenuView)App.MasterCommonPage).CellSessions_Tapped(null, null);
                        break;
                    }
            }

        }

        private void FramePayment_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // A null item or one of another type returns early and leaves the button text
            // unchanged.
            currentItem = e.CurrentItem as CardsModelCarousel;

            if (currentItem == null) return;

            // The "add" carousel entry is recognised by its localized AboutCard text.
            if (currentItem.AboutCard == MenuResource.Add)
            {
                ButtonNext.Text = BankCardsResource.AddCard;
            }
            else
            {
                ButtonNext.Text = ChargingResource.Start;
            }
        }

        /// <summary>
        /// Account entries are matched by their localized AboutCard text, and their balance is
        /// written into SecureCardNumber. For example, in SK with AvailableAmountStr "12.50", the
        /// primary entry becomes "€ 12.50". Any exception, such as a null account, is reported to
        /// App Center and swallowed.
        /// </summary>
        private void SetMainAccount()
        {
            try
            {
                // These are the euro sign and the hryvnia sign. The euro is used only for SK;
                // every other country gets the hryvnia.
                char euro = '\u20AC';
                char grivna = '\u20B4';

                for (int i = 0; i < CardsInfo.Count; i++)
                {
                    if (App.CustomerData.Country == CountryEnum.SK.ToString())
                    {
                        if (CardsInfo[i].AboutCard == ChargingResource.PrimaryAccount)
                        {
                            CardsInfo[i].SecureCardNumber = $"{euro} {App.MainAcc.AvailableAmountStr}";
                        }

                        if (CardsInfo[i].AboutCard == ChargingResource.BonusAccount)
                        {
                            CardsInfo[i].SecureCardNumber = $"{euro} {App.BonusAcc.AvailableAmountStr}";
                        }
                    }
                    else
                    {
                        if (CardsInfo[i].AboutCard == ChargingResource.PrimaryAccount)
                        {
                            CardsInfo[i].SecureCardNumber = $"{grivna} {App.MainAcc.AvailableAmountStr}";
                        }

                        if (CardsInfo[i].AboutCard == ChargingResource.BonusAccount)
                        {
                            CardsInfo[i].SecureCardNumber = $"{grivna} {App.BonusAcc.AvailableAmountStr}";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private void App_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Only the "Accounts" property refreshes the balances; all other property names
                // are ignored.
                if (e.PropertyName == "Accounts")
                {
                    SetMainAccount();
                }
            }
            catch (Exception err)
            {
                Crashes.TrackError(err);
            }
        }

        private async void PickerChangeCar_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The (object) cast makes this a reference comparison with the resource string,
                // not a content comparison.
                if (PickerChangeCar.SelectedItem == (object)CarsResources.AddElectricCar)
                {
                    // The flag is set before pushing the car editor.
                    isNeedUpdateCars = true;
                    await App.PushAsync(new CarsEditPage(true, null, true));

                    var mainCarId = App.CustomerData.DefaultCarId;
                    var index = App.CustomerData.Cars.FindIndex(car => car.Id == mainCarId);

                    // Picker index 0 is the no-car entry, so a car at Cars[2] maps to
                    // SelectedIndex 3. If the default car is not found, index 0 is chosen. Setting
                    // SelectedIndex to a new value raises this handler again, which then takes the
                    // else branch.
                    if (index != -1)
                        PickerChangeCar.SelectedIndex = index + 1;
                    else
                        PickerChangeCar.SelectedIndex = 0;
                }
                else
                {
                    // Index 0 means no car; otherwise the index is shifted down by one into Cars.
                    var currentCar = PickerChangeCar.SelectedIndex == 0 ? null : App.CustomerData.Cars[PickerChangeCar.SelectedIndex - 1];

                    // The kWh entry is prefilled only in OpenCharge mode.
                    if (chargingMode == ChargingMode.OpenCharge)
                    {
                        if (currentCar != null)
                        {
                            // Capacity is rounded up and capped at 100. A capacity of 62.3 gives
                            // "63", and 120 gives "100". A null capacity throws and is caught
                            // below.
                            if (Math.Ceiling(currentCar.BatteryCapacity.Value) <= 100)
                            {
                                EntryKW.Text = Math.Ceiling(currentCar.BatteryCapacity.Value).ToString();
                            }
                            else
                            {
                                EntryKW.Text = "100";
                            }
                        }
                        else
                        {
                            // Without a car, the entry defaults to 100.
                            EntryKW.Text = "100";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are reported to App Center, printed to the console and then swallowed.
                Crashes.TrackError(ex);
                Console.WriteLine(ex.Message);
            }
        }
    }
}
