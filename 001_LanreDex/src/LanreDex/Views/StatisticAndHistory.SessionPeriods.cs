/*
 * Picks the charging sessions that belong to the statistics period currently chosen on the page,
 * drawing from the page's shared chargingSessions list. GetSessionsForChosenTime dispatches on
 * statisticTime to a per-period filter. Any exception is reported to App Center, and an empty list
 * is returned in its place.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using LanreDex.Helpers;
using LanreDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    public partial class StatisticAndHistory : ContentPage
    {
        private List<ChargingSession> GetChargingSessionsForYear()
        {
            // Sized to the full list so adding any number of matches never needs a reallocation.
            List<ChargingSession> sessionsForYear = new List<ChargingSession>(chargingSessions.Count);

            DateTime now = DateTime.Now;

            foreach (var chargingSession in chargingSessions)
            {
                // Sessions with no charge stop date are skipped. Matching is by calendar year of
                // the local current time.
                if (!chargingSession.ChargeStopDate.HasValue)
                    continue;

                if (chargingSession.ChargeStopDate.Value.Year == now.Year)
                    sessionsForYear.Add(chargingSession);
            }

            return sessionsForYear;
        }


        private List<ChargingSession> GetChargingSessionsForAnyDate()
        {
            List<ChargingSession> sessionsForAnyDate = new List<ChargingSession>(chargingSessions.Count);

            DateTime from = PickerDate1.Date;
            // Adding one day makes the end date inclusive. For example, picking 5 March gives an
            // exclusive bound of 6 March 00:00, so a session stopping at 5 March 23:59 is kept. If
            // the first picker is later than the second, nothing matches.
            DateTime to = PickerDate2.Date.AddDays(1);

            foreach (var chargingSession in chargingSessions)
            {
                if (chargingSession == null)
                    continue;

                if (!chargingSession.SessionStopDate.HasValue || chargingSession == null)
                    continue;

                if (chargingSession.SessionStopDate.Value < from || chargingSession == null)
                    continue;

                if (chargingSession.SessionStopDate.Value >= to)
                    continue;

                sessionsForAnyDate.Add(chargingSession);
            }

            return sessionsForAnyDate;
        }

        private List<ChargingSession> GetSessionsForChosenTime()
        {
            try
            {
                switch (statisticTime)
                {
                    case StatisticTime.Day:
                        return GetChargingSessionsForDay();

                    case StatisticTime.Week:
                        return GetChargingSessionsForWeek();

                    case StatisticTime.Month:
                        return GetChargingSessionsForMonth();

                    case StatisticTime.Year:
                        return GetChargingSessionsForYear();

                    case StatisticTime.AnyDate:
                        return GetChargingSessionsForAnyDate();

                    default:
                        // An unknown period fails the assertion in debug builds and otherwise
                        // yields an empty list.
                        Debug.Assert(false);
                        return new List<ChargingSession>(0);
                }
            }
            catch (Exception ex)
            {
                // The error is reported rather than rethrown, so callers always receive a list,
                // which is empty on failure.
                Crashes.TrackError(ex);
            }

            return new List<ChargingSession>(0);
        }
    }
}
