/*
 * Scans a station QR code, fetches that station, asks the backend to read a card (RFID or
 * Plug&Charge) on the station's first port, and opens an edit page with the serial it reads.
 * OnAppearing builds a new scanner view with a tap-to-toggle torch icon and adds it to MainGrid.
 * OnDisappearing unhooks that view and removes it. A scan result pauses analysis. Every failure
 * path goes back to RfidsCardPage, shows the error and resumes analysis. While the card read is
 * pending, a one-second timer counts down from 60 in TimeCharg.
 */
using ZXing.Net.Mobile.Forms;
using ZXing;
using System;
using System.Linq;
using Xamarin.Forms;

using Microsoft.AppCenter.Crashes;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Norrivio.Chargers.BackendCommon;
using Lottie.Forms;


namespace LanreDex.Views.MAC1.LoginView.MAC1.PersonalInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RfidScanner : ContentPage
    {
        /// <summary>
        /// A new scanView is built on each OnAppearing and removed in OnDisappearing, so the camera
        /// view exists only while the page is shown.
        /// </summary>
        QrScanView scanView;
        bool isPlug = false;
        /// <summary>
        /// Chooses which torch icon is shown. It is flipped on each tap, just before ToggleTorch is
        /// called.
        /// </summary>
        bool isLight = false;
        FFImageLoading.Svg.Forms.SvgCachedImage cachedImage;
        private System.Threading.Timer timer;
        /// <summary>
        /// Seconds left in the countdown label. OnAppearing and StopTimer both set it back to 60.
        /// </summary>
        private int remainingSeconds = 60;
        /// <summary>
        /// isPlugNCharge switches the page to Plug&amp;Charge mode. It changes the texts and
        /// animation, the card type sent to ReadRFID, and the flag passed to RfidEditPage.
        /// </summary>
        public RfidScanner(bool isPlugNCharge = false)
        {
            this.isPlug = isPlugNCharge;
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            WaitingData.Text = Res.MenuResource.WaitingData;
            ErrorRead.Text = Res.MenuResource.RfidInsctruction;

            // Resets the countdown so that a page returned to after a timeout starts again from
            // 60.
            remainingSeconds = 60;
            if (isPlug)
            {
                BringCard.Text = Res.MenuResource.InsertCable;
                AnimationViewPNC.Animation = Application.Current.Resources["pncAnimation"].ToString();
                InstrRfid.IsVisible = false;
                ScannerLabel.Text = "Plug&Charge";

            }
            else
            {
                BringCard.Text = Res.MenuResource.BringCard;
                AnimationViewPNC.Animation = Application.Current.Resources["rfidAnimation"].ToString();
                InstrRfid.IsVisible = true;
                ScannerLabel.Text = Res.MenuResource.CreateRFID;
            }

            // The 22-unit icon sits inside a grid padded by 10 on each side, so the whole grid
            // takes the torch tap, not only the icon.
            cachedImage = new FFImageLoading.Svg.Forms.SvgCachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CacheDuration = new TimeSpan(30, 0, 0, 0),
                HeightRequest = 22,
                WidthRequest = 22,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0),
                Source = Application.Current.Resources["LightIconReverse"].ToString()
            };
            Grid innerElement = new Grid
            {
                Padding = new Thickness(10, 0),
                BackgroundColor = Color.Transparent
            };
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ButtonFlashlight_Tapped;
            innerElement.GestureRecognizers.Add(tapGestureRecognizer);
            innerElement.Children.Add(cachedImage);
            scanView = new QrScanView(false, innerElement)
            {
                IsScanning = true
            };
            // The handler goes onto the newly built view, so each view instance gets it once, and
            // OnDisappearing removes it.
            scanView.OnScanResult += this.ZXingScannerView_OnScanResult;
            MainGrid.Children.Add(scanView);

            base.OnAppearing();
        }
        /// <summary>
        /// The timer calls this on a thread-pool thread once a second. The decrement runs there,
        /// and only the label update is marshalled to the main thread.
        /// </summary>
        private void TimerCallback(object state)
        {
            // Decrease the remaining seconds by 1
            remainingSeconds--;

            // Update the UI on the main thread
            Device.BeginInvokeOnMainThread(() =>
            {
                // Check if it's time to display the timer
                if (remainingSeconds > 9)
                {
                    // Values above 9 print as is, so 10 gives "00:10". Lower values get a leading
                    // zero, so 9 gives "00:09".
                    TimeCharg.Text = $"00:{remainingSeconds}";
                }
                else
                {
                    TimeCharg.Text = $"00:0{remainingSeconds}";
                }

                // Check if the timer has reached zero
                if (remainingSeconds <= 0 && timer != null)
                {
                    // Stop the timer
                    StopTimer();
                    // StopTimer has just set the label to "00:60", so "Time out" overwrites it.
                    TimeCharg.Text = "Time out";

                    
                    if (timer != null)
                    {
                        StopTimer();
                    }
                }
                
            });
        }
        /// <summary>
        /// Requires timer to be non-null, which is why every caller checks it first. It disposes
        /// the timer, clears it and resets both the counter and the label to 60.
        /// </summary>
        private void StopTimer()
        {
            // Stop the timer
            timer.Dispose();
            timer = null;
            remainingSeconds = 60;
            TimeCharg.Text = $"00:{remainingSeconds}";
        }
        protected override void OnDisappearing()
        {
            try
            {
                // Unsubscribing before stopping and removing the view keeps late scan results from
                // reaching a page that has gone away.
                scanView.OnScanResult -= this.ZXingScannerView_OnScanResult;
                scanView.IsScanning = false;
                ///Stop called because otherwise camera in QR scanner continued to work when moving to next displayed page
                MainGrid.Children.Remove(scanView);

                base.OnDisappearing();
            }
            catch (Exception ex)
            {
                // Errors here are logged and not rethrown, so leaving the page does not crash the
                // app.
                Crashes.TrackError(ex);
            }
        }

        private async void ZXingScannerView_OnScanResult(ZXing.Result result)
        {
            // Analysis is paused first so that the same code is not handled again while the lookup
            // runs.
            Device.BeginInvokeOnMainThread(() =>
            {
                scanView.IsAnalyzing = false;
            });
            try
            {
                string scanResult = result.Text;
                // The text must contain all three fragments. Anything else throws and is handled
                // by the outer catch.
                if (scanResult.Contains("stations.example") && scanResult.Contains("/karta_zapravok?") && scanResult.Contains("stationId="))
                {
                    // Everything after "stationId=" is parsed. For "...?stationId=123" this gives
                    // 123, while trailing text such as "123&x=1" makes Convert.ToInt64 throw into
                    // the outer catch.
                    long stationId = Convert.ToInt64(scanResult.Substring(scanResult.IndexOf("stationId=") + "stationId=".Length));

                    StationData stationData = null;

                    // This lambda runs later on the main thread, after the method has returned.
                    // Its exceptions go to the inner catch, never the outer one.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // If no station comes back, scanning simply resumes, with no alert.
                            stationData = await App.RunTaskWithDelay<StationData>(App.DataManager.GetStation(stationId), this.Navigation);
                            if (stationData != null)
                            {
                                // The countdown starts only once the station is known. Its first
                                // tick comes after one second.
                                timer = new
                                System.Threading.Timer(TimerCallback, null, 1000, 1000);

                                LoaderStack.IsVisible = true;
                                MainGrid.IsVisible = false;
                                string type = RfidType.RFID.ToString();
                                if (isPlug)
                                {
                                    type = RfidType.PnC.ToString();
                                }
                                // Only the first port is used, and an empty Ports list throws into
                                // the inner catch. Trim strips quotes, spaces and dots from both
                                // ends, so "\"04A1B2.\"" becomes 04A1B2.
                                var rfidSN = (await App.DataManager.ReadRFID(stationData.Ports.First().Id.ToString(), type)).Trim(new char[] { '"', ' ', '.' });
                                await Navigation.PushAsync(new RfidEditPage(false, rfidSN, "Comment", isPlug, true, stationData.Name));
                                // These lines run after PushAsync completes. They hide the loader,
                                // stop the countdown and restore the scanner grid for when the
                                // user comes back.
                                LoaderStack.IsVisible = false;
                                if (timer != null)
                                {
                                    StopTimer();
                                }
                                MainGrid.IsVisible = true;
                            }
                            else
                            {
                                scanView.IsAnalyzing = true;
                            }
                        }
                        catch (Exception err)
                        {
                            LoaderStack.IsVisible = false;
                            if (timer != null)
                            {
                                StopTimer();
                            }
                            MainGrid.IsVisible = true;
                            // The stack is popped back to RfidsCardPage before the alert, which
                            // uses the exception message as its title.
                            await App.PopToPage(typeof(RfidsCardPage));
                            await DisplayAlert(err.Message, null, Res.ChargingResource.ok.ToUpper());
                            // Analysis is switched back on after the alert closes.
                            ScanError(err.Message);
                            Crashes.TrackError(err);
                        }
                    });
                }
                else
                {
                    throw new Exception("Scan error, result.Text=" + result.Text);
                }
            }
            catch (Exception err)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    LoaderStack.IsVisible = false;
                    if (timer != null)
                    {
                        StopTimer();
                    }
                    MainGrid.IsVisible = true;
                    await App.PopToPage(typeof(RfidsCardPage));
                    await DisplayAlert(err.Message, null, Res.ChargingResource.ok.ToUpper());
                    // Here the raw scanned text is passed instead of an error message.
                    ScanError(result.Text);
                });
                Crashes.TrackError(err);
            }
        }
        /// <summary>
        /// Re-enables analysis on the main thread after a 500 ms pause, so the scanner is live
        /// again once the failure has been handled.
        /// </summary>
        private void ScanError(string scanResult)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(500);
                scanView.IsAnalyzing = true;
            });
        }
        private void ButtonFlashlight_Tapped(object sender, EventArgs e)
        {
            if (isLight)
            {
                isLight = false;
            }
            else
                isLight = true;
            // Once the flag is flipped, the torch is toggled and the icon is set from the new flag
            // value.
            scanView.ToggleTorch();
            if (isLight)
            {
                // When the torch is on, the yellow icon is loaded from an embedded resource
                // instead of the app resource dictionary.
                cachedImage.Source = "resource://LanreDex.Assets.Bar.lightYellow.svg";
            }
            else
            {
                cachedImage.Source = Application.Current.Resources["LightIconReverse"].ToString();
            }
        }
        private async void AddManually_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Opens the editor with placeholder ID and name values, so the card can be entered
                // without scanning.
                await Navigation.PushAsync(new RfidEditPage(false, "ID", "Name", isPlug));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnSwipedLeft(object sender, EventArgs e)
        {
            // Returns early when App.IsClickDelayed() reports true, so a repeated gesture does not
            // pop twice.
            if (App.IsClickDelayed())
                return;
            await App.PopAsync();
        }
        private async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            // Uses the same guard as the swipe, so a tap and a swipe close together pop only once.
            if (App.IsClickDelayed())
                return;
            await App.PopAsync();
        }
    }
}
