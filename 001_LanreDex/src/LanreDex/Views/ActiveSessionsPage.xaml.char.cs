/*
 * Shows the signed-in customer's active charging sessions in a list and keeps that list in step
 * with the app-wide ChargingSessions queue. On appearing, the page subscribes to
 * ChargingSessionsUpdated and runs RefreshData. Each later update is marshalled to the main thread
 * and runs RefreshData again. RefreshData loads sessions from the backend only when the queue is
 * empty, keeps a private list of tracked sessions in line with the queue, and binds a filtered
 * copy to the ListView. Tapping a row opens a detail page chosen by the session's status.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static LanreDex.App;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActiveSessionsPage : ContentCommonPage
    {
        /// <summary>
        /// Holds the first session left after the last refresh's filtering; it is not cleared when
        /// the list becomes empty.
        /// </summary>
        ChargingSessionData updatedSessiondata = default;
        bool isRefreshing;

        /// <summary>
        /// Sessions this page has seen in the queue and not force-ended; RefreshData adds to it and
        /// prunes it against ChargingSessions.
        /// </summary>
        List<ChargingSessionData> updationChargingSession = new List<ChargingSessionData>();

        /// <summary>
        /// Set by RefreshData when any queued session has a reservation start date; cleared only
        /// when the UpdateReservSessionsData loop ends.
        /// </summary>
        bool isUpdatingReservData = default;

        public ActiveSessionsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the assembly that contains App, where resources compiled into the app are
        /// stored.
        /// </summary>
        public Assembly SvgAssembly
        {
            get
            {
                return typeof(App).GetTypeInfo().Assembly;
            }
        }

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set { isRefreshing = value; OnPropertyChanged(nameof(IsRefreshing)); }
        }

        public ICommand RefreshCommand
        {
            get
            {
                // RefreshData returns void and is not awaited, so IsRefreshing turns false as soon
                // as the refresh has started, not when it finishes.
                return new Command(async () =>
                {
                    IsRefreshing = true;
                    RefreshData();
                    IsRefreshing = false;
                });
            }
        }

        public void SetStaticLabels()
        {
            LabelNoActiveSessions.Text = MapResource.NoActiveSessions;
            LabelActiveSessions.Text = MapResource.ActiveSessions;
        }

        protected override async void OnAppearing()
        {
            // Paired with the unsubscribe in OnDisappearing, so the handler runs only while the
            // page is showing.
            ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            SetStaticLabels();
            if (!App.DataManager.IsLoggedIn)
            {
                App.MasterCommonPage.SetActiveMenuItem(EMenu.MySessions);
            }
            else
            {
                App.MasterCommonPage.SetActiveMenuItem(EMenu.MySessions);
            }

            // Clears the selection right away, so a row does not stay highlighted. Navigation is
            // driven by ItemTapped.
            ListViewActiveSessions.ItemSelected += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };
            // The popup is removed once RefreshData has started, because RefreshData is not
            // awaited.
            await Navigation.PushPopupAsync(new ActivityIndicatorPopUp());
            RefreshData();

            await Navigation.PopAllPopups();
        }

        protected override void OnDisappearing()
        {
            ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            OpenMainMenu();
            // Returning true tells Xamarin.Forms the back press is handled, so the default page
            // pop does not happen and the main menu opens instead.
            return true;
        }

        private void App_ChargingSessionsUpdated()
        {

            // The event may be raised off the UI thread, and RefreshData writes to controls, so it
            // is run on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                RefreshData();
            });
        }

        private void ButtonBack_Tapped(object sender, EventArgs e)
        {
            // Taps are ignored while IsClickDelayed(500) reports true.
            if (IsClickDelayed(500))
                return;
            OnBackButtonPressed();
        }

        private async void RefreshData()
        {
            try
            {
                {
                    // The backend is queried only when the queue is empty. Otherwise the queue's
                    // current contents are used as they are.
                    if (ChargingSessions.Count == 0)
                    {
                        List<ChargingSessionData> sessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);
                        ChargingSessions = new ConcurrentQueue<ChargingSessionData>(sessions);
                        if (sessions.Count != 0)
                        {
                            foreach (var item in sessions)
                            {
                                // Each subscription starts on its own background task and is not
                                // awaited, so the list appears without waiting for it.
                                System.Threading.Tasks.Task.Run(() => SubscribeChargingSessionById(item.Id)).Forget();

                                updationChargingSession.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Load failures are reported to App Center and not rethrown. The steps below still
                // run on whatever the queue holds.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            // Example: the queue holds A (charging) and B (SessionDone), and tracked holds A and
            // C. A is skipped, B is force-ended and never tracked, and the next loop drops C
            // because it left the queue. Tracked ends as A.
            foreach (var newSession in ChargingSessions)
            {
                if (updationChargingSession?.Find(s => s.Id == newSession.Id) == null)
                {
                    if (newSession.Status == ChargingSessionStatusEnum.ChargingInterrupted.ToString() ||
                        newSession.Status == ChargingSessionStatusEnum.SessionDone.ToString() ||
                        newSession.Status == ChargingSessionStatusEnum.ChargingStopped.ToString())
                    {
                        ForceEndChargingSession(newSession.Id);
                    }
                    else
                    {
                        updationChargingSession.Add(newSession);
                    }
                }
            }



            List<ChargingSessionData> removingUpdationSession = new List<ChargingSessionData>();
            foreach (var updatingSession in updationChargingSession)
            {
                if (ChargingSessions?.ToList().Find(s => s.Id == updatingSession.Id) == null)
                {
                    removingUpdationSession.Add(updatingSession);
                }
            }
            if (removingUpdationSession.Count > 0)
            {
                foreach (var item in removingUpdationSession)
                {
                    updationChargingSession.Remove(item);
                }
            }



            // Only sets the flag. Nothing in this method starts the reservation loop.
            if (ChargingSessions.ToList().Find(s => s.ReservationStartDate != null) != null && !isUpdatingReservData)
            {
                isUpdatingReservData = true;
            }
            // A JSON round trip turns the queue into a separate List of ChargingSession, so
            // RemoveAll below does not touch the shared queue.
            List<ChargingSession> updationSessions = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(ChargingSessions));

            // Hides finished sessions that have an idle tariff whose idle period has not started
            // yet. Once IdleStartDate is set, the same session shows again.
            updationSessions.RemoveAll(s => (s.IdleTariffId != null &&
                                      s.IdleStartDate == null &&
                                      s.Status == ChargingSessionStatusEnum.SessionDone.ToString()));


            if (updationSessions.Count > 0)
                updatedSessiondata = updationSessions[0];

            ListViewActiveSessions.ItemsSource = updationSessions;
            if (updationSessions == null || !updationSessions.Any())
            {
                // For an empty list, separators are hidden and the empty-state label is shown.
                ListViewActiveSessions.IsRefreshing = true;
                ListViewActiveSessions.SeparatorVisibility = SeparatorVisibility.None;
                ListViewActiveSessions.IsRefreshing = false;
                LabelNoActiveSessions.IsVisible = true;
            }
            else
                LabelNoActiveSessions.IsVisible = false;

            // Called on every refresh, after the list has been rebound.
            SetChargingSessionIndicatorVisible();
        }

        /// <summary>
        /// Rebinds the list every 5 seconds from a fresh copy of ChargingSessions, using the same
        /// filter as RefreshData. The loop ends only when an exception is thrown; then the flag is
        /// cleared.
        /// </summary>
        private async Task<Task> UpdateReservSessionsData()
        {
            try
            {
                while (true)
                {
                    List<ChargingSession> updatedSessions = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(ChargingSessions));

                    // Duplicates are found through ChargingSession's own equality.
                    var uptodateSessions = updatedSessions.Distinct();
                    updatedSessions = new List<ChargingSession>();
                    foreach (var item in uptodateSessions)
                    {
                        updatedSessions.Add(item);
                    }
                    updatedSessions.RemoveAll(s => (s.IdleTariffId != null &&
                                              s.IdleStartDate == null &&
                                              s.Status == ChargingSessionStatusEnum.SessionDone.ToString()));

                    ListViewActiveSessions.ItemsSource = updatedSessions;
                    if (updatedSessions == null || !updatedSessions.Any())
                    {
                        ListViewActiveSessions.IsRefreshing = true;
                        ListViewActiveSessions.SeparatorVisibility = SeparatorVisibility.None;
                        ListViewActiveSessions.IsRefreshing = false;
                        LabelNoActiveSessions.IsVisible = true;
                    }
                    else
                        LabelNoActiveSessions.IsVisible = false;


                    await Task.Delay(5000);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("UpdateReservSessionsData was canceled");
            }

            isUpdatingReservData = false;
            return Task.CompletedTask;
        }

        private async void ListViewActiveSessions_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (IsClickDelayed(1500))
                return;
            var data = e.Item as ChargingSessionData;
            // If Status is null or does not parse, TryParse leaves status at the enum's zero
            // value.
            Enum.TryParse(data?.Status, out ChargingSessionStatusEnum status);
            switch (status)
            {
                // Only ReservationStarted opens the reservation page. Every other status,
                // SessionStart included, opens ChargingProcessView.
                case ChargingSessionStatusEnum.SessionStart:
                    await App.PushAsync(new ChargingProcessView(data, false));
                    break;
                case ChargingSessionStatusEnum.ReservationStarted:
                    await App.PushAsync(new ReservProcessPage(data, false));
                    break;
                default:
                    await App.PushAsync(new ChargingProcessView(data, false));
                    break;
            }
        }
    }
}
