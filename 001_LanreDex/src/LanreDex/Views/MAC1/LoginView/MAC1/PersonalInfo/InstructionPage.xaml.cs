/*
 * Shows an instruction screen for either RFID card setup or Plug&Charge, chosen by the constructor
 * flag, and passes that same flag to the scanner or edit page it opens. While the page is visible
 * it listens to the app-wide session update event and refreshes an active-sessions badge from the
 * data manager. Tapping that badge opens the one relevant session directly, or hands over to the
 * main menu's sessions list when there are none or several.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BadgeView.Shared;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Forms;
using LanreDex.Helpers;
using LanreDex.Models;
using Norrivio.Chargers.BackendCommon;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views.MAC1.LoginView.MAC1.PersonalInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstructionPage : ContentPage
    {
        /// <summary>
        /// Set once at construction and read on every appearance and button press; true selects the
        /// Plug&amp;Charge texts and scanner mode, false the RFID ones.
        /// </summary>
        bool isPlugn = false;
        public InstructionPage(bool isPlugn = false)
        {
            InitializeComponent();
            this.isPlugn = isPlugn;
        }

        protected override void OnAppearing()
        {
            // Subscribed here and removed in OnDisappearing, so the handler only runs while the
            // page is shown; the direct call after it fills the badge at once instead of waiting
            // for the next event.
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            App_ChargingSessionsUpdated();
            ButtonStartScan.Text = Res.MenuResource.ScanQR;
            if (isPlugn)
            {
                InstructionLabel.Text = "Plug&Charge";
                ImageRfid.Source = Application.Current.Resources["CarIcon"].ToString();
                // Rebuilt from resource strings on each appearance, with blank lines between the
                // three parts and the Add label quoted at the end.
                Description.Text = Res.MenuResource.DescriptionPNC1 + "\r\n\n"
                  + Res.MenuResource.DescriptionPNC2 + "\r\n\n"
                  + Res.MenuResource.DescriptionPNC3 + "\"" + Res.MenuResource.Add + "\"";
                ButtonAddManually.Text = Res.MenuResource.ChooseStat;
                Description.HorizontalTextAlignment = TextAlignment.Start;
            }
            else if(!isPlugn)
            {
                Description.HorizontalTextAlignment = TextAlignment.Center;
                ImageRfid.Source = Application.Current.Resources["rfidImage"].ToString();
                InstructionLabel.Text = Res.MenuResource.CreateRFID;
                Description.Text = Res.MenuResource.DescriptionRfid;
                ButtonAddManually.Text = Res.MenuResource.AddManually;
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            base.OnDisappearing();
        }
        /// <summary>
        /// Async void because it serves as an event handler. The badge shows the number of active
        /// sessions for the current customer, but its color comes from the first session only:
        /// reservation date first, then idle date; if neither is set, the color stays as it was.
        /// </summary>
        async void App_ChargingSessionsUpdated()
        {
            var sessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);

            if (sessions.Count > 0)
            {
                ActiveSessionLayout.IsVisible = true;
                ActiveSessionsButtonBadge2.Text = sessions.Count.ToString();
                var session = sessions.First();
                ActiveSessionsButtonBadge2.IsVisible = true;
                if (session.ReservationStartDate != null)
                {
                    ActiveSessionsButtonBadge2.BadgeColor = Xamarin.Forms.Color.FromHex("#a558de");
                }
                else if (session.IdleStartDate != null)
                {
                    ActiveSessionsButtonBadge2.BadgeColor = Xamarin.Forms.Color.FromHex("#FFBD2E");
                }
            }
            else if (sessions.Count <= 0)
            {
                // Count cannot be negative here, so the hidden badge is reset to zero.
                ActiveSessionLayout.IsVisible = false;
                ActiveSessionsButtonBadge2.IsVisible = false;
                ActiveSessionsButtonBadge2.Text = sessions.Count.ToString();
            }
        }

        async void OnSwipedLeft(object sender, EventArgs e)
        {
            // When IsClickDelayed returns true, the tap is ignored and no page is popped.
            if (App.IsClickDelayed())
                return;
            await App.PopAsync();
        }

        async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed())
                return;
            await App.PopAsync();
        }

        async void ButtonStartScan_Clicked(object sender, EventArgs e)
        {
            // Both branches push the same scanner page; only the Plug&Charge branch passes the
            // flag to its constructor.
            if (!isPlugn)
            {
                var notificationPage = new RfidScanner();
                await Navigation.PushAsync(notificationPage);
            }
            else if (isPlugn)
            {
                var notificationPage = new RfidScanner(isPlugn);
                await Navigation.PushAsync(notificationPage);
            }
        }

        async void AddManually_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Errors while creating or pushing the edit page are sent to App Center instead of
                // escaping the async void handler.
                var notificationPage = new RfidEditPage(false, "ID", Res.MenuResource.Name, isPlugn, false);
                await Navigation.PushAsync(notificationPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        async void ActiveSessionClicked(object sender, EventArgs e)
        {
            // The JSON round trip builds new objects, so RemoveAll filters a copy and
            // App.ChargingSessions stays unchanged. It drops done sessions that have an idle
            // tariff but no idle start.
            var paidSessions = JsonConvert.DeserializeObject<List<ChargingSession>>
                (JsonConvert.SerializeObject(App.ChargingSessions));
            paidSessions.RemoveAll(s => s.IdleTariffId != null
                                      && s.IdleStartDate == null
                                      && s.Status == ChargingSessionStatusEnum.SessionDone.ToString());

            // Exactly one remaining session opens its own page; zero or several call the main
            // menu's sessions handler, which casts MasterCommonPage to MainMenuView.
            if (paidSessions.Count == 1)
            {
                // Applies the negated filter to the original collection, so this finds the one
                // session that survived. Example: A (done, idle tariff, no idle start) and B
                // (started) leave only B, and B is opened.
                var session = App.ChargingSessions.FirstOrDefault(s => !(s.IdleTariffId != null
                                      && s.IdleStartDate == null
                                      && s.Status == ChargingSessionStatusEnum.SessionDone.ToString()));
                // If session is null or its status does not parse, status is left at the enum's
                // default value.
                Enum.TryParse(session?.Status, out ChargingSessionStatusEnum status);

                switch (status)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView( session));
                        break;
                    case ChargingSessionStatusEnum.ReservationStarted:
                        await App.PushAsync(new ReservProcessPage(session, true));
                        break;
                    // Any other status, including an unparsed one, opens the charging view just as
                    // SessionStart does.
                    default:
                        await App.PushAsync(new ChargingProcessView(session));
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
