/*
 * Shows a popup page with contact labels for two regional variants and the app version, and
 * handles taps on those labels. The constructor builds the XAML-defined controls and then fills
 * and shows or hides the label sets based on login state and the customer's country. Tap handlers
 * open the phone dialer or a browser, and the close button removes the popup from the navigation
 * stack.
 */
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NorriViopanyPopUp : Rg.Plugins.Popup.Pages.PopupPage
    {
		
		public NorriViopanyPopUp()
		{
			// The labels touched by SetStaticLabels are created here, so this call must come
			// first.
			InitializeComponent();
			SetStaticLabels();


        }

        /// <summary>
        /// Picks one of three layouts: not logged in shows both label sets; logged in with the SK
        /// country shows only the Sk set; any other logged-in customer sees only the plain set,
        /// whose texts keep their XAML values because this branch does not set them.
        /// </summary>
        public void SetStaticLabels()
        {
            PhoneSk.Text = "+421 900 000 001";
            LinkSk.Text = "chargers-sk.example";
            EmailSk.Text = "info@chargers-sk.example";

            Email.Margin = new Thickness(0, 0, 0, 20);
            EmailSk.Margin = new Thickness(0, 0, 0, 20);
            LabelVersionApp.Margin = new Thickness(0, 0, 0, 20);



            // Guests get both sets at once, so the phone labels carry a country suffix to tell
            // them apart.
            if (!App.DataManager.IsLoggedIn)
            {
                PhoneSk.IsVisible = true;
                LinkSk.IsVisible = true;
                EmailSk.IsVisible = true;
                Phone.IsVisible = true;
                Link.IsVisible = true;
                Email.IsVisible = true;

                Phone.Text = "0 800 00 00 01 (ua)";
                LinkSk.Text = "chargers-ua.example";
                Email.Text = "info@chargers-ua.example";
                PhoneSk.Text = "+421 900 000 001 (sk)";
                LinkSk.Text = "chargers-sk.example";
                EmailSk.Text = "info@chargers-sk.example";

                var width = DeviceDisplay.MainDisplayInfo.Width;

                Email.Margin = new Thickness(0, 0, 0, 20);
                EmailSk.Margin = new Thickness(0, 0, 0, 20);
                LabelVersionApp.Margin = new Thickness(0, 0, 0, 20);
                ButtonEnd.Margin = new Thickness(0, 30, 0, 0);

                ButtonOk.Margin = new Thickness(-10, 20, -10, -10);
            }
            else
            {
                // The customer's country is a string, so it is compared with the enum member's
                // name; the match is exact and case-sensitive.
                if (App.DataManager.IsLoggedIn && App.CustomerData.Country == Norrivio.Chargers.BackendCommon.CountryEnum.SK.ToString())
                {
                    PhoneSk.IsVisible = true;
                    LinkSk.IsVisible = true;
                    EmailSk.IsVisible = true;
                    Phone.IsVisible = false;
                    Link.IsVisible = false;
                    Email.IsVisible = false;

                    PhoneSk.Text = "+421 900 000 001";
                    LinkSk.Text = "chargers-sk.example";
                    EmailSk.Text = "info@chargers-sk.example";
                }
                else
                {
                    PhoneSk.IsVisible = false;
                    LinkSk.IsVisible = false;
                    EmailSk.IsVisible = false;
                    Phone.IsVisible = true;
                    Link.IsVisible = true;
                    Email.IsVisible = true;
                }
            }

            // Set after the branching, so every layout shows the version text.
            LabelVersionApp.Text = Res.MenuResource.VersionApp;
        }

        /// <summary>
        /// Opens the dialer with a fixed number rather than a label's text. No exception leaves the
        /// handler: a null or blank number and an unsupported dialer are only logged, and other
        /// errors are reported to App Center.
        /// </summary>
        private void PhoneNumber_Tapped(object sender, EventArgs e)
        {


            try
            {
                PhoneDialer.Open("0 800 000 001");
            }
            catch (ArgumentNullException)
            {
                Console.WriteLine("Number was null or white space.");
            }
            catch (FeatureNotSupportedException)
            {
                Console.WriteLine("Phone Dialer is not supported on this device.");
            }
            catch (Exception ex)
            {
                // Other error has occurred.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void Email_Tapped(object sender, EventArgs e)
        {
            // Despite its name, this handler opens a web page in the browser rather than an email
            // client.
            Device.OpenUri(new Uri(@"https://chargers-ua.example/"));
        }

        private void EmailSk_Tapped(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri(@"https://chargers-sk.example/"));
        }

        private async void ButtonEnd_Clicked(object sender, EventArgs e)
        {
            // Closes this popup through the Rg.Plugins navigation extension.
            await Navigation.PopPopupAsync();
        }

        /// <summary>
        /// Follows the same dialer pattern as PhoneNumber_Tapped, with the other region's fixed
        /// number.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                PhoneDialer.Open("+421 900 000 001");
            }
            catch (ArgumentNullException)
            {
                Console.WriteLine("Number was null or white space.");
            }
            catch (FeatureNotSupportedException)
            {
                Console.WriteLine("Phone Dialer is not supported on this device.");
            }
            catch (Exception ex)
            {
                // Other error has occurred.
                Crashes.TrackError(ex);
            }
        }
    }
}
