/*
 * Password recovery page that switches the shared SettingsView theme to Black while shown and
 * restores the previous theme when it disappears. The email entry is checked when it loses focus,
 * which sets the isEmailValid flag and dims or undims the reset button. Tapping reset sends the
 * recovery request only when that flag is set, and the outcome is reported with a toast.
 */
using FFImageLoading.Svg.Forms;
using System;
using System.Reflection;
using LanreDex.Res;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LanreDex.Helpers;
using static Xamarin.Essentials.Permissions;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecoverPasswordPage : ContentCommonPage
    {
        private SettingsView.Theme currentTheme;

        public RecoverPasswordPage()
        {
            // The prior theme is kept so OnDisappearing can put it back; Black is set before
            // InitializeComponent runs.
            this.currentTheme = SettingsView.CurrTheme;
            SettingsView.CurrTheme = SettingsView.Theme.Black;
            InitializeComponent();
            SetStaticLabels();
        }
        public Assembly SvgAssembly
        {
            get { return typeof(App).GetTypeInfo().Assembly; }
        }

        public void SetStaticLabels()
        {
            MessageLabel.Text = MenuResource.PasswordRecoveryHint;
            EmailLabel.Text = MenuResource.Email + ":";
            ButtonReset.Text = MenuResource.SendEmail;
            RecoverPasswordTitle.Text = MenuResource.RecoverPasswordTitle;
            // Starts dimmed because isEmailValid is false until the entry has been checked.
            ButtonReset.Opacity = 0.25;
            EmailEntry.Placeholder = MenuResource.EnterYourEmail;
        }
        protected override void OnDisappearing()
        {
            SettingsView.CurrTheme = this.currentTheme;
            base.OnDisappearing();
        }
        private void EntryEmail_Unfocused(object sender, FocusEventArgs e)
        {
            if (App.IsValidEmail(EmailEntry.Text))
            {
                EmailLabel.TextColor = Color.White;
                ButtonReset.Opacity = 1;
                isEmailValid = true;
            }
            else
            {
                EmailLabel.TextColor = Color.FromHex("#CC4f49");
                ButtonReset.Opacity = 0.25;
                isEmailValid = false;
            }
        }
        /// <summary>
        /// Reflects the entry text as of its last unfocus, not edits made since.
        /// </summary>
        bool isEmailValid;

        private async void ButtonReset_Tapped(object sender, EventArgs e)
        {
            try
            {
                // With the flag unset, the tap does nothing and no toast is shown.
                if (isEmailValid)
                {
                    await App.DataManager.RestorePassword(EmailEntry.Text, "en");
                    LanreDex.Helpers.Toast.ToastShort(this.Navigation, MenuResource.EmailSent);
                }
            }
            catch
            {
                // Any exception from the request, whatever its cause, is reported with the
                // InvalidEmail message.
                LanreDex.Helpers.Toast.ToastShort(this.Navigation, MenuResource.InvalidEmail);
            }
        }

        private async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500)) return;
            await App.PopAsync();
        }
        
    }
}
