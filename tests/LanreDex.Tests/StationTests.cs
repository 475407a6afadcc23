/*
 * End-to-end xUnit tests drive a live AppSession through text commands such as tap, type, wait,
 * scan, gps, answer and back, and assert on the screen text each call returns. Most tests start
 * from SignedInAsync, which can mark one backend port occupied, sets a simulated position, signs
 * in and polls until all three station pins are drawn. The backend is changed mid-test through
 * app.Backend.Test, and AppSession.Printed captures printed output such as opened links or crash
 * reports. The filter lives in the static App.FilterSettings, so ResetFilter restores it before a
 * restart or a direct filter check.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LanreDex.Models;
using LanreDex.Views;
using Norrivio.Chargers.BackendCommon;
using Xunit;

namespace LanreDex.Tests
{
    // The map, search, nearest list, filter, station page, route, favourites and QR scanner, used on the phone.
    public class StationTests
    {
        const string AtCentre = "gps 49.2330 28.4680"; // by station 1; station 3 is 1.7 km away, station 2 2.7 km
        const string AtMall = "gps 49.2339 28.4303"; // at station 2

        /// <summary>
        /// A null occupiedPort leaves the backend's port statuses untouched. The caller owns the
        /// returned session and disposes it with await using.
        /// </summary>
        static async Task<AppSession> SignedInAsync(string gps = AtCentre, string occupiedPort = null)
        {
            var app = await AppSession.StartAsync();
            if (occupiedPort != null)
            {
                // Changed on the backend before the position is set and before sign-in.
                await app.Backend.Test($"/test/ports/{occupiedPort}/status?value=Occupied");
            }
            app.Do(gps, "wait 1.1");
            // As a user does, wait until the map has drawn the three stations' pins (the first drawing loads the pin images).
            var screen = app.SignIn();
            // Polls at most 40 times at 0.25 s, about 10 s in all, and then returns even if fewer
            // than three pins appeared, leaving the test's own asserts to fail. The count is of
            // regex matches, not of distinct names.
            for (int i = 0; i < 40 && Regex.Matches(screen, "- pin \"(Vinnytsia Centre|Vinnytsia Mall|River Park)\"").Count < 3; i++)
            {
                screen = app.Do("wait 0.25");
            }
            return app;
        }

        static void ResetFilter()
        {
            // Replaces the shared static instance so filter choices from one test do not carry
            // into another.
            App.FilterSettings = new FilterSettings();
            App.FilterSettings.Initialize();
        }

        [Fact]
        public async Task TheMapShowsEachStationAsAPinWithItsStatusAndAPinOpensItsCard()
        {
            // Occupying port 22 is what turns Vinnytsia Mall's pin to Occupied below, while the
            // other two stay Available.
            await using var app = await SignedInAsync(occupiedPort: "22");
            var map = app.Do("show");
            Assert.Contains("pin \"Vinnytsia Centre\" (Available)", map);
            Assert.Contains("pin \"Vinnytsia Mall\" (Occupied)", map);
            Assert.Contains("pin \"River Park\" (Available)", map);
            var card = app.Do("tap River Park");
            Assert.Contains("Label#StationName \"River Park\"", card);
            Assert.Contains("Label#PortCounter \"2\"", card);
        }

        [Fact]
        public async Task WithoutAPositionAPinStillOpensItsCard()
        {
            // No gps command is sent, so the app starts with no position and raises the GPS alert.
            await using var app = await AppSession.StartAsync();
            app.SignIn();
            app.DoUntil("[alert] GPS is off", "wait 1");
            // Declines the alert, then taps MapCluster before the River Park pin.
            var card = app.DoUntil("Label#StationName \"River Park\"", "answer No", "tap MapCluster", "wait 2", "tap River Park");
            Assert.Contains("Label#StationName \"River Park\"", card);
        }

        [Fact]
        public async Task ASearchByPartOfANameFindsTheStationOnTheMapAndInTheNearestList()
        {
            await using var app = await SignedInAsync();
            // "zzz" is part of no station name.
            Assert.Contains("\"Station Not Found\"", app.DoUntil("\"Station Not Found\"", "type SearchFuel zzz"));
            // The hint joins the name and the address with a newline, which appears on screen as
            // an escaped \n.
            const string mallHint = "Label \"Vinnytsia Mall\\nUA Vinnytsia Oblast Vinnytsia Keletska St 57\" [tap]";
            var hints = app.DoUntil(mallHint, "type SearchFuel mall");
            Assert.Contains(mallHint, hints);
            Assert.DoesNotContain("River Park\\n", hints);
            // The tap matches text from the address half of the hint, yet still opens the Mall
            // card.
            Assert.Contains("Label#StationName \"Vinnytsia Mall\"", app.Do("tap Keletska"));

            // Switches to the nearest list, where "river" keeps River Park and drops Vinnytsia
            // Centre.
            var list = app.DoUntil("Label \"River Park\"", "tap List_Clicked", "type SearchFuel river");
            Assert.Contains("Label \"River Park\"", list);
            Assert.DoesNotContain("Label \"Vinnytsia Centre\"", list);

            // Back from a found station, the list shows each match once, with its card.
            app.DoUntil("Label \"Vinnytsia Centre\"", "type SearchFuel vinn");
            // "vinn" matches both Vinnytsia stations; opening one and going back must not add a
            // second entry for either.
            var back = app.Do("tap Vinnytsia Mall", "wait 1", "back", "wait 1.5");
            Assert.Single(Regex.Matches(back, "Label \"Vinnytsia Mall\""));
            Assert.Single(Regex.Matches(back, "Label \"Vinnytsia Centre\""));
        }

        [Fact]
        public async Task TheNearestListIsOrderedByDistanceFromThePhonesPosition()
        {
            // Standing at the Mall, the expected order is Vinnytsia Mall, then Vinnytsia Centre,
            // then River Park.
            await using var app = await SignedInAsync(AtMall);
            var list = app.Do("tap List_Clicked", "wait 0.5");
            int mall = list.IndexOf("Label \"Vinnytsia Mall\""), centre = list.IndexOf("Label \"Vinnytsia Centre\""), river = list.IndexOf("Label \"River Park\"");
            // Requiring 0 < mall also rules out IndexOf returning -1; the list is passed as the
            // failure message.
            Assert.True(0 < mall && mall < centre && centre < river, list);
        }

        [Fact]
        public async Task OnlyAvailableHidesTheOccupiedStationOnTheMapAndInTheListAndSurvivesARestart()
        {
            await using var app = await SignedInAsync(occupiedPort: "22");
            var map = app.Do("wait 1.1", "tap OpenStationsFilter", "wait 1.6", "tap LabelOnlyAvailable", "wait 1.6", "tap Back_Grid", "wait 0.5");
            Assert.Contains("pin \"Vinnytsia Centre\"", map);
            // With port 22 occupied, Vinnytsia Mall is the station Only available removes.
            Assert.DoesNotContain("pin \"Vinnytsia Mall\"", map);

            ResetFilter(); // a restarted process starts with the default filter
            // Since ResetFilter just cleared the in-memory filter, the Only available choice seen
            // after this must come from saved settings.
            app.Restart();
            var list = app.Do("wait 0.5", "tap List_Clicked", "wait 0.5");
            Assert.Contains("Label \"River Park\"", list);
            Assert.DoesNotContain("Label \"Vinnytsia Mall\"", list);
            Assert.Contains("Picker#RadioButtonStationStatus \"Only available\"", app.Do("wait 1.6", "tap OpenStationsFilter"));
        }

        [Fact]
        public async Task TheStationPageShowsItsPortsAndTheTariffRules()
        {
            await using var app = await SignedInAsync();
            var page = app.Do("tap Vinnytsia Centre", "tap NativeStationInfoView", "wait 0.5");
            Assert.Contains("Label#PortCounter \"2\"", page);
            Assert.Contains("Label#ConnectorType \"Type2\"", page);
            Assert.Contains("Label#CellTariff \"8.5 UAH/kWh\"", page);

            var rules = app.Do("tap CellTariff");
            Assert.Contains("== RulesPopUp", rules);
            // Removing \r makes the multi-line expected text, with its eight-space indents, match
            // on any line-ending convention. It checks that 23:00 to 7:00 and the price 5.95
            // appear in that order.
            Assert.Contains("Label \"23:00\"\n        Label \" - \"\n        Label \"7:00\"\n        Label \"5.95\"", rules.Replace("\r", ""));
            Assert.Contains("Label \"Sun, Sat:\"", rules);
            Assert.Contains("Label \"7.50\"", rules);
        }

        [Fact]
        public async Task TheStationPageShowsAButtonPerPortAndAPortStatusSetOnTheBackend()
        {
            await using var app = await SignedInAsync();
            Assert.Contains("Button \"2 CCS2\"", app.Do("tap Vinnytsia Centre", "tap NativeStationInfoView", "wait 0.5"));
            // No reload command follows, so the open page has to show the backend's new status for
            // port 11 on its own.
            await app.Backend.Test("/test/ports/11/status?value=Occupied");
            Assert.Contains("Label#PortStatus \"Occupied\"", app.DoUntil("Label#PortStatus \"Occupied\"", "wait 5"));
        }

        [Fact]
        public async Task TheRouteButtonOpensTheMapsAddressOfTheStation()
        {
            await using var app = await SignedInAsync();
            app.Do("tap Vinnytsia Centre", "tap NativeStationInfoView", "wait 1.6");
            // The coordinates 49.2328,28.4681 are the station's, a little off the phone's AtCentre
            // position of 49.2330,28.4680.
            Assert.Contains("open: http://maps.google.com/maps?daddr=49.2328,28.4681&dirflg=d", AppSession.Printed(() => app.Do("tap Route")));
        }

        [Fact]
        public async Task TheStarTogglesAFavouriteThatTheFavouritesPageShowsWithoutAPull()
        {
            await using var app = await SignedInAsync();
            Assert.Contains("Added to favorites", app.Do("tap River Park", "tap NativeStationInfoView", "wait 0.5", "tap FavoriteGrid"));
            // The customer's data follows the server, so the same star toggles back and the page needs no pull to refresh.
            Assert.Contains("Removed from favorites", app.Do("wait 1.6", "tap FavoriteGrid"));
            // Add, remove, add: after three taps River Park is a favourite again.
            Assert.Contains("Added to favorites", app.Do("wait 1.6", "tap FavoriteGrid"));
            // GridStar opens the favourites page, which must list River Park without a pull to
            // refresh.
            var favourites = app.Do("back", "wait 0.5", "tap GridStar", "wait 0.5");
            Assert.Contains("Label \"River Park\"", favourites);

            Assert.Contains("Removed from favorites", app.Do("tap River Park", "wait 0.5", "tap FavoriteGrid"));
            // After removing it and going back, River Park is gone while Vinnytsia Centre still
            // shows.
            var after = app.Do("back", "wait 0.5");
            Assert.Contains("Label \"Vinnytsia Centre\"", after);
            Assert.DoesNotContain("Label \"River Park\"", after);
        }

        [Fact]
        public async Task AScannedStationCodeOpensItsPageAndAForeignOrUnknownCodeIsRefused()
        {
            await using var app = await SignedInAsync();
            app.Do("tap MenuIcon_Clicked", "wait 1.6", "tap GridQR");
            // Plain text that is not a station link raises the alert.
            Assert.Contains("[alert] The scanned code is not a station", app.Do("scan hello world"));
            // A station the server does not know loads nothing, and the scanner goes on.
            var printed = AppSession.Printed(() => Assert.Contains("== QRScanPage", app.Do("answer OK", "wait 0.6", "scan https://stations.example/karta_zapravok?stationId=99", "wait 0.5")));
            Assert.DoesNotContain("crash:", printed);
            // stationId 2 is Vinnytsia Mall.
            var station = app.Do("scan https://stations.example/karta_zapravok?stationId=2", "wait 0.5");
            Assert.Contains("Label#TopGridItem \"Vinnytsia Mall\"", station);
        }

        // The filter's rules for one station: per port type, power band, tariff and level.
        [Fact]
        public async Task TheFilterJudgesABackendStationByItsPorts()
        {
            await using var app = await AppSession.StartAsync(); // Station's pin sizes need the phone's screen helper
            // Builds a station with one Type2 port whose only varying traits are its power and
            // whether payment is required.
            static Station With(double kW, bool paid = false) => new Station
            {
                Ports = new List<PortData> { new PortData { PortType = "Type2", PowerSupply = "AC3", Level = "Normal", MaxPower = kW, Status = "Available", Tariff = new TariffData { PaymentReqired = paid } } }
            };
            ResetFilter();
            // With the default filter, a 22.9 kW port is accepted while a 30 kW port is not.
            Assert.True(MapPage.IsFilterAcceptStation(With(22.9)));
            Assert.False(MapPage.IsFilterAcceptStation(With(30)));
            // A station with no ports is refused.
            Assert.False(MapPage.IsFilterAcceptStation(new Station { Ports = new List<PortData>() }));

            // With the tariff set to Free, a port that requires payment is refused and a free one
            // passes.
            App.FilterSettings.StationTariff = StationCostType.Free;
            Assert.False(MapPage.IsFilterAcceptStation(With(22, paid: true)));
            Assert.True(MapPage.IsFilterAcceptStation(With(22)));
        }
    }
}
