using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LanreDex.Services;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Xunit;

namespace LanreDex.Tests
{
    // Charging on the phone: start by kWh or by time, watch, finish, reserve, quick start, active sessions, card checkout.
    public class ChargingTests
    {
        static async Task<AppSession> SignedInAsync()
        {
            var app = await AppSession.StartAsync();
            // The session and reservation pages poll for as long as they are shown: the phone need not wait 10 s for them to settle.
            app.Phone.IdleTimeoutMs = 3000;
            // The position is set before sign-in, so the app has a GPS fix once it is signed in.
            app.Do("gps 49.233 28.468");
            app.SignIn();
            return app;
        }

        // The station page, opened as a user does without the map: the QR scanner reads the station's code.
        static string OpenStation(AppSession app, int id)
        {
            // The first wait keeps the menu tap apart from the sign-in tap. GridQR opens the
            // scanner, and Scan feeds it the station's code.
            app.Do("wait 1.6", "tap MenuIcon_Clicked", "tap GridQR");
            return Scan(app, id);
        }

        /// <summary>
        /// The scanned text is a station link whose stationId query picks the station page. The
        /// wait that follows spaces the next tap.
        /// </summary>
        static string Scan(AppSession app, int id) => app.Do($"scan https://stations.example/karta_zapravok?stationId={id}", "wait 1.6");

        /// <summary>
        /// Reads the number in quotes after a control's label, with invariant culture so "." is
        /// always the decimal point. For example, Label#LabelPassed "2.35" gives 2.35. A missing
        /// label leaves an empty match, and double.Parse then throws FormatException.
        /// </summary>
        static double Value(string screen, string label) =>
            double.Parse(Regex.Match(screen, label + " \"([0-9.]+)\"").Groups[1].Value, CultureInfo.InvariantCulture);

        [Fact]
        public async Task ByKwhFromTheMainAccountGrowsWithTimeAndFinishChargingEndsItAndChargesTheAccount()
        {
            await using var app = await SignedInAsync();
            OpenStation(app, 1);
            var started = app.Do("tap buttonStartCharge", "tap KWChargers", "type EntryKW 5", "wait 1.6", "tap ButtonNext");
            Assert.Contains("== ChargingProcessView", started);
            Assert.Contains("\"з 5.00 kWh\"", started);

            // Advancing the backend clock by 300 s makes the running session accrue energy. The 4
            // s wait lets the page poll the new values.
            await app.Backend.Test("/test/clock?seconds=300");
            var later = app.Do("wait 4");
            Assert.InRange(Value(later, "Label#LabelPassed"), 1.5, 5);
            Assert.True(Value(later, "Label#LabelPayments") > 10);

            // ButtonNext on the session page finishes the charge and returns to the mode page.
            Assert.Contains("== ChargingModeView", app.Do("wait 1.6", "tap ButtonNext", "wait 1"));
            app.Restart();
            // The restart reloads the account. Against the 500.00 start, a balance between 457.5
            // and 490 means the charge took between 10 and 42.5.
            Assert.InRange(Value(app.Do("tap MenuIcon_Clicked"), "Label#MainAcc"), 457.5, 490);
        }

        [Fact]
        public async Task ByTimeOnAFreePortAsksForTheTimeFirstThenCountsItDown()
        {
            await using var app = await SignedInAsync();
            OpenStation(app, 2);
            app.Do("tap 2", "back");
            Scan(app, 2);
            var mode = app.Do("tap buttonStartCharge", "tap TimeChargers");
            Assert.Contains("Label#LabelPrice \"Free\"", mode);
            // Next on the free port's time mode with no time typed is refused with a toast.
            Assert.Contains("[toast] Minutes not specified", app.Do("wait 1.6", "tap ButtonNextGuest"));
            // Over ten hours is refused whichever field is typed last, and neither field's old value is left to start.
            foreach (var order in new[] { new[] { "type EntryMinutes 30", "type EntryHours 10" }, new[] { "type EntryHours 10", "type EntryMinutes 30" } })
            {
                // Each order ends at 10 h 30 min, over the limit, and the toast comes as soon as
                // the second field is typed.
                Assert.Contains("[toast] Charging time cannot exceed 10 hours", app.Do(order));
                // After the refusal, Next again reports no minutes, so both fields were cleared.
                // The 2.1 s wait lets the earlier toast end first.
                var refused = app.Do("wait 2.1", "tap ButtonNextGuest");
                Assert.Contains("[toast] Minutes not specified", refused);
                Assert.DoesNotContain("== ChargingProcessView", refused);
            }

            var running = app.Do("type EntryMinutes 30", "wait 1.6", "tap ButtonNextGuest", "wait 1");
            Assert.Contains("== ChargingProcessView", running);
            // The regex takes 30:00 or any 29:xx, since the countdown may already have ticked
            // before the screen was read.
            Assert.Matches("Label#TimeCharg \"00:(29:[0-9]{2}|30:00)\"", running);
        }

        [Fact]
        public async Task ZeroKwhAndAReservationOverAnHourShowTheirChecksAndStartOnlyWhatIsLeft()
        {
            await using var app = await SignedInAsync();
            OpenStation(app, 1);
            // A lone sign is no amount either.
            Assert.Contains("[toast] Amount of kWh not specified", app.Do("tap buttonStartCharge", "tap KWChargers", "type EntryKW -", "wait 1.6", "tap ButtonNext"));
            // Zero is refused like the lone sign, and the phone stays on the mode page.
            var zero = app.Do("wait 2.1", "type EntryKW 0", "wait 1.6", "tap ButtonNext");
            Assert.Contains("[toast] Amount of kWh not specified", zero);
            Assert.Contains("== ChargingModeView", zero);

            app.Do("back");
            Scan(app, 1);
            // Typing 2 hours is refused at once, and Next then finds no minutes.
            Assert.Contains("[toast] This connector cannot be reserved", app.Do("tap ButtonReserv", "type EntryHours 2"));
            Assert.Contains("[toast] Minutes not specified", app.Do("wait 1.6", "tap ButtonNext"));

            // A refused 1 h 30 min leaves the minutes field's 5-minute default.
            Assert.Contains("[toast] This connector cannot be reserved", app.Do("type EntryHours 1", "type EntryMinutes 30"));
            Assert.Matches("Label#LabelLeftValue \"00:0(4:[0-9]{2}|5:00)\"", app.Do("wait 1.6", "tap ButtonNext", "wait 1"));
        }

        [Fact]
        public async Task AReservationCountsDownAndCancellingItFreesTheConnector()
        {
            await using var app = await SignedInAsync();
            OpenStation(app, 1);
            var reserved = app.Do("tap ButtonReserv", "type EntryMinutes 30", "wait 1.6", "tap ButtonNext", "wait 1");
            Assert.Contains("== ReservProcessPage", reserved);
            // As above, 30:00 or 29:xx depending on whether a second has passed.
            Assert.Matches("Label#LabelLeftValue \"00:(29:[0-9]{2}|30:00)\"", reserved);
            var left = Regex.Match(app.Do("wait 2"), "LabelLeftValue \"([0-9:]+)\"").Groups[1].Value;
            // Ordinal comparison works because both values are fixed-width digit strings, so
            // "00:29:57" sorts before "00:29:59". The countdown has therefore moved on.
            Assert.True(string.CompareOrdinal(left, Regex.Match(reserved, "LabelLeftValue \"([0-9:]+)\"").Groups[1].Value) < 0);

            // The cancelled reservation reaches the page, which leaves for the active sessions list.
            Assert.Contains("No Active Sessions", app.DoUntil("No Active Sessions", "wait 1.6", "tap ButtonStop", "answer Yes", "wait 1"));
            app.Do("wait 1.6", "tap MenuGrid", "wait 1.6", "tap GridQR");
            // Rescanning station 1 shows its port available again after the cancellation.
            Assert.Contains("Label#PortStatus \"Available\"", Scan(app, 1));
        }

        [Fact]
        public async Task ASessionThatReachesItsLimitClosesItsPage()
        {
            await using var app = await SignedInAsync();
            OpenStation(app, 1);
            Assert.Contains("== ChargingProcessView", app.Do("tap buttonStartCharge", "tap KWChargers", "type EntryKW 2", "wait 1.6", "tap ButtonNext", "wait 1"));
            await app.Backend.Test("/test/clock?seconds=600");
            // The 2 kWh limit is passed once the clock moves 600 s. DoUntil returns the last
            // screen even when the text never came, so this assertion is the one that fails if the
            // page stays open.
            Assert.DoesNotContain("== ChargingProcessView", app.DoUntil("== ChargingModeView", "wait 3"));
        }

        [Fact]
        public async Task ASessionRunningWhenTheAppStartsOpensFromTheMapsBadge()
        {
            await using var app = await SignedInAsync();
            var olena = await app.OlenaOnAnotherPhone();
            // Another client starts a session before this phone restarts, so the app finds a
            // running session at start.
            await olena.StartChargingSession(11, FrontEndEnum.Xamarin, "test", null, 1, 1, null, null, 10, PaymentServiceEnum.Account, string.Empty);
            app.Restart();
            // Waits for the active-sessions badge on the map, which shows once the running session
            // is loaded.
            app.DoUntil("BadgeView#ActiveSessionsButtonBadgeAndroid", "wait 0.5");
            Assert.Contains("== ChargingProcessView", app.Do("wait 1.6", "tap Help_ActiveSessions", "wait 1"));
        }

        [Fact]
        public async Task AReservationSwitchesToChargingOnTheSameConnector()
        {
            await using var app = await SignedInAsync();
            OpenStation(app, 1);
            app.Do("tap ButtonReserv", "type EntryMinutes 30", "wait 1.6", "tap ButtonNext", "wait 1.6");
            // ButtonNext on the reservation page goes to the charging mode page for the same
            // connector.
            var mode = app.Do("tap ButtonNext", "wait 1");
            Assert.Contains("== ChargingModeView", mode);
            // The Yes answers the confirmation for switching the reservation into a charge.
            var charging = app.Do("tap KWChargers", "type EntryKW 5", "wait 1.6", "tap ButtonNext", "answer Yes", "wait 1");
            Assert.Contains("== ChargingProcessView", charging);
            Assert.Contains("Label#StatusStr \"Charging in progress\"", charging);
        }

        [Fact]
        public async Task QuickStartOnTheStationCardRunsASessionThatActiveSessionsListsAndOpens()
        {
            await using var app = await SignedInAsync();
            OpenStation(app, 1);
            // QuickStart offers the connectors in an action sheet, and the answer picks the first
            // one by its label.
            app.Do("tap QuickStart", "answer 1 - Type2 - 22 kW", "wait 1");
            var list = app.Do("back", "tap MenuGrid", "wait 1.6", "tap GridActivSession", "wait 1");
            Assert.Contains("== ActiveSessionsPage", list);
            Assert.Contains("Label#StatusPort \"Charging in progress\"", list);
            // The list entry is tapped by its station name, which opens that session's page.
            var session = app.Do("wait 1.6", "tap Vinnytsia Centre");
            Assert.Contains("== ChargingProcessView", session);
            Assert.Contains("\"з 500 UAH\"", session);
        }

        [Fact]
        public async Task RepeatLastSessionOnTheStationCardStartsTheLastChargeOfThatStationAgain()
        {
            // This test starts without SignedInAsync, because the earlier session must already
            // exist and be stopped before this phone signs in.
            await using var app = await AppSession.StartAsync();
            app.Phone.IdleTimeoutMs = 3000;
            var olena = await app.OlenaOnAnotherPhone();
            // The 7 passed here is the amount that later shows in the repeat offer ("7 kW") and in
            // the new session ("7.00 kWh").
            var last = await olena.StartChargingSession(11, FrontEndEnum.Xamarin, "test", null, 1, 1, null, null, 7, PaymentServiceEnum.Account, string.Empty);
            await olena.StopChargingSession(last.ChargingSessionId);
            app.Do("gps 49.233 28.468", "wait 1.1");
            app.SignIn();
            // Waits until the map shows the "River Park" pin, so the stations are loaded before a
            // station card is tapped by name.
            app.DoUntil("pin \"River Park\"", "wait 0.25");

            Assert.Contains("Grid#repeatSessionButton", app.Do("tap Vinnytsia Centre", "wait 1.6"));
            Assert.Contains("[actionsheet] Repeat the last session on 7 kW ?", app.Do("tap StartingLastSession"));
            var running = app.Do("wait 1.6", "answer Yes", "wait 1");
            Assert.Contains("== ChargingProcessView", running);
            Assert.Contains("\"з 7.00 kWh\"", running);
        }

        [Fact]
        public async Task ALiqPayCardPaymentOpensTheCheckoutAndTheUnpaidSessionIsStopped()
        {
            await using var app = await SignedInAsync();
            OpenStation(app, 1);
            // List item 3 is the payment choice that the rest of the test shows to open the card
            // checkout.
            app.Do("tap buttonStartCharge", "tap KWChargers", "type EntryKW 5", "tap item 3", "wait 1.6");
            string waiting = null;
            // Printed captures the "open:" line that the phone writes when the app opens the
            // checkout link.
            var printed = AppSession.Printed(() => waiting = app.Do("tap ButtonNext"));
            Assert.Contains("open: https://www.liqpay.ua/api/3/checkout?data=", printed);
            Assert.Contains("Label#StatusStr \"Waiting for payment\"", waiting);
            Assert.Contains("Label#LabelCurrVolt \"--\"", waiting);

            // ButtonNext on the unpaid session ends it and returns to the mode page.
            Assert.Contains("== ChargingModeView", app.Do("wait 1.6", "tap ButtonNext", "wait 1"));
            var menu = app.Do("back", "back", "tap MenuGrid", "wait 1.6", "tap GridActivSession", "wait 1");
            Assert.Contains("No Active Sessions", menu);
            // The balance is still 500.00, so the unpaid session charged the account nothing.
            Assert.Contains("Label#MainAcc \"500.00\"", app.Do("tap MenuGrid"));
        }

        [Fact]
        public async Task OcppManagerStartsReadsMeterValuesAndStopsTheCharger()
        {
            await using var backend = await Backend.StartAsync();
            var charger = new OCPPManager(new RestService(backend.Url));
            // Before any transaction the charger reports Available.
            Assert.Contains("\"status\":\"Available\"", await charger.GetMeterValues());
            await charger.StartTransaction(1);
            await backend.Test("/test/clock?seconds=600");
            var values = await charger.GetMeterValues();
            Assert.Contains("\"status\":\"Charging\"", values);
            // After 600 s of backend time the meter reads 3.x kWh of energy.
            Assert.Matches("\"energy\":3\\.[0-9]+", values);

            await charger.StopTransaction();
            Assert.Contains("\"status\":\"Finished\"", await charger.GetMeterValues());
        }
    }
}
