/*
 * Drives the page where the user sets up a charging session or a port reservation. SetStaticLabels
 * fills the texts and the first mode state. CreateCarouselView and CreatePayCard build the payment
 * carousel from ListPayOption into CardsInfo. OnAppearing subscribes to App events, refreshes the
 * active-session badge, and rebuilds the car picker or the carousel when flags ask for it;
 * OnDisappearing undoes the subscriptions. ButtonNext_Clicked leads to StartCharging;
 * OnSuccessPayment and RedirectTo3dSecure handle the authorizer's callbacks.
 * EntryMinutes_Unfocused turns the typed hours and minutes into curH/curM and enforces the
 * reservation and charging time limits before SetCost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BadgeView.Shared;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    public partial class ChargingModeView : ContentPage
    {
        /// <summary>
        /// Links the FramePayment carousel to its indicator and to CardsInfo, then tunes the peek
        /// inset by the screen width in pixels. The width checks run in order, so a later match
        /// overrides an earlier one. Width 1300 keeps 80. Width 1200 gets 70. Width 1125 matches
        /// &lt;1290, &lt;1126 and ==1125 and ends at 60. Width 750 gets 60 plus the narrow-screen
        /// margins and pay row height. SK customers always end with no peek and no swipe.
        /// </summary>
        private void CreateCarouselView()
        {
            FramePayment.IndicatorView = indicatorView;
            FramePayment.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            FramePayment.VerticalOptions = LayoutOptions.FillAndExpand;
            FramePayment.HorizontalOptions = LayoutOptions.FillAndExpand;
            FramePayment.Margin = new Thickness(0);
            // The handler is added on each call, and SetCarousel calls this method every time the
            // carousel is rebuilt.
            FramePayment.CurrentItemChanged += FramePayment_CurrentItemChanged;
            FramePayment.ItemsSource = CardsInfo;
            FramePayment.PeekAreaInsets = 80;
            FramePayment.IsScrollAnimated = true;
            FramePayment.IsVisible = true;
            indicatorView.IsVisible = true;

            // Xamarin.Essentials reports Width in physical pixels, not device-independent units,
            // so the thresholds below compare pixels.
            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            double width = mainDisplayInfo.Width;

            if (width < 1290) 
            {
                FramePayment.PeekAreaInsets = 70;
                indicatorView.Margin = new Thickness(0,0,0, 0);
            }

            if (width < 1126)
            {
                FramePayment.PeekAreaInsets = 70;
            }

            if (width == 1125)
            {
                FramePayment.PeekAreaInsets = 60;
            }

            if (width < 1100)
            {
                FramePayment.PeekAreaInsets = 60;
            }

            if (width < 800)
            {
                GridInfoKwt.Margin = new Thickness(0, 0, 25, 0);
                gridPay.Height = new GridLength(0.7, GridUnitType.Star);
                FramePayment.PeekAreaInsets = 60;
                indicatorView.Margin = new Thickness(0,0,0, 0);
            }

            // Only a 1242×2208 pixel display gets the shorter 0.7-star pay row at this width.
            // Widths under 800 already got it above.
            if (width == 1242)
            {
                if (DeviceDisplay.MainDisplayInfo.Height == 2208) 
                {
                    gridPay.Height = new GridLength(0.7, GridUnitType.Star);
                }
            }

            // Runs last on purpose, so the SK rule wins over every width-based inset set above.
            if (App.CustomerData.Country == CountryEnum.SK.ToString())
            {
                FramePayment.PeekAreaInsets = 0;
                FramePayment.IsSwipeEnabled = false;
            }
        }

        /// <summary>
        /// Sets the localized texts, the port summary, the font sizes for the screen size, and the
        /// starting mode look. Full charge is shown as selected, and EntryKW is prefilled from the
        /// chosen car. The mode button borders are then colored by the theme in effect.
        /// </summary>
        public void SetStaticLabels()
        {
            StackCost.Text = $"💸 {ChargingResource.Total}:";
            LabelCarInfo.Text = $"{ChargingResource.ElectricСar}:";

            LabelPayment.Text = $"{MenuResource.ChooseText} {ChargingResource.PaymentMethod.ToLower()}:";
            ButtonNext.Text = $"{ChargingResource.Start}";

            //КНОПКИ ВЫБОРА РЕЖИМА
            TimeChargers.Text = $"{ChargingResource.Time}";
            KWChargers.Text = $"{ChargingResource.kWh}";
            FreeChargers.Text = $"{ChargingResource.FullCharg}";

            if (isReserv)
            {
                LabelCharging.Text = $"{ChargingResource.Reserve}"; 
            }
            else
            {
                LabelCharging.Text = $"{ChargingResource.Charging}"; 
            }

            StackTariff.Text = $"💸 {ChargingResource.Tariff}:";

            LabelKWH.Text = ChargingResource.kWh;

            LabelHH.Text = ChargingResource.hh;
            LabelMin.Text = ChargingResource.mm;

            StationNmae.Text = stationName;

            // Gives text such as "port name - translated type - max power kW". It replaces the
            // Reserve/Charging text set just above.
            LabelCharging.Text = $"{selectedPort.Name} - {ReplaceConverter.GetTranslationPortType(selectedPort.PortType)} - {selectedPort.MaxPower}{ChargingResource.kW}";


            FindLastSession();

            repeatSessionButton.IsVisible = false;

            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            double width = mainDisplayInfo.Width;
            string name = DeviceInfo.Name;

            // Narrower screens get smaller fonts and shorter mode buttons. The Android branch adds
            // its own margins on top of the <800 changes.
            if (width < 1260)
            {
                LabelCharging.FontSize = 18;
            }

            if (width < 800)
            {
                FreeChargers.HeightRequest = 40;
                KWChargers.HeightRequest = 40;

                PickerChangeCar.FontSize = 14;
            }

            if (width < 800 && Device.RuntimePlatform == Device.Android)
            {
                EntryHours.Margin = new Thickness(0);
                LabelSelectReserv.Margin = new Thickness(0, 0, 0, 40);
                GridInfoKwt.Margin = new Thickness(0, 0, 25, 13);
            }


            // Starting visual state: the full-charge button is highlighted with border 2 and
            // opacity 1. The time and kWh buttons are dimmed to 0.7 with no border, and the time
            // grid is hidden.
            GridInfoTime.IsVisible = false;
            KWChargers.BorderWidth = 0;
            FreeChargers.BorderWidth = 2;
            TimeChargers.BorderWidth = 0;
            KWChargers.Opacity = 0.7;
            FreeChargers.Opacity = 1;
            TimeChargers.Opacity = 0.7;

            // Picker index 0 is the "not selected" entry, so car N in CustomerData.Cars sits at
            // picker index N+1. Index 0 gives no car.
            CarData item = PickerChangeCar.SelectedIndex != 0 ? App.CustomerData.Cars[PickerChangeCar.SelectedIndex - 1] : null;

            if (item != null)
            {
                // The kWh value is the capacity rounded up and capped at 100. For example, 62.3
                // gives "63" and 120 gives "100". With no car it is "100".
                if (item.BatteryCapacity <= 100)
                {
                    EntryKW.Text = Math.Ceiling((double) item.BatteryCapacity).ToString();
                }
                else
                {
                    EntryKW.Text = "100";
                }
            }
            else
            {
                EntryKW.Text = "100";
            }

            // Works out the theme in effect. SystemTheme also stores "Theme" as SystemTheme, then
            // maps the OS dark theme and an unspecified theme to Black and the light theme to
            // White.
            SettingsView.Theme currTheme = SettingsView.CurrTheme;


            if (SettingsView.CurrTheme == SettingsView.Theme.SystemTheme)
            {
                App.SetProperty("Theme", SettingsView.Theme.SystemTheme);
                App.currTheme = SettingsView.Theme.SystemTheme.ToString();

                if (Application.Current.RequestedTheme == OSAppTheme.Dark)
                {
                    currTheme = SettingsView.Theme.Black;
                }
                else if (Application.Current.RequestedTheme == OSAppTheme.Light)
                {
                    currTheme = SettingsView.Theme.White;
                }
                else
                {
                    currTheme = SettingsView.Theme.Black;
                }
            }
            // White gives light grey borders. Any other theme, including the mapped system dark,
            // gives the dark border color.
            if (currTheme == SettingsView.Theme.White)
            {
                KWChargers.BorderColor = Color.FromHex("#e4e4e4");
                FreeChargers.BorderColor = Color.FromHex("#e4e4e4");
                TimeChargers.BorderColor = Color.FromHex("#e4e4e4");
            }
            else
            {
                KWChargers.BorderColor = Color.FromHex("#262F3D");
                FreeChargers.BorderColor = Color.FromHex("#262F3D");
                TimeChargers.BorderColor = Color.FromHex("#262F3D");
            }
        }

        /// <summary>
        /// Async void override. Every exception is caught here and reported to App Center, because
        /// nothing awaits this method to see it.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                //Получать актуальное кол-во активных при запуске, циклом обновляя.
                App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;

                // Called once right away, so the badge shows the current sessions without waiting
                // for the next ChargingSessionsUpdated event.
                App_ChargingSessionsUpdated();

                App.PropertyChanged += App_PropertyChanged;

                // Only the exact stored string "false" turns off the info popup. Any other value
                // leaves isNeedToShowModal as it is.
                var val = Preferences.Get("IsShow", "default");
                if (val == "false")
                {
                    isNeedToShowModal = false;
                }

                IndicatorPrice.Color = (Color)Application.Current.Resources["mainTextColor"];

                if (isNeedToShowModal)
                {
                    await Navigation.PushPopupAsync(new InfoCharge(ChargingMode.OpenCharge, true, RfidType.Undefined, false));
                }

                // The picker is rebuilt only when flagged, and the flag is cleared first, so later
                // appearances reuse the current items.
                if (isNeedUpdateCars)
                {
                    isNeedUpdateCars = false;
                    PickerChangeCar.Items.Clear();
                    long? mainCarId = App.CustomerData.DefaultCarId;

                    // A JSON round trip turns the CustomerData.Cars entries into Car objects by
                    // matching property names.
                    List<Car> cars = JsonConvert.DeserializeObject<List<Car>>(
                        JsonConvert.SerializeObject(
                            App.CustomerData.Cars));

                    // Final picker layout: index 0 is "not selected", then one entry per car in
                    // list order, then a last "add car" entry.
                    PickerChangeCar.Items.Add(ChargingResource.ElectricCarNotSelected);

                    foreach (Car car in cars)
                    {
                        PickerChangeCar.Items.Add(
                            car.BrandAndModelAndYear + " | " + car.BatteryCapacity + " " +
                            ChargingResource.kWh);
                    }

                    PickerChangeCar.Items.Add(CarsResources.AddElectricCar);

                    // The default car is looked up by Id in the same list that filled the picker,
                    // so index+1 points at its entry. If no car matches, "not selected" is chosen.
                    int index = App.CustomerData.Cars.FindIndex(car =>
                        car.Id == mainCarId);

                    if (index != -1)
                    {
                        PickerChangeCar.SelectedIndex = index + 1;
                    }
                    else
                    {
                        PickerChangeCar.SelectedIndex = 0;
                    }
                }

                // With the app-wide flag set, the carousel is rebuilt from ListPayOption and the
                // flag is cleared. Otherwise only SetMainAccount runs.
                if (App.isNeedUpdateCard)
                {
                    SetCarousel();
                    App.isNeedUpdateCard = false;
                }
                else
                {
                    SetMainAccount();
                }

                SetPaymentIndex();

                // A missing "card" preference or the value "true" returns early, so the
                // single-option check below is skipped.
                string val1 = Preferences.Get("card", "default");

                if (val1 == "default" || val1 == "true")
                {
                    return; 
                }

                // With fewer than two payment options there is nothing to swipe to, so swiping and
                // peeking are turned off.
                if (ListPayOption.Count < 2)
                {
                    FramePayment.IsSwipeEnabled = false;
                    FramePayment.PeekAreaInsets = 0;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Event handler that asks the data manager for the customer's active sessions. With at
        /// least one session it shows the layout and a badge with the count. The first session sets
        /// the badge color: purple if it has a reservation start, yellow if it has an idle start,
        /// and unchanged otherwise. With none it hides both. Failures are only reported.
        /// </summary>
        private async void App_ChargingSessionsUpdated()
        {
            try
            {
                List<ChargingSessionData> allSessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);

                if (allSessions.Count > 0) 
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = allSessions.Count.ToString();

                    ChargingSessionData session = allSessions.First();
                    ActiveSessionsButtonBadge2.IsVisible = true;

                    if (session.ReservationStartDate.HasValue)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    }
                    else if (session.IdleStartDate.HasValue)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                    }
                } 
                else if (allSessions.Count <= 0)
                {
                    ActiveSessionLayout.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = allSessions.Count.ToString();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Clears CardsInfo first so options are not doubled, then adds one carousel entry per
        /// PayOption in order, then configures the carousel.
        /// </summary>
        private void SetCarousel()
        {
            try
            {
                CardsInfo.Clear();

                foreach (PayOption payItem in ListPayOption)
                {
                    CreatePayCard(payItem); 
                }
                CreateCarouselView();
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
                Console.WriteLine("Error :" + exception.Message);
            }
        }

        /// <summary>
        /// Turns one PayOption into a carousel entry. There are three cases: a Card (logo from app
        /// resources keyed by CardType), a bonus balance or account (currency sign and no logo),
        /// and any other option (logo keyed by the option's string form).
        /// </summary>
        private void CreatePayCard(PayOption payItem)
        {
            char euro = '€';
            char grivna = '₴';

            try
            {
                // Matches only the exact Card type. Any other Option value is cast to OptionType.
                // A value that is not an OptionType throws, the catch reports it, and no entry is
                // added.
                if (payItem.Option.GetType() == typeof(Card))
                {
                    Card item = (Card)payItem.Option;
                    // The "add another card" pseudo-card shows its AboutCard text and an empty
                    // number. A real card shows the generic bank-card label and its masked number.
                    CardsInfo.Add(new CardsModelCarousel
                    {
                        AboutCard = item.SecureCardNumber == MapResource.AddAnotherCard
                            ? item.AboutCard
                            : BankCardsResource.BankCard,
                        SecureCardNumber = item.SecureCardNumber == MapResource.AddAnotherCard
                            ? string.Empty
                            : item.SecureCardNumber,
                        SvgSourceImage = (string)Application.Current.Resources[item.CardType],
                        IsVisibleDescription = false,
                        IsVisibleDescriptionNumber = true,

                        IsVisibleSvg = true,
                        CardDescription = item.SecureCardNumber,
                    });
                }
                else if ((OptionType)payItem.Option == OptionType.BonusBalance ||
                         (OptionType)payItem.Option == OptionType.BonusAccount)
                {
                    // The balance shows a euro sign for SK customers and a hryvnia sign for all
                    // other countries, followed by the OptionDescription text.
                    CardsInfo.Add(new CardsModelCarousel
                    {
                        AboutCard = payItem.OptionName,
                        SecureCardNumber = App.CustomerData.Country == CountryEnum.SK.ToString()
                            ? euro + " " + payItem.OptionDescription
                            : grivna + " " + payItem.OptionDescription,
                        SvgSourceImage = string.Empty,
                        IsVisibleDescription = true,
                        IsVisibleSvg = false
                    });
                }
                else
                {
                    CardsInfo.Add(new CardsModelCarousel
                    {
                        AboutCard = payItem.OptionName,
                        SecureCardNumber = payItem.OptionDescription,
                        SvgSourceImage = (string)Application.Current.Resources[payItem.Option.ToString()],
                        IsVisibleDescription = false,
                        IsVisibleSvg = true
                    });
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
                Console.WriteLine("Error :" + exception.Message);
            }
        }

        /// <summary>
        /// When the page was opened from a reservation, Back goes to the main menu with a fresh
        /// MapPage and returns true to consume the press. Otherwise the default back handling runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (isFromReserv)
            {
                App.PopToMainMenuPage(new MapPage(null, false, null)).Forget();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the same two handlers OnAppearing added, so they do not pile up over repeated
        /// appearances. The null-conditional call covers the case where no port update token was
        /// created.
        /// </summary>
        protected override void OnDisappearing()
        {
            App.PropertyChanged -= App_PropertyChanged;
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;

            this.cancelUpdatePortData?.Cancel();

            base.OnDisappearing();
        }

        /// <summary>
        /// While cancelIng a reservation to start charging is pending, the user must confirm first;
        /// answering No does nothing.
        /// </summary>
        private async void ButtonNext_Clicked(object sender, EventArgs e)
        {
            if (isCancelReservAndStartCharging)
            {
                bool answer = await DisplayAlert(ChargingResource.ConfirmAction, ChargingResource.EndReservAndStartCharging, ChargingResource.Yes,
                    ChargingResource.No);

                if (answer)
                {
                    await StartCharging();
                }
            }
            else
            {
                await StartCharging();
            }
        }

        /// <summary>
        /// Callback for a successful payment. It unsubscribes itself so later payments do not
        /// re-enter here. It waits for the backend session through RunTaskWithDelay with 15000, and
        /// adds the session to App.ChargingSessions only if its Id is not there yet. It then starts
        /// a background subscription and opens the reservation or charging progress page.
        /// </summary>
        private async void OnSuccessPayment(long sessionId)
        {
            Console.WriteLine($"sessionId{sessionId}");
            // need remove subscribe after success payment
            applePayAuthorizer.PaymentHandler -= OnSuccessPayment;

            // await for backend return data about session
            ChargingSessionData chargingSession = await App.RunTaskWithDelay(App.DataManager.GetChargingSession(sessionId), null, 15000);
            Console.WriteLine($"chargingSession:{chargingSession}");

            // ToList takes a snapshot of the queue so the Id search does not walk the live queue.
            // For example, a session already queued by another path is not added twice.
            if (App.ChargingSessions.ToList().FindIndex(s => s.Id == chargingSession.Id) == -1)
            {
                App.ChargingSessions.Enqueue(chargingSession);
            }

            // subscribe after succes create session
            Task.Run(async () => await App.SubscribeChargingSessionById(chargingSession.Id)).Forget();

            if (isReserv)
            {
                await App.PushAsync(new ReservProcessPage(chargingSession, false));
            }
            else
            {
                await App.PushAsync(new ChargingProcessView(chargingSession, false)); 
            }
        }

        /// <summary>
        /// One-shot 3-D Secure handler that unsubscribes first, then opens the URL outside the app.
        /// A malformed URL makes the Uri constructor throw, and the catch reports it.
        /// </summary>
        private void RedirectTo3dSecure(string redirectTo)
        {
            applePayAuthorizer.RedirectTo -= RedirectTo3dSecure;
            try
            {
                Device.OpenUri(new Uri(redirectTo));
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
                Console.WriteLine("Error :" + exception.Message);
            }
        }

        /// <summary>
        /// Only changes the form when not reserving. The kWh stack shows for both open charge and
        /// kilowatt modes; the second assignment replaces the first.
        /// </summary>
        private void ChargeModeChanged()
        {
            if (!isReserv)
            {
                CarData item = PickerChangeCar.SelectedIndex != 0 ? App.CustomerData.Cars[PickerChangeCar.SelectedIndex - 1] : null;

                StackKWCharging.IsVisible = chargingMode == ChargingMode.Kilowatt;
                StackTimeCharging.IsVisible = chargingMode == ChargingMode.Minute;

                StackKWCharging.IsVisible = chargingMode == ChargingMode.OpenCharge ||
                                            chargingMode == ChargingMode.Kilowatt;

                // Open charge prefills the rounded-up car capacity, capped at 100. For example,
                // 74.2 gives "75". Unknown mode shows "000", and every other mode shows "100".
                if (chargingMode == ChargingMode.OpenCharge)
                {
                    if (item != null)
                    {
                        if ((Math.Ceiling((double)item.BatteryCapacity)) <= 100)
                        {
                            EntryKW.Text = Math.Ceiling((double) item.BatteryCapacity).ToString();
                        }
                        else
                        {
                            EntryKW.Text = "100";
                        }
                    }
                    else
                    {
                        EntryKW.Text = "100";
                    }
                }
                else if (chargingMode == ChargingMode.Unknown)
                {
                    EntryKW.Text = "000";
                }
                else
                {
                    EntryKW.Text = "100";
                }
            }
        }

        /// <summary>
        /// Reads the minutes and hours fields into curM/curH, carries 60 minutes into the hour,
        /// then checks the total against the limits before recalculating the cost. Text that is not
        /// a number makes Convert throw, and the catch reports it.
        /// </summary>
        private void EntryMinutes_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                var time = EntryMinutes.Text;
                var placeholderH = isReserv ? "00" : "00";
                // An empty minutes field falls back to 5 minutes when reserving and 0 when
                // charging.
                var placeholderM = isReserv ? 5 : 0;

                if (time == string.Empty)
                {
                    EntryMinutes.Placeholder = placeholderH;
                    curM = placeholderM;
                    SetCost();
                    return;
                }

                curM = Convert.ToInt32(time);

                if (EntryHours.Text == string.Empty)
                {
                    curH = 0;
                }
                else
                {
                    curH = Convert.ToInt32(EntryHours.Text);
                }


                // For example, hours "1" and minutes "75" become curH 2 and curM 15, and the
                // fields show "02" and "15". Only one hour is carried per call.
                if (curM > 59)
                {
                    curH++;
                    EntryMinutes.Placeholder = placeholderH;
                    curM = curM - 60;

                    if (curM < 10)
                    {
                        EntryMinutes.Text = "0" + Convert.ToString(curM);
                    }
                    else
                    {
                        EntryMinutes.Text = Convert.ToString(curM);
                    }

                    EntryHours.Text = "0" + Convert.ToString(curH);
                }

                if (curM < 0)
                {
                    EntryMinutes.Text = string.Empty;
                    Toast.ToastShort(Navigation, ChargingResource.IncorrectTime);
                    EntryMinutes.Placeholder = placeholderH;
                    curM = placeholderM;
                }
                else if ( ( curM + curH * 60 ) > 60 && isReserv)
                {
                    EntryMinutes.Text = string.Empty;
                    EntryHours.Text = string.Empty;
                    Toast.ToastShort(Navigation, ChargingResource.CannotReservePort);
                    EntryMinutes.Placeholder = placeholderH;
                    curM = placeholderM;
                    curH = 0;
                }
                else if ((curM + curH * 60) > 600)
                {
                    EntryMinutes.Text = string.Empty;
                    EntryHours.Text = string.Empty;
                    Toast.ToastShort(Navigation, ChargingResource.Charge10Hours);
                    EntryMinutes.Placeholder = placeholderH;
                    curM = placeholderM;
                    curH = 0;
                }
                else if (Convert.ToInt32(time) < 10 && Convert.ToInt32(time) >= 0)
                {
                    if (EntryMinutes.Text.Length == 1)
                    {
                        EntryMinutes.Text = "0" + time;
                    }

                    SetCost();
                }
                else
                {
                    SetCost();
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
                Console.WriteLine(exception.Message);
            }
        }

        /// <summary>
        /// Returns the part after the first colon, so "01:30" gives "30". Input with no colon gives
        /// an empty string. A null input throws on Split.
        /// </summary>
        private string ParseMinuteString(string sessionTime)
        {
            string[] words = sessionTime.Split(':');

            if (words.Length > 1)
            {
                return words[1];
            }

            return string.Empty;
        }

        /// <summary>
        /// Split always returns at least one element, so the first part is returned. For example,
        /// "01:30" gives "01" and "45" gives "45".
        /// </summary>
        private string ParseHoursString(string sessionTime)
        {
            string[] words = sessionTime.Split(':');

            if (words[0] != null)
            {
                return words[0];
            }

            return string.Empty;
        }
    }
}
