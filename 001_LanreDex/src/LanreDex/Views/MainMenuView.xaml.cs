/*
 * Builds the app's side menu, a master page whose detail area shows one of a set of navigation
 * pages created once when the menu is built. The constructor registers the menu with App, restores
 * the saved position, GPS range and filter settings, and opens the map. MenuGuest then starts
 * background updates and lays out menu rows for a guest or a signed-in customer. SetStaticLabels
 * fills texts and sizes, and the tap handlers move the highlight cell and swap the detail page.
 * Highlight rows must match the row numbers set in MenuGuest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Norrivio.Chargers.FrontendCommon;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace LanreDex.Views
{

	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class MainMenuView : MasterCommonPage
    {
        /// <summary>
        /// Holds the last value passed to ChangeAnimActiveSessionVisibility; the shown code writes
        /// it but never reads it.
        /// </summary>
        bool animActiveSessionIsVisible;

        /// <summary>
        /// Field initializers run before the constructor body, so each detail page is built once
        /// per menu. Switching menu entries reuses these instances and keeps their state. The car
        /// page is the one page not wrapped in a navigation page.
        /// </summary>
        TransitionNavigationPage infoPage = App.GetNavigationPage(new PersonalInfoPage());
        TransitionNavigationPage activeSessionsPage = App.GetNavigationPage(new ActiveSessionsPage());
        TransitionNavigationPage favoritesPage = App.GetNavigationPage(new FavoritesStations(false));
        TransitionNavigationPage mapPage = App.GetNavigationPage(new MapPage());
        TransitionNavigationPage scanQRCodePage = App.GetNavigationPage(new QRScanPage());
        CarsPage carPage = new CarsPage();
        TransitionNavigationPage nearestStationsPage = App.GetNavigationPage(new NearestStationsPage(false));
        TransitionNavigationPage statisticAndHistoryPage = App.GetNavigationPage(new StatisticAndHistory());
        TransitionNavigationPage settingsPage = App.GetNavigationPage(new SettingsView());
        TransitionNavigationPage giveFeedbackPage = App.GetNavigationPage(new GiveFeedbackPage(true));
        TransitionNavigationPage refillPage = App.GetNavigationPage(new RefillPage(true));
        TransitionNavigationPage regPage = App.GetNavigationPage(new RegPage(false));
        /// <summary>
        /// Returns the assembly that defines App, looked up again on each access.
        /// </summary>
        public System.Reflection.Assembly SvgAssembly { get => typeof(App).GetTypeInfo().Assembly; }

        public MainMenuView()
        {
            // Registers this menu with App first, so code reached later in the constructor can
            // already find it through App.
            App.MasterCommonPage = this;
            App.IsUnauthorized = false;
            IsPresentedChanged += MainMenuView_IsPresentedChanged;
            // A null value means no range is stored, and MapManager then keeps its own GpsRange.
            double? gpsRange = App.GetProperty<double?>("GpsRange");

            FilterSettings filter;

            if (App.CurrentPosition == null)
            {
                App.CurrentPosition = App.GetProperty<Xamarin.Forms.GoogleMaps.Position?>("CurrentPosition");
            }
            if (gpsRange != null)
            {
                Services.MapManager.GpsRange = (double)gpsRange;
            }
            if (Device.RuntimePlatform == Device.iOS)
            {
                SettingsView.PropertyChanged += SettingsView_PropertyChanged;
            }
            // InitializeComponent must come before SetDetail and the rest, because the named
            // elements exist only after it.
            InitializeComponent();
            SetDetail(mapPage);

            filter = App.GetProperty<FilterSettings>("FilterSettings");

            // When no filter is stored yet, the current App.FilterSettings is saved as the stored
            // one; otherwise the stored filter replaces it.
            if (filter == null)
            {
                App.SetProperty("FilterSettings", App.FilterSettings);
            }
            else
            {
                App.FilterSettings = filter;
            }

            App.InitCards();

            App.PropertyChanged += App_PropertyChanged;

            // If DataManager is null, the ?? true makes the test false, so static properties are
            // not cleared.
            if (!(App.DataManager?.IsLoggedIn ?? true)) App.ClearStaticProperties();//так происходит при выбросе на логин
        }

        public void MenuGuest()
        {
            // Starts background work for the current login state, then lays out the menu. Row
            // numbers here are the ones SetActiveMenuItem later moves the highlight cell to.
            if (!App.DataManager.IsLoggedIn)
            {
                // A guest that still has cookies gets session updates; with no cookies, any
                // earlier station subscription is cancelled and a new one starts with a fresh
                // token source.
                if (App.DataManager.Cookies != null && App.DataManager.Cookies.Count > 0)
                {

                    App.RunUpdateChargingSessionsTask();
                }
                else
                {
                    App.CancelGettingAllStation?.Cancel();
                    App.CancelGettingAllStation = new System.Threading.CancellationTokenSource();
                    Task.Run(App.SubscribeToAllStations).Forget();
                }

                App.RunUpdatePositionTask();
            // In the guest layout, log in and sign up take the top two rows. Profile, statistics,
            // history and exit are hidden, so seven rows are in use, 0 to 6.
            Grid.SetRow(GridLogin, 0);
            Grid.SetRow(GridReg, 1);
            Grid.SetRow(GridMap, 2);
            Grid.SetRow(GridChargers, 3);
            Grid.SetRow(GridActivSession, 4);
            Grid.SetRow(GridQR, 5);
            Grid.SetRow(GridSettings, 6);

            GridProfile.IsVisible = false;
            GridActivSession.IsVisible = true;
            GridAStatistics.IsVisible = false;
            GridHistory.IsVisible = false;
            GridExit.IsVisible = false;
            GridLogin.IsVisible = true;
            GridReg.IsVisible = true;
            LabelNameGuest.IsVisible = true;
            GridScore.IsVisible = false;
            StackNameAndBrand.IsVisible = false;
            }
            else
            {
                // A signed-in customer follows the stations, its sessions and its position as a
                // guest does, and its own data besides.
                App.RestartLPForAllStations();
                App.RunUpdateChargingSessionsTask();
                App.RunUpdatePositionTask();
                App.RunUpdateCustomerDataTask();
                // The signed-in layout uses nine rows, 0 to 8. GridChargers stays at row 3 and
                // GridActivSession at row 4 in both layouts, so a highlight row for these entries
                // fits either state.
                Grid.SetRow(GridProfile, 0);
                Grid.SetRow(GridAStatistics, 1);
                Grid.SetRow(GridMap, 2);
                Grid.SetRow(GridChargers, 3);
                Grid.SetRow(GridActivSession, 4);
                Grid.SetRow(GridHistory, 5);
                Grid.SetRow(GridQR, 6);
                Grid.SetRow(GridSettings, 7);
                Grid.SetRow(GridExit, 8);
                GridProfile.IsVisible = true;
                GridActivSession.IsVisible = true;
                GridAStatistics.IsVisible = true;
                GridHistory.IsVisible = true;
                GridExit.IsVisible = true;
                GridLogin.IsVisible = false;
                GridReg.IsVisible = false;
                LabelNameGuest.IsVisible = false;
                GridScore.IsVisible = true;
                StackNameAndBrand.IsVisible = true;

                // The logo is moved up only here; the guest branch does not reset this margin.
                gridLogo.Margin = new Thickness(0, -30, 0, 0);
            }
        }

 
        public void UpdateMenuAndCurPage()
        {
            // Runs on the main thread because it changes UI elements and reads the navigation
            // stack.
            Device.BeginInvokeOnMainThread(() =>
            {
                OnAppearing();

                // The top of the navigation stack is the page the user sees now.
                var curPage = App.Current.MainPage.Navigation.NavigationStack.Last();

                // When the menu itself is on top, the root page of its detail area is refreshed.
                // Otherwise the page is wrapped by App.GetNavigationPage, and its current page is
                // refreshed only if it is a ContentCommonPage.
                if (curPage is MainMenuView)
                {
                    ((curPage as MainMenuView).Detail as TransitionNavigationPage).RootPage.UpdatePage();
                }
                else if (App.GetNavigationPage(curPage).CurrentPage is ContentCommonPage)
                {
                    (App.GetNavigationPage(curPage).CurrentPage as ContentCommonPage).UpdatePage();
                }

            });
        }

        public override void SetActiveMenuItem(int id)
        {
            ActiveCell.IsVisible = true;
            // id is a row index in the menu grid, so it must match the rows set in MenuGuest for
            // the entry being marked.
            Grid.SetRow(ActiveCell, id);
        }

        public void SetStaticLabels()
        {

            MainAccLable.Text = MenuResource.PrimaryAccount + ":";
            MainBonusLable.Text = MenuResource.BonusAccount + ":";
            HoldedAmountLable.Text = MenuResource.Reserved + ":";
            LabelUkraine.Text = ChargingResource.GloryToUkraine;
            
            // With no main account loaded, the reserved-amount label is hidden.
            if (App.MainAcc != null) { HoldedAmountLable.IsVisible = App.MainAcc.HoldedAmountVisibility; }
            else { HoldedAmountLable.IsVisible = false; }
            

            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            double width = 0;         
            // Xamarin.Essentials gives this width in pixels, so the 800 cut-off is a pixel count.
            width = mainDisplayInfo.Width;

            if (width < 800)
            {
                MainAccLable.FontSize = 12;
                MainBonusLable.FontSize = 12;
                HoldedAmountLable.FontSize = 12;
                LabelUkraine.FontSize = 20;
                // Later steps can override this height. For a guest on Android with a 720-pixel
                // width, RowLogo goes to 1.5 here, to 1 in the Android block, and ends at 2.5 in
                // the guest check at the end.
                RowLogo.Height = new GridLength(1.5, GridUnitType.Star);
                RowAccounts.Height = new GridLength(0.7, GridUnitType.Star);
                LabelNameGuest.Margin = new Thickness(0, 0, 0, 0);
            }

            LabelVersionApp.Text = MenuResource.VersionApp;
            LabelPostAReview.Text = MenuResource.LeaveFeedback;

            ProfileLable.Text = MenuResource.Profile;
            MapLable.Text = MenuResource.Map;
            ChargersLable.Text = MenuResource.NearestStations;
            SessionsLable.Text = MenuResource.ActiveSessions;
            FavoritesLable.Text = MenuResource.Favorites;
    
            HistoryAndStatisticLable.Text = MenuResource.HistoryAndStatistic;

            QrLable.Text = MenuResource.QRScanner;
            SettingsLable.Text = MenuResource.Settings;
            ExitLable.Text = MenuResource.LogOut;

            LabelNameGuest.Text = MenuResource.Guest;
            EntryLable.Text = MenuResource.LogIn;
            RegLable.Text = MenuResource.SignUp;

            if (Device.RuntimePlatform == Device.Android)
            {
                svgPlus.Margin = new Thickness(0, 3, 0, 0);
                Row1.Height = new GridLength(1, GridUnitType.Star);
                Row2.Height = new GridLength(1.5, GridUnitType.Star);
                Row3.Height = new GridLength(0.7, GridUnitType.Star);
                Row1_green.Height = new GridLength(1, GridUnitType.Star);
                Row2_green.Height = new GridLength(1.5, GridUnitType.Star);
                Row3_green.Height = new GridLength(0.7, GridUnitType.Star);
                RowLogo.Height = new GridLength(1, GridUnitType.Star);
            }

            // The logo is chosen by the customer's language: uk or ru show gridLogo and any other
            // language shows gridLogoGreen. With no customer data, both keep their current
            // visibility.
            if (App.CustomerData != null)
            {
                if (App.CustomerData.Language == Norrivio.Chargers.BackendCommon.LanguageEnum.uk.ToString()
                    || App.CustomerData.Language == Norrivio.Chargers.BackendCommon.LanguageEnum.ru.ToString())
                {
                    gridLogoGreen.IsVisible = false;
                    gridLogo.IsVisible = true;
                }
                else
                {
                    gridLogoGreen.IsVisible = true;
                    gridLogo.IsVisible = false;
                }
            }
           

            if (!App.DataManager.IsLoggedIn && width < 800)
            {
             
                RowLogo.Height = new GridLength(2.5, GridUnitType.Star);
               
            }
        }


    public void CellStations_Tapped(object sender, EventArgs e)
    {
            // IsClickDelayed returning true drops the tap, so a burst of taps does not switch
            // pages more than once.
            if (App.IsClickDelayed()) return;
            if (!App.DataManager.IsLoggedIn)
        {
            // Row 3 is GridChargers in both the guest and signed-in layouts.
            SetActiveMenuItem(3);
        }
        else
        {
            SetActiveMenuItem(3);
        }
        SetDetail(nearestStationsPage);
        // Closing the flyout after SetDetail shows the chosen page.
        IsPresented = false;
    }

        public async void CellHelp_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed()) return;
            // A new ChargingInfo page is created and pushed on each accepted tap.
            await App.PushAsync(new ChargingInfo());

        }

        public void CellSessions_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed()) return;
            if (!App.DataManager.IsLoggedIn)
        {
            // EMenu.MySessions supplies the highlight row for the sessions entry.
            SetActiveMenuItem(EMenu.MySessions);
        }
        else
        {
            SetActiveMenuItem(EMenu.MySessions);
        }
        SetDetail(activeSessionsPage);
        IsPresented = false;
    }
    
        public void ChangeAnimActiveSessionVisibility(bool isVisible)
        {
            animActiveSessionIsVisible = isVisible;
            AnimActiveSession.IsVisible = animActiveSessionIsVisible;
            // The reserved-amount label and its stack follow the main account flag on each call,
            // whatever isVisible is.
            if (App.MainAcc.HoldedAmountVisibility)
            {
                HoldedAmountLable.IsVisible = true;
                HoldedStack.IsVisible = true;
            }
            else
            {
                HoldedAmountLable.IsVisible = false;
                HoldedStack.IsVisible = false;
            }
        }

        public void PlayAnimationView()
        {
            // Serializing and then deserializing yields a separate list of new session objects, so
            // the checks below work on copies and not on App.ChargingSessions.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject((App.ChargingSessions));
            List<Models.ChargingSession> sessions = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.ChargingSession>>(json);

            // An empty list plays nothing and leaves the current animation as it is.
            if (sessions.Count != 0)
            {
                // Only the first session chooses the animation.
                var session = sessions.First();

                // A reservation start date takes priority. An idle start date without a
                // reservation picks the second file, and a session with neither gets the default
                // file.
                if (session.ReservationStartDate != null)
                {
                    AnimationView.Animation = "composPurple.json";
                }
                else if (session.IdleStartDate != null && session.ReservationStartDate == null)
                {
                    AnimationView.Animation = "composYellow.json";
                }
                else
                {
                    AnimationView.Animation = "compos.json";
                }
                AnimationView.PlayAnimation();
            }
        }
    }
}
