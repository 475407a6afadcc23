/*
 * Turns a list of charging sessions into Microcharts bar entries and a running total, using two
 * page-level selections: statisticMode picks the metric (cost, energy or charge time) and
 * statisticTime picks the grouping (per session, weekday, week of month, year label or any date).
 * Sessions are first filtered in place. Each session's value is then either added as its own entry
 * or summed into a dictionary bucket that becomes one entry per key. The result is stored in the
 * chartEntries field, and the metric's total is written to one of three summary labels.
 * RefreshChart is then called to redraw the chart, and the chart field must already exist because
 * its LabelColor is set before any entry is built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Norrivio.Chargers.BackendCommon;
using Microcharts;
using SkiaSharp;
using LanreDex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Entry = Microcharts.Entry;

namespace LanreDex.Views
{
    public partial class StatisticAndHistory : ContentPage 
    {
        /// <summary>
        /// Builds chartEntries and the summary label for the current statisticMode and
        /// statisticTime. It mutates the list passed in, because RemoveAll works on the caller's
        /// List object. The switch on statisticMode has no default, so an unlisted mode leaves
        /// chartEntries empty and no summary label changes before RefreshChart runs.
        /// </summary>
        private void SetChart(List<ChargingSession> chargingSessions)
        {
            // The null-conditional comparison is true only for a non-null list with zero items;
            // for a null list, null == 0 evaluates to false and control goes to the else branch.
            // The emptiness test runs before the filter below, so a list whose sessions are all
            // filtered out still goes through chart building, just with no entries.
            if (chargingSessions?.Count == 0)
            {
                LabelNoChargingSessions.IsVisible = true;

                // The chart view is found in StatisticsGrid by its ClassId of "chart" and is
                // removed only if present, so calling this repeatedly with empty lists does
                // nothing after the first removal.
                if (StatisticsGrid.Children.FirstOrDefault(n => n.ClassId == "chart") != null)
                {
                    StatisticsGrid.Children.Remove(StatisticsGrid.Children
                        .FirstOrDefault(n => n.ClassId == "chart"));
                }

                // A chained assignment: all three totals (energy, minutes, cost) are reset to the
                // same "0" string, whichever mode is active.
                LabelSumkWT.Text = LabelSumMin.Text = LabelSumHRV.Text = "0";
            }
            else
            {
                LabelNoChargingSessions.IsVisible = false;

                // A session is dropped only when it has no reservation time (null or 0) and, in
                // addition, either has no start epoch time, or has no stop epoch time and was
                // stopped by the customer. Because && binds tighter than ||, the last two
                // conditions group together. Example: ReservationTime 0, start set, stop null,
                // StopReason "StoppedByCustomer" is removed; the same session with ReservationTime
                // 15 is kept.
                chargingSessions.RemoveAll(cs =>
                    (cs.ReservationTime == 0 ||
                    cs.ReservationTime == null) &&
                    (cs.ChargeStartDateEpochtime == null ||
                    cs.ChargeStopDateEpochtime == null &&
                    cs.StopReason == StopReasonEnum.StoppedByCustomer.ToString()));

                // The capacity is only a size hint. Grouped modes add one entry per bucket, so the
                // final count can be smaller than the session count.
                chartEntries = new List<Entry>(chargingSessions.Count);

                // Shared accumulators for every mode: sum collects the metric total, while hours,
                // minutes and result are used only by the Time mode to turn a minute total into an
                // h:mm number.
                double sum = 0;
                double hours = 0;
                double minutes = 0;
                int valuesCount = 0;
                double result = 0;

                // The colour comes from GetHexString applied to mainText and is parsed with
                // SKColor.Parse as the chart's axis label colour in each of the three modes.
                string mainHex = GetHexString(mainText);

                switch (statisticMode)
                {
                    case StatisticMode.Cost:
                        chart.LabelColor = SKColor.Parse(mainHex);

                        switch (statisticTime)
                        {
                            case StatisticTime.Day:
                                foreach (ChargingSession charge in chargingSessions)
                                {
                                    // The cost starts as the session's PaymentAmount. Nullable
                                    // arithmetic applies here, so a null amount or rate gives a
                                    // null product.
                                    var value = charge.PaymentAmount;

                                    // The amount is converted only when the tariff currency
                                    // differs from the customer's default currency and an exchange
                                    // rate is present. Example: 10 with a rate of 1.1 becomes 11.
                                    // With a null rate, the original amount is kept unconverted.
                                    if (charge.Tariff.Currency != App.CustomerData.DefaultCurrency &&
                                        charge.Payment.ExchangeRate != null)
                                    {
                                        value = charge.PaymentAmount * charge.Payment.ExchangeRate;
                                    }

                                    // Day grouping: one green bar per session, labelled through
                                    // GetStatisticLableStr with "Day". The value label is the
                                    // unrounded double printed in the current culture.
                                    chartEntries.Add(new Entry((float)value.Value)
                                    {
                                        Color = SKColor.Parse(GreenHex),
                                        Label = charge.GetStatisticLableStr(
                                            StatisticTime.Day.ToString(), Resource.Culture),
                                        ValueLabel = value.ToString()
                                    });

                                    // The total is accumulated per session rather than from the
                                    // chart entries, so it equals the sum of the bars in every
                                    // grouping of this mode.
                                    sum += (double)value;
                                    valuesCount++;
                                }

                                break;

                            case StatisticTime.Week:
                                // Week grouping: costs are summed per weekday name, so all Tuesday
                                // sessions collapse into one bar whatever the calendar week.
                                var weekDictionary = new Dictionary<string, double?>();

                                foreach (ChargingSession charge in chargingSessions)
                                {
                                    var value = charge.PaymentAmount;

                                    if (charge.Tariff.Currency != App.CustomerData.DefaultCurrency &&
                                        charge.Payment.ExchangeRate != null)
                                    {
                                        value = charge.PaymentAmount * charge.Payment.ExchangeRate;
                                    }

                                    // The key is the weekday name of ChargeStopDate, localised by
                                    // Resource.Culture, so the labels follow the app's resource
                                    // language rather than the device culture.
                                    string dayName = Resource.Culture.DateTimeFormat
                                        .GetDayName(((DateTime)charge.ChargeStopDate).DayOfWeek);
                                    if (weekDictionary.ContainsKey(dayName)) 
                                    {
                                        // Adding to an existing bucket uses nullable addition, so
                                        // the bucket becomes null if either side is null.
                                        weekDictionary[dayName] = weekDictionary[dayName] + value;
                                    }
                                    else
                                    {
                                        weekDictionary.Add(dayName, value);
                                    }

                                    sum += (double)value;
                                    valuesCount++;
                                }

                                // One bar per distinct weekday name that had at least one session;
                                // weekdays without sessions get no bar.
                                foreach (KeyValuePair<string, double?> entry in weekDictionary)
                                {
                                    chartEntries.Add(new Entry((float)entry.Value)
                                    {
                                        Color = SKColor.Parse(GreenHex),
                                        Label = entry.Key,
                                        ValueLabel = entry.Value.ToString()
                                    });
                                }

                                break;

                            case StatisticTime.Month:
                                var monthDictionary = new Dictionary<int, double?>();

                                foreach (ChargingSession charge in chargingSessions)
                                {
                                    var value = charge.PaymentAmount;

                                    if (charge.Tariff.Currency != App.CustomerData.DefaultCurrency &&
                                        charge.Payment.ExchangeRate != null)
                                    {
                                        value = charge.PaymentAmount * charge.Payment.ExchangeRate;
                                    }

                                    // If the date arithmetic below throws (for example, casting a
                                    // null ChargeStopDate to DateTime), the exception is only
                                    // logged and the session lands in bucket 0.
                                    int weekInMonth = 0;

                                    try
                                    {
                                        DateTime firstMonthDay = new DateTime(
                                            ((DateTime)charge.ChargeStopDate).Year,
                                            ((DateTime)charge.ChargeStopDate).Month, 1);
                                        // DayOfWeek formatted with "D" gives "0" for Sunday
                                        // through "6" for Saturday. Replacing '0' with '7'
                                        // renumbers the week so Monday is 1 and Sunday is 7.
                                        short firstMonthWeekDayNumber = Convert.ToInt16((firstMonthDay.DayOfWeek)
                                            .ToString("D").Replace('0', '7'));

                                        // Weeks are counted from Monday. Example: a month starting
                                        // on Wednesday (3) puts day 5, a Sunday, at (5+3-2)/7+1 =
                                        // 1, and day 6, a Monday, at (6+3-2)/7+1 = 2. For a month
                                        // starting on Monday (1), days 1 to 7 map to week 1 and
                                        // day 8 to week 2.
                                        weekInMonth = (((DateTime)charge.ChargeStopDate).Day +
                                            firstMonthWeekDayNumber - 2) / 7 + 1;
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(ex.Message);
                                    }

                                    if (monthDictionary.ContainsKey(weekInMonth))
                                    {
                                        monthDictionary[weekInMonth] = monthDictionary[weekInMonth] + value;
                                    }
                                    else
                                    {
                                        monthDictionary.Add(weekInMonth, value);
                                    }

                                    sum += (double)value;
                                    valuesCount++;
                                }

                                // Each week-of-month bucket becomes a bar labelled with its number
                                // followed by Resource.TextWeekSmall. The value label stays
                                // unrounded.
                                foreach (KeyValuePair<int, double?> entry in monthDictionary)
                                {
                                    chartEntries.Add(new Entry((float)entry.Value)
                                    {
                                        Color = SKColor.Parse(GreenHex),
                                        Label = entry.Key.ToString() + " " + Resource.TextWeekSmall,
                                        ValueLabel = entry.Value.ToString()
                                    });
                                }

                                break;

                            case StatisticTime.Year:
                                var yearDictionary = new Dictionary<string, double?>();

                                foreach (ChargingSession charge in chargingSessions)
                                {
                                    var value = charge.PaymentAmount;

                                    if (charge.Tariff.Currency != App.CustomerData.DefaultCurrency &&
                                        charge.Payment.ExchangeRate != null)
                                    {
                                        value = charge.PaymentAmount * charge.Payment.ExchangeRate;
                                    }

                                    // Inside the Year case, statisticTime.ToString() is "Year", so
                                    // sessions are grouped by whatever label GetStatisticLableStr
                                    // produces for that period name.
                                    string label = charge.GetStatisticLableStr(
                                        statisticTime.ToString(), Resource.Culture);
                                    if (yearDictionary.ContainsKey(label))
                                    {
                                        yearDictionary[label] = yearDictionary[label] + value;
                                    }
                                    else
                                    {
                                        yearDictionary.Add(label, value);
                                    }

                                    valuesCount++;
                                    sum += (double)value;
                                }

                                foreach (KeyValuePair<string, double?> entry in yearDictionary)
                                {
                                    // Unlike the Day, Week and Month cost bars, the year buckets
                                    // show a value label rounded to two decimals with Math.Round.
                                    chartEntries.Add(new Entry((float)entry.Value)
                                    {
                                        Color = SKColor.Parse(GreenHex),
                                        Label = entry.Key.ToString(),
                                        ValueLabel = Math.Round((double)entry.Value, 2).ToString()
                                    });
                                }

                                break;

                            case StatisticTime.AnyDate:
                                foreach (ChargingSession charge in chargingSessions)
                                {
                                    var value = charge.PaymentAmount;

                                    if (charge.Tariff.Currency != App.CustomerData.DefaultCurrency && 
                                        charge.Payment.ExchangeRate != null)
                                    {
                                        value = charge.PaymentAmount * charge.Payment.ExchangeRate;
                                    }

                                    // AnyDate is ungrouped like Day, but it passes "AnyDate" to
                                    // GetStatisticLableStr and rounds the value label to two
                                    // decimals.
                                    chartEntries.Add(new Entry((float)value)
                                    {
                                        Color = SKColor.Parse(GreenHex),
                                        Label = charge.GetStatisticLableStr(
                                            statisticTime.ToString(), Resource.Culture),
                                        ValueLabel = Math.Round((double)value, 2).ToString()
                                    });

                                    // valuesCount still equals the index of the entry just added:
                                    // chartEntries started empty, and each pass adds exactly one
                                    // entry before the counter is incremented.
                                    if (chartEntries[valuesCount].Label == null)
                                    {
                                        Console.WriteLine();
                                    }

                                    sum += (double)value;
                                    valuesCount++;
                                }

                                break;
                        }

                        // The invariant culture always prints a period as the decimal separator,
                        // with exactly two decimals. Example: 3.1 becomes "3.10", whatever
                        // Resource.Culture is.
                        LabelSumHRV.Text = sum.ToString(
                            "0.00", System.Globalization.CultureInfo.InvariantCulture);

                        break;

                    case StatisticMode.EnergyKVH:
                        chart.LabelColor = SKColor.Parse(mainHex);

                        switch (statisticTime)
                        {
                            case StatisticTime.Day:
                                foreach (ChargingSession charge in chargingSessions)
                                {
                                    // Energy mode mirrors the cost groupings with blue bars and
                                    // EnergyConsumed as the value, with no currency conversion.
                                    // Day and AnyDate take their value label from the session's
                                    // PassedKWHourStr rather than formatting the number here.
                                    chartEntries.Add(new Entry((float)charge.EnergyConsumed)
                                    {
                                        Color = SKColor.Parse(BlueHex),
                                        Label = charge.GetStatisticLableStr(
                                            StatisticTime.Day.ToString(), Resource.Culture),
                                        ValueLabel = charge.PassedKWHourStr
                                    });

                                    valuesCount++;
                                    // The energy total is summed per session and written to
                                    // LabelSumkWT after the grouping switch.
                                    sum += (double)charge.EnergyConsumed;
                                }

                                break;

                            case StatisticTime.Week:
                                var weekDictionary = new Dictionary<string, double?>();

                                foreach (ChargingSession charge in chargingSessions)
                                {
                                    // Weekday buckets use the same Resource.Culture day names as
                                    // the cost mode, with nullable addition of EnergyConsumed.
                                    string dayName = Resource.Culture.DateTimeFormat
                                        .GetDayName(((DateTime)charge.ChargeStopDate).DayOfWeek);
                                    if (weekDictionary.ContainsKey(dayName))
                                    {
                                        weekDictionary[dayName] =
                                            weekDictionary[dayName] + charge.EnergyConsumed;
                                    }
                                    else
                                    {
                                        weekDictionary.Add(dayName, charge.EnergyConsumed);
                                    }

                                    valuesCount++;
                                    sum += (double)charge.EnergyConsumed;
                                }

                                foreach (KeyValuePair<string, double?> entry in weekDictionary)
                                {
                                    // Grouped energy bars (weekday, week of month, year) all show
                                    // their summed value rounded to two decimals.
                                    chartEntries.Add(new Entry((float)entry.Value)
                                    {
                                        Color = SKColor.Parse(BlueHex),
                                        Label = entry.Key,
                                        ValueLabel = Math.Round((double)entry.Value, 2).ToString()
                                    });
                                }

                                break;

                            case StatisticTime.Month:
                                var monthDictionary = new Dictionary<int, double?>();

                                foreach (ChargingSession charge in chargingSessions)
                                {
                                    // Week-of-month numbering is the same Monday-based formula as
                                    // in the cost mode, with bucket 0 used when the date cannot be
                                    // read.
                                    int weekInMonth = 0;

                                    try
                                    {
                                        DateTime firstMonthDay = new DateTime(
                                            ((DateTime)charge.ChargeStopDate).Year,
                                            ((DateTime)charge.ChargeStopDate).Month, 1);
                                        short firstMonthWeekDayNumber = Convert.ToInt16((firstMonthDay.DayOfWeek)
                                            .ToString("D").Replace('0', '7'));

                                        weekInMonth = (((DateTime)charge.ChargeStopDate).Day +
                                            firstMonthWeekDayNumber - 2) / 7 + 1;
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(ex.Message);
                                    }

                                    if (monthDictionary.ContainsKey(weekInMonth))
                                    {
                                        monthDictionary[weekInMonth] =
                                            monthDictionary[weekInMonth] + charge.EnergyConsumed;
                                    }
                                    else
                                    {
                                        monthDictionary.Add(weekInMonth, charge.EnergyConsumed);
                                    }

                                    sum += (double)charge.EnergyConsumed;
                                    valuesCount++;
                                }

                                foreach (KeyValuePair<int, double?> entry in monthDictionary)
                                {
                                    chartEntries.Add(new Entry((float)entry.Value)
                                    {
                                        Color = SKColor.Parse(BlueHex),
                                        Label = entry.Key.ToString() + " " + Resource.TextWeekSmall,
                                        ValueLabel = Math.Round((double)entry.Value, 2).ToString()
                                    });
                                }

                                break;

                            case StatisticTime.Year:
                                var yearDictionary = new Dictionary<string, double?>();

                                foreach (ChargingSession charge in chargingSessions)
                                {
                                    string label = charge.GetStatisticLableStr(
                                        statisticTime.ToString(), Resource.Culture);
                                    if (yearDictionary.ContainsKey(label))
                                    {
                                        // Year buckets are keyed by the GetStatisticLableStr label
                                        // for "Year", as in the cost mode.
                                        yearDictionary[label] = yearDictionary[label] + charge.EnergyConsumed;
                                    }
                                    else
                                    {
                                        yearDictionary.Add(label, charge.EnergyConsumed);
                                    }

                                    valuesCount++;
                                    sum += (double)charge.EnergyConsumed;
                                }

                                foreach (KeyValuePair<string, double?> entry in yearDictionary)
                                {
                                    chartEntries.Add(new Entry((float)entry.Value)
                                    {
                                        Color = SKColor.Parse(BlueHex),
                                        Label = entry.Key.ToString(),
                                        ValueLabel = Math.Round((double)entry.Value, 2).ToString()
                                    });
                                }

                                break;

                            case StatisticTime.AnyDate:
                                foreach (ChargingSession charge in chargingSessions)
                                {
                                    // Ungrouped AnyDate bars show PassedKWHourStr, like the Day
                                    // grouping in this mode.
                                    chartEntries.Add(new Entry((float)charge.EnergyConsumed)
                                    {
                                        Color = SKColor.Parse(BlueHex), 
                                        Label = charge.GetStatisticLableStr(
                                            statisticTime.ToString(), Resource.Culture),
                                        ValueLabel = charge.PassedKWHourStr
                                    });

                                    valuesCount++;
                                    sum += (double)charge.EnergyConsumed;
                                }

                                break;
                        }

                        // The energy total uses the same invariant two-decimal format as the cost
                        // total.
                        LabelSumkWT.Text = sum.ToString(
                            "0.00", System.Globalization.CultureInfo.InvariantCulture);

                        break;

                    case StatisticMode.Time:
                        chart.LabelColor = SKColor.Parse(mainHex);

                        switch (statisticTime)
                        {
                            case StatisticTime.Day:
                                foreach (ChargingSession charge in chargingSessions)
                                {
                                    // ChargeTime is a nullable long, so dividing by 60 is integer
                                    // division and truncates before the cast to float. Example:
                                    // 150 becomes 2. Day and AnyDate bars are therefore whole
                                    // minutes, with PassedTimeWithSignsStr as their value label.
                                    chartEntries.Add(new Entry((float)(charge.ChargeTime / 60))
                                    {
                                        Color = SKColor.Parse(OrangeHex),
                                        Label = charge.GetStatisticLableStr(
                                            StatisticTime.Day.ToString(), Resource.Culture),
                                        ValueLabel = charge.PassedTimeWithSignsStr
                                    });

                                    valuesCount++;
                                    // Each session adds its own truncated minute count to the
                                    // total, so two sessions of 150 contribute 2 + 2 = 4.
                                    sum += (double)(charge.ChargeTime / 60);
                                }

                                break;

                            case StatisticTime.Week:
                                var weekDictionary = new Dictionary<string, double?>();

                                foreach (ChargingSession charge in chargingSessions)
                                {
                                    string dayName = Resource.Culture.DateTimeFormat
                                        .GetDayName(((DateTime)charge.ChargeStopDate).DayOfWeek);

                                    // Grouped time buckets store the raw ChargeTime, not minutes.
                                    // The bucket formatting below reads these totals as seconds
                                    // through TimeSpan.FromSeconds.
                                    long? value = charge.ChargeTime;
                                    if (weekDictionary.ContainsKey(dayName))
                                    {
                                        weekDictionary[dayName] = 
                                            weekDictionary[dayName] + value;
                                    }
                                    else
                                    {
                                        weekDictionary.Add(dayName, value);
                                    }

                                    valuesCount++;
                                    sum += (double)(charge.ChargeTime / 60);
                                }

                                foreach (KeyValuePair<string, double?> entry in weekDictionary)
                                {
                                    // A negative bucket total is clamped to a zero TimeSpan for
                                    // the hour test and the minutes-only text. The bar value
                                    // itself still uses the unclamped total.
                                    TimeSpan timeSpent = entry.Value < 0 
                                        ? TimeSpan.FromSeconds(0) 
                                        : TimeSpan.FromSeconds((double)entry.Value);

                                    string value;
                                    // The text uses hours and minutes once the bucket reaches a
                                    // full hour. Example: 5430 seconds gives TotalHours 1.508, so
                                    // "01" plus Resource.Texth. The remaining 5430 - 3600 = 1830
                                    // seconds give 30 whole minutes, printed unpadded and followed
                                    // by Resource.Textm.
                                    if ((int)timeSpent.TotalHours > 0)
                                    {
                                        value = ((int)timeSpent.TotalHours)
                                            .ToString("D2") + Resource.Texth + 
                                            " " + ((int)TimeSpan.FromSeconds((int)((double)entry.Value - 
                                            (int)timeSpent.TotalHours * 3600)).TotalMinutes)
                                            .ToString() + Resource.Textm;
                                    }
                                    else
                                    {
                                        // Under an hour, only minutes are shown, padded to two
                                        // digits and separated from Resource.Textm by a space.
                                        // Example: 300 seconds gives "05".
                                        value = ((int)(timeSpent.TotalMinutes))
                                            .ToString("D2") + " " + Resource.Textm;
                                    }

                                    // The bar height is the bucket's raw summed ChargeTime, while
                                    // the value label is the formatted hours and minutes text.
                                    chartEntries.Add(new Entry((float)entry.Value)
                                    {
                                        Color = SKColor.Parse(OrangeHex),
                                        Label = entry.Key,
                                        ValueLabel = value
                                    });
                                }

                                break;

                            case StatisticTime.Month:
                                var monthDictionary = new Dictionary<int, double?>();

                                foreach (ChargingSession charge in chargingSessions)
                                {
                                    int weekInMonth = 0;

                                    try
                                    {
                                        DateTime firstMonthDay = new DateTime(((DateTime)charge.ChargeStopDate).Year,
                                            ((DateTime)charge.ChargeStopDate).Month, 1);
                                        short firstMonthWeekDayNumber = Convert.ToInt16((firstMonthDay.DayOfWeek)
                                            .ToString("D").Replace('0', '7'));

                                        weekInMonth = (((DateTime)charge.ChargeStopDate).Day + 
                                            firstMonthWeekDayNumber - 2) / 7 + 1;
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(ex.Message);
                                    }

                                    // As in the weekday case, the week-of-month buckets accumulate
                                    // raw ChargeTime while the total below adds truncated minutes.
                                    long? value = charge.ChargeTime;
                                    if (monthDictionary.ContainsKey(weekInMonth))
                                    {
                                        monthDictionary[weekInMonth] = monthDictionary[weekInMonth]
                                            + value;
                                    }
                                    else
                                    {
                                        monthDictionary.Add(weekInMonth, value);
                                    }

                                    valuesCount++;
                                    sum += (double)(charge.ChargeTime / 60);
                                }

                                foreach (KeyValuePair<int, double?> entry in monthDictionary)
                                {
                                    TimeSpan timeSpent = entry.Value < 0 
                                        ? TimeSpan.FromSeconds(0) 
                                        : TimeSpan.FromSeconds((double)entry.Value);

                                    string value;
                                    if ((int)timeSpent.TotalHours > 0)
                                    {
                                        value = ((int)timeSpent.TotalHours)
                                            .ToString("D2") + Resource.Texth + 
                                            " " + ((int)TimeSpan.FromSeconds((int)((double)entry.Value - 
                                            (int)timeSpent.TotalHours * 3600)).TotalMinutes)
                                            .ToString() + Resource.Textm;
                                    }
                                    else
                                    {
                                        value = ((int)(timeSpent.TotalMinutes)).ToString("D2") + 
                                            " " + Resource.Textm;
                                    }

                                    // Bars are labelled with the Monday-based week number plus
                                    // Resource.TextWeekSmall, and use the same hour and minute
                                    // value label rules as the weekday buckets.
                                    chartEntries.Add(new Entry((float)entry.Value)
                                    {
                                        Color = SKColor.Parse(OrangeHex),
                                        Label = entry.Key.ToString() + " " + Resource.TextWeekSmall,
                                        ValueLabel = value
                                    });
                                }

                                break;

                            case StatisticTime.Year:
                                var yearDictionary = new Dictionary<string, double?>();
                                
                                foreach (ChargingSession charge in chargingSessions)
                                {
                                    string label = charge.GetStatisticLableStr(
                                        statisticTime.ToString(), Resource.Culture);
                                    
                                    // Year buckets are keyed by the "Year" label from
                                    // GetStatisticLableStr and hold the raw ChargeTime sum for
                                    // each label.
                                    long? value = charge.ChargeTime;
                                    if (yearDictionary.ContainsKey(label))
                                    {
                                        yearDictionary[label] = yearDictionary[label]
                                            + value;
                                    }
                                    else
                                    {
                                        yearDictionary.Add(label, value);
                                    }

                                    valuesCount++;
                                    sum += (double)(charge.ChargeTime / 60);
                                }

                                foreach (KeyValuePair<string, double?> entry in yearDictionary)
                                {
                                    TimeSpan timeSpent = entry.Value < 0 
                                        ? TimeSpan.FromSeconds(0) 
                                        : TimeSpan.FromSeconds((double)entry.Value);

                                    string value;
                                    if ((int)timeSpent.TotalHours > 0)
                                    {
                                        value = ((int)timeSpent.TotalHours)
                                            .ToString("D2") + Resource.Texth + 
                                            " " + ((int)TimeSpan.FromSeconds((int)((double)entry.Value - 
                                            (int)timeSpent.TotalHours * 3600)).TotalMinutes)
                                            .ToString() + Resource.Textm;
                                    }
                                    else
                                    {
                                        value = ((int)(timeSpent.TotalMinutes)).ToString("D2") + 
                                            " " + Resource.Textm;
                                    }

                                    // Each year label becomes one orange bar whose value is the
                                    // raw summed ChargeTime and whose label text follows the same
                                    // hour and minute rules.
                                    chartEntries.Add(new Entry((float)entry.Value)
                                    {
                                        Color = SKColor.Parse(OrangeHex),
                                        Label = entry.Key.ToString(),
                                        ValueLabel = value
                                    });
                                }

                                break;

                            case StatisticTime.AnyDate:
                                foreach (ChargingSession charge in chargingSessions)
                                {
                                    // AnyDate bars, like Day bars, are truncated whole minutes
                                    // with PassedTimeWithSignsStr as the value label.
                                    chartEntries.Add(new Entry((float)(charge.ChargeTime / 60))
                                    {
                                        Color = SKColor.Parse(OrangeHex), 
                                        Label = charge.GetStatisticLableStr(
                                            statisticTime.ToString(), Resource.Culture),
                                        ValueLabel = charge.PassedTimeWithSignsStr
                                    });

                                    valuesCount++;
                                    sum += (double)(charge.ChargeTime / 60);
                                }

                                break;
                        }

                        // The minute total is split by repeatedly taking away 60 and adding 100 to
                        // hours. Example: 150 goes to 90 with hours 100, then to 30 with hours
                        // 200, and the loop stops because 30 is not above 60.
                        result = sum;
                        while (result > 60)
                        {
                            result -= 60;
                            hours += 100;
                        }
                        minutes = result;
                        // Hours are kept as multiples of 100 so the minutes sit in the last two
                        // digits. Example: 200 + 30 = 230.
                        sum = hours + minutes;

                        // In the custom format "0:00" the colon is a literal between digit
                        // placeholders, so 230 prints as "2:30" and 45 as "0:45". Extra leading
                        // digits are kept, so 100030 prints as "1000:30".
                        LabelSumMin.Text = sum.ToString(
                            "0:00", System.Globalization.CultureInfo.InvariantCulture);

                        break;
                }

                // Runs only on the non-empty path, after chartEntries is fully built for the
                // selected mode. The empty path removes the chart view instead of refreshing it.
                RefreshChart();
            }
        }
    }
}
