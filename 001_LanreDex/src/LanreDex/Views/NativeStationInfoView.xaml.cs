/*
 * Shows a charging station's summary card: a status line, a route button, one circle per port, and
 * buttons for quick start and for repeating the last session. A tap or an upward swipe raises
 * Tapped, and a downward swipe raises SwipeDown, for the host page to handle. CircleView builds
 * the port circles from a PortData list and tags each one with the port Id, so that UpadtePorts
 * can later find and refresh them in place. Both methods then recompute quick-start visibility.
 * CircleView also picks the most recently stopped session for these ports, which
 * StartingLastSession replays.
 */
using Norrivio.Chargers.BackendCommon;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using LanreDex.Views.MAC1.LoginView.MAC1.MapView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NativeStationInfoView : ContentView
    {
        public NativeStationInfoView()
        {
            Console.WriteLine($"----------NativeStationInfoView-----------");
            InitializeComponent();
            #region stGestures
            var BackgroundGridTapGestureRecognizer = new TapGestureRecognizer();
            BackgroundGridTapGestureRecognizer.Tapped += NativeStationInfoView_Tapped;
            this.GestureRecognizers.Add(BackgroundGridTapGestureRecognizer);
            // An upward swipe goes to OnSwiped, which raises Tapped just as a tap does.
            var swipeRightGestureRecognizer = new SwipeGestureRecognizer { Direction = SwipeDirection.Up };
            swipeRightGestureRecognizer.Swiped += OnSwiped;
            this.GestureRecognizers.Add(swipeRightGestureRecognizer);
            var swipeDownGestureRecognizer = new SwipeGestureRecognizer { Direction = SwipeDirection.Down };
            swipeDownGestureRecognizer.Swiped += OnSwipedDownNativeStation;
            this.GestureRecognizers.Add(swipeDownGestureRecognizer);
            #endregion
            // XAML bindings resolve against this view's own properties. CellGoogleMap_Tapped casts
            // BindingContext to Station, so it only works once a caller has replaced this context
            // with a Station; otherwise the cast fails inside its try block.
            BindingContext = this;
        }

        public event EventHandler SwipeDown;
        public event EventHandler Tapped;
        /// <summary>
        /// Public wrapper over the static ClickFlag, so the value is shared by every instance. The
        /// setter writes only when the value changes.
        /// </summary>
        public static bool ClickFlagg { get { return ClickFlag; } set { if (ClickFlag != value) ClickFlag = value;  } }

        ChargingSession lastChargingSession = new ChargingSession();
        bool isSwipe = true;
        public void SetVisibleViewBox(bool isVisible = true)
        {
            isSwipe = isVisible;
            ViewBox.IsVisible = true;
        }


        public string StationStatus { get; set; }
        public Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;
        static bool ClickFlag { get; set; }
        /// <summary>
        /// Hiding the route button reveals the distance grid, but showing it again leaves that grid
        /// as it was.
        /// </summary>
        public void SetRouteButtonVisibility(bool value)
        {
            RouteButton.IsVisible = value;
            if (!value)
            {
                DistanceInfoGrid.IsVisible = true;
            }
        }


        /// <summary>
        /// Resets the label and route button to grey defaults, then picks one case. A station that
        /// is neither Construction nor Disavailable is shown online in green and returns early,
        /// keeping the route button green. Construction shows construction text. If every port is
        /// disconnected, it shows offline since the latest connection change. Otherwise it shows
        /// plain offline.
        /// </summary>
        public void SetActivityLabel(Station station)
        {

            QuickStartLabel.Text = $"⚡ {ChargingResource.QucikStart}";

            ActivityLabel.TextColor = Color.FromHex("#8a92a0");
            ActivityLabel.Opacity = 0.75;
            ButtonRoute.BackgroundColor = Color.FromHex("#41A250");

            var activeStatus = station.StationStatusView;
            // Statuses are compared by their enum names as strings.
            bool statConst = station.StationStatusView.ToString() == StationStatusView.Construction.ToString();
            bool statDisab = station.StationStatusView.ToString() == StationStatusView.Disavailable.ToString();

            if (!(statConst || statDisab))
            {
                ActivityLabel.Text = $"{ChargingResource.Online} | {station.NetworkName}";
                ActivityLabel.TextColor = Color.FromHex("#41A250");
                ActivityLabel.Opacity = 1;
                return;
            }
            else if (station.StationStatusView.ToString() == StationStatusView.Construction.ToString())
            {
                ActivityLabel.Text = $"{ChargingResource.CLConstr} | {station.NetworkName}";
                ButtonRoute.BackgroundColor = Color.FromHex("#8a92a0");
            }
            else if (station.Ports.FindAll(p => p.Connected == false).Count == station.Ports.Count)
            {
                // Starts at 0, and a null port value never compares greater, so null values are
                // skipped.
                long? maxDate = 0;

                foreach (var port in station.Ports)
                    if (port.ConnectionChangeDateEpochtime > maxDate)
                        maxDate = port.ConnectionChangeDateEpochtime;

                // maxDate is seconds since the Unix epoch in UTC, converted to local time for
                // display.
                System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                dt = dt.AddSeconds(Convert.ToDouble(maxDate)).ToLocalTime();

                // A change earlier today shows only the time, and anything older shows the date.
                if (dt.Date == DateTime.Now.Date)
                {
                    var time = dt.TimeOfDay;
                    // Pads to two digits, e.g. 9 hours 5 minutes gives "09:05".
                    var hours = time.Hours < 10 ? "0" + time.Hours.ToString() : time.Hours.ToString();
                    var minutes = time.Minutes < 10 ? "0" + time.Minutes.ToString() : time.Minutes.ToString();
                    ActivityLabel.Text = $"{ChargingResource.Offline} {ChargingResource.Since.ToLower()} {hours}:{minutes} | {station.NetworkName}";
                }
                else
                {
                    ActivityLabel.Text = $"{ChargingResource.Offline} {ChargingResource.Since.ToLower()} {dt:dd.MM.yyyy} | {station.NetworkName}";
                }
            }
            else
                ActivityLabel.Text = $"{ChargingResource.Offline} | {station.NetworkName}";

            // Every non-online branch reaches this line and greys out the route button.
            ButtonRoute.BackgroundColor = Color.FromHex("#8a92a0");
        }
        /// <summary>
        /// Finds each circle by the ClassId that CircleView set to the port Id string. Ports
        /// without a circle are skipped, and each matched circle's BindingContext is expected to be
        /// a Port.
        /// </summary>
        public void UpadtePorts(List<PortData> ports)
        {
            for (int i = 0; i < ports.Count(); i++)
            {
                var port = CircleGrid.Children.FirstOrDefault(n => n.ClassId == (ports[i].Id.ToString()));
                if (port != null)
                {
                    Port PortCircle = port.BindingContext as Port;
                    PortCircle.Status = ports[i].Status;
                    PortCircle.ChargedPercent = ports[i].ChargedPercent;
                    PortCircle.Counter = ports[i].ChargedPercent.ToString();
                    // IsCharge is true for any status other than Occupied; the animation runs only
                    // when the port is Occupied.
                    PortCircle.IsCharge = ports[i].Status != PortStatusEnum.Occupied.ToString();
                    PortCircle.IsShowAnimation = ports[i].Status == PortStatusEnum.Occupied.ToString();
                    // Takes ColorCircle from a Port built by sending this PortData through a JSON
                    // round trip.
                    PortCircle.ColorCircle = JsonConvert.DeserializeObject<Port>(JsonConvert.SerializeObject(ports[i])).ColorCircle;
                }
            }
            IsVisisbleQuickStart(ports);
        }

        public void CircleView(List<PortData> ports)
        {
            if (ports == null)
                return;
            // Sorts the caller's list in place by Name before the circles are built, so circle
            // order follows port names.
            ports.Sort((a, b) => a.Name.CompareTo(b.Name));
            CircleGrid.Children.Clear();
            for (int i = 0; i < ports.Count(); i++)
            {
                // The JSON round trip turns the PortData into a separate Port object for the
                // circle.
                var port = JsonConvert.DeserializeObject<Port>(JsonConvert.SerializeObject(ports[i]));
                var PortCircle = new PortCircleView(port)
                {
                    ClassId = ports[i].Id.ToString()
                };
                EventHandler eventHandler = delegate (object s, EventArgs e)
                {
                    System.Console.WriteLine($"--------------------operation-------------------");
                    // Expects the sender to be a Grid bound to a PortData. It stores that PortData
                    // in a static and sets ClickFlag before raising Tapped, so handlers can read
                    // both.
                    StationInfoPage.PortDataOnClick = (PortData)((Grid)s).BindingContext;
                    ClickFlag = true;
                    Tapped?.Invoke(s, e);
                };

                PortCircle.HorizontalOptions = LayoutOptions.CenterAndExpand;
                PortCircle.SetClickOperation(eventHandler);
                CircleGrid.Children.Add(PortCircle);
            }
            IsVisisbleQuickStart(ports);
            FindLastSession(ports);
            // The repeat button appears only if the last session's port is among these ports.
            repeatSessionButton.IsVisible = ports.Exists(p => p.Id == lastChargingSession.Port?.Id);
        }

        void IsVisisbleQuickStart(List<PortData> ports)
        {
            QuickStart.BindingContext = ports;
            // Quick start needs at least one Available or CablePlugged port and a logged-in user;
            // the grid row then grows from 180 to 210 units to fit it.
            if (ports.Exists(item => (item.Status == PortStatusEnum.Available.ToString()) || (item.Status == PortStatusEnum.CablePlugged.ToString())) && App.DataManager.IsLoggedIn)
            {
                QuickStart.IsVisible = true;
                Row2.Height = new GridLength(210, GridUnitType.Absolute);
            }
            else
            {
                Row2.Height = new GridLength(180, GridUnitType.Absolute);
                QuickStart.IsVisible = false;
            }
        }

        public void SetRouteButtonVision(string status)
        {
            // A station under construction shows the tool icon instead of the route icon.
            if (status == StationStatusEnum.Construction.ToString())
            {
                RouteImg.IsVisible = false;
                ToolImg.IsVisible = true;
                return;
            }
            RouteImg.IsVisible = true;
            ToolImg.IsVisible = false;
        }

        public void SetClassId(string classId)
        {
            BackgroundGrid.ClassId = classId;
        }

        private void NativeStationInfoView_Tapped(object sender, EventArgs e)
        {
            Tapped?.Invoke(sender, e);
        }

        private void OnSwiped(object sender, EventArgs e)
        {
            Tapped?.Invoke(sender, e);
        }

        private async void CellGoogleMap_Tapped(object sender, EventArgs e)
        {
            // Does nothing when App.IsClickDelayed returns true.
            if (App.IsClickDelayed())
                return;

            try
            {
                var station = (Station)this.BindingContext;
                // A station's MapUrl takes priority; otherwise the coordinates are opened in the
                // platform map app in driving mode.
                if (!string.IsNullOrWhiteSpace(station.MapUrl))
                {
                    Device.OpenUri(new Uri(station.MapUrl));
                }
                else
                {
                    if (!station.Latitude.HasValue || !station.Longitude.HasValue)
                        throw new Exception("No station coordinates");
                    var location = new Location(station.Latitude.Value, station.Longitude.Value);
                    var options = new MapLaunchOptions { NavigationMode = NavigationMode.Driving };
                    await Map.OpenAsync(location, options);
                }
            }
            catch (Exception exc)
            {
                Toast.ToastShort(Navigation, MapResource.NotRoute);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
            }
        }

        /// <summary>
        /// For each port, sorts that port's sessions by ChargeStopDate and keeps a JSON copy of the
        /// latest one, then keeps the latest across all ports. For example, with port A stopped at
        /// 10:00 and 12:00 and port B at 11:00, A's 12:00 session wins. If nothing is found or an
        /// exception is thrown, lastChargingSession keeps its previous value.
        /// </summary>
        private void FindLastSession(List<PortData> ports)
        {
            try
            {
                var ChargingSessionList = new List<ChargingSession>();
                foreach (var port in ports)
                {
                    if (App.LastChargingSessions != null && App.LastChargingSessions.Count != 0)
                    {
                        var allSessionFotCurrentPort = App.LastChargingSessions.FindAll(session => session.Port.Id == port.Id);
                        if (allSessionFotCurrentPort.Count != 0)
                        {
                            allSessionFotCurrentPort.Sort((a, b) => DateTime.Compare(a.ChargeStopDate.Value, b.ChargeStopDate.Value));
                            ChargingSessionList.Add(JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(allSessionFotCurrentPort.Last())));

                        }
                    }
                }
                if (ChargingSessionList.Count != 0)
                {
                    ChargingSessionList.Sort((a, b) => DateTime.Compare(a.ChargeStopDate.Value, b.ChargeStopDate.Value));
                    lastChargingSession = ChargingSessionList.Last();
                }

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                System.Console.WriteLine(ex.Message);
            }
        }

        private async void StartingLastSession(object sender, EventArgs e)
        {
            System.Console.WriteLine("StartingLastSession");

            // Asks for confirmation, quoting the last session's MaxEnergyConsumed. Only the Yes
            // text continues; No or dismissing does nothing.
            var cancel = await Application.Current.MainPage.DisplayActionSheet($"{ChargingResource.RepeatSession} {ChargingResource.On} {lastChargingSession.MaxEnergyConsumed.Value} {ChargingResource.kW} ?", null, null, $"{ChargingResource.Yes}", $"{ChargingResource.No}");

            if (cancel == $"{ChargingResource.Yes}")
            {
                // Reloads the station by the session's StationId through App.RunTaskWithDelay,
                // then passes a JSON copy of it to the charging-mode view.
                var station = await App.RunTaskWithDelay(App.DataManager.GetStation(lastChargingSession.StationId.Value), Navigation);

                var _station = JsonConvert.DeserializeObject<Station>(JsonConvert.SerializeObject(station));

                var chargeModePopUp = new ChargingModeView(lastChargingSession.Port, false, false, false, false, null, station.PaymentType, _station);

                // Restarts charging on the last session's port and logs whether it succeeded.
                bool status = await chargeModePopUp.StartCharging(lastChargingSession);
                System.Console.WriteLine($"StartingLastSession[status]: {status}");
            }
        }
        void OnSwipedDownNativeStation(object sender, EventArgs e)
        {
            // A downward swipe raises SwipeDown to the host.
            SwipeDown.Invoke(sender, e);
        }
    }


}
