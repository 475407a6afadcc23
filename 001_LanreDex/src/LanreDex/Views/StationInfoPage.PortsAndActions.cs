/*
 * Shows and drives the ports, tariffs and action buttons of a station details page that is shown
 * modally. UpdatePorts sorts station.Ports in place, rebuilds the port buttons and fills the
 * tariff and status cells for selectedPortIndex, which indexes that sorted list. The charge,
 * reserve and login handlers close this modal page before pushing the next page. Most handlers
 * return early when App.IsClickDelayed reports a recent tap. The fields station,
 * selectedPortIndex, countImg and isFavoriteButtonClicked are shared across these handlers.
 */
using Norrivio.Chargers.BackendCommon;
using Lottie.Forms;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using LanreDex.Services;
using LanreDex.Views.MAC1.LoginView.MAC1.ChoiceCharging;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanreDex.Views
{
    public partial class StationInfoPage : ContentPage
    {
        /// <summary>
        /// Builds one horizontal row and adds a button for each of the first portsCount entries of
        /// station.Ports, in their current (sorted) order.
        /// </summary>
        void AddCouplePortButtons(StackLayout stack, int portsCount)
        {
            stack.Spacing = 0;
            var grid = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            for (int i = 0; i < portsCount; i++)
            {
                var width = grid.Width;
                // Convert.ToInt32 parses the port Name, so a non-numeric name throws; when called
                // from UpdatePorts, that catch swallows it and the rest of the refresh is skipped.
                grid.Children.Add(CreatePortButton(station.Ports[i], station.Ports[i].PortType, Convert.ToInt32(station.Ports[i].Name), width));
                stack.Children.Add(grid);
            }
        }

        void AddCouplePortCirle(List<PortData> ports)
        {
            // Hands the whole port list to the info panel so it can draw its own port indicators.
            InfoPanel.UpadtePorts(ports);
        }

        /// <summary>
        /// Every failure inside this method is caught by the outer handler, so a thrown step leaves
        /// the page partly refreshed rather than crashing.
        /// </summary>
        void UpdatePorts()
        {
            try
            {
                // The port container is found by name; if it is missing or not a StackLayout, the
                // refresh stops in the outer catch.
                var portsContainer = (StackLayout)ScrollViewMain.FindByName("StackPorts");
                portsContainer.Children.Clear();
                portsContainer.Spacing = 0;
                // Sorts by Name as strings, so "10" comes before "2". Because the sort is in
                // place, it decides which port every later use of selectedPortIndex refers to.
                station.Ports.Sort(delegate (PortData port1, PortData port2)
                { return port1.Name.CompareTo(port2.Name); });
                // With no ports, the container stays cleared and the panel status and activity
                // label are not updated.
                if (station.Ports.Count > 0)
                {
                    AddCouplePortButtons(portsContainer, station.Ports.Count);
                    this.InfoPanel.StationStatus = station?.StationStatusView.ToString();
                    AddCouplePortCirle(station.Ports);
                    this.InfoPanel.SetActivityLabel(station);
                }
                if (selectedPortIndex != -1 )
                {
                    int index = 0;
                    // Highlighting runs only for four ports or fewer.
                    if(station.Ports.Count <=4) { 
                    // The index counts across rows, so it matches the flat position in the sorted
                    // list. The typed foreach casts each child, and any non-Button child throws.
                    foreach (StackLayout p in ((StackLayout)this.ScrollViewMain.FindByName("StackPorts")).Children)
                    {
                        foreach (Button s in p.Children)
                        {
                            if (index == selectedPortIndex)
                            {
                                s.Opacity = 1;
                                s.BorderWidth = 2;
                                s.FontAttributes = FontAttributes.Bold;
                            }
                            else
                            {
                                s.Opacity = 0.5;
                                s.BorderWidth = 0;
                                s.FontAttributes = FontAttributes.None;
                            }
                            index++;
                        }
                    }
                    }
                }
                // An index past the end of station.Ports throws here and ends in the outer catch.
                if (selectedPortIndex >= 0)
                {
                    // Enum.TryParse overwrites the out value even when it fails, setting the
                    // enum's zero value, so the USD initializer does not survive a failed parse.
                    CurrencyEnum currency = CurrencyEnum.USD; Enum.TryParse(station.Ports[selectedPortIndex].Tariff?.Currency ?? String.Empty, out currency);
                    string valuta = currency.GetTranslation(App.GetProperty<LanguageEnum>("Language", LanguageEnum.en));
                    // A zero price shows the Free label. With a null Tariff the comparison is
                    // false, and the Tariff.Price dereference throws. A price of 5 gives "5", a
                    // space, the currency, "/" and the kWh label.
                    CellTariff.Text = station.Ports[selectedPortIndex].Tariff?.Price == 0 ? LanreDex.Res.ChargingResource.Free : station.Ports[selectedPortIndex].Tariff.Price.ToString() + " " + valuta + "/" + ChargingResource.kWh;
                    // A null ReservationTariff makes the price text null, so the cell reads just a
                    // space, the currency and the per-minute label, unless the -1 id check below
                    // replaces it.
                    CellReservTariff.Text = station.Ports[selectedPortIndex].ReservationTariff?.Price == 0 ? LanreDex.Res.ChargingResource.Free : station.Ports[selectedPortIndex].ReservationTariff?.Price.ToString() + " " + valuta + "/" + ChargingResource.mm;
                    // A zero or missing idle price is shown as "0" with the currency per minute
                    // instead of the Free label.
                    CellIdleTariff.Text = station.Ports[selectedPortIndex].IdleTariff?.Price == 0 ||
                        station.Ports[selectedPortIndex].IdleTariff?.Price == null ? "0 " + valuta + "/" + ChargingResource.mm : station.Ports[selectedPortIndex].IdleTariff.Price.ToString() + " " + valuta + "/" + ChargingResource.mm;
                    // These id checks run last, so they override the price-based text set just
                    // above.
                    if (station.Ports[selectedPortIndex].ReservationTariffId == -1)
                        CellReservTariff.Text = "-";
                    if (station.Ports[selectedPortIndex].IdleTariffId == 0)
                        CellIdleTariff.Text = "0 " + valuta + "/" + ChargingResource.mm;
                    try
                    {
                        // Unparsable statuses map to Unknown. If translation throws, the raw
                        // status string is shown instead.
                        PortStatus.Text = App.ParseEnum<PortStatusEnum>(station.Ports[selectedPortIndex].Status, PortStatusEnum.Unknown).GetTranslation(App.DataManager.CurrentLanguage);
                    }
                    catch (Exception ex)
                    {
                        PortStatus.Text = station.Ports[selectedPortIndex].Status;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine();
            }
        }

        async void ButtonStartCharge_Clicked(object sender, System.EventArgs e)
        {
            if (App.IsClickDelayed())
                return;
            // Port status is compared against enum names as strings; only Available or
            // CablePlugged ports can start a charge.
            if (station.Ports[selectedPortIndex].Status != PortStatusEnum.Available.ToString()
                    && station.Ports[selectedPortIndex].Status != PortStatusEnum.CablePlugged.ToString()) 
            {
                Toast.ToastShort(Navigation, ChargingResource.ConnectorNotAvailable);
                return;
            }
            // The modal is popped without animation before ChargingModeView is pushed.
            await Navigation.PopModalAsync(false);
            await App.PushAsync(new ChargingModeView(station.Ports[selectedPortIndex], false, false, false,false,null,station.PaymentType,station));
        }

        async void ButtonGuestCharge_Clicked(object sender, System.EventArgs e)
        {
            if (App.IsClickDelayed())
                return;
            if (station.Ports[selectedPortIndex].Status != PortStatusEnum.Available.ToString()
                && station.Ports[selectedPortIndex].Status != PortStatusEnum.CablePlugged.ToString())
            {
                Toast.ToastShort(Navigation, ChargingResource.ConnectorNotAvailable);
                return;
            }
            await Navigation.PopModalAsync(false);
            await App.PushAsync(new ChargingModeView(station.Ports[selectedPortIndex], false, false, false, false, null, station.PaymentType, station));
        }

        async void ButtonLogIn_Clicked(object sender, System.EventArgs e)
        {
            if (App.IsClickDelayed())
                return;
            // Closes this modal, then opens LoginPage with the flag set to true.
            await Navigation.PopModalAsync(false);
            await App.PushAsync(new LoginPage(true));
        }

        void CellPhone_Tapped(object sender, System.EventArgs e)
        {
            // Dials whatever string station.Phones holds, inserted into a tel: URI.
            Device.OpenUri(new Uri(string.Format("tel:{0}", station.Phones)));
        }

        void ButtonRoute_Clicked(object sender, System.EventArgs e)
        {
            if (App.IsClickDelayed(500))
                return;

            // Station coordinates are cast to double to build a map position, and the route link
            // is opened externally.
            Device.OpenUri(new Uri(MapManager.GetRouteLink(new Xamarin.Forms.GoogleMaps.Position((double)station.Latitude, (double)station.Longitude))));
        }

        /// <summary>
        /// If closing the modal throws, it falls back to App.PopAsync and reports the error to App
        /// Center.
        /// </summary>
        async void ButtonBack_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                if (App.IsClickDelayed(500))
                    return;
                await Navigation.PopModalAsync(false);
                
            }
            catch (Exception ex)
            {
                await App.PopAsync();
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        public async void InfoPanel_SwipeDown(object sender, System.EventArgs e)
        {
            try
            {
                if (App.IsClickDelayed(500))
                    return;
                // Same as ButtonBack_Tapped, but pops with the default animation.
                await Navigation.PopModalAsync();
                
            }
            catch (Exception ex)
            {
                await App.PopAsync();
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        async void ActiveSessionClicked(object sender, System.EventArgs e)
        {
            // The tapped area stays disabled while the session lookup and navigation run.
            ActiveStack.IsEnabled = false;
            // The JSON round trip makes a separate copy, so RemoveAll below does not touch the
            // shared App.ChargingSessions list.
            List<LanreDex.Models.ChargingSession> chargingSessions = JsonConvert.DeserializeObject<List<LanreDex.Models.ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            // Drops sessions that are done and have an idle tariff but no idle start date.
            chargingSessions.RemoveAll(delegate (ChargingSession s)
            {
                return s.IdleTariffId != null && s.IdleStartDate == null && s.Status == ChargingSessionStatusEnum.SessionDone.ToString();
            });
            // Exactly one remaining session opens its page directly. Any other count, including
            // zero, opens the session list through the main menu.
            if (chargingSessions.Count == 1)
            {
                // Picks the same session from the original list using the negated filter. The
                // copy's instance is not used.
                var session = App.ChargingSessions.FirstOrDefault(s => !(s.IdleTariffId != null && s.IdleStartDate == null && s.Status == ChargingSessionStatusEnum.SessionDone.ToString()));
                Enum.TryParse(session?.Status, out ChargingSessionStatusEnum sessionStatus);
                // A reservation opens ReservProcessPage; every other status opens
                // ChargingProcessView.
                switch (sessionStatus)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(session, true));
                        break;
                    case ChargingSessionStatusEnum.ReservationStarted:
                        await App.PushAsync(new ReservProcessPage(session, true));
                        break;
                    default:
                        await App.PushAsync(new ChargingProcessView(session, true));
                        break;
                }
            }
            else
            {
                ((MainMenuView)App.MasterCommonPage).CellSessions_Tapped(null, null);
            }
            ActiveStack.IsEnabled = true;
            // The page is closed only after navigation to the session page or list has been
            // requested.
            await Navigation.PopModalAsync();
        }

        async void OnSwiped(object sender, System.EventArgs e)
        {
            try
            {
                if (App.IsClickDelayed(500))
                    return;
                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                await App.PopAsync();
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        async void OnSwipedLeft(object sender, System.EventArgs e)
        {
            if (App.IsClickDelayed(500))
                return;
            // Closes without animation. Unlike the other close handlers, it has no fallback when
            // the pop throws.
            await Navigation.PopModalAsync(false);
        }

        void PhoneStationNumber_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                // Dials a fixed number. The specific catches only log to the console, while any
                // other failure is reported to App Center.
                PhoneDialer.Open("0 800 00 00 00");
            }
            catch (ArgumentNullException)
            {
                Console.WriteLine("Number was null or white space.");
            }
            catch (FeatureNotSupportedException)
            {
                Console.WriteLine("Phone Dialer is not supported on this device.");
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        async void ButtonReserv_Clicked(object sender, System.EventArgs e)
        {
            // Reservation requires an enabled button, a non-delayed tap and a logged-in user.
            if (!ButtonReserv.IsEnabled)
                return;
            if (App.IsClickDelayed())
                return;
            if (!App.DataManager.IsLoggedIn)
            {
                Toast.ToastShort(Navigation, ChargingResource.AvailableOnlyForRegisteredUsers);
               return;
            }
            // Only Available ports can be reserved; CablePlugged, which charging accepts, returns
            // silently here.
            if (station.Ports[selectedPortIndex].Status != PortStatusEnum.Available.ToString())
                return;
            await Navigation.PopModalAsync(false);
            // The first flag is true here, while the charge handlers pass false.
            await App.PushAsync(new ChargingModeView(station.Ports[selectedPortIndex], true, false, false, false,null, station.PaymentType, station));
        }

        async void ButtonAddToFavorite_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                // The flag ignores taps while the awaited create or remove call is running.
                if (!isFavoriteButtonClicked)
                {
                    isFavoriteButtonClicked = true;
                    FavoriteData newFavorite = new FavoriteData()
                    {
                        CustomerId = App.CustomerData.Id,
                        GroupName = "station",
                        ValueId = station.Id
                    };
                    // Membership is checked by ValueId alone, not by GroupName, so any favorite
                    // with this station id counts as already added.
                    if (App.CustomerData.Favorites.FirstOrDefault(n => n.ValueId == station.Id) == null)
                    {
                         
                        await App.DataManager.CreateFavoriteData(newFavorite);
                        // The filled star comes from an embedded resource, and the empty star from
                        // the application resource dictionary.
                        favoriteIcon.Source = $"resource://LanreDex.Assets.starFill.svg";
                        Toast.ToastShort(Navigation, ChargingResource.AddedToFavorite);
                    }
                    else
                    {
                        await App.DataManager.RemoveFavoriteData(newFavorite.GroupName, (long)newFavorite.ValueId);
                        favoriteIcon.Source = Application.Current.Resources["StarEmptyIcon"].ToString();
                        Toast.ToastShort(Navigation, ChargingResource.RemovedFromFavorite);

                    }
                    isFavoriteButtonClicked = false;
                }
            }
            catch(Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Returns finished sessions sorted by stop date, oldest first, or null when none are found
        /// or the call fails, so callers must handle null rather than an empty list.
        /// </summary>
        async System.Threading.Tasks.Task<List<ChargingSession>> GetChargingSessions(DateTime dateStart, DateTime dateEnd)
        {
            try
            {
                // The end date is extended by one day before the query; for example, an end of the
                // 5th is passed as the 6th.
                List<ChargingSessionData> chargingSessions = await App.DataManager.GetAllChargingSessions(dateStart, dateEnd.AddDays(1));
                if(chargingSessions != null && chargingSessions.Count != 0)
                {
                    // Sessions without a stop date are removed, so the cast in the sort comparison
                    // below cannot meet a null.
                    chargingSessions.RemoveAll(delegate (ChargingSessionData cs)
                    {
                        return cs.ChargeStopDate == null;
                    });
                    // The JSON round trip converts the data records into ChargingSession models.
                    List<ChargingSession> sortChargingSessions = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(chargingSessions));
                    sortChargingSessions.Sort(delegate (ChargingSession a, ChargingSession b)
                    {
                        return DateTime.Compare((DateTime)a.ChargeStopDate, (DateTime)b.ChargeStopDate);
                    });
                    return sortChargingSessions;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return null;
            }
        }

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Restores the page's main content and hides the full-screen photo viewer.
            this.This.Content = Page;
            PhotoViewer.IsVisible = false;
            ScrollViewMain.IsVisible = true;
        }

        void CarouselStationsFull_ItemSwiped(PanCardView.CardsView view, PanCardView.EventArgs.ItemSwipedEventArgs args)
        {
            // A left swipe moves the counter forward and a right swipe moves it back. It is not
            // clamped, so if countImg is 1 with 3 images, a left swipe shows "2 of 3".
            if (args.Direction == PanCardView.Enums.ItemSwipeDirection.Left)
                countImg++;
            else if (args.Direction == PanCardView.Enums.ItemSwipeDirection.Right)
                countImg--;

            Indexer.Text = countImg.ToString() + " of " + this.StationImages.Count.ToString();
        }

        async void CellTariffClicked(object sender, System.EventArgs e)
        {
            // Rules are shown only for a logged-in user and a tariff with a ruleset id.
            if (station.Ports[selectedPortIndex].Tariff.PriceRulesetId != null && App.DataManager.IsLoggedIn)
            {
                List<TariffData> listTarif = new List<TariffData>();
                listTarif.Add(station.Ports[selectedPortIndex].Tariff);
                // The single tariff is wrapped in a list for GetRuleset, and the result is looked
                // up by that tariff's Id.
                var data = await App.DataManager.GetRuleset(listTarif);
                AnimationTariff.IsVisible = true;
                // An empty rule list shows no popup, but the loading animation still stays
                // visible.
                if (data[station.Ports[selectedPortIndex].Tariff.Id].PriceItems.Count != 0)
                {
                    foreach (PriceItem item in data[station.Ports[selectedPortIndex].Tariff.Id].PriceItems)
                    {
                        // Appends a colon to each day label on the returned items, so "Mon-Fri"
                        // becomes "Mon-Fri:".
                        if (item.DaysOfWeek != null)
                            item.DaysOfWeek = item.DaysOfWeek + ":";
                    }
                    // The title is the tariff label, a blank line, then the port name and its
                    // translated port type.
                    var rulesPopUp = new RulesPopUp(ChargingResource.Tariff + "\n\n" 
                        + station.Ports[selectedPortIndex].Name + " - " 
                        + ReplaceConverter.GetTranslationPortType(App.ParseEnum<PortTypeEnum>(station.Ports[selectedPortIndex].PortType, null).ToString()), data[station.Ports[selectedPortIndex].Tariff.Id].PriceItems);
                    rulesPopUp.PortId = (int)station.Ports[selectedPortIndex].Id;
                    if(station.Ports[selectedPortIndex].IdleTariffId != null)
                        rulesPopUp.IdlePrice = station.Ports[selectedPortIndex].IdleTariff.Description;
                    // SetResource is called after PortId and IdlePrice are assigned.
                    rulesPopUp.SetResource();
                    await Navigation.PushPopupAsync(rulesPopUp);
                }
            }
        }
    }
}
