/*
 * Renders the selected charging port on the station page and manages the page's appear/disappear
 * lifecycle. ClickOperation sorts the station's ports by name and records the chosen port's index.
 * It then sets button opacity and enablement from the port's status and the login state,
 * highlights that port's button, and fills the status, connector, power, tariff and
 * estimated-end-time fields. For user clicks it also scrolls and may show a tariff rules popup.
 * OnAppearing closes popups, subscribes to StationsUpdated, starts background station updates with
 * a fresh cancellation source, and sets login-dependent button visibility before selecting a port.
 * OnDisappearing undoes the subscription and cancels the updates.
 */
using FFImageLoading.Forms;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanreDex.Helpers;
using LanreDex.Res;
using LanreDex.Views.MAC1.LoginView.MAC1.ChoiceCharging;
using Newtonsoft.Json;
using FFImageLoading;
using Rg.Plugins.Popup.Events;
using LanreDex.Controls;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StationInfoPage : ContentPage
    {
        /// <summary>
        /// Being async void, callers cannot await this method: it runs synchronously up to its
        /// first await (the ruleset fetch) and then returns to the caller, and any exception thrown
        /// after that point is not seen by the caller. When isAppearing is true, the scroll
        /// animation and tariff popup at the end are skipped.
        /// </summary>
        public async void ClickOperation(EventArgs e, PortData port, bool isAppearing = false)
        {
            // Sorting comes first so that selectedPortIndex, computed next, indexes the
            // name-ordered list that later code reads through station.Ports[selectedPortIndex].
            station.Ports.Sort((port1, port2) =>
            {
                return port1.Name.CompareTo(port2.Name);
            });
            // FindIndex yields -1 when no port has this Id; the connector block below is skipped
            // in that case.
            selectedPortIndex = station.Ports.FindIndex(p => p.Id == port.Id);

            // Statuses are compared as strings against enum member names. The opacity convention
            // is: an active button gets 1 with its two shadow layers at 0.5, and an inactive one
            // gets 0.25 with its shadows at 0.
            if (port.Status == PortStatusEnum.Available.ToString())
            {
                buttonStartCharge.Opacity = 1;
                buttonStartChargeSh1.Opacity = 0.5;
                buttonStartChargeSh2.Opacity = 0.5;

                buttonStartGuestCharge.Opacity = 1;
                buttonStartGuestChargeSh1.Opacity = 0.5;
                buttonStartGuestChargeSh2.Opacity = 0.5;

                // Reservation needs a logged-in user; guests see the reserve button dimmed and
                // disabled even on an available port.
                if (App.DataManager.IsLoggedIn)
                {
                    ButtonReserv.Opacity = 1;
                    ButtonReservSh1.Opacity = 0.5;
                    ButtonReservSh2.Opacity = 0.5;

                    LabelReserv.Opacity = 1;
                    ButtonReserv.IsEnabled = true;
                }
                else
                {
                    ButtonReserv.Opacity = 0.25;
                    ButtonReservSh1.Opacity = 0;
                    ButtonReservSh2.Opacity = 0;

                    LabelReserv.Opacity = 0.25;
                    ButtonReserv.IsEnabled = false;
                }

                // A ReservationTariffId of -1 turns reservation off regardless of login.
                if (port.ReservationTariffId == -1)
                {
                    ButtonReserv.Opacity = 0.25;
                    ButtonReservSh1.Opacity = 0;
                    ButtonReservSh2.Opacity = 0;
                    LabelReserv.Opacity = 0.25;
                    ButtonReserv.IsEnabled = false;
                }

                LabelStartGuestCharge.Opacity = 1;
                LabelStartGuestCharge.IsEnabled = true;
            }
            else if (port.Status == PortStatusEnum.CablePlugged.ToString())
            {
                buttonStartCharge.Opacity = 1;
                buttonStartChargeSh1.Opacity = 0.5;
                buttonStartChargeSh2.Opacity = 0.5;

                buttonStartGuestCharge.Opacity = 1;
                buttonStartGuestChargeSh1.Opacity = 0.5;
                buttonStartGuestChargeSh2.Opacity = 0.5;

                ButtonReserv.Opacity = 0.25;
                ButtonReservSh1.Opacity = 0;
                ButtonReservSh2.Opacity = 0;
                
                LabelReserv.Opacity = 0.25;
                ButtonReserv.IsEnabled = false;

                LabelStartGuestCharge.Opacity = 1;
                LabelStartGuestCharge.IsEnabled = true;
            }
            else
            {
                // Any other status (occupied, faulted, unknown and so on) dims the charging
                // buttons and disables reservation and the guest-charge label; the guest button
                // itself drops to 0.5 rather than 0.25.
                buttonStartCharge.Opacity = 0.25;
                buttonStartChargeSh1.Opacity = 0;
                buttonStartChargeSh2.Opacity = 0;

                buttonStartGuestCharge.Opacity = 0.5;
                buttonStartGuestChargeSh1.Opacity = 0;
                buttonStartGuestChargeSh2.Opacity = 0;

                ButtonReserv.Opacity = 0.25;
                ButtonReservSh1.Opacity = 0;
                ButtonReservSh2.Opacity = 0;
                
                LabelReserv.Opacity = 0.25;
                ButtonReserv.IsEnabled = false;

                LabelStartGuestCharge.Opacity = 0.25;
                LabelStartGuestCharge.IsEnabled = false;
            }

            // Applied after every status branch, so a port with ReservationTariffId -1 always ends
            // with reservation disabled.
            if (port.ReservationTariffId == -1)
            {
                ButtonReserv.Opacity = 0.25;
                ButtonReservSh1.Opacity = 0;
                ButtonReservSh2.Opacity = 0;
                LabelReserv.Opacity = 0.25;
                ButtonReserv.IsEnabled = false;
            }

            // StackPorts must hold StackLayout rows of Buttons whose BindingContext is a PortData.
            // Any other child type makes the casts below throw InvalidCastException.
            StackLayout stackLayoutPorts = ScrollViewMain.FindByName<StackLayout>("StackPorts");
            foreach (View frames in stackLayoutPorts.Children)
            {
                StackLayout stackLayoutFrames = (StackLayout)frames;
                foreach (Button btn in stackLayoutFrames.Children)
                {
                    // Matching is by port Id, not by reference, so the highlight still works after
                    // the port list has been replaced with fresh objects.
                    if (((PortData)btn.BindingContext).Id == port.Id)
                    {
                        btn.Opacity = 1;
                        btn.BorderWidth = 2;
                        btn.FontAttributes = FontAttributes.Bold;
                    }
                    else
                    {
                        btn.Opacity = 0.5;
                        btn.BorderWidth = 0;
                        btn.FontAttributes = FontAttributes.None;
                    }
                }
            }

            double topGridHeightItem = TopGridItem.Height;
            double topGridHeight = TopGrid.Height;

            PortTableView.IsVisible = true;
            // Pins the top grid to its current rendered height before the port table becomes
            // visible.
            TopGrid.HeightRequest = topGridHeight;
            BottomGridItem.HeightRequest = 90;
            GridSecret.Focus();

            // Falls back to Unknown when the status string does not parse, then translates it to
            // the app's current language.
            var portStatus = App.ParseEnum<PortStatusEnum>(port.Status, PortStatusEnum.Unknown).GetTranslation(App.DataManager.CurrentLanguage);
            // The overrides are ordered so that later ones win. For example, a station under
            // construction whose port reports CablePlugged ends up showing the CablePlugged text.
            // Construction is shown as the untranslated enum name.
            if (station.Status == StationStatusEnum.Construction.ToString())
            {
                portStatus = StationStatusEnum.Construction.ToString();
            }

            if (port.Status == PortStatusEnum.CablePlugged.ToString())
            {
                portStatus = ChargingResource.CablePlugged;
            }
            else if (port.Status == PortStatusEnum.ChargingDone.ToString())
            {
                portStatus = ChargingResource.ChargingComplete;
            }
            PortStatus.Text = portStatus;

            if (selectedPortIndex != -1)
            {
                ConnectorType.Text = ReplaceConverter.GetTranslationPortType(App.ParseEnum<Norrivio.Chargers.BackendCommon.PortTypeEnum>(station.Ports[selectedPortIndex].PortType).ToString());
                // Both the icon and its size depend on the port type string parsing into
                // PortTypeEnum; an unparsable type leaves the previous icon in place.
                if (Enum.TryParse(station.Ports[selectedPortIndex].PortType, out PortTypeEnum outEnum))
                {
                    // The icon view is detached before its Source and size change and is re-added
                    // once they are set.
                    GridSvgPortType.Children.Remove(SvgPortType);
                    if (station.Ports[selectedPortIndex].PortType == PortTypeEnum.CHAdeMO_GB_T.ToString())
                    {
                        SvgPortType.Source = (string)Application.Current.Resources["CHAdeMOSmallIcon"];
                    }
                    else
                    {
                        // Resource keys are built as the enum name plus "SmallIcon", e.g. Type2
                        // gives "Type2SmallIcon". The combined CHAdeMO_GB_T type reuses the
                        // CHAdeMO icon.
                        SvgPortType.Source = (string)Application.Current.Resources[outEnum + "SmallIcon"];
                        if (station.Ports[selectedPortIndex].PortType == PortTypeEnum.GBT.ToString())
                        {
                            // A GBT port keeps the GBT icon only when its power supply is DC; any
                            // other supply shows the Type2 icon.
                            if (station.Ports[selectedPortIndex].PowerSupply == PowerSupplyEnum.DC.ToString())
                            {
                                SvgPortType.Source = (string)Application.Current.Resources[outEnum + "SmallIcon"];
                            }
                            else
                            {
                                SvgPortType.Source = (string)Application.Current.Resources["Type2SmallIcon"];
                            }
                        }
                    }      

                    // Sizes per type are in device-independent units. Types without a case here,
                    // such as GBT, keep whatever width and height the previously selected port
                    // left.
                    switch (outEnum)
                    {
                        case PortTypeEnum.CCS:
                            SvgPortType.WidthRequest = 23;
                            SvgPortType.HeightRequest = 30;
                            break;
                        case PortTypeEnum.CHAdeMO:
                            SvgPortType.WidthRequest = 30;
                            SvgPortType.HeightRequest = 31;
                            break;
                        case PortTypeEnum.CHAdeMO_GB_T:
                            SvgPortType.WidthRequest = 30;
                            SvgPortType.HeightRequest = 31;
                            break;
                        case PortTypeEnum.J1772:
                            SvgPortType.WidthRequest = 19;
                            SvgPortType.HeightRequest = 23;
                            break;        
                        case PortTypeEnum.Shuko:
                            SvgPortType.WidthRequest = 25;
                            SvgPortType.HeightRequest = 25;
                            break;
                        case PortTypeEnum.Type2:
                            SvgPortType.WidthRequest = 26;
                            SvgPortType.HeightRequest = 23;
                            break;
                        case PortTypeEnum.J1772AndType2:
                            SvgPortType.WidthRequest = 19;
                            SvgPortType.HeightRequest = 23;
                            break;
                    }

                    GridSvgPortType.Children.Add(SvgPortType);
                }
            }

            if (port.Voltage != null || port.Current != null)
            {
                // Produces text such as "230 V / 32 A", with the volt unit taken from the
                // localized resource.
                CellVoltageCurrent.Text = port.Voltage.ToString() + " " + ChargingResource.Volt + " / " + port.Current.ToString() + " A";
            }

            if (port.MaxPower != null || port.PowerSupply != string.Empty)
            {
                // An unparsable power supply string falls back to AC1 before translation.
                // CellPower then gets, for example, "22 kW / ", and CellPower2 gets the translated
                // supply name.
                string powerSupplyStatus = App.ParseEnum<PowerSupplyEnum>(port.PowerSupply, PowerSupplyEnum.AC1).GetTranslation(App.DataManager.CurrentLanguage);

                CellPower.Text = port.MaxPower.ToString() + " " + ChargingResource.kW + " / ";
                CellPower2.Text = powerSupplyStatus;
            }
            
            var currency = CurrencyEnum.USD;
            // The currency is parsed from the tariff's currency string. Its display name is
            // translated with the stored "Language" property (default en), not with
            // DataManager.CurrentLanguage.
            Enum.TryParse(port.Tariff?.Currency ?? string.Empty, out currency);
            var currencyName = currency.GetTranslation(App.GetProperty<LanguageEnum>("Language", LanguageEnum.en));

            if (port.Tariff != null)
            {
                if (port.Tariff.Description != null || port.Tariff.Description != string.Empty)
                {
                    // A missing or zero price shows the localized Free text; otherwise the text is
                    // the price, currency name and the kWh unit, e.g. "0.3 <currency>/<kWh>". When
                    // Tariff is null, CellTariff keeps its earlier text.
                    if (port.Tariff.Price == 0 || port.Tariff.Price == null)
                    {
                        CellTariff.Text = ChargingResource.Free;
                    }
                    else
                    {
                        CellTariff.Text = port.Tariff.Price + " " + currencyName + "/" + ChargingResource.kWh;
                    }                  
                }
            }

            if (port.ReservationTariff != null)
            {
                // Reservation pricing is shown only when the reservation tariff has a non-empty
                // description; otherwise CellReservTariff keeps its previous text.
                if (port.ReservationTariff.Description != null && port.ReservationTariff.Description != string.Empty)
                {
                    // The -1 sentinel that disabled reservation above shows as "-" here.
                    if (station.Ports[selectedPortIndex].ReservationTariffId == -1)
                    {
                        CellReservTariff.Text = "-";
                    }
                    else if (port.ReservationTariff.Price == 0 || port.ReservationTariff.Price == null)
                    {
                        CellReservTariff.Text = ChargingResource.Free;
                    }
                    else
                    {
                        CellReservTariff.Text = port.ReservationTariff.Price + " " + currencyName + "/" + ChargingResource.mm;
                    }
                }
            }

            // Every case without a positive idle price, including a null tariff, an empty
            // description or an IdleTariffId of 0, shows "0 <currency>/<mm>".
            if (port.IdleTariff != null)
            {
                if (port.IdleTariff.Description != null && port.IdleTariff.Description != string.Empty)
                {
                    if (station.Ports[selectedPortIndex].IdleTariffId == 0)
                    {
                        CellIdleTariff.Text = "0 " + currencyName + "/" + ChargingResource.mm;
                    }
                    else if (port.IdleTariff.Price == 0 || port.IdleTariff.Price == null)
                    {
                        CellIdleTariff.Text = "0 " + currencyName + "/" + ChargingResource.mm;
                    }
                    else
                    {
                        CellIdleTariff.Text = port.IdleTariff.Price + " " + currencyName + "/" + ChargingResource.mm;
                    }
                }
                else
                {
                    CellIdleTariff.Text = "0 " + currencyName + "/" + ChargingResource.mm;
                }
            }
            else
            {
                CellIdleTariff.Text = "0 " + currencyName + "/" + ChargingResource.mm;
            }

            // Заполняем поле предполагаемого времени заврешения сессии
            // Показываем ряд только, если статус выбранного порта занят
            if (port.EstimatedStopDateEpochtime != null && port.Status == PortStatusEnum.Occupied.ToString())
            {
                EndTimeRow.SetValue(IsVisibleProperty, true);
                endTime.Height = new GridLength(1, GridUnitType.Star);
                // The estimate is Unix epoch seconds. For example, 3600 becomes 01:00:00 UTC and
                // is then converted to device local time before being formatted as a 24-hour
                // clock.
                System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                dateTime = dateTime.AddSeconds((double)port.EstimatedStopDateEpochtime).ToLocalTime();
                EstimatedEndTime.Text = dateTime.ToString("HH:mm:ss");
            }
            else
            {
                // A zero Auto-height row collapses the space the end-time row would take.
                endTime.Height = new GridLength(0, GridUnitType.Auto);
                EndTimeRow.SetValue(IsVisibleProperty, false);
            }

            if (!isAppearing)
            {
                // Gets the scroll position for the start of ScrollViewMain. The animation runs
                // from the current ScrollY to that Y minus 6, but its callback ignores the
                // interpolated value and re-issues ScrollToAsync toward GridSecret on each 16 ms
                // tick for 300 ms. Both platform branches make the same call.
                var position = ScrollViewMain.GetScrollPositionForElement(ScrollViewMain, ScrollToPosition.Start);
                if (Device.RuntimePlatform == Device.iOS)
                    new Animation(y => ScrollViewMain.ScrollToAsync(GridSecret, ScrollToPosition.MakeVisible, true), ScrollViewMain.ScrollY, position.Y - 6, null, null).Commit(this, "Scroll", 16, 300, Easing.CubicIn, null, null);
                else
                    new Animation(y => ScrollViewMain.ScrollToAsync(GridSecret, ScrollToPosition.MakeVisible, true), ScrollViewMain.ScrollY, position.Y - 6, null, null).Commit(this, "Scroll", 16, 300, Easing.CubicIn, null, null);

                if (port.Tariff != null)
                {
                    // The tariff indicator appears only for logged-in users on a tariff that has a
                    // price ruleset. If Tariff is null, the indicator's visibility is left as it
                    // was.
                    if (port.Tariff.PriceRulesetId != null && App.DataManager.IsLoggedIn)
                    {
                        AnimationTariff.IsVisible = true;

                        // The value "default" means the key has never been stored. Otherwise it
                        // holds a JSON array of port ids, which this code only reads.
                        var isShowedTariffAlert = Preferences.Get("IsShowedTariffAlert", "default");

                        if (isShowedTariffAlert == "default")
                        {
                            var list = new List<TariffData>();
                            list.Add(port.Tariff);
                            // Rules are fetched for this single tariff, and the result is looked
                            // up by the tariff's Id.
                            var rulesetDictionary = await App.DataManager.GetRuleset(list);

                            AnimationTariff.IsVisible = true;

                            var priceItems = rulesetDictionary[port.Tariff.Id].PriceItems;
                            if (priceItems.Count != 0)
                            {
                                foreach (var item in priceItems)
                                {
                                    if (item.DaysOfWeek != null)
                                    {
                                        // Appends a colon to each day label before display. This
                                        // changes the items returned by GetRuleset.
                                        item.DaysOfWeek = item.DaysOfWeek + ":";
                                    }
                                }

                                // The popup title is the localized Tariff word, a blank line, then
                                // the port name and its translated connector type.
                                var rulesPage = new RulesPopUp(ChargingResource.Tariff + "\n\n" + port.Name + " - " + ReplaceConverter.GetTranslationPortType(App.ParseEnum<PortTypeEnum>(port.PortType)
                                            .ToString()), priceItems);
                                rulesPage.PortId = (int)port.Id;
                                // The idle price text is passed only when both the idle tariff id
                                // and the idle tariff object are present.
                                if (port.IdleTariffId != null && port.IdleTariff != null)
                                    rulesPage.IdlePrice = port.IdleTariff.Description;
                                // SetResource is called after PortId and IdlePrice are assigned
                                // and before the popup is pushed.
                                rulesPage.SetResource();
                                await Navigation.PushPopupAsync(rulesPage);
                            }
                        }
                        else
                        {
                            // For example, a stored value of "[3,7]" and port 5 gives FindIndex
                            // -1, so the popup is shown; port 7 is found and the popup is skipped.
                            var isPortNotShowed = JsonConvert.DeserializeObject<List<int>>(isShowedTariffAlert).FindIndex(item => item == Convert.ToInt32(port.Id)) == -1;

                            if (isPortNotShowed && App.DataManager.IsLoggedIn)
                            {
                                var list = new List<TariffData>();
                                list.Add(port.Tariff);
                                var rulesetDictionary = await App.DataManager.GetRuleset(list);

                                AnimationTariff.IsVisible = true;

                                var priceItems = rulesetDictionary[port.Tariff.Id].PriceItems;
                                if (priceItems.Count != 0)
                                {
                                    foreach (var item in priceItems)
                                    {
                                        if (item.DaysOfWeek != null)
                                        {
                                            item.DaysOfWeek = item.DaysOfWeek + ":";
                                        }
                                    }

                                    var rulesPage = new RulesPopUp(ChargingResource.Tariff + "\n\n" + port.Name + " - " + ReplaceConverter.GetTranslationPortType(App.ParseEnum<PortTypeEnum>(port.PortType)
                                                .ToString()), priceItems);
                                    rulesPage.PortId = (int)port.Id;
                                    if (port.IdleTariffId != null && port.IdleTariff != null)
                                        rulesPage.IdlePrice = port.IdleTariff.Description;
                                    rulesPage.SetResource();
                                    await Navigation.PushPopupAsync(rulesPage);
                                }
                            }
                        }
                    }
                    else
                    {
                        AnimationTariff.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Also async void. Everything after the first await runs once the popups are closed, and
        /// ClickOperation is called without being awaited.
        /// </summary>
        protected override async void OnAppearing()
        {
            await Navigation.PopAllPopups();
            SetAciveSessionButton();

            base.OnAppearing();
            InfoPanel.SetVisibleViewBox(false);

            if (!App.DataManager.IsLoggedIn)
            {
                FavoriteGrid.IsVisible = false;
            }
            else
            {
                FavoriteGrid.IsVisible = true;
            }
            // Paired with the unsubscription in OnDisappearing so the handler is attached once per
            // visible period and does not stack up across repeated appearances.
            App.StationsUpdated += UpdatePortStatus;
            // A new token source is created on each appearance because the previous one was
            // cancelled in OnDisappearing. UpdateStationData is started on the thread pool without
            // being awaited.
            updateNativeDataCancelSource = new CancellationTokenSource();
            Task.Run(UpdateStationData).Forget();

            InfoPanel.SetRouteButtonVision(station.Status);

            InfoPanel.StationStatus = station.StationStatusView.ToString();
            InfoPanel.SetActivityLabel(station);
            InfoPanel.CircleView(station.Ports);

            UpdatePorts();

            // Logged-in users get the regular start-charge button; guests get the guest-charge
            // button, its label and the login button instead.
            if (!App.DataManager.IsLoggedIn)
            {
                buttonStartCharge.IsVisible = false;
                buttonStartChargeShadow.IsVisible = false;
                buttonStartGuestCharge.IsVisible = true;
                buttonStartGuestChargeShadow.IsVisible = true;
                LabelStartGuestCharge.IsVisible = true;

                ButtonLogIn.IsVisible = true;
                buttonLoginShadow.IsVisible = true;
            }
            else
            {
                buttonStartCharge.IsVisible = true;
                buttonStartChargeShadow.IsVisible = true;
                buttonStartGuestCharge.IsVisible = false;
                buttonStartGuestChargeShadow.IsVisible = false;
                LabelStartGuestCharge.IsVisible = false;

                ButtonLogIn.IsVisible = false;
                buttonLoginShadow.IsVisible = false;
            }

            // Stations paid through Stripe never show the guest-charge button, whatever the login
            // state.
            if (station.PaymentType == PaymentServiceEnum.Stripe.ToString())
            {
                buttonStartGuestCharge.IsVisible = false;
                buttonStartGuestChargeShadow.IsVisible = false;
            }

            // The flags are set by the native info view or the widget to request a specific port
            // (PortDataOnClick). Each flag is cleared after ClickOperation returns, which happens
            // at its first await. The native view's flag takes precedence when both are set.
            if (NativeStationInfoView.ClickFlagg)
            {
                ClickOperation(EventArgs.Empty, PortDataOnClick);
                NativeStationInfoView.ClickFlagg = false;
            }
            else if (WidgetStation.ClickFlagg)
            {
                ClickOperation(EventArgs.Empty, PortDataOnClick);
                WidgetStation.ClickFlagg = false;
            }
            else
            {
                // With no requested port, the first port by name is selected with isAppearing
                // true, which skips scrolling and the tariff popup. First throws if the station
                // has no ports.
                station.Ports.Sort((port1, port2) =>
                {
                    return port1.Name.CompareTo(port2.Name);
                });
               ClickOperation(EventArgs.Empty, station.Ports.First(), true);
            }
        }

        protected override void OnDisappearing()
        {
            App.StationsUpdated -= UpdatePortStatus;
            // Cancels the background update started in OnAppearing; the null-conditional covers a
            // page that disappears without ever having appeared.
            updateNativeDataCancelSource?.Cancel();
            InfoPanel.SetClassId("ShadowUp");

            base.OnDisappearing();
        }
    }
}
