/*
 * These tests drive the profile screens through AppSession step strings and check the screen text
 * each step returns. The screens cover personal data, password change, account deletion, cars,
 * RFID cards and notifications. OpenProfile signs in and opens Profile. OpenRfidsWithGps first
 * gives the phone a position and runs a map search, because the RFID form needs one. Some tests
 * also use a second signed-in DataManager or backend test endpoints to set up data or check the
 * result. Restart shows that changes were stored, not just held on screen.
 */
using System.Threading.Tasks;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Xunit;

namespace LanreDex.Tests
{
    // The profile: personal data, password, deleting the account, cars, RFID and notifications, tapped on the phone.
    public class ProfileTests
    {
        /// <summary>
        /// The stationId query names station 1. Scanning this code fills the RFID form with that
        /// station.
        /// </summary>
        const string Station1Qr = "https://stations.example/karta_zapravok?stationId=1";

        /// <summary>
        /// The extra steps run after Profile is open. The screen after the last of them is
        /// returned.
        /// </summary>
        static string OpenProfile(AppSession app, params string[] then)
        {
            app.SignIn();
            app.Do("answer No", "tap MenuIcon_Clicked", "wait 1.1", "tap GridProfile", "wait 1.1");
            return app.Do(then);
        }

        // The RFID form measures the distance to the stations, so the phone needs a position first: GPS on and a map search.
        static string OpenRfidsWithGps(AppSession app)
        {
            app.SignIn();
            // The position is set first and the prompt that follows is accepted. Typing into
            // SearchFuel then runs the map search that the RFID form's distances depend on.
            app.Do("gps 49.2330 28.4680", "answer Yes", "type SearchFuel Vinn", "wait 1", "tap MenuIcon_Clicked", "wait 1.1", "tap GridProfile", "wait 1.1");
            // The new-card dialog is answered with the RFID choice, which opens the form.
            return app.Do("tap RfidsLabel", "tap ButtonCreateRfid_Clicked", "answer RFID");
        }

        [Fact]
        public async Task EditedPersonalDataShowsAfterARestart()
        {
            await using var app = await AppSession.StartAsync();
            OpenProfile(app, "tap LabelPersonalInfo", "wait 1.1", "tap EditInfo_Clicked");
            var saved = app.Do("type EntryFirstName Olha", "pick PickerSex Male", "pick PickerBirthDate 1990-03-05", "pick EntryTown Kyiv",
                "type EntryAddress \"Khreshchatyk 1\"", "wait 1.1", "tap Save");
            Assert.Contains("Information changed!", saved);

            // After the restart the new first name shows beside the unchanged last name. The date
            // shows in day.month.year form.
            app.Restart();
            var data = app.Do("answer No", "tap MenuIcon_Clicked", "wait 1.1", "tap GridProfile", "wait 1.1", "tap LabelPersonalInfo");
            foreach (var shown in new[] { "\"Olha Koval\"", "\"05.03.1990\"", "\"Male\"", "\"Kyiv\"", "\"Khreshchatyk 1\"" })
            {
                Assert.Contains(shown, data);
            }
        }

        [Fact]
        public async Task LeavingTheEditorWithoutSavingKeepsTheOldName()
        {
            await using var app = await AppSession.StartAsync();
            OpenProfile(app, "tap LabelPersonalInfo", "wait 1.1", "tap EditInfo_Clicked");
            // Going back with an unsaved edit asks whether to save.
            Assert.Contains("Save?", app.Do("type EntryFirstName Olha", "wait 1.1", "tap ButtonBack_Tapped"));
            // Answering No discards the edit and returns to the personal data page with the old
            // name.
            var data = app.Do("answer No");
            Assert.Contains("== PersonalDataPage", data);
            Assert.Contains("\"Olena Koval\"", data);
        }

        [Fact]
        public async Task APasswordChangeNeedsTheRightCurrentOneAndTheNewOneSignsIn()
        {
            await using var app = await AppSession.StartAsync();
            OpenProfile(app, "tap LabelPersonalInfo", "wait 1.1", "tap ChangePasswordLabel");
            // A confirmation that differs sends nothing.
            Assert.DoesNotContain("[toast]", app.Do("type CurrentPasswordEntry secret123", "type NewPasswordEntry newpass77",
                "type ConfirmPasswordEntry newpass78", "tap ButtonChange"));
            // Only the current password and the confirmation are retyped. The new password entry
            // still holds newpass77 from the first attempt.
            Assert.Contains("Invalid current password", app.Do("wait 1.1", "type CurrentPasswordEntry wrongpass",
                "type ConfirmPasswordEntry newpass77", "tap ButtonChange"));
            // Now all three entries agree and the current one is right.
            Assert.Contains("Password changed", app.Do("wait 1.1", "type CurrentPasswordEntry secret123", "tap ButtonChange"));

            // Three back taps leave the password, personal data and profile pages. Then Exit is
            // confirmed, which signs out.
            app.Do("wait 1.1", "tap ButtonBack_Tapped", "wait 1.1", "tap ButtonBack_Tapped", "wait 1.1", "tap ButtonBack_Tapped", "wait 1.6",
                "tap GridExit", "answer Yes", "wait 1.1");
            // SignIn with its default password now fails, and only the new password reaches the
            // map.
            Assert.Contains("Invalid login or password", app.SignIn());
            app.Do("wait 1.1");
            Assert.Contains("== MapPage", app.SignIn(password: "newpass77"));
        }

        [Fact]
        public async Task ADeletedAccountNoLongerSignsIn()
        {
            await using var app = await AppSession.StartAsync();
            OpenProfile(app, "tap LabelPersonalInfo", "wait 1.1");
            // On the personal data page, Next asks to delete the account. Confirming returns to
            // the login page.
            Assert.Contains("Do you want to delete your account?", app.Do("tap ButtonNext"));
            Assert.Contains("== LoginPage", app.Do("answer Yes"));
            app.Do("wait 1.1");
            Assert.Contains("Invalid login or password", app.SignIn());
        }

        [Fact]
        public async Task ACarIsAddedMadeDefaultEditedAndRemoved()
        {
            await using var app = await AppSession.StartAsync();
            OpenProfile(app, "tap LabelMyElectricCars", "wait 1.1", "tap LabelAddElectricCar");
            var cars = app.Do("pick PickerBrand Tesla", "pick PickerModel \"Model Y\"", "type EntryRegNumber AA7777AA", "tap ButtonAdd");
            // The added car is listed, but the seeded default car stays the current one.
            Assert.Contains("\"AA7777AA\"", cars);
            Assert.Contains("Label#MainCarModel \"Leaf\"", cars);

            // Tapping another car's row offers to make it current.
            Assert.Contains("Make this car the current one?", app.Do("tap \"Model Y\""));
            cars = app.Do("answer Yes");
            Assert.Contains("Label#MainCarModel \"Model Y\"", cars);
            // The default car's row shows the white remove icon, the other rows the plain one.
            Assert.Matches("\"AA7777AA\"\\s+Grid \\[tap RemoveCell_Tapped\\]\\s+SvgCachedImage#CancelWhiteIcon", cars);
            Assert.Matches("\"AB1234BC\"\\s+Grid \\[tap RemoveCell_Tapped\\]\\s+SvgCachedImage#CancelIcon", cars);

            // Edit changes the current car, which is now the one just added.
            cars = app.Do("tap EditButton", "pick PickerModel \"Model 3\"", "type EntryRegNumber BB1111BB", "tap ButtonAdd");
            Assert.Contains("Label#MainCarModel \"Model 3\"", cars);
            Assert.Contains("Label#MainCarRegNumber \"BB1111BB\"", cars);

            // The white icon belongs to the current car, so this deletes it. The seeded car
            // becomes current again and gets the white icon.
            Assert.Contains("Delete the car?", app.Do("tap CancelWhiteIcon"));
            cars = app.Do("answer Yes");
            Assert.DoesNotContain("BB1111BB", cars);
            Assert.Contains("Label#MainCarModel \"Leaf\"", cars);
            Assert.Matches("\"AB1234BC\"\\s+Grid \\[tap RemoveCell_Tapped\\]\\s+SvgCachedImage#CancelWhiteIcon", cars);
        }

        [Fact]
        public async Task AnRfidAddedByValueIsBlockedUnblockedAndDeleted()
        {
            await using var app = await AppSession.StartAsync();
            OpenRfidsWithGps(app);
            // The value and comment are typed in by hand. No station scan is needed.
            var cards = app.Do("tap ButtonAddManually", "type EntryValue 0A0B0C0D0E", "type EntryComment Garage", "tap ButtonNext");
            Assert.Contains("Card added", cards);
            Assert.Contains("\"0A0B0C0D0E\"", cards);
            // An id already registered is refused, and the card being edited is kept.
            Assert.DoesNotContain("Saved", app.Do("tap EditRfids_Tapped", "type EntryValue 04A1B2C3D4", "tap ButtonNext", "wait 1"));
            // Leaving the editor shows the card unchanged, with its value and comment.
            cards = app.Do("back", "wait 1");
            Assert.Contains("\"0A0B0C0D0E\"", cards);
            Assert.Contains("\"Garage\"", cards);

            // The newest card comes first.
            Assert.Contains("RFID card disabled", app.Do("tap on"));
            Assert.Contains("RFID card enabled", app.Do("tap off"));
            // Deleting asks first. Yes removes the added card and keeps the seeded one.
            Assert.Contains("Delete RFID card?", app.Do("tap removeGridSecond"));
            cards = app.Do("answer Yes");
            Assert.DoesNotContain("0A0B0C0D0E", cards);
            Assert.Contains("\"04A1B2C3D4\"", cards);
        }

        [Fact]
        public async Task AnRfidIsReadAtTheStationWhoseQrCodeIsScanned()
        {
            await using var app = await AppSession.StartAsync();
            // This primes the backend so that port 11 reports CAFE0001 as the RFID read there.
            await app.Backend.Test("/test/rfid/11?value=CAFE0001");
            OpenRfidsWithGps(app);
            // A code that is not a station's is refused and leads back to the cards.
            var refused = app.Do("tap ButtonStartScan", "scan https://example.org/other");
            Assert.Contains("Scan error", refused);
            Assert.Contains("== RfidsCardPage", app.Do("answer OK"));

            // The station scan fills both the station name and the value primed for port 11.
            var form = app.Do("tap ButtonCreateRfid_Clicked", "answer RFID", "tap ButtonStartScan", "scan " + Station1Qr);
            Assert.Contains("Label#ChoosenStation \"Vinnytsia Centre\"", form);
            Assert.Contains("Entry#EntryValue \"CAFE0001\"", form);
            var cards = app.Do("type EntryComment \"Charger card\"", "tap ButtonNext");
            Assert.Contains("Card added", cards);
            Assert.Contains("\"CAFE0001\"", cards);
        }

        [Fact]
        public async Task NotificationsOfASessionAreShownAndCleared()
        {
            await using var app = await AppSession.StartAsync();
            // Olena charges from another phone; the backend notes the session's start and end.
            var otherPhone = await app.OlenaOnAnotherPhone();
            // The session is started and stopped at once. Both events are enough for the
            // notifications.
            var start = await otherPhone.StartChargingSession(11, FrontEndEnum.Xamarin, "test", null, 1, 1, null, null, 5, PaymentServiceEnum.Account, string.Empty);
            await otherPhone.StopChargingSession(start.ChargingSessionId);

            var notes = OpenProfile(app, "tap Bell_Tapped");
            Assert.Contains("\"Charging started\"", notes);
            Assert.Contains("\"Charging finished\"", notes);
            // Clear all asks first. Yes empties the list and shows the empty text.
            Assert.Contains("Clear all notifications?", app.Do("tap \"Clear all\""));
            notes = app.Do("answer Yes");
            Assert.Contains("No notifications", notes);
            Assert.DoesNotContain("Charging started", notes);
        }
    }
}
