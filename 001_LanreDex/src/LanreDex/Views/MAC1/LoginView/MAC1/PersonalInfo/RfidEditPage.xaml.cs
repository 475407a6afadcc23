/*
 * Lets the user add or edit an RFID card or a Plug&Charge vehicle ID, and read a new ID through a
 * nearby charging station. The constructor stores the mode flags and placeholder texts, and the
 * controls are set up in OnAppearing. OnAppearing picks labels and read-only states from the
 * combination of isEdit, isPlugnCharge and isScann. SetStationsPicker then either hides the
 * station picker for edit mode or fills it with nearby stations, and the same stations list is
 * later used to turn the picker selection back into a Station. Scanning runs a 60-second countdown
 * on a background timer, and the main button routes to update, create RFID or create Plug&Charge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using LanreDex.Services;
using Norrivio.Chargers.BackendCommon;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views.MAC1.LoginView.MAC1.PersonalInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RfidEditPage : ContentPage
    {
        /// <summary>
        /// Placeholder for the ID entry; in edit and scan modes it is also copied into the entry as
        /// its starting text.
        /// </summary>
        string value;
        string comment;
        string stationName;
        /// <summary>
        /// Mode flags fixed at construction; together they decide labels, read-only fields, picker
        /// visibility and which save path runs.
        /// </summary>
        bool isEdit, isPlugnCharge, isScann;
        /// <summary>
        /// The card being edited; read only in edit mode, to compare its stored value with the
        /// entered one.
        /// </summary>
        RFIDData editRfid;
        /// <summary>
        /// Stations offered in the picker, in the same order as the picker names, so a selected
        /// name can be mapped back to its Station.
        /// </summary>
        List<Station> stations;
        Station currentStation = new Station();
        System.Threading.Timer timer;
        /// <summary>
        /// Countdown shown while a scan is running; StopTimer resets it to 60.
        /// </summary>
        int remainingSeconds = 60;

        public RfidEditPage(bool isEdit = false, string placeHolderValue = "ID", string placeHolderComment = "Comment", bool isPlugnCharge = false, bool isScann = false, string stationName = "", RFIDData rfid = null)
        {
            // The default argument "Comment" is replaced by the localized Name text; any other
            // caller text is used as given.
            if (placeHolderComment == "Comment")
            {
                comment = MenuResource.Name;
            }
            else
            {
                comment = placeHolderComment;
            }
            remainingSeconds = 60;
            value = placeHolderValue;
            this.stationName = stationName;
            this.isEdit = isEdit;
            this.isPlugnCharge = isPlugnCharge;
            this.isScann = isScann;
            editRfid = rfid;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Subscribes and refreshes at once, so the badge shows the current sessions without
            // waiting for the next event; OnDisappearing removes the handler.
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            App_ChargingSessionsUpdated();
            ButtonNext.Text = MenuResource.Create;
            EntryCommentLabel.Text = MenuResource.Entrycomment;
            EntryValueLabel.Text = MenuResource.EntryID;
            EditLabel.Text = MenuResource.CreateRFID;
            ErrorRead.Text = MenuResource.RfidInsctruction;
            // Three spans let the middle part be drawn in grey while the rest keeps the label's
            // own colour.
            FormattedString LabelSt = new FormattedString
            {
                Spans =
                {
                    new Span { Text = MenuResource.ChooseStation},
                    new Span { Text = MenuResource.OprinalRfid, TextColor = Color.FromHex("#9599A0") },
                    new Span { Text = ":"}
                }
            };
            LabelPickerStations.FormattedText = LabelSt;
            Insert_Bring.Text = MenuResource.BringCard;
            StatinData.Text = MenuResource.DataFromStation;
            SetStationsPicker();
            EntryValue.Placeholder = value;
            EntryComment.Placeholder = comment;
            if (isPlugnCharge)
            {
                InstrRfid.IsVisible = false;
                ButtonScan.Text = MenuResource.ReadPNC;
                AnimationViewPNC.Animation = Application.Current.Resources["pncAnimation"].ToString();
            }
            else
            {
                InstrRfid.IsVisible = true;
                ButtonScan.Text = MenuResource.ReadRFID;
                AnimationViewPNC.Animation = Application.Current.Resources["rfidAnimation"].ToString();
            }
            // Later branches overwrite earlier settings. In both Plug&Charge modes the ID entry is
            // read-only, so its value can only come from the stored vehicle ID or from a scan.
            if (isEdit && !isPlugnCharge)
            {
                EditLabel.Text = MenuResource.CreateRFID;
                ButtonNext.Text = PersonalDataResource.Save;
                EntryValue.Text = value;
                EntryComment.Text = comment;
            }
            if (isEdit && isPlugnCharge)
            {
                EditLabel.Text = "Plug&Charge";
                EntryValue.Text = value;
                EntryValue.IsReadOnly = true;
                EntryComment.Text = comment;
                EntryValueLabel.Text = MenuResource.IdCar + ":";
                ButtonNext.Text = PersonalDataResource.Save;
            }
            else if (!isPlugnCharge && !isEdit)
            {
                EditLabel.Text = MenuResource.CreateRFID;
            }
            else if (isPlugnCharge && !isEdit)
            {
                EntryValue.IsReadOnly = true;
                LabelPickerStations.Text = MenuResource.ChooseStationPnc;
                EntryValueLabel.Text = MenuResource.IdCar + ":";
                EntryValue.Placeholder = "EV ID";
                Insert_Bring.Text = MenuResource.InsertCable;
                EditLabel.Text = "Plug&Charge";
                ButtonNext.Text = MenuResource.Create;
            }
            // Scan mode applies after the branches above, so the passed value is always shown and
            // locked whatever the other flags are.
            if (isScann)
            {
                EntryValue.Text = value;
                EntryValue.IsReadOnly = true;
                ChoosenStationLabel.Text = ChargingResource.Station + ":";
            }
            // The button is disabled and dimmed only when both entries have no text, as on a fresh
            // create page; nothing in this method enables it again.
            if (EntryValue.Text == null && EntryComment.Text == null)
            {
                ButtonNext.IsEnabled = false;
                ButtonNext.Opacity = 0.5;
            }
            // MainDisplayInfo.Width is in pixels, so narrower screens get a shorter animation.
            if (DeviceDisplay.MainDisplayInfo.Width < 800)
            {
                AnimationViewPNC.HeightRequest = 300;
            }
        }
        protected override void OnDisappearing()
        {
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            base.OnDisappearing();
        }
        /// <summary>
        /// Shows the number of active sessions for the current customer on the badge. Exceptions
        /// are sent to App Center instead of escaping, because an exception leaving an async void
        /// handler cannot be caught by the event's caller.
        /// </summary>
        async void App_ChargingSessionsUpdated()
        {
            try
            {

                List<ChargingSessionData> myActiveChargingSessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);
                if (myActiveChargingSessions.Count > 0)
                {
                    GridCircleActiveSessions.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = myActiveChargingSessions.Count.ToString();
                    // Only the first session sets the colour: a reservation start wins over an
                    // idle start, and if neither is set the colour is left unchanged.
                    var chargingSessionData = myActiveChargingSessions.First();
                    ActiveSessionsButtonBadge2.IsVisible = true;
                    if (chargingSessionData.ReservationStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                        return;
                    }

                    if (chargingSessionData.IdleStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                        return;
                    }
                }
                else if (myActiveChargingSessions.Count <= 0)
                {
                    GridCircleActiveSessions.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = myActiveChargingSessions.Count.ToString();
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Edit mode hides the picker and scan button and moves the fields up. Create modes place
        /// the scan button at row 2 and the fields below it, then fill the picker.
        /// </summary>
        void SetStationsPicker()
        {
            if (isEdit)
            {
                StationsPicker.IsVisible = false;
                ButtonScan.IsVisible = false;
                Grid.SetRow(ValueEntryStack, 1);
                Grid.SetRow(EntryCommentStack, 2);
                Grid.SetRow(ButtonNext, 3);
                Grid.SetRowSpan(ButtonNext, 3);
                ButtonNext.Margin = new Thickness(0, 15, 0, 0);
            }
            else
            {
                StationsPicker.IsVisible = true;
                ButtonScan.IsVisible = true;
                EntryValue.Placeholder = "ID";
                Grid.SetRow(ButtonScan, 2);
                Grid.SetRow(ValueEntryStack, 4);
                Grid.SetRow(EntryCommentStack, 5);
                Grid.SetRow(ButtonNext, 6);
                List<Station> AllStations = new List<Station>();
                // The JSON round trip yields separate Station objects, so the distance and display
                // fields set below are written to copies and not to the values in App.AllStations.
                AllStations = JsonConvert.DeserializeObject<List<Station>>(JsonConvert.SerializeObject(App.AllStations.Values));
                foreach (var item in AllStations)
                {
                    item.Distance = DistanceMap.GetDistance(App.CurrentPosition.Value.Latitude, App.CurrentPosition.Value.Longitude, item.Position.Latitude, item.Position.Longitude).ToString();
                    item.DistanceStr = DistanceMap.GetKilometers(item.Distance);
                    item.ImgSource = item.StationStatusImage;
                    item.NameDistanceStr = $"{item.Name} ({item.DistanceStr})";
                }
                // Stations are kept within GpsRange, sorted nearest first, filtered by port brand
                // (Plug&Charge also needs a CCS port), and cut to five. For example, 8 stations in
                // range with 6 matching give the 5 closest.
                AllStations = AllStations?.Where(st => Convert.ToDouble(st.Distance) <= MapManager.GpsRange)?.ToList();
                AllStations = new List<Station>(AllStations.OrderBy(o => Convert.ToDouble(o?.Distance))?.ToList());
                if (isPlugnCharge)
                {
                    AllStations = new List<Station>(AllStations.Where(item => item.Ports.Any(port => (port.PortType == PortTypeEnum.CCS.ToString() && port.Brand == "UGV Chargers"))));
                }
                else
                {
                    AllStations = new List<Station>(AllStations.Where(item => item.Ports.Any(port => port.Brand == "UGV Chargers")));
                }
                AllStations = AllStations.Take(5).ToList();
                // With no match the picker holds a single "no chargers" entry and scanning is
                // disabled, because stations is then empty and no Station could be found for that
                // entry.
                if (AllStations.Count != 0)
                {
                    List<string> Names = new List<string>(AllStations.Select(st => st.NameDistanceStr).ToList());
                    PickerStations.ItemsSource = Names;
                }
                else
                {
                    var List = new List<string>();
                    List.Add(ChargingResource.NoChargersFound);
                    PickerStations.ItemsSource = List;
                    ButtonScan.IsEnabled = false;
                    ButtonScan.Opacity = 0.5;
                }
                stations = AllStations;
                // Selecting index 0 means a scan without touching the picker uses the nearest
                // station.
                PickerStations.SelectedIndex = 0;
                currentStation = stations.Find(item => (object)item.NameDistanceStr == PickerStations.SelectedItem);
            }
            // Runs after either branch, so scan mode always replaces the picker and scan button
            // with the fixed station name passed to the constructor.
            if (isScann)
            {
                ChoosenStation.Text = stationName;
                StationsPicker.IsVisible = false;
                ButtonScan.IsVisible = false;
                ChoosenStationStack.IsVisible = true;
                Grid.SetRow(ValueEntryStack, 2);
                Grid.SetRow(EntryCommentStack, 3);
                Grid.SetRow(ButtonNext, 4);
                Grid.SetRowSpan(ButtonNext, 3);
                ButtonNext.Margin = new Thickness(0, 15, 0, 0);
            }
        }
        /// <summary>
        /// Edit mode passes an empty value when the ID is unchanged and the new ID otherwise, along
        /// with the comment. Create mode goes to the RFID or the Plug&amp;Charge path. Exceptions
        /// thrown before the first await restore the main grid, stop any countdown and show a
        /// toast.
        /// </summary>
        void ButtonNextRfid_Clicked(object sender, EventArgs e)
        {
            try
            {
                var newcomment = EntryComment.Text;
                var newvalue = EntryValue.Text;
                if (isEdit)
                {
                    if (newvalue == editRfid.Value)
                    {
                        UpdateRfid(newcomment, "");
                    }
                    else
                    {
                        UpdateRfid(newcomment, newvalue);
                    }
                }
                else if (!isPlugnCharge)
                {
                    CreateRfid(newvalue, newcomment);
                }
                else if (isPlugnCharge)
                {
                    CreatePlugnCharge(newvalue, newcomment);

                }
            }
            catch (Exception ex)
            {
                LoaderStack.IsVisible = false;
                if (timer != null)
                {
                    StopTimer();
                }
                MainGrid.IsVisible = true;
                Toast.ToastLong(Navigation, ex.Message);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread every second, so only the counter is changed here and the
        /// label update is marshalled to the main thread. For example, 10 shows "00:10" and 9 shows
        /// "00:09".
        /// </summary>
        private void TimerCallback(object state)
        {
            remainingSeconds--;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (remainingSeconds > 9)
                {
                    TimeCharg.Text = string.Format("00:{0}", remainingSeconds);
                }
                else
                {
                    TimeCharg.Text = string.Format("00:0{0}", remainingSeconds);
                }

                // At zero the timer is stopped first. StopTimer writes "00:60", which is then
                // replaced by "Time out".
                if (remainingSeconds <= 0 && timer != null)
                {
                    StopTimer();
                    TimeCharg.Text = "Time out";
                }
            });
        }

        /// <summary>
        /// Setting timer to null is what the null checks elsewhere test, so a second stop after
        /// timeout or completion is skipped.
        /// </summary>
        private void StopTimer()
        {
            timer.Dispose();
            timer = null;
            remainingSeconds = 60;
            TimeCharg.Text = string.Format("00:{0}", remainingSeconds);
        }

        /// <summary>
        /// Shows the loader and starts the countdown (first tick after one second), then asks the
        /// backend to read a card or vehicle ID through the selected station's first port. Success
        /// and failure both restore the same UI state.
        /// </summary>
        async void ButtonScanRfid_Clicked(object sender, EventArgs e)
        {
            try
            {
                LoaderStack.IsVisible = true;
                timer = new System.Threading.Timer(TimerCallback, null, 1000, 1000);
                MainGrid.IsVisible = false;
                // The read type is RFID by default and PnC in Plug&Charge mode.
                string type = RfidType.RFID.ToString();
                if (isPlugnCharge)
                {
                    type = RfidType.PnC.ToString();
                }
                Station station = stations.Find(item => item.NameDistanceStr == PickerStations.SelectedItem.ToString());
                // Quotes, spaces and periods are trimmed from both ends of the response, so
                // "\"ABC123.\"" becomes ABC123.
                string rfid = (await App.DataManager.ReadRFID(station.Ports.First().Id.ToString(), type)).Trim('"', ' ', '.');
                EntryValue.Text = rfid;
                LoaderStack.IsVisible = false;
                if (timer != null)
                {
                    StopTimer();
                }
                MainGrid.IsVisible = true;
            }
            catch (Exception ex)
            {
                LoaderStack.IsVisible = false;
                if (timer != null)
                {
                    StopTimer();
                }
                MainGrid.IsVisible = true;
                await DisplayAlert(ex.Message, null, ChargingResource.ok.ToUpper());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Reuses a deleted card with the same value if there is one: it is undeleted and unblocked
        /// and its comment set, with null stored as empty. Otherwise a new card is created. On
        /// success the customer data is reloaded, App.RFIDs is replaced from it, a toast is shown
        /// and navigation pops back to RfidsCardPage. If the call reports failure the page stays
        /// open.
        /// </summary>
        async void CreateRfid(string value, string comment)
        {
            try
            {
                // Only deleted cards are searched, and the first one whose value matches exactly
                // is taken; active cards with the same value are not checked here.
                RFIDData rFIDData = App.RFIDs.
                    FindAll(item => item.Deleted == true).
                    Find(item => item.Value == value);
                if (rFIDData != null)
                {
                    rFIDData.Deleted = false;
                    rFIDData.Comments = comment ?? string.Empty;
                    rFIDData.Blocked = false;

                    if (await App.RunTaskWithDelay(App.DataManager.UpdateRFID(rFIDData)))
                    {
                        App.CustomerData = await App.RunTaskWithDelay(App.DataManager.GetCustomerData(), Navigation);
                        App.RFIDs = App.CustomerData.RFIDs;
                        Toast.ToastLong(Navigation, MenuResource.CardAdded);
                        await App.PopToPage(typeof(RfidsCardPage));
                    }
                }
                else
                {
                    RFIDData data = new RFIDData();
                    data.Value = value;
                    data.Comments = comment;
                    if (await App.RunTaskWithDelay(App.DataManager.CreateRFID(data)))
                    {
                        App.CustomerData = await App.RunTaskWithDelay(App.DataManager.GetCustomerData(), Navigation);
                        App.RFIDs = App.CustomerData.RFIDs;
                        Toast.ToastLong(Navigation, MenuResource.CardAdded);
                        await App.PopToPage(typeof(RfidsCardPage));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the backend calls are shown as an alert and reported to App Center;
                // the page stays open so the user can retry.
                await DisplayAlert(ex.Message, null, ChargingResource.ok.ToUpper());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}
