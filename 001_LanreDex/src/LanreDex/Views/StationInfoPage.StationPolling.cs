/*
 * Polls the backend every 5 seconds for the station shown on this page and keeps its model, its
 * access label and the shared port data current. Each fresh backend result is turned into a new
 * Models.Station and compared port by port with the model from before the poll. Only ports whose
 * status or tariff descriptions changed are copied into App.AllStations, with a main-thread
 * UpdatePorts refresh and the App.IsStationsChanged flag following each one. The loop ends when
 * updateNativeDataCancelSource is cancelled or the backend returns null. Two photo templates are
 * also built, and only the smaller one opens a photo on tap.
 */
using BadgeView.Shared;
using FFImageLoading.Svg.Forms;
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using PanCardView;
using PanCardView.EventArgs;
using Rg.Plugins.Popup.Extensions;
using Sharpnado.Shades;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using LanreDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Forms = Xamarin.Forms;

namespace LanreDex.Views
{
    public partial class StationInfoPage : ContentPage
    {
        public StationInfoPage()
        {
            InitComponents();
        }

        async Task UpdateStationData()
        {
            try
            {
                while (true)
                {
                    // The wait comes first, so the first refresh happens 5000 ms after polling
                    // starts, and a cancellation during the wait throws TaskCanceledException.
                    await Task.Delay(5000, updateNativeDataCancelSource.Token);
                    
                    // With no station loaded, this round is skipped and the loop simply waits
                    // again.
                    if (station != null)
                    {
                        Norrivio.Chargers.BackendCommon.StationData updatedStationData = await App.DataManager.GetStation(station.Id);
                        if (updatedStationData != null)
                        {
                            if (updatedStationData?.Ports != null && updatedStationData.Ports.Count > 0)
                            {
                                station.Ports.Sort((port1, port2) => port1.Name.CompareTo(port2.Name));
                            }

                            // The previous model is kept so each updated port can be checked
                            // against its earlier state.
                            var oldstation = station;

                            // A JSON round trip converts the backend StationData into a new
                            // Models.Station by matching property names, which leaves oldstation
                            // untouched.
                            station = JsonConvert.DeserializeObject<Models.Station>(JsonConvert.SerializeObject(updatedStationData));

                            if (station.AccessType != string.Empty)
                            {
                                // Unknown is passed to ParseEnum as the fallback value, and the
                                // label is only touched when the translated text differs, through
                                // the main thread because it is a UI element.
                                var accessType = App.ParseEnum<Norrivio.Chargers.BackendCommon.AccessTypeEnum>(station?.AccessType, Norrivio.Chargers.BackendCommon.AccessTypeEnum.Unknown).GetTranslation(App.DataManager.CurrentLanguage);

                                if (this.AccessText.Text != accessType)
                                {
                                    Device.BeginInvokeOnMainThread(() => { this.AccessText.Text = accessType; });
                                }
                            }

                            if (station.PaymentType != null && station.PaymentType != string.Empty)
                            {
                                try
                                {
                                    var paymentType = App.ParseEnum<Norrivio.Chargers.BackendCommon.PaymentServiceEnum>(station?.PaymentType).GetTranslation(App.DataManager.CurrentLanguage);
                                }
                                catch (Exception ) 
                                {
                                    var payType = station?.PaymentType;
                                }
                            }

                            foreach (var updatedPort in station.Ports)
                            {
                                // Ports are matched between the two snapshots by Id, not by their
                                // position in the list.
                                var oldStationPort = oldstation.Ports.FirstOrDefault(p => p.Id == updatedPort.Id);
                                // A port counts as changed when its status or either tariff
                                // description differs; otherwise it is skipped.
                                if (oldStationPort.Status == updatedPort?.Status && oldStationPort.Tariff.Description == updatedPort?.Tariff.Description && oldStationPort.ReservationTariff.Description == updatedPort?.ReservationTariff.Description)
                                    continue;

                                // This writes into the station held in the shared App.AllStations
                                // dictionary, keyed by station Id. If no port there has this Id,
                                // nothing is copied, but the refresh and the flag below still
                                // happen.
                                var stationPort = App.AllStations[station.Id].Ports.FirstOrDefault(p => p.Id == updatedPort.Id);
                                if (stationPort != null)
                                {
                                    stationPort.Status = updatedPort.Status;
                                    stationPort.ChargedPercent = updatedPort.ChargedPercent;
                                    stationPort.Connected = updatedPort.Connected;
                                    // A missing date becomes a null epoch value, and a present one
                                    // is converted with Epochtime.ToEpochtime.
                                    stationPort.EstimatedStopDateEpochtime = updatedPort.EstimatedStopDate == null ? (long?)null : Norrivio.Chargers.BackendCommon.Epochtime.ToEpochtime(updatedPort.EstimatedStopDate.GetValueOrDefault());
                                    stationPort.ConnectionChangeDateEpochtime = updatedPort.ConnectionChangeDate == null ? (long?)null : Norrivio.Chargers.BackendCommon.Epochtime.ToEpochtime(updatedPort.ConnectionChangeDate.GetValueOrDefault()); 
                                }
                                // The refresh is queued once for every changed port, so three
                                // changed ports queue UpdatePorts three times.
                                Device.BeginInvokeOnMainThread(UpdatePorts);

                                App.IsStationsChanged = true;
                            }
                            // Every port above is compared with the snapshot from before this poll.
                            oldstation = station;
                        }
                        else
                        {
                            return;
                        }
                    }

                    // A second check catches a cancellation that arrived during the backend call
                    // and ends the loop before the next wait.
                    updateNativeDataCancelSource.Token.ThrowIfCancellationRequested();
                }
            }
            catch (TaskCanceledException)
            {

            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception exception)
            {
                // Any other failure is reported to App Center and ends polling, while both
                // cancellation exceptions end it quietly.
                Crashes.TrackError(exception, null);
            }
        }

        /// <summary>
        /// Each item shows one image filling its grid, bound to the item's Source, with no tap
        /// handling.
        /// </summary>
        DataTemplate CreateFullPhotoTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();

                var image = new Image
                {
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRowSpan(image, 2);
                image.SetBinding(Image.SourceProperty, "Source");

                grid.Children.Add(image);
                return grid;
            });
        }

        /// <summary>
        /// The star row takes the free space and the auto row sizes to its content. The image spans
        /// both rows, so it covers the whole item.
        /// </summary>
        DataTemplate CreatePhotoTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var image = new Image
                {
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRowSpan(image, 2);
                image.SetBinding(Image.SourceProperty, "Source");

                // Each created item gets its own recognizer, so a single tap on any photo calls
                // OnImageTapped.
                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tapGesture.Tapped += OnImageTapped;
                image.GestureRecognizers.Add(tapGesture);

                grid.Children.Add(image);
                return grid;
            });
        }
    }
}
