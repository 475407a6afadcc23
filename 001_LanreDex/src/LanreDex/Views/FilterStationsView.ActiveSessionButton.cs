/*
 * Handles the active-session button by counting the sessions that still matter, opening the page
 * of a lone such session directly, and otherwise showing the main menu's sessions list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrivio.Chargers.BackendCommon;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using LanreDex.Models;
using LanreDex.Services;
using LanreDex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
	public partial class FilterStationsView : ContentPage
	{
		private async void ActiveSessionClicked(object sender, EventArgs e)
        {
            // Round-trips the list through JSON so RemoveAll below filters a separate copy and
            // leaves App.ChargingSessions untouched.
            var sessions2 = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            // Drops finished sessions that carry an idle tariff but never entered idle time.
            sessions2.RemoveAll(s => (s.IdleTariffId != null && s.IdleStartDate == null && s.Status == ChargingSessionStatusEnum.SessionDone.ToString()));
            if (sessions2.Count == 1)
            {
                // Reselects the single remaining session from the original list with the same
                // filter, so the page receives the object held in App.ChargingSessions rather than
                // the copy.
                var page = App.ChargingSessions.FirstOrDefault(s => !(s.IdleTariffId != null && s.IdleStartDate == null && s.Status == ChargingSessionStatusEnum.SessionDone.ToString()));
                ChargingSessionStatusEnum status;
                // If parsing fails, status keeps the enum's zero value.
                Enum.TryParse(page?.Status, out status);
                switch (status)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(page, false));
                        break;
                    // Reservations open their own page, while every other status shows the
                    // charging view.
                    case ChargingSessionStatusEnum.ReservationStarted:
                        await App.PushAsync(new ReservProcessPage(page,true));
                        break;

                    default:
                        await App.PushAsync(new ChargingProcessView(page, false));
                        break;
                }



            }
            else
            {
                ((MainMenuView)(App.MasterCommonPage)).CellSessions_Tapped(null, null);
            }



            return;
        }
	}
}
