/*
 * Keeps the map's station pins and cluster pins in step with station data, the camera and the
 * selected station panel. Stations from App.AllStations and from App.MapManager.GetOtherStations
 * are merged into the shared this.stations dictionary, keyed by PlaceId, and then UpdateClusters
 * redraws the map. After a camera move it rebuilds the clusters for the current region and zoom
 * and reconciles them with the pins on the map; otherwise it only refreshes pins whose port
 * statuses or tariff changed. Paired busy and rerun flags let each station loader run once at a
 * time, and the spinner hides when neither loader is busy. Pin collection changes go through the
 * main thread, and pins and their map points refer to each other through BindingContext.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;

using Norrivio.Chargers.FrontendCommon;

using LanreDex.Models;
using LanreDex.Helpers;
using LanreDex.Services;
using Rg.Plugins.Popup.Extensions;

using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Crashes;

using GoogleMaps.Clustering.Data.Geometry;

namespace LanreDex.Views
{
    public partial class MapPage : ContentCommonPage
    {
        /// <summary>
        /// Runs when the app's station data changes. It refreshes the open station's panel with the
        /// new data, then repaints the existing pins without rebuilding clusters.
        /// </summary>
        async void App_ChargingStationsUpdated(bool changes)
        {
            try
            {
                // Read into a local so the loop below can replace it with the fresh instance that
                // has the same Id.
                var openedStation = this.openStation;
                if (openedStation != null)
                {
                    // The station copy into this.stations happens only in this branch, that is,
                    // only while a station panel is open.
                    foreach (var station in App.AllStations.Values)
                    {
                        this.stations[station.PlaceId] = station;
                        if (openedStation.Id == station.Id)
                        {
                            openedStation = station;
                        }
                    }
                    // The native panel may still be bound to another station, so the port refresh
                    // is applied only when its bound Id matches the open station. The cast assumes
                    // the panel's BindingContext is a Station.
                    if (((Station)this.NativeStationInfoView.BindingContext).Id == openedStation.Id)
                    {
                        this.NativeStationInfoView.SetActivityLabel(openedStation);
                        this.NativeStationInfoView.UpadtePorts(openedStation.Ports);
                    }
                }
                // Passing false takes the in-place path of UpdateClustersOnce, which compares port
                // statuses and tariffs against the pins' current stations.
                await this.UpdateClusters(false);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Fetches the customer's active charging sessions and updates the badge and circle for the
        /// current platform. iOS uses the ...2 controls and all other platforms use the Android
        /// ones. For example, with 2 sessions on Android the badge shows "2", and its colour
        /// follows only the first session.
        /// </summary>
        async void SetAciveSessionButton()
        {
            try
            {
                var activeSessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);
                if (activeSessions.Count > 0 && Device.RuntimePlatform == Device.iOS)
                {
                    this.GridCircleActiveSessions.IsVisible = true;
                    this.ActiveSessionsButtonBadge2.Text = activeSessions.Count.ToString();
                    var activeSession = activeSessions.First();
                    this.ActiveSessionsButtonBadge2.IsVisible = true;
                    // A reservation start date takes priority over an idle start date when
                    // choosing the colour. If neither is set, the badge keeps whatever colour it
                    // already had.
                    if (activeSession.ReservationStartDate.HasValue)
                    {
                        this.ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    }
                    else if (activeSession.IdleStartDate.HasValue)
                    {
                        this.ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                    }
                }
                else if (activeSessions.Count <= 0 && Device.RuntimePlatform == Device.iOS)
                {
                    this.GridCircleActiveSessions.IsVisible = false;
                    this.ActiveSessionsButtonBadge2.IsVisible = false;
                    this.ActiveSessionsButtonBadge2.Text = activeSessions.Count.ToString();
                }
                else if (activeSessions.Count > 0)
                {
                    this.ActiveSessionsButtonBadgeAndroid.Text = activeSessions.Count.ToString();
                    var activeSession = activeSessions.First();
                    this.ActiveSessionsButtonBadgeAndroid.IsVisible = true;
                    if (activeSession.ReservationStartDate.HasValue)
                    {
                        this.ActiveSessionsButtonBadgeAndroid.BadgeColor = Color.FromHex("#a558de");
                    }
                    else if (activeSession.IdleStartDate.HasValue)
                    {
                        this.ActiveSessionsButtonBadgeAndroid.BadgeColor = Color.FromHex("#FFBD2E");
                    }
                    this.ActiveSessionsButtonBadgeAndroid.IsVisible = true;
                    this.ActiveSessionsButtonBadgeAndroid.Text = activeSessions.Count.ToString();
                    this.GridCircleActiveSessionsAndroid.IsVisible = true;
                }
                else
                {
                    this.ActiveSessionsButtonBadgeAndroid.IsVisible = false;
                    this.ActiveSessionsButtonBadgeAndroid.Text = activeSessions.Count.ToString();
                    this.GridCircleActiveSessionsAndroid.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Polls while the page's cancel source is live. Every 5 seconds it either starts a native
        /// pin refresh or, if one is already running, flags it to run again when it finishes.
        /// </summary>
        async Task UpdateNativeStationsData()
        {
            try
            {
                // Seeds the query area from the visible region. The radius is widened by half, so
                // 2000 m visible becomes 3000 m.
                if (this.MapStations.VisibleRegion != null)
                {
                    this.center = this.MapStations.VisibleRegion.Center;
                    this.radius = this.MapStations.VisibleRegion.Radius.Meters * 1.5;
                }
                while (true)
                {
                    // Checking the token before each pass stops the loop promptly once it is
                    // cancelled. The cancellation exceptions are caught below and ignored, so
                    // stopping is silent.
                    this.updateNativeDataCancelSource.Token.ThrowIfCancellationRequested();
                    // The busy and rerun handshake: UpdateNativeStationPins clears
                    // updatingNativePins when it finishes, or reruns itself once if
                    // isNativeStationsUpdated was set meanwhile.
                    if (!this.updatingNativePins)
                    {
                        this.updatingNativePins = true;
                        this.isNativeStationsUpdated = false;
                        // Started on a pool thread and not awaited, so the loop's 5 second timing
                        // does not depend on how long the refresh takes.
                        Task.Run(() => UpdateNativeStationPins(false)).Forget();
                    }
                    else
                    {
                        this.isNativeStationsUpdated = true;
                    }
                    await Task.Delay(5000, this.updateNativeDataCancelSource.Token);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Opens the info panel for a station. It uses the latest instance from App.AllStations
        /// with the same Id, and the last match wins. If none matches, the passed object is used as
        /// it is.
        /// </summary>
        async void ShowStationInfo(Station station)
        {            
            try
            {
                if (station != null)
                {
                    foreach (var _station in App.AllStations.Values)
                    {
                        if (_station.Id == station.Id)
                        {
                            station = _station;
                        }
                    }

                    // Native stations use the native panel, which also draws the port circles and
                    // the activity label. Every other type uses the generic panel.
                    if (station.StationType == StationType.Native)
                    {
                        this.NativeStationInfoView.CircleView(station.Ports);
                        // stationInfoView holds the panel chosen here, and
                        // ChangeStationInfoViewVisibility acts on it.
                        this.stationInfoView = NativeStationInfoView;
                        this.NativeStationInfoView.SetActivityLabel(station);
                    }
                    else
                    {
                        this.stationInfoView = OtherStationInfoView;
                    }
                                        
                    // Without a current position the distance is left as it is, and the panel still opens.
                    if (App.CurrentPosition != null)
                    {
                        // The distance is stored as text on the station and then converted by
                        // DistanceMap.GetKilometers for display.
                        station.Distance = DistanceMap.GetDistance(App.CurrentPosition.Value.Latitude, App.CurrentPosition.Value.Longitude, station.Position.Latitude, station.Position.Longitude).ToString();
                        station.DistanceStr = DistanceMap.GetKilometers(station.Distance);
                    }
                    this.stationInfoView.BindingContext = station;
                    this.ChangeStationInfoViewVisibility(true);
                    // The camera moves to the selected pin only when isShowNativeStation is set.
                    if (this.isShowNativeStation)
                    {
                        await this.MoveToSelectedPin();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error message:" + ex.Message);
                Crashes.TrackError(ex);
            }
        }               

        /// <summary>
        /// Applies the map's UI settings and can be called again, as Refresh_Clicked does. The
        /// location layer and its button follow the current permission, and traffic follows the
        /// stored Traffic property, which defaults to false.
        /// </summary>
        private void InitializeMap()
        {
            // In Xamarin.Forms a HeightRequest of -1 means no explicit height, so FillAndExpand
            // decides the map's size.
            this.MapStations.HeightRequest = -1;
            this.MapStations.VerticalOptions = LayoutOptions.FillAndExpand;
            // Map UI
            this.MapStations.UiSettings.ZoomGesturesEnabled = true;
            this.MapStations.UiSettings.ZoomControlsEnabled = true;
            this.MapStations.UiSettings.ScrollGesturesEnabled = true;
            this.MapStations.UiSettings.RotateGesturesEnabled = true;
            this.MapStations.UiSettings.TiltGesturesEnabled = true;
            this.MapStations.UiSettings.IndoorLevelPickerEnabled = true;
            // User location
            this.MapStations.MyLocationEnabled = App.IsLocationPermissionExists;
            this.MapStations.UiSettings.MyLocationButtonEnabled = App.IsLocationPermissionExists;
            this.MapStations.UiSettings.CompassEnabled = true;
            this.MapStations.IsTrafficEnabled = App.GetProperty<bool>(nameof(App.Traffic), false);
        }

        private void MapStations_MapClicked(object sender, MapClickedEventArgs e)
        {
            this.RemovePinSelection();
        }

        /// <summary>
        /// Clears the highlighted pin by giving it back its normal icon and z-order, then hides the
        /// info panel. If no pin is selected, it only hides the panel.
        /// </summary>
        private void RemovePinSelection()
        {
            bool isDC = false;
            if (this.selectedPin != null)
            {
                var station = (Station)this.selectedPin.BindingContext;
                for (int index = 0; index < station.Ports.Count; index++)
                {
                    // A station counts as DC when any one of its ports is CHAdeMO or CCS. For
                    // example, a station with Type2 and CCS ports gets the DC icon.
                    if (station.Ports[index].PortType == PortTypeEnum.CHAdeMO.ToString() || station.Ports[index].PortType == PortTypeEnum.CCS.ToString())
                    {
                        isDC = true;
                    }
                }
                if (isDC)
                {
                    this.selectedPin.Icon = station.GetBitmapDescriptorDC();
                }
                else
                {
                    this.selectedPin.Icon = station.GetBitmapDescriptor();
                }
                
                // Native station pins sit above other stations' pins (1 over 0). Cluster pins are
                // added at 3, above both.
                this.selectedPin.ZIndex = (station.StationType == StationType.Native) ? 1 : 0;
                this.ChangeStationInfoViewVisibility(false);
                this.selectedPin = null;
                // Clearing both fields means no pin is treated as selected until another one is
                // picked.
                this.selectedStationId = null;
            }
            else
            {
                this.ChangeStationInfoViewVisibility(false);
            }
        }

        /// <summary>
        /// Map camera idled event handler.
        /// </summary>
        private void MapStations_CameraIdled(object sender, EventArgs e)
        {
            // The area is stored before the default-target check, so the loaders later read the
            // new centre and radius even when this handler returns early.
            this.center = this.MapStations.VisibleRegion.Center;
            this.radius = this.MapStations.VisibleRegion.Radius.Meters * 1.5;
            if (e is CameraIdledEventArgs)
            {
                var cameraIdledEventArgs = (CameraIdledEventArgs)e;
                // A target equal to default(Position) is treated as no real camera yet, and
                // nothing is redrawn.
                if (cameraIdledEventArgs.Position.Target == default(Position)) // Check if map exists
                {
                    return;
                }
            }
            this.isMapCameraChanged = true;

            // The spinner stays on until both UpdateNativeStationPins and UpdateOtherStationPins
            // find that neither of them is busy.
            this.Loader.IsRunning = this.Loader.IsVisible = true;

            // Same busy and rerun handshake as the polling loop. A second camera move during a
            // refresh sets only the rerun flag instead of starting a parallel refresh.
            if (!this.updatingNativePins)
            {
                this.updatingNativePins = true;
                this.isNativeStationsUpdated = false;
                Task.Run(() => UpdateNativeStationPins(true));
            }
            else
            {
                this.isNativeStationsUpdated = true;
            }

            // A full redraw (true) rebuilds the clusters for the new region and zoom, whatever the
            // native refresh is doing.
            Task.Run(async () => await UpdateClusters(true)).Forget();
        }

        /// <summary>
        /// Shows a loading popup, reapplies the map settings and reruns the page's appearing logic.
        /// </summary>
        async void Refresh_Clicked()
        {
            await this.Navigation.PushPopupAsync(new ActivityIndicatorPopUp());
            this.InitializeMap();
            this.OnAppearing();
        }

        async Task UpdateClustersLongpolling()
        {
        }

        async Task UpdateClusters(bool isRedraw)
        {
            // One update at a time, or redraws running side by side each add the same pins. The
            // wait runs on a pool thread so the UI thread is not blocked.
            await Task.Run(() => updateClustersEvent.WaitOne());
            // The try/finally makes sure the wait is released even if the update throws. Without
            // the Set in finally, every later caller would stay blocked in WaitOne.
            try
            {
                await UpdateClustersOnce(isRedraw);
            }
            finally
            {
                updateClustersEvent.Set();
            }
        }

        /// <summary>
        /// Repaints the map from this.stations. isRedraw false updates the icons of the current
        /// pins; true rebuilds the clusters and reconciles the pins on the map with them.
        /// </summary>
        async Task UpdateClustersOnce(bool isRedraw)
        {
            try
            {
                Station operatedStation = null;
                // There is nothing to cluster against until the map has a region.
                if (this.MapStations?.Region == null)
                    return;
                // Only stations that pass the user's filter take part. A station filtered out is
                // ignored by both paths, and in a redraw its pin is removed.
                Dictionary<string, Station> filteredStations = new Dictionary<string, Station>(this.stations.Count);
                foreach (KeyValuePair<string, Station> pair in this.stations)
                {
                    if (IsFilterAcceptStation(pair.Value) && !filteredStations.ContainsKey(pair.Key))
                        filteredStations.Add(pair.Key, pair.Value);
                }
                try
                {                    
                    if (!isRedraw)
                    {
                        // In-place path: this.clusters is not recomputed, so pins stay where they
                        // are and only their icons may change.
                        foreach (var _cluster in this.clusters)
                        {
                            if (_cluster is MapCluster)
                            {
                                var _mapCluster = _cluster as MapCluster;
                                foreach (var placeId in _mapCluster.HiddenPoints.Keys)
                                {
                                    if (filteredStations.ContainsKey(placeId))
                                    {
                                        operatedStation = filteredStations[placeId];
                                        var portsOper = new List<int>(operatedStation.Ports.ToList().Select(port => (int)App.ParseEnum<PortStatusEnum>(port.Status, PortStatusEnum.Unknown).Value));
                                        // The count and percentages are captured before
                                        // UpdatePorts, so the comparison can tell whether this
                                        // station's new statuses changed the cluster's summary. If
                                        // they did not, the icon is left alone.
                                        var clustersPortsCount = _mapCluster.PortsCount;
                                        var clustersPortsPercent = _mapCluster.GetPortStatusesPercents();

                                        // Port statuses are passed as the integer values of
                                        // PortStatusEnum. Unknown is used for any status that does
                                        // not parse.
                                        _cluster.UpdatePorts(operatedStation.PlaceId, portsOper);

                                        if (!MapCluster.ClustersPortsEquals(_mapCluster, clustersPortsCount, clustersPortsPercent))
                                        {                                               
                                            await this.UpdateClusterPin(_cluster, operatedStation);                                            
                                        }                                        
                                    }
                                }
                            }
                            else
                            {
                                var _mapPoint = _cluster as MapPoint;
                                if (filteredStations.ContainsKey(_mapPoint.PlaceId))
                                {
                                    operatedStation = filteredStations[_mapPoint.PlaceId];
                                    // The station the pin was last drawn with is the pin's own
                                    // BindingContext. It falls back to the new station when the
                                    // point has no pin yet, and then the comparison finds no
                                    // difference unless something else changes.
                                    Station stationFilteredStation = operatedStation;

                                    if (_mapPoint.BindingContext != null)
                                    {
                                        stationFilteredStation = (Station)((Pin)_mapPoint.BindingContext).BindingContext;
                                    }

                                    var stationSetPorts = new List<int>(operatedStation.Ports.ToList().Select(port => (int)App.ParseEnum<PortStatusEnum>(port.Status, PortStatusEnum.Unknown).Value));
                                    var stationFilterPorts = new List<int>(stationFilteredStation.Ports.ToList().Select(port => (int)App.ParseEnum<PortStatusEnum>(port.Status, PortStatusEnum.Unknown).Value));

                                    _cluster.UpdatePorts(operatedStation.PlaceId, stationSetPorts);
                                    // A temporary MapPoint holds the old statuses so
                                    // MapPointsPortsEquals can compare them with the updated
                                    // point. A tariff change alone also triggers a repaint.
                                    var mapPoint = new MapPoint();
                                    mapPoint.UpdatePorts(stationFilteredStation.PlaceId, stationFilterPorts);

                                    if (!MapPoint.MapPointsPortsEquals((MapPoint)_cluster, mapPoint) || operatedStation.StationInfoTariff != stationFilteredStation.StationInfoTariff)
                                    {
                                        await this.UpdateClusterPin(_cluster, operatedStation);
                                    }                                    
                                }
                            }
                        }
                    }
                    else
                    {
                        // Redraw path: the clusters are recomputed for the current region and
                        // zoom, and each result is either a MapCluster grouping several stations
                        // or a single MapPoint.
                        this.clusters = App.MapManager.GetClusters(filteredStations.Values, this.MapStations.Region, this.MapStations.CameraPosition.Zoom);
                        Dictionary<string, Pin> pinsToRemove = new Dictionary<string, Pin>();
                        List<Pin> clustersToRemove = new List<Pin>(); //всё будет удаляется
                        // Pins can only be read on the main thread. Every cluster pin is queued
                        // for removal, and every station pin is first queued too and then kept
                        // only if a new point still shows that station.
                        await App.BeginInvokeOnMainThreadAsync(() =>
                        {
                            foreach (var pin in this.MapStations.Pins)
                            {
                                if (pin.BindingContext is MapCluster)
                                {
                                    clustersToRemove.Add(pin);
                                }
                                else
                                {
                                    foreach (var _cluster in this.clusters)
                                    {
                                        // Linking a new point to the existing pin with the same
                                        // PlaceId lets the loop below reuse that pin instead of
                                        // removing it and adding it again. This assumes every
                                        // non-cluster pin is bound to a Station.
                                        if (((Station)pin.BindingContext).PlaceId == _cluster.PlaceId)
                                        {
                                            _cluster.BindingContext = pin;
                                        }
                                    }
                                    // If two pins share a PlaceId, the later one replaces the
                                    // earlier in the dictionary.
                                    if (!pinsToRemove.ContainsKey(((Station)pin.BindingContext).PlaceId))
                                        pinsToRemove.Add(((Station)pin.BindingContext).PlaceId, pin);
                                    else
                                    {
                                        pinsToRemove.Remove(((Station)pin.BindingContext).PlaceId);
                                        pinsToRemove.Add(((Station)pin.BindingContext).PlaceId, pin);
                                    }
                                }
                            }
                            return true;
                        });
                        List<MapPointBase> clustersToAdd = new List<MapPointBase>(); //добавляем
                        // Each new result lands in one of three cases: a cluster pin, queued to be
                        // added after the old ones are gone; a point whose pin already exists,
                        // kept and repainted if changed; or a point without a pin, which gets a
                        // new one.
                        foreach (var _cluster in this.clusters)
                        {
                            if (_cluster is MapCluster)
                            {
                                clustersToAdd.Add(_cluster);
                            }
                            else if (pinsToRemove.ContainsKey(_cluster.PlaceId))
                            {
                                var _mapPoint = _cluster as MapPoint;
                                operatedStation = filteredStations[_mapPoint.PlaceId];
                                pinsToRemove.Remove(operatedStation.PlaceId);
                                // The pin was attached by the main-thread pass above, so this cast
                                // finds the station the pin currently shows.
                                Station stationFilteredStation = (Station)((Pin)_mapPoint.BindingContext).BindingContext;
                                var stationSetPorts = new List<int>(operatedStation.Ports.ToList().Select(port => (int)App.ParseEnum<PortStatusEnum>(port.Status, PortStatusEnum.Unknown).Value));
                                var stationFilterPorts = new List<int>(stationFilteredStation.Ports.ToList().Select(port => (int)App.ParseEnum<PortStatusEnum>(port.Status, PortStatusEnum.Unknown).Value));

                                _cluster.UpdatePorts(operatedStation.PlaceId, stationSetPorts);
                                var mapPoint = new MapPoint();
                                mapPoint.UpdatePorts(stationFilteredStation.PlaceId, stationFilterPorts);

                                if (!MapPoint.MapPointsPortsEquals((MapPoint)_cluster, mapPoint) || operatedStation.StationInfoTariff != stationFilteredStation.StationInfoTariff)
                                {
                                    await this.UpdateClusterPin(_cluster, operatedStation);
                                }
                            }
                            else
                            {
                                // The point was built from filteredStations, so its PlaceId is
                                // expected to be a key there.
                                await this.AddStationPin(_cluster, filteredStations[_cluster.PlaceId]);
                            }
                        }
                        // остатки удаляем
                        await App.BeginInvokeOnMainThreadAsync(() =>
                        {
                            // What is left are station pins whose station is now inside a cluster,
                            // outside the region or filtered out. For example, zooming out so that
                            // five stations merge leaves their five pins here.
                            foreach (var pin in pinsToRemove.Values)
                            {
                                this.MapStations.Pins.Remove(pin);
                            }
                            return true;
                        });

                        await App.BeginInvokeOnMainThreadAsync(() =>
                        {
                            // Old cluster pins are always removed and new ones created, because a
                            // cluster's grouping can change with every camera move.
                            foreach (var pin in clustersToRemove)
                            {
                                this.MapStations.Pins.Remove(pin);
                            }

                            return true;
                        });
                        
                        foreach (var _cluster in clustersToAdd)
                        {                            
                            await this.AddClusterPin(_cluster, filteredStations);
                        }
                    }                    
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }        

        /// <summary>
        /// Repaints one existing pin. A cluster gets a new icon built from its port count, and a
        /// single point goes to UpdateStationPin with the new station and the station the pin last
        /// showed.
        /// </summary>
        async Task UpdateClusterPin(MapPointBase cluster, Station station)
        {
            try
            {
                if (cluster is MapCluster)
                {
                    int portsCount = 0;
                    // The count covers every station in the cluster, not only the one that changed.
                    foreach (var port in ((MapCluster)cluster).HiddenPoints.Keys.Where(this.stations.ContainsKey).SelectMany(placeId => this.stations[placeId].Ports))
                    {
                        PortTypeEnum? portType = App.ParseEnum<PortTypeEnum>(port.PortType, null);
                        if (portType == null || App.FilterSettings.PortTypes.Contains((PortTypeEnum)portType))
                        {
                            portsCount++;
                        }
                    }
                    // The icon is built before switching threads, and only the assignment runs on
                    // the main thread.
                    BitmapDescriptor clusterBitmapDescriptor = MapManager.GetClusterBitmapDescriptor(cluster as MapCluster, portsCount);

                    Pin clusterPin = (Pin)cluster.BindingContext;
                    await App.BeginInvokeOnMainThreadAsync(() =>
                    {
                        if (cluster == null)
                        {
                            Console.WriteLine();
                        }
                        // Rebinding keeps the pin paired with the current cluster object, which
                        // later calls cast back out of BindingContext.
                        clusterPin.BindingContext = cluster;
                        clusterPin.Icon = clusterBitmapDescriptor;
                        return true;
                    });
                }
                else
                {
                    var _clusterPoint = (MapPoint)cluster;
                    var _stationFilteredData = station;
                    if (_clusterPoint.BindingContext != null)
                    {
                        _stationFilteredData = (Station)((Pin)_clusterPoint.BindingContext).BindingContext;
                    }
                    // When the point has no pin yet, both arguments are the same station.
                    await this.UpdateStationPin(station, _stationFilteredData);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Copies every app station into this.stations, keyed by PlaceId so a repeat replaces the
        /// old entry, and starts a cluster update without awaiting it. Finishing here means the
        /// data is merged, not that the pins are drawn.
        /// </summary>
        void UpdateNativeStationPins(bool isRedraw = true)
        {
            try
            {
                foreach (var nativeStation in App.AllStations.Values)
                {
                    this.stations[nativeStation.PlaceId] = nativeStation;
                }
                this.UpdateClusters(isRedraw).Forget();
            }
            catch (RestException ex)
            {
                Crashes.TrackError(ex);
            }

            // If a request arrived while this ran, the flag is consumed and one more pass is
            // queued. updatingNativePins stays true so callers keep setting the flag instead of
            // starting a parallel pass.
            if (this.isNativeStationsUpdated)
            {
                this.isNativeStationsUpdated = false;
                Task.Run(() => UpdateNativeStationPins()).Forget();
            }
            else
            {
                this.updatingNativePins = false;
                // The spinner hides only when the other-stations loader is idle as well.
                if (!this.updatingNativePins && !this.updatingOtherStationPins)
                {
                    Device.BeginInvokeOnMainThread(() => this.Loader.IsRunning = this.Loader.IsVisible = false);
                }
            }
        }

        /// <summary>
        /// Fetches other operators' stations around the given centre and radius through
        /// App.RunTaskWithDelay with the page's cancel token, merges them into this.stations and
        /// starts a cluster update. It uses the same busy and rerun pattern as the native loader.
        /// </summary>
        async void UpdateOtherStationPins(Position center, double radius, bool isRedraw = true)
        {
            try
            {
                var otherStations = await App.RunTaskWithDelay(App.MapManager.GetOtherStations(center, radius), null, 15000, null, this.otherStationsCancelSource.Token);
                foreach (var otherStation in otherStations)
                {
                    this.stations[otherStation.PlaceId] = otherStation;
                }

                this.UpdateClusters(isRedraw).Forget();
            }
            catch (PlacesException ex)
            {
                Crashes.TrackError(ex);
            }

            // The rerun waits 2 seconds and uses the page's latest centre and radius, not the
            // arguments of this call, so it queries the area the camera has moved to.
            if (isOtherStationsUpdated)
            {
                this.isOtherStationsUpdated = false;
                await Task.Delay(2000);
                Task.Run(() => UpdateOtherStationPins(this.center, this.radius)).Forget();
            }
            else
            {
                this.updatingOtherStationPins = false;
                if (!this.updatingNativePins && !this.updatingOtherStationPins)
                {
                    Device.BeginInvokeOnMainThread(() => this.Loader.IsRunning = this.Loader.IsVisible = false);
                }
            }
        }

        /// <summary>
        /// Creates a pin for a new cluster and adds it to the map. Its icon reflects the number of
        /// ports, across the cluster's filtered stations, whose type parses and is enabled in the
        /// filter.
        /// </summary>
        async Task AddClusterPin(MapPointBase mapPoint, Dictionary<string, Station> filteredStations)
        {
            int portsCount = 0;
            foreach (string pId in ((MapCluster)mapPoint).HiddenPoints.Keys)
            {
                if (filteredStations.ContainsKey(pId))
                {
                    foreach (var port in filteredStations[pId].Ports)
                    {
                        PortTypeEnum? portType = App.ParseEnum<PortTypeEnum>(port.PortType, null);
                        if (portType != null && App.FilterSettings.PortTypes.Contains((PortTypeEnum)portType))
                        {
                            portsCount++;
                        }
                    }
                }
            }
            // ZIndex 3 puts cluster pins above both native (1) and other (0) station pins.
            Pin clusterPin = new Pin
            {
                Label = string.Empty,
                Position = new Position(mapPoint.Lat, mapPoint.Long),
                Icon = MapManager.GetClusterBitmapDescriptor(mapPoint as MapCluster, portsCount),
                BindingContext = mapPoint,
                ZIndex = 3
            };

            // The pin and the cluster point to each other. UpdateClusterPin later finds the pin
            // through the cluster's BindingContext, and the redraw pass finds the cluster through
            // the pin's.
            mapPoint.BindingContext = clusterPin;
            await App.BeginInvokeOnMainThreadAsync(() =>
            {
                this.MapStations?.Pins.Add(clusterPin);
                clusterPin.Label = null;
                return true;
            });
        }
    }
}
