/*
 * Shows the customer's push-notification history and a badge for active charging sessions.
 * Pull-to-refresh, clear-all and swipe-to-delete all reload the shared App.Notifications with the
 * same query: the customer id, DateTime.MinValue to one day after now, 50 and "desc". Each then
 * calls RefreshNotifications, which binds the list and stores the first item's SentDate as
 * CountBadge. OnAppearing subscribes to App.ChargingSessionsUpdated and OnDisappearing
 * unsubscribes, so the session badge updates only while the page is shown. Tapping the
 * active-session area opens a single remaining session directly, or otherwise the main menu's
 * sessions list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using LanreDex.Models;
using LanreDex.Res;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views.MAC1.LoginView.MAC1.PersonalInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        /// <summary>
        /// Backing field for IsRefreshing, whose setter raises the change notification so bindings
        /// follow it.
        /// </summary>
        private bool isRefreshing;
        public Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public NotificationsPage()
        {
            InitializeComponent();
            // UpdateNotification is not awaited, so IsRefreshing goes back to false as soon as the
            // load starts, and the list is rebound later when the data arrives.
            ListNotifications.RefreshCommand = new Command(async () =>
            {
                IsRefreshing = true;
                UpdateNotification();
                IsRefreshing = false;
            });
        }

        private async void UpdateNotification()
        {
            // App.CustomerData?.Id passes null when no customer data is loaded.
            App.Notifications = await App.DataManager.GetNotifications(App.CustomerData?.Id, DateTime.MinValue, DateTime.Now.AddDays(1), 50, "desc");

            RefreshNotifications();
        }

        void RefreshNotifications()
        {
            // App.Notifications must not be null here, and an empty list shows the
            // no-notifications label.
            if (App.Notifications.Count == 0)
            {
                LabelNoNotifications.IsVisible = true;
            }            

            ListNotifications.ItemsSource = App.Notifications;
            ListNotifications.BindingContext = App.Notifications;

            // With the "desc" query, this takes SentDate from the first entry returned.
            if (App.Notifications.Count != 0)           
                App.SetProperty("CountBadge", App.Notifications.First().SentDate);
        }



        protected override void OnAppearing()
        {
            // Runs the handler once right away so the badge matches the current sessions before
            // any event fires.
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;

            App_ChargingSessionsUpdated();

            LabelNotification.Text = ChargingResource.Notification;
            LabelNoNotifications.Text = ChargingResource.NoNotifications;
            // Binds whatever App.Notifications already holds, without a new request.
            RefreshNotifications();
            // The page becomes its own BindingContext, so bindings resolve against properties such
            // as IsRefreshing.
            BindingContext = this;
        }

        protected override void OnDisappearing()
        {
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;

            base.OnDisappearing();
        }

        async void App_ChargingSessionsUpdated()
        {
            try
            {
                // Any exception from the request, including a missing customer, is caught below
                // and sent to Crashes.TrackError instead of escaping this async void handler.
                var data = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);
                if (data.Count > 0)
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = data.Count.ToString();

                    var session = data.First();

                    ActiveSessionsButtonBadge2.IsVisible = true;
                    // Only the first session sets the colour, and reservation wins over idle. With
                    // neither date set, the badge keeps whatever colour it had before.
                    if (session.ReservationStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    }
                    else
                    if(session.IdleStartDate !=null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                    }                  
                }
                else if (data.Count <= 0)
                {
                    ActiveSessionLayout.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = data.Count.ToString();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            // Returns without navigating whenever App.IsClickDelayed reports true.
            if (App.IsClickDelayed())
                return;

            await App.PopAsync();
        }

        async void OnSwipedLeft(object sender, EventArgs e)
        {
            if (App.IsClickDelayed())
                return;

            await App.PopAsync();
        }

        async void ButtonTrash_Tapped(object sender, EventArgs e)
        {
            // Only a confirmed dialog goes on, and the list is then fetched from the server again
            // instead of being edited locally.
            if (!await DisplayAlert(null, MenuResource.ClearAll, CarsResources.Yes, CarsResources.No))
                return;

            await App.DataManager.RemoveNotifications(0);
            App.Notifications = await App.DataManager.GetNotifications(App.CustomerData?.Id, DateTime.MinValue, DateTime.Now.AddDays(1), 50, "desc");

            RefreshNotifications();
        }

        async void SwipeItem_Invoked(object sender, EventArgs e)
        {
            // The swiped row's BindingContext is expected to be a PushNotificationHistoryData, and
            // its Id is what gets removed.
            var notificationItem = (sender as SwipeItem).BindingContext as PushNotificationHistoryData;

            await App.DataManager.RemoveNotifications(notificationItem.Id);
            App.Notifications = await App.DataManager.GetNotifications(App.CustomerData?.Id, DateTime.MinValue, DateTime.Now.AddDays(1), 50, "desc");

            RefreshNotifications();
        }

        async void ActiveSessionClicked(object sender, EventArgs e)
        {
            // Matches finished sessions that have an idle tariff but no idle start, so they are
            // not counted as active.
            static bool OnlyHasIdles(ChargingSession ChargingSession)
            {
                return ChargingSession.IdleTariffId != null && ChargingSession.IdleStartDate == null && ChargingSession.Status == ChargingSessionStatusEnum.SessionDone.ToString();
            }

            // The JSON round trip builds new session objects in a new list, so RemoveAll leaves
            // App.ChargingSessions untouched.
            var result = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            result.RemoveAll(OnlyHasIdles);

            // Exactly one remaining session opens its page directly. Zero or several fall through
            // to the main menu's sessions list.
            if (result.Count == 1)
            {
                var session = result.FirstOrDefault();
                ChargingSessionStatusEnum status;
                // A Status that does not parse leaves status at the enum's default value.
                Enum.TryParse(session?.Status, out status);

                // Only ReservationStarted opens the reservation page; SessionStart and every other
                // status open ChargingProcessView.
                switch (status)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(session, false));
                        break;
                    case ChargingSessionStatusEnum.ReservationStarted:
                        await App.PushAsync(new ReservProcessPage(session, true));
                        break;
                    default:
                        await App.PushAsync(new ChargingProcessView(session, false));
                        break;
                }
                return;
            }
            ((MainMenuView)App.MasterCommonPage).CellSessions_Tapped(null, null);
        }
    }
}
