/*
 * Lists charging stations near the device, sorted by distance, as rows of WidgetStation controls
 * inside StackViewFuel. CreateWidgets and RefreshData build the page's own station list from
 * App.AllStations, filter it by MapPage.IsFilterAcceptStation or by the search text, and set each
 * station's distance from App.CurrentPosition; Redraw then turns that list into rows. The isRedraw
 * flag decides whether Redraw rebuilds every row or only refreshes the port circles of rows
 * already shown. OnAppearing subscribes to App.StationsUpdated and App.ChargingSessionsUpdated and
 * OnDisappearing unsubscribes, so those handlers run only while the page is shown. Text in
 * SearchFuel switches the list from range-based to keyword matching.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Extensions;
using Stormlion.PhotoBrowser;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using LanreDex.Helpers;
using LanreDex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;
namespace LanreDex.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NearestStationsPage : ContentCommonPage
	{
        /// <summary>
        /// Working list behind the rows. CreateWidgets, RefreshData and StationsChanged fill it
        /// with new objects made by a JSON round trip, so distance fields set on them leave
        /// App.AllStations untouched; App_ChargingStationsUpdated puts the shared App instances
        /// back in by Id.
        /// </summary>
        List<Models.Station> stations;
        /// <summary>
        /// Range last seen by StationsChanged; when MapManager.GpsRange differs from it,
        /// StationsChanged forces a full Redraw and records the new value.
        /// </summary>
        double gpsRange = 50000;
        /// <summary>
        /// True while the search box has focus; while set, CreateWidgets, RefreshData and
        /// StationsChanged skip keyword filtering, so half-typed text does not narrow the list.
        /// </summary>
        bool searchFuelFocused;
        /// <summary>
        /// Set in OnAppearing and cleared in OnDisappearing; CreateWidgets and RefreshData call
        /// Redraw only while it is true.
        /// </summary>
        bool isOpen;
        /// <summary>
        /// True while this page has pushed an ActivityIndicatorPopUp (only on Android); stops a
        /// second popup from being pushed and tells each exit path to pop it.
        /// </summary>
        bool isLoading;
        /// <summary>
        /// True makes the next Redraw clear StackViewFuel and build rows; false makes it only
        /// update existing rows through UpdateCircle. Redraw sets it false after each pass, so only
        /// OnAppearing, an emptied search box or a search press bring back a full rebuild.
        /// </summary>
        bool isRedraw = true;
        /// <summary>
        /// Chooses how back navigation works: pop this page when opened from the map, otherwise go
        /// to the main menu.
        /// </summary>
        bool isFromMap;
        /// <summary>
        /// When opened from the map, the menu icon is swapped for a back icon, and a right swipe
        /// leads back the same way the back button does.
        /// </summary>
        public NearestStationsPage (bool isFromMap = false)
		{ 
                Console.WriteLine("NearestStationsPage");
            this.isFromMap = isFromMap;
            InitializeComponent();
            if (this.isFromMap)
            {
                menuIcon.IsVisible = false;
                backIcon.IsVisible = true;
            }
            MyGestureScrollView.SwipeRight += async delegate 
            {
                // Right swipes are ignored on every platform except Android.
                if (Device.RuntimePlatform != "Android")
                {
                    return;
                }
                if (isFromMap)
                {
                    await App.PopAsync();
                }
                else
                {
                    OnBackButtonPressed();
                }
            };
        }
        public System.Reflection.Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;
        
        /// <summary>
        /// Rebuilds the station list from App data and, if the page is visible, redraws it. Each
        /// step below can end the method early, and the popup opened at the start is closed either
        /// on the missing-position path, in the catch block or at the end.
        /// </summary>
        public async Task CreateWidgets()
        {
            try
            {
                // The popup is shown only on Android; isLoading keeps repeated calls from stacking
                // popups.
                if (!isLoading && Device.RuntimePlatform == "Android")
                {
                    await Navigation.PushPopupAsync(new ActivityIndicatorPopUp());
                    isLoading = true;
                }
                // Waits on a thread-pool thread for FilterStationsView.ConfirmChangesEvent, so the
                // list is built only after filter changes are confirmed, while the UI thread stays
                // free.
                await Task.Run(() => FilterStationsView.ConfirmChangesEvent.WaitOne());
                // With no position yet, App is asked once more for a fix before giving up.
                if (!App.CurrentPosition.HasValue)
                {
                    await App.GetCurrentPosition(3);
                }
                // Still no position: the popup is closed and the current list and rows are left as
                // they are.
                if (!App.CurrentPosition.HasValue)
                {
                    if (isLoading)
                    {
                        await Navigation.PopAllPopups();
                        isLoading = false;
                    }
                    return;
                }
                // One fixed coordinate pair is treated as having no usable location: the
                // empty-list label is shown and nothing is built.
                if (App.CurrentPosition == new Xamarin.Forms.GoogleMaps.Position(47.843794, 35.129150))
                {
                    LabelNoFuel.Text = Res.ChargingResource.NoChargersFound;
                    LabelNoFuel.IsVisible = true;
                    return;
                }
                stations = new List<Models.Station>();
                // Serialising and deserialising App.AllStations.Values yields independent Station
                // objects, so the distance and image fields set below do not change the shared App
                // data.
                stations = JsonConvert.DeserializeObject<List<Models.Station>>(JsonConvert.SerializeObject(App.AllStations.Values));
                stations = new List<Models.Station>(stations?.Where(st => MapPage.IsFilterAcceptStation(st)));
                // Search text replaces the filtered list with every station from
                // App.GetAllStations whose trimmed, lower-cased name, address or network name
                // contains the keyword; for example "Main" matches a station named " MAIN Street
                // ". The map filter is not applied to these results.
                if (SearchFuel.Text != null && !searchFuelFocused)
                {
                    var keyword = SearchFuel.Text.Trim().ToLower();
                    // This local shadows the field, so the field is reached through this.stations
                    // in this block.
                    var stations = await App.GetAllStations();
                    this.stations = new List<Models.Station>(stations);
                    this.stations = this.stations?
                    .Where(i => i.Name.Trim().ToLower().Contains(keyword) ||
                                i.Address.Trim().ToLower().Contains(keyword) ||
                                i.NetworkName.Trim().ToLower().Contains(keyword)).ToList();
                }
                // Duplicates are dropped according to Station's own equality, then copied into a
                // fresh list.
                var distinctItems = this.stations.Distinct();
                this.stations = new List<Models.Station>();
                foreach (var item in distinctItems)
                {
                    this.stations.Add(item);
                }
                if (this.stations != null && this.stations.Count != 0)
                {
                    foreach (var item in this.stations)
                    {
                        item.Distance = DistanceMap.GetDistance(App.CurrentPosition.Value.Latitude, App.CurrentPosition.Value.Longitude,
                                     item.Position.Latitude, item.Position.Longitude).ToString();
                        item.DistanceStr = DistanceMap.GetKilometers(item.Distance);
                        item.ImgSource = item.StationStatusImage;
                    }
                    // The list is kept up to date even when hidden; rows are built only while the
                    // page is open.
                    if (isOpen)
                    {
                        await Redraw();
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the popup is closed, the empty-list text is set, the message is shown
                // as a short toast and the exception is reported to App Center.
                if (isLoading)
                {
                    await Navigation.PopAllPopups();
                    isLoading = false;
                }
                LabelNoFuel.Text = Res.ChargingResource.NoChargersFound;
                Helpers.Toast.ToastShort(Navigation, ex?.Message);
                Crashes.TrackError(ex);
            }
            if (isLoading)
            {
                await Navigation.PopAllPopups();
                isLoading = false;
            }
        }

        /// <summary>
        /// Runs the same sequence as CreateWidgets to rebuild the station list and redraw it when
        /// the page is open, except that it has no fixed-coordinate check.
        /// </summary>
        public async Task RefreshData()
        {
            try
            {
                if (!isLoading && Device.RuntimePlatform == "Android")
                {
                    await Navigation.PushPopupAsync(new ActivityIndicatorPopUp());
                    isLoading = true;
                }
                await Task.Run(() => FilterStationsView.ConfirmChangesEvent.WaitOne());
                if (!App.CurrentPosition.HasValue)
                {
                    await App.GetCurrentPosition(3);
                }
                if (!App.CurrentPosition.HasValue)
                {
                    return;
                }
                stations = new List<Models.Station>();
                stations = JsonConvert.DeserializeObject<List<Models.Station>>(JsonConvert.SerializeObject(App.AllStations.Values));
                stations = new List<Models.Station>(stations?.Where(st => MapPage.IsFilterAcceptStation(st)));
                if (SearchFuel.Text != null && !searchFuelFocused)
                {
                    var keyword = SearchFuel.Text.Trim().ToLower();
                    var allStations = await App.GetAllStations();
                    stations = new List<Models.Station>(allStations);
                    // The keyword matches are taken from all stations returned by
                    // App.GetAllStations, not from the filter-accepted list built just above.
                    stations = new List<Models.Station>(stations?
                        .Where(i => i.Name.Trim().ToLower().Contains(keyword) ||
                                    i.Address.Trim().ToLower().Contains(keyword) ||
                                    i.NetworkName.Trim().ToLower().Contains(keyword)).ToList());
                }
                var uniqueStations = stations.Distinct();
                stations = new List<Models.Station>();
                foreach (var station in uniqueStations)
                {
                    stations.Add(station);
                }
                if (stations != null && stations.Count != 0)
                {
                    foreach (var station in stations)
                    {
                        station.Distance = DistanceMap.GetDistance(App.CurrentPosition.Value.Latitude, App.CurrentPosition.Value.Longitude,
                                     station.Position.Latitude, station.Position.Longitude).ToString();
                        station.DistanceStr = DistanceMap.GetKilometers(station.Distance);
                        station.ImgSource = station.StationStatusImage;
                    }
                    if (isOpen)
                    {
                        await Redraw();
                    }
                }
            }
            catch (Exception ex)
            {
                if (isLoading)
                {
                    await Navigation.PopAllPopups();
                    isLoading = false;
                }
                LabelNoFuel.Text = Res.ChargingResource.NoChargersFound;
                Helpers.Toast.ToastShort(Navigation, ex?.Message);
                Crashes.TrackError(ex);
            }
            if (isLoading)
            {
                await Navigation.PopAllPopups();
                isLoading = false;
            }
        }

        /// <summary>
        /// Refreshes the activity label and port circles of every row bound to a station with the
        /// same Id. Each child of StackViewFuel must be a Grid whose children are WidgetStations
        /// bound to a Station, or the casts throw.
        /// </summary>
        void UpdateCircle(Models.Station station)
        {
            foreach (var item in StackViewFuel.Children)
            {
                foreach (WidgetStation child in ((Grid)item).Children)
                {
                    if(((Models.Station)child.BindingContext).Id == station.Id)
                    {
                        child.SetActivityLabel(station);
                        child.UpadtePorts(station.Ports);
                    }
                }
            }
        }
        /// <summary>
        /// Turns the station list into rows. Without search text it shows stations within
        /// MapManager.GpsRange; with search text it shows keyword matches. isRedraw chooses between
        /// rebuilding rows and updating existing ones, and exceptions are only logged and reported.
        /// </summary>
        public async Task Redraw()
        {
            try
            {
                // The same fixed coordinate pair as in CreateWidgets shows the empty-list label
                // instead of rows.
                if (App.CurrentPosition == new Xamarin.Forms.GoogleMaps.Position(47.843794, 35.129150))
                {
                    LabelNoFuel.Text = Res.ChargingResource.NoChargersFound;
                    LabelNoFuel.IsVisible = true;
                }
                else
                {
                    // Only blank distance, distance text or image fields are filled here, so
                    // values set by CreateWidgets or RefreshData are kept.
                    foreach (var item in stations)
                    {
                        if (item.Distance == null || item.Distance == "")
                        {
                            item.Distance = DistanceMap.GetDistance(App.CurrentPosition.Value.Latitude, App.CurrentPosition.Value.Longitude,
                                item.Position.Latitude, item.Position.Longitude).ToString();
                        }
                        if (item.DistanceStr == null || item.DistanceStr == "")
                        {
                            item.DistanceStr = DistanceMap.GetKilometers(item.Distance);
                        }
                        if (item.ImgSource == null || item.ImgSource == "")
                        {
                            item.ImgSource = item.StationStatusImage;
                        }
                    }
                    stations = new List<Models.Station>(stations.OrderBy(o => Convert.ToDouble(o?.Distance)).ToList()); 

                    LabelNoFuel.Text = string.Empty;
                    bool fuelFinded = false;
                    // An empty search box is normalised to null, so the checks below treat it as
                    // no search.
                    if (SearchFuel.Text == "")
                    {
                        SearchFuel.Text = null;
                    }
                    // Rows are removed only for a full rebuild; in update mode the existing rows
                    // are kept and refreshed.
                    if (isRedraw)
                    {
                        StackViewFuel.Children?.Clear();
                    }

                    // Without search text, every station is checked against the range; for
                    // example, with a range of 50000 and distances 1200, 48000 and 60000, the
                    // first two get rows. With search text, the first condition fails on the first
                    // item, the search branch renders every match and the break ends the loop.
                    for (int i = 0; i < stations?.Count; i++)
                    {
                        if (Convert.ToDouble(stations.ElementAt(i).Distance) <= MapManager.GpsRange && SearchFuel.Text == null)
                        {
                            fuelFinded = true;
                            if (isRedraw)
                            {
                                var grid = new Grid()
                                {
                                    Margin = 0,
                                    Padding = 0,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    BackgroundColor = Color.Transparent,
                                    ClassId = stations.ElementAt(i).Id.ToString()
                                };
                                // Stations without ports get no row, though fuelFinded is already
                                // set for them.
                                if (stations.ElementAt(i).Ports != null && stations.ElementAt(i).Ports.Count != 0)
                                {
                                    var item = CreateStationWidget(stations.ElementAt(i));
                                    grid.Children.Add(item);
                                    item.CircleView(stations.ElementAt(i).Ports);
                                  // Any earlier row whose ClassId holds the same station Id is
                                  // removed first, so each Id keeps at most one row.
                                  var existingRow = StackViewFuel.Children.FirstOrDefault(n => n.ClassId == stations.ElementAt(i).Id.ToString());
                                if (existingRow != null)
                                {
                                    StackViewFuel.Children.Remove(existingRow);
                                }
                                StackViewFuel.Children.Add(grid);
                                }
                            }
                            else
                            {
                                // Update mode refreshes the row already bound to this station
                                // instead of building a new one.
                                UpdateCircle(stations[i]);
                            }
                        }
                        else if (SearchFuel.Text != null)
                        {
                            // Search branch: matches on trimmed, lower-cased name, address or
                            // network name, with the same rules as CreateWidgets, then sets
                            // distance and image for each match.
                            var keyword = SearchFuel.Text.Trim().ToLower();
                            var evFuel = stations.Where(item => item.Name.Trim().ToLower().Contains(keyword) ||
                                                                item.Address.Trim().ToLower().Contains(keyword) ||
                                                                item.NetworkName.Trim().ToLower().Contains(keyword));
                            foreach (var item in evFuel)
                            {
                                item.Distance = 
                                    DistanceMap.GetDistance(App.CurrentPosition.Value.Latitude, App.CurrentPosition.Value.Longitude,
                                         item.Position.Latitude, item.Position.Longitude).ToString();
                                item.DistanceStr = DistanceMap.GetKilometers(item.Distance);
                                item.ImgSource = item.StationStatusImage;
                            }
                            evFuel = new ConcurrentBag<Models.Station>(evFuel.OrderBy(o => Convert.ToDouble(o?.Distance)).ToList());
                            if (evFuel != null)
                            {
                                foreach (var item in evFuel)
                                {
                                    fuelFinded = true;
                                    if (isRedraw)
                                    {
                                        var grid = new Grid()
                                        {
                                            Margin = 0,
                                            Padding = 0,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            BackgroundColor = Color.Transparent
                                        };

                                        // The distance is computed again from the Latitude and
                                        // Longitude properties; the explicit casts need both to
                                        // hold values.
                                        item.Distance =
                                               DistanceMap.GetDistance(App.CurrentPosition.Value.Latitude, App.CurrentPosition.Value.Longitude,
                                               (double)item.Latitude, (double)item.Longitude).ToString();
                                        item.DistanceStr = DistanceMap.GetKilometers(item.Distance);
                                        grid.Children.Add(CreateStationWidget(item));
                                        StackViewFuel.Children.Add(grid);
                                    }
                                    else
                                    {
                                        // UpdateCircle matches rows by Id, so passing a JSON copy
                                        // of the station refreshes the same row.
                                        UpdateCircle(JsonConvert.DeserializeObject<Models.Station>(JsonConvert.SerializeObject(item)));
                                    }
                                }
                            }
                            // The search branch has already rendered every match, so the loop
                            // stops here.
                            break;
                        }                       
                    }
                    // From now on Redraw only updates rows in place until something sets isRedraw
                    // again.
                    isRedraw = false;
                    // When no station was in range or matched, any partly built rows are removed
                    // and the empty-list label is shown.
                    if (!fuelFinded)
                    {
                        StackViewFuel.Children.Clear();
                        LabelNoFuel.Text = Res.ChargingResource.NoChargersFound;
                        LabelNoFuel.IsVisible = true;
                    }
                    else
                    {
                        LabelNoFuel.IsVisible = false;
                    }
                    // An empty or missing list shows the label whatever the result of the loop.
                    if (stations == null || stations.Count == 0)
                    {
                        LabelNoFuel.IsVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Calls Redraw only when some row's first child is bound to a station with the given Id.
        /// Because Redraw has usually cleared isRedraw by then, this updates all rows in place
        /// rather than rebuilding.
        /// </summary>
        public async void UpdateWidgetStation(Models.Station station)
        {
            try
            {
                if(StackViewFuel.Children.ToList().Find(view => ((Models.Station)((Grid)view).Children[0].BindingContext).Id == station.Id) != null)
                {
                    await Redraw();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine(ex.ToString());
            }  
        }

        /// <summary>
        /// Builds one row widget bound to the station, with ClassId set to its Id, its port circles
        /// drawn and the route button hidden. On failure it reports the error and returns a
        /// WidgetStation built with true as its first argument and only the binding set, so callers
        /// still get a view.
        /// </summary>
        public WidgetStation CreateStationWidget(Models.Station station)
        {
            try
            {
                var item = new WidgetStation(false,station)
                {
                    BindingContext = station,
                    ClassId = station.Id.ToString()
                };
                item.BindingContext = station;
                 item.CircleView(station.Ports);
                item.SetRouteButtonVisibility(false);
                         return item;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine(ex.ToString());
                return new WidgetStation(true, station)
                {
                    BindingContext = station,

                };
            }
        }

        /// <summary>
        /// Subscribes to App events, refreshes the active-session badge and rebuilds the list.
        /// isOpen and isRedraw are set before CreateWidgets so it draws a full set of rows.
        /// SetActiveButton, CheckGps and StationsChanged are async void and run without being
        /// awaited.
        /// </summary>
        protected override async void OnAppearing()
		{
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            App.StationsUpdated += App_ChargingStationsUpdated;
            SetActiveButton();
            try
            {
                if (!App.DataManager.IsLoggedIn)
                {
                    App.MasterCommonPage.SetActiveMenuItem(3);
                }
                else
                {
                    App.MasterCommonPage.SetActiveMenuItem(3);

                }
                isOpen = true;
                isRedraw = true;
                SearchFuel.Placeholder = Res.ChargingResource.Search;

                CheckGps();

                    StationsChanged(false);
                // Any popup left from earlier is closed before CreateWidgets, which may push its
                // own.
                if (isLoading)
                {
                    await Navigation.PopAllPopups();
                    isLoading = false;
                }
                // The App flag is only cleared here; CreateWidgets rebuilds the list whatever its
                // value.
                if (App.IsStationsChanged)
                {
                    App.IsStationsChanged = false;
                }
                 await CreateWidgets();

            }

            catch(Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Removes the handlers added in OnAppearing so repeated visits do not add them twice, and
        /// stops CreateWidgets and RefreshData from redrawing. Every popup on the stack is popped,
        /// not only this page's.
        /// </summary>
        protected override async void OnDisappearing()
        {            
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            App.StationsUpdated -= App_ChargingStationsUpdated;
            isOpen = false;
            await Navigation.PopAllPopups();
            isLoading = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// Swaps each listed station for the App instance with the same Id, then redraws; stations
        /// not already in the list are not added. The swapped-in objects are shared with
        /// App.AllStations, not copies.
        /// </summary>
        private async void App_ChargingStationsUpdated(bool changes)
        {
            try 
            {
                foreach (var station in App.AllStations.Values)
                {
                    int index = stations.FindIndex(item => item.Id == station.Id);
                    if (index != -1)
                    {
                        stations[index] = station;
                    }
                }
                await Redraw();
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Returning true stops the platform from popping the page itself; this method does the
        /// navigation instead, to a new MapPage or to the main menu.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (isFromMap)
            {
                App.PopToMainMenuPage(new MapPage()).Forget();
            }
            else
            {
                App.OpenMainMenu();
            }
            return true;
        }
        async void OpenStationsFilter_Clicked(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(1000))
            {
                return;
            }
            Helpers.AnimationSettings.Animated = true;
            await App.PushAsync(new FilterStationsView(false));
        }

        /// <summary>
        /// Shows how many active charging sessions the customer has. The badge colour comes from
        /// the first session: one colour when its reservation start date is set, another when only
        /// its idle start date is set, otherwise the colour is left as it was. With no sessions the
        /// layout and badge are hidden.
        /// </summary>
        async void SetActiveButton()
		{
            try
            {
                var sessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);

                if (sessions.Count > 0)
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = sessions.Count.ToString();

                    var session = sessions.First();
                    ActiveSessionsButtonBadge2.IsVisible = true;
                    if (session.ReservationStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    }
                    else if (session.IdleStartDate != null)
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
		/// <summary>
		/// Refreshes the badge, replaces the list with JSON copies of all App stations without
		/// applying the map filter or search text, then redraws.
		/// </summary>
		async void App_ChargingSessionsUpdated()
		{
			SetActiveButton();
            stations = JsonConvert.DeserializeObject<List<Models.Station>>(JsonConvert.SerializeObject(App.AllStations.Values));
            await Redraw();
        }
		/// <summary>
		/// Works on a JSON copy of App.ChargingSessions, so removals here do not touch App data.
		/// Finished sessions that have an idle tariff but no idle start date are dropped.
		/// </summary>
		async void ActiveSessionClicked(object sender, EventArgs e)
		{
			var session = JsonConvert.DeserializeObject<List<Models.ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            session.RemoveAll(s => s.IdleTariffId != null && s.IdleStartDate == null && s.Status == ChargingSessionStatusEnum.SessionDone.ToString());
            // With exactly one session left, its view is opened by status; a status that fails to
            // parse leaves the variable at the enum's default value. Any other count opens the
            // sessions list through the main menu, which needs App.MasterCommonPage to be a
            // MainMenuView.
            if (session.Count == 1)
            {
                var data = session.FirstOrDefault();
                Enum.TryParse(data?.Status, out ChargingSessionStatusEnum chargingSessionStatus);
                switch (chargingSessionStatus)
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
		/// <summary>
		/// Decides between a full redraw and per-port updates. A missing list, a location change or
		/// a new GpsRange queue a Redraw on the main thread. Otherwise each App station found in
		/// the list has its ports compared by Id, and any port whose status differs triggers
		/// UpdateWidgetStation; an App station missing from the list triggers a Redraw and stops
		/// the scan.
		/// </summary>
		async void StationsChanged(bool isLocationChanged)
		{
			if (stations == null || isLocationChanged || gpsRange != MapManager.GpsRange)
			{
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Redraw();
                });
				gpsRange = MapManager.GpsRange;
			}
			else
            {
                foreach (var item in App.AllStations.Values)
                {
                    var station = stations?.FirstOrDefault(s => s.Id == item?.Id);
                    if (station != null)
                    {
                        for (int i = 0; i < item.Ports.Count; i++)
                        {
                            var updatedStationPort = station.Ports.FindIndex(p => p.Id == item.Ports[i].Id);
                            if (updatedStationPort == -1)
                            {
                                continue;
                            }
                            var newStationPort = station.Ports[updatedStationPort];
                            // Example: a port listed as available on the page but charging in App
                            // data is a change; the App station takes the page's distance fields
                            // so the updated row keeps its distance.
                            if (newStationPort.Status != item.Ports[i].Status)
                            {
                                item.ImgSource = item.StationStatusImage;
                                item.Distance = station.Distance;
                                item.DistanceStr = station.DistanceStr;
                                UpdateWidgetStation(item);
                            }

                        }

                    }
                    else
                    {
                        await Redraw();
                        break;
                    }
                }

                // After the comparison the list is rebuilt from fresh JSON copies, filtered by the
                // map filter and, when the box is not focused, by the keyword.
                stations = new List<Models.Station>();
                stations = JsonConvert.DeserializeObject<List<Models.Station>>(JsonConvert.SerializeObject(App.AllStations.Values));
                stations = new List<Models.Station>(stations?.Where(st => MapPage.IsFilterAcceptStation(st)));
                if (SearchFuel.Text != null && !searchFuelFocused)
                {
                    var keyword = SearchFuel.Text.Trim().ToLower();
                    this.stations = this.stations?
                        .Where(i => i.Name.Trim().ToLower().Contains(keyword) ||
                                    i.Address.Trim().ToLower().Contains(keyword) ||
                                    i.NetworkName.Trim().ToLower().Contains(keyword)).ToList();
                }
            }
        }

        void SearchFuel_Focused(object sender, FocusEventArgs e)
        {
            Console.WriteLine(SearchFuel.Text);
            searchFuelFocused = true;
        }

        /// <summary>
        /// Leaving an emptied search box sets the text to null and forces a full rebuild, bringing
        /// back the range-based list.
        /// </summary>
        async void SearchFuel_Unfocused(object sender, FocusEventArgs e)
        {
            searchFuelFocused = false;
            if (SearchFuel.Text == string.Empty)
            {
                isRedraw = true;
                SearchFuel.Text = null;
                await Redraw();
            }
        }

        /// <summary>
        /// Asks the user only when location permission exists but geolocation is switched off; a
        /// yes opens the device settings.
        /// </summary>
        async void CheckGps()
        {
            if (App.IsLocationPermissionExists && !CrossGeolocator.Current.IsGeolocationEnabled)
            {
                if (await DisplayAlert(Resource.TextGPSOff, Resource.TextEnableGPS, Res.BankCardsResource.Yes, Res.BankCardsResource.No))
                {
                    EnableGps();
                }
            }

        }

        /// <summary>
        /// The null-conditional call does nothing when no ISettingsService is registered for the
        /// platform.
        /// </summary>
        void EnableGps()
        {
            var service = DependencyService.Get<Helpers.ISettingsService>();
            service?.OpenSettings();
        }

        /// <summary>
        /// Runs a keyword search on a fresh station list and builds its rows directly, without
        /// Redraw. The popup is shown on Android and popped at the end.
        /// </summary>
        async void SearchFuel_SearchButtonPressed(object sender, EventArgs e)
        {
            isRedraw = true;
            if (!isLoading && Device.RuntimePlatform == "Android")
            {
                await Navigation.PushPopupAsync(new ActivityIndicatorPopUp());
                isLoading = true;
            }
            // This local shadows the field: the fresh long-polling result, copied into new Station
            // objects with CopyParams, is what gets searched, while the field is set to
            // App.GetAllStations.
            List<Models.Station> stations = new List<Models.Station>();
            foreach (var item in await App.DataManager.GetAllStationsLongPolling("first", App.CancelGettingAllStation?.Token, true, true))
            {
                var _station = new Models.Station();
                _station.CopyParams(item);
                stations.Add(_station);
            }
            var keyword = SearchFuel.Text.Trim().ToLower();
            var allStations = await App.GetAllStations();
            this.stations = new List<Models.Station>(allStations);
            var evFuel = stations.Where(i => i.Name.Trim().ToLower().Contains(keyword) ||
                                             i.Address.Trim().ToLower().Contains(keyword) ||
                                             i.NetworkName.Trim().ToLower().Contains(keyword));

            var fuelFinded = false;
            StackViewFuel.Children.Clear();
            foreach(var item in evFuel)
            {
                item.Distance =
                    DistanceMap.GetDistance(App.CurrentPosition.Value.Latitude, App.CurrentPosition.Value.Longitude,
                         item.Position.Latitude, item.Position.Longitude).ToString();
                item.DistanceStr = DistanceMap.GetKilometers(item.Distance);
                item.ImgSource = item.StationStatusImage;
            }
            // Matches are sorted by parsed distance before rows are built.
            evFuel = new ConcurrentBag<Models.Station>(evFuel.OrderBy(o => Convert.ToDouble(o?.Distance)).ToList());
            if (evFuel != null)
            {
                foreach (var item in evFuel)
                {
                    fuelFinded = true;
                    var grid = new Grid()
                    {
                        Margin = 0,
                        Padding = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Transparent
                    };

                    Models.Station station = item;
                    // Distance is computed again from Latitude and Longitude; the casts need both
                    // to hold values.
                    station.Distance =
                           DistanceMap.GetDistance(App.CurrentPosition.Value.Latitude, App.CurrentPosition.Value.Longitude,
                           (double)item.Latitude, (double)item.Longitude).ToString();
                    station.DistanceStr = DistanceMap.GetKilometers(station.Distance);
                    var temp = new WidgetStation(false,station)
                    {
                        BindingContext = station
                    };
                    temp.CircleView(item.Ports);
                    temp.SetRouteButtonVisibility(false);
                    grid.Children.Add(temp);
                    StackViewFuel.Children.Add(grid);
                    // Clearing isRedraw after each row makes later Redraw calls update these rows
                    // instead of rebuilding them.
                    isRedraw = false;
                }
            }
            if (!fuelFinded)
            {
                LabelNoFuel.Text = Res.ChargingResource.NoChargersFound;
                LabelNoFuel.IsVisible = true;
            }
            else
            {
                LabelNoFuel.IsVisible = false;
            }
            await Navigation.PopAllPopups();
            isLoading = false;
        }
        /// <summary>
        /// Opens the station details for a tapped cell. The App.AllStations entry with the same Id
        /// is used when present; otherwise the cell's StationData is cast to Models.Station. A
        /// failure pops the current page and is reported.
        /// </summary>
        async void ViewCell_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }
            var stationData = (StationData)((ViewCell)sender).BindingContext;

            try
            {
                var station = App.AllStations.FirstOrDefault(s => s.Value.Id == stationData.Id).Value;
                if (station != null)
                {
                    await Navigation.PushModalAsync(new StationInfoPage(false, station));
                }
                else
                {
                    await Navigation.PushModalAsync(new StationInfoPage(false, (Models.Station)stationData));
                }
            }
            catch (Exception ex)
            {
                await App.PopAsync();
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Back_Grid stays disabled while the navigation is awaited, so repeated taps cannot start
        /// a second back navigation.
        /// </summary>
        async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            Back_Grid.IsEnabled = false;

            if (isFromMap)
            {
                await App.PopAsync();
            }
            else
            {
                OnBackButtonPressed();
            }

            Back_Grid.IsEnabled = true;
        }

        async void OnSwipedLeft(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }

            if (isFromMap)
            {
                await App.PopAsync();
            }
            else
            {
                OnBackButtonPressed();
            }
        }
        /// <summary>
        /// Redraws from the current list with whatever isRedraw holds, without fetching new data,
        /// then stops the refresh indicator.
        /// </summary>
        async void ButtonRefresh_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(3000))
            {
                return;
            }
            await Redraw();
            refreshView.IsRefreshing = false;
        }

        /// <summary>
        /// Any scroll stops the refresh indicator.
        /// </summary>
        void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            refreshView.IsRefreshing = false;
        }
    }
}
