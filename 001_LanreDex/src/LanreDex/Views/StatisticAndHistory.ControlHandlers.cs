/*
 * Handles the controls of a page that shows charging sessions either as a statistics chart or as a
 * history list. The mode buttons (cost, energy, time) and the period labels (day, week, month,
 * year) store their choice in statisticMode and statisticTime, restyle themselves, and redraw
 * through SetChart(GetSessionsForChosenTime()). SetData loads sessions behind a busy popup, then
 * either rebuilds the history list through RefreshData or shows the statistics panels. The history
 * list is paged: RefreshData shows the first ScrollPortion cells, and OnScrolled calls
 * AddScrollPortion for more when the bottom is reached, with countShowedPortion counting the cells
 * shown. The flags isHistory and buttonCalendarTap decide which panel the calendar button toggles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Analytics;
using Microcharts;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using SkiaSharp;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    public partial class StatisticAndHistory : ContentPage
    {
        /// <summary>
        /// Swaps the chart in StatisticsGrid, found by its ClassId "chart", for a new one built
        /// from chartEntries. The old one is removed first, so calls through this method leave one
        /// tagged chart in the grid.
        /// </summary>
        private void RefreshChart()
        {
            var chartView = StatisticsGrid.Children
                    .FirstOrDefault(n => n.ClassId == "chart");
            if ( chartView!= null)
            {
                StatisticsGrid.Children.Remove( StatisticsGrid.Children
                    .FirstOrDefault(n => n.ClassId == "chart")  );
            }
            
            // The chart view takes its text colour as a hex string, so mainText is converted here.
            string chartTextColor = GetHexString(mainText);
            var charts = new MAC1.LoginView.MAC1.MapView.ChartView(chartEntries, chartTextColor, false);
            charts.ClassId = "chart";
            StatisticsGrid.Children.Add(charts);
            Grid.SetRow(charts, 3);
        }
        /// <summary>
        /// Selects the cost mode. Returning early on a repeat tap skips the restyle and the chart
        /// rebuild. Each of the three mode handlers follows the same pattern: the chosen button is
        /// highlighted, the other two go back to mainText on mainBackground, and the status image
        /// and the matching summary panel are switched.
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
            ImageStatus.Source = (string)Application.Current.Resources["EGbig"];
            StackLayoutHRV.IsVisible = true;
            StackLayoutkWT.IsVisible = false;
            StackLayoutMinute.IsVisible = false;
            // The chart uses both the new mode and the current statisticTime, so the period choice
            // is kept across mode switches.
            SetChart(GetSessionsForChosenTime());
        }

        /// <summary>
        /// Selects the energy mode, the same way as the cost handler, with a blue highlight.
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
        /// Selects the time mode, the same way as the cost handler.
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
            // Unlike the other two modes, the highlighted time button uses black text on orange
            // instead of buttonTextWhite.
            ButtonMinute.TextColor = Color.FromHex("#000000");
            ButtonMinute.BackgroundColor = Color.FromHex(OrangeHex);
            ImageStatus.Source = (string)Application.Current.Resources["EObig"];
            StackLayoutHRV.IsVisible = false;
            StackLayoutkWT.IsVisible = false;
            StackLayoutMinute.IsVisible = true;
            SetChart(GetSessionsForChosenTime());
        }

        /// <summary>
        /// Selects the one-day period. Across the four period handlers, only the chosen label is
        /// drawn in BoldFont. After a custom range is loaded (StatisticTime.AnyDate in SetData),
        /// all four are light.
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

        /// <summary>
        /// Toggles the date-range chooser against the current content. In history mode that content
        /// is the reports list; in statistics mode it is the grid and the big chart. A true
        /// buttonCalendarTap means this tap opens the chooser; the flag is then flipped, so the
        /// next tap closes it.
        /// </summary>
        private void CalendarButton_Clicked(object sender, EventArgs e)
        {
            if (isHistory)
            {
                if (buttonCalendarTap)
                {
                    StackLayoutTimeChoice.IsVisible = true;
                    ScrollViewReports.IsVisible = false;
                }
                else
                {
                    StackLayoutTimeChoice.IsVisible = false;
                    ScrollViewReports.IsVisible = true;
                }
            }
            else
            {
                if (buttonCalendarTap)
                {
                    StackLayoutTimeChoice.IsVisible = true;
                    StatisticsGrid.IsVisible = false;
                    ChartViewBig.IsVisible = false;
                }
                else
                {
                    StackLayoutTimeChoice.IsVisible = false;
                    StatisticsGrid.IsVisible = true;
                    ChartViewBig.IsVisible = true;
                }   
            }

            // Clears isResultShowed because the chooser or the restored view is now shown, not a
            // fresh result.
            isResultShowed = false;
            buttonCalendarTap = !buttonCalendarTap;
        }

        private void ButtonAccept_Clicked(object sender, EventArgs e)
        {
            // Reloads with the range from DateTime.MinValue to midnight of today, which is what
            // DateTime.Now.Date gives.
            SetData(DateTime.MinValue, DateTime.Now.Date);
        }

        /// <summary>
        /// Dims the chooser and shows an ActivityIndicatorPopUp while the sessions load, then lays
        /// out the page for the current mode. At the end it closes all popups and sets
        /// buttonCalendarTap to true, so the next calendar tap opens the chooser again.
        /// </summary>
        private async void SetData(DateTime from, DateTime to)
        {
            StackLayoutTimeChoice.Opacity = 0.3;
            await Navigation.PushPopupAsync(new ActivityIndicatorPopUp(), true);
               
            await GetChargingSessions(from, to);
            Console.WriteLine(chargingSessions);
            
            isFirstLoad = false;
            StackLayoutTimeChoice.Opacity = 1;
            if (isHistory)
            {
                CalendarButton.IsEnabled = true;
                StackLayoutTimeChoice.IsVisible = false;
                ScrollViewReports.IsVisible = true;
                // Clears the old cells first, because RefreshData only clears the list when it
                // finds sessions to show; without this, stale cells would stay next to the "no
                // sessions" label.
                MainStackLayout.Children.Clear();
                RefreshData();
            }
            else
            {
                // AnyDate matches none of the four period labels, so all of them are set light.
                statisticTime = StatisticTime.AnyDate;
                LabelDay.FontFamily = LightFont;
                LabelWeek.FontFamily = LightFont;
                LabelMonth.FontFamily = LightFont;
                LabelYear.FontFamily = LightFont;
                ChartViewBig.IsVisible = true;
                StackLayoutTimeChoice.IsVisible = false;
                StatisticsGrid.IsVisible = true;
                // Shows the picker range in two-digit-year form, with " - " joining the two labels
                // into one range text.
                FirstDate.Text = PickerDate1.Date.ToString("dd.MM.yy") + " - ";
                SecondDate.Text = PickerDate2.Date.ToString("dd.MM.yy") + " ";
                GridDate.IsVisible = true;
                GridWords.IsVisible = false;
                SetChart(GetSessionsForChosenTime());
            }

            // Popups are closed only after the new content is laid out.
            await this.Navigation.PopAllPopups(true);
            isResultShowed = true;
            buttonCalendarTap = true;
        }

        /// <summary>
        /// Hides the date-range header and shows the word labels again. statisticTime is not
        /// changed here.
        /// </summary>
        private void RemoveCell_Tapped(object sender, EventArgs e)
        {
            GridDate.IsVisible = false;
            GridWords.IsVisible = true;
        }

        /// <summary>
        /// Tapping the label opens the hidden picker by giving it focus.
        /// </summary>
        private void DateLabel1_Tapped(object sender, EventArgs e)
        {
            PickerDate1.Focus();
        }

        /// <summary>
        /// A start later than now is pulled back to now. Otherwise, if the end is now earlier than
        /// the start, the end is moved up to match. For example, a start on day 10 with an end on
        /// day 8 moves the end to day 10.
        /// </summary>
        private void PickerDate1_DateSelected(object sender, DateChangedEventArgs e)
        {
            if(PickerDate1.Date > DateTime.Now)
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
        /// Keeps the end no later than now and never before the start. An end earlier than the
        /// start is raised to the start.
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
        /// Toggles a full-screen chart. Taps within 500 ms of the last one, as reported by
        /// App.IsClickDelayed, are ignored. Opening hides the grid and the navigation, turns off
        /// the master page gesture and sends "graphic"; closing sends "return" and undoes these
        /// steps.
        /// </summary>
        private void MicroChart_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }

            if (!ChartViewBig.IsVisible)
            {
                StatisticsGrid.IsVisible = false;
                NavigationBar.IsVisible = false;
                NavFrame.IsVisible = false;
                App.MasterCommonPage.IsGestureEnabled = false;
                MessagingCenter.Send(this, "graphic");
                ChartViewBig.IsVisible = true;
                // Entries are assigned before the chart is attached, so the big view draws the
                // current data.
                chart.Entries = chartEntries;
                ChartViewBig.Chart = chart;

            }
            else
            {
                MessagingCenter.Send(this, "return");
                App.MasterCommonPage.IsGestureEnabled = true;
                ChartViewBig.IsVisible = false;
                NavigationBar.IsVisible = true;
                NavFrame.IsVisible = true;
                StatisticsGrid.IsVisible = true;
            }

        }

        /// <summary>
        /// Switches to statistics. Styles are set through dynamic resources, so they follow later
        /// resource changes. Every panel is hidden until SetData finishes, and SetData then reloads
        /// the data.
        /// </summary>
        private void StatisticButton_OnClick(object sender, EventArgs e)
        {
            isHistory = false;

            StatisticButton.SetDynamicResource(BackgroundColorProperty, "HistoryAndStatisticSwitch");
            StatisticButton.SetDynamicResource(Label.TextColorProperty, "mainBackgroundColor");
            
            HistoryButton.BackgroundColor = Color.Transparent;
            HistoryButton.SetDynamicResource(Label.TextColorProperty, "mainTextColor");

            ScrollViewReports.IsVisible = false;
            StackLayoutTimeChoice.IsVisible = false;
            StatisticsGrid.IsVisible = false;
            ChartViewBig.IsVisible = false;
            
            buttonCalendarTap = true;
            SetData(DateTime.MinValue, DateTime.Now.Date);
        }

        /// <summary>
        /// Switches to history, mirroring the statistics handler, with the other button styled
        /// through the second switch resource.
        /// </summary>
        private void HistoryButton_OnClick(object sender, EventArgs e)
        {
            isHistory = true;

            HistoryButton.SetDynamicResource(BackgroundColorProperty, "HistoryAndStatisticSwitch");
            HistoryButton.SetDynamicResource(Label.TextColorProperty, "mainBackgroundColor");

            StatisticButton.SetDynamicResource(BackgroundColorProperty, "HistoryAndStatisticSwitch2");
            StatisticButton.SetDynamicResource(Label.TextColorProperty, "mainTextColor");

            StatisticsGrid.IsVisible = false;
            ChartViewBig.IsVisible = false;
            StackLayoutTimeChoice.IsVisible = false;
            ScrollViewReports.IsVisible = false;
            
            buttonCalendarTap = true;
            SetData(DateTime.MinValue, DateTime.Now.Date);
        }

        /// <summary>
        /// Detects the bottom: ContentSize.Height minus Height is the largest offset. With content
        /// of 2000 and a viewport of 800, it fires at ScrollY 1200 or more. isAddingScrollPortion
        /// blocks re-entry while the await runs. When chargingSessions is null, the lifted
        /// comparison is false, so nothing is added.
        /// </summary>
        private async void OnScrolled(object sender, ScrolledEventArgs e)
        {
            ScrollView myScrollView = sender as ScrollView;

            if (myScrollView.ContentSize.Height - myScrollView.Height <= e.ScrollY && !isAddingScrollPortion)
            {
                if (countShowedPortion < chargingSessions?.Count)
                {
                    isAddingScrollPortion = true;
                    AddScrollPortion();
                    // Awaits the closing of any open popups before the guard is released.
                    await this.Navigation.PopAllPopups(true);
                    isAddingScrollPortion = false;
                }
            }
        }

        /// <summary>
        /// Appends the next page of cells from chargingSessionsForDate, with the end clamped to the
        /// list size. For example, with 25 sessions, 20 shown and a portion of 10, end becomes 25
        /// and five cells are added. countShowedPortion moves forward only after the loop finishes.
        /// Errors are logged and reported to App Center Crashes.
        /// </summary>
        private void AddScrollPortion()
        {
            try
            {
            int end = countShowedPortion + ScrollPortion;
            if (end > chargingSessionsForDate.Count)
            {
                end = chargingSessionsForDate.Count;
            }

            for (int i = countShowedPortion; i < end; i++)
            {
                MainStackLayout.Children.Add(new ReportsStackCell(chargingSessionsForDate[i])
                {
                    BindingContext = chargingSessionsForDate[i]
                });

            }

            countShowedPortion = end;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Builds the history list: it drops unwanted sessions, copies the rest, sorts them newest
        /// first and shows the first page.
        /// </summary>
        private void RefreshData()
        {
            List<ChargingSession> chargingSessionsForPeriod = GetChargingSessionsForAnyDate();
            chargingSessionsForDate = new List<ChargingSession>();
            if ((chargingSessionsForPeriod != null && chargingSessionsForPeriod.Count != 0))
            {
                // Only sessions with no reservation time (null or 0) can be removed. Such a
                // session is dropped if it has no charge start, or if it has no charge stop and
                // its StopReason is StoppedByCustomer. Sessions with a reservation time are always
                // kept.
                chargingSessionsForPeriod.RemoveAll(cs =>
                {
                    if (cs.ReservationTime == null || cs.ReservationTime == 0)
                    {
                        if (cs.ChargeStartDateEpochtime == null)
                        {
                            return true;
                        }

                        if (cs.ChargeStopDateEpochtime == null)
                        {
                            if (cs.StopReason == StopReasonEnum.StoppedByCustomer.ToString())
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                });
                // The JSON round trip creates new ChargingSession objects, so the sorting and cell
                // binding below work on copies and not on the filtered list's instances.
                var chargingSessionsForPeriod1 = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(chargingSessionsForPeriod));
                if (chargingSessionsForPeriod1.Count > 0)
                {
                    // Comparing b with a sorts by DateForSort in descending order, newest first.
                    chargingSessionsForPeriod1.Sort((a, b) => b.DateForSort.CompareTo(a.DateForSort));
                    chargingSessionsForDate = chargingSessionsForPeriod1;
                    countShowedPortion = ScrollPortion;
                    LabelNoChargingSessions2.IsVisible = false;
                    MainStackLayout.Children.Clear();

                    // The first page is the smaller of ScrollPortion and the session count.
                    var end = chargingSessionsForPeriod1.Count < ScrollPortion ? chargingSessionsForPeriod1.Count : ScrollPortion;
                    for (int i = 0; i < end; i++)
                    {
                        MainStackLayout.Children.Add(new ReportsStackCell(chargingSessionsForPeriod1[i])
                        {
                            BindingContext = chargingSessionsForPeriod1[i]
                        });
                    }
                }
                else
                {
                    // All sessions were filtered out, so the empty-state label is shown.
                    LabelNoChargingSessions2.IsVisible = true;
                }
            }
            else
            {
                // Shown when no sessions came back for the period at all.
                LabelNoChargingSessions2.IsVisible = true;
            }
        }
    }
}
