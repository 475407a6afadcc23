/*
 * Keeps the side menu of a master-detail page in step with app-wide state and routes its taps.
 * When the page appears, and again whenever the menu is shown or hidden, it refreshes balances,
 * currency labels, colours and a session animation from App and SettingsView. Most tap handlers
 * first ask App.IsClickDelayed and return early when it reports true. They then call
 * SetActiveMenuItem and SetDetail and set IsPresented to false, in that order. Sign-out asks for
 * confirmation, logs out, cancels the session-update tokens, resets stored flags and pushes the
 * login page.
 */
namespace LanreDex.Views {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using FFImageLoading.Svg.Forms;
    using Newtonsoft.Json;
    using Rg.Plugins.Popup.Extensions;
    using LanreDex.Helpers;
    using LanreDex.Models;
    using LanreDex.Res;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class MainMenuView : MasterCommonPage
    {
        /// <summary>
        /// Runs as async void, so anything after the first await finishes after the platform
        /// considers the page shown. Bindings and labels are therefore set before the popups are
        /// cleared.
        /// </summary>
        protected override async void OnAppearing()
        {
            SetStaticLabels();
            MenuGuest();
            // Serialising App.CustomerData and reading it back gives the page a separate Customer
            // object. The page's bindings keep showing this snapshot until OnAppearing runs again,
            // even if App.CustomerData changes.
            this.BindingContext = JsonConvert.DeserializeObject<Customer>(JsonConvert.SerializeObject(App.CustomerData));
            MainAcc.BindingContext = App.MainAcc;
            MainAccCurr.BindingContext = App.MainAcc;
            // The literal "EUR" is shown as is, and any other code goes through
            // ReplaceConverter.GetCurrencyTranslation. The same branch is repeated in
            // App_PropertyChanged and SetTheme, so a change to how currency is shown must be made
            // in all three places.
            if (App.CustomerData.DefaultCurrency == "EUR")
            {
                MainAccCurr.Text = "EUR";
                BonusAccCurr.Text = "EUR";
                HoldedAccCurr.Text = "EUR";
            }
            else
            {
                MainAccCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
                BonusAccCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
                HoldedAccCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
            }
            BonusAcc.BindingContext = App.BonusAcc;
            BonusAccCurr.BindingContext = App.BonusAcc;
            HoldedAcc.BindingContext = App.MainAcc.HoldedAmount;
            // HoldedAmount is compared with null below, so it is a nullable value. In C# a null is
            // not equal to 0, so a null amount first makes the label visible here, and the
            // following check hides it again; the two checks must stay in this order.
            if (App.MainAcc.HoldedAmount == 0)
                HoldedAmountLable.IsVisible = false;
            else
                HoldedAmountLable.IsVisible = true;
            if (App.MainAcc.HoldedAmount == null)
                HoldedAmountLable.IsVisible = false;
            HoldedAccCurr.BindingContext = App.MainAcc;
            HoldedStack.BindingContext = App.MainAcc;
            HoldedAmountLable.BindingContext = App.MainAcc;
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            double width = 0;
            width = mainDisplayInfo.Width;
            // DeviceDisplay reports width in pixels, so the threshold of 800 applies to physical
            // pixels, not layout units. Only small Android screens pull CurCar up by 10.
            if (Device.RuntimePlatform == "Android" && width < 800)
            {
                CurCar.Margin = new Thickness(0, -10, 0, 0);
            }
            // The base call runs only after all bindings are set. Any open popups are then
            // dismissed before the platform colours are applied.
            base.OnAppearing();
            await this.Navigation.PopAllPopups();
            if(Device.RuntimePlatform == "iOS")
            {
                // Both colours come from application resources by key, so the key
                // "personalButtonBackground" must exist for the cast to succeed. Android uses
                // "mainBackgroundColor" instead.
                MainBackground.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["personalButtonBackground"];
                MainFrame.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["personalButtonBackground"];
                // The animation is hidden first and then shown according to
                // animActiveSessionIsVisible, a field of this class that is not assigned in these
                // handlers.
                AnimActiveSession.IsVisible = false;
                AnimActiveSession.IsVisible = animActiveSessionIsVisible;
            }
            else
            {
                MainBackground.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["mainBackgroundColor"];
            }

            // The bottom margins of the version and review labels change only when
            // DeviceInfo.Model exactly matches one of these identifiers. The comparison is
            // case-sensitive, so a model string that differs in any character keeps the default
            // margins.
            var deviceList = new List<string>
            { "iPhone10,3",
            //iPhone X
            "iPhone10,6",
            //iPhone X
            "iPhone11,2",
            //iPhone XS
            "iPhone11,4","iPhone11,6",
            //iPhone XS Max
            "iPhone11,8",
            //iPhone XR
            "iPhone12,1",
            //iPhone 11
            "iPhone12,3",
            //iPhone 11 Pro
            "iPhone12,5",
            //iPhone 11 Pro Max
            "iPhone12,8"
            };
            var nameResult = deviceList.Contains(DeviceInfo.Model);
            if (nameResult == true)
            {
                LabelVersionApp.Margin = new Thickness(0, 0, 2, 14);
                LabelPostAReview.Margin = new Thickness(8, 0, 0, 14);
            }
        }

        /// <summary>
        /// Casts the top page of the application navigation stack to MasterDetailPage, so that page
        /// must be one or the cast throws. If its menu is open, the platform ICloseApp service is
        /// asked to close the app; the null-conditional call does nothing when no implementation is
        /// registered. The base result is returned in either case.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (((MasterDetailPage)Application.Current.MainPage.Navigation.NavigationStack
                   .Last()).IsPresented)
            {
                DependencyService.Get<ICloseApp>()?.CloseApp();
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Refreshes currency labels, and icons if the theme changed, then picks the animation from
        /// the first charging session. A reservation date selects purple, otherwise an idle date
        /// selects yellow, otherwise the default file. With no sessions the current animation file
        /// is kept, but it is still played.
        /// </summary>
        private void MainMenuView_IsPresentedChanged(object sender, EventArgs e)
        {
            SetTheme();
            MenuGuest();
            // The JSON round trip gives the handler its own copy of the session list, so the
            // checks below read one fixed snapshot.
            var chargingSessions = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            if (chargingSessions.Count != 0)
            {
                var firstChargingSession = chargingSessions.First();
                if(firstChargingSession.ReservationStartDate != null)
                {
                    AnimationView.Animation = "composPurple.json";
                }
                else
                {
                    // The ReservationStartDate == null half always holds here, because this branch
                    // is reached only when that date is null.
                    if (firstChargingSession.IdleStartDate != null && firstChargingSession.ReservationStartDate == null)
                    {
                        AnimationView.Animation = "composYellow.json";
                    }
                    else
                    {
                        AnimationView.Animation = "compos.json";
                    }
                }
            }
            AnimationView.PlayAnimation();
        }

        /// <summary>
        /// Turns the selected theme into a bar text colour for every detail page. SystemTheme is
        /// stored as the preference, but for the colour it resolves to Black or White from the OS
        /// theme; Unspecified falls back to Black. White gives black bar text, and every other
        /// theme gives white.
        /// </summary>
        void SettingsView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SettingsView.Theme curTheme = SettingsView.CurrTheme;
            if (curTheme == SettingsView.Theme.SystemTheme)
            {
                // Only the local curTheme is resolved, while the stored property and App.currTheme
                // keep SystemTheme. This way the choice keeps following the OS on later changes.
                App.SetProperty("Theme", SettingsView.Theme.SystemTheme);
                App.currTheme = SettingsView.Theme.SystemTheme.ToString();
                var userSetting = Xamarin.Forms.Application.Current.RequestedTheme;
                if (userSetting == OSAppTheme.Dark)
                {
                    curTheme = SettingsView.Theme.Black;
                }
                else if (userSetting == OSAppTheme.Light)
                {
                    curTheme = SettingsView.Theme.White;
                }
                else
                {
                    curTheme = SettingsView.Theme.Black;
                }
            }
            if (curTheme == SettingsView.Theme.White)
            {
                infoPage.BarTextColor = Color.Black;
                activeSessionsPage.BarTextColor = Color.Black;
                favoritesPage.BarTextColor = Color.Black;
                mapPage.BarTextColor = Color.Black;
                scanQRCodePage.BarTextColor = Color.Black;
                nearestStationsPage.BarTextColor = Color.Black;
                statisticAndHistoryPage.BarTextColor = Color.Black;
                settingsPage.BarTextColor = Color.Black;
                giveFeedbackPage.BarTextColor = Color.Black;
            }
            else
            {
                infoPage.BarTextColor = Color.White;
                activeSessionsPage.BarTextColor = Color.White;
                favoritesPage.BarTextColor = Color.White;
                mapPage.BarTextColor = Color.White;
                scanQRCodePage.BarTextColor = Color.White;
                nearestStationsPage.BarTextColor = Color.White;
                statisticAndHistoryPage.BarTextColor = Color.White;
                settingsPage.BarTextColor = Color.White;
                giveFeedbackPage.BarTextColor = Color.White;
            }
        }

        /// <summary>
        /// Acts only when the changed property is named "Accounts"; every other name is ignored.
        /// Texts are written directly from the *Str properties in addition to rebinding.
        /// HoldedStack visibility comes from HoldedAmountVisibility instead of the zero and null
        /// checks used in OnAppearing.
        /// </summary>
        void App_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Accounts")
            {
                MainAcc.BindingContext = App.MainAcc;
                BonusAcc.BindingContext = App.BonusAcc;
                HoldedAcc.BindingContext = App.MainAcc;
                HoldedStack.BindingContext = App.MainAcc;
                HoldedStack.IsVisible = App.MainAcc.HoldedAmountVisibility;
                HoldedAmountLable.BindingContext = App.MainAcc;
                MainAcc.Text = App.MainAcc.AvailableAmountStr;
                BonusAcc.Text = App.BonusAcc.AvailableAmountStr;
                HoldedAcc.Text = App.MainAcc.HoldedAmountStr;
                if (App.CustomerData.DefaultCurrency == "EUR")
                {
                    MainAccCurr.Text = "EUR";
                    BonusAccCurr.Text = "EUR";
                    HoldedAccCurr.Text = "EUR";
                }
                else
                {
                    MainAccCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
                    BonusAccCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
                    HoldedAccCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
                }
            }
        }

        async void CellLogo_Tapped(object sender, EventArgs e)
        {
            // Opens through Rg.Plugins popup navigation with no click-delay guard, so fast
            // repeated taps can push more than one popup.
            await Navigation.PushPopupAsync(new NorriViopanyPopUp());
        }

        async void Version_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new VersionDetailPage());
        }

        void LabelName_Tapped(object sender, EventArgs e)
        {
            // Passes through so that tapping the name behaves exactly like the info cell,
            // including its click-delay check.
            CellInfo_Tapped(sender, e);
        }
        async void CarName_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed()) return;

            // Pushes carPage onto the app navigation stack instead of replacing Detail. The menu
            // closes only after the push completes.
            await App.PushAsync(carPage);
            this.IsPresented = false;
            ActiveCell.IsVisible = false;
        }

        void ButtonSendMessage_Clicked(object sender, EventArgs e)
        {
            // Uses a 1000 ms delay argument and does not call SetActiveMenuItem, so the previously
            // highlighted item stays selected.
            if (App.IsClickDelayed(1000)) return;
            ActiveCell.IsVisible = false;
            SetDetail(giveFeedbackPage);
            this.IsPresented = false;
        }

        private void CellInfo_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed()) return;
            SetActiveMenuItem(0);
            SetDetail(infoPage);
            this.IsPresented = false;
        }

        async void CellLogin_Tapped(object sender, EventArgs e)
        {
            // Popups are dismissed both before and after App.PopAsync, so none remain open over
            // the page that is revealed.
            await this.Navigation.PopAllPopups();
            await App.PopAsync();
            await this.Navigation.PopAllPopups();
        }

        async void CellReg_Tapped(object sender, EventArgs e)
        {
            // Uses index 1, the same index as CellStatistics_Tapped, and has no click-delay guard.
            SetActiveMenuItem(1);
            ActiveCell.IsVisible = true;
            await this.Navigation.PopAllPopups();
            SetDetail(regPage);
            this.IsPresented = false;
        }

        private void CellMap_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed()) return;
            // Both branches select index 2, so login state does not change the result here, unlike
            // the QR and settings cells.
            if (!App.DataManager.IsLoggedIn)
            {
                SetActiveMenuItem(2);
            }
            else
            {
                SetActiveMenuItem(2);
            }
            SetDetail(mapPage);
            this.IsPresented = false;
        }


        private void CellStatistics_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed()) return;
            SetActiveMenuItem(1);
            SetDetail(favoritesPage);
            this.IsPresented = false;
        }

        private void CellReports_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed()) return;
            SetActiveMenuItem(5);
            // The flag is set before Detail changes, so it is already true when the reports page
            // is swapped in.
            App.IsReportsFromMainMenu = true;
            SetDetail(statisticAndHistoryPage);
            this.IsPresented = false;
        }

        private async void CellQR_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed()) return;
            // Indices shift by one with login state: a guest gets 5 for QR and 6 for settings, a
            // logged-in user 6 and 7. The reports cell uses 5 in both cases.
            if (!App.DataManager.IsLoggedIn)
            {
                SetActiveMenuItem(5);
            }
            else
            {
                SetActiveMenuItem(6);
            }
            SetDetail(scanQRCodePage);
            this.IsPresented = false;
        }

        private void CellSettings_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed()) return;
            if (!App.DataManager.IsLoggedIn)
            {
                SetActiveMenuItem(6);
            }
            else
            {
                SetActiveMenuItem(7);
            }
            SetDetail(settingsPage);
            this.IsPresented = false;
        }

        async void CellExit_Tapped(object sender, EventArgs e)
        {
            // Uses a 1500 ms delay argument. Popups are cleared before the confirmation dialog so
            // it is not shown beneath them; answering No returns with only ActiveCell changed.
            if (App.IsClickDelayed(1500)) return;
            ActiveCell.IsVisible = true;
            await this.Navigation.PopAllPopups();
            if (await this.DisplayAlert(ChargingResource.ConfirmAction, ChargingResource.WantLeave + "?", ChargingResource.Yes, ChargingResource.No))
            {
                // The logout task is awaited through App.RunTaskWithDelay before any local state
                // is reset. The third argument is 15000.
                await App.RunTaskWithDelay(App.DataManager.LogOut(), null, 15000);
                // Each entry's value is cancelled, and then the collection is cleared, so a later
                // login starts with no stale tokens.
                foreach (var cancelToken in App.CancelUpdatingChargingSession)
                {
                    cancelToken.Value.Cancel();
                }
                App.CancelUpdatingChargingSession.Clear();
                // Stores "IsShow" as the string "true" and removes "IsShowedTariffAlert". It then
                // clears the login flag and the last sessions before a new LoginPage is pushed.
                Xamarin.Essentials.Preferences.Set("IsShow", "true");
                Xamarin.Essentials.Preferences.Remove("IsShowedTariffAlert");
                App.DataManager.IsLoggedIn = false;
                App.LastChargingSessions = null;
                await App.PushAsync(new LoginPage(false));
            }
            else
            {
                return;
            }

        }

        /// <summary>
        /// Assigns only when the page is a different reference from the current Detail, so tapping
        /// the current item leaves the detail page as it is.
        /// </summary>
        void SetDetail(TransitionNavigationPage page)
        {
            if (this.Detail != page)
            {
                this.Detail = page;
            }
        }

        /// <summary>
        /// Currency texts are refreshed on every call. The rest runs only while
        /// SettingsView.IsThemeChangedForMenu is true, and clearing it makes later menu openings
        /// skip that work until the theme changes again.
        /// </summary>
        void SetTheme()
        {
            if (App.CustomerData.DefaultCurrency == "EUR")
            {
                MainAccCurr.Text = "EUR";
                BonusAccCurr.Text = "EUR";
                HoldedAccCurr.Text = "EUR";
            }
            else
            {
                MainAccCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
                BonusAccCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
                HoldedAccCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
            }
            if (SettingsView.IsThemeChangedForMenu)
            {
                // refresh local images in local ImageCache
                GridLogin.Children.Remove(LoginIcon);
                // Each icon is removed before it is added back to the same grid, because a view
                // can belong to only one parent at a time. Reversing the two calls would fail.
                GridLogin.Children.Add(LoginIcon);
                GridReg.Children.Remove(RegIcon);
                GridReg.Children.Add(RegIcon);
                GridProfile.Children.Remove(ProfileIcon);
                GridProfile.Children.Add(ProfileIcon);
                GridMap.Children.Remove(MapIcon);
                GridMap.Children.Add(MapIcon);
                GridChargers.Children.Remove(StationsIcon);
                GridChargers.Children.Add(StationsIcon);
                GridAStatistics.Children.Remove(StatisticsIcon);
                GridAStatistics.Children.Add(StatisticsIcon);
                GridActivSession.Children.Remove(SessionsIcon);
                GridActivSession.Children.Add(SessionsIcon);
                GridHistory.Children.Remove(ReportsIcon);
                GridHistory.Children.Add(ReportsIcon);
                GridQR.Children.Remove(QRIcon);
                GridQR.Children.Add(QRIcon);
                GridSettings.Children.Remove(SettingsIcon);
                GridSettings.Children.Add(SettingsIcon);
                GridExit.Children.Remove(ExitIcon);
                GridExit.Children.Add(ExitIcon);
                // The flag is cleared before the labels and background are reset. The background
                // uses the same resource keys as OnAppearing, so both places must change together.
                SettingsView.IsThemeChangedForMenu = false;
                SetStaticLabels();
                if (Device.RuntimePlatform == "iOS")
                {
                    MainBackground.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["personalButtonBackground"];
                    MainFrame.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["personalButtonBackground"];
                }
                else
                {
                    MainBackground.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["mainBackgroundColor"];
                }

            }
        }
    }
}
