/*
 * Builds the tappable search-hint list shown over the station map, and keeps the map centred on
 * the user's position. SetHints loads every station from the data manager and copies each into a
 * Station. On the main thread it then fills ListViewActiveSessions with one card per station whose
 * name or town contains the search text, or with a single not-found card. Tapping a card either
 * selects that station on the map or opens a modal StationInfoPage. Focusing the search box while
 * it holds text restarts HintDelay under a fresh cancellation source, and SetHints signals
 * showSearchEvent once its UI work has been queued.
 */
using FFImageLoading;
using FFImageLoading.Forms;
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Geolocator;
using Plugin.Messaging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using LanreDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Position = Xamarin.Forms.GoogleMaps.Position;
using PanCardView.Controls;
using Xamarin.Essentials;
using FFImageLoading.Svg.Forms;

namespace LanreDex.Views
{
    public partial class MapPage : ContentCommonPage
    {
        /// <summary>
        /// Rebuilds the hint list from the current SearchFuel text. It awaits the position and
        /// station data first, then hands all view changes to the main thread in one block.
        /// </summary>
        async Task SetHints()
        {
            // A position lookup is attempted only when no position is cached and MapManager
            // reports GPS as enabled, so a known position is not fetched again.
            if (!App.CurrentPosition.HasValue && MapManager.GpsEnabled)
            {
                await App.GetCurrentPosition(3);
            }

            List<StationData> allStations = new List<StationData>();
            List<Station> stations = new List<Station>();


            // The full station set is fetched by long polling. The cancellation token comes from
            // App.CancelGettingAllStation when that source exists, so cancelling it can abort this
            // fetch.
            allStations = await App.DataManager.GetAllStationsLongPolling("first", App.CancelGettingAllStation?.Token, true, true);
            foreach (var item in allStations)
            {
                // Each StationData is copied into a new Station through CopyParams, because the
                // matching, the pin lookup and StationInfoPage below all work with Station
                // objects.
                var station = new Station();
                station.CopyParams(item);
                stations.Add(station);
            };
            // View changes are marshalled through BeginInvokeOnMainThread, because the code after
            // the awaits above is not guaranteed to run on the UI thread.
            Device.BeginInvokeOnMainThread(() => ListViewActiveSessions.BackgroundColor = Color.Transparent);
            // The text is read once, lowercased and trimmed, so matching is case-insensitive and
            // ignores surrounding spaces. For example, "  North " becomes "north".
            string searchString = SearchFuel.Text.ToLower().Trim();
            // Counts the cards added, so the not-found card can be shown when no station matched.
            int count = 0;
            System.Console.WriteLine(this.stations);
            Device.BeginInvokeOnMainThread(() =>
            {

                SearchScroll.IsVisible = true;
                // Old hints are removed before the list is rebuilt, so repeated searches never
                // stack results.
                ListViewActiveSessions.Children.Clear();

                if (searchString != String.Empty)
                {
                    SearchScroll.IsVisible = true;
                    foreach (var station in stations)
                    {
                        // Name and Town are lowercased to match the lowered search string. The
                        // else-if below means a station that matches on both shows only once. For
                        // example, with "north", Name "Northgate" takes the name branch, while
                        // Name "Central" in Town "Northville" takes the town branch.
                        var stationName = station.Name.ToLower();
                        var stationAddress = station.Town.ToLower();
                        if (stationName.Contains(searchString))
                        {
                            Label label1 = new Label();

                            var formattedString = new FormattedString();
                            // A bold first span carries the name and a normal second span the full
                            // address, separated by a newline, so each card shows two parts in one
                            // Label.
                            formattedString.Spans.Add(new Span { Text = station.Name + "\n", FontSize = Device.RuntimePlatform == Device.iOS ? 17 : 17, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("424242") });
                            formattedString.Spans.Add(new Span { Text = station.FullAddress, FontSize = Device.RuntimePlatform == Device.iOS ? 17 : 17, TextColor = Color.FromHex("424242") });

                            label1.FormattedText = formattedString;
                            label1.Opacity = 1;
                            label1.Margin = new Thickness(0, 0, 0, 0);

                            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                            // Stations found in App.AllStations are selected on the map itself;
                            // any others fall through to the modal StationInfoPage in the else
                            // branch.
                            if (App.AllStations.Values.Contains(station))
                            {

                                // The handler hides and clears the hint list and zooms the map to
                                // a 100 m radius around the station. It then shows the station
                                // info, drops keyboard focus, and records the station as both open
                                // and selected before searching for its pin.
                                tapGestureRecognizer.Tapped += async (s, ev) =>
                                {
                                    var lt = (Label)s;
                                    var clickedPosition = station.Position;
                                    SearchScroll.IsVisible = false;
                                    ListViewActiveSessions.Children.Clear();
                                    MapStations.MoveToRegion(MapSpan.FromCenterAndRadius(clickedPosition, Distance.FromMeters(100)), true);
                                    SettingsView.IsThemeChangedForPortCircles = true;
                                    isNativeStationInfoViewTapped = false;
                                    ShowStationInfo(station);
                                    SearchFuel.Unfocus();
                                    openStation = station;

                                    selectedStationId = station.Id;
                                    selectedStation = station;

                                    if (selectedStationId.HasValue)
                                    {
                                        // Takes the first pin whose BindingContext is a Station
                                        // with the same Id. If no pin matches, selectedPin keeps
                                        // whatever value it had before.
                                        foreach (var pin in MapStations.Pins)
                                        {
                                            if (pin.BindingContext is Station)
                                            {
                                                if (((Station)pin.BindingContext).Id == selectedStationId.GetValueOrDefault() && selectedStationId.HasValue)
                                                {
                                                    selectedPin = pin;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // The info view is made visible before MoveToSelectedPin is
                                    // awaited, which uses the pin chosen just above.
                                    ChangeStationInfoViewVisibility(true);
                                    await MoveToSelectedPin();

                                };

                            }
                            else
                            {
                                // For a station not in App.AllStations, the handler shows the info
                                // view and pushes StationInfoPage as a modal.
                                tapGestureRecognizer.Tapped += async (s, ev) =>
                                {

                                    ChangeStationInfoViewVisibility(true);
                                    try
                                    {
                                        await Navigation.PushModalAsync(new StationInfoPage(true, station));
                                    }
                                    catch (Exception e)
                                    {
                                        // If the push throws, App.PopAsync is awaited and the
                                        // exception is reported to App Center Crashes instead of
                                        // escaping the event handler.
                                        await App.PopAsync();
                                        Crashes.TrackError(e);
                                    };

                                };

                            }
                            label1.GestureRecognizers.Add(tapGestureRecognizer);
                            label1.BackgroundColor = Color.White;


                            // The label is wrapped in a white card with a light grey border and
                            // rounded corners. The tap recogniser sits on the label, not on the
                            // frame.
                            Frame frame1 = new Frame
                            {
                                BackgroundColor = Color.White,


                                BorderColor = Color.FromHex("#E4E4E4"),
                                CornerRadius = 10,

                                HasShadow = false,
                                Content = label1,
                                Padding = 8,
                            };
                            ListViewActiveSessions.Children.Add(frame1);
                            count++;
                        }
                        else if (stationAddress.Contains(searchString))
                        {
                            // This branch builds the same two-span card as the name branch and is
                            // reached only when the name did not match but the town did.
                            Label label1 = new Label();

                            var formattedString = new FormattedString();
                            formattedString.Spans.Add(new Span { Text = station.Name + "\n", FontSize = Device.RuntimePlatform == Device.iOS ? 17 : 17, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("424242") });
                            formattedString.Spans.Add(new Span { Text = station.FullAddress, FontSize = Device.RuntimePlatform == Device.iOS ? 17 : 17, TextColor = Color.FromHex("424242") });

                            label1.FormattedText = formattedString;
                            label1.Opacity = 1;
                            label1.Margin = new Thickness(0, 0, 0, 0);

                            label1.BackgroundColor = Color.White;

                            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                            if (App.AllStations.Values.Contains(station))
                            {

                                // Does the same map selection as the name-match handler. It shows
                                // the station info before moving the map, but the end state is the
                                // same.
                                tapGestureRecognizer.Tapped += async (s, ev) =>
                                {
                                    var lt = (Label)s;
                                    var clickedPosition = station.Position;

                                    SearchScroll.IsVisible = false;
                                    ListViewActiveSessions.Children.Clear();
                                    SettingsView.IsThemeChangedForPortCircles = true;


                                    isNativeStationInfoViewTapped = false;
                                    ShowStationInfo(station);
                                    SearchFuel.Unfocus();

                                    MapStations.MoveToRegion(MapSpan.FromCenterAndRadius(clickedPosition, Distance.FromMeters(100)), true);
                                    openStation = station;

                                    selectedStationId = station.Id;
                                    selectedStation = station;

                                    if (selectedStationId.HasValue)
                                    {
                                        foreach (var pin in MapStations.Pins)
                                        {
                                            if (pin.BindingContext is Station)
                                            {
                                                if (((Station)pin.BindingContext).Id == selectedStationId.GetValueOrDefault() && selectedStationId.HasValue)
                                                {
                                                    selectedPin = pin;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    ChangeStationInfoViewVisibility(true);
                                    await MoveToSelectedPin();
                                };

                            }
                            else
                            {
                                // For stations outside App.AllStations, openStation is recorded
                                // before StationInfoPage is pushed. A failed push is popped and
                                // reported in the same way as in the name branch.
                                tapGestureRecognizer.Tapped += async (s, ev) =>
                                {

                                    openStation = station;
                                    ChangeStationInfoViewVisibility(true);
                                    try
                                    {
                                        await Navigation.PushModalAsync(new StationInfoPage(true, station));
                                    }
                                    catch (Exception e)
                                    {
                                        await App.PopAsync();
                                        Crashes.TrackError(e);
                                    };

                                };

                            }

                            label1.GestureRecognizers.Add(tapGestureRecognizer);



                            Frame frame1 = new Frame
                            {

                                BorderColor = Color.FromHex("#E4E4E4"),
                                CornerRadius = 10,

                                HasShadow = false,
                                Content = label1,
                                Padding = 8,
                                BackgroundColor = Color.White,


                            };
                            ListViewActiveSessions.Children.Add(frame1);
                            count++;
                        }

                    }
                    // When nothing matched, a single card shows the localised StationNotFound
                    // text. The station info view is hidden, and focus moves from the search box
                    // to the map.
                    if (count == 0)
                    {
                        Label notFoundLabel = new Label();
                        notFoundLabel.BindingContext = null;
                        notFoundLabel.TextColor = Color.FromHex("424242");
                        notFoundLabel.FontSize = Device.RuntimePlatform == Device.iOS ? 17 : 17;
                        notFoundLabel.Margin = 5;
                        notFoundLabel.Text = MapResource.StationNotFound;

                        Frame notFoundFrame = new Frame
                        {
                            BackgroundColor = Color.White,
                            BorderColor = Color.FromHex("#E4E4E4"),
                            CornerRadius = 10,
                            HasShadow = false,
                            Padding = 8,
                            Content = notFoundLabel
                        };



                        ListViewActiveSessions.Children.Add(notFoundFrame);
                        ChangeStationInfoViewVisibility(false);
                        SearchFuel.Unfocus();
                        MapStations.Focus();

                    }
                }
                else
                {
                    // With an empty search, the event is signalled and the list is hidden and
                    // cleared. The return only leaves this UI lambda, so the Set after the block
                    // still runs.
                    showSearchEvent.Set();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SearchScroll.IsVisible = false;
                        ListViewActiveSessions.Children.Clear();
                    });
                    return;
                }

                if (ListViewActiveSessions.Children.Count == 0)
                {
                    SearchScroll.IsVisible = false;
                }
            });
            // Signals showSearchEvent once the hint rebuild has been handed to the main thread,
            // not when it has been drawn.
            showSearchEvent.Set();

        }
        /// <summary>
        /// Refreshes App.CurrentPosition, giving the lookup lookingTime. A short weak-GPS toast is
        /// shown when the result equals default(Position), which has zero latitude and longitude.
        /// </summary>
        private async Task UpdateCurrentPosition(int lookingTime)
        {
            // get current position of user
            await App.GetCurrentPosition(lookingTime);

            if (App.CurrentPosition == default(Position))
            {
                Toast.ToastShort(Navigation, Resource.TextWeakGPS);
            }
        }

        /// <summary>
        /// Recentres the map on the user with a 3000 m radius. This happens only when a non-default
        /// position exists and isMapCameraChanged is false, so a camera the user has already moved
        /// is left alone.
        /// </summary>
        void UpdateCurrentPositionInMap()
        {
            if (App.CurrentPosition != default(Position))
            {
                if (App.CurrentPosition != null && !isMapCameraChanged)
                {
                    // move map to user's position
                    MapStations.MoveToRegion(MapSpan.FromCenterAndRadius(App.CurrentPosition.Value, Distance.FromMeters(3000)), true);
                }
            }
        }

        /// <summary>
        /// Tapping outside the hints hides the scroll area but keeps its children, so they can be
        /// shown again without a rebuild.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            SearchScroll.IsVisible = false;

        }

        /// <summary>
        /// Re-focusing a search box that holds text restarts the hint delay, while an empty box
        /// hides and clears any stale hints.
        /// </summary>
        void SearchFuel_Focused(object sender, FocusEventArgs e)
        {
            if (SearchFuel.Text != string.Empty)
            {
                // The previous source is cancelled before a new one replaces it. The token of the
                // most recent focus is the only one left uncancelled.
                hintDelayCancelSource?.Cancel();
                hintDelayCancelSource = new CancellationTokenSource();
                Task.Run(HintDelay, hintDelayCancelSource.Token);
            }
            else
            {
                SearchScroll.IsVisible = false;
                ListViewActiveSessions.Children.Clear();
            }
        }


    }
}
