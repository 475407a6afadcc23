using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Lottie.Forms;
using Norrivio.Chargers.BackendCommon;
using LanreDex.Helpers;
using Xamarin.Forms;

namespace LanreDex.Views
{
    public partial class ChargingProcessView : ContentPage
    {
        /// <summary>
        /// isStationPageBefore: true when the page is opened from the station page or right after
        /// the in-app payment (StationInfoPage, PayConfirmView); every other caller passes false.
        /// </summary>
        public ChargingProcessView(ChargingSessionData chargingSessionData, bool isStationPageBefore = false) : this()
        {
            this.chargingSessionData = chargingSessionData;
            this.isStationPageBefore = isStationPageBefore;
            CircleDatas = new ObservableCollection<CircleData>();
            ChargingDatas = new ObservableCollection<CarouselDataModel>();
            ChargingDataEmpty = new ObservableCollection<CarouselDataModel>();
            DataSelector = new ChargingDataTemplateSelector { TextData = new DataTemplate(CreateChargingDataView), ProgressBarData = CreateProgressBarTemplate() };
            ChargingDataTypeCarousel.ItemTemplate = DataSelector;
            animationView = new AnimationView { Animation = "compos.json", RepeatMode = RepeatMode.Infinite, AutoPlay = true };
        }

        /// <summary>
        /// Takes the latest copy of the session (ChargingSession) as the page's session data, then
        /// redraws the screen from it.
        /// </summary>
        private Task ChargingSessionScreenUpdate()
        {
            chargingSessionData = ChargingSession;
            return CheckViewToUpdate();
        }

        /// <summary>
        /// Charging has ended: the live readings give way to the kWh and cost circles.
        /// </summary>
        private void ChargeValuesVisibleChange()
        {
            ChargingDataTypeCarouselGrid.IsVisible = false;
            DataTypeCarousel.IsVisible = true;
        }

        /// <summary>
        /// Three-phase charging is a session with current on phases 2 and 3.
        /// </summary>
        private void CheckNumberOfPhases(ChargingSessionData session) => isThreePhaseCharging = session?.CurrentPhase2 > 0 && session?.CurrentPhase3 > 0;

        /// <summary>
        /// Fast charging only: the battery item (the second carousel item) shows the percentage,
        /// the battery icon in steps of 20 and a bar 1.5 units long per percent (20 % gives 30).
        /// </summary>
        private void SetProgressBarProcent(double? percent)
        {
            progressBarVisible = isFastCharging && percent != null && ChargingDatas.Count > 1;
            if (!progressBarVisible)
                return;
            ChargingDatas[1] = new CarouselDataModel
            {
                Width = Math.Max(1, percent.Value * 1.5),
                Battery = percent + "%",
                BatterySvg = (string)Application.Current.Resources["Battery_" + (int)Math.Min(100, percent.Value) / 20 * 20],
                TextColor = percent >= 55 ? Color.White : (Color)Application.Current.Resources["mainTextColor"]
            };
        }

        /// <summary>
        /// Shows the "preparing" icon of the session's port type as the status image.
        /// </summary>
        private void ShowPortCircle()
        {
            Application.Current.Resources.TryGetValue(ChargingSession?.Port?.PortType + "IconPreparing", out var icon);
            SetImageStatus(icon as string);
        }

        /// <summary>
        /// "Finish charging" (ButtonNext, and ButtonNextIdle in the idle layout) stops the session,
        /// then reloads it so that ChargeTime sees it Finished and closes the page.
        /// </summary>
        private async void ButtonNext_Clicked(object sender, EventArgs e)
        {
            if (App.IsClickDelayed())
                return;
            await App.RunTaskWithDelay(App.DataManager.StopChargingSession(chargingSessionData.Id), Navigation);
            chargingSessionData = await App.RunTaskWithDelay(App.DataManager.GetChargingSession(chargingSessionData.Id), Navigation) ?? chargingSessionData;
        }
    }
}
