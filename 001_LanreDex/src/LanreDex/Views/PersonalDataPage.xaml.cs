/*
 * Shows the signed-in customer's personal data, a badge for active charging sessions, and actions
 * to edit data, change the password, delete the account or go back. OnAppearing subscribes to
 * App.ChargingSessionsUpdated and OnDisappearing unsubscribes, so session updates reach the badge
 * only while the page is shown. On each appearance, App.CustomerData is copied into
 * localCustomerData, which becomes the BindingContext, and the localized labels and translated
 * country are set. Each tap handler first checks App.IsClickDelayed before navigating, so a
 * repeated tap does nothing.
 */
using BadgeView.Shared;
using FFImageLoading.Forms;
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LanreDex.Models;
using LanreDex.Res;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static LanreDex.App;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalDataPage : ContentPage
    {
        CustomerData localCustomerData;
        /// <summary>
        /// Read again in OnAppearing, so a language changed on another page is used for the country
        /// translation.
        /// </summary>
        private LanguageEnum language = App.GetProperty<LanguageEnum>("Language", LanguageEnum.en);
        public PersonalDataPage()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Returns the assembly that contains App.
        /// </summary>
        public Assembly SvgAssembly
        {
            get { return typeof(App).GetTypeInfo().Assembly; }
        }

        protected override void OnAppearing()
        {
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            // Called once directly so the badge shows the current state at once instead of waiting
            // for the next event.
            App_ChargingSessionsUpdated();

            language = App.GetProperty<LanguageEnum>("Language", LanguageEnum.en);
            App.MasterCommonPage.SetActiveMenuItem(0);

            // The JSON round trip builds a separate object, so bindings on this page work on a
            // copy rather than on App.CustomerData itself.
            localCustomerData = JsonConvert.DeserializeObject<LanreDex.Models.Customer>(JsonConvert.SerializeObject(App.CustomerData));
            BindingContext = localCustomerData;
            SetStaticLabels();

            // CustomerType is a string, so it is compared with the enum member's name; for
            // organizations the birthday cell is blanked.
            if (App.CustomerData?.CustomerType == CustomerTypeEnum.Organization.ToString())
            {
                CellBday.Text = string.Empty;
            }

            string country;
            try
            {
                // Enum.Parse throws on a null, empty or unrecognized country name; the catch then
                // shows an empty country and reports the error to App Center.
                country = ((CountryEnum)Enum.Parse(typeof(CountryEnum), localCustomerData.Country)).GetTranslation(language);

            }
            catch (Exception ex)
            {
                country = string.Empty;
                Crashes.TrackError(ex);
            }
            CellCountry.Text = country;
        }
    
        protected override void OnDisappearing()
        {
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            base.OnDisappearing();
        }

        /// <summary>
        /// Being async void, any exception would otherwise be lost, so everything is caught and
        /// reported.
        /// </summary>
        async void App_ChargingSessionsUpdated()
        {
            try
            {
                // Перевірка наявності активних сесій заряду
                var activeSessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);
                // With at least one session, the first session sets the badge colour: a
                // reservation start wins over an idle start, and if neither is set the colour
                // stays as it was.
                if (activeSessions.Count > 0)
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = activeSessions.Count.ToString();
                    var activeSession = activeSessions.First();
                    ActiveSessionsButtonBadge2.IsVisible = true;
                    if (activeSession.ReservationStartDate.HasValue)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    }
                    else if (activeSession.IdleStartDate.HasValue)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");

                    }
                }
                else if (activeSessions.Count <= 0)
                {
                    // Reached when the count is zero; the layout and badge are hidden and the
                    // badge text is set to "0".
                    ActiveSessionLayout.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = activeSessions.Count.ToString();
                }
            }
            catch (Exception r)
            {
                Crashes.TrackError(r);
            }
        }

        void SetStaticLabels()
        {
            ButtonNext.FontFamily = "Roboto-Medium.ttf#Roboto-Medium";
            ButtonNext.BackgroundColor = Color.FromHex("#CC4F49");
            ButtonNext.TextColor = Color.White;
            ButtonNext.Text = PersonalDataResource.DeleteAccount;
            LabelInformation.Text = PersonalDataResource.Information;
            LabelPhone.Text = PersonalDataResource.Phone;
            LabelEmail.Text = PersonalDataResource.Email;
            LabelDateOfBirth.Text = PersonalDataResource.DateBirth;
            LabelSex.Text = PersonalDataResource.Sex;
            LabelCountry.Text = PersonalDataResource.Country;
            LabelCity.Text = PersonalDataResource.City;
            LabelAddress.Text = PersonalDataResource.Address;
            ChangePasswordLabel.Text = PersonalDataResource.Change;
            LabelPassword.Text = MenuResource.Password;
        }

        async void EditInfo_Clicked(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }
            await App.PushAsync(new PersonalInfoEditPage());
        }

        async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }
            await App.PopAsync();
        }

        async void OnSwipedLeft(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }
            await App.PopAsync();
        }

        async void ChangePassword_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(1000))
            {
                return;
            }
            await App.PushAsync(new PasswordChangePage());
        }

        /// <summary>
        /// Asks for confirmation, then runs RemoveCustomer through App.RunTaskWithDelay with a
        /// 15000 limit; the login page opens only when that call returns true.
        /// </summary>
        async void ButtonDeleted_Clicked(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(1000))
            {
                return;
            }
            if (await this.DisplayAlert(ChargingResource.ConfirmAction,
                                  PersonalDataResource.WantDeleteAccount,
                                  ChargingResource.Yes, ChargingResource.No))
            {
                var customer = App.CustomerData;
                if (await App.RunTaskWithDelay(App.DataManager.RemoveCustomer(customer), null, 15000))
                {
                    await App.PushAsync(new LoginPage(false));
                }
            }
        }

        /// <summary>
        /// Works on a JSON copy so removing entries leaves App.ChargingSessions unchanged.
        /// </summary>
        private async void ActiveSessionClicked(object sender, EventArgs e)
        {
            var activeSessions = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            // Drops sessions that are done and have an idle tariff but never entered idle, so they
            // are not counted as active.
            activeSessions.RemoveAll(s => (s.IdleTariffId != null && s.IdleStartDate == null && s.Status == ChargingSessionStatusEnum.SessionDone.ToString()) == true);
            // With exactly one remaining session, that same session is taken from the original
            // list by the negated filter and opened. For example, three sessions, one of them done
            // with an unused idle tariff, leave two, so the else branch opens the sessions list.
            if (activeSessions.Count == 1)
            {
                var chargingSessionData = App.ChargingSessions.FirstOrDefault(s => !(s.IdleTariffId != null && s.IdleStartDate == null && s.Status == ChargingSessionStatusEnum.SessionDone.ToString()));
                // If parsing fails, chargingStatus keeps the enum's default value and goes to
                // whichever case matches it.
                Enum.TryParse(chargingSessionData?.Status, out ChargingSessionStatusEnum chargingStatus);
                switch (chargingStatus)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(chargingSessionData, false));
                        break;
                    // Only ReservationStarted opens the reservation page; SessionStart and every
                    // other status open the charging view.
                    case ChargingSessionStatusEnum.ReservationStarted:
                        await App.PushAsync(new ReservProcessPage(chargingSessionData, true));
                        break;
                    default:
                        await App.PushAsync(new ChargingProcessView(chargingSessionData, false));
                        break;
                }


            }
            else
            {
                ((MainMenuView)App.MasterCommonPage).CellSessions_Tapped(null, null);
            }
        }
    }
}
