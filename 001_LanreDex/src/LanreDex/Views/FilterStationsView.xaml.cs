/*
 * Lets the user edit station-filter and map settings on a working copy and commits them when the
 * page closes. The constructor deep-copies App.FilterSettings, binds each XAML switch found by
 * name to its enum value and loads the saved state into the switches and radio groups. Toggle
 * handlers keep the port and capacity "all" switches consistent with the individual ones and
 * update the copy as the user goes. OnDisappearing then reconciles every switch and radio group
 * into the copy and replaces and persists App.FilterSettings only if the serialized result
 * differs. The distance slider is the exception: it writes MapManager.GpsRange and persists it at
 * once.
 */
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using LanreDex.Models;
using LanreDex.Res;
using LanreDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterStationsView : ContentPage
    {
        /// <summary>
        /// Working copy of the filter. It stays separate from App.FilterSettings until
        /// OnDisappearing copies it back.
        /// </summary>
        private FilterSettings localFilterSettings;
        /// <summary>
        /// Stays false until the constructor finishes, so the "all" handlers ignore Toggled events
        /// raised while the saved state is loaded into the switches.
        /// </summary>
        private bool shouldRefresh;
        /// <summary>
        /// Set by the status label taps, but SetLocalChanges recomputes it from the radio index, so
        /// the index is what counts.
        /// </summary>
        private bool isOnlyOnline;

        /// <summary>
        /// Holds only enum values whose "Switch" + name control exists in the XAML. Values with no
        /// matching control are never touched by the handlers or SetLocalChanges.
        /// </summary>
        private Dictionary<PortTypeEnum, Switch> portTypeSwitches = new Dictionary<PortTypeEnum, Switch>();
        private Dictionary<LevelEnum, Switch> portLevelSwitches = new Dictionary<LevelEnum, Switch>();
        private Dictionary<PowerSupplyEnum, Switch> capacitySwitches = new Dictionary<PowerSupplyEnum, Switch>();

        public FilterStationsView(bool isFromMapView = false)
        {
            InitializeComponent();
            // Serializing and deserializing makes an independent copy, so edits to its lists
            // cannot change App.FilterSettings before the page closes.
            localFilterSettings = JsonConvert.DeserializeObject<FilterSettings>(JsonConvert.SerializeObject(App.FilterSettings));

            foreach (PortTypeEnum portType in Enum.GetValues(typeof(PortTypeEnum)))
            {
                // The lookup is by name, e.g. a value named X needs an element named SwitchX.
                // Setting IsToggled from list membership keeps Ports_OnTaggled from changing the
                // list, because it only acts when the two differ.
                Switch @switch = this.FindByName<Switch>("Switch" + portType.ToString());
                if (@switch != null)
                {
                    this.portTypeSwitches.Add(portType, @switch);
                    @switch.IsToggled = this.localFilterSettings.PortTypes.Contains(portType);
                }
            }

            // AllPortsSwitch starts on only when PortTypes holds exactly 12 entries; any other
            // count leaves it off. The switches are not counted here.
            if (localFilterSettings.PortTypes.Count == 12)
            {
                AllPortsSwitch.IsToggled = true;
            }
            else
            {
                AllPortsSwitch.IsToggled = false;
            }

            // Same rule for capacity: the all switch starts on only at exactly 3 entries.
            if (localFilterSettings.CapacityTypes.Count == 3)
            {
                AllCapacitySwitch.IsToggled = true;
            }
            else
            {
                AllCapacitySwitch.IsToggled = false;
            }

            foreach (LevelEnum portLevelEnum in Enum.GetValues(typeof(LevelEnum)))
            {
                Switch @switch = this.FindByName<Switch>("Switch" + portLevelEnum.ToString());
                if (@switch != null)
                {
                    this.portLevelSwitches.Add(portLevelEnum, @switch);
                    @switch.IsToggled = this.localFilterSettings.PortLevels.Contains(portLevelEnum);
                }
            }
            foreach (PowerSupplyEnum capacity in Enum.GetValues(typeof(PowerSupplyEnum)))
            {
                Switch @switch = this.FindByName<Switch>("Switch" + capacity.ToString());
                if (@switch != null)
                {
                    this.capacitySwitches.Add(capacity, @switch);
                    @switch.IsToggled = this.localFilterSettings.CapacityTypes.Contains(capacity);
                }
            }
            SetStaticLabels();
            this.StackMapStyle.IsVisible = isFromMapView;
            // The enum value is used directly as the radio index, so MapType order must match the
            // street, satellite, hybrid order used by the label taps.
            this.RadioButtonMapStyle.SelectedIndex = (int)this.localFilterSettings.MapType;
            // Status maps to three indices: 2 when only-online is set, otherwise 0 for an empty
            // StationStatus and 1 for any other text. SetLocalChanges writes the reverse mapping.
            if (localFilterSettings.IsOnlyOnline)
            {
                RadioButtonStationStatus.SelectedIndex = 2;
            }
            else
            {
                RadioButtonStationStatus.SelectedIndex = localFilterSettings.StationStatus == string.Empty ? 0 : 1;
            }

            this.RadioButtonStationTariff.SelectedIndex = (int)this.localFilterSettings.StationTariff;
            // Enabled last, so that toggles fired during setup above are ignored by the "all"
            // handlers.
            this.shouldRefresh = true;
        }

        /// <summary>
        /// Returns the assembly that declares App.
        /// </summary>
        public Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

        protected override void OnAppearing()
        {
            // Subscribing and then calling the handler once fills the badge now instead of waiting
            // for the next session update. OnDisappearing removes the subscription.
            App.ChargingSessionsUpdated += this.App_ChargingSessionsUpdated;
            this.App_ChargingSessionsUpdated();
        }

        /// <summary>
        /// Shows the active-session badge with the session count. Its colour comes from the first
        /// session: reservation start takes priority over idle start, and when neither is set the
        /// colour keeps its previous value.
        /// </summary>
        private async void App_ChargingSessionsUpdated()
        {
            try
            {
                var sessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);

                // For example, with 2 sessions the layout and badge show "2". With none, both are
                // hidden.
                if (sessions.Count > 0)
                {
                    this.ActiveSessionLayout.IsVisible = true;
                    this.ActiveSessionsButtonBadge2.Text = sessions.Count.ToString();

                    ChargingSessionData currentSession = sessions.First();

                    this.ActiveSessionsButtonBadge2.IsVisible = true;

                    if (currentSession.ReservationStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    }
                    else if (currentSession.IdleStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                    }
                }
                else if (sessions.Count <= 0)
                {
                    this.ActiveSessionLayout.IsVisible = false;
                    this.ActiveSessionsButtonBadge2.IsVisible = false;
                    this.ActiveSessionsButtonBadge2.Text = sessions.Count.ToString();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including from the data call, is reported to App Center and leaves
                // the badge as it was.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Fills the captions from the localized resources.
        /// </summary>
        public void SetStaticLabels()
        {
            /*First row*/
            this.LabelCardStyle.Text = MapResource.MapStyle;
            this.LabelStatusRefuel.Text = MapResource.StationStatus;

            /*Second row*/
            this.LabelTypesOfPorts.Text = MapResource.TypesConnectors;
            this.LabelTypeOfChargingStation.Text = MapResource.TypeStation;
            this.LabelFilter.Text = MapResource.Filter;

            //First row
            this.LabelStreet.Text = MapResource.Street;
            this.LabelSatellite.Text = MapResource.Satellite;
            this.LabelHybrid.Text = MapResource.Hybrid;
            //Free ,Fee, All
            this.LabelAllTariff.Text = MapResource.All;
            this.LabelFree.Text = MapResource.Free;
            this.LabelPaid.Text = MapResource.Paid;
            this.LabelStationType.Text = ChargingResource.Tariff;

            //Second row

            this.LabelAll.Text = MapResource.All;
            this.LabelOnlyAvailable.Text = MapResource.OnlyFree;
            this.LabelOnlyOnline.Text = MapResource.OnlyOnline;

            this.LabelPortCapacity.Text = ChargingResource.Capacity;
            this.AllCapacityLabel.Text = MapResource.All;

            /*AC DC*/
            this.LabelAC1.Text = this.LabelAC1.Text + ChargingResource.kW;
            this.LabelAC3.Text = this.LabelAC3.Text + ChargingResource.kW;
            this.LabelDC.Text = this.LabelDC.Text + ChargingResource.kW;
            this.LabelNormal.Text = LevelEnum.Normal.GetTranslation(App.DataManager.CurrentLanguage);
            this.LabelFastCharging.Text = LevelEnum.FastCharging.GetTranslation(App.DataManager.CurrentLanguage);
            this.LabelSuperCharging.Text = LevelEnum.SuperCharging.GetTranslation(App.DataManager.CurrentLanguage);

            this.AllPortsLabel.Text = MapResource.All;

            this.LabelRadiusOfSearchStations.Text = ReportsResource.RadiusSearch;
            // Called from here, so the slider handler is attached once per page instance.
            this.SliderConfiguration();
        }

        public void SliderConfiguration()
        {
            // The value is set before the handler is attached, so loading the stored range does
            // not re-save it or flag the nearest-station settings as updated.
            SliderDist.Value = MapManager.GpsRange;
            // The range is in meters and shown in whole kilometers, e.g. 25400 shows "25" followed
            // by the KM resource.
            LabelDist.Text = Math.Round((MapManager.GpsRange / 1000)) + " " + Resource.KM;

            this.SliderDist.ValueChanged += OnSliderValueChanged;
        }

        /// <summary>
        /// Applies a slider move at once instead of at OnDisappearing. The range is rounded to
        /// whole meters, stored in MapManager, persisted as "GpsRange" and flagged through
        /// IsNearestStationsSettingsUpdated.
        /// </summary>
        public void OnSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            // For example, 12345.6 rounds to 12346, and 12346 / 1000 = 12.346, which F0 shows as
            // "12".
            String Meters = string.Format("{0:F0}", Math.Round(e.NewValue) / 1000);
            LabelDist.Text = Meters + " " + Resource.KM;
            MapManager.GpsRange = Math.Round(e.NewValue, 0);
            App.SetProperty("GpsRange", MapManager.GpsRange);
            App.IsNearestStationsSettingsUpdated = true;
            // Snaps the slider to the rounded value. This can re-enter the handler once with the
            // whole number; the value is then unchanged, so it stops.
            SliderDist.Value = Math.Round(e.NewValue);
        }

        protected override void OnDisappearing()
        {
            // Stops badge updates once the page is hidden.
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            // The reset comes before the switches are read, and the set comes only after
            // App.FilterSettings and the stored property are updated, so the event brackets the
            // whole merge.
            ConfirmChangesEvent.Reset();
            this.SetLocalChanges();
            string newFilterSettings = JsonConvert.SerializeObject(localFilterSettings);
            // Comparing serialized text means an unchanged filter is neither written nor flagged
            // as changed. Deserializing again gives App an instance separate from the working
            // copy.
            if (newFilterSettings != JsonConvert.SerializeObject(App.FilterSettings))
            {
                App.FilterSettings = JsonConvert.DeserializeObject<FilterSettings>(newFilterSettings);
                App.SetProperty("FilterSettings", App.FilterSettings);
                IsFilterChanged = true;
            }

            ConfirmChangesEvent.Set();
            base.OnDisappearing();
        }

        /// <summary>
        /// Pushes the all switch's new state to every port type switch and adds or removes each
        /// type in the working copy. It is skipped during construction.
        /// </summary>
        private void AllPorts_OnTaggled(object sender, ToggledEventArgs e)
        {
            if (!this.shouldRefresh)
            {
                return;
            }

            // When no port type switch was found, the all switch is forced on.
            if (this.portTypeSwitches.Count == 0)
            {
                AllPortsSwitch.IsToggled = true;
            }

            foreach (KeyValuePair<PortTypeEnum, Switch> keyValuePair in this.portTypeSwitches)
            {
                if (((Switch)sender).IsToggled)
                {
                    keyValuePair.Value.IsToggled = true;
                    this.localFilterSettings.PortTypes.Add(keyValuePair.Key);
                }
                else
                {
                    keyValuePair.Value.IsToggled = false;
                    this.localFilterSettings.PortTypes.Remove(keyValuePair.Key);
                }
            }
        }

        /// <summary>
        /// Handles one port type switch. It keeps the all switch consistent by detaching
        /// AllPorts_OnTaggled around each change, so flipping it here does not cascade to every
        /// other switch.
        /// </summary>
        private void Ports_OnTaggled(object sender, ToggledEventArgs e)
        {
            int isToggled = 0;
            // Turning one type off while all is on turns all off without clearing the other types.
            if (AllPortsSwitch.IsToggled == true && ((Switch)sender).IsToggled == false && this.portTypeSwitches.Count != 0)
            {
                AllPortsSwitch.Toggled -= AllPorts_OnTaggled;
                AllPortsSwitch.IsToggled = false;
                AllPortsSwitch.Toggled += AllPorts_OnTaggled;
            }
            foreach (KeyValuePair<PortTypeEnum, Switch> keyValuePair in this.portTypeSwitches)
            {
                // Only the sender's type is synced, and only when its switch and list membership
                // disagree. Switch changes made by AllPorts_OnTaggled therefore find nothing to
                // do.
                if (keyValuePair.Value == sender && ((Switch)sender).IsToggled != this.localFilterSettings.PortTypes.Contains(keyValuePair.Key))
                {
                    if (((Switch)sender).IsToggled)
                    {
                        this.localFilterSettings.PortTypes.Add(keyValuePair.Key);
                    }
                    else
                    {
                        this.localFilterSettings.PortTypes.Remove(keyValuePair.Key);
                    }
                }

                if (keyValuePair.Value.IsToggled == true)
                {
                    isToggled = isToggled + 1;
                }
            }

            // For example, with 3 switches where two are on and the third is switched on, the
            // count reaches 3 and all turns on without re-adding the types.
            if (isToggled == portTypeSwitches.Count && this.portTypeSwitches.Count != 0)
            {
                AllPortsSwitch.Toggled -= AllPorts_OnTaggled;
                AllPortsSwitch.IsToggled = true;
                AllPortsSwitch.Toggled += AllPorts_OnTaggled;
            }
        }

        /// <summary>
        /// Capacity counterpart of AllPorts_OnTaggled. It pushes the all state to every capacity
        /// switch and the CapacityTypes list.
        /// </summary>
        private void AllCapacity_OnTaggled(object sender, ToggledEventArgs e)
        {
            if (!this.shouldRefresh)
            {
                return;
            }

            if (this.portTypeSwitches.Count == 0)
            {
                AllPortsSwitch.IsToggled = true;
            }

            foreach (KeyValuePair<PowerSupplyEnum, Switch> keyValuePair in this.capacitySwitches)
            {
                if (((Switch)sender).IsToggled)
                {
                    keyValuePair.Value.IsToggled = true;
                    this.localFilterSettings.CapacityTypes.Add(keyValuePair.Key);
                }
                else
                {
                    keyValuePair.Value.IsToggled = false;
                    this.localFilterSettings.CapacityTypes.Remove(keyValuePair.Key);
                }
            }
        }

        /// <summary>
        /// Capacity counterpart of Ports_OnTaggled, with the same detach-and-reattach around
        /// AllCapacitySwitch.
        /// </summary>
        private void Capacity_OnTaggled(object sender, ToggledEventArgs e)
        {
            int isToggled = 0;
            if (AllCapacitySwitch.IsToggled == true && ((Switch)sender).IsToggled == false && this.capacitySwitches.Count != 0)
            {
                AllCapacitySwitch.Toggled -= AllCapacity_OnTaggled;
                AllCapacitySwitch.IsToggled = false;
                AllCapacitySwitch.Toggled += AllCapacity_OnTaggled;
            }
            foreach (KeyValuePair<PowerSupplyEnum, Switch> keyValuePair in this.capacitySwitches)
            {
                if (keyValuePair.Value == sender && ((Switch)sender).IsToggled != this.localFilterSettings.CapacityTypes.Contains(keyValuePair.Key))
                {
                    if (((Switch)sender).IsToggled)
                    {
                        this.localFilterSettings.CapacityTypes.Add(keyValuePair.Key);
                    }
                    else
                    {
                        this.localFilterSettings.CapacityTypes.Remove(keyValuePair.Key);
                    }
                }

                if (keyValuePair.Value.IsToggled == true)
                {
                    isToggled = isToggled + 1;
                }
            }

            if (isToggled == capacitySwitches.Count && this.capacitySwitches.Count != 0)
            {
                AllCapacitySwitch.Toggled -= AllCapacity_OnTaggled;
                AllCapacitySwitch.IsToggled = true;
                AllCapacitySwitch.Toggled += AllCapacity_OnTaggled;
            }
        }

        /// <summary>
        /// Reconciles every bound switch and radio group into the working copy before
        /// OnDisappearing compares it. Port levels are synced only here, since no per-toggle
        /// handler updates them.
        /// </summary>
        private void SetLocalChanges()
        {
            // Adds or removes only where the switch and the list disagree, so entries already in
            // agreement are left as they are.
            foreach (KeyValuePair<PortTypeEnum, Switch> keyValuePair in this.portTypeSwitches)
            {
                if (keyValuePair.Value.IsToggled != this.localFilterSettings.PortTypes.Contains(keyValuePair.Key))
                {
                    if (keyValuePair.Value.IsToggled)
                    {
                        this.localFilterSettings.PortTypes.Add(keyValuePair.Key);
                    }
                    else
                    {
                        this.localFilterSettings.PortTypes.Remove(keyValuePair.Key);
                    }
                }
            }

            foreach (KeyValuePair<LevelEnum, Switch> keyValuePair in this.portLevelSwitches)
            {
                if (keyValuePair.Value.IsToggled != this.localFilterSettings.PortLevels.Contains(keyValuePair.Key))
                {
                    if (keyValuePair.Value.IsToggled)
                    {
                        this.localFilterSettings.PortLevels.Add(keyValuePair.Key);
                    }
                    else
                    {
                        this.localFilterSettings.PortLevels.Remove(keyValuePair.Key);
                    }
                }
            }

            foreach (KeyValuePair<PowerSupplyEnum, Switch> keyValuePair in this.capacitySwitches)
            {
                if (keyValuePair.Value.IsToggled != this.localFilterSettings.CapacityTypes.Contains(keyValuePair.Key))
                {
                    if (keyValuePair.Value.IsToggled)
                    {
                        this.localFilterSettings.CapacityTypes.Add(keyValuePair.Key);
                    }
                    else
                    {
                        this.localFilterSettings.CapacityTypes.Remove(keyValuePair.Key);
                    }
                }
            }

            // These casts rely on the radio indices matching the enum order, as in the
            // constructor.
            this.localFilterSettings.MapType = (MapType)this.RadioButtonMapStyle.SelectedIndex;

            isOnlyOnline = this.RadioButtonStationStatus.SelectedIndex == 2;
            // Index 1 stores the Available status name and both other indices store an empty
            // string. Only-online is carried by IsOnlyOnline instead.
            this.localFilterSettings.StationStatus = RadioButtonStationStatus.SelectedIndex == 1 ? StationStatusView.Available.ToString() : String.Empty;
            this.localFilterSettings.StationTariff = (StationCostType)this.RadioButtonStationTariff.SelectedIndex;
            this.localFilterSettings.IsOnlyOnline = this.isOnlyOnline;
        }

        /// <summary>
        /// Leaving the page triggers OnDisappearing, which commits the filter. The grid is disabled
        /// first, and re-enabled two seconds after the pop, to block repeated taps.
        /// </summary>
        private async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            Back_Grid.IsEnabled = false;
            // Taps arriving within the App.IsClickDelayed(500) window are ignored.
            if (App.IsClickDelayed(500))
            {
                return;
            }

            await App.PopAsync();
            await Task.Delay(2000);
            Back_Grid.IsEnabled = true;
        }

        /// <summary>
        /// A left swipe leaves the page the same way as the back button, with the same click-delay
        /// gate.
        /// </summary>
        private async void OnSwipedLeft(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }

            await App.PopAsync();
        }

        /// <summary>
        /// Tapping a caption selects its radio option. These indices must match the ones read by
        /// SetLocalChanges.
        /// </summary>
        private void LabelStreet_Tapped(object sender, EventArgs e)
        {
            this.RadioButtonMapStyle.SelectedIndex = 0;
        }

        private void LabelSatellite_Tapped(object sender, EventArgs e)
        {
            this.RadioButtonMapStyle.SelectedIndex = 1;
        }

        private void LabelHybrid_Tapped(object sender, EventArgs e)
        {
            this.RadioButtonMapStyle.SelectedIndex = 2;
        }

        /// <summary>
        /// The isOnlyOnline assignments in these three handlers mirror index 2. SetLocalChanges
        /// derives the stored value from the index anyway.
        /// </summary>
        private void LabelAll_Tapped(object sender, EventArgs e)
        {
            this.RadioButtonStationStatus.SelectedIndex = 0;
            isOnlyOnline = false;
        }

        private void LabelOnlyAvailable_Tapped(object sender, EventArgs e)
        {
            this.RadioButtonStationStatus.SelectedIndex = 1;
            isOnlyOnline = false;
        }

        private void LabelOnlyOnline_Tapped(object sender, EventArgs e)
        {
            this.RadioButtonStationStatus.SelectedIndex = 2;
            isOnlyOnline = true;
        }

        /// <summary>
        /// Tariff indices are cast straight to StationCostType in SetLocalChanges, so 0, 1 and 2
        /// must follow that enum's order.
        /// </summary>
        private void LabelAllTariff_Tapped(object sender, EventArgs e)
        {
            this.RadioButtonStationTariff.SelectedIndex = 0;
        }

        private void LabelFree_Tapped(object sender, EventArgs e)
        {
            this.RadioButtonStationTariff.SelectedIndex = 1;
        }

        private void LabelPaid_Tapped(object sender, EventArgs e)
        {
            this.RadioButtonStationTariff.SelectedIndex = 2;
        }
    }
}
