/*
 * These tests tap through settings, feedback and support, the menu's information pages and the
 * login page's language, using AppSession step strings. Some tests open the app as a guest. Others
 * sign in after setting a position, so the nearest-station list has distances. Restart and signing
 * in again show what is stored on the phone or the backend. Feedback is read back from a backend
 * test endpoint with a plain HTTP GET.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace LanreDex.Tests
{
    // Settings, feedback and support, information pages and the login page's language, tapped on the phone.
    public class SettingsTests
    {
        const string Here = "gps 49.2328 28.4681"; // at station 1; station 3 is 1.8 km away, station 2 2.7 km

        /// <summary>
        /// A new array is built on each access, and it is passed to Do as its step list.
        /// </summary>
        static string[] SignedInSettings => new[] { "tap MenuIcon_Clicked", "wait 1.6", "tap GridSettings" };

        /// <summary>
        /// A new HttpClient is made per call. The body is returned as text.
        /// </summary>
        static Task<string> Get(AppSession app, string path) => new HttpClient().GetStringAsync(app.Backend.Url + path);

        [Fact]
        public async Task TheThemeRecoloursThePageAndStaysAfterARestart()
        {
            await using var app = await AppSession.StartAsync();
            // A guest reaches settings without signing in.
            app.Do("tap ButtonGuest", "answer No", "tap MenuIcon_Clicked", "wait 1.6", "tap GridSettings");
            Assert.Contains("== SettingsView BackgroundColor #FFE4E4E4", app.Do("tap LabelLight"));
            Assert.Contains("== SettingsView BackgroundColor #FF262F3D", app.Do("tap LabelDark"));
            // The theme is set back to light before the restart, so the check after it shows that
            // the last choice is kept.
            app.Do("tap LabelLight");

            app.Restart();
            Assert.Contains("BackgroundColor #FFE4E4E4", app.Do("tap ButtonGuest", "answer No", "tap MenuIcon_Clicked", "wait 1.6", "tap GridSettings"));
        }

        [Fact]
        public async Task TheLanguageRelabelsTheSettingsIsKeptByTheBackendAndSwitchesBack()
        {
            await using var app = await AppSession.StartAsync();
            app.Do(Here);
            app.SignIn();
            app.Do("wait 1"); // signing in ends by saving the login page's language
            app.Do(SignedInSettings);
            var uk = app.Do("tap LabelUkr");
            Assert.Contains("Label#LabelAddFunds \"Поповнення рахунку\"", uk);
            Assert.Contains("Label#LabelTheme \"Theme\"", uk); // no Ukrainian text: English

            app.Do("wait 1");
            app.Restart(); // the saved session signs in again with the customer's language
            app.Do(Here);
            Assert.Contains("Label#LabelAddFunds \"Поповнення рахунку\"", app.Do(SignedInSettings));
            Assert.Contains("Label#LabelAddFunds \"Add funds to account\"", app.Do("tap LabelEngl"));
        }

        [Fact]
        public async Task TheSearchRadiusLimitsTheNearestList()
        {
            await using var app = await AppSession.StartAsync();
            app.Do(Here);
            app.SignIn();
            app.Do(SignedInSettings);
            // At 2000 m the list keeps station 1 (0 km) and the station 1.8 km away. The one 2.7
            // km away, Vinnytsia Mall, drops out.
            Assert.Contains("Label#LabelDist \"2 km\"", app.Do("pick SliderDist 2000"));
            var list = app.Do("wait 1.6", "tap MenuGrid", "wait 1.6", "tap GridChargers", "wait 2");
            Assert.Contains("Vinnytsia Centre", list);
            Assert.Contains("River Park", list);
            Assert.DoesNotContain("Vinnytsia Mall", list);
        }

        [Fact]
        public async Task ANotificationTypeTurnedOffIsOffAfterSigningInAgain()
        {
            await using var app = await AppSession.StartAsync();
            app.Do(Here);
            app.SignIn();
            app.Do(SignedInSettings);
            // Tapping the label toggles its switch.
            Assert.Contains("Switch#SwitchAddFunds \"off\"", app.Do("tap LabelAddFunds"));
            // The customer signs out before signing in again.
            app.Do("wait 1.6", "tap MenuGrid", "wait 1.6", "tap GridExit", "answer Yes", "wait 1.1");
            app.SignIn();
            var settings = app.Do(SignedInSettings);
            Assert.Contains("Switch#SwitchAddFunds \"off\"", settings);
            // The other notification types keep their on state.
            Assert.Contains("Switch#SwitchChargingStarted \"on\"", settings);
        }

        [Fact]
        public async Task AGuestsFeedbackNeedsAMessageAndAnEmailAndIsStored()
        {
            await using var app = await AppSession.StartAsync();
            var form = app.Do("tap ButtonGuest", "answer No", "tap MenuIcon_Clicked", "wait 1.6", "tap LabelPostAReview");
            // Send starts disabled on the empty form.
            Assert.Contains("Button#ButtonSendMessageGuest \"Send\" (disabled)", form);
            Assert.Contains("Invalid email format", app.Do("type EntryName Petro", "type MessageEditorGuest Great app", "tap ButtonSendMessageGuest"));
            // The failed attempt stored nothing: the backend's feedback list is still empty.
            Assert.Equal("[]", await Get(app, "/test/feedback"));

            Assert.Contains("Feedback sent", app.Do("type EntryEmail petro@example.com", "tap ButtonSendMessageGuest"));
            // A guest's feedback carries a null CustomerId.
            Assert.Contains("{\"Email\":\"petro@example.com\",\"Name\":\"Petro\",\"Message\":\"Great app\",\"CustomerId\":null", await Get(app, "/test/feedback"));
        }

        [Fact]
        public async Task TheSupportPageDialsItsNumbersAndSendsTheCustomersFeedback()
        {
            await using var app = await AppSession.StartAsync();
            app.Do(Here);
            app.SignIn();
            app.Do("tap MenuIcon_Clicked", "wait 1.6", "tap GridProfile", "wait 1.6", "tap Support");
            // Each dial line ends with a newline, so the check matches the whole number.
            var dialled = AppSession.Printed(() => app.Do("tap PhoneSupport", "tap SalesPhone1", "tap SalesPhone2"));
            Assert.Contains("dial: 0 800 000 004\n", dialled);
            Assert.Contains("dial: +38 (000) 000 00 05\n", dialled);
            Assert.Contains("dial: +38 (000) 000 00 06\n", dialled);

            Assert.Contains("Feedback sent", app.Do("wait 1.6", "tap FeedBackLabel", "type MessageEditorLogined Fast chargers", "tap ButtonSendMessageLoggined"));
            // A signed-in customer's feedback carries their stored email, name and id.
            Assert.Contains("{\"Email\":\"olena@example.com\",\"Name\":\"Olena Koval\",\"Message\":\"Fast chargers\",\"CustomerId\":1", await Get(app, "/test/feedback"));
        }

        [Fact]
        public async Task TheCompanyPopUpDialsAndOpensTheCompaniesSites()
        {
            await using var app = await AppSession.StartAsync();
            app.Do("tap ButtonGuest", "answer No", "tap MenuIcon_Clicked", "wait 1.6");
            Assert.Contains("== NorriViopanyPopUp", app.Do("tap CellLogo_Tapped"));
            var printed = AppSession.Printed(() => app.Do("tap Phone", "tap Link", "tap PhoneSk", "tap LinkSk"));
            // The exact match also checks the order of the four actions and that nothing else was
            // printed.
            Assert.Equal("dial: 0 800 000 001\nopen: https://chargers-ua.example/\ndial: +421 900 000 001\nopen: https://chargers-sk.example/\n", printed);
            Assert.DoesNotContain("NorriViopanyPopUp", app.Do("tap ButtonEnd"));
        }

        [Fact]
        public async Task EachInformationPageOpens()
        {
            await using var app = await AppSession.StartAsync();
            app.Do(Here);
            app.SignIn();
            Assert.Contains("Label \"Charging and reservations\"", app.Do("tap MenuIcon_Clicked", "wait 1.6", "tap LabelVersionApp"));
            Assert.Contains("Label \"Charge by kWh\"", app.Do("back", "tap MenuIcon_Clicked", "wait 1.6", "tap CellHelp_Tapped"));
            app.Do("back");
            // Concat adds the two steps to the settings path, and ToArray turns them into Do's
            // step array.
            Assert.Contains("== LegalInformationView", app.Do(SignedInSettings.Concat(new[] { "wait 1.6", "tap LabelTermsOfUse" }).ToArray()));
            Assert.Contains("== ChargingInfo", app.Do("back", "wait 1.6", "tap LabelStationInfo"));
            Assert.Contains("== InfoCharge", app.Do("back", "wait 1.6", "tap MenuGrid", "wait 1.6", "tap svgPlus", "tap AnimationView_OnClick"));
        }

        [Fact]
        public async Task TheLoginPageShowsEnglishAndStillOpensInAnotherLanguage()
        {
            await using var app = await AppSession.StartAsync();
            // show returns the current screen without acting on it.
            var login = app.Do("show");
            Assert.Contains("Label#LabelLogin \"EMAIL / PHONE\"", login);
            Assert.Contains("RoundedButton#ButtonLogin \"LOG IN\"", login);
            Assert.Contains("CustomPicker#LanguagePicker \"Russian\"", app.Do("pick LanguagePicker Russian"));

            // After a restart the picker still reads Russian, while the login button's text stays
            // in English.
            app.Restart();
            login = app.Do("show");
            Assert.Contains("CustomPicker#LanguagePicker \"Russian\"", login);
            Assert.Contains("RoundedButton#ButtonLogin \"LOG IN\"", login);
        }
    }
}
