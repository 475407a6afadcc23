/*
 * Manages a password-change screen that checks three password entries as each loses focus and
 * enables the change button only when all of them pass. Each unfocus handler colors its own label,
 * then calls DataComplianceCheck, which stores the combined result in isDataValid and sets the
 * button's opacity. The change tap reads that flag before it sends the old and new password
 * through App.DataManager. While the page is visible, it also listens to
 * App.ChargingSessionsUpdated to keep an active-session badge current, and tapping that badge
 * opens either the single remaining session or the session list.
 */
using System;
using System.Reflection;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanreDex.Helpers;
using Norrivio.Chargers.BackendCommon;
using System.Linq;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordChangePage : ContentPage
    {
        /// <summary>
        /// Written only by DataComplianceCheck; it stays false until every entry has lost focus at
        /// least once with valid text.
        /// </summary>
        bool isDataValid;
        public PasswordChangePage()
        {
            InitializeComponent();
            SetStaticLabels();
        }

        public Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

        public void SetStaticLabels()
        {
            CurrentPasswordLabel.Text = LanreDex.Res.PersonalDataResource.CurrentPassword;
            NewPasswordLabel.Text = LanreDex.Res.PersonalDataResource.NewPassword;
            ConfirmPasswordLabel.Text = LanreDex.Res.PersonalDataResource.ConfirmPassword;
            ButtonChange.Text = Res.PersonalDataResource.Change;
            ChangePasswordTitle.Text = LanreDex.Res.PersonalDataResource.ChangePassword;
            // The entries start at full opacity, but a failed PasswordCheck later dims the
            // new-password entry.
            CurrentPasswordEntry.Placeholder = "******";
            CurrentPasswordEntry.Opacity = 1.0;
            NewPasswordEntry.Placeholder = "******";
            NewPasswordEntry.Opacity = 1.0;
            ConfirmPasswordEntry.Placeholder = "******";
            ConfirmPasswordEntry.Opacity = 1.0;
            // Dimmed to 0.25 to look disabled; it keeps receiving taps, so
            // ChangePasswordButton_Tapped checks isDataValid itself.
            ButtonChange.Opacity = 0.25;

        }
        protected override void OnAppearing()
        {
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            // Called once right away so the badge is correct on entry instead of waiting for the
            // next session update.
            App_ChargingSessionsUpdated();
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing stops the static event from updating a page that is no longer shown.
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            base.OnDisappearing();
        }

        private async void App_ChargingSessionsUpdated()
        {
            try
            {
                var resultData = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);
                // With two sessions, for example, the badge reads "2", and only the first session
                // decides the color.
                if (resultData.Count > 0)
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = resultData.Count.ToString();
                    var firstData = resultData.First();
                    ActiveSessionsButtonBadge2.IsVisible = true;
                    // A reservation takes precedence over idle time; if neither date is set, the
                    // badge keeps its previous color.
                    if (firstData.ReservationStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    }
                    else if (firstData.IdleStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                    }
                }
                else if (resultData.Count <= 0)
                {
                    ActiveSessionLayout.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = resultData.Count.ToString();
                }
            }
            catch (Exception ex)
            {
                // Failures are only reported to App Center, so the badge keeps its last state.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The label shows an error color when the current password is null or shorter than five
        /// characters.
        /// </summary>
        private void CurrentPasswordEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (PasswordCheck(CurrentPasswordEntry.Text))
            {
                CurrentPasswordLabel.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            }
            else
            {
                CurrentPasswordLabel.TextColor = Color.FromHex("#CC4f49");
            }
            DataComplianceCheck();
        }

        async void ButtonBack_Tapped(System.Object sender, System.EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }
            await App.PopAsync();
        }

        /// <summary>
        /// Null or empty text fails, "abcd" (4 characters) fails and "abcde" passes. A failed check
        /// also sets the new-password entry's placeholder and opacity, whatever text was passed in.
        /// </summary>
        bool PasswordCheck(string password)
        {
            if (password != null && password.Length >= 5)
            {
                return true;
            }
            else
            {
                NewPasswordEntry.Placeholder = Res.MenuResource.Password;
                NewPasswordEntry.Opacity = 0.35;
                return false;
            }
        }

        private void NewPasswordEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // The new password must also differ from the current one, so reusing the current
            // password marks this label as an error.
            if (PasswordCheck(NewPasswordEntry.Text) && CurrentPasswordEntry.Text != NewPasswordEntry.Text)
            {
                NewPasswordLabel.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            }
            else
            {
                NewPasswordLabel.TextColor = Color.FromHex("#CC4f49");
            }
            DataComplianceCheck();
        }

        private void ConfirmPasswordEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // Confirmation must be at least five characters and exactly equal to the new password.
            if (PasswordCheck(ConfirmPasswordEntry.Text) && (ConfirmPasswordEntry.Text == NewPasswordEntry.Text))
            {
                ConfirmPasswordLabel.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            }
            else
            {
                ConfirmPasswordLabel.TextColor = Color.FromHex("#CC4f49");
            }
            DataComplianceCheck();
        }

        void DataComplianceCheck()
        {
            // Combines all three per-field rules. For example, current "abcde", new "fghij" and
            // confirm "fghij" passes, but new equal to current fails even when confirm matches.
            if ((PasswordCheck(CurrentPasswordEntry.Text)) &&
                (PasswordCheck(NewPasswordEntry.Text) && (NewPasswordEntry.Text == ConfirmPasswordEntry.Text)) &&
                (PasswordCheck(ConfirmPasswordEntry.Text) && (CurrentPasswordEntry.Text != NewPasswordEntry.Text)))
            {
                isDataValid = true;
                ButtonChange.Opacity = 1.0;
            }
            else
            {
                isDataValid = false;
                ButtonChange.Opacity = 0.25;
            }

        }

        private async void ChangePasswordButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                // A second tap within the delay App.IsClickDelayed(500) checks is ignored.
                if (App.IsClickDelayed(500))
                {
                    return;
                }
                if (isDataValid)
                {
                    CustomerData customerData = App.CustomerData;
                    // Both fields are set on the object taken from App.CustomerData before
                    // ChangeCustomerData is awaited.
                    customerData.OldPassword = CurrentPasswordEntry.Text;
                    customerData.Password = NewPasswordEntry.Text;
                    await App.DataManager.ChangeCustomerData(customerData, true);
                    LanreDex.Helpers.Toast.ToastShort(this.Navigation, LanreDex.Res.PersonalDataResource.PasswordChanged);
                }
            }
            catch (Exception)
            {
                // Any exception from the call, whatever its cause, is reported as a wrong current
                // password.
                LanreDex.Helpers.Toast.ToastShort(this.Navigation, LanreDex.Res.PersonalDataResource.InvalidCurrentPassword);
            }
        }

        async void ActiveSessionClicked(object sender, EventArgs e)
        {
            // The JSON round trip builds new session objects, so RemoveAll below does not alter
            // App.ChargingSessions.
            var activeSessions = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            // Sessions that are done, have an idle tariff and never entered idle time are not
            // counted as active.
            activeSessions.RemoveAll(s => s.IdleTariffId != null && s.IdleStartDate == null && s.Status == ChargingSessionStatusEnum.SessionDone.ToString());
            if (activeSessions.Count == 1)
            {
                ChargingSessionData chargingSessionData = activeSessions.FirstOrDefault();
                // If Status is null or not a valid name, statusx keeps the enum's default value
                // and goes through the switch like any other value.
                Enum.TryParse(chargingSessionData?.Status, out ChargingSessionStatusEnum statusx);
                switch (statusx)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(chargingSessionData, false)); break;
                    case ChargingSessionStatusEnum.ReservationStarted:
                        await App.PushAsync(new ReservProcessPage(chargingSessionData, true)); break;
                    // Any status other than a started reservation opens the charging view.
                    default:
                        await App.PushAsync(new ChargingProcessView(chargingSessionData, false)); break;
                }
            }
            else
            {
                (App.MasterCommonPage as MainMenuView).CellSessions_Tapped(null, null);
            }
        }

    }
}
