/*
 * Drives the sign-in screen of a Xamarin.Forms app, where a user logs in, continues as a guest, or
 * opens registration and password recovery. OnAppearing rebuilds the screen every time it is
 * shown: it sets localized labels, applies the stored theme's colors, fills the language picker
 * from the stored language and prefills the last customer email. ButtonLogin_Clicked normalizes a
 * digits-only login into a phone number, signs in through App.DataManager, rejects accounts whose
 * access right is not User, and then either returns to the guest flow or opens MainMenuView. The
 * language picker handler shares currentLanguage and isChangedCurrentItem with the login handler,
 * which pushes a changed language to the customer profile after a successful login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Norrivio.Chargers.BackendCommon;
using Xamarin.Essentials;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.AppCenter.Crashes;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentCommonPage
    {

        /// <summary>
        /// Returns the assembly that holds the App type.
        /// </summary>
        public Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

        /// <summary>
        /// Language chosen in the picker. It stays en until LanguagePicker_SelectedIndexChanged
        /// runs, and ButtonLogin_Clicked applies it after a successful login.
        /// </summary>
        LanguageEnum currentLanguage = LanguageEnum.en;
        string entryFocusedColor;
        /// <summary>
        /// Tint restored on the password entry when it loses focus. Both platform branches of the
        /// constructor set it to the same value.
        /// </summary>
        string entryColor;

        /// <summary>
        /// fromGuestStation selects where a successful login or skip goes: back to the previous
        /// page when true, forward to MainMenuView when false.
        /// </summary>
        public LoginPage(bool fromGuestStation)
        {
            InitializeComponent();

            // The two platform branches differ only in button corner radius: 1 on iOS and 20
            // elsewhere.
            if (Device.RuntimePlatform == Device.iOS)
            {
                entryColor = "White";
                entryFocusedColor = Application.Current.Resources["mainTextColor"].ToString();
                
                ButtonGuest.Radius = 1;
                ButtonLogin.Radius = 1;
            }
            else
            {
                entryColor = "White";
                entryFocusedColor = Application.Current.Resources["mainTextColor"].ToString();

                ButtonGuest.Radius = 20;
                ButtonLogin.Radius = 20;
            }

            this.fromGuestStation = fromGuestStation;

            // MainDisplayInfo.Width is in physical pixels, so on displays narrower than 1200
            // pixels the logo is fixed at 250 by 250.
            if (DeviceDisplay.MainDisplayInfo.Width < 1200) 
            {
                LogoSvg.HeightRequest = 250;
                LogoSvg.WidthRequest = 250;
            }      
        }

        /// <summary>
        /// Runs on every appearance and again after each language change, so all texts are re-read
        /// from the resource classes in the active language. The login label is uppercased as a
        /// whole, but the placeholder lowercases only the phone part.
        /// </summary>
        public void SetStaticLabels() 
        {
            LabelLogin.Text = Res.MenuResource.Email + " / " + Res.MenuResource.Phone;
            LabelLogin.Text = LabelLogin.Text.ToUpper();
            LabelPass.Text = Res.MenuResource.Password.ToUpper();
            EntryLogin.Placeholder = Res.MenuResource.Email + " / " + Res.MenuResource.Phone.ToLower(); 
            EntryPassword.Placeholder = Res.MenuResource.Password;

            ShowPasswordActualTrigger.ShowIcon = Application.Current.Resources["Show"].ToString();
            ShowPasswordActualTrigger.HideIcon = Application.Current.Resources["Hide"].ToString();

            LabelRestorePass.Text = Res.MenuResource.ForgotPassword + "?";
            ButtonLogin.Text = Res.MenuResource.LogIn.ToUpper();
            ButtonGuest.Text = Res.MenuResource.Guest.ToUpper();
            LabelCheckIn.Text = Res.MenuResource.SignUp;
            LabelVersionApp.Text = Res.MenuResource.VersionApp;
        }

        /// <summary>
        /// Returning true consumes the back press, so the page is never popped. If no ICloseApp
        /// service is registered, the press is consumed and nothing else happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            var close = DependencyService.Get<Helpers.ICloseApp>();
            close?.CloseApp();
            return true;
        }

        /// <summary>
        /// The order is labels, then theme colors, then the language picker, then focus and popups,
        /// then the connectivity check.
        /// </summary>
        protected async override void OnAppearing()
        {

            base.OnAppearing();

            SetStaticLabels();

            // Reads the stored theme with Black as the default and writes it back, so the property
            // exists after the first launch.
            SettingsView.CurrTheme = App.GetProperty("Theme", SettingsView.Theme.Black);
            App.SetProperty("Theme", SettingsView.CurrTheme);

            // SystemTheme follows the OS appearance. If RequestedTheme is Unspecified, neither
            // branch runs and the XAML colors stay.
            if (SettingsView.CurrTheme == SettingsView.Theme.SystemTheme)
            {
                var currentTheme = Application.Current.RequestedTheme;

                if (currentTheme == OSAppTheme.Dark)
                {
                    App.SetProperty("Theme", SettingsView.Theme.SystemTheme);
                    BackgroundColor = Color.FromHex("#262F3d");
                    LabelLogin.TextColor = Color.White;
                    EntryLogin.TextColor = Color.White;
                    EntryLogin.PlaceholderColor = Color.White;
                    LabelPass.TextColor = Color.White;
                    LabelCheckIn.TextColor = Color.White;
                    EntryPassword.TextColor = Color.White;
                    EntryPassword.PlaceholderColor = Color.White;
                    LabelVersionApp.TextColor = Color.White;
                    LabelRestorePass.TextColor = Color.White;
                    LanguagePicker.TextColor = Color.White;
                    arrowDownDark.Source = "resource://LanreDex.Assets.arrow_down_white.svg";
                }
                else if (currentTheme == OSAppTheme.Light)
                {
                    App.SetProperty("Theme", SettingsView.Theme.SystemTheme);
                    BackgroundColor = Color.White;
                    LabelLogin.TextColor = Color.FromHex("#414957");
                    EntryLogin.TextColor = Color.FromHex("#414957");
                    EntryLogin.PlaceholderColor = Color.FromHex("#414957");
                    LabelPass.TextColor = Color.FromHex("#414957");
                    EntryPassword.TextColor = Color.FromHex("#414957");
                    LabelCheckIn.TextColor = Color.FromHex("#414957");
                    EntryPassword.PlaceholderColor = Color.FromHex("#414957");
                    LabelVersionApp.TextColor = Color.FromHex("#414957");
                    LabelRestorePass.TextColor = Color.FromHex("#414957");
                    LanguagePicker.TextColor = Color.FromHex("#414957");
                    arrowDownDark.Source = "resource://LanreDex.Assets.arrow_down.svg";
                }
            }
            else if (SettingsView.CurrTheme == SettingsView.Theme.White)
            {
                BackgroundColor = Color.White;
                LabelLogin.TextColor = Color.FromHex("#414957");
                EntryLogin.TextColor = Color.FromHex("#414957");
                EntryLogin.PlaceholderColor = Color.FromHex("#414957");
                LabelPass.TextColor = Color.FromHex("#414957");
                EntryPassword.TextColor = Color.FromHex("#414957");
                LabelCheckIn.TextColor = Color.FromHex("#414957");
                EntryPassword.PlaceholderColor = Color.FromHex("#414957");
                LabelVersionApp.TextColor = Color.FromHex("#414957");
                LabelRestorePass.TextColor = Color.FromHex("#414957");
                LanguagePicker.TextColor = Color.FromHex("#414957");
                arrowDownDark.Source = "resource://LanreDex.Assets.arrow_down.svg";
            }
            else
            {
                BackgroundColor = Color.FromHex("#262F3d");
                LabelLogin.TextColor = Color.White;
                EntryLogin.TextColor = Color.White;
                EntryLogin.PlaceholderColor = Color.White;
                LabelPass.TextColor = Color.White;
                LabelCheckIn.TextColor = Color.White;
                EntryPassword.TextColor = Color.White;
                EntryPassword.PlaceholderColor = Color.White;
                LabelVersionApp.TextColor = Color.White;
                LabelRestorePass.TextColor = Color.White;
                LanguagePicker.TextColor = Color.White;
                arrowDownDark.Source = "resource://LanreDex.Assets.arrow_down_white.svg";
            }

            // Both placeholders end up gray in every theme, overriding the placeholder colors set
            // above.
            EntryLogin.PlaceholderColor = Color.Gray;
            EntryPassword.PlaceholderColor = Color.Gray;
    
            LanguagePicker.MinimumWidthRequest = 150;

            // Clearing first keeps repeated appearances from duplicating items. The insertion
            // order sets the indices the switch below and LanguagePicker_SelectedIndexChanged rely
            // on: 0 uk, 1 ru, 2 en, 3 pt, 4 sk.
            LanguagePicker.Items.Clear();
            LanguagePicker.Items.Add(LanreDex.Res.ReportsResource.Ukraine);
            LanguagePicker.Items.Add(LanreDex.Res.ReportsResource.Russian);
            LanguagePicker.Items.Add(LanreDex.Res.ReportsResource.English);
            LanguagePicker.Items.Add(LanreDex.Res.ReportsResource.Portuguese);
            LanguagePicker.Items.Add(LanreDex.Res.MenuResource.Slovak);


            // When an assignment below changes SelectedIndex, the picker raises
            // SelectedIndexChanged, which sets currentLanguage, stores it and sets
            // isChangedCurrentItem even though the user chose nothing. ru and uk show LogoSvg;
            // every other language shows LogoSvgGreen.
            var language = App.GetProperty("Language", LanguageEnum.en);

            if (language == LanguageEnum.ru)
            {
                LanguagePicker.SelectedIndex = 1;
                LogoSvg.IsVisible = true;
                LogoSvgGreen.IsVisible = false;
            }
            else if (language == LanguageEnum.en)
            {
                LanguagePicker.SelectedIndex = 2;
                LogoSvg.IsVisible = false;
                LogoSvgGreen.IsVisible = true;
            }
            else if (language == LanguageEnum.uk)
            {
                LanguagePicker.SelectedIndex = 0;
                LogoSvg.IsVisible = true;
                LogoSvgGreen.IsVisible = false;
            }
            else if (language == LanguageEnum.pt)
            {
                LanguagePicker.SelectedIndex = 3;
                LogoSvg.IsVisible = false;
                LogoSvgGreen.IsVisible = true;
            }
            else
            {
                LanguagePicker.SelectedIndex = 4;
                LogoSvg.IsVisible = false;
                LogoSvgGreen.IsVisible = true;
            }

            // Prefills the email of the last known customer, if any. The password is never
            // prefilled.
            if (App.CustomerData?.Email != null)
            {
                EntryLogin.Text = App.CustomerData.Email;
            }

            //вызов клавиатуры при открытии страницы
            EntryLogin.Focus();
            // After focusing the login entry, the keyboard is dismissed again.
            DependencyService.Get<Helpers.IKeyboardInteractions>()?.HideKeyboard();
            // Closes any popups still open, such as the ActivityIndicatorPopUp that
            // ButtonSkip_Clicked pushes and does not close before navigating.
            await Helpers.MyNavigationExtension.PopAllPopups(Navigation, true);

            //margin version for these iphones
            var modelList = new List<string>()
            {
                "iPhone10,3",
                "iPhone10,6",
                "iPhone11,2",
                "iPhone11,4",
                "iPhone11,6",
                "iPhone11,8",
                "iPhone12,1",
                "iPhone12,3",
                "iPhone12,5",
                "iPhone12,8"
            };

            // When DeviceInfo.Model equals one of the listed identifiers, the version label gets a
            // 17 right and 6 bottom margin.
            if (modelList.Contains(DeviceInfo.Model))
            {
                LabelVersionApp.Margin = new Thickness(0, 0, 17, 6);
            }

            await App.CheckInternetConnection();
        }

        /// <summary>
        /// Calls ClearEvents on both entries when the page leaves the screen. base.OnDisappearing
        /// is not called here.
        /// </summary>
        protected override void OnDisappearing()
        {
            EntryLogin.ClearEvents();
            EntryPassword.ClearEvents();
        }

        /// <summary>
        /// isBackSecondPressed is cleared by ExitDelay two seconds after it is awaited.
        /// fromGuestStation is copied from the constructor. isChangedCurrentItem records that the
        /// picker handler has run.
        /// </summary>
        bool isBackSecondPressed;
        bool fromGuestStation;
        bool isChangedCurrentItem = false;

        private async Task ExitDelay()
        {
            await Task.Delay(2000);
            isBackSecondPressed = false;
        }

        private async void Version_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new VersionDetailPage());
        }

        /// <summary>
        /// Flow: validate, normalize the login, show the busy popup, sign in, then check the
        /// account and branch on fromGuestStation.
        /// </summary>
        private async void ButtonLogin_Clicked(object sender, EventArgs e)
        {
            // Ignores taps that come within the 1000 ms delay that App.IsClickDelayed applies.
            if (App.IsClickDelayed(1000))
                return;

            // Network state is captured before the login call, so a failed login can report a
            // missing connection rather than wrong credentials.
            var currentAccess = Connectivity.NetworkAccess;

            if (string.IsNullOrWhiteSpace(EntryLogin.Text) || string.IsNullOrWhiteSpace(EntryPassword.Text))
            {
                Helpers.Toast.ToastShort(Navigation, Resource.TextToastLoginAndPass);
                return;
            }


            var login = EntryLogin.Text;

            try
            {
                // A digits-only login is treated as a phone number. The part from its first '0'
                // gets the prefix +38, so "0501234567" and "380501234567" both become
                // "+380501234567". A digits-only login with no zero becomes just "+38". Logins
                // starting with '+' or holding any non-digit, such as emails, pass unchanged. On
                // an exception the error is tracked and the login proceeds with the current value.
                if (login.Count() != 0 && login[0] != '+')
                {
                    var AllDigits = @"^[0-9]+$";
                    if (Regex.IsMatch(login, AllDigits))
                    {
                        var index = login.IndexOf("0");
                        var subString = index >= 0 ? login.Substring(index) : "";
                        login = $"+38{subString}";
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }


            // The busy popup stays up until PopAllPopups runs on a failure path or in a later
            // OnAppearing.
            await Navigation.PushPopupAsync(new ActivityIndicatorPopUp());

            var res = await App.RunTaskWithDelay(App.DataManager.LogIn(login, EntryPassword.Text, null, App.DeviceToken));

            // The password is wiped whether or not the login succeeded.
            EntryPassword.Text = string.Empty;
            if (res)
            {
                // Reloads the profile, applies its language and saves the email with the session
                // cookies before the access right is checked.
                App.CustomerData = await App.RunTaskWithDelay(App.DataManager.GetCustomerData());

                App.SetLanguage(App.CustomerData?.Language);

                await DependencyService.Get<Helpers.ICredentialsManager>()?.SaveCredentials(App.CustomerData?.Email, App.DataManager.Cookies);

                if (App.CustomerData != null)
                {
                    // AccessRights is compared as a string with the User enum name. Any other
                    // right logs out, deletes the stored cookies, closes the popup and shows a
                    // toast, so the user stays on this page.
                    if (App.CustomerData?.AccessRights != AccessRightEnum.User.ToString())
                    {
                        await App.RunTaskWithDelay(App.DataManager.LogOut());
                        await DependencyService.Get<Helpers.ICredentialsManager>()?.DeleteCookies();
                        await Helpers.MyNavigationExtension.PopAllPopups(Navigation, true);

                        Helpers.Toast.ToastShort(Navigation, LanreDex.Res.MenuResource.NotUserAcc);
                    }
                    else
                    {
                        // The server-side language is updated only after the picker handler has
                        // run. The SetLanguage call that follows then overrides the profile
                        // language applied earlier with currentLanguage.
                        if (App.DataManager.IsLoggedIn && isChangedCurrentItem)
                        {
                            App.CustomerData.Language = currentLanguage.ToString();
                            await App.RunTaskWithDelay(App.DataManager.ChangeCustomerData(App.CustomerData, false));
                        }

                        App.SetLanguage(currentLanguage.ToString());

                        await App.GetLastSession();

                        EntryPassword.Text = string.Empty;
                        // The guest-station path re-initializes cards and pops back to the caller.
                        // Otherwise notifications (from DateTime.MinValue to tomorrow, at most 50,
                        // descending) and the customer's RFIDs are loaded, and MainMenuView opens
                        // even if that loading fails.
                        if (fromGuestStation)
                        {
                            App.InitCards();
                            await App.PopAsync();
                        }
                        else
                        {
                            try
                            {
                                App.Notifications = await App.DataManager.GetNotifications(App.CustomerData?.Id, DateTime.MinValue, DateTime.Now.AddDays(1), 50, "desc");

                                var customerData = await App.DataManager.GetCustomerData();

                                App.RFIDs = customerData.RFIDs;

                                if (customerData.RFIDs.Count == 0)
                                {
                                    Console.WriteLine();
                                }
                            }
                            catch (Exception ex)
                            {
                                Crashes.TrackError(ex);
                            }

                            await App.PushAsync(new MainMenuView());
                        }
                    }
                }
            }
            else
            {
                // A failed login reports a missing connection when no internet access was seen
                // before the call, and invalid credentials otherwise.
                if (currentAccess != NetworkAccess.Internet)
                {
                    Helpers.Toast.ToastShort(Navigation, LanreDex.Res.MenuResource.CheckInternetMessage);
                }
                else
                {
                    Helpers.Toast.ToastShort(Navigation, LanreDex.Res.MenuResource.InvalidLoginOrPassword);
                }
                await Helpers.MyNavigationExtension.PopAllPopups(Navigation, true);
            }

        }

        private void EntryLogin_Focused(object sender, FocusEventArgs e)
        {
        }

        private void EntryPassword_Focused(object sender, FocusEventArgs e)
        {
        }

        /// <summary>
        /// Restores the password entry's background tint to entryColor.
        /// </summary>
        private void EntryPassword_Unfocused(object sender, FocusEventArgs e)
        {
            EntryPassword.SendBackgroundTintListColorChanged(entryColor);
        }

        private void EntryLogin_Unfocused(object sender, FocusEventArgs e)
        {
        }

        /// <summary>
        /// Same 1000 ms tap guard. Sets the shared animation flag before opening RegPage with true.
        /// </summary>
        private async void ButtonReg_Clicked(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(1000))
                return;

            Helpers.AnimationSettings.Animated = true;
            await App.PushAsync(new RegPage(true));
        }

        /// <summary>
        /// Continues without logging in. It shows the busy popup, then returns to the caller when
        /// coming from the guest station, or opens MainMenuView otherwise.
        /// </summary>
        private async void ButtonSkip_Clicked(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(1000))
                return;

            await Navigation.PushPopupAsync(new ActivityIndicatorPopUp());

            if (fromGuestStation)
            {
                await App.PopAsync();
            }
            else
            {
                await App.PushAsync(new MainMenuView());
            }

        }

        /// <summary>
        /// Tapping a caption moves focus to its entry.
        /// </summary>
        private void LabelLogin_Tapped(object sender, EventArgs e)
        {
            EntryLogin.Focus();
        }

        private void LabelPass_Tapped(object sender, EventArgs e)
        {
            EntryPassword.Focus();
        }

        /// <summary>
        /// Opens password recovery. This handler has no tap guard.
        /// </summary>
        private async void ResetPassword_Tapped(object sender, EventArgs e)
        {
            await App.PushAsync(new RecoverPasswordPage());
        }

        /// <summary>
        /// Maps the picker index to a language in the order OnAppearing added the items. Any other
        /// index, such as -1 after the items are cleared, falls back to the stored language,
        /// defaulting to en. ru and uk show LogoSvg, the rest LogoSvgGreen.
        /// </summary>
        private void LanguagePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (LanguagePicker.SelectedIndex == 0)
            {
                currentLanguage = LanguageEnum.uk;
                LogoSvg.IsVisible = true;
                LogoSvgGreen.IsVisible = false;
            }
            else if (LanguagePicker.SelectedIndex == 1)
            {
                currentLanguage = LanguageEnum.ru;
                LogoSvg.IsVisible = true;
                LogoSvgGreen.IsVisible = false;
            }
            else if (LanguagePicker.SelectedIndex == 2)
            {
                currentLanguage =LanguageEnum.en;
                LogoSvg.IsVisible = false;
                LogoSvgGreen.IsVisible = true;
            }
            else if (LanguagePicker.SelectedIndex == 3)
            {
                currentLanguage =LanguageEnum.pt;
                LogoSvg.IsVisible = false;
                LogoSvgGreen.IsVisible = true;
            }
            else if (LanguagePicker.SelectedIndex == 4)
            {
                currentLanguage =LanguageEnum.sk;
                LogoSvg.IsVisible = false;
                LogoSvgGreen.IsVisible = true;
            }
            else
            {
                currentLanguage = App.GetProperty("Language", LanguageEnum.en);
                LogoSvg.IsVisible = false;
                LogoSvgGreen.IsVisible = true;
            }
            
            

            // The choice is stored and applied right away, then the labels are refreshed in the
            // new language. isChangedCurrentItem makes the next successful login save it to the
            // customer profile.
            App.SetProperty("Language", currentLanguage);

            App.GetProperty("Language", LanguageEnum.en);

            App.SetLanguage(currentLanguage.ToString());
            isChangedCurrentItem = true;
            SetStaticLabels();
        }

    }


}
