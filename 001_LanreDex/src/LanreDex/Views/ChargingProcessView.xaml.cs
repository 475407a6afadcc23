/*
 * A page that shows one charging session while it runs. On each appearance it builds a
 * ChargingSession from chargingSessionData by a JSON round trip, makes it the BindingContext, sets
 * the labels, theme and layout, and fills two carousels: energy and cost circles, plus a live
 * electrical readings slide and a battery slide for fast ports. It then starts two
 * token-controlled background loops. ChargeTime closes the page once chargingSessionData reports
 * Finished. App.ChargingSessionsUpdated replaces the bound session with the matching updated one.
 * Leaving the page unsubscribes from that event and cancels the loops.
 */
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using LanreDex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Norrivio.Chargers.BackendCommon;
using Stormlion.PhotoBrowser;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Norrivio.Chargers.FrontendCommon;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChargingProcessView : ContentPage
    {
        /// <summary>
        /// Made new in SetStaticLabels and cancelled by OnDisappearing or by ChargeTime on
        /// Finished. Its token stops both background loops.
        /// </summary>
        CancellationTokenSource chargeTimerCancelSource;
        private ChargingSessionData chargingSessionData;
        /// <summary>
        /// Copied from ChargingSession.Mode on each SetStaticLabels call.
        /// </summary>
        private Norrivio.Chargers.FrontendCommon.ChargingMode chargingMode;
        private bool showChargingData = false;
        private bool isFastCharging = false;
        private bool isStationPageBefore = false;
        private bool isCharging = false;
        private bool isBackClicked = false;
        private bool progressBarVisible = false;
        private bool isThreePhaseCharging = false;

        /// <summary>
        /// Last source given to ImageStatus. It starts empty, so the first non-empty source is
        /// always applied.
        /// </summary>
        private String imageStatusStr = "";



        int count = 0;

        /// <summary>
        /// The two circle entries built by SetCarousel: energy first (IsPay false), then payment
        /// (IsPay true).
        /// </summary>
        public ObservableCollection<CircleData> CircleDatas { get; set; }

        /// <summary>
        /// SetCarousel replaces this with a new collection on every call, so it also reassigns the
        /// carousel's ItemsSource.
        /// </summary>
        public ObservableCollection<CarouselDataModel> ChargingDatas { get; set; }
        /// <summary>
        /// Placeholder slide whose readings are all "--". It must already be non-null when
        /// OnAppearing runs, because OnAppearing clears it before replacing it.
        /// </summary>
        public ObservableCollection<CarouselDataModel> ChargingDataEmpty { get; set; }


        public ChargingDataTemplateSelector DataSelector { get; set; }

        private AnimationView animationView;


        public Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

        public ChargingSession ChargingSession { get; set; }

        /// <summary>
        /// Besides the labels, this applies the theme, rebuilds ChargingSession from
        /// chargingSessionData, sets the fast-charging flag and starts the ChargeTime and
        /// StartChargingTimer loops. OnAppearing calls it on every appearance, so each appearance
        /// creates a new CancellationTokenSource and two new loops.
        /// </summary>
        public void SetStaticLabels()
        {
            ButtonNext.Text = ChargingResource.FinishCharging;
            ButtonNextIdle.Text = ChargingResource.FinishCharging;
            LabelTariff.Text = ChargingResource.Tariff + ":";
            LabelPortNumber_.Text = ChargingResource.Connector + " №:";
            LabelCar.Text = ChargingResource.ElectricСar + ":";
            LabelKWH.Text = ChargingResource.kW;
            LabelPassedSign.Text = ChargingResource.kWh;
            LabelPercentSign.Text = "";
            LabelCharging.Text = ChargingResource.Charging;
            IdleLable.Text = ChargingResource.Idle + "...";
            ChargeLabel.Text = ChargingResource.SumCharge + ":";
            LabelBreakWithTheServerLarge.Text = ChargingResource.ChargingStation + Environment.NewLine + ChargingResource.LostConnection;
            LabelBreakWithTheServerSmall.Text = ChargingResource.ChargingWillContinue;
            ButtonNext.FontFamily = "Roboto-Medium.ttf#Roboto-Medium";
            AnimGrid.Children.Add(animationView);

            var theme = SettingsView.CurrTheme;


            // A SystemTheme setting is saved, then resolved to a concrete theme. Dark maps to
            // Black, Light to White, and any other value also to Black.
            if (theme == SettingsView.Theme.SystemTheme)
            {
                App.SetProperty("Theme", SettingsView.Theme.SystemTheme);
                App.currTheme = SettingsView.Theme.SystemTheme.ToString();
                var systemTheme = Application.Current.RequestedTheme;
                switch (systemTheme)
                {
                    case OSAppTheme.Dark:
                        theme = SettingsView.Theme.Black;
                        break;
                    case OSAppTheme.Light:
                        theme = SettingsView.Theme.White;
                        break;
                    default:
                        theme = SettingsView.Theme.Black;
                        break;
                }
            }

            if (theme == SettingsView.Theme.Black)
            {
                AnimationViewDark.IsVisible = true;
                AnimationViewWhite.IsVisible = false;
            }
            else
            {
                AnimationViewDark.IsVisible = false;
                AnimationViewWhite.IsVisible = true;
            }

            var displayInfo = DeviceDisplay.MainDisplayInfo;
            // On displays narrower than 800 pixels, the top row gets 1.5 star height.
            if (displayInfo.Width < 800)
            {
                Row0.Height = new GridLength(1.5, GridUnitType.Star);
            }

            // Serializing chargingSessionData and deserializing it as ChargingSession yields a
            // separate object. It holds every property whose JSON name matches in both types.
            ChargingSession = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(chargingSessionData));
            BindingContext = ChargingSession;
            
            // isCharging mirrors the session's IsReserved flag, not its charging state.
            isCharging = ChargingSession.IsReserved;
            chargingMode = ChargingSession.Mode;
            ButtonNext.IsEnabled = true;
            isBackClicked = false;

            // Because && binds tighter than ||, this reads as CHAdeMO, or CCS, or (GBT with DC
            // supply), or CHAdeMO_GB_T. An AC GBT port does not count as fast.
            if (ChargingSession.Port.PortType == PortTypeEnum.CHAdeMO.ToString() || ChargingSession.Port.PortType == PortTypeEnum.CCS.ToString() || (ChargingSession.Port.PortType == PortTypeEnum.GBT.ToString() && ChargingSession.Port.PowerSupply == PowerSupplyEnum.DC.ToString() || ChargingSession.Port.PortType == PortTypeEnum.CHAdeMO_GB_T.ToString()))
            {
                isFastCharging = true;
            }


            // The RFID image comes from the rfidImage application resource and is added to
            // ImageRfidGrid at half opacity.
            if (ChargingSession.RFIDImageVisible)
            {
                Image imageRFID = new Image{ Source = (string)Application.Current.Resources["rfidImage"]};
                imageRFID.Opacity = 0.5;
                imageRFID.HeightRequest = 35;
                imageRFID.WidthRequest = 45;
                imageRFID.Aspect = Aspect.AspectFit;
                ImageRfidGrid.Children.Add(imageRFID);
            }

            // A fresh source is needed on each appearance because OnDisappearing has cancelled the
            // previous one.
            chargeTimerCancelSource = new CancellationTokenSource();

            // The loops are not awaited. Their exceptions are not seen here, and they keep running
            // on the thread pool.
            Task.Run(ChargeTime, chargeTimerCancelSource.Token).Forget();
            Task.Run(StartChargingTimer, chargeTimerCancelSource.Token).Forget();
        }



        protected override async void OnAppearing()
        {
            try
            {
                // Paired with the unsubscribe in OnDisappearing, so updates reach the page only
                // while it is shown.
                App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;


                AnimationViewDark.PlayAnimation();
                AnimationViewWhite.PlayAnimation();

                // Until App.isGetFirst is true, the animation and the placeholder carousel are
                // shown. The data carousel and both indicators stay hidden. Otherwise the reverse
                // holds.
                if (!App.isGetFirst)
                {

                    GridAnimation.IsVisible = true;
                    ChargingDataTypeCarouselWithNullGrid.IsVisible = true;
                    ChargingDataTypeCarouselGrid.IsVisible = false;
                    indicatorViewData.IsVisible = false;
                    indicatorView.IsVisible = false;

                }
                else
                {

                    ChargingDataTypeCarouselWithNullGrid.IsVisible = false;
                    GridAnimation.IsVisible = false;
                    indicatorViewData.IsVisible = true;
                    indicatorView.IsVisible = true;
                    ChargingDataTypeCarouselGrid.IsVisible = true;
                }



                ChargingDataEmpty.Clear();
                ChargingDataEmpty = new ObservableCollection<CarouselDataModel>
                {
                 
                     new CarouselDataModel
                        {
                            CurrAmpereStr = "--",
                            CurrPowerStr = "--",
                            CurrVoltStr = "--",
                            MaxCurrent = "--",
                            Width = 0,
                            KwhData = ChargingResource.kW
                        }
                };

                // SetStaticLabels must run before SetCarousel. SetCarousel reads the
                // ChargingSession and isFastCharging values that SetStaticLabels sets.
                SetStaticLabels();

                SetCarousel();

                await ChargingSessionScreenUpdate();

                // Reached only when every earlier step succeeds. An exception skips the base call.
                base.OnAppearing();
            }
            catch (Exception ex)
            {
                // Failures are printed and reported to App Center, not rethrown, so the page stays
                // open.
                Console.WriteLine($"Error message:" + ex.Message);
                Crashes.TrackError(ex);
            }
        }

        protected override void OnDisappearing()
        {
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            // Cancelling stops ChargeTime at its next check, at most about a second later, because
            // its delays ignore the token.
            chargeTimerCancelSource?.Cancel();
            base.OnDisappearing();
        }

        private void SetCarousel()
        {
            CircleDatas.Clear();
            // The zero circles appear only when both strings equal string.Empty. A null string
            // takes the else branch, where the ?? fallback shows a single space.
            if (ChargingSession.PassedKWHourStr == string.Empty && ChargingSession.CostWithoutSignStr == string.Empty)
            {
                CircleDatas.Add(new CircleData
                {
                    Name = "0.00",
                    Text = ChargingResource.kWh,
                    IsPay = false
                }
                );

                CircleDatas.Add(new CircleData
                {
                    Name = "0",
                    Text = ChargingSession?.CurrencyStr,
                    IsPay = true
                }
                );
            }
            else
            {
                // Example: PassedKWHourStr "3.2" and PlannedKwString "20" give the Name "3.2" and
                // a Text of the fixed prefix, then "20", then the kWh resource.
                CircleDatas.Add(
                    new CircleData
                    {
                        Name = ChargingSession?.PassedKWHourStr?.ToString() ?? " ",
                        Text = "з " + ChargingSession.PlannedKwString + " " + ChargingResource.kWh,
                        IsPay = false
                    }
                );

                CircleDatas.Add(new CircleData
                {
                    Name = ChargingSession?.CostWithoutSignStr?.ToString() ?? " ",
                    Text = "з " + ChargingSession.Payment.AmountHold + " " + ChargingSession?.CurrencyStr,
                    IsPay = true
                }
                );
            }

            ChargingDatas.Clear();


            // Called before the branch below, which reads isThreePhaseCharging.
            CheckNumberOfPhases(ChargingSession);

            ChargingDatas = new ObservableCollection<CarouselDataModel>
            {
                new CarouselDataModel
                {
                    CurrAmpereStr = ChargingSession?.CurrAvgAmpereStr,
                    CurrPowerStr = ChargingSession?.CurrPowerStr,
                    CurrVoltStr = ChargingSession?.CurrVoltStr,
                    MaxCurrent = ChargingSession?.MaxCurrent?.ToString() ?? "--",
                    Width = 0,
                    KwhData = ChargingResource.kW
                }
            };

            // Slide 0 is rebuilt with "--" for empty strings. Three-phase sessions show
            // CurrAvgAmpereStr, others CurrAmpereStr. A null reading is not empty, so it stays
            // null. A null MaxCurrent also stays null here, unlike the "--" fallback above.
            if (isThreePhaseCharging)
            {
                ChargingDatas[0] = new CarouselDataModel
                {
                    CurrAmpereStr = ChargingSession.CurrAvgAmpereStr == string.Empty ? "--" : ChargingSession.CurrAvgAmpereStr,
                    CurrPowerStr = ChargingSession.CurrPowerStr == string.Empty ? "--" : ChargingSession.CurrPowerStr,
                    CurrVoltStr = ChargingSession.CurrVoltStr == string.Empty ? "--" : ChargingSession.CurrVoltStr,
                    MaxCurrent = ChargingSession?.MaxCurrent?.ToString() == string.Empty ? "--" : ChargingSession.MaxCurrent?.ToString(),
                    Width = 0,
                    KwhData = ChargingResource.kW
                };
            }
            else
            {
                ChargingDatas[0] = new CarouselDataModel
                {
                    CurrAmpereStr = ChargingSession?.CurrAmpereStr == string.Empty ? "--" : ChargingSession.CurrAmpereStr,
                    CurrPowerStr = ChargingSession.CurrPowerStr == string.Empty ? "--" : ChargingSession.CurrPowerStr,
                    CurrVoltStr = ChargingSession.CurrVoltStr == string.Empty ? "--" : ChargingSession.CurrVoltStr,
                    MaxCurrent = ChargingSession?.MaxCurrent?.ToString() == string.Empty ? "--" : ChargingSession.MaxCurrent?.ToString(),
                    Width = 0,
                    KwhData = ChargingResource.kW
                };
            }

            // Fast ports get a second slide with the battery percentage. Example: 60 shows "60%"
            // in white; 40 shows it in mainTextColor. The colour test reads chargingSessionData,
            // but the label reads ChargingSession. The icon is always the Battery_20 resource.
            if (isFastCharging)
            {

                var color = (Color)Application.Current.Resources["mainTextColor"];
                if (chargingSessionData.BatteryPercentage >= 55)
                {
                    color = Color.White;
                }

                ChargingDatas.Add(new CarouselDataModel
                {
                    Width = 30,
                    Battery = ChargingSession.BatteryPercentage.ToString() + "%",
                    BatterySvg = (string)Application.Current.Resources["Battery_20"],
                    TextColor = color

                });
            }

           

            // The ItemsSource values are assigned here because ChargingDatas now points to a new
            // collection.
            DataTypeCarousel.ItemsSource = CircleDatas;
            ChargingDataTypeCarousel.ItemsSource = ChargingDatas;
        }
        /// <summary>
        /// Polls once a second. Only the Finished state or cancellation ends the loop; Finished
        /// closes the page first, and every other state just waits.
        /// </summary>
        private async Task ChargeTime()
        {
            // The token is read once. OnDisappearing cancels the same source, so the loop still
            // sees the cancellation.
            var token = chargeTimerCancelSource.Token;
            if (!token.IsCancellationRequested)
            {
                while (!token.IsCancellationRequested)
                {
                    // The loop reads chargingSessionData, not the bound ChargingSession. It ends
                    // only when that field reaches Finished.
                    if (chargingSessionData.StateOfChargingStation == ChargingSessionState.Charging)
                    {
                        await Task.Delay(1000);
                    }
                    else if (chargingSessionData.StateOfChargingStation == ChargingSessionState.Finished)
                    {
                        // Navigation must run on the UI thread. isBackClicked is set before the
                        // pop.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            isBackClicked = true;
                            await Navigation.PopAsync();
                        });
                        
                        // Cancelling the shared source also ends StartChargingTimer, which was
                        // started with the same token.
                        chargeTimerCancelSource?.Cancel();
                        return;
                    }
                    else
                    {
                        await Task.Delay(1000);
                    }
                }
            }
        }
        private void SetImageStatus(string source)
        {
            // The image source is assigned only when it changes, so repeated updates with the same
            // status do not reload the image.
            if (imageStatusStr != source)
            {
                imageStatusStr = source;
                ImageStatus.Source = source;
            }
        }
        private void App_ChargingSessionsUpdated()
        {
            try
            {
                // The search runs over a ToList copy of App.ChargingSessions and matches on Id.
                // With no match, the handler does nothing.
                var newChargingSession = App.ChargingSessions.ToList().Find(item => item.Id == chargingSessionData.Id);
                if (newChargingSession != null)
                {
                    // The session is replaced and the screen refreshed on the UI thread. The
                    // page's BindingContext still refers to the object SetStaticLabels assigned.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        ChargingSession = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(newChargingSession));
                        await ChargingSessionScreenUpdate();
                    });

                    
                    
                    // These visibility rules match OnAppearing. They run in the handler itself,
                    // not in the UI-thread callback above.
                    if (!App.isGetFirst)
                    {

                        ChargingDataTypeCarouselWithNullGrid.IsVisible = true;
                        GridAnimation.IsVisible = true;
                        indicatorView.IsVisible = false;
                        indicatorViewData.IsVisible = false;
                        ChargingDataTypeCarouselGrid.IsVisible = false;

                    }
                    else
                    {
                        ChargingDataTypeCarouselGrid.IsVisible = true;
                        indicatorViewData.IsVisible = true;
                        ChargingDataTypeCarouselWithNullGrid.IsVisible = false;
                        GridAnimation.IsVisible = false;
                        indicatorView.IsVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported to App Center and swallowed, so they do not reach whatever
                // raises App.ChargingSessionsUpdated.
                Crashes.TrackError(ex);
            }
        }

    }
}
