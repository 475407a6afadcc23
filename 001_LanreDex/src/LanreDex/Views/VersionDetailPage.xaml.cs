/*
 * Shows the current app version's change notes and a badge for the customer's active charging
 * sessions. OnAppearing subscribes to App.ChargingSessionsUpdated, refreshes the badge at once,
 * resets the labels and rebuilds the change list. OnDisappearing removes that subscription.
 * Tapping the badge opens a single session's page, or hands off to the main menu's sessions list.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Crashes;
using LanreDex.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VersionDetailPage : ContentPage
    {
        public VersionDetailPage()
        {
            InitializeComponent();
            SetStaticLabels();
        }

        public void SetStaticLabels()
        {
            LabelPostAReview.Text = Res.MenuResource.VersionApp;

            UpdatesTitleLabel.Text = Res.MenuResource.InThisVersion + ":";
        }

        #region Overrides

        protected override void OnAppearing()
        {
            // The handler is called directly after subscribing so the badge is current without
            // waiting for the next update event.
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            App_ChargingSessionsUpdated();

            SetStaticLabels();

            FillScrollViewByChangesData();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing keeps a hidden page from reacting to session updates.
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;

            base.OnDisappearing();
        }

        #endregion

        #region Event Handlers

        async void App_ChargingSessionsUpdated()
        {
            try
            {
                // Session count comes from the data manager for the current customer, not from
                // App.ChargingSessions.
                var ses = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);

                if (ses.Count > 0)
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = ses.Count.ToString();
                    ChargingSessionData ses1 = ses.First();
                    ActiveSessionsButtonBadge2.IsVisible = true;

                    // Only the first session colours the badge, and a reservation takes precedence
                    // over an idle period. If neither date is set, the badge keeps its previous
                    // colour.
                    if (ses1.ReservationStartDate.HasValue)
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    else if (ses1.IdleStartDate.HasValue)
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                }
                else if (ses.Count <= 0)
                {
                    ActiveSessionLayout.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = ses.Count.ToString();
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported to App Center and the badge stays as it was.
                Crashes.TrackError(ex);
            }
        }
        private async void ActiveSessionClicked(object sender, EventArgs e)
        {
            // The JSON round trip produces a separate List<ChargingSession>, so RemoveAll below
            // leaves App.ChargingSessions untouched.
            var json = JsonConvert.SerializeObject(App.ChargingSessions);
            var sess = JsonConvert.DeserializeObject<List<ChargingSession>>(json);
            // This drops sessions that have an IdleTariffId, no IdleStartDate, and a Status equal
            // to the SessionDone name. Everything else is kept.
            sess.RemoveAll(s => s.IdleTariffId != null ? s.IdleStartDate == null ? s.Status == ChargingSessionStatusEnum.SessionDone.ToString() : false : false);

            // Zero or several remaining sessions fall through to the main menu's sessions handler.
            // That handler is reached by casting App.MasterCommonPage to MainMenuView.
            if (sess.Count == 1)
            {
                ChargingSessionData sessionData = sess.FirstOrDefault();
                Enum.TryParse(sessionData?.Status, out ChargingSessionStatusEnum result);
                // ReservationStarted opens ReservProcessPage. SessionStart and every other value
                // open ChargingProcessView with the same arguments.
                switch (result)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        {
                            await App.PushAsync(new ChargingProcessView(sessionData, false));
                            break;
                        }
                    case ChargingSessionStatusEnum.ReservationStarted:
                        {
                            await App.PushAsync(new ReservProcessPage(sessionData, true));
                            break;
                        }
                    default:
                        {
                            await App.PushAsync(new ChargingProcessView(sessionData, false));
                            break;
                        }
                }
            }
            else
                ((MainMenuView) App.MasterCommonPage).CellSessions_Tapped(null, null);
        }

        #endregion

        #region Methods

        void FillScrollViewByChangesData()
        {
            // VersionChanges is a ';'-separated list of change notes.
            var list = Res.MenuResource.VersionChanges.Split(';').ToList();

            // Clearing first matters because this runs on every appearance. Without it, rows would
            // pile up.
            MainStack.Children.Clear();

            // The last split segment is never shown. For example, "A;B;" splits into "A", "B" and
            // "", and only A and B get rows.
            for (int i = 0; i < list.Count-1; i++)
            {
                var hr = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };

                hr.Children.Add(new FFImageLoading.Svg.Forms.SvgCachedImage
                {
                    WidthRequest = 25,
                    HeightRequest = 25,
                    Source = Application.Current.Resources["CheckMark"].ToString()
                });

                // The text colour and the CheckMark image source are both read from application
                // resources.
                var label = new Label() { TextColor = (Color)Application.Current.Resources["mainTextColor"] };
                label.VerticalOptions = LayoutOptions.Center;
                label.HorizontalOptions = LayoutOptions.StartAndExpand;
                label.Padding = new Thickness(7, 0, 0, 0);
                label.Text = list[i];
                hr.Children.Add(label);

                MainStack.Children.Add(hr);
            }
        }

        #endregion 

        #region Nav Buttons

        private async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
                return;

            await App.PopAsync();
        }

        /// <summary>
        /// Swiping left behaves exactly like the back button. Both skip the pop when
        /// App.IsClickDelayed(500) is true.
        /// </summary>
        private async void OnSwipedLeft(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
                return;

            await App.PopAsync();
        }
        #endregion
    }
}
