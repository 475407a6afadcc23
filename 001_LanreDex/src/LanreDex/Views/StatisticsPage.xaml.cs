/*
 * Shows the user's charging-session statistics. OnAppearing requests finished sessions from the
 * data manager behind an activity-indicator popup and keeps them sorted by stop date. It then
 * resets the view to cost mode and the current day and passes the filtered sessions to SetChart.
 * The period filters select from that shared sorted list by comparing stop dates with DateTime.Now
 * or the two date pickers. GroupForWeek turns a week's sessions into one summed entry per day,
 * with zero entries for days without sessions. Back handling and OnDisappearing both leave the
 * enlarged chart view and restore the navigation bar and statistics grid.
 */
using Norrivio.Chargers.BackendCommon;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using LanreDex.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using LanreDex.Helpers;
using Norrivio.Utilities;
using System.Reflection;
using System.Linq;
using System.Globalization;
using Newtonsoft.Json;
using LanreDex.DataProvider;
using Microcharts.Forms;
using Microcharts;
using SkiaSharp;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticsPage : ContentCommonPage
    {
        /// <summary>
        /// Read in the constructor and again on every OnAppearing, so SetStaticLabels translates
        /// the currency with the current setting.
        /// </summary>
        private LanguageEnum language;

        /// <summary>
        /// Green is used for the selected mode button's background and for the chart's label color.
        /// </summary>
        private const string GreenHex = "#41A250";
        private const string BlueHex = "#00A1D3";
        private const string OrangeHex = "#FFBD2E";

        /// <summary>
        /// The selected period label gets BoldFont and the other period labels get LightFont;
        /// OnAppearing marks Day this way.
        /// </summary>
        private const string BoldFont = "Roboto-Bold";
        private const string LightFont = "Roboto-Light.ttf#Roboto-Light";

        private Color buttonTextWhite = Color.FromHex("#FFFFFF");
        private Color mainText;
        private Color mainBackground;

        /// <summary>
        /// Holds only sessions that have a ChargeStopDate, sorted ascending by it, so the period
        /// filters can read ChargeStopDate.Value directly; stays empty if loading returns nothing.
        /// </summary>
        private List<ChargingSession> chargingSessions = new List<ChargingSession>();
        /// <summary>
        /// The current mode and period, reset to Cost and Day each time the page loads its data.
        /// </summary>
        private StatisticMode statisticMode;
        private StatisticTime statisticTime;

        private List<Microcharts.Entry> chartEntries = new List<Microcharts.Entry>();
        /// <summary>
        /// One shared line chart instance with spline lines, circle points and horizontal labels in
        /// the green color.
        /// </summary>
        private Chart chart = new LineChart
        {
            LabelsTypeface = SKTypeface.FromFamilyName("Roboto-Light"),
            ValueLabelOrientation = Orientation.Horizontal,
            BackgroundColor = SKColors.Transparent,
            LabelOrientation = Orientation.Horizontal,
            LabelTextSize = 26,
            LabelColor = SKColor.Parse(GreenHex),
            PointMode = PointMode.Circle,
            PointSize = 12,
            LineMode = LineMode.Spline,
            LineSize = 12
        };

        private bool buttonCalendarTap;

        public StatisticsPage()
        {
            // The language is read before InitializeComponent; the font sizes are set after it,
            // because the named buttons exist only once the XAML is loaded.
            this.language = App.GetProperty(nameof(SettingsPage.Language), LanguageEnum.en);

            InitializeComponent();
            this.ButtonHRV.FontSize = 15;
            this.ButtonkWT.FontSize = 15;
            this.ButtonMinute.FontSize = 15;
        }

        public Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

        /// <summary>
        /// Fills every fixed label from the resource strings and labels the cost button and the sum
        /// label with the customer's currency.
        /// </summary>
        public void SetStaticLabels()
        {
            this.ButtonMinute.Text = Res.ReportsResource.Hour;
            this.ButtonkWT.Text = Res.ChargingResource.kWh;
            this.ButtonAccept.Text = Res.ReportsResource.Accept;
            this.LabelKWT.Text = Res.ChargingResource.kWh;
            this.LabelMin.Text = Res.ChargingResource.mm;
            this.LabelChas.Text = Res.ChargingResource.hh;
            this.FirstDate.Text = Res.ReportsResource.Day;
            this.SecondDate.Text = Res.ReportsResource.Day;
            this.LabelDay.Text = Res.ReportsResource.Day;
            this.LabelWeek.Text = Res.ReportsResource.Week;
            this.LabelMonth.Text = Res.ReportsResource.Month;
            this.LabelYear.Text = Res.ReportsResource.Year;
            this.LabelNoChargingSessions.Text = Res.ReportsResource.NoChargingSessions;
            this.LabelStringPeriod.Text = Res.ReportsResource.SelectPeriod + ":";
            this.LabelFromDate.Text = Res.ReportsResource.From;
            this.LabelByDate.Text = Res.ReportsResource.By;
            this.LabelStatistic.Text = Res.ReportsResource.Statistic;
            CurrencyEnum currietion = CurrencyEnum.UAH;
            // A null customer or currency is passed as an empty string; the parsed value's
            // translation in the cached language becomes both currency texts.
            _ = Enum.TryParse(App.CustomerData?.DefaultCurrency ?? string.Empty, out currietion);
            this.ButtonHRV.Text = currietion.GetTranslation(language);
            this.LabelSumHRVCurr.Text = currietion.GetTranslation(language);
        }

        protected override async void OnAppearing()
        {
            this.language = App.GetProperty(nameof(SettingsPage.Language), LanguageEnum.en);
            // After an application resume, the data reload is skipped and the flag is cleared, so
            // only the next appearance reloads.
            if (!App.IsApplicationAfterResume)
            {
                await Navigation.PushPopupAsync(new ActivityIndicatorPopUp(), true);

                // Theme colors come from the application resources, so the unselected buttons
                // match the current theme.
                mainText = (Color)Application.Current.Resources["mainTextColor"];
                mainBackground = (Color)Application.Current.Resources["mainBackgroundColor"];
                ImageStatus.Source = (string)Application.Current.Resources["EGbig"];

                // Cost is the selected mode on load: its button is white on green and the other
                // two use the theme colors.
                ButtonHRV.TextColor = buttonTextWhite;
                ButtonHRV.BackgroundColor = Color.FromHex(StatisticsPage.GreenHex);
                ButtonkWT.TextColor = mainText;
                ButtonkWT.BackgroundColor = mainBackground;
                ButtonMinute.TextColor = mainText;
                ButtonMinute.BackgroundColor = mainBackground;

                GridDate.IsVisible = false;
                GridWords.IsVisible = true;
                StackLayoutTimeChoice.IsVisible = false;
                StatisticsGrid.IsVisible = true;

                DateLabel1.Text = PickerDate1.Date.ToString("dd.MM.yyyy");
                DateLabel2.Text = PickerDate2.Date.ToString("dd.MM.yyyy");

                // DateTime.MinValue as start with today as end requests all history up to today;
                // the popup stays up until this load finishes.
                await GetChargingSessions(DateTime.MinValue, DateTime.Now.Date);
                StackLayoutTimeChoice.IsVisible = false;
                StatisticsGrid.IsVisible = true;

                // The activity popup is closed before the cost layout is shown and the chart is
                // built.
                await Navigation.PopAllPopups(true);

                StackLayoutHRV.IsVisible = true;
                StackLayoutkWT.IsVisible = false;
                StackLayoutMinute.IsVisible = false;

                LabelDay.FontFamily = BoldFont;
                LabelWeek.FontFamily = LightFont;
                LabelMonth.FontFamily = LightFont;
                LabelYear.FontFamily = LightFont;

                // The mode and period must be set before GetSessionsForChosenTime runs, because
                // that call reads them to choose the filter.
                statisticMode = StatisticMode.Cost;
                statisticTime = StatisticTime.Day;

                SetChart(GetSessionsForChosenTime());
            }
            else
            {
                App.IsApplicationAfterResume = false;
            }

            // Runs in both branches, so the labels follow a language change even when the reload
            // is skipped after a resume.
            SetStaticLabels();

            base.OnAppearing();
        }

        /// <summary>
        /// Closes the innermost open view first: the time-choice panel, then the enlarged chart,
        /// and only otherwise the main menu.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (this.StackLayoutTimeChoice.IsVisible)
            {
                this.StackLayoutTimeChoice.IsVisible = false;
                this.StatisticsGrid.IsVisible = true;
            }
            else if (this.ChartViewBig.IsVisible)
            {
                // Leaving the enlarged chart sends "return" through MessagingCenter and re-enables
                // the master page's gesture.
                MessagingCenter.Send(this, "return");
                App.MasterCommonPage.IsGestureEnabled = true;
                this.ChartViewBig.IsVisible = false;
                this.NavigationBar.IsVisible = true;
                this.StatisticsGrid.IsVisible = true;
            }
            else
            {
                App.OpenMainMenu();
            }
            // Returning true stops Xamarin.Forms from doing its default back navigation, because
            // this method has already handled the press.
            return true;
        }

        /// <summary>
        /// Restores the normal layout if the page is left while the enlarged chart is showing, so
        /// it does not reappear in that state.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (this.ChartViewBig.IsVisible)
            {
                MessagingCenter.Send(this, "return");
                App.MasterCommonPage.IsGestureEnabled = true;
                this.ChartViewBig.IsVisible = false;
                this.NavigationBar.IsVisible = true;
                this.StatisticsGrid.IsVisible = true;
            }
            base.OnDisappearing();
        }

        private void ButtonBack_Tapped(object sender, EventArgs e)
        {
            // The tap is ignored when App.IsClickDelayed(500) returns true; otherwise it reuses
            // the hardware back-button logic.
            if (App.IsClickDelayed(500))
            {
                return;
            }
            OnBackButtonPressed();
        }

        /// <summary>
        /// Scales each 0-1 channel to 0-255, truncates it, and writes it as #AARRGGBB with alpha
        /// first; opaque white gives "#FFFFFFFF".
        /// </summary>
        private string GetHexString(Color color)
        {
            int red = (int)(color.R * 255);
            int green = (int)(color.G * 255);
            int blue = (int)(color.B * 255);
            int alpha = (int)(color.A * 255);
            return $"#{alpha:X2}{red:X2}{green:X2}{blue:X2}";
        }

        private async Task GetChargingSessions(DateTime dateStart, DateTime dateEnd)
        {
            // One day is added to the end date so that the requested range reaches past the whole
            // end day; the request has a record limit of 100.
            var task = App.RunTaskWithDelay(App.DataManager.SearchChargingSessions(dateStart, dateEnd.AddDays(1), recordsLimit: 100), Navigation);
            var chargingSessions = await task;
            // On a null or empty result the field keeps its previous list.
            if (chargingSessions != null && chargingSessions.Count != 0)
            {
                // Sessions without a stop date are dropped, because the sort below and every
                // filter dereference ChargeStopDate.
                chargingSessions.RemoveAll(cs => !cs.ChargeStopDate.HasValue);
                // The JSON round trip creates new objects, so later changes to the stored sessions
                // do not touch the list the data manager returned.
                this.chargingSessions = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(chargingSessions));
                // Ascending order by stop date is what GroupForWeek relies on to find day
                // boundaries.
                this.chargingSessions.Sort((a, b) => DateTime.Compare((DateTime)a.ChargeStopDate, (DateTime)b.ChargeStopDate));
            }
        }

        /// <summary>
        /// Keeps only sessions whose stop date has today's day, month and year.
        /// </summary>
        private List<ChargingSession> GetChargingSessionsForDay()
        {
            List<ChargingSession> chargingSessionsForDay = new List<ChargingSession>();
            var now = DateTime.Now;
            foreach (ChargingSession chargingSession in chargingSessions)
            {
                if (chargingSession.ChargeStopDate.Value.Day == now.Day)
                {
                    if (chargingSession.ChargeStopDate.Value.Month == now.Month)
                    {
                        if (chargingSession.ChargeStopDate.Value.Year == now.Year)
                        {
                            chargingSessionsForDay.Add(chargingSession);
                        }
                    }
                }
            }
            return chargingSessionsForDay;
        }

        /// <summary>
        /// The offset is taken modulo 7 so it is never negative; with Monday as first day, a Sunday
        /// gives (7 + (0 - 1)) % 7 = 6, so the previous Monday.
        /// </summary>
        private DateTime GetStartOfWeek()
        {
            var today = DateTime.Now;
            DayOfWeek first = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            var difference = (7 + (today.DayOfWeek - first)) % 7;
            // .Date drops the time of day, so the week starts at midnight.
            var startOfWeek = today.AddDays(-difference).Date;
            return startOfWeek;
        }

        /// <summary>
        /// The interval is half-open: it runs from midnight on the week's first day to just before
        /// the same time seven days later.
        /// </summary>
        private List<ChargingSession> GetChargingSessionsForWeek()
        {
            List<ChargingSession> chargingSessionsForWeek = new List<ChargingSession>(21);
            DateTime startOfWeek = GetStartOfWeek();
            var endOfWeek = startOfWeek.AddDays(7);
            foreach (ChargingSession chargingSession in chargingSessions)
            {
                if (chargingSession.ChargeStopDate.Value >= startOfWeek)
                {
                    if (chargingSession.ChargeStopDate.Value < endOfWeek)
                    {
                        chargingSessionsForWeek.Add(chargingSession);
                    }
                }
            }
            return chargingSessionsForWeek;
        }

        /// <summary>
        /// Matches on month and year together, so the same month of another year is excluded.
        /// </summary>
        private List<ChargingSession> GetChargingSessionsForMonth()
        {
            List<ChargingSession> chargingSessionsForMonth = new List<ChargingSession>(70);
            var now = DateTime.Now;
            foreach (ChargingSession chargingSession in chargingSessions)
            {
                if (chargingSession.ChargeStopDate.Value.Month == now.Month)
                {
                    if (chargingSession.ChargeStopDate.Value.Year == now.Year)
                    {
                        chargingSessionsForMonth.Add(chargingSession);
                    }
                }
            }
            return chargingSessionsForMonth;
        }

        /// <summary>
        /// Keeps only sessions whose stop date falls in the current calendar year.
        /// </summary>
        private List<ChargingSession> GetChargingSessionsForYear()
        {
            List<ChargingSession> chargingSessionsForYear = new List<ChargingSession>(600);
            var now = DateTime.Now;
            foreach (ChargingSession chargingSession in chargingSessions)
            {
                if (chargingSession.ChargeStopDate.Value.Year == now.Year)
                {
                    chargingSessionsForYear.Add(chargingSession);
                }
            }
            return chargingSessionsForYear;
        }

        /// <summary>
        /// The end picker is extended by one day, so the range covers the whole end day; picking 3
        /// to 5 keeps stops from 3 at 00:00 up to but not including 6 at 00:00.
        /// </summary>
        private List<ChargingSession> GetChargingSessionsForAnyDate()
        {
            List<ChargingSession> chargingSessionsForAnyDate = new List<ChargingSession>(100);
            var start = PickerDate1.Date;
            var end = PickerDate2.Date.AddDays(1);
            foreach (ChargingSession chargingSession in chargingSessions)
            {
                if (chargingSession.ChargeStopDate.Value >= start)
                {
                    if (chargingSession.ChargeStopDate.Value < end)
                    {
                        chargingSessionsForAnyDate.Add(chargingSession);
                    }
                }
            }
            return chargingSessionsForAnyDate;
        }

        /// <summary>
        /// Expects sessions sorted by stop date and falling in the current week, as
        /// GetChargingSessionsForWeek returns them. Produces one entry per day from the week's
        /// start through today, with the amounts of each day summed into a copy of that day's first
        /// session.
        /// </summary>
        private List<ChargingSession> GroupForWeek(List<ChargingSession> chargingSessions)
        {
            // Null or empty input is returned unchanged, with no filler days added.
            if (chargingSessions == null || chargingSessions.Count == 0)
            {
                return chargingSessions;
            }

            var chargingSessionsForWeek = new List<ChargingSession>(7);
            // Every entry is a JSON copy, so writing sums and dates never changes the sessions
            // held in the field.
            var chargingSession = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSessions.First()));
            chargingSession.Tariff!.PaymentReqired = true;
            var start = GetStartOfWeek();

            // Adds a zeroed entry for each day before the first session; when the loop ends, start
            // equals that session's date.
            while (start < chargingSession.ChargeStopDate.Value.Date)
            {
                var chargingSessionEndOfDay = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSession));
                chargingSessionEndOfDay.Tariff!.PaymentReqired = true;
                chargingSessionEndOfDay.PaymentAmount = chargingSessionEndOfDay.EnergyConsumed = chargingSessionEndOfDay.ChargeTime = 0;
                chargingSessionEndOfDay.ChargeStopDateEpochtime = Epochtime.ToEpochtime(start);
                chargingSessionsForWeek.Add(chargingSessionEndOfDay);
                start = start.AddDays(1);
            }

            // The first session matches start, so its amounts are the first ones added here.
            double paymentAmount = 0;
            double energyConsumed = 0;
            long chargeTime = 0;
            foreach (ChargingSession chargingSessionIter in chargingSessions)
            {
                // A session on the current day adds to the running sums; a session on a new day
                // closes the previous group.
                if (chargingSessionIter.ChargeStopDate!.Value.Date == start)
                {
                    paymentAmount += (double)chargingSessionIter.PaymentAmount!;
                    energyConsumed += (double)chargingSessionIter.EnergyConsumed!;
                    chargeTime += (long)chargingSessionIter.ChargeTime!;
                }
                else
                {
                    // The finished day's sums go into its copy before it is added; the next group
                    // starts from a copy of the new day's session and that session's own amounts.
                    chargingSession.PaymentAmount = paymentAmount;
                    chargingSession.EnergyConsumed = energyConsumed;
                    chargingSession.ChargeTime = chargeTime;
                    chargingSessionsForWeek.Add(chargingSession);

                    var chargeStopDateDay = (DateTime)chargingSession.ChargeStopDate;
                    chargingSession = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSessionIter));
                    chargingSession.Tariff!.PaymentReqired = true;
                    paymentAmount = (double)chargingSession.PaymentAmount;
                    energyConsumed = (double)chargingSession.EnergyConsumed;
                    chargeTime = (long)chargingSession.ChargeTime;

                    // Fills the gap between days: the first pass only advances start, so zero
                    // entries are dated one day behind start; from day D to D+3 this adds entries
                    // for D+1 and D+2.
                    for (int i = 0; start < chargingSession.ChargeStopDate!.Value.Date; i++)
                    {
                        start = start.AddDays(1);

                        if (i > 0)
                        {
                            var chargingSessionEndOfDay = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSessionIter));
                            chargingSessionEndOfDay.Tariff!.PaymentReqired = true;
                            chargingSessionEndOfDay.PaymentAmount = chargingSessionEndOfDay.EnergyConsumed = chargingSessionEndOfDay.ChargeTime = 0;
                            chargeStopDateDay = chargeStopDateDay.AddDays(1);
                            chargingSessionEndOfDay.ChargeStopDateEpochtime = Epochtime.ToEpochtime(chargeStopDateDay);
                            chargingSessionsForWeek.Add(chargingSessionEndOfDay);
                        }
                    }
                }
            }
            
            // The last group is never closed inside the loop, so it is written and added here.
            chargingSession.PaymentAmount = paymentAmount;
            chargingSession.EnergyConsumed = energyConsumed;
            chargingSession.ChargeTime = chargeTime;
            chargingSessionsForWeek.Add(chargingSession);

            // Adds zeroed entries from the day after the last session through today inclusive, so
            // the result always ends at today.
            start = chargingSession.ChargeStopDate!.Value.Date;
            start = start.AddDays(1);
            var rightNow = DateTime.Now.Date;
            while (start <= rightNow)
            {
                var chargingSessionEndOfDay = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSession));
                chargingSessionEndOfDay.Tariff!.PaymentReqired = true;
                chargingSessionEndOfDay.PaymentAmount = chargingSessionEndOfDay.EnergyConsumed = chargingSessionEndOfDay.ChargeTime = 0;
                chargingSessionEndOfDay.ChargeStopDateEpochtime = Epochtime.ToEpochtime(start);
                chargingSessionsForWeek.Add(chargingSessionEndOfDay);
                start = start.AddDays(1);
            }

            // With three sessions on Monday and one on Wednesday, and today being Thursday, the
            // result holds Monday's sums, a zero Tuesday, Wednesday's sums and a zero Thursday.
            return chargingSessionsForWeek;
        }
    }
}
