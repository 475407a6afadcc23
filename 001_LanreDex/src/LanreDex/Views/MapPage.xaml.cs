/*
 * Shows charging stations as pins on a Google map and keeps the surrounding page in step: the
 * user's balance, the active-session button and the favourites controls. The constructor sets the
 * first camera view, dims the favourites controls for guests and picks a layout by platform and
 * screen width. Each OnAppearing binds the camera-idle handler once and subscribes to station,
 * session and App property events. It then waits for filter changes to be confirmed, centres on
 * GPS, loads all stations and re-filters every pin. It starts the background refresh and can open
 * one given station. OnDisappearing drops those subscriptions and saves the camera so the next
 * visit reopens at the same place.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GoogleMaps.Clustering.Data.Geometry;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using BadgeView.Shared;
using Microsoft.AppCenter.Crashes;
using Plugin.Geolocator;
using Rg.Plugins.Popup;
using LanreDex.Controls;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using LanreDex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using static LanreDex.App;
using Color = Xamarin.Forms.Color;
using Map = Xamarin.Forms.GoogleMaps.Map;
using Position = Xamarin.Forms.GoogleMaps.Position;
using Xamarin.Forms.GoogleMaps.Clustering;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : ContentCommonPage
    {
        private volatile bool isNativeStationsUpdated;
        private volatile bool isOtherStationsUpdated;

        private CancellationTokenSource nativeStationsCancelSource;
        private CancellationTokenSource otherStationsCancelSource;
        private CancellationTokenSource updateNativeDataCancelSource;
        private volatile bool updatingNativePins;
        private volatile bool updatingOtherStationPins;
        private volatile bool isFirstPinUpdate = true;

        private bool isCameraIdledBinded;
        private Station selectedStation;
        private Pin selectedPin;

        /// <summary>
        /// Stations keyed by string; their pins are shown or hidden by the shared filter each time
        /// the page appears.
        /// </summary>
        private ConcurrentDictionary<string, Station> stations = new ConcurrentDictionary<string, Station>();

        private IList<MapPointBase> clusters = new List<MapPointBase>();
        private double radius = 10000;

        /// <summary>
        /// Starts signalled, so the first WaitOne passes at once and resets it; each later waiter
        /// needs a new Set.
        /// </summary>
        private AutoResetEvent updateClustersEvent = new AutoResetEvent(true);
        /// <summary>
        /// Starts signalled and, being manual-reset, lets every waiter through until Reset is
        /// called.
        /// </summary>
        private ManualResetEvent selectedMarkerEvent = new ManualResetEvent(true);
        private Station openStation;

        private Position center = new Position();
        private volatile bool isMapCameraChanged;
        private volatile bool isNativeStationInfoViewTapped;
        private bool isShowNativeStation;
        private ContentView stationInfoView;
        private CancellationTokenSource hintDelayCancelSource;

        /// <summary>
        /// Cleared after the first successful GPS centering, so later visits keep the camera that
        /// OnDisappearing saved.
        /// </summary>
        private bool isNeedToMoveToGpsLocation = true;
        /// <summary>
        /// Id of a station to select; MoveToSelectedPin uses it only when no Station object is held
        /// in selectedStation.
        /// </summary>
        private long? selectedStationId;

        private object showSearchLock = new object();
        private AutoResetEvent showSearchEvent = new AutoResetEvent(true);

        public MapPage(long? selectedStationId = null, bool isShowNativeStation = false, Station nativeStation = null)
        {
          this.selectedStationId = selectedStationId;
          this.isShowNativeStation = isShowNativeStation;
          this.openStation = nativeStation;

          InitializeComponent();
          // Fixed latitude/longitude bounds with zero padding for the first display;
          // OnDisappearing replaces this with the last camera position.
          MapStations.InitialCameraUpdate = CameraUpdateFactory.NewBounds(new Bounds(new Position(44.387220, 22.163890), new Position(52.334440, 40.198060)), 0);
          // Guests see the star controls at half opacity and lose their first gesture recognizer,
          // so taps do nothing.
          if (App.DataManager.IsLoggedIn == false)
          {
            StarIcon.Opacity = 0.5;
            GridStar.Opacity = 0.5;
            // RemoveAt(0) throws when a control has no recognizer; the empty catch lets the
            // constructor carry on in that case.
            try
            {
              StarIcon.GestureRecognizers.RemoveAt(0);
              GridStar.GestureRecognizers.RemoveAt(0);
            }
            catch (Exception e)
            {
            }
          }
          // iOS uses the round buttons and hides the Android frame list and help; every other
          // platform takes the else branch with the reverse choice.
          if (Device.RuntimePlatform == Device.iOS)
          {
            FrameList.IsVisible = false;
            GridCircleList.IsVisible = true;
            GridCircleInfo.IsVisible = true;
            GridCircleInfo2.IsVisible = true;
            GridCircleActiveSessions.IsVisible = false;
            InfoFrame.IsVisible = false;
            HelpAndroid.IsVisible = false;
            ActiveSessionsButton.IsVisible = false;
            GridFrameList.IsVisible = false;

            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            double width = 0;
            width = mainDisplayInfo.Width;
            var iPhoneX = DeviceInfo.Name;
            // Width is the display width in pixels. The checks run in order and later ones
            // overwrite earlier ones. Example: width 750 first gets Row7 0.3, then the width < 900
            // margin, then Row7 0.5, row 2 and the final list margin (-10, 30, 0, 1).
            if (width < 1200)
            {
              Row7.Height = new GridLength(0.3, GridUnitType.Star);

              GridCircleActiveSessions.Margin = new Thickness(0, 50, 0, 0);
              GridCircleActiveSessionsAndroid.Margin = new Thickness(0, 50, 0, 0);
              GridCircleList.Margin = new Thickness(-15, 10, 0, 18);
            }

            // Width 1242 with height 2208 gets its own layout and jumps to Exit. That skips the
            // second 1242 check, and since 1242 is not below 900 or 800, these values stand.
            if (width == 1242)
            {
              var iP11Pro = DeviceDisplay.MainDisplayInfo.Height;
              if (iP11Pro == 2208)
              {
                Row7.Height = new GridLength(0.7, GridUnitType.Star);

                Grid.SetRow(GridCircleActiveSessions, 2);
                Grid.SetRow(GridCircleActiveSessionsAndroid, 2);

                GridCircleActiveSessions.Margin = new Thickness(0, 0, 0, 50);
                GridCircleActiveSessionsAndroid.Margin = new Thickness(0, 0, 0, 50);
                GridCircleList.Margin = new Thickness(-15, 40, 0, 1);
                goto Exit;
              }
            }
            // Width 1242 with height 2688 only moves the list button, keeping the width < 1200
            // settings unchanged (they do not apply at 1242).
            if (width == 1242)
            {
              var iP11P = DeviceDisplay.MainDisplayInfo.Height;
              if (iP11P == 2688)
              {
                GridCircleList.Margin = new Thickness(-15, 20, 0, 18);
              }
            }
            Exit:

            if (width < 900)
            {
              GridCircleList.Margin = new Thickness(-15, 15, 0, 18);
            }

            if (width < 800)
            {
              Row7.Height = new GridLength(0.5, GridUnitType.Star);

              Grid.SetRow(GridCircleActiveSessions, 2);
              Grid.SetRow(GridCircleActiveSessionsAndroid, 2);

              GridCircleActiveSessions.Margin = new Thickness(0);
              GridCircleActiveSessionsAndroid.Margin = new Thickness(0);
              GridCircleList.Margin = new Thickness(-10, 30, 0, 1);
            }
          }
          else
          {
            FrameList.IsVisible = true;
            GridCircleList.IsVisible = false;
            GridCircleInfo.IsVisible = false;
            GridCircleInfo2.IsVisible = false;
            InfoFrame.IsVisible = true;
            HelpAndroid.IsVisible = true;
            GridFrameList.IsVisible = true;
            ActiveSessionsButton.IsVisible = false;
          }

          // Runs off the UI thread; any exception from clustering is reported to App Center
          // Crashes rather than thrown.
          Task.Run(() =>
          {
            try
            {
              if (stations.Count > 0)
              {
                UpdateClusters(true).Forget();
              }
            }
            catch (Exception e)
            {
              Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
          });
        }

        public Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

        /// <summary>
        /// A non-charging station is shown exactly when FilterSettings.StationType is true. A
        /// charging station needs at least one port, a matching status if one is set, and no
        /// disabled or construction status when IsOnlyOnline is set. It is then accepted if any
        /// single port passes all four port checks in turn: type, power, tariff and level.
        /// </summary>
        public static bool IsFilterAcceptStation(Station station)
        {
          try
          {
            if (station.StationType == StationType.Charging)
            {
              bool acceptResult = false;
              bool fuelAccept = true;
              if (station.Ports.Count == 0)
              {
                return false;
              }

              if (App.FilterSettings.StationStatus != string.Empty)
              {
                if (station.StationStatusView.ToString() != App.FilterSettings.StationStatus)
                {
                  return false;
                }
              }

              if (App.FilterSettings.IsOnlyOnline)
              {
                if (station.StationStatusView == StationStatusView.Disavailable || station.StationStatusView == StationStatusView.Construction)
                {
                  return false;
                }
              }

              // Holds one pass/fail result per port; if two ports are equal keys, TryAdd keeps
              // only the first result.
              var checkPortResults = new Dictionary<PortData, bool>();
              foreach (var port in station.Ports)
              {
                fuelAccept = true;
                if (fuelAccept)
                {
                  // An unparsable port type (null) passes. Combined connector types also pass when
                  // the filter holds either of their parts: J1772AndType2 with Type2 or J1772,
                  // CHAdeMO_GB_T with CHAdeMO or GBT.
                  var type = App.ParseEnum<PortTypeEnum>(port.PortType);
                  if (type == null || App.FilterSettings.PortTypes.Contains((PortTypeEnum)type))
                  {
                    fuelAccept = true;
                  }
                  else
                  {
                    if (type == PortTypeEnum.J1772AndType2)
                    {
                      if (App.FilterSettings.PortTypes.Contains(PortTypeEnum.Type2) || App.FilterSettings.PortTypes.Contains(PortTypeEnum.J1772))
                      {
                        fuelAccept = true;
                        goto PortTypeAccept;
                      }
                    }
                    if (type == PortTypeEnum.CHAdeMO_GB_T)
                    {
                      if (App.FilterSettings.PortTypes.Contains(PortTypeEnum.CHAdeMO) || App.FilterSettings.PortTypes.Contains(PortTypeEnum.GBT))
                      {
                        fuelAccept = true;
                        goto PortTypeAccept;
                      }
                    }
                    fuelAccept = false;
                    PortTypeAccept:;
                  }
                }

                if (fuelAccept)
                {
                  var capacity = App.ParseEnum<PowerSupplyEnum>(port.PowerSupply);
                  if (App.FilterSettings.CapacityTypes.Count == 0)
                  {
                    fuelAccept = false;
                  }
                  // The power check tests the port's MaxPower against the selected classes: AC1
                  // 7–22, AC3 40–60, DC 80–160. A null parsed capacity passes. Example: MaxPower
                  // 50 with only AC3 selected fails the AC1 test and passes the AC3 one; MaxPower
                  // 30 fits no range and is rejected whatever is selected.
                  if (capacity == null || (App.FilterSettings.CapacityTypes.Contains(PowerSupplyEnum.AC1) && (int)port.MaxPower.Value >= 7 && (int)port.MaxPower.Value <= 22))
                  {
                    fuelAccept = true;
                  }
                  else
                  if (capacity == null || (App.FilterSettings.CapacityTypes.Contains(PowerSupplyEnum.AC3) && (int)port.MaxPower.Value >= 40 && (int)port.MaxPower.Value <= 60))
                  {
                    fuelAccept = true;
                  }
                  else
                  if (capacity == null || (App.FilterSettings.CapacityTypes.Contains(PowerSupplyEnum.DC) && (int)port.MaxPower.Value >= 80 && (int)port.MaxPower.Value <= 160))
                  {
                    fuelAccept = true;
                  }
                  else
                  {
                    fuelAccept = false;
                  }
                }

                if (fuelAccept)
                {
                  // Free accepts only ports with PaymentReqired false, Paid only those with true,
                  // and All accepts any port.
                  if ((App.FilterSettings.StationTariff == StationCostType.Free) && port.Tariff.PaymentReqired == false ||
                      (App.FilterSettings.StationTariff == StationCostType.Paid) && port.Tariff.PaymentReqired == true ||
                      (App.FilterSettings.StationTariff == StationCostType.All))
                  {
                    fuelAccept = true;
                  }
                  else
                  {
                    fuelAccept = false;
                  }
                }

                if (fuelAccept)
                {
                  // An unparsable level passes; otherwise the level must be among the selected
                  // PortLevels.
                  var capacity = App.ParseEnum<LevelEnum>(port.Level);
                  if (capacity == null || App.FilterSettings.PortLevels.Contains((LevelEnum)capacity))
                  {
                    fuelAccept = true;
                  }
                  else
                  {
                    fuelAccept = false;
                  }
                }
                checkPortResults.TryAdd(port, fuelAccept);
              }
              // One passing port is enough to accept the station; with no passing ports
              // acceptResult stays false.
              if (checkPortResults != null)
              {
                foreach (var checkItem in checkPortResults)
                {
                  if (checkItem.Value == true)
                  {
                    acceptResult = true;
                  }
                }
              }

              return acceptResult;
            }
            else
            {
              return App.FilterSettings.StationType;
            }
          }
          catch (Exception e)
          {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            Console.WriteLine(e.Message);
            return false;
          }
        }


        protected override async void OnAppearing()
        {
          // The flag keeps repeated appearances from adding the camera-idle handler more than
          // once.
          if (!isCameraIdledBinded)
          {
            MapStations.CameraIdled += MapStations_CameraIdled;
            isCameraIdledBinded = true;
          }
          // Hides the account block unless the rights equal User, which includes the case where
          // CustomerData is null.
          if (App.CustomerData?.AccessRights != AccessRightEnum.User.ToString())
          {
            AccountStack.IsVisible = false;
            AccountStackAndroid.IsVisible = false;
          }

          updatingNativePins = false;
          // Each subscription here is removed in OnDisappearing, keeping one handler per visible
          // page.
          StationsUpdated += App_ChargingStationsUpdated;
          ChargingSessionsUpdated += App_ChargingSessionsUpdated;
          // Called once directly so the session button matches the current state before any update
          // event arrives.
          App_ChargingSessionsUpdated();

          SearchFuel.Placeholder = MapResource.Search;
          SetAciveSessionButton();
          App.MasterCommonPage.SetActiveMenuItem((int)MenuItem.Map);
          try
          {
            // Fresh token sources on every appearance, since sources from an earlier visit may
            // already be cancelled.
            nativeStationsCancelSource = new CancellationTokenSource();
            otherStationsCancelSource = new CancellationTokenSource();
            InitializeMap();

            // Blocks on a thread-pool thread, not the UI thread, until the filter page signals
            // confirmed changes. Only after that are MapType and the pin filters read.
            await Task.Run(() =>
            {
              FilterStationsView.ConfirmChangesEvent.WaitOne();
            });

            MapStations.MapType = App.FilterSettings.MapType;
            CheckGps();
            // Centres the map, awaits UpdateCurrentPosition(3) and centres again. The flag is
            // cleared only if GPS is on and no exception occurred, so a failed attempt is retried
            // on the next visit.
            if (isNeedToMoveToGpsLocation)
            {
              try
              {
                if (Services.MapManager.GpsEnabled)
                {
                  UpdateCurrentPositionInMap();
                  await UpdateCurrentPosition(3);
                  UpdateCurrentPositionInMap();
                  isNeedToMoveToGpsLocation = false;
                }
              }
              catch (Exception e)
              {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
              }
            }

            // The pins come from App.AllStations, which the first visit may find not yet loaded.
            await App.GetAllStations();

            // Re-applies the current filter to every known station, so changes made on the filter
            // page show on return.
            foreach (Station station in stations.Values)
            {
              ApplyFilterToStation(station);
            }

            // A new source is created before the background refresh starts, so that run gets a
            // token not yet cancelled.
            updateNativeDataCancelSource = new CancellationTokenSource();
            Task.Run(UpdateNativeStationsData).Forget();

            // Opening a given station needs openStation to be non-null; otherwise the exception is
            // caught below and the rest of this block is skipped. It zooms to a 100 m radius,
            // shows the station info and then selects its pin.
            if (isShowNativeStation)
            {
              MapStations.MoveToRegion(MapSpan.FromCenterAndRadius(openStation.Position, Distance.FromMeters(100)));
              SettingsView.IsThemeChangedForPortCircles = true;

              ShowStationInfo(openStation);
              SearchFuel.Unfocus();
              selectedStationId = openStation.Id;
              selectedStation = openStation;
              await MoveToSelectedPin();
            }
            App.PropertyChanged += App_PropertyChanged;
            FormattedString accountStr = new FormattedString();
            // Balance shown bold, followed by the translated currency at font size 12; red for a
            // negative balance, dark grey otherwise. App_PropertyChanged rebuilds the same text
            // when accounts change.
            accountStr.Spans.Add(new Span() { Text = App.MainAcc.AvailableAmountStr + " ", FontAttributes = FontAttributes.Bold });
            accountStr.Spans.Add(new Span() { Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency), FontAttributes = FontAttributes.Bold, FontSize = 12 });
            if (App.MainAcc.AvailableAmount < 0)
            {
              LabelAccount.TextColor = Color.FromHex("#CC4F49");
              LabelAccountAndroid.TextColor = Color.FromHex("#CC4F49");
            }
            else
            {
              LabelAccount.TextColor = Color.FromHex("#414957");
              LabelAccountAndroid.TextColor = Color.FromHex("#414957");
            }

            LabelAccount.FormattedText = accountStr;
            LabelAccountAndroid.FormattedText = accountStr;
            LabelAcc.Text = MenuResource.Account;
            LabelAccAndroid.Text = MenuResource.Account;
          }
          catch (Exception e)
          {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
          }
          // Called after the try block, so base appearance logic runs even when setup above
          // failed.
          base.OnAppearing();

          await MyNavigationExtension.PopAllPopups(Navigation, true);

          // Runs the camera-idle logic for the current view without waiting for the user to move
          // the camera.
          if (MapStations?.VisibleRegion != null)
          {
            MapStations_CameraIdled(MapStations, EventArgs.Empty);
          }
        }

        public void App_UpdatePortBattery(long portId)
        {
        }

        /// <summary>
        /// Saves the traffic setting and stores the present camera as the initial update, so
        /// re-creating the map shows the same place.
        /// </summary>
        protected override void OnDisappearing()
        {
          App.SetProperty("Traffic", MapStations.IsTrafficEnabled);
          StationsUpdated -= App_ChargingStationsUpdated;
          ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
          App.PropertyChanged -= App_PropertyChanged;

          MapStations.InitialCameraUpdate = CameraUpdateFactory.NewCameraPosition(MapStations.CameraPosition);
          RemovePinSelection();
          base.OnDisappearing();
        }

        /// <summary>
        /// Returning true consumes the back press; the page opens the main menu instead of being
        /// popped.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
          App.SetChargingSessionIndicatorVisible();
          App.OpenMainMenu();
          return true;
        }

        /// <summary>
        /// Only stations that already have a pin are changed; the pin's visibility is the filter
        /// result.
        /// </summary>
        private static void ApplyFilterToStation(Station station)
        {

          if (station.Pin != null)
          {
            station.Pin.IsVisible = IsFilterAcceptStation(station);
          }
        }


        /// <summary>
        /// Reacts only to the "Accounts" property; other App property changes are ignored.
        /// </summary>
        private void App_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
          if (e.PropertyName == "Accounts")
          {
            FormattedString accountStr = new FormattedString();
            accountStr.Spans.Add(new Span() { Text = App.MainAcc.AvailableAmountStr + " ", FontAttributes = FontAttributes.Bold });
            accountStr.Spans.Add(new Span() { Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency), FontAttributes = FontAttributes.Bold, FontSize = 12 });
            LabelAccount.FormattedText = accountStr;
            LabelAccountAndroid.FormattedText = accountStr;

            if (App.MainAcc.AvailableAmount < 0)
            {
              LabelAccount.TextColor = Color.FromHex("#CC4F49");
              LabelAccountAndroid.TextColor = Color.FromHex("#CC4F49");
            }
            else
            {
              LabelAccount.TextColor = Color.FromHex("#414957");
              LabelAccountAndroid.TextColor = Color.FromHex("#414957");
            }
          }
        }

        /// <summary>
        /// Prefers a reference match on selectedStation and falls back to matching by id, selecting
        /// the first matching pin. In the id case it also zooms to level 16 on the AllStations
        /// entry. An id missing there throws and is caught.
        /// </summary>
        private async Task MoveToSelectedPin()
        {
          try
          {
            if (selectedStation != null)
            {
              foreach (var pin in MapStations.Pins)
              {
                if (pin.BindingContext is Station && (Station)pin.BindingContext == selectedStation)
                {
                  StationPinClicked(pin);
                  break;
                }
              }
            }
            else if (selectedStationId != null)
            {
              foreach (var pin in MapStations.Pins)
              {
                if (pin.BindingContext is Station && ((Station)pin.BindingContext).Id == (long)selectedStationId)
                {
                  StationPinClicked(pin);
                  break;
                }
              }

              await MapStations.MoveCamera(CameraUpdateFactory.NewPositionZoom(AllStations[(long)selectedStationId].Position, 16));
            }

            // Clears isShowNativeStation so the 100 m zoom on openStation happens only once per
            // request.
            if (isShowNativeStation)
            {
              MapStations.MoveToRegion(MapSpan.FromCenterAndRadius(openStation.Position, Distance.FromMeters(100)));
              isShowNativeStation = false;
            }
          }
          catch (Exception e)
          {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            Console.WriteLine(e.Message);
          }
        }

        private void EnableGps()
        {
          // The null-conditional call does nothing when no ISettingsService implementation is
          // registered.
          DependencyService.Get<ISettingsService>()?.OpenSettings();
        }

        /// <summary>
        /// Asks the user only when location permission exists and GPS is off. Answering Yes opens
        /// the settings and sets GpsEnabled true without checking that GPS was actually turned on.
        /// </summary>
        private async void CheckGps()
        {
          if (App.IsLocationPermissionExists && !CrossGeolocator.Current.IsGeolocationEnabled)
          {
            if (await this.DisplayAlert(Resource.TextGPSOff, Resource.TextEnableGPS, BankCardsResource.Yes, BankCardsResource.No))
            {
              EnableGps();
              Services.MapManager.GpsEnabled = true;
            }
            else
            {
              Services.MapManager.GpsEnabled = false;
            }
          }

          else
          {
            // Reached with GPS already on, or with no location permission.
            Services.MapManager.GpsEnabled = App.IsLocationPermissionExists;
          }
        }

        /// <summary>
        /// Session updates only refresh the active-session button.
        /// </summary>
        private void App_ChargingSessionsUpdated()
        {
          SetAciveSessionButton();
        }
      }
    }
