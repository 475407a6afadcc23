/*
 * Code-behind for a charging-station map page. It builds, refreshes and selects station pins,
 * opens the station info panel and detail page, zooms into clusters, and wires the toolbar, search
 * and session buttons. AddStationPin and UpdateStationPin turn Station data into Pin icons and
 * z-order. StationPinClicked, ChangeStationInfoViewVisibility and the tap/swipe handlers share the
 * fields selectedPin, openStation, selectedStation and isNativeStationInfoViewTapped.
 * selectedMarkerEvent orders them: a selection in progress holds back pin building until it
 * finishes. Search input is debounced through a replaceable CancellationTokenSource before hints
 * are filled.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

using Norrivio.Chargers.FrontendCommon;
using Norrivio.Chargers.BackendCommon;

using LanreDex.Models;
using LanreDex.Helpers;
using LanreDex.Views;

using GoogleMaps.Clustering.Data.Geometry;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using Point = System.Drawing.Point;

namespace LanreDex.Views
{
    public partial class MapPage : ContentCommonPage
    {
        /// <summary>
        /// Builds a fresh Pin for a station and adds it to the map on the main thread, linking it
        /// both ways: mapPoint.BindingContext holds the pin and station.Pin holds it too.
        /// </summary>
        private async Task AddStationPin(MapPointBase mapPoint, Station station)
        {
            // Stations without ports get no pin at all.
            if (station.Ports == null || station.Ports.Count == 0)
                return;

            // Blocks until StationPinClicked has finished, so a pin rebuilt mid-selection sees the
            // final selectedPin; StationPinClicked resets this event at its start and sets it
            // again when it finishes.
            selectedMarkerEvent.WaitOne();

			bool isSelected = false;
            // Matching by PlaceId rather than by reference lets a newly loaded Station object
            // inherit the selection of the pin it replaces.
            if (selectedPin?.BindingContext != null &&
                ((Station)selectedPin.BindingContext).PlaceId == station.PlaceId)
            {
                isSelected = true;

                // Copies the distance and time already computed for the selected station, so the
                // info panel keeps its values after the pin is rebuilt.
                station.Distance = ((Station)selectedPin.BindingContext).Distance;
                station.DistanceStr = ((Station)selectedPin.BindingContext).DistanceStr;
                station.Time = ((Station)selectedPin.BindingContext).Time;
            }

            // True when at least one port is CHAdeMO or CCS; such stations use the
            // GetBitmapDescriptorDC icon.
            bool connectQuastion = false;
            foreach (var port in station.Ports)
            {
                if (port.PortType == PortTypeEnum.CHAdeMO.ToString() || port.PortType == PortTypeEnum.CCS.ToString())
                {
                    connectQuastion = true;
                }
            }
            Pin stationPin = null;
            if (connectQuastion)
            {
                // For this port type the icon comes from GetBitmapDescriptorDC whether or not the
                // pin is selected. ZIndex puts the selected pin at 2, Native stations at 1 and the
                // rest at 0.
                stationPin = new Pin
                {
                    Label = string.Empty,
                    Position = station.Position,
                    Icon = isSelected ? station.GetBitmapDescriptorDC() : station.GetBitmapDescriptorDC(),
                    ZIndex = isSelected ? 2 : station.StationType == StationType.Native ? 1 : 0,
                    BindingContext = station
                };
            }
            else
            {
                // Other stations switch between the selected and normal icon. The ZIndex rule is
                // the same as above.
                stationPin = new Pin
                {
                    Label = string.Empty,
                    Position = station.Position,
                    Icon = isSelected ? station.GetSelectedBitmapDescriptor() : station.GetBitmapDescriptor(),
                    ZIndex = isSelected ? 2 : station.StationType == StationType.Native ? 1 : 0,
                    BindingContext = station
                };
            }
            mapPoint.BindingContext = stationPin;
            station.Pin = stationPin;

            await App.BeginInvokeOnMainThreadAsync(() =>
            {
                // The new Pin object replaces the old one as selectedPin, so later icon and ZIndex
                // changes reach the pin that is actually on the map.
                if (isSelected)
                {
                    selectedPin = stationPin;

                    if (station.StationType == StationType.Native)
                    {
                        NativeStationInfoView.CircleView(station.Ports);
                        NativeStationInfoView.SetActivityLabel(station);
                    }
                }

                
                // The label is empty at construction and set to null only after the pin is on the
                // map.
                MapStations?.Pins?.Add(stationPin);
                stationPin.Label = null;
                // The returned value only satisfies the Func signature used by
                // BeginInvokeOnMainThreadAsync.
                return true;
            });
        }

        /// <summary>
        /// Refreshes an existing pin in place with new station data instead of creating a new Pin.
        /// It does nothing when oldStation has no pin.
        /// </summary>
        private async Task UpdateStationPin(Station station, Station oldStation)
        {
            if (oldStation.Pin == null)
                return;

            station.Pin = oldStation.Pin;

            BitmapDescriptor bitmapDesctiptor = null;

            // Stops at the first CHAdeMO or CCS port, since one such port is enough to choose the
            // DC icon.
            bool connectQuastion = false;
            foreach (var port in station.Ports)
            {
                if (port.PortType == PortTypeEnum.CHAdeMO.ToString() || port.PortType == PortTypeEnum.CCS.ToString())
                {
                    connectQuastion = true;
                    break;
                }
            }
            if (connectQuastion)
            {
                // Selection is checked by reference against the reused pin. When it is selected,
                // the distance and time computed earlier move over to the new Station object.
                if (selectedPin == station.Pin)
                {
                    station.Distance = oldStation.Distance;
                    station.DistanceStr = oldStation.DistanceStr;
                    station.Time = oldStation.Time;
                    bitmapDesctiptor = station.GetBitmapDescriptorDC();
                }
                else
                {
                    bitmapDesctiptor = station.GetBitmapDescriptorDC();
                }
            }
            else
            {
                if (selectedPin == station.Pin)
                {
                    station.Distance = oldStation.Distance;
                    station.DistanceStr = oldStation.DistanceStr;
                    station.Time = oldStation.Time;
                    bitmapDesctiptor = station.GetSelectedBitmapDescriptor();
                }
                else
                {
                    bitmapDesctiptor = station.GetBitmapDescriptor();
                }
            }
            await App.BeginInvokeOnMainThreadAsync<bool>(() =>
            {
                // BindingContext is swapped on the main thread together with the icon, so tap
                // handlers that cast BindingContext see the new Station.
                station.Pin.BindingContext = station;
                station.Pin.Icon = bitmapDesctiptor;

                if (selectedPin == station.Pin)
                {
                    // Only the selected pin gets its ZIndex set here; other pins keep the z-order
                    // they already had.
                    station.Pin.ZIndex = 2;
                    // The native info panel is refreshed only when it is bound to this same
                    // station Id, so updates for other stations do not overwrite the panel.
                    if (station.StationType == StationType.Native &&
                        ((Station)NativeStationInfoView.BindingContext).Id == station.Id)
                    {
                        NativeStationInfoView.UpadtePorts(station.Ports);
                        NativeStationInfoView.SetActivityLabel(station);
                    }
                }
                return true;
            });
            oldStation = station;
        }

        /// <summary>
        /// A long press on the map is handled as a tap near a pin; note the argument order is
        /// longitude first.
        /// </summary>
        private void LongMapStations_PinClicked(object sender, MapLongClickedEventArgs e)
        {
            CheckPosition(e.Point.Longitude, e.Point.Latitude);        
		}
		
        /// <summary>
        /// Great-circle distance by the spherical law of cosines. The result in degrees is turned
        /// into statute miles (60 nautical miles per degree times 1.1515), then converted. For
        /// example, points one degree of latitude apart on the same meridian give 1 degree, about
        /// 69.09 miles, about 111.19 km.
        /// </summary>
        private double DistanceTo(double lat1, double lon1, double lat2, double lon2, char unit = 'M')
        {
            double rlat1 = Math.PI * lat1 / 180;
            double rlat2 = Math.PI * lat2 / 180;
            double theta = lon1 - lon2;
            double rtheta = Math.PI * theta / 180;
            double dist = Math.Sin(rlat1) * Math.Sin(rlat2) + Math.Cos(rlat1) * Math.Cos(rlat2) * Math.Cos(rtheta);
            dist = Math.Acos(dist);
            dist = dist * 180 / Math.PI;
            dist = dist * 60 * 1.1515;

            // 'K' converts to kilometres and 'N' to nautical miles; 'M' and any other character
            // return miles.
            switch (unit)
            {
                case 'K': //Kilometers
                    return dist * 1.609344;
                case 'N': //Nautical Miles 
                    return dist * 0.8684;
                case 'M': //Miles
                    return dist;
            }
            return dist;
        }

		/// <summary>
		/// Finds pins whose distance in miles from the pressed point is within R, which is derived
		/// from the radius field. It opens the station detail page for matching station pins that
		/// lie south of the pressed point.
		/// </summary>
		private async void CheckPosition(double lon, double lat)
        {
            double latitude = Math.Round(lat, 8);
            double longtitude = Math.Round(lon, 8);

            foreach (var pin in MapStations?.Pins.ToList())
            {
                var resLatitude = Math.Round(Math.Abs(pin.Position.Latitude - latitude), 6);
                var resLongitude = Math.Round(Math.Abs(pin.Position.Longitude - longtitude), 6);

                var R = radius * 0.00008;

                var ds = DistanceTo(latitude, longtitude, pin.Position.Latitude, pin.Position.Longitude, 'M');

                if (R >= ds)
                {
                    // Cluster pins are skipped because their BindingContext is not a Station.
                    if (latitude > pin.Position.Latitude && pin.BindingContext is Station)
                    {
                        System.Console.WriteLine(pin);
                        try
                        {
                            //ищем более свежий экзмепляр станции, на случай если на карте устаревшая..
                            var st = App.AllStations.FirstOrDefault(s => s.Value.Id == ((Station)pin.BindingContext).Id).Value ;
                            if (st != null)
                            {
                                await Navigation.PushModalAsync(new StationInfoPage(true, st)); //переход на страницу инфы о станции
                            }
                            else
                            {
                                await Navigation.PushModalAsync(new StationInfoPage(true, (Station)pin.BindingContext)); //переход на страницу инфы о станции
                            }
                        }
                        catch (Exception ex)
                        {
                            // On a navigation failure it pops the navigation stack and reports the
                            // error to App Center.
                            await App.PopAsync();
                            Crashes.TrackError(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Station pins go through the selection flow; any other pin is treated as a cluster.
        /// </summary>
        private async void MapStations_PinClicked(object sender, PinClickedEventArgs e)
        {
            await App.CheckInternetConnection();

            if (e.Pin.BindingContext is Station)
            {
                // StationPinClicked is async void and not awaited, so selectedStation is assigned
                // while the selection may still be running.
                StationPinClicked(e.Pin);
                selectedStation = (Station)e.Pin.BindingContext;
            }
            else
            {
                ClasterPinClicked(e.Pin);
            }
        }

        /// <summary>
        /// Selection flow. The previously selected pin gets its normal icon and ZIndex 1 back.
        /// Tapping the already selected station clears the selection and returns early.
        /// </summary>
        private async void StationPinClicked(Pin pin)
        {
            try
            {
                bool connectQuastion = false;
                await App.CheckInternetConnection();
                // Holds back AddStationPin until this selection finishes.
                selectedMarkerEvent.Reset();
                if (selectedPin != null)
                {
                    // Restores the previous pin's normal icon, using the DC icon when its station
                    // has a CHAdeMO or CCS port.
                    Station currentSelectedStation = (Station)selectedPin.BindingContext;

                    foreach (var port in currentSelectedStation.Ports)
                    {
                        if (port.PortType == PortTypeEnum.CHAdeMO.ToString() || port.PortType == PortTypeEnum.CCS.ToString())
                        {
                            connectQuastion = true;
                        }
                    }

                    Station clickedStation = (Station)pin.BindingContext;

                    if (connectQuastion)
                    {
                        selectedPin.Icon = currentSelectedStation.GetBitmapDescriptorDC();
                        // Resets the flag so the check on the clicked station below starts from
                        // false.
                        connectQuastion = false;
                    }
                    else
                    {
                        selectedPin.Icon = currentSelectedStation.GetBitmapDescriptor();
                    }
                    selectedPin.ZIndex = 1;

                    openStation = clickedStation;
                    ChangeStationInfoViewVisibility(true);

                    // PlaceId equality means the same station was tapped again. The event must be
                    // set before returning, or the next AddStationPin would block forever.
                    if (currentSelectedStation.PlaceId == clickedStation.PlaceId)
                    {
                        selectedPin = null;
                        selectedMarkerEvent.Set();
                        return;
                    }
                }

                selectedPin = pin;

                // Zooms in to level 16 only when the map is further out; a closer zoom is kept.
                if (MapStations.CameraPosition.Zoom < 16)
                {
                    await MapStations.MoveCamera(CameraUpdateFactory.NewPositionZoom(pin.Position, 16));
                }

                Station station = (Station)pin.BindingContext;

                if (App.CurrentPosition != null)
                {
					// Distance is stored as a string and DistanceStr is the formatted kilometre
					// text. Without a known position both show "Unk", and Time is cleared only in
					// that case.
					station.Distance = DistanceMap.GetDistance(App.CurrentPosition.Value.Latitude, App.CurrentPosition.Value.Longitude, station.Position.Latitude, station.Position.Longitude).ToString();
                    station.DistanceStr = DistanceMap.GetKilometers(station.Distance);
                }
                else
                {
                    station.Distance = string.Empty;
                    station.DistanceStr = "Unk";
					station.Time = "Unk";
				}

				foreach (var port in station.Ports)
				{
					if (port.PortType == PortTypeEnum.CHAdeMO.ToString() || port.PortType == PortTypeEnum.CCS.ToString())
					{
						connectQuastion = true;
					}
				}

				if (connectQuastion)
				{
					pin.Icon = station.GetBitmapDescriptorDC();
				}
				else
				{
					pin.Icon = station.GetSelectedBitmapDescriptor();
				}
                pin.ZIndex = 2;

                // Missing details are fetched by PlaceId. A PlacesException is logged and the
                // selection continues with the partial data.
                if (!(station.IsCompletelyFilled))
                {
                    try
                    {
                        station.CopyParams(await App.MapManager.GetOtherStationInfo(station.PlaceId));
                    }
                    catch (PlacesException ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }

                if (station.StationType == StationType.Native)
                {
					NativeStationInfoView.CircleView(station.Ports);
					NativeStationInfoView.SetActivityLabel(station);
                }

                openStation = station;
                ShowStationInfo(station);

                // The event is released on success and in the catch below, so a failure here
                // cannot leave AddStationPin waiting.
                selectedMarkerEvent.Set();
            }
            catch (Exception ex)
            {
                selectedMarkerEvent.Set();
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same distance and detail loading as StationPinClicked, then the info panel, but without
        /// touching pins, selection or Time.
        /// </summary>
        private async void ShowStationPart(Station station)
        {
            if (App.CurrentPosition != null)
            {
                station.Distance = DistanceMap.GetDistance(App.CurrentPosition.Value.Latitude, App.CurrentPosition.Value.Longitude, station.Position.Latitude, station.Position.Longitude).ToString();
                station.DistanceStr = DistanceMap.GetKilometers(station.Distance);
            }
            else
            {
                station.Distance = string.Empty;
                station.DistanceStr = "Unk";
            }

            if (!(station.IsCompletelyFilled))
            {
                try
                {
                    station.CopyParams(await App.MapManager.GetOtherStationInfo(station.PlaceId));
                }
                catch (PlacesException ex)
                {
                    Crashes.TrackError(ex);
                }
            }

			// Errors from the native info view or ShowStationInfo are logged instead of escaping
			// this async void method.
			try
			{
				if (station.StationType == StationType.Native)
				{
					NativeStationInfoView.CircleView(station.Ports);
					NativeStationInfoView.SetActivityLabel(station);
				}

				ShowStationInfo(station);
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
        }

        /// <summary>
        /// Zooms to the level MapManager reports for the cluster, centred on the cluster pin.
        /// </summary>
        private async void ClasterPinClicked(Pin pin)
        {
            await App.CheckInternetConnection();
            var newZoom = App.MapManager.GetClusterZoom((MapCluster)pin.BindingContext);
            await MapStations.MoveCamera(CameraUpdateFactory.NewPositionZoom(pin.Position, newZoom));
        }

        private void ChangeTraffic_Clicked(object sender, EventArgs e)
        {
            MapStations.IsTrafficEnabled = !MapStations.IsTrafficEnabled;
        }

        private async void OpenStationsFilter_Clicked(object sender, EventArgs e)
        {
            // Ignores repeated taps inside the 1000 ms window that IsClickDelayed checks.
            if (App.IsClickDelayed(1000))
                return;

            // Calls the map-click handler with null event args before opening the filter, so that
            // handler has to accept a null argument here.
            MapStations_MapClicked(this, null);

            AnimationSettings.Animated = true;

            await App.PushAsync(new FilterStationsView(true));
        }

        /// <summary>
        /// Fades the station info panel in or out over 250 ms and sets the selected pin's icon to
        /// match. Hiding also clears selectedPin and selectedStationId.
        /// </summary>
        private async void ChangeStationInfoViewVisibility(bool isVisible)
        {
            if (stationInfoView != null)
            {
                // The view is made visible first so the fade animation can be seen in both
                // directions; its final visibility is set at the end.
                stationInfoView.IsVisible = true;
                if (isVisible)
                {
                    await stationInfoView.FadeTo(1, 250, Easing.SinIn);
                    if (selectedPin != null)
                    {
                        bool connectQuestion = false;
                        Station station = (Station)selectedPin.BindingContext;
                        foreach (var port in station.Ports)
                        {
                            if (port.PortType == PortTypeEnum.CHAdeMO.ToString() || port.PortType == PortTypeEnum.CCS.ToString())
                            {
                                connectQuestion = true;
                            }
                        }
                        if (connectQuestion)
                        {
                            selectedPin.Icon = station.GetBitmapDescriptorDC();
                        }
                        else
                        {
                            selectedPin.Icon = station.GetSelectedBitmapDescriptor();
                        }
                    }
                }
                else
                {
                    await stationInfoView.FadeTo(0, 250, Easing.SinOut);
                    if (selectedPin != null)
                    {
                        bool connectQuestion = false;
                        Station station = (Station)selectedPin.BindingContext;
                        foreach (var port in station.Ports)
                        {
                            if (port.PortType == PortTypeEnum.CHAdeMO.ToString() || port.PortType == PortTypeEnum.CCS.ToString())
                            {
                                connectQuestion = true;
                            }
                        }
                        if (connectQuestion)
                        {
                            selectedPin.Icon = station.GetBitmapDescriptorDC();
                        }
                        else
                        {
                            selectedPin.Icon = station.GetBitmapDescriptor();
                        }
                        // On hide the pin drops back to the unselected z-order: 1 for Native
                        // stations, 0 otherwise.
                        selectedPin.ZIndex = station.StationType == StationType.Native ? 1 : 0;
                        selectedPin = null;
                        selectedStationId = null;
                    }
                }
                stationInfoView.IsVisible = isVisible;
            }
        }

        void OnSwipedDownNativeStation(object sender, EventArgs e)
        {
            ChangeStationInfoViewVisibility(false);
        }

        private async void OnSwipedNativeStation(object sender, EventArgs e)
        {
            // isNativeStationInfoViewTapped blocks re-entry while a detail page is being opened.
            if (isNativeStationInfoViewTapped) return;

            if (openStation != null)
            {
                isNativeStationInfoViewTapped = true;

                // The CameraIdled handler stays detached after this method; isCameraIdledBinded
                // records that.
                MapStations.CameraIdled -= MapStations_CameraIdled;
                isCameraIdledBinded = false;

                ChangeStationInfoViewVisibility(true);

                try
                {
                    // Swaps openStation for the newer copy in App.AllStations when one exists.
                    var st = App.AllStations.FirstOrDefault(s => s.Value.Id == openStation.Id).Value;
                    if (st != null)
                    {
                        openStation = st;
                    }

                    await Navigation.PushModalAsync(new StationInfoPage(true, openStation)); //переход на страницу инфы о станции
                }
                catch (Exception ex)
                {
                    await App.PopAsync();
                    Crashes.TrackError(ex);
                }

                isNativeStationInfoViewTapped = false;
                // After the swipe openStation is cleared, so the next swipe falls through to the
                // selectedPin branch.
                openStation = null;
            }
            else if (selectedPin != null)
            {
                var localSelectedPin = selectedPin;

                isNativeStationInfoViewTapped = true;
                MapStations.CameraIdled -= MapStations_CameraIdled;
                isCameraIdledBinded = false;

				ChangeStationInfoViewVisibility(true);
                // Zooms to level 18 over one second and records the station before opening its
                // detail page.
                await MapStations.AnimateCamera(CameraUpdateFactory.NewPositionZoom(localSelectedPin.Position, 18), TimeSpan.FromMilliseconds(1000));
				selectedStation = (Station)localSelectedPin.BindingContext;

                try
                {
                    var st = App.AllStations.FirstOrDefault(s => s.Value.Id == ((Station)localSelectedPin.BindingContext).Id).Value;
                    if (st != null)
                    {
                        await Navigation.PushModalAsync(new StationInfoPage(true, st));
                    }
                    else
                    {
                        await Navigation.PushModalAsync(new StationInfoPage(true, (Station)localSelectedPin.BindingContext)); //переход на страницу инфы о станции
                    }
                }
                catch (Exception ex)
                {
                    await App.PopAsync();
                    Crashes.TrackError(ex);
                }
                // After returning from the page, the map is framed on a 30 m radius around the
                // pin.
                MapStations.MoveToRegion(MapSpan.FromCenterAndRadius(localSelectedPin.Position, Distance.FromMeters(30)), true);
                isNativeStationInfoViewTapped = false;
            }
        }

        /// <summary>
        /// Same two paths as OnSwipedNativeStation, but openStation is kept afterwards. The
        /// selectedPin path opens the pin's own station without looking it up in App.AllStations.
        /// </summary>
        async void NativeStationInfoView_Tapped(object sender, EventArgs e)
        {
            if (isNativeStationInfoViewTapped) return;

            if (openStation != null)
            {
                isNativeStationInfoViewTapped = true;

                MapStations.CameraIdled -= MapStations_CameraIdled;
                isCameraIdledBinded = false;

                ChangeStationInfoViewVisibility(true);

                try
                {
                    var st = App.AllStations.FirstOrDefault(s => s.Value.Id == openStation.Id).Value;
                    if (st != null)
                    {
                        openStation = st;
                    }

                    await Navigation.PushModalAsync(new StationInfoPage(true, openStation)); //переход на страницу инфы о станции
                }
                catch (Exception ex)
                {
                    await App.PopAsync();
                    Crashes.TrackError(ex);
                }

                isNativeStationInfoViewTapped = false;
            }
            else if (selectedPin != null)
            {
                var localSelectedPin = selectedPin;

                isNativeStationInfoViewTapped = true;
                MapStations.CameraIdled -= MapStations_CameraIdled;
                isCameraIdledBinded = false;

				ChangeStationInfoViewVisibility(true);
				await MapStations.AnimateCamera(CameraUpdateFactory.NewPositionZoom(localSelectedPin.Position, 18), TimeSpan.FromMilliseconds(1000));
				selectedStation = (Station)localSelectedPin.BindingContext;

                try
                {
                    await Navigation.PushModalAsync(new StationInfoPage(true, (Station)localSelectedPin.BindingContext)); //переход на страницу инфы о станции
                }
                catch (Exception ex)
                {
                    await App.PopAsync();
                    Crashes.TrackError(ex);
                }
                MapStations.MoveToRegion(MapSpan.FromCenterAndRadius(localSelectedPin.Position, Distance.FromMeters(30)), true);
                isNativeStationInfoViewTapped = false;
            }
        }

        private void ButtonBack_Tapped(object sender, EventArgs e)
        {
            // Taps within 500 ms of the previous one are ignored.
            if (App.IsClickDelayed(500))
                return;

            OnBackButtonPressed();
        }

        private async void List_Clicked(object sender, EventArgs e)
        {
            await App.PushAsync(new NearestStationsPage(true));
        }

        private async void FavoriteIcon_Clicked(object sender, EventArgs e)
        {
            await App.PushAsync(new FavoritesStations(true));
        }

        private void MenuIcon_Clicked(object sender, EventArgs e)
        {
            // Refreshes the charging-session indicator before the main menu opens.
            App.SetChargingSessionIndicatorVisible();
            App.OpenMainMenu();
        }

        private void Help_Clicked(object sender, EventArgs e)
        {
            ((MainMenuView)App.MasterCommonPage).CellHelp_Tapped(null, null);
        }

        private async void Account_Clicked(object sender, EventArgs e)
        {
            await App.PushAsync(new RefillPage(false));
        }

        private async void Help_ActiveSessions(object sender, EventArgs e)
        {
            // The JSON round trip makes a deep copy, so RemoveAll below does not change
            // App.ChargingSessions.
            List<ChargingSession> tmpSessions = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            // Drops finished sessions that have an idle tariff but whose idle period never
            // started.
            tmpSessions.RemoveAll(s => s.IdleTariffId != null && s.IdleStartDate == null && s.Status == ChargingSessionStatusEnum.SessionDone.ToString());
            // With exactly one remaining session it opens directly.
            if (tmpSessions.Count == 1)
            {
                ChargingSessionData currentChargingSession = tmpSessions.FirstOrDefault();
                // If Status fails to parse, sessionState keeps the enum's default value and the
                // switch picks its matching case or the default branch.
                Enum.TryParse(currentChargingSession?.Status, out ChargingSessionStatusEnum sessionState);
                switch (sessionState)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(currentChargingSession, false));
                        break;
                    case ChargingSessionStatusEnum.ReservationStarted:
                        // A started reservation opens the reservation page. Every other status
                        // opens the charging process view.
                        await App.PushAsync(new ReservProcessPage(currentChargingSession, true));
                        break;
                    default:
                        await App.PushAsync(new ChargingProcessView(currentChargingSession, false));
                        break;
                }
                return;
            }
            ((MainMenuView)App.MasterCommonPage).CellSessions_Tapped(null, null);
        }

        private void SearchFuel_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke cancels the pending hint task and starts a new one, so hints are
            // filled only after typing pauses.
            if (SearchFuel.Text != string.Empty)
            {
				hintDelayCancelSource?.Cancel();
				hintDelayCancelSource = new CancellationTokenSource();
				Task.Run(() => HintDelay(), hintDelayCancelSource.Token); // наполнять выпадающий список на 0.75 c позже чем начал набирать текст
			}
            else
            {
                // Clearing the text hides the search results and empties the list.
                SearchScroll.IsVisible = false;
                ListViewActiveSessions.Children.Clear();
            }
        }

        /// <summary>
        /// Waits 750 ms and then fills the hints on a thread-pool task. A cancellation at any point
        /// ends it silently, while other errors are logged.
        /// </summary>
        private async Task HintDelay()
        {
			try
			{
                await Task.Delay(750, hintDelayCancelSource.Token);
				// Catches a cancellation that arrives after the delay has already finished.
				hintDelayCancelSource.Token.ThrowIfCancellationRequested();
				await Task.Run(() => SetHints(), hintDelayCancelSource.Token);
			}
            catch (TaskCanceledException)
            {
                return;
            }
			catch (OperationCanceledException)
			{
				return;
			}
			catch (Exception ex)
			{
                Crashes.TrackError(ex);
			}
		}

        /// <summary>
        /// Shows the station's info panel, hides the keyboard, records the station as open and
        /// selected, then moves the map to the selected pin.
        /// </summary>
        private async Task MoveToStation(Station station)
        {
            // Marks the port circles as needing a theme refresh before the info panel is shown.
            SettingsView.IsThemeChangedForPortCircles = true;

            ShowStationInfo(station);

            SearchFuel.Unfocus();

            openStation = station;
            selectedStationId = station.Id;
            selectedStation = station;

            await MoveToSelectedPin();
        }
    }
}
