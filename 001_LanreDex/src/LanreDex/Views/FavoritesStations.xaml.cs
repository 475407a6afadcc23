/*
 * Shows the customer's favorite charging stations as a stack of station widgets, plus a badge for
 * active charging sessions. The station list is built from App.AllStations, filtered by the
 * favorites in App.CustomerData, and the isRedraw flag decides whether Redraw rebuilds every
 * widget or updates the existing ones in place. While the page is visible it listens to app-wide
 * events for station, session and favorite changes, and it stops listening when it disappears. The
 * isFromMap flag set at construction decides whether back, swipe and the back icon pop the page or
 * open the main menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanreDex.Res;
using LanreDex.Helpers;
using Microsoft.AppCenter.Crashes;
using Lottie.Forms;
using Norrivio.Chargers.BackendCommon;
using Newtonsoft.Json;
using LanreDex.Models;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoritesStations
    {
        EventHandler childrenChangedEvent;

        /// <summary>
        /// Working list of favorite stations in the order of the customer's favorites, filled by
        /// SetFavoriteStations; it is null until OnAppearing runs.
        /// </summary>
        List<Station> stations;
        /// <summary>
        /// When true, the next Redraw clears and rebuilds all widgets; when false, it only updates
        /// the widgets already shown. Redraw sets it back to false.
        /// </summary>
        bool isRedraw = true;
        bool isFromMap;

        /// <summary>
        /// The menu icon and back icon are mutually exclusive, so only one of them is visible for
        /// the chosen navigation mode.
        /// </summary>
        public FavoritesStations(bool isFromMap = false)
        {
           
            InitializeComponent();
            this.isFromMap = isFromMap;
            if (this.isFromMap)
            {
                menuIcon.IsVisible = false;
                backIcon.IsVisible = true;
            }
            else
            {
                menuIcon.IsVisible = true;
                backIcon.IsVisible = false;
            }
            MyGestureScrollView.SwipeRight += async (s, e) =>
            {
                // The right-swipe gesture only acts on Android; on other platforms it is ignored.
                if (Device.RuntimePlatform == Device.Android)
                {
                    if (this.isFromMap)
                    {
                        await App.PopAsync();
                    }
                    else
                    {
                        OnBackButtonPressed();
                    }
                }
            };
        }
        protected override void OnAppearing()
        {
            // Forces a full rebuild each time the page appears, because stations are reloaded just
            // below and the old widgets may no longer match them.
            isRedraw = true;
            // SetActiveButton is async void and is not awaited, so the badge may update after the
            // list has been drawn.
            SetActiveButton();
            SetStaticLabels();
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            App.StationsUpdated += App_ChargingStationsUpdated;
            App.FavoriteStationNumberChanged += Refresh;
            SetFavoriteStations();
            Redraw();
        }


        protected override void OnDisappearing()
        {
            // Removes exactly the handlers added in OnAppearing, so the hidden page no longer
            // reacts to app-wide updates.
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            App.StationsUpdated -= App_ChargingStationsUpdated;
            App.FavoriteStationNumberChanged -= Refresh;
            base.OnDisappearing();

        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the platform does not pop the page.
        /// When opened from the map the page is popped as with the back icon; otherwise the main menu opens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (isFromMap)
            {
                Device.BeginInvokeOnMainThread(async () => await App.PopAsync());
                return true;
            }
            App.OpenMainMenu();

            return true;
        }

        #region Delegates

        /// <summary>
        /// Replaces each entry of stations that has the same Id as a station in App.AllStations, so
        /// the list then holds the shared instances instead of copies. For example, with favorites
        /// 5 and 9 and updated stations 5 and 7, only the entry for 5 changes. Stations that are
        /// not favorites are ignored, and because isRedraw is normally false here, Redraw only
        /// updates the existing widgets.
        /// </summary>
        private void App_ChargingStationsUpdated(bool changes)
        {
            try
            {
                foreach (var item in App.AllStations.Values)
                {
                    var index = stations.FindIndex(item2 => item2.Id == item.Id);
                    if (index != -1)
                    {
                        stations[index] = item;
                    }
                }
                Redraw();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        /// <summary>
        /// Loads the customer's active sessions and shows the session layout with a count badge.
        /// The badge colour comes from the first session only: purple when it has a reservation
        /// start date, yellow when it has an idle start date, and unchanged otherwise.
        /// </summary>
        private async void SetActiveButton()
        {
            try
            {
                var sessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);
                if (sessions.Count > 0)
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = sessions.Count.ToString();
                    var chargingSessionData = sessions.First();

                    ActiveSessionsButtonBadge2.IsVisible = true;

                    if (chargingSessionData.ReservationStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    }
                    else if (chargingSessionData.IdleStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                    }
                }
                else if (sessions.Count <= 0)
                {
                    ActiveSessionLayout.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = sessions.Count.ToString();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

        }

        private void App_ChargingSessionsUpdated()
        {
            SetActiveButton();
        }
         
        #endregion

        void SetStaticLabels()
        {
            LabelFavorites.Text = MenuResource.Favorites;
        }

        /// <summary>
        /// Refreshes each station's status image. It then either rebuilds every widget, each in its
        /// own transparent Grid, or updates the existing ones by Id, and afterwards shows or hides
        /// the empty-state hints.
        /// </summary>
        void Redraw()
        {
            try
            {
                foreach (var item in stations)
                {
                    item.ImgSource = item.StationStatusImage;
                }

                LabelNoFavorites.Text = String.Empty;

                if (isRedraw)
                    StackViewFuel.Children?.Clear();
                for (int i = 0; i < stations?.Count 
                    ; i++)
                {
                    if (isRedraw)
                    {
                        Grid gridWidget = new Grid
                        {
                            Margin = 0,
                            Padding = 0,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.Transparent,
                        };
                        WidgetStation stackPort = CreateStationWidget(stations.ElementAt(i));
                        stackPort.ClassId = "Circles";

                        gridWidget.Children.Add(stackPort);
                        StackViewFuel.Children.Add(gridWidget);
                    }
                    else
                    {
                        // Updating in place keeps the widget count unchanged, so a station added
                        // to the list only appears after a full rebuild.
                        UpdateCircle(stations[i]);

                    }


                    StackViewFuel.SizeChanged += childrenChangedEvent;
                }
                isRedraw = false;
                LabelNoFavorites.Text = ChargingResource.ExplanationOfFavorite;
                // The star, tip image and explanation text form the empty state, shown only when
                // no favorite station matched.
                if (this.stations == null || this.stations.Count == 0)
                {
                    LabelNoFavorites.IsVisible = true;
                    StarNoFavorites.IsVisible = true;
                    FavoriteTipImg.IsVisible = true;

                }
                else
                {
                    LabelNoFavorites.IsVisible = false;
                    StarNoFavorites.IsVisible = false;
                    FavoriteTipImg.IsVisible = false;
                }
                // Stops the pull-to-refresh spinner, whichever path started the redraw.
                refreshView.IsRefreshing = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine(ex.ToString());
            }


        }
        void SetFavoriteStations()
        {
            var list = App.CustomerData.Favorites;
            var stationsList = new List<Station>();
            stations = new List<Station>();
            // Serializing and deserializing produces independent copies, so the Distance and
            // ImgSource values set for widgets do not change the stations in App.AllStations.
            stationsList = JsonConvert.DeserializeObject<List<Station>>(
                JsonConvert.SerializeObject(App.AllStations.Values));
            try
            {

                // Only favorites whose GroupName is "station" and whose ValueId matches a station
                // Id are kept, in favorite order. A favorite listed twice yields two entries, and
                // unmatched favorites are skipped.
                foreach (var station in list)
                {
                    if (station.GroupName == "station" &&
                        stationsList.FirstOrDefault(s => s.Id == station.ValueId) != null)
                    {
                        stations.Add(stationsList.FirstOrDefault(s => s.Id == station.ValueId));
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }


        }
        /// <summary>
        /// Reloads the favorites and forces a full rebuild, because the number or order of
        /// favorites may have changed.
        /// </summary>
        private void Refresh()
        {
            try
            {
                SetFavoriteStations();
                isRedraw = true;
                Redraw();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        /// <summary>
        /// Walks every Grid that Redraw added and updates the WidgetStation whose bound Station has
        /// the same Id, refreshing only its activity label and ports.
        /// </summary>
        private void UpdateCircle(Station station)
        {
            // Update only data
            foreach (Grid children in StackViewFuel.Children)
            {
                foreach (var item in children.Children)
                {
                    if ((item as WidgetStation).BindingContext is Station stationItem && stationItem.Id == station.Id)
                    {
                        (item as WidgetStation).SetActivityLabel(station);
                        (item as WidgetStation).UpadtePorts(station.Ports);
                    }
                }
            }
        }


        /// <summary>
        /// Creates a station widget
        /// </summary>
        WidgetStation CreateStationWidget(Station station)
        {
            try
            {
                // Distance runs from the device's current position to the station and is then
                // formatted as kilometres for display.
                station.Distance = DistanceMap.GetDistance(App.CurrentPosition.Value.Latitude, App.CurrentPosition.Value.Longitude, station.Position.Latitude, station.Position.Longitude).ToString();
                station.DistanceStr = DistanceMap.GetKilometers(station.Distance);
                station.ImgSource = station.StationStatusImage;
                WidgetStation animatedFrame = new WidgetStation(true, station)
                {
                    BindingContext = station,
                };
                animatedFrame.CircleView(station.Ports);
                return animatedFrame;
            }
            catch (Exception e)
            {
                // If the distance step throws, the same widget is still built, just without
                // refreshed distance values, so one station cannot break the list.
                Crashes.TrackError(e);
                Console.WriteLine(e.ToString());
                var animatedFrame = new WidgetStation(true, station)
                {
                    BindingContext = station,
                };
                animatedFrame.CircleView(station.Ports);
                return animatedFrame;
            }

        }
        
        /// <summary>
        /// Uses the same navigation rule as the hardware back button and the swipe gestures.
        /// </summary>
        async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            if (isFromMap)
            {
                await App.PopAsync();
            }
            else
            {
                OnBackButtonPressed();
            }
        }

        async void OnSwipedLeft(object sender, EventArgs e)
        {
            if (isFromMap)
            {
                await App.PopAsync();
            }
            else
            {
                OnBackButtonPressed();
            }
        }

        async void ActiveSessionClicked(object sender, EventArgs e)
        {
            // Works on a JSON copy so that RemoveAll does not change the shared
            // App.ChargingSessions list.
            var activeSessions = JsonConvert.DeserializeObject<List<ChargingSession>>(
                JsonConvert.SerializeObject(App.ChargingSessions)
                );
            // Drops finished sessions that have an idle tariff but never entered idle time, so
            // they are not counted as active.
            activeSessions.RemoveAll(s =>
            {
                if (s.IdleTariffId != null)
                {
                    if (s.IdleStartDate == null && s.Status == ChargingSessionStatusEnum.SessionDone.ToString())
                        return true;
                }
                return false;
            });
            // With exactly one remaining session its own screen opens: a reservation screen for
            // ReservationStarted, otherwise the charging process view. With zero or several
            // sessions, the sessions list opens through the main menu.
            if (activeSessions.Count == 1)
            {
                var data = activeSessions.FirstOrDefault();
                // If the status cannot be parsed, parseStats keeps the enum's default value and
                // the switch follows that value.
                Enum.TryParse(data?.Status, out ChargingSessionStatusEnum parseStats);
                switch (parseStats)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(data, false));
                        break;
                    case ChargingSessionStatusEnum.ReservationStarted:
                        await App.PushAsync(new ReservProcessPage(data, true));
                        break;
                    default:
                        await App.PushAsync(new ChargingProcessView(data, false));
                        break;
                }
            }
            else
            {
                ((MainMenuView)App.MasterCommonPage).CellSessions_Tapped(null, null);
            }
          
        }
        async void refreshView_Refreshing(object sender, EventArgs e)
        {
            try
            {
                // Ignores pull-to-refresh gestures that arrive within 3000 ms of the previous one.
                if (App.IsClickDelayed(3000))
                {
                    return;
                }

                // Fetches fresh customer data; the list is rebuilt only if the data arrives and
                // contains a favorites collection.
                CustomerData customerData = await App.DataManager.GetCustomerDataLongPolling(App.CustomerData.Id, "first");
                if (customerData != null)
                {
                    App.CustomerData = customerData;
                    if (App.CustomerData?.Favorites != null)
                    {
                        Refresh();
                    }
                }
                
                refreshView.CancelAnimations();
                refreshView.IsRefreshing = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Any scroll clears the refreshing state, so the spinner does not stay visible while
            // the user moves the list.
            refreshView.IsRefreshing = false;

        }


    }
}
