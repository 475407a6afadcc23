/*
 * Shows a QR scanner each time the page appears and removes it when the page disappears, with a
 * tap-to-toggle torch icon laid over the camera. Each scan result pauses analysis, checks that the
 * text is a station link and reads the number after "stationId=". It then fetches that station and
 * opens it in a modal info page. Analysis resumes when the fetch returns null or after the error
 * alert for a text that cannot be used.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using LanreDex.Models;
using LanreDex.Res;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRScanPage : ContentCommonPage
    {
        public QRScanPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Created anew in every OnAppearing and removed in OnDisappearing, so only one scanner is
        /// in the grid at a time.
        /// </summary>
        private QrScanView scanView;
        private SvgCachedImage cachedImage = null;
        private bool isLight = false;

        public System.Reflection.Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

        public void SetStaticLabels()
        {
            LabelQRCode.Text = MenuResource.QRScanner;
        }

        protected override void OnAppearing()
        {
            // The highlighted menu entry depends on login state: index 5 when logged out, 6 when
            // logged in.
            if (!App.DataManager.IsLoggedIn)
            {
                App.MasterCommonPage.SetActiveMenuItem(5);
            }
            else
            {
                App.MasterCommonPage.SetActiveMenuItem(6);
            }
            SetStaticLabels();
            base.OnAppearing();
            cachedImage = new SvgCachedImage()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CacheDuration = TimeSpan.FromDays(30),
                HeightRequest = 22,
                WidthRequest = 22,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0),
                Source = App.Current.Resources["LightIconReverse"].ToString()
            };
            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += ButtonFlashlight_Tapped;
            Grid grid = new Grid
            {
                Padding = new Thickness(10, 0),
                BackgroundColor = Color.Transparent,
                GestureRecognizers =
                        {
                            tapGesture
                        },
                Children = { cachedImage }
            };
            // The grid holding the torch icon is handed to the scan view to be shown with it.
            scanView = new QrScanView(false, grid);
            scanView.IsScanning = true;
            scanView.OnScanResult += ZXingScannerView_OnScanResult;
            // Places the scanner in column 0, row 2 of the page grid.
            GridMain.Children.Add(scanView, 0, 2);
        }

        protected override void OnDisappearing()
        {
            try
            {
                // Unsubscribing and removing the view keeps results from a hidden page from being
                // handled and stops the next OnAppearing from stacking a second scanner.
                scanView.OnScanResult -= ZXingScannerView_OnScanResult;
                scanView.IsScanning = false;
                GridMain.Children.Remove(scanView);
                base.OnDisappearing();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            App.OpenMainMenu();
            // Returning true consumes the hardware back press, so only the main menu is opened.
            return true;
        }

        private void ButtonFlashlight_Tapped(object sender, EventArgs e)
        {
            // isLight is flipped first, and then picks the icon that matches the new torch state.
            if (isLight)
            {
                isLight = false;
            }
            else
            {
                isLight = true;
            }
            scanView.ToggleTorch();
            if (isLight)
            {
                cachedImage.Source = "resource://LanreDex.Assets.Bar.lightYellow.svg";
            }
            else
            {
                cachedImage.Source = App.Current.Resources["LightIconReverse"].ToString();
            }
        }

        private void ScanError(string scanResult)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(ChargingResource.ScannedNotStation, scanResult, ChargingResource.ok.ToUpper());
                // Analysis restarts only after the alert is closed and a further 500 ms has
                // passed.
                await Task.Delay(500);
                scanView.IsAnalyzing = true;
            });
        }

        private void ZXingScannerView_OnScanResult(Result result)
        {
            // Posted to the main thread, so it takes effect asynchronously while this result is
            // processed.
            Device.BeginInvokeOnMainThread(() => scanView.IsAnalyzing = false);
            try
            {
                string resultText = result.Text;
                // All three substrings must appear; any other text is thrown below so that it
                // takes the same error path as a failed parse.
                if(resultText.Contains("stations.example") && resultText.Contains("/karta_zapravok?") && resultText.Contains("stationId="))
                {
                    // Everything after "stationId=" must be a number: "...?stationId=42" gives 42,
                    // while "...stationId=42&x=1" makes Convert throw, which leads to ScanError.
                    long stationId = Convert.ToInt64(resultText.Substring(resultText.IndexOf("stationId=") + "stationId=".Length));
                    StationData stationData = null;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        stationData = await App.RunTaskWithDelay<StationData>(App.DataManager.GetStation(stationId), Navigation, 15000);
                        // A null result means no station was obtained, so scanning resumes without
                        // an alert.
                        if (stationData != null)
                        {
                            // Serializing and then deserializing copies the fields of StationData
                            // into a Station wherever the property names match.
                            Station station = JsonConvert.DeserializeObject<Station>(JsonConvert.SerializeObject(stationData));
                            try
                            {
                                await Navigation.PushModalAsync(new StationInfoPage(false, station));
                            }
                            catch (Exception ex)
                            {
                                // If the modal push fails, App.PopAsync is called and the error is
                                // logged.
                                await App.PopAsync();
                                Crashes.TrackError(ex);
                            }
                        }
                        else
                        {
                            scanView.IsAnalyzing = true;
                        }
                    });
                }
                else
                {
                    throw new Exception("Scan error, result.Text=" + result.Text);
                }
            }
            catch (Exception ex)
            {
                ScanError(result.Text);
                Crashes.TrackError(ex);
            }
        }

        void ButtonBack_Tapped(object sender, EventArgs e)
        {
            // A tap during the click delay is ignored.
            if (App.IsClickDelayed())
            {
                return;
            }
            OnBackButtonPressed();
        }
    }
}
