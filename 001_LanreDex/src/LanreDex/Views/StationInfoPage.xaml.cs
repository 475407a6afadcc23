/*
 * Fills a station page's port details when the user taps a port, either through the port's grid or
 * its button. The tapped element's BindingContext supplies the PortData. That port's status
 * decides which action buttons (charge, guest charge, reserve) look active, and the matching
 * button in the port list is highlighted. The port table is then filled with status, connector
 * icon, electrical data, tariffs and estimated end time. A tariff-rules popup may open once per
 * port for logged-in users, and the view finally scrolls so the details are visible.
 */
using FFImageLoading.Forms;
using Norrivio.Chargers.BackendCommon;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    public partial class StationInfoPage : ContentPage
    {
        /// <summary>
        /// Tap handler shared by port grids and buttons; async void because it is an event handler,
        /// so it awaits network and popup calls without returning a Task. Senders other than Grid
        /// or Button are ignored.
        /// </summary>
        public async void CircleClick(Object s, EventArgs e)
        {
            PortData port;
            if (s is Grid)
                port = (PortData)((Grid)s).BindingContext;
            else if (s is Button)
                port = (PortData)((Button)s).BindingContext;
            else
                return;
            // Sorts station.Ports in place by Name, so the list order is changed for every later
            // reader of station. selectedPortIndex is then the position in that sorted order, or
            // -1 when no port has the tapped port's Id.
            station.Ports.Sort((port1, port2) => port1.Name.CompareTo(port2.Name));
            selectedPortIndex = station.Ports.FindIndex(p => p.Id == port.Id);
            string portStatus = port.Status;
            double TopHeight;
            string PortStateText;
            CurrencyEnum CurrencyType;
            string CurrencyText;
            // Status strings are compared against enum names, so a status value must match the
            // PortStatusEnum member name exactly. Available enables everything, and reservation
            // also requires a logged-in user.
            if (portStatus == PortStatusEnum.Available.ToString())
            {
                buttonStartCharge.Opacity = 1;
                this.buttonStartChargeSh1.Opacity = 0.5;
                this.buttonStartChargeSh2.Opacity = 0.5;
                this.buttonStartGuestCharge.Opacity = 1;
                this.buttonStartGuestChargeSh1.Opacity = 0.5;
                this.buttonStartGuestChargeSh2.Opacity = 0.5;

                // Shadow layers (Sh1/Sh2) follow their button: 0.5 when the button is active, 0
                // when it is dimmed to 0.25.
                if (App.DataManager.IsLoggedIn)
                {
                    ButtonReserv.Opacity = 1;
                    this.ButtonReservSh1.Opacity = 0.5;
                    this.ButtonReservSh2.Opacity = 0.5;
                    LabelReserv.Opacity = 1;
                    ButtonReserv.IsEnabled = true;
                }
                else
                {
                    ButtonReserv.Opacity = 0.25;
                    this.ButtonReservSh1.Opacity = 0;
                    this.ButtonReservSh2.Opacity = 0;
                    LabelReserv.Opacity = 0.25;
                    ButtonReserv.IsEnabled = false;
                }

                LabelStartGuestCharge.Opacity = 1;
                LabelStartGuestCharge.IsEnabled = true;
            }
            else if (portStatus == PortStatusEnum.CablePlugged.ToString())
            {
                buttonStartCharge.Opacity = 1;
                this.buttonStartChargeSh1.Opacity = 0.5;
                this.buttonStartChargeSh2.Opacity = 0.5;
                this.buttonStartGuestCharge.Opacity = 1;
                this.buttonStartGuestChargeSh1.Opacity = 0.5;
                this.buttonStartGuestChargeSh2.Opacity = 0.5;
                ButtonReserv.Opacity = 0.25;
                this.ButtonReservSh1.Opacity = 0;
                this.ButtonReservSh2.Opacity = 0;
                LabelReserv.Opacity = 0.25;
                ButtonReserv.IsEnabled = false;
            }
            else
            {
                buttonStartCharge.Opacity = 0.25;
                this.buttonStartChargeSh1.Opacity = 0;
                this.buttonStartChargeSh2.Opacity = 0;
                this.buttonStartGuestCharge.Opacity = 0.5;
                this.buttonStartGuestChargeSh1.Opacity = 0;
                this.buttonStartGuestChargeSh2.Opacity = 0;
                ButtonReserv.Opacity = 0.25;
                this.ButtonReservSh1.Opacity = 0;
                this.ButtonReservSh2.Opacity = 0;
                LabelReserv.Opacity = 0.25;
                ButtonReserv.IsEnabled = false;
                LabelStartGuestCharge.Opacity = 0.25;
                LabelStartGuestCharge.IsEnabled = false;
            }
            // Runs after the status branches so that a reservation tariff id of -1 disables
            // reservation even for an Available port with a logged-in user.
            if (port.ReservationTariffId == -1)
            {
                ButtonReserv.Opacity = 0.25;
                this.ButtonReservSh1.Opacity = 0;
                this.ButtonReservSh2.Opacity = 0;
                LabelReserv.Opacity = 0.25;
                ButtonReserv.IsEnabled = false;
            }


            // Each child of StackPorts is cast to StackLayout and each of its children to Button
            // with a PortData binding context. Any other element type there would throw
            // InvalidCastException.
            foreach (var stl in ScrollViewMain.FindByName<StackLayout>("StackPorts").Children)
            {
                foreach (Button btn in ((StackLayout)stl).Children)
                {
                    // Only the button whose port Id matches gets full opacity, a 2.0 border and
                    // bold text; all others are reset, so exactly the tapped port looks selected.
                    if (((PortData)btn.BindingContext).Id == port.Id)
                    {
                        btn.Opacity = 1;
                        btn.BorderWidth = 2.0;
                        btn.FontAttributes = FontAttributes.Bold;
                    }
                    else
                    {
                        btn.Opacity = 0.5;
                        btn.BorderWidth = 0.0;
                        btn.FontAttributes = FontAttributes.None;
                    }
                }
            }
            // The top grid's current rendered height is captured before the port table becomes
            // visible. It is then pinned as HeightRequest, so the top section keeps its size when
            // the extra content appears.
            TopHeight = TopGrid.Height;
            PortTableView.IsVisible = true;
            TopGrid.HeightRequest = TopHeight;
            BottomGridItem.HeightRequest = 90;
            // GridSecret is the element the final scroll step targets.
            GridSecret.Focus();

            // Определяем текст статуса сессии
            PortStateText = App.ParseEnum<PortStatusEnum>(port.Status, PortStatusEnum.Unknown).GetTranslation(App.DataManager.CurrentLanguage);
            // Construction status of the whole station overrides the translated port status text
            // with the raw enum name. The CablePlugged and ChargingDone checks below override it
            // again with resource strings.
            if (station.Status == StationStatusEnum.Construction.ToString())
            {
                PortStateText = StationStatusEnum.Construction.ToString();
            }
            if (port.Status == PortStatusEnum.CablePlugged.ToString())
                PortStateText = ChargingResource.CablePlugged;
            else if (port.Status == PortStatusEnum.ChargingDone.ToString())
                PortStateText = ChargingResource.ChargingComplete;
            PortStatus.Text = PortStateText;

            // Цепляем тип разьема
            if (selectedPortIndex != -1)
            {
                ConnectorType.Text = ReplaceConverter.GetTranslationPortType(
                    App.ParseEnum<PortTypeEnum>(station.Ports[selectedPortIndex].PortType, null).ToString());
                // Icon and size are only updated when PortType parses into PortTypeEnum. Otherwise
                // the previous icon stays.
                if (Enum.TryParse(station.Ports[selectedPortIndex].PortType, out PortTypeEnum portType))
                {
                    // The image is removed from its grid before its source and size change and is
                    // added back at the end of this block.
                    GridSvgPortType.Children.Remove(SvgPortType);
                    // Combined CHAdeMO/GB-T ports reuse the CHAdeMO icon. Other types look up a
                    // resource named after the enum member plus "SmallIcon", e.g. Type2 becomes
                    // "Type2SmallIcon".
                    if (station.Ports[selectedPortIndex].PortType == PortTypeEnum.CHAdeMO_GB_T.ToString())
                    {
                        SvgPortType.Source = (string)Application.Current.Resources["CHAdeMOSmallIcon"];
                    }
                    else
                    {
                        // FFImageLoading - replace standart rendrer of image SvgCachedImage - //
                        this.SvgPortType.Source = (string)Application.Current.Resources[portType.ToString() + "SmallIcon"];
                        // GBT ports keep their own icon only when PowerSupply is DC. Any other
                        // supply shows the Type2 icon.
                        if (station.Ports[selectedPortIndex].PortType == PortTypeEnum.GBT.ToString())
                        {
                            if (station.Ports[selectedPortIndex].PowerSupply == PowerSupplyEnum.DC.ToString())
                            {
                                this.SvgPortType.Source = 
                                    (string)Application.Current.Resources[portType.ToString() + "SmallIcon"];
                            }
                            else
                            {
                                this.SvgPortType.Source = (string)Application.Current.Resources["Type2SmallIcon"];
                            }
                        }
                    }
                    // Per-connector icon size in device-independent units. Types not listed, such
                    // as GBT, keep whatever size was set on a previous tap.
                    switch (portType)
                    {
                        case PortTypeEnum.CCS:
                            {
                                SvgPortType.WidthRequest = 23.0;
                                SvgPortType.HeightRequest = 30.0;
                                break;
                            }
                        case PortTypeEnum.CHAdeMO:
                            {
                                SvgPortType.WidthRequest = 30.0;
                                SvgPortType.HeightRequest = 31.0;
                                break;
                            }
                        case PortTypeEnum.CHAdeMO_GB_T:
                            {
                                SvgPortType.WidthRequest = 30.0;
                                SvgPortType.HeightRequest = 31.0;
                                break;
                            }
                        case PortTypeEnum.J1772:
                            {
                                SvgPortType.WidthRequest = 19.0;
                                SvgPortType.HeightRequest = 23.0;
                                break;
                            }
                        case PortTypeEnum.Shuko:
                            {
                                SvgPortType.WidthRequest = 25.0;
                                SvgPortType.HeightRequest = 25.0;
                                break;
                            }
                        case PortTypeEnum.Type2:
                            {
                                SvgPortType.WidthRequest = 26.0;
                                SvgPortType.HeightRequest = 23.0;
                                break;
                            }
                        case PortTypeEnum.J1772AndType2:
                            {
                                SvgPortType.WidthRequest = 19.0;
                                SvgPortType.HeightRequest = 23.0;
                                break;
                            }
                        default: { break; }
                    }
                    GridSvgPortType.Children.Add(SvgPortType);
                }
            }
            // Цепляем напряжение и ток
            if (port.Voltage != null || port.Current != null)
                CellVoltageCurrent.Text = 
                    $"{port.Voltage} {ChargingResource.Volt} / {port.Current} A";
            // Цепляем макс. мощность
            if (port.MaxPower != null || port.PowerSupply != string.Empty)
            {
                // An unparsable or empty PowerSupply falls back to AC1 before translation. The
                // power value and the supply type go into two separate cells.
                string PowerSupplyVar = App.ParseEnum<PowerSupplyEnum>
                    (port.PowerSupply, PowerSupplyEnum.AC1).GetTranslation(App.DataManager.CurrentLanguage);
                CellPower.Text = $"{port.MaxPower} {ChargingResource.kW} / ";
                this.CellPower2.Text = PowerSupplyVar;
            }
                

            
            // Цепляем тарифы
            CurrencyType = CurrencyEnum.USD;
            // Parses the tariff currency code into CurrencyEnum. The translation below uses the
            // language stored in app properties, not DataManager.CurrentLanguage.
            Enum.TryParse(port.Tariff?.Currency ?? string.Empty, out CurrencyType);
            CurrencyText = CurrencyType.GetTranslation(App.GetProperty<LanguageEnum>("Language", LanguageEnum.en));
            if (port.Tariff != null && port.Tariff.Description != null && port.Tariff.Description != string.Empty)
            {
                // A price of 0 or null shows the Free text. Otherwise it is per kWh, e.g. Price
                // 12.5 gives "12.5 <currency>/<kWh>".
                if (port.Tariff.Price == 0 || port.Tariff.Price == null)
                    CellTariff.Text = ChargingResource.Free;
                else
                    CellTariff.Text = $"{port.Tariff.Price} {CurrencyText}/{ChargingResource.kWh}";
            }
            if (port.ReservationTariff != null && port.ReservationTariff.Description != null && port.ReservationTariff.Description != string.Empty)
            {
                // A reservation tariff id of -1 shows "-" instead of a price. A missing
                // reservation tariff or description leaves the cell unchanged.
                if (port.ReservationTariffId == -1)
                {
                    CellReservTariff.Text = "-";
                }
                else
                {
                    if (port.ReservationTariff.Price == 0 || port.ReservationTariff.Price == null)
                        CellReservTariff.Text = ChargingResource.Free;
                    else
                        CellReservTariff.Text = $"{port.ReservationTariff.Price} {CurrencyText}/{ChargingResource.mm}";
                }
            }
            // Every fallback path (no idle tariff, no description, id 0, zero or null price) shows
            // "0 <currency>/<mm>". Only a real price is displayed, as price per mm.
            if(port.IdleTariff != null)
            {
                if(port.IdleTariff.Description != null && port.IdleTariff.Description != string.Empty)
                {
                    if (station.Ports[selectedPortIndex].IdleTariffId == 0)
                    {
                        CellIdleTariff.Text = $"0 {CurrencyText}/{ChargingResource.mm}";
                    }
                    else
                    {
                        if (port.IdleTariff.Price == 0 || port.IdleTariff.Price == null)
                            CellIdleTariff.Text = $"0 {CurrencyText}/{ChargingResource.mm}";
                        else
                            CellIdleTariff.Text = $"{port.IdleTariff.Price} {CurrencyText}/{ChargingResource.mm}";
                    }
                }
                else
                {
                    CellIdleTariff.Text = $"0 {CurrencyText}/{ChargingResource.mm}";
                }
            }
            else
            {
                CellIdleTariff.Text = $"0 {CurrencyText}/{ChargingResource.mm}";
            }
            // Цепляем расчетное время окончания зарядки
            if (port.EstimatedStopDateEpochtime != null)
            {
                // The end-time row is shown only for an Occupied port with an estimate. Otherwise
                // its row height collapses to Auto and the row is hidden.
                if (port.Status == PortStatusEnum.Occupied.ToString())
                {
                    EndTimeRow.SetValue(VisualElement.IsVisibleProperty, true);
                    endTime.Height = new GridLength(1, GridUnitType.Star);
                    // The estimate is Unix seconds in UTC, shown in device local time. E.g. 3600
                    // is 01:00:00 UTC, displayed as 04:00:00 on a UTC+3 device.
                    DateTime dtBase = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    DateTime dt = dtBase.AddSeconds((long)port.EstimatedStopDateEpochtime);
                    this.EstimatedEndTime.Text = dt.ToLocalTime().ToString("HH:mm:ss");
                }
                else
                {
                    endTime.Height = new GridLength(0, GridUnitType.Auto);
                    EndTimeRow.SetValue(VisualElement.IsVisibleProperty, false);
                }
            }
            else
            {
                endTime.Height = new GridLength(0, GridUnitType.Auto);
                EndTimeRow.SetValue(VisualElement.IsVisibleProperty, false);
            }
            // The tariff-rules popup is only considered for a logged-in user whose port tariff has
            // a price ruleset. A tariff without a ruleset, or a logged-out user, just hides the
            // tariff animation.
            if (port.Tariff != null && port.Tariff.PriceRulesetId != null  && App.DataManager.IsLoggedIn)
            {
				// "default" is the fallback when the preference key is absent, and means no port
				// has been recorded yet. Otherwise the value is read as a JSON array of port ids.
				var val = Preferences.Get("IsShowedTariffAlert", "default");

				if (val == "default")
				{
					if (App.DataManager.IsLoggedIn)
					{
						var list = new List<TariffData> { port.Tariff };

						// Fetches rulesets for this single tariff and indexes the result by tariff
						// Id. The animation becomes visible before the item count is checked, so
						// it shows even when no popup follows.
						var rulesets = await App.DataManager.GetRuleset(list);

						AnimationTariff.IsVisible = true;

						var alertPriceList = rulesets[port.Tariff.Id].PriceItems;

						if (alertPriceList.Count > 0)
						{
							// Appends a colon to each day-of-week label on the fetched items, for
							// display in the popup.
							foreach (PriceItem item in alertPriceList)
							{
								if (item.DaysOfWeek != null) item.DaysOfWeek += ":";
							}

							// The popup title is the tariff heading, a blank line, then the port
							// name and its translated connector type.
							var alertTitle = $"{ChargingResource.Tariff}\n\n{port.Name} - {ReplaceConverter.GetTranslationPortType(App.ParseEnum<PortTypeEnum>(port.PortType, null).ToString())}";
							var rulesPopUp = new LanreDex.Views.MAC1.LoginView.MAC1.ChoiceCharging.RulesPopUp(alertTitle, alertPriceList);
							rulesPopUp.PortId = (int)port.Id;
							// если есть информация  про idle
							if (port.IdleTariffId != null)
							{
								// The idle price description is passed only when the port has an
								// idle tariff id. SetResource is called after PortId and IdlePrice
								// are assigned.
								rulesPopUp.IdlePrice = port.IdleTariff.Description;
							}
							rulesPopUp.SetResource();
							await this.Navigation.PushPopupAsync(rulesPopUp, true);
						}
					}
				}
				else
				{
					// Same popup flow as above, but only when this port's Id is not in the stored
					// list, so a port recorded there never triggers the popup again.
					if (JsonConvert.DeserializeObject<List<int>>(val).FindIndex(item => item == Convert.ToInt32(port.Id)) == -1)
					{
						if (App.DataManager.IsLoggedIn)
						{
							var list = new List<TariffData> { port.Tariff };

							var rulesets = await App.DataManager.GetRuleset(list);

							AnimationTariff.IsVisible = true;

							var alertPriceList = rulesets[port.Tariff.Id].PriceItems;

							if (alertPriceList.Count > 0)
							{
								foreach (PriceItem item in alertPriceList)
								{
									if (item.DaysOfWeek != null) item.DaysOfWeek += ":";
								}

								var alertTitle = $"{ChargingResource.Tariff}\n\n{port.Name} - {ReplaceConverter.GetTranslationPortType(App.ParseEnum<PortTypeEnum>(port.PortType, null).ToString())}";
								var rulesPopUp = new LanreDex.Views.MAC1.LoginView.MAC1.ChoiceCharging.RulesPopUp(alertTitle, alertPriceList);
								rulesPopUp.PortId = (int)port.Id;
								// если есть информация  про idle
								if (port.IdleTariffId != null)
								{
									rulesPopUp.IdlePrice = port.IdleTariff.Description;
								}
								rulesPopUp.SetResource();
								await this.Navigation.PushPopupAsync(rulesPopUp, true);
							}
						}
					}
				}
            }
            else if (port.Tariff != null)
            {
                // Reached when a tariff exists but the ruleset condition failed. With no tariff at
                // all, the animation keeps its previous visibility.
                this.AnimationTariff.IsVisible = false;
            }

            // iOS waits 250 ms, giving the newly shown table time to lay out, before scrolling
            // GridSecret into view. Other platforms scroll to a vertical offset equal to the
            // scroll view's own height.
            if (Device.RuntimePlatform == Device.iOS)
            {
                await Task.Delay(250);
                await ScrollViewMain.ScrollToAsync(GridSecret, ScrollToPosition.MakeVisible, true);
            }
            else
            {
                await ScrollViewMain.ScrollToAsync(GridSecret.X, ScrollViewMain.Height, true);
            }
        }
    }
}
