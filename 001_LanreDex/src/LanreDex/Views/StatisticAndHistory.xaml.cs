/*
 * Loads the user's charging sessions and shows them as a history list or as cost, energy and time
 * statistics with a line chart. OnAppearing subscribes to App.ChargingSessionsUpdated and
 * refreshes the active-session badge at once. On an appearance that is not a resume, it also sets
 * localized labels and resets buttons, visibility and modes to cost and day, then calls SetData
 * for the whole range up to today. GetChargingSessions pages through the backend into the
 * chargingSessions field, which the day, week and month filters read by ChargeStopDate.
 * OnDisappearing removes the subscription again.
 */
using Norrivio.Chargers.BackendCommon;

using PanCardView.EventArgs;

using Rg.Plugins.Popup.Extensions;

using SkiaSharp;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using LanreDex.Controls;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using LanreDex.Views;

using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticAndHistory : ContentPage
    {
        /// <summary>
        /// GreenHex colors the selected mode button and the chart labels; OrangeHex colors the
        /// badge for an idle session.
        /// </summary>
        private const string GreenHex = "#41A250";
        private const string BlueHex = "#00A1D3";
        private const string OrangeHex = "#FFBD2E";

        /// <summary>
        /// The selected period label gets BoldFont and the others LightFont, so the bold one shows
        /// the active period.
        /// </summary>
        private const string BoldFont = "Roboto-Bold";
        private const string LightFont = "Roboto-Light.ttf#Roboto-Light";

        /// <summary>
        /// isHistory is true while the history tab is active; OnBackButtonPressed restores the
        /// history styling only when it is false.
        /// </summary>
        private bool isResultShowed;
        private bool isHistory;
        /// <summary>
        /// countShowedPortion starts at ScrollPortion (20) in the constructor.
        /// </summary>
        private const int ScrollPortion = 20;
        private int countShowedPortion;
        private volatile bool isAddingScrollPortion;
        private bool isFirstLoad;


        /// <summary>
        /// Read from the app's "Language" property with English as fallback, and read again on
        /// every OnAppearing so a changed setting is picked up.
        /// </summary>
        Norrivio.Chargers.BackendCommon.LanguageEnum language;
        private Color buttonTextWhite;
        private Color mainText;
        private Color mainBackground;
        /// <summary>
        /// chargingSessions is replaced as a whole by GetChargingSessions and holds sessions sorted
        /// by ascending Id.
        /// </summary>
        List<Models.ChargingSession> chargingSessions;
        List<Models.ChargingSession> chargingSessionsForDate;
        StatisticMode statisticMode;
        StatisticTime statisticTime;
        List<Microcharts.Entry> chartEntries;
        Microcharts.Chart chart;
        bool buttonCalendarTap;


        /// <summary>
        /// Returns the assembly that contains App.
        /// </summary>
        public System.Reflection.Assembly SvgAssembly => typeof(LanreDex.App).GetTypeInfo().Assembly;

        /// <summary>
        /// The chart is configured before InitializeComponent, but the font sizes are set after it
        /// because the named buttons only exist once the XAML is loaded.
        /// </summary>
        public StatisticAndHistory()
        {
            isHistory = true;
            this.countShowedPortion = ScrollPortion;
            this.isFirstLoad = true;
            language = App.GetProperty("Language", LanguageEnum.en);

            buttonTextWhite = Xamarin.Forms.Color.FromHex("#FFFFFF");

            chargingSessions = new List<Models.ChargingSession>();
            chargingSessionsForDate = new List<Models.ChargingSession>();
            chartEntries = new List<Microcharts.Entry>();
            chart = new Microcharts.LineChart
            {
                LabelOrientation = Microcharts.Orientation.Horizontal,
                LabelsTypeface = SkiaSharp.SKTypeface.FromFamilyName("Roboto-Light"),
                ValueLabelOrientation = Microcharts.Orientation.Horizontal,
                BackgroundColor = SKColors.Transparent,
                LabelTextSize = 26,
                LabelColor = SKColor.Parse(GreenHex),
                PointMode = Microcharts.PointMode.Circle,
                PointSize = 12.0f,
                LineMode = Microcharts.LineMode.Spline,
                LineSize = 12.0f
            };
            InitializeComponent();

            ButtonHRV.FontSize = 15;
            ButtonkWT.FontSize = 15;
            ButtonMinute.FontSize = 15;

        }
        /// <summary>
        /// Fills every fixed text from the resource classes. OnAppearing calls it only on a
        /// non-resume appearance, so the texts follow the language current at that moment.
        /// </summary>
        public void SetStaticLabels()
        {
            ButtonMinute.Text = ReportsResource.Hour;
            ButtonkWT.Text = ChargingResource.kWh;
            ButtonAccept.Text = ReportsResource.Accept;
            LabelKWT.Text = ChargingResource.kWh;
            LabelMin.Text = ChargingResource.mm;
            LabelChas.Text = ChargingResource.hh;
            FirstDate.Text = ReportsResource.Day;
            SecondDate.Text = ReportsResource.Day;
            LabelDay.Text = ReportsResource.Day;
            LabelWeek.Text = ReportsResource.Week;
            LabelMonth.Text = ReportsResource.Month;
            LabelYear.Text = ReportsResource.Year;
            LabelNoChargingSessions.Text = ReportsResource.NoChargingSessions;
            LabelStringPeriod.Text = $"{ReportsResource.SelectPeriod}:";
            LabelFromDate.Text = ReportsResource.From;
            LabelByDate.Text = ReportsResource.By;

            // The currency comes from the customer's DefaultCurrency, with an empty string used
            // when the customer data or its currency is null.
            Norrivio.Chargers.BackendCommon.CurrencyEnum cur = Norrivio.Chargers.BackendCommon.CurrencyEnum.UAH;
            Enum.TryParse(App.CustomerData?.DefaultCurrency ?? "", out cur);

            ButtonHRV.Text = cur.GetTranslation(language);
            LabelSumHRVCurr.Text = cur.GetTranslation(language);
            // Dynamic resources are used instead of fixed colors so the history and statistic
            // switch follows theme resource changes.
            HistoryButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "HistoryAndStatisticSwitch");
            HistoryButton.SetDynamicResource(Label.TextColorProperty, "mainBackgroundColor");
            StatisticButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "HistoryAndStatisticSwitch2");
            StatisticButton.SetDynamicResource(Label.TextColorProperty, "mainTextColor");

            LabelNoChargingSessions2.Text = ReportsResource.NoChargingSessions;
            HistoryButton.Text = MenuResource.History;
            StatisticButton.Text = MenuResource.Statistic;
        }

        /// <summary>
        /// Subscribes before calling the handler once, so the badge is filled immediately and kept
        /// current by later events.
        /// </summary>
        protected override async void OnAppearing()
        {
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            App_ChargingSessionsUpdated();

            language = App.GetProperty("Language", LanguageEnum.en);
            // After a resume the current modes and visibility are kept; the flag is cleared so the
            // next appearance resets the page fully.
            if (!App.IsApplicationAfterResume)
            {
                SetStaticLabels();

                // The loading popup stays up until PopAllPopups further down, covering the label
                // and visibility setup.
                await Navigation.PushPopupAsync(new ActivityIndicatorPopUp(), true);

                mainText = (Color)Application.Current.Resources["mainTextColor"];
                mainBackground = (Color)Application.Current.Resources["mainBackgroundColor"];

                ImageStatus.Source = (string)Application.Current.Resources["EGbig"];
                ButtonHRV.TextColor = buttonTextWhite;
                ButtonHRV.BackgroundColor = Color.FromHex(GreenHex);
                ButtonkWT.TextColor = mainText;
                ButtonkWT.BackgroundColor = mainBackground;
                ButtonMinute.TextColor = mainText;
                ButtonMinute.BackgroundColor = mainBackground;


                // The page starts with the date grid shown and the chart and report list hidden.
                GridDate.IsVisible = true;
                GridWords.IsVisible = false;
                ChartViewBig.IsVisible = false;
                ScrollViewReports.IsVisible = false;

                // Both date pickers start at today, and their labels show the same date as
                // dd.MM.yyyy.
                PickerDate1.Date = DateTime.Now.Date;
                PickerDate2.Date = DateTime.Now.Date;
                DateLabel1.Text = PickerDate1.Date.ToString(@"dd.MM.yyyy");
                DateLabel2.Text = PickerDate2.Date.ToString(@"dd.MM.yyyy");


                Console.WriteLine(chargingSessions);


                StackLayoutTimeChoice.IsVisible = false;
                StatisticsGrid.IsVisible = false;
                await MyNavigationExtension.PopAllPopups(Navigation);
                StackLayoutHRV.IsVisible = true;
                StackLayoutkWT.IsVisible = false;
                StackLayoutMinute.IsVisible = false;

                LabelDay.FontFamily = BoldFont;
                LabelWeek.FontFamily = LightFont;
                LabelMonth.FontFamily = LightFont;
                LabelYear.FontFamily = LightFont;

                // These modes match the styling set above: the currency button highlighted and Day
                // in bold.
                statisticMode = StatisticMode.Cost;
                statisticTime = StatisticTime.Day;


            }
            else
            {
                App.IsApplicationAfterResume = false;
            }

            // DateTime.MinValue as the start asks for the whole history up to today. This runs on
            // both fresh and resumed appearances.
            SetData(DateTime.MinValue, DateTime.Now.Date);

            base.OnAppearing();
        }

        /// <summary>
        /// From the statistic tab, the history tab styling is restored and the statistic views are
        /// hidden. Both paths then open the main menu and return true, so the default back
        /// navigation never runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!isHistory)
            {
                isHistory = true;
                HistoryButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "HistoryAndStatisticSwitch");
                HistoryButton.SetDynamicResource(Label.TextColorProperty, "mainBackgroundColor");
                StatisticButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "HistoryAndStatisticSwitch2");
                StatisticButton.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
                StatisticsGrid.IsVisible = false;
                ChartViewBig.IsVisible = false;
                StackLayoutTimeChoice.IsVisible = false;
                ScrollViewReports.IsVisible = false;
                buttonCalendarTap = true;
            }
            else
            {
                App.OpenMainMenu();
                return true;
            }
            App.OpenMainMenu();
            return true;
        }
        /// <summary>
        /// The session list is deep-copied through a JSON round trip, so RemoveAll does not change
        /// App.ChargingSessions. Finished sessions with an idle tariff whose idle time has not
        /// started are dropped. If exactly one session remains, its page opens; any other count
        /// opens the sessions list through the main menu.
        /// </summary>
        private async void ActiveSessionClicked(object sender, EventArgs e)
        {
            var cs = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.ChargingSession>>(Newtonsoft.Json.JsonConvert.SerializeObject(App.ChargingSessions));
            cs.RemoveAll(s =>
            {
                if (s.IdleTariffId != null && s.IdleStartDate == null)
                {
                    return s.Status == ChargingSessionStatusEnum.SessionDone.ToString();
                }
                return false;
            });
            if (cs.Count == 1)
            {
				// The original ChargingSessionData is looked up by Id, because the process pages
				// take that type and not the copied model. If Status does not parse, stat holds
				// the enum's default value and the switch acts on that.
				Norrivio.Chargers.BackendCommon.ChargingSessionData session = App.ChargingSessions.FirstOrDefault(s => s.Id == cs[0].Id);
				Enum.TryParse(session?.Status, out ChargingSessionStatusEnum stat);
				switch (stat)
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
            }
            else
            {
                ((MainMenuView)App.MasterCommonPage).CellSessions_Tapped(null, null);
            }
        }
        /// <summary>
        /// Shows the count of active sessions on the badge. The badge color comes from the first
        /// session: a reservation start date gives one color, an idle start date gives orange, and
        /// otherwise the color stays as it was.
        /// </summary>
        async void App_ChargingSessionsUpdated()
        {
            try
            {
                var cs = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);

                if (cs.Count > 0)
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = cs.Count.ToString();
                    var session = cs.First();

                    ActiveSessionsButtonBadge2.IsVisible = true;
                    if(session.ReservationStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    }
                    else if(session.IdleStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex(OrangeHex);
                    }
                }
                else if(cs.Count <= 0)
                {
                    ActiveSessionLayout.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = cs.Count.ToString();
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The unsubscription means a hidden page no longer runs the handler. When the large chart
        /// was open, a "return" message is sent and the master page's gesture is enabled again.
        /// </summary>
        protected override void OnDisappearing()
        {
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            MainStackLayout.Children.Clear();
            if (ChartViewBig.IsVisible)
            {
                MessagingCenter.Send<StatisticAndHistory>(this, "return");
                App.MasterCommonPage.IsGestureEnabled = true;
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// App.IsClickDelayed ignores taps that come too soon after an earlier one.
        /// </summary>
        void ButtonBack_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed())
            {
                return;
            }

            OnBackButtonPressed();
        }

        /// <summary>
        /// Builds an #AARRGGBB string; for example R=1, G=0.5, B=0, A=1 gives 255, 127, 0, 255 and
        /// the result "#FFFF7F00".
        /// </summary>
        string GetHexString(Color color)
        {
            int r = (int)(color.R * 255);
            int g = (int)(color.G * 255);
            int b = (int)(color.B * 255);
            int a = (int)(color.A * 255);

            return $"#{a:X2}{r:X2}{g:X2}{b:X2}";
        }

        /// <summary>
        /// Fetches sessions in pages of 1000, using the Id of the last collected session as the
        /// cursor for the next page. For 2300 sessions the pages hold 1000, 1000 and 300, and the
        /// short page ends the loop. The end date sent is one day past dateEnd. If nothing is
        /// found, chargingSessions keeps its earlier content. Failures are reported and swallowed.
        /// </summary>
        private async Task GetChargingSessions(DateTime dateStart, DateTime dateEnd)
        {
            try
            {
                dateEnd.AddDays(1);
                long? lastId = null;

                List<Norrivio.Chargers.BackendCommon.ChargingSessionData> allCs = new List<Norrivio.Chargers.BackendCommon.ChargingSessionData>();
                List<Norrivio.Chargers.BackendCommon.ChargingSessionData> cs = new List<Norrivio.Chargers.BackendCommon.ChargingSessionData>();
                do
                {
                    cs = await App.RunTaskWithDelay(App.DataManager.SearchChargingSessions(dateStart, dateEnd.AddDays(1), null, null, null, 1000, lastId: lastId),
                            this.Navigation);
                    if (cs.Count > 0)
                    {
                        allCs.AddRange(cs);
                        lastId = allCs.Last().Id;
                    }
                } while (cs.Count == 1000);
                System.Console.WriteLine(allCs.Count);
                if (allCs != null && allCs.Count != 0)
                {
                    // Only sessions with a stop date or a reservation time are kept.
                    allCs.RemoveAll(s => s.ChargeStopDate == null && s.ReservationTime == null);

                    // A JSON round trip converts the backend type into the page's model type
                    // before sorting by Id.
                    chargingSessions = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.ChargingSession>>(Newtonsoft.Json.JsonConvert.SerializeObject(allCs));
                    chargingSessions.Sort((a, b) => a.Id.CompareTo(b.Id));


                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Keeps sessions whose ChargeStopDate has the same day, month and year as now. The list
        /// goes through ChargingSessionData and back by JSON, so the result is a new list of new
        /// objects.
        /// </summary>
        List<Models.ChargingSession> GetChargingSessionsForDay()
        {
            List<Norrivio.Chargers.BackendCommon.ChargingSessionData> selected = new List<Norrivio.Chargers.BackendCommon.ChargingSessionData>();
            var date = DateTime.Now;
            var chargingSessionsCopy = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Norrivio.Chargers.BackendCommon.ChargingSessionData>>(Newtonsoft.Json.JsonConvert.SerializeObject(chargingSessions));
            foreach (var element in chargingSessionsCopy)
            {
                if (element.ChargeStopDate != null
                    && element.ChargeStopDate.Value.Day == date.Day
                    && element.ChargeStopDate.Value.Month == date.Month
                    && element.ChargeStopDate.Value.Year == date.Year)
                {
                    selected.Add(element);
                }
            }

            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.ChargingSession>>(Newtonsoft.Json.JsonConvert.SerializeObject(selected));
        }

        /// <summary>
        /// Steps back to the culture's first day of the week. For example, with Monday first and
        /// today a Sunday, diff is 0 - 1 = -1, which becomes 6, so the result is the Monday six
        /// days earlier at midnight.
        /// </summary>
        DateTime GetStartOfWeek()
        {
            var dt = DateTime.Now;
            var firstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

            int diff = dt.DayOfWeek - firstDayOfWeek;
            if (diff < 0)
            {
                diff += 7;
            }

            return dt.AddDays(-diff).Date;
        }

        /// <summary>
        /// Uses the half-open range [weekStart, weekStart + 7 days), so a session stopping at the
        /// next week's midnight is not counted.
        /// </summary>
        List<Models.ChargingSession> GetChargingSessionsForWeek()
        {
            List<Models.ChargingSession> selected = new List<Models.ChargingSession>(chargingSessions.Count);
            var weekStart = GetStartOfWeek();
            var weekEnd = weekStart.AddDays(7);
            foreach (var element in chargingSessions)
            {
                if (element.ChargeStopDate != null
                    && element.ChargeStopDate.Value >= weekStart
                    && element.ChargeStopDate.Value < weekEnd)
                {
                    selected.Add(element);
                }
            }

            return selected;
        }

        /// <summary>
        /// Keeps sessions whose ChargeStopDate falls in the current month and year.
        /// </summary>
        List<Models.ChargingSession> GetChargingSessionsForMonth()
        {
            List<Models.ChargingSession> selected = new List<Models.ChargingSession>(chargingSessions.Count);
            var date = DateTime.Now;
            foreach (var element in chargingSessions)
            {
                if (element.ChargeStopDate != null
                    && element.ChargeStopDate.Value.Month == date.Month
                    && element.ChargeStopDate.Value.Year == date.Year)
                {
                    selected.Add(element);
                }
            }

            return selected;
        }

    }
}
