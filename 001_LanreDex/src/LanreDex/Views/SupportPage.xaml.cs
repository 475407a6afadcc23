/*
 * Support screen that shows contact numbers chosen by the customer's country, dials them, opens
 * feedback, goes back, and shows a badge counting active charging sessions. On appearing it
 * subscribes to App.ChargingSessionsUpdated and refreshes the badge at once; on disappearing it
 * unsubscribes. The badge is filled first from a backend query and then from the
 * App.ChargingSessions cache. Tapping the session area opens one session's page directly, or
 * defers to the main menu's session list when there is not exactly one session.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using LanreDex.Helpers;
using Norrivio.Chargers.BackendCommon;
using System.Linq;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using Plugin.Messaging;
using LanreDex.Models;
using BadgeView.Shared;
using Newtonsoft.Json;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter;
using LanreDex.Res;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportPage : ContentPage
    {
        public SupportPage()
        {
            // The named controls used by SetStaticLabels exist only after InitializeComponent has
            // loaded the XAML, so this order is required.
            InitializeComponent();
            SetStaticLabels();
        }

        public void SetStaticLabels()
        {
            // Only SK customers get these number overrides; every other country keeps the texts
            // set in XAML. The SK texts match the numbers the tap handlers dial for SK.
            if (App.CustomerData.Country == CountryEnum.SK.ToString())
            {
                SalesPhone1.Text = "+421 900 00 0001";
                SalesPhone2.Text = "+421 200 00 0002";
                PhoneSupport.Text = "0900 000 003";
            }
            LabelSupportTitle.Text = PersonalDataResource.SupportTitle;
            // The colon is added in code, so these resource strings hold only the bare label text.
            SupportLabel.Text = PersonalDataResource.SupportLabel + ":";
            SalesDepartmentLabel.Text = PersonalDataResource.SalesDepartment + ":";
            FeedBackLabel.Text = MenuResource.LeaveFeedback;
        }

        protected override void OnAppearing()
        {
            // Removing the handler in OnDisappearing keeps a single subscription per visible page;
            // without it, each return to this page would add one more handler and trigger
            // duplicate refreshes.
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            App_ChargingSessionsUpdated();
        }

        protected override void OnDisappearing()
        {
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            base.OnDisappearing();
        }

        /// <summary>
        /// Runs two passes in order: the backend result, then the App.ChargingSessions cache.
        /// Because the cache pass always runs last, its values are the ones left on screen. For
        /// example, if the backend returns 2 sessions and the cache holds 1, the badge ends up
        /// showing "1".
        /// </summary>
        private async void App_ChargingSessionsUpdated()
        {
            try
            {
                List<ChargingSessionData> chargingSessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);
                if (chargingSessions.Count > 0)
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = chargingSessions.Count.ToString();
                    ChargingSessionData chargingsession = chargingSessions.First();
                    ActiveSessionsButtonBadge2.IsVisible = true;
                    // The reservation check comes first, so a session with both dates gets the
                    // reservation color. If neither date is set, the badge keeps whatever color it
                    // already had.
                    if (chargingsession.ReservationStartDate.HasValue)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    }
                    else if (chargingsession.IdleStartDate.HasValue)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                    }
                }
                else if (chargingSessions.Count <= 0)
                {
                    // Count cannot be negative, so this branch covers exactly the empty list.
                    ActiveSessionLayout.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = chargingSessions.Count.ToString();
                }
            }
            catch (Exception ex)
            {
                // A failed query is only reported to Crashes. The cache pass below still runs and
                // sets the badge.
                Crashes.TrackError(ex);
            }
            if (App.ChargingSessions.Count > 0)
            {
                ActiveSessionLayout.IsVisible = true;
                ActiveSessionsButtonBadge2.Text = App.ChargingSessions.Count.ToString();
                ActiveSessionsButtonBadge2.IsVisible = true;
                ChargingSessionData chargingsession = App.ChargingSessions.First();
                if (chargingsession.ReservationStartDate.HasValue)
                {
                    ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                }
                else if (chargingsession.IdleStartDate.HasValue)
                {
                    ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                }
            }
            else if (App.ChargingSessions.Count <= 0)
            {
                ActiveSessionLayout.IsVisible = false;
                ActiveSessionsButtonBadge2.IsVisible = false;
                ActiveSessionsButtonBadge2.Text = App.ChargingSessions.Count.ToString();
            }
        }

        private async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            // The tap is ignored when App.IsClickDelayed(500) returns true. The back button and
            // the left swipe share this guard, and each pops one page.
            if (App.IsClickDelayed(500))
            {
                return;
            }

            await App.PopAsync();
        }

        private async void OnSwipedLeft(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }

            await App.PopAsync();
        }

        private async void LeaveFeedBack_OnClick(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }

            // Pushed rather than replaced, so the feedback page returns here when popped.
            await App.PushAsync(new GiveFeedbackPage(false));
        }

        private void SupportPhoneNumber_Tapped(object sender, EventArgs e)
        {
            // Uses the Xamarin.Essentials PhoneDialer. A null or blank number and a device without
            // a dialer are only written to the console; any other exception is reported to Crashes
            // and the tap does nothing further.
            if (App.CustomerData.Country == CountryEnum.SK.ToString())
            {
                try
                {
                    PhoneDialer.Open("0900 000 003");
                }
                catch (ArgumentNullException)
                {
                    Console.WriteLine("Number was null or white space.");
                }
                catch (FeatureNotSupportedException)
                {
                    Console.WriteLine("Phone Dialer is not supported on this device.");
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
            else
            {
                try
                {
                    PhoneDialer.Open("0 800 000 004");
                }
                catch (ArgumentNullException)
                {
                    Console.WriteLine("Number was null or white space.");
                }
                catch (FeatureNotSupportedException)
                {
                    Console.WriteLine("Phone Dialer is not supported on this device.");
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }

        private void SalesPhoneNumber1_Tapped(object sender, EventArgs e)
        {
            // Follows the same country split and error handling as the support number, using the
            // first sales number.
            if (App.CustomerData.Country == CountryEnum.SK.ToString())
            {
                try
                {
                    PhoneDialer.Open("+421 900 00 0001");
                }
                catch (ArgumentNullException)
                {
                    Console.WriteLine("Number was null or white space.");
                }
                catch (FeatureNotSupportedException)
                {
                    Console.WriteLine("Phone Dialer is not supported on this device.");
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
            else
            {
                try
                {
                    PhoneDialer.Open("+38 (000) 000 00 05");
                }
                catch (ArgumentNullException)
                {
                    Console.WriteLine("Number was null or white space.");
                }
                catch (FeatureNotSupportedException)
                {
                    Console.WriteLine("Phone Dialer is not supported on this device.");
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }

        private void SalesPhoneNumber2_Tapped(object sender, EventArgs e)
        {
            // Unlike the other two numbers, this one uses Plugin.Messaging. When CanMakePhoneCall
            // is false the tap does nothing and shows no message.
            var phoneDialer = CrossMessaging.Current.PhoneDialer;
            if (phoneDialer.CanMakePhoneCall)
            {
                if (App.CustomerData.Country == CountryEnum.SK.ToString())
                {
                    phoneDialer.MakePhoneCall("+421 200 00 0002");
                }
                else
                {
                    phoneDialer.MakePhoneCall("+38 (000) 000 00 06");
                }
            }
        }

        private async void ActiveSessionClicked(object sender, EventArgs e)
        {
            // The JSON round trip turns the cached ChargingSessionData list into a new list of
            // ChargingSession objects. RemoveAll therefore filters this new list and leaves
            // App.ChargingSessions untouched.
            var ses = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            // Drops sessions that are SessionDone, have an idle tariff, and have no idle start
            // date; these are not counted when choosing where to navigate.
            ses.RemoveAll(s => s.IdleTariffId.HasValue && !s.IdleStartDate.HasValue
           && s.Status == ChargingSessionStatusEnum.SessionDone.ToString());
            // For example, a cache with two sessions, one of them done with an idle tariff and no
            // idle start, leaves one session here and opens its page directly. Zero or two or more
            // remaining sessions go to the main menu's sessions handler.
            if (ses.Count == 1)
            {
                var charging = ses.FirstOrDefault();
                // If Status is null or does not parse, session keeps the enum's default value.
                // Unless that default is ReservationStarted, the charging view opens.
                Enum.TryParse(charging?.Status, out ChargingSessionStatusEnum session);
                switch (session)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(charging, false));
                        break;
                    case ChargingSessionStatusEnum.ReservationStarted:
                        // Only ReservationStarted opens the reservation page. SessionStart and
                        // every other status open ChargingProcessView with the same arguments.
                        await App.PushAsync(new ReservProcessPage(charging, true));
                        break;
                    default:
                        await App.PushAsync(new ChargingProcessView(charging, false));
                        break;
                }
            }
            else
            {
                ((MainMenuView)App.MasterCommonPage).CellSessions_Tapped(null, null);
                return;
            }
        }
    }
}
