/*
 * Turns charging sessions into a Microcharts bar chart of cost, energy or charging time for a
 * chosen period, and handles the taps that switch mode, period, custom date range and an enlarged
 * chart view. Each click handler first updates the shared statisticMode or statisticTime. It then
 * calls GetSessionsForChosenTime, which dispatches to a per-period getter, and passes the result
 * to SetChart. SetChart groups the sessions into buckets with GroupForMonth, GroupForYear or
 * GroupForAnyDate, which add zero-valued placeholder sessions for empty stretches. It then builds
 * chartEntries for the active mode, writes the total into that mode's sum label and hands the
 * shared chart to the view through RefreshChart. The grouping methods read stop date, payment,
 * energy and time through .Value and step through sessions assuming ascending stop-date order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microcharts;
using LanreDex.Extensions;
using LanreDex.Models;
using LanreDex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static LanreDex.App;
using SkiaSharp;
using Newtonsoft.Json;
using LanreDex.Logger;
using System.Globalization;
using Norrivio.Chargers.BackendCommon;

namespace LanreDex.Views
{
    public partial class StatisticsPage : ContentCommonPage
    {
        #region HELPERS

        /// <summary>
        /// Buckets the sessions into week slots of the first session's month (days 1–7, 8–14,
        /// 15–21, 22–28, 29 onward) and sums cost, energy and time per slot. Weeks with no charging
        /// get zero-valued sessions, so every week from the month start through today gets a bar.
        /// </summary>
        private List<ChargingSession> GroupForMonth(List<ChargingSession> chargingSessions)
        {
            if (chargingSessions == null || chargingSessions.Count == 0)
            {
                // Null or empty input is returned as the same reference, so a null list comes back
                // as null.
                return chargingSessions;
            }

            List<ChargingSession> total = new List<ChargingSession>(5);

            // The JSON round trip builds a separate object, so totals and the Tariff flag written
            // on the summary never alter the caller's session. Tariff must be non-null in the
            // copy, or setting PaymentReqired throws.
            ChargingSession chargingSessionSummary = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSessions.First()));
            chargingSessionSummary.Tariff.PaymentReqired = true;

            int i;
            // Leading placeholders: i walks week start days 8, 15, 22, 29 while it does not pass
            // the first session's day, and each earlier week gets an empty session on day i − 4.
            // Example: a first session on day 17 adds days 4 and 11 and leaves i at 22, the start
            // of the following week.
            for (i = 8; i <= chargingSessions.First().ChargeStopDate.Value.Day; i += 7)
            {
                ChargingSession referenceSession = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSessionSummary));
                referenceSession.Tariff.PaymentReqired = true;
                // The chained assignment zeroes all three totals so the placeholder draws as an
                // empty bar.
                referenceSession.PaymentAmount = referenceSession.EnergyConsumed = referenceSession.ChargeTime = 0;
                DateTime referenceDate = new DateTime(chargingSessionSummary.ChargeStopDate.Value.Year,
                    chargingSessionSummary.ChargeStopDate.Value.Month, i - 4);
                referenceSession.ChargeStopDateEpochtime = referenceDate.ToEpochtime();
                total.Add(referenceSession);
            }


            // From here i is the first day after the open bucket. The first session falls into
            // that bucket too; its copied values in the summary are overwritten by these sums when
            // the bucket is flushed.
            double chargeSumAmount = 0, chargeEnergyConsumed = 0;
            long chargeTime = 0L;
            foreach (ChargingSession chargingSession in chargingSessions)
            {

                // A session before day i belongs to the open week and only adds to the running
                // sums.
                if (chargingSession.ChargeStopDate.Value.Day < i)
                {
                    chargeSumAmount += chargingSession.PaymentAmount.Value;
                    chargeEnergyConsumed += chargingSession.EnergyConsumed.Value;
                    chargeTime += chargingSession.ChargeTime.Value;
                    continue;
                }

                // A later session closes the open week: the sums go into the summary, which is
                // appended. The triggering session becomes the new summary, and its own values
                // start the new sums.
                chargingSessionSummary.PaymentAmount = chargeSumAmount;
                chargingSessionSummary.EnergyConsumed = chargeEnergyConsumed;
                chargingSessionSummary.ChargeTime = chargeTime;
                total.Add(chargingSessionSummary);

                DateTime referenceDate = chargingSessionSummary.ChargeStopDate.Value;

                chargingSessionSummary = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSession));
                chargingSessionSummary.Tariff.PaymentReqired = true;
                chargeSumAmount = chargingSessionSummary.PaymentAmount.Value;
                chargeEnergyConsumed = chargingSessionSummary.EnergyConsumed.Value;
                chargeTime = chargingSessionSummary.ChargeTime.Value;

                // Gap filler: i steps one week at a time until it passes the new session's day.
                // The first step only leaves the closed week, and each further step adds an empty
                // week dated seven days after the previous one, starting from the closed summary's
                // date. Example: a closed bucket on day 3 (i = 8) and a next session on day 24
                // give steps to 15 and 22, adding days 10 and 17, and i ends at 29.
                for (int j = 1; i <= chargingSessionSummary.ChargeStopDate.Value.Day; i += 7, j++)
                {
                    if (j <= 1)
                        continue;

                    ChargingSession referenceSession = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSession));
                    referenceSession.Tariff.PaymentReqired = true;
                    referenceSession.PaymentAmount = referenceSession.EnergyConsumed = referenceSession.ChargeTime = 0;
                    referenceDate = referenceDate.AddDays(7);
                    referenceSession.ChargeStopDateEpochtime = referenceDate.ToEpochtime();
                    total.Add(referenceSession);
                }
            }

            // The open bucket is only flushed when a later session arrives, so the last one is
            // appended here.
            chargingSessionSummary.PaymentAmount = chargeSumAmount;
            chargingSessionSummary.EnergyConsumed = chargeEnergyConsumed;
            chargingSessionSummary.ChargeTime = chargeTime;
            total.Add(chargingSessionSummary);

            // Trailing placeholders: one empty session every seven days after the last bucket's
            // date, up to and including today. Example: a last bucket on the 5th and today the
            // 20th add the 12th and the 19th.
            DateTime defaultDate = chargingSessionSummary.ChargeStopDate.Value.Date.AddDays(7);
            for (DateTime endDate = DateTime.Now.Date; defaultDate <= endDate; defaultDate = defaultDate.AddDays(7))
            {
                ChargingSession referenceSession = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSessionSummary));
                referenceSession.Tariff.PaymentReqired = true;
                referenceSession.PaymentAmount = referenceSession.EnergyConsumed = referenceSession.ChargeTime = 0;
                referenceSession.ChargeStopDateEpochtime = defaultDate.ToEpochtime();
                total.Add(referenceSession);
            }

            return total;
        }

        /// <summary>
        /// Buckets sessions by calendar month with the same close-and-fill scheme as GroupForMonth,
        /// but adds no placeholders before the first session's month. Only month numbers are
        /// compared, so the grouping relies on ascending sessions within a single year.
        /// </summary>
        private List<ChargingSession> GroupForYear(List<ChargingSession> chargingSessions)
        {
            if (chargingSessions == null || chargingSessions.Count == 0)
            {
                return chargingSessions;
            }

            List<ChargingSession> total = new List<ChargingSession>(12);

            ChargingSession chargingSessionSummary = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSessions.First()));
            chargingSessionSummary.Tariff.PaymentReqired = true;

            // referenceDateMonth is the first month number past the open bucket; a session with a
            // smaller month is summed into that bucket.
            int referenceDateMonth = chargingSessionSummary.ChargeStopDate.Value.Month + 1;

            double chargeSumAmount = 0, chargeEnergyConsumed = 0;
            long chargeTime = 0L;

            foreach (ChargingSession chargingSession in chargingSessions)
            {
                if (chargingSession.ChargeStopDate.Value.Month < referenceDateMonth)
                {
                    chargeSumAmount += chargingSession.PaymentAmount.Value;
                    chargeEnergyConsumed += chargingSession.EnergyConsumed.Value;
                    chargeTime += chargingSession.ChargeTime.Value;
                    continue;
                }

                chargingSessionSummary.PaymentAmount = chargeSumAmount;
                chargingSessionSummary.EnergyConsumed = chargeEnergyConsumed;
                chargingSessionSummary.ChargeTime = chargeTime;
                total.Add(chargingSessionSummary);

                // endDate keeps the closed bucket's date as the base for dating gap placeholders.
                DateTime endDate = chargingSessionSummary.ChargeStopDate.Value;
                chargingSessionSummary = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSession));
                chargingSessionSummary.Tariff.PaymentReqired = true;
                chargeSumAmount = chargingSessionSummary.PaymentAmount.Value;
                chargeEnergyConsumed = chargingSessionSummary.EnergyConsumed.Value;
                chargeTime = chargingSessionSummary.ChargeTime.Value;

                // The first step only leaves the closed month, and each further step adds an empty
                // month dated one month after the previous one. Example: a closed bucket in
                // February (reference 3) and a next session in May give steps to 4 and 5, adding
                // March and April and leaving reference at 6.
                for (int j = 1; referenceDateMonth <= chargingSessionSummary.ChargeStopDate.Value.Month; referenceDateMonth++, j++)
                {
                    if (j <= 1)
                        continue;

                    ChargingSession referenceSession = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSession));
                    referenceSession.Tariff.PaymentReqired = true;
                    referenceSession.PaymentAmount = referenceSession.EnergyConsumed = referenceSession.ChargeTime = 0;
                    endDate = endDate.AddMonths(1);
                    referenceSession.ChargeStopDateEpochtime = endDate.ToEpochtime();
                    total.Add(referenceSession);
                }
            }

            chargingSessionSummary.PaymentAmount = chargeSumAmount;
            chargingSessionSummary.EnergyConsumed = chargeEnergyConsumed;
            chargingSessionSummary.ChargeTime = chargeTime;
            total.Add(chargingSessionSummary);

            // Example: a last bucket in March with today in June adds April, May and June, then
            // stops at July.
            DateTime defaultDate = chargingSessionSummary.ChargeStopDate.Value.Date.AddMonths(1);
            // This compares month numbers, so trailing months are added up to the current month
            // number in any year up to the current one.
            for (DateTime endDate = DateTime.Now.Date; defaultDate.Month <= endDate.Month && defaultDate.Year <= endDate.Year; defaultDate = defaultDate.AddMonths(1))
            {
                ChargingSession referenceSession = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSessionSummary));
                referenceSession.Tariff.PaymentReqired = true;
                referenceSession.PaymentAmount = referenceSession.EnergyConsumed = referenceSession.ChargeTime = 0;
                referenceSession.ChargeStopDateEpochtime = defaultDate.ToEpochtime();
                total.Add(referenceSession);
            }

            return total;
        }

        /// <summary>
        /// Splits the span from the first session's day to the last session's stop time into equal
        /// windows and sums sessions per window, with empty placeholders for windows between
        /// sessions. No trailing placeholders are added, because the span ends at the last session.
        /// </summary>
        private List<ChargingSession> GroupForAnyDate(List<ChargingSession> chargingSessions, int partsCount = 12)
        {
            if (chargingSessions == null || chargingSessions.Count == 0)
            {
                return chargingSessions;
            }

            // With the default of 12, partsCount becomes 11, which is both the list capacity and
            // the divisor for the window length.
            partsCount--;

            List<ChargingSession> total = new List<ChargingSession>(partsCount);

            ChargingSession chargingSessionSummary = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSessions.First()));
            chargingSessionSummary.Tariff.PaymentReqired = true;

            DateTime startDate = chargingSessionSummary.ChargeStopDate.Value.Date, endDate = chargingSessions.Last().ChargeStopDate.Value;
            TimeSpan timeSpan = endDate - startDate, partLength;

            // A window is the span divided by 11 when the span exceeds 11 whole days, otherwise
            // one day. Example: a first session on day 1 and a last on day 23 at midnight give 22
            // days, so each window is 2 days.
            if (timeSpan.Days > partsCount)
            {
                partLength = new TimeSpan(timeSpan.Ticks / partsCount);
            }
            else
            {
                partLength = new TimeSpan(1, 0, 0, 0, 0);
            }

            double chargeSumAmount = 0, chargeEnergyConsumed = 0;
            long chargeTime = 0L;

            // Windows are inclusive at both ends, so a session exactly on a boundary counts in the
            // earlier window.
            endDate = startDate + partLength;
            foreach (ChargingSession chargingSession in chargingSessions)
            {
                if (chargingSession.ChargeStopDate.Value >= startDate && chargingSession.ChargeStopDate.Value <= endDate)
                {
                    chargeSumAmount += chargingSession.PaymentAmount.Value;
                    chargeEnergyConsumed += chargingSession.EnergyConsumed.Value;
                    chargeTime += chargingSession.ChargeTime.Value;
                    continue;
                }

                chargingSessionSummary.PaymentAmount = chargeSumAmount;
                chargingSessionSummary.EnergyConsumed = chargeEnergyConsumed;
                chargingSessionSummary.ChargeTime = chargeTime;
                total.Add(chargingSessionSummary);

                DateTime referenceDate = chargingSessionSummary.ChargeStopDate.Value;
                chargingSessionSummary = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSession));
                chargingSessionSummary.Tariff.PaymentReqired = true;
                chargeSumAmount = chargingSessionSummary.PaymentAmount.Value;
                chargeEnergyConsumed = chargingSessionSummary.EnergyConsumed.Value;
                chargeTime = chargingSessionSummary.ChargeTime.Value;
                int j = 0;

                // Moves the window forward until it holds the new summary's stop time. The first
                // move only leaves the closed window, and each later move adds an empty
                // placeholder one window length after the previous, counted from the closed
                // summary's date. Example with 2-day windows: a closed summary on day 1 (window
                // 1–3) and a next session on day 8 move through 3–5, 5–7 and 7–9, adding
                // placeholders at days 3 and 5.
                while (!(chargingSessionSummary.ChargeStopDate.Value >= startDate && chargingSessionSummary.ChargeStopDate.Value <= endDate))
                {
                    j++;
                    startDate += partLength;
                    endDate += partLength;

                    if (j <= 1)
                        continue;

                    ChargingSession referenceSession = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSession));
                    referenceSession.Tariff.PaymentReqired = true;
                    referenceSession.PaymentAmount = referenceSession.EnergyConsumed = referenceSession.ChargeTime = 0;
                    referenceDate += partLength;
                    referenceSession.ChargeStopDateEpochtime = referenceDate.ToEpochtime();
                    total.Add(referenceSession);
                }
            }

            // The last open window is flushed here, since only a later session flushes inside the
            // loop.
            chargingSessionSummary.PaymentAmount = chargeSumAmount;
            chargingSessionSummary.EnergyConsumed = chargeEnergyConsumed;
            chargingSessionSummary.ChargeTime = chargeTime;
            total.Add(chargingSessionSummary);

            return total;
        }

        /// <summary>
        /// Any StatisticTime value not listed yields an empty list, which SetChart shows as the
        /// no-sessions state.
        /// </summary>
        private List<ChargingSession> GetSessionsForChosenTime()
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
                    return new List<ChargingSession>(0);
            }
        }

        /// <summary>
        /// Redraws the chart for the given sessions under the current statisticTime and
        /// statisticMode. Only the sum label of the active mode is written; the other two keep
        /// their previous text.
        /// </summary>
        private void SetChart(List<ChargingSession> chargingSessions)
        {

            // An empty list hides the chart, shows the no-sessions label, zeroes all three sum
            // labels and returns before any grouping.
            if (chargingSessions?.Count == 0)
            {
                chartView.IsVisible = false;
                LabelNoChargingSessions.IsVisible = true;
                LabelSumMin.Text = LabelSumkWT.Text = LabelSumHRV.Text = "0";
                return;
            }

            LabelNoChargingSessions.IsVisible = false;
            chartView.IsVisible = true;

            // Day leaves each session as its own bar, and Week delegates to GroupForWeek.
            switch (statisticTime)
            {
                case StatisticTime.Week:
                    chargingSessions = GroupForWeek(chargingSessions);
                    break;
                case StatisticTime.Month:
                    chargingSessions = GroupForMonth(chargingSessions);
                    break;
                case StatisticTime.Year:
                    chargingSessions = GroupForYear(chargingSessions);
                    break;
                case StatisticTime.AnyDate:
                    chargingSessions = GroupForAnyDate(chargingSessions);
                    break;
                default:
                    break;
            }

            // chartEntries is rebuilt on every call, one entry per grouped session, including the
            // zero-valued placeholders.
            chartEntries = new List<Entry>(chargingSessions.Count);
            double total = 0d;
            double hoursPart = 0d;
            double minutesPart = 0d;
            double rest = 0d;

            string hexColorLabel = GetHexString(mainText);

            switch (statisticMode)
            {
                case StatisticMode.Cost:

                    chart.LabelColor = SKColor.Parse(hexColorLabel);

                    foreach (ChargingSession chargingSession in chargingSessions)
                    {
                        // Bar height is the payment amount, and the bar label comes from
                        // GetStatisticLableStr with the current period name and Resource.Culture.
                        chartEntries.Add(new Entry((float)chargingSession.PaymentAmount)
                        {
                            Color = SKColor.Parse(GreenHex),
                            Label = chargingSession.GetStatisticLableStr(statisticTime.ToString(), Resource.Culture),
                            ValueLabel = chargingSession.CostWithoutSignStr
                        });
                        total += chargingSession.PaymentAmount.Value;
                    }

                    // The invariant culture keeps a point as the decimal separator whatever the
                    // device culture.
                    LabelSumHRV.Text = total.ToString("0.00", CultureInfo.InvariantCulture);

                    break;
                case StatisticMode.EnergyKVH:

                    chart.LabelColor = SKColor.Parse(hexColorLabel);

                    foreach (ChargingSession chargingSession in chargingSessions)
                    {
                        chartEntries.Add(new Entry((float)chargingSession.EnergyConsumed)
                        {
                            Color = SKColor.Parse(BlueHex),
                            Label = chargingSession.GetStatisticLableStr(statisticTime.ToString(), Resource.Culture),
                            ValueLabel = chargingSession.PassedKWHourStr
                        });
                        total += chargingSession.EnergyConsumed.Value;
                    }

                    LabelSumkWT.Text = total.ToString("0.00", CultureInfo.InvariantCulture);

                    break;
                case StatisticMode.Time:

                    chart.LabelColor = SKColor.Parse(hexColorLabel);

                    foreach (ChargingSession chargingSession in chargingSessions)
                    {
                        // Time bars use the raw ChargeTime value, while the sum below uses it
                        // divided by 60.
                        chartEntries.Add(new Entry(chargingSession.ChargeTime.Value)
                        {
                            Color = SKColor.Parse(OrangeHex),
                            Label = chargingSession.GetStatisticLableStr(statisticTime.ToString(), Resource.Culture),
                            ValueLabel = chargingSession.PassedTimeWithSignsStr
                        });
                        // ChargeTime is a long here, so the division by 60 is integer division and
                        // drops each session's remainder before it is added to the total.
                        total += chargingSession.ChargeTime.Value / 60;
                    }

                    // Encodes the total as hours × 100 plus leftover minutes so the "0:00" format,
                    // whose colon is a literal, prints H:MM. Example: 125 becomes hours part 200
                    // and rest 5, so the total is 205, shown as "2:05".
                    rest = total;

                    while (rest > 60)
                    {
                        rest -= 60;
                        hoursPart += 100;
                    }

                    minutesPart = rest;
                    total = hoursPart + minutesPart;

                    LabelSumMin.Text = total.ToString("0:00", CultureInfo.InvariantCulture);

                    break;
            }

            RefreshChart();

        }

        /// <summary>
        /// Pushes chartEntries into the shared chart and assigns it to chartView; MicroChart_Tapped
        /// shows this same chart object in ChartViewBig.
        /// </summary>
        private void RefreshChart()
        {
            chart.Entries = chartEntries;
            chartView.Chart = chart;
        }

        #endregion
        #region CLICK

        /// <summary>
        /// Switches to cost mode: repeat taps are ignored, the green button is highlighted, the
        /// image and the cost sum stack are shown, and the chart is rebuilt for the current period.
        /// </summary>
        private void ButtonHRV_Clicked(object sender, EventArgs e)
        {
            if (statisticMode == StatisticMode.Cost)
            {
                return;
            }

            statisticMode = StatisticMode.Cost;

            ButtonHRV.TextColor = buttonTextWhite;
            ButtonHRV.BackgroundColor = Color.FromHex(GreenHex);

            ButtonkWT.TextColor = mainText;
            ButtonkWT.BackgroundColor = mainBackground;

            ButtonMinute.TextColor = mainText;
            ButtonMinute.BackgroundColor = mainBackground;

            // The image is looked up by key in the application resources, and the key must map to
            // a string.
            ImageStatus.Source = (string)Application.Current.Resources["EGbig"];

            StackLayoutHRV.IsVisible = true;
            StackLayoutkWT.IsVisible = false;
            StackLayoutMinute.IsVisible = false;

            SetChart(GetSessionsForChosenTime());

        }

        /// <summary>
        /// Switches to energy mode with the blue highlight and the energy sum stack, then rebuilds
        /// the chart.
        /// </summary>
        private void ButtonkWT_Clicked(object sender, EventArgs e)
        {
            if (statisticMode == StatisticMode.EnergyKVH)
            {
                return;
            }

            statisticMode = StatisticMode.EnergyKVH;

            ButtonHRV.TextColor = mainText;
            ButtonHRV.BackgroundColor = mainBackground;

            ButtonkWT.TextColor = buttonTextWhite;
            ButtonkWT.BackgroundColor = Color.FromHex(BlueHex);

            ButtonMinute.TextColor = mainText;
            ButtonMinute.BackgroundColor = mainBackground;

            ImageStatus.Source = (string)Application.Current.Resources["EBbig"];

            StackLayoutHRV.IsVisible = false;
            StackLayoutkWT.IsVisible = true;
            StackLayoutMinute.IsVisible = false;

            SetChart(GetSessionsForChosenTime());
        }

        /// <summary>
        /// Switches to time mode; unlike the other two mode buttons, it uses black text instead of
        /// buttonTextWhite on its orange background.
        /// </summary>
        private void ButtonMinute_Clicked(object sender, EventArgs e)
        {
            if (statisticMode == StatisticMode.Time)
            {
                return;
            }

            statisticMode = StatisticMode.Time;

            ButtonHRV.TextColor = mainText;
            ButtonHRV.BackgroundColor = mainBackground;

            ButtonkWT.TextColor = mainText;
            ButtonkWT.BackgroundColor = mainBackground;

            ButtonMinute.TextColor = Color.FromHex("#000000");
            ButtonMinute.BackgroundColor = Color.FromHex(OrangeHex);

            ImageStatus.Source = (string)Application.Current.Resources["EObig"];

            StackLayoutHRV.IsVisible = false;
            StackLayoutkWT.IsVisible = false;
            StackLayoutMinute.IsVisible = true;

            SetChart(GetSessionsForChosenTime());
        }

        /// <summary>
        /// Selects the daily period: repeat taps are ignored, only this label is bold, and the
        /// chart is rebuilt with ungrouped sessions.
        /// </summary>
        private void LabelDay_Clicked(object sender, EventArgs e)
        {
            if (statisticTime == StatisticTime.Day)
            {
                return;
            }

            statisticTime = StatisticTime.Day;

            LabelDay.FontFamily = BoldFont;
            LabelWeek.FontFamily = LightFont;
            LabelMonth.FontFamily = LightFont;
            LabelYear.FontFamily = LightFont;

            SetChart(GetSessionsForChosenTime());
        }

        /// <summary>
        /// Selects the weekly period and rebuilds the chart through GroupForWeek.
        /// </summary>
        private void LabelWeek_Clicked(object sender, EventArgs e)
        {
            if (statisticTime == StatisticTime.Week)
            {
                return;
            }

            statisticTime = StatisticTime.Week;

            LabelDay.FontFamily = LightFont;
            LabelWeek.FontFamily = BoldFont;
            LabelMonth.FontFamily = LightFont;
            LabelYear.FontFamily = LightFont;

            SetChart(GetSessionsForChosenTime());
        }

        /// <summary>
        /// Selects the monthly period and rebuilds the chart through GroupForMonth.
        /// </summary>
        private void LabelMonth_Clicked(object sender, EventArgs e)
        {
            if (statisticTime == StatisticTime.Month)
            {
                return;
            }

            statisticTime = StatisticTime.Month;

            LabelDay.FontFamily = LightFont;
            LabelWeek.FontFamily = LightFont;
            LabelMonth.FontFamily = BoldFont;
            LabelYear.FontFamily = LightFont;

            SetChart(GetSessionsForChosenTime());
        }

        /// <summary>
        /// Selects the yearly period and rebuilds the chart through GroupForYear.
        /// </summary>
        private void LabelYear_Clicked(object sender, EventArgs e)
        {
            if (statisticTime == StatisticTime.Year)
            {
                return;
            }

            statisticTime = StatisticTime.Year;

            LabelDay.FontFamily = LightFont;
            LabelWeek.FontFamily = LightFont;
            LabelMonth.FontFamily = LightFont;
            LabelYear.FontFamily = BoldFont;

            SetChart(GetSessionsForChosenTime());
        }

        private void CalendarButton_Clicked(object sender, EventArgs e)
        {
            // buttonCalendarTap records which panel is showing: true means the date-range chooser
            // replaces the statistics grid.
            buttonCalendarTap = !buttonCalendarTap;

            if (buttonCalendarTap)
            {
                StackLayoutTimeChoice.IsVisible = true;
                StatisticsGrid.IsVisible = false;
            }
            else
            {
                StackLayoutTimeChoice.IsVisible = false;
                StatisticsGrid.IsVisible = true;
            }
        }

        /// <summary>
        /// Applies the custom range with no early return, so accepting the same range again still
        /// re-fetches and redraws. All period labels go light because none of them is active.
        /// </summary>
        private void ButtonAccept_Clicked(object sender, EventArgs e)
        {
            statisticTime = StatisticTime.AnyDate;
            LabelDay.FontFamily = LightFont;
            LabelWeek.FontFamily = LightFont;
            LabelMonth.FontFamily = LightFont;
            LabelYear.FontFamily = LightFont;

            StackLayoutTimeChoice.IsVisible = false;
            StatisticsGrid.IsVisible = true;
            // The header shows the range in short two-digit-year form, while the picker labels
            // below use four-digit years.
            FirstDate.Text = PickerDate1.Date.ToString("dd.MM.yy") + " - ";
            SecondDate.Text = PickerDate2.Date.ToString("dd.MM.yy") + " ";
            GridDate.IsVisible = true;
            GridWords.IsVisible = false;

            SetChart(GetSessionsForChosenTime());
        }

        /// <summary>
        /// Only swaps the word grid back in; statisticTime stays AnyDate and the chart is not
        /// redrawn until a period label is tapped.
        /// </summary>
        private void RemoveCell_Tapped(object sender, EventArgs e)
        {
            GridDate.IsVisible = false;
            GridWords.IsVisible = true;
        }

        private void DateLabel1_Tapped(object sender, EventArgs e)
        {
            PickerDate1.Focus();
        }

        /// <summary>
        /// A start date in the future is clamped to now. Otherwise an end date earlier than the
        /// start is pulled forward to match it, and only one of the two branches runs per
        /// selection. Example: moving the start to the 10th while the end is the 5th makes the end
        /// the 10th.
        /// </summary>
        private void PickerDate1_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (PickerDate1.Date > DateTime.Now)
            {
                PickerDate1.Date = DateTime.Now;
            }

            else if (PickerDate2.Date < PickerDate1.Date)
            {
                PickerDate2.Date = PickerDate1.Date;
            }

            DateLabel1.Text = PickerDate1.Date.ToString("dd.MM.yyyy");
        }

        private void DateLabel2_Tapped(object sender, EventArgs e)
        {
            PickerDate2.Focus();
        }

        /// <summary>
        /// A future end date is clamped to now; an end earlier than the start is raised to the
        /// start, so the range never runs backwards.
        /// </summary>
        private void PickerDate2_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (PickerDate2.Date > DateTime.Now)
            {
                PickerDate2.Date = DateTime.Now;
            }

            else if (PickerDate2.Date < PickerDate1.Date)
            {
                PickerDate2.Date = PickerDate1.Date;
            }

            DateLabel2.Text = PickerDate2.Date.ToString("dd.MM.yyyy");
        }

        /// <summary>
        /// Toggles an enlarged chart and returns early while IsClickDelayed(500) reports true.
        /// Opening hides the grid and navigation, disables the master page gesture and sends
        /// "graphic" before showing ChartViewBig with the shared chart. Closing sends "return" and
        /// restores the layout.
        /// </summary>
        private void MicroChart_Tapped(object sender, EventArgs e)
        {
            if (IsClickDelayed(500))
            {
                return;
            }

            if (!ChartViewBig.IsVisible)
            {
                StatisticsGrid.IsVisible = false;
                NavigationBar.IsVisible = false;
                NavFrame.IsVisible = false;
                MasterCommonPage.IsGestureEnabled = false;
                MessagingCenter.Send(this, "graphic");
                ChartViewBig.IsVisible = true;
                ChartViewBig.Chart = chart;

            }
            else
            {
                MessagingCenter.Send(this, "return");
                MasterCommonPage.IsGestureEnabled = true;
                ChartViewBig.IsVisible = false;
                NavigationBar.IsVisible = NavFrame.IsVisible = StatisticsGrid.IsVisible = true;
            }
        }

        #endregion
    }
}
