/*
 * Fills a station row from a Station. It sets the status line, switches between the route button
 * and the distance info, and draws one port circle per port, sorted by name. Taps push
 * StationInfoPage modally for the bound station. The map cell opens the station's own map link, or
 * otherwise the device map app with driving directions.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Norrivio.Chargers.BackendCommon;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using LanreDex.Views.MAC1.LoginView.MAC1.MapView;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanreDex.Views
{
    /// <summary>
    /// The station row that NearestStationsPage and FavoritesStations build, with the same API as
    /// NativeStationInfoView. A tap on the row or on a port circle opens StationInfoPage.
    /// </summary>
    public partial class WidgetStation
    {
        /// <summary>
        /// Static, so it is shared by every row; a port circle's tap sets it to true just before
        /// opening the page.
        /// </summary>
        public static bool ClickFlagg { get; set; }
        readonly bool isShowPaymentType;

        public WidgetStation(bool isShowPaymentType, Station station)
        {
            InitializeComponent();
            this.isShowPaymentType = isShowPaymentType;
            BindingContext = station;
            SetActivityLabel(station);
        }

        /// <summary>
        /// The route button and the distance info share one place: showing one hides the other.
        /// </summary>
        public void SetRouteButtonVisibility(bool value)
        {
            RouteButton.IsVisible = value;
            DistanceInfoGrid.IsVisible = !value;
        }

        public void SetActivityLabel(Station station)
        {
            QuickStartLabel.Text = $"⚡ {ChargingResource.QucikStart}";
            // Every status except Construction and Disavailable counts as online. For example,
            // Reserved gives the online text in green, Construction gives the construction text in
            // grey, and Disavailable gives the offline text in grey.
            bool online = station.StationStatusView != StationStatusView.Construction && station.StationStatusView != StationStatusView.Disavailable;
            ActivityLabel.Text = $"{(online ? ChargingResource.Online : station.StationStatusView == StationStatusView.Construction ? ChargingResource.CLConstr : ChargingResource.Offline)} | {station.NetworkName}";
            ActivityLabel.TextColor = Color.FromHex(online ? "#41A250" : "#8a92a0");
        }

        /// <summary>
        /// A second name for CircleView; both rebuild the circles.
        /// </summary>
        public void UpadtePorts(List<PortData> ports) => CircleView(ports);

        public void CircleView(List<PortData> ports)
        {
            if (ports == null)
                return;
            // Sorts the caller's list in place, so the circles run by name and the caller sees the
            // new order too.
            ports.Sort((a, b) => a.Name.CompareTo(b.Name));
            // Clearing first makes a repeated call replace the circles instead of adding to them.
            CircleGrid.Children.Clear();
            foreach (var port in ports)
            {
                // The port is copied through a JSON round trip into the Port type the circle
                // takes; ClassId keeps the port id as text.
                var portCircle = new PortCircleView(JsonConvert.DeserializeObject<Port>(JsonConvert.SerializeObject(port))) { ClassId = port.Id.ToString(), HorizontalOptions = LayoutOptions.CenterAndExpand };
                // As on the map card: the tapped port is handed to StationInfoPage through the flag.
                portCircle.SetClickOperation((s, e) => { StationInfoPage.PortDataOnClick = port; ClickFlagg = true; Body_Tapped(s, e); });
                CircleGrid.Children.Add(portCircle);
            }
            QuickStart.BindingContext = ports;
            // Quick start shows only to a logged-in customer, and only when at least one port is
            // Available or CablePlugged; the status is compared by the enum names as strings.
            QuickStart.IsVisible = App.DataManager.IsLoggedIn && ports.Exists(p => p.Status == PortStatusEnum.Available.ToString() || p.Status == PortStatusEnum.CablePlugged.ToString());
        }

        async void Body_Tapped(object sender, EventArgs e)
        {
            // When App.IsClickDelayed returns true, the tap does nothing.
            if (App.IsClickDelayed())
                return;
            await Navigation.PushModalAsync(new StationInfoPage(isShowPaymentType, (Station)BindingContext));
        }

        async void CellGoogleMap_Tapped(object sender, EventArgs e)
        {
            try
            {
                var station = (Station)BindingContext;
                // The station's own MapUrl comes first; without one, the map opens at the
                // coordinates, and a null Latitude or Longitude throws into the catch.
                if (!string.IsNullOrWhiteSpace(station.MapUrl))
                    Device.OpenUri(new Uri(station.MapUrl));
                else
                    await Map.OpenAsync(new Location(station.Latitude.Value, station.Longitude.Value), new MapLaunchOptions { NavigationMode = NavigationMode.Driving });
            }
            catch (Exception ex)
            {
                // Any failure while opening a map ends in the not-route toast and is reported to
                // App Center.
                Toast.ToastShort(Navigation, MapResource.NotRoute);
                Crashes.TrackError(ex);
            }
        }
    }
}
