/*
 * Shows the signed-in customer's profile hub: account balances, a badge for active charging
 * sessions, a bell badge for unread notifications, and tap targets that push the related pages.
 * OnAppearing builds the view from shared App state: it binds a copy of the customer data, fills
 * the localized labels, picks the menu variant by country, and starts the async session and
 * notification lookups. The page stays in sync through two App events. PropertyChanged refreshes
 * the balances, and ChargingSessionsUpdated refreshes the session badge while the page is visible.
 * Pull-to-refresh reloads the customer data from the backend and rebinds the account views.
 */
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using LanreDex.Views.MAC1.LoginView.MAC1.PersonalInfo;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalInfoPage : ContentCommonPage
    {
        public PersonalInfoPage()
        {
			InitializeComponent();

            // Subscribed in the constructor rather than in OnAppearing, so account changes raised
            // by App update the balance views for the life of the page object, not just while it
            // is shown.
            App.PropertyChanged += App_PropertyChanged;
        }

        public System.Reflection.Assembly SvgAssembly
        {
            get
            {
                // Resolves the assembly that holds the App type and exposes it as a bindable
                // property.
                return typeof(LanreDex.App).GetTypeInfo().Assembly;
            }
        }

        /// <summary>
        /// Called on every appearance, so the texts follow the current resource language. The
        /// labels ending in Sk belong to the alternate menu stack and mirror the texts of the
        /// standard stack.
        /// </summary>
        public void SetStaticLabels()
        {
           
            LabelMainScore.Text = PersonalDataResource.Main + ":";
            LabelBonusScore.Text = PersonalDataResource.Bonus + ":";
            RfidsLabel.Text = MenuResource.RfidsCards + " / Plug&Charge";
            LabelProfile.Text = PersonalDataResource.Profile;
            LabelScore.Text = PersonalDataResource.Balance;
            LabelRefillScore.Text = PersonalDataResource.TopUp;
            LabelPaymentHistory.Text = PersonalDataResource.PaymentArchive;
            LabelMyCards.Text = PersonalDataResource.MyCards;
            LabelMyElectricCars.Text = PersonalDataResource.MyElectricCars;
            LabelPersonalInfo.Text = PersonalDataResource.PersonalInformation;

            LabelRefillScoreSk.Text = PersonalDataResource.TopUp;
            LabelPaymentHistorySk.Text = PersonalDataResource.PaymentArchive;
            LabelMyElectricCarsSk.Text = PersonalDataResource.MyElectricCars;
            LabelPersonalInfoSk.Text = PersonalDataResource.PersonalInformation;
            LabelId.Text = "Id: " + App.CustomerData.Id.ToString();
        }

        protected override void OnAppearing()
        {
            // Subscribes, then calls the handler once at once, so the badge shows the current
            // state without waiting for the next update event.
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            App_ChargingSessionsUpdated();
            BindingContext = null;
            BindingContext = this;
            App.MasterCommonPage.SetActiveMenuItem(0);

            // The JSON round trip builds a separate Customer instance. The page's bindings
            // therefore point at their own object, not at the shared App.CustomerData.
            BindingContext = JsonConvert.DeserializeObject<Customer>(JsonConvert.SerializeObject(App.CustomerData));
            MainAccc.BindingContext = App.MainAcc;
            MainAcccCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
            BonusAccc.BindingContext = App.BonusAcc;
            BonusAcccCur.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);

            // On Android displays narrower than 800 in MainDisplayInfo units, the margins are
            // adjusted to shift the current-car and Id labels.
            if (DeviceDisplay.MainDisplayInfo.Width < 800 && Device.RuntimePlatform == "Android")
            {
                LabelCurrCar.Margin = new Thickness(0, 0, 0, 25);
                LabelId.Margin = new Thickness(0, 0, 25, -12);
            }

            // Customers whose Country equals the SK enum name get the alternate menu stack. All
            // other customers get the standard one, and exactly one stack is visible.
            if (App.CustomerData.Country == CountryEnum.SK.ToString())
            {
                MenuStackSk.IsVisible = true;
                MenuStack.IsVisible = false;
            }
            else
            {
                MenuStackSk.IsVisible = false;
                MenuStack.IsVisible = true;
            }

            SetStaticLabels();

            SetBadge();        
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing here pairs with the subscription in OnAppearing. While the page is
            // hidden, session updates no longer touch its views, and each appearance adds only one
            // handler.
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
			base.OnDisappearing();
        }

        /// <summary>
        /// Runs as async void from an event, so any failure from the data manager or the views is
        /// caught and reported to Crashes instead of escaping.
        /// </summary>
        private async void App_ChargingSessionsUpdated()
        {
            try
            {
                List<ChargingSessionData> sessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);
                if (sessions.Count > 0)
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = sessions.Count.ToString();

                    // Only the first session decides the badge color: one color when it has a
                    // reservation start, another when it is idling. If neither date is set, the
                    // color stays as it was.
                    ChargingSessionData curr_session = sessions.First();
                    ActiveSessionsButtonBadge2.IsVisible = true;
                    if (curr_session.ReservationStartDate.HasValue)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    }
                    else if (curr_session.IdleStartDate.HasValue)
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

        private async void SetBadge()
        {
            try
            {
                // Fetches at most 50 notifications, from DateTime.MinValue up to one day past now,
                // and stores them on App for other pages.
                App.Notifications = await App.DataManager.GetNotifications(App.CustomerData?.Id, DateTime.MinValue, DateTime.Now.AddDays(1), 50);
                List<Notifications> newNotifications = new List<Notifications>();
                if (App.Notifications.Count != 0)
                {
                    // The stored "CountBadge" date marks the last notification already counted. If
                    // no value is stored, the first notification's SentDate is used as the
                    // default.
                    DateTime? dateLastNotification = App.GetProperty("CountBadge", App.Notifications.First().SentDate);
                    // Only dates strictly later count as new. For example, with a stored 10:00 and
                    // notifications sent at 11:00 and 09:00, the badge shows 1.
                    newNotifications = App.Notifications.FindAll(item => item.SentDate > dateLastNotification);
                }

                if (newNotifications.Count == 0)
                {
                    BadgeBell.IsVisible = false;
                    return;
                }

                BadgeBell.IsVisible = true;
                BadgeBell.Text = newNotifications.Count.ToString();
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                Crashes.TrackError(ex);   
            }
        }

        protected override bool OnBackButtonPressed()
        {
            App.OpenMainMenu();

			// Returning true consumes the hardware back press, so the main menu opens instead of
			// the page being popped.
			return true;
        }

        void App_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Accounts")
            {
                MainAccc.BindingContext = App.MainAcc;
                MainAcccCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
                BonusAccc.BindingContext = App.BonusAcc;
                BonusAcccCur.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
            }
        }

        async void PaymentArchive_Clicked(object sender, EventArgs e)
        {
            // IsClickDelayed ignores taps that come too soon after a previous one, so a double tap
            // does not push the same page twice. Every navigation handler below uses the same
            // guard.
            if (App.IsClickDelayed())
                return;

            await App.PushAsync(new PaymentArchivePage());
        }

        void ButtonBack_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed())
                return;

            OnBackButtonPressed();
        }

        private async void TapMyCards_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed())
                return;

            // Opens the cards page only when the data manager reports a signed-in user. Otherwise
            // the tap does nothing.
            if (App.DataManager.IsLoggedIn)
            {
                await App.PushAsync(new CardsPage());
            }
        }

        private async void TapRefillPage_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed())
                return;

            await App.PushAsync(new RefillPage(false));
        }

        private async void TapInfo_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed())
                return;

            await App.PushAsync(new PersonalDataPage());
        }

        private async void TapMyCars_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed())
                return;

            await App.PushAsync(new CarsPage());
        }

        private async void TapMyRfids_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed())
                return;

            await App.PushAsync(new LanreDex.Views.MAC1.LoginView.MAC1.PersonalInfo.RfidsCardPage());
        }

        private async void SupportInfo_Clicked(object sender, EventArgs e)
        {
            if (App.IsClickDelayed())
                return;

            await App.PushAsync(new SupportPage());
        }

        private async void refreshView_Refreshing(object sender, EventArgs e)
        {
            try
            {
                // The refresh uses a longer 3000 delay window than the default, so repeated pull
                // gestures within that window are ignored.
                if (App.IsClickDelayed(3000))
                    return;

                // A null result leaves App.CustomerData unchanged. The accounts are rebound only
                // when the new data carries an Accounts collection.
                CustomerData customer = await App.DataManager.GetCustomerDataLongPolling(App.CustomerData.Id, "first");

                if (customer != null)
                {
                    App.CustomerData = customer;
                    if (App.CustomerData?.Accounts != null)
                    {
                        MainAccc.BindingContext = App.MainAcc;
                        MainAcccCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
                        BonusAccc.BindingContext = App.BonusAcc;
                        BonusAcccCur.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
                    }
                }

                // Stops the refresh spinner once the reload completes, whether or not new customer
                // data arrived.
                refreshView.CancelAnimations();
                refreshView.IsRefreshing = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return;
            }
        }

        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Any scroll clears the refreshing state, so the spinner does not stay visible after
            // the user moves the content.
            refreshView.IsRefreshing = false;
        }

        private async void Bell_Tapped(object sender, EventArgs e)
        {
            await App.PushAsync(new NotificationsPage());
        }

        private async void ActiveSessionClicked(object sender, EventArgs e)
        {
            // Works on a JSON copy of App.ChargingSessions, so RemoveAll does not alter the shared
            // session list.
            List<ChargingSession> _activeSessions = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            // Drops finished sessions that have an idle tariff but never entered idle time, so
            // they do not count as active.
            _activeSessions.RemoveAll(s => s.IdleTariffId.HasValue && !s.IdleStartDate.HasValue && s.Status == ChargingSessionStatusEnum.SessionDone.ToString());
            // With exactly one remaining session, its page opens directly. With zero or several,
            // the main menu's sessions list opens instead.
            if (_activeSessions.Count == 1)
            {
                ChargingSessionData sessionData = _activeSessions.FirstOrDefault();
                ChargingSessionStatusEnum status;
                // If the status text does not parse, status keeps the enum's zero value and the
                // switch routes on that value.
                System.Enum.TryParse(sessionData?.Status, out status);
                switch (status)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(sessionData, false));
                        break;
                    case ChargingSessionStatusEnum.ReservationStarted:
                        // Only a started reservation opens the reservation page. Every other
                        // status, including SessionStart, opens the charging process view.
                        await App.PushAsync(new ReservProcessPage(sessionData, true));
                        break;
                    default:
                        await App.PushAsync(new ChargingProcessView(sessionData, false));
                        break;
                }
            }
            else
            {
                ((MainMenuView)App.MasterCommonPage).CellSessions_Tapped(null, null);
            }
        }
    }
}
