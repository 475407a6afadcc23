/*
 * These tests drive the phone app through AppSession step strings and check the screen text each
 * step returns. They cover top-ups, bank cards and the refund method, payment history, charging
 * history and statistics. A second DataManager signed in as the same customer talks to the same
 * backend. The tests use it to create sessions and payments up front and to read back what the app
 * saved. A helper shortens each charge by moving the backend's test clock rather than waiting.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Xunit;

namespace LanreDex.Tests
{
    // Top up, bank cards and the refund method, payment history, charging history and statistics, on the phone.
    public class MoneyTests
    {
        /// <summary>
        /// This step opens the side menu. Every menu path here first answers the dialog that
        /// follows sign-in with No, and waits 0.6 s after the tap before touching a menu item.
        /// </summary>
        const string Menu = "tap MenuIcon_Clicked";

        /// <summary>Two finished charges of the seeded customer, on ports 11 and 12, 5 min each.</summary>
        static async Task TwoFinishedSessions(AppSession app, DataManager olena)
        {
            foreach (var port in new long[] { 11, 12 })
            {
                var start = await olena.StartChargingSession(port, FrontEndEnum.Xamarin, "test", null, 1, 1, null, null, 10, PaymentServiceEnum.Account, string.Empty);
                // This moves the backend's test clock on by 300 seconds, so the charge has a
                // duration to bill without the test sleeping.
                await app.Backend.Test("/test/clock?seconds=300");
                await olena.StopChargingSession(start.ChargingSessionId);
            }
        }

        /// <summary>
        /// The text is escaped, so quotes, # and brackets in widget descriptions match literally.
        /// For example, Count(screen, "Grid#MainGrid") counts one per payment row.
        /// </summary>
        static int Count(string screen, string what) => Regex.Matches(screen, Regex.Escape(what)).Count;

        [Fact]
        public async Task TopUpAsksForAnAmountAndByLiqPayOpensItsPaymentPageLeavingTheBalance()
        {
            await using var app = await AppSession.StartAsync();
            app.SignIn();
            var page = app.Do("answer No", Menu, "wait 0.6", "tap svgPlus");
            Assert.Contains("== RefillPage", page);
            // Tapping Next before any amount is typed only raises a toast and stays on the page.
            Assert.Contains("[toast] Desired amount", app.Do("tap ButtonNext"));

            // Printed captures what the app writes out during the steps, which is where opened
            // URLs appear.
            var printed = AppSession.Printed(() => page = app.Do("type EntryMoney 100", "tap \"item 1\"", "tap ButtonNext"));
            Assert.Contains("open: https://www.liqpay.ua/api/3/checkout?data=", printed);
            // The balance is still 500.00 on screen and on the backend. Opening the LiqPay
            // checkout credits nothing by itself.
            Assert.Contains("Label#LabelMainTotalAmount \"500.00\"", page);
            var customer = await (await app.OlenaOnAnotherPhone()).GetCustomerData();
            Assert.Equal(500, customer.Accounts.Single(a => a.AccountType == "Main").AvailableAmount);
        }

        [Fact]
        public async Task ABankCardIsCheckedKeptOverARestartMadeMainAndRemoved()
        {
            await using var app = await AppSession.StartAsync();
            app.SignIn();
            app.Do("answer No", Menu, "wait 0.6", "tap GridProfile", "wait 0.6", "tap LabelMyCards", "wait 0.6", "tap LabelAddCard");
            // The expiry date is typed in three growing steps (first digit, month, then
            // month/year), as a user types it. The result is the step array that Do takes.
            string[] Add(string number, string month, string year) => new[] { $"type EntryCardNumber {number}", $"type EntryExpDate {month[0]}",
                $"type EntryExpDate {month}", $"type EntryExpDate {month}/{year}", "type EntryCVV 123", "tap ButtonAdd" };
            // A card number that is too short is refused.
            Assert.Contains("[toast] The data is entered incorrectly", app.Do(Add("4111 1111", "12", "30")));
            app.Do("wait 0.6");
            // With the full number, an expiry year of 20 is refused, while 30 is accepted below.
            Assert.Contains("[toast] The data is entered incorrectly", app.Do(Add("4111111111111111", "12", "20")));
            app.Do("wait 0.6");
            app.Do(Add("4111111111111111", "12", "30"));
            app.Do("wait 0.6", "tap LabelAddCard");
            var cards = app.Do(Add("5500000000000004", "01", "29"));
            Assert.Contains("== CardsPage", cards);

            // After the restart the cards must come back from storage. The main card's row is the
            // one followed by the white remove icon.
            app.Restart();
            cards = app.Do("answer No", Menu, "wait 0.6", "tap GridProfile", "wait 0.6", "tap LabelMyCards");
            // Carriage returns are stripped so the multi-line expectation matches whatever line
            // endings the screen dump uses.
            Assert.Contains("Label \"**** 1111\"\n        Grid [tap RemoveCell_Tapped]\n          SvgCachedImage#CancelWhiteIcon", cards.Replace("\r", ""));
            cards = app.Do("wait 1.6", "tap \"**** 0004\"", "answer Yes");
            Assert.Contains("Label \"**** 0004\"\n        Grid [tap RemoveCell_Tapped]\n          SvgCachedImage#CancelWhiteIcon", cards.Replace("\r", ""));
            // Exactly one white icon remains after 0004 is made main, so there is only one main
            // card at a time.
            Assert.Equal(1, Count(cards, "CancelWhiteIcon"));
            // Of the two rows, this remove tap hits the 1111 card, as the check after the next
            // restart shows.
            app.Do("wait 0.6", "tap RemoveCell_Tapped", "answer Yes");

            app.Restart();
            cards = app.Do("answer No", Menu, "wait 0.6", "tap GridProfile", "wait 0.6", "tap LabelMyCards");
            Assert.DoesNotContain("**** 1111", cards);
            Assert.Contains("Label \"**** 0004\"\n        Grid [tap RemoveCell_Tapped]\n          SvgCachedImage#CancelWhiteIcon", cards.Replace("\r", ""));
        }

        [Fact]
        public async Task TheRefundMethodIsSavedToTheCustomersSettingsOnlyWhenConfirmed()
        {
            await using var app = await AppSession.StartAsync();
            app.SignIn();
            var olena = await app.OlenaOnAnotherPhone();
            // The settings are saved first, so the test can show that a declined change writes
            // nothing.
            string before = (await olena.GetCustomerData()).Settings;
            var cards = app.Do("answer No", Menu, "wait 0.6", "tap GridProfile", "wait 0.6", "tap LabelMyCards");
            Assert.Contains("Picker#PickerRefundMethod \"Refund to main account\"", cards);

            // Answering No puts the picker back to its old value.
            cards = app.Do("pick PickerRefundMethod \"Refund to card\"", "answer No");
            Assert.Contains("Picker#PickerRefundMethod \"Refund to main account\"", cards);
            Assert.Equal(before, (await olena.GetCustomerData()).Settings);

            app.Do("pick PickerRefundMethod \"Refund to card\"", "answer Yes");
            // Confirming refund to card leaves no RM in the settings, and confirming refund to the
            // main account stores exactly RM.
            Assert.DoesNotContain("RM", (await olena.GetCustomerData()).Settings ?? "");
            app.Do("pick PickerRefundMethod \"Refund to main account\"", "answer Yes");
            Assert.Equal("RM", (await olena.GetCustomerData()).Settings);
        }

        [Fact]
        public async Task PaymentHistoryListsTheAccountPaymentsAndPagesInMoreOnScroll()
        {
            await using var app = await AppSession.StartAsync();
            var olena = await app.OlenaOnAnotherPhone();
            await TwoFinishedSessions(app, olena);
            // Twenty top-ups of 10 to 29 are added, which is more than the first page shows.
            for (int i = 0; i < 20; i++)
            {
                await olena.AddFunds(1, 10 + i, null, "MonoPay", "Main");
            }
            app.SignIn();
            var archive = app.Do("answer No", Menu, "wait 0.6", "tap GridProfile", "wait 0.6", "tap LabelPaymentHistory", "tap ButtonAccept");
            // The first page holds 20 rows.
            Assert.Equal(20, Count(archive, "Grid#MainGrid"));
            Assert.Contains("Label#AmountPaidText \"+0.00\"", archive);

            archive = app.Do("scroll ScrollViewReports");
            // Scrolling loads the rest. That gives 22 rows: the 20 top-ups plus the 2 charging
            // payments.
            Assert.Equal(22, Count(archive, "Grid#MainGrid"));
            Assert.Equal(2, Count(archive, "Label#TypeText \"Payment for charging\""));
            // Only the two charging payments show a negative amount with two decimals.
            Assert.Equal(2, Regex.Matches(archive, "AmountPaidText \"-\\d+\\.\\d\\d\"").Count);
        }

        [Fact]
        public async Task HistoryAndTheChartShowTwoFinishedSessionsAndARangeWithoutAnyShowsNoSessions()
        {
            await using var app = await AppSession.StartAsync();
            var olena = await app.OlenaOnAnotherPhone();
            await TwoFinishedSessions(app, olena);
            var sessions = await olena.SearchChargingSessions(null, null, null, null, null, 1000, null);
            // The costs are formatted like the labels, with two decimals in the invariant culture
            // plus " UAH". For example, 12.5 becomes "12.50 UAH".
            var costs = sessions.Select(s => ((double)s.PaymentAmount).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " UAH").ToList();
            app.SignIn();

            var history = app.Do("answer No", Menu, "wait 0.6", "tap GridHistory");
            Assert.Equal(2, Count(history, "Label \"Charging\""));
            Assert.All(costs, cost => Assert.Contains($"Label \"{cost}\"", history));

            var statistics = app.Do("tap StatisticButton");
            // The statistics total is the plain sum of both payments, formatted the same way. For
            // example, 12.50 and 13.00 show as "25.50".
            double sum = sessions.Sum(s => (double)s.PaymentAmount);
            Assert.Contains($"Label#LabelSumHRV \"{sum.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)}\"", statistics);
            // The chart's text is taken up to the last quote on its line, because . does not cross
            // newlines here.
            var chart = Regex.Match(statistics, "ChartView#chartView \"(.*)\"").Groups[1].Value;
            Assert.All(sessions, s => Assert.Contains(": " + s.PaymentAmount, chart));
            // Loading leaves the full-screen chart shown without a chart: the first tap hides it, the second opens it.
            Assert.Contains($"ChartView#ChartViewBig \"{chart}\"", app.Do("wait 1.6", "tap StatisticsGrid", "wait 1.6", "tap StatisticsGrid"));
            app.Do("wait 0.6", "tap ChartViewBig");

            // This date range holds neither session, so the statistics tab shows its empty label
            // and no chart.
            var empty = app.Do("tap CalendarButton", "pick PickerDate1 2020-01-01", "pick PickerDate2 2020-01-05", "tap ButtonAccept");
            Assert.Contains("Label#LabelNoChargingSessions \"No charging sessions\"", empty);
            Assert.DoesNotContain("ChartView#chartView", empty);
            // The history tab has its own empty label, with a different name.
            empty = app.Do("tap HistoryButton");
            Assert.Contains("Label#LabelNoChargingSessions2 \"No charging sessions\"", empty);
        }
    }
}
