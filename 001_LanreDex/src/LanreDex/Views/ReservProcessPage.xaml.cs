/*
 * Shows a reserved charging port and moves the user on when the reservation's state changes. The
 * constructor copies the session data into a ChargingSession used for bindings. OnAppearing fills
 * the labels, subscribes to app-wide session updates and runs a loop that refreshes
 * chargingSessionData every 2.5 s until cancelTimer is cancelled. A cancelled reservation leads to
 * the active sessions list. A session found among current charging sessions, the Charge button or
 * opening the barrier leads to StartChargingProcess, which stops the loop and opens the charging
 * mode view. The back, swipe and update paths share isBackClicked, so only the first of them
 * navigates.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using System.Reflection;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using LanreDex.Models;
using LanreDex.Res;

namespace LanreDex.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReservProcessPage {
		/// <summary>
		/// Latest server copy of the session; the polling loop, the update handler and the button
		/// handlers replace it.
		/// </summary>
		private ChargingSessionData chargingSessionData;
		/// <summary>
		/// Set only in the constructor, so later refreshes of chargingSessionData do not reach the
		/// bindings.
		/// </summary>
		private ChargingSession chargingSession;
		/// <summary>
		/// Set by whichever leaving path runs first, so later back presses, swipes or updates do
		/// not push a second navigation.
		/// </summary>
		private bool isBackClicked;
		private bool isFromMap;
		/// <summary>
		/// Created anew on each appearance and cancelled on disappearing or when charging starts,
		/// which ends StartTimer's loop.
		/// </summary>
		private CancellationTokenSource cancelTimer;

		public Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

		public ReservProcessPage(ChargingSessionData chargingSessionData, bool isFromMap = false) {

			InitializeComponent();

			this.chargingSessionData = chargingSessionData;
			// A JSON round trip turns the data object into the bound ChargingSession type.
			chargingSession = JsonConvert.DeserializeObject<ChargingSession>(JsonConvert.SerializeObject(this.chargingSessionData));
			BindingContext = chargingSession;
			this.isFromMap = isFromMap;
		}

		protected override async void OnAppearing() {
			App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
			SetStaticLabels();
			cancelTimer = new CancellationTokenSource();
			RunReservationTimer().Forget();
			// The polling loop is awaited, so base.OnAppearing runs only after the loop has ended.
			await StartTimer();
			base.OnAppearing();
		}

		protected override void OnDisappearing() {

			cancelTimer?.Cancel();
			App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
			base.OnDisappearing();
		}

		void App_ChargingSessionsUpdated() {

			// Sessions are matched by Id, and nothing happens if this reservation is no longer in
			// the list.
			int index = App.ChargingSessions.ToList().FindIndex(item => item.Id == chargingSessionData.Id);
			if (index != -1) {
				chargingSessionData = App.ChargingSessions.ToList()[index];
				// A cancelled reservation returns to the active sessions list, as in StartTimer.
				if (chargingSessionData.ReservationStatus == eReservationStatus.Canceled && !isBackClicked) {
					isBackClicked = true;
					App.PopToMainMenuPage(new ActiveSessionsPage()).Forget();
					return;
				}
				if (chargingSessionData.ReservationStartDateEpochtime != null) {
					if (chargingSessionData.MaxReservationTime != null) {
						// The end time is the start plus MaxReservationTime seconds, for example
						// 14:10 plus 1800 s gives 14:40.
						var end = chargingSessionData.ReservationStartDate.Value + TimeSpan.FromSeconds(chargingSessionData.MaxReservationTime.Value);
						LabelEndSign.Text = end.ToString("HH:mm");
					}
				}
			}
		}

		protected override bool OnBackButtonPressed() {

			// While clicks are throttled, false hands the press to the platform's default back
			// handling.
			if (App.IsClickDelayed())
				return false;

			if (!isBackClicked) {
				isBackClicked = true;
				if (isFromMap)
					App.PopToMainMenuPage(new MapPage()).Forget();
				else App.PopToMainMenuPage(new ActiveSessionsPage()).Forget();
			}
			// True consumes the hardware back press, because navigation is done through
			// App.PopToMainMenuPage.
			return true;
		}

		void SetStaticLabels() {
			LabelTariff.Text = ChargingResource.Tariff + ":";
			LabelPortNumber_.Text = ChargingResource.Connector + " №:";
			LabelEnd.Text = ChargingResource.EndingIn;

			if (chargingSessionData.ReservationStartDateEpochtime != null) {
				if (chargingSessionData.MaxReservationTime != null) {
					var end = chargingSessionData.ReservationStartDate.Value + TimeSpan.FromSeconds(chargingSessionData.MaxReservationTime.Value);
					LabelEndSign.Text = end.ToString("HH:mm");
				}
			}
			LabelPrice.Text = chargingSessionData.Port.Tariff.Description;
			LabelPortReserved.Text = ChargingResource.PortReserved;
			LabelLeft.Text = ChargingResource.Left + ":";
			LabelPrice.Text = chargingSessionData.ReservationTariff.Description;
			LabelCar.Text = ChargingResource.ElectricСar + ":";
			ButtonNext.Text = ChargingResource.Charge;
			ButtonStop.Text = ChargingResource.Cancel;
			LabelReserv.Text = ChargingResource.Reserve;
			// This binding is set last, so LabelPrice shows chargingSession's
			// ReservationTariffStr.
			LabelPrice.SetBinding(Label.TextProperty, nameof(chargingSession.ReservationTariffStr));
			LabelPrice.BindingContext = chargingSession;
		}

		void ButtonBack_Tapped(object sender, EventArgs e) {

			if (App.IsClickDelayed())
				return;

			if (!isBackClicked) {
				isBackClicked = true;
				if (isFromMap)
					App.PopToMainMenuPage(new MapPage()).Forget();
				else App.PopToMainMenuPage(new ActiveSessionsPage()).Forget();
			}
		}

		void OnSwipedLeft(object sender, EventArgs e) {

			if (App.IsClickDelayed())
				return;

			if (!isBackClicked) {
				isBackClicked = true;
				if (isFromMap)
					App.PopToMainMenuPage(new MapPage()).Forget();
				else App.PopToMainMenuPage(new ActiveSessionsPage()).Forget();
			}
		}

		async void StationNameLabel_Tapped(object sender, EventArgs e) {

			try {
				// AllStations is indexed by the station id. If the lookup or the push throws, a
				// page is popped and the error is reported.
				await Navigation.PushModalAsync(new StationInfoPage(isShowPaymentType: false, station: App.AllStations[chargingSession.Station.Id]));
			} catch (Exception exc) {

				await App.PopAsync();
				Crashes.TrackError(exc);
			}
		}

		void ButtonNext_Clicked(object sender, EventArgs e) {

			if (App.IsClickDelayed())
				return;

			StartChargingProcess();
		}

		async Task StartTimer() {

			// Polls every 2.5 s until cancelled. The catch also absorbs the cancellation
			// thrown by Task.Delay, after which the loop condition ends it. Other errors are
			// reported and followed by the same wait. When offline it only waits.
			while (!cancelTimer.IsCancellationRequested) {
				try {
					if (App.DataManager.IsConnected) {
						var cs = await App.RunTaskWithDelay(App.DataManager.GetChargingSession(chargingSessionData.Id), Navigation);
						if (cs != null) {
							chargingSessionData = cs;
						}

						if (chargingSessionData.ReservationStatus == eReservationStatus.Canceled) {
							// reservation canceled -> stop process
							App.PopToMainMenuPage(new ActiveSessionsPage()).Forget();
							return;
						}

						// With no reservation start time, the session is looked up among current
						// charging sessions. If it is there, StartChargingProcess takes over and
						// cancels this loop.
						if (chargingSessionData.ReservationStartDateEpochtime == null) {
							var Id = chargingSessionData.Id;
							var chgSessions = await App.DataManager.GetCurrentChargingSessions(true);
							var session = chgSessions.FirstOrDefault(a => a.Id == Id);
							if (session != null) {
								chargingSessionData = session;
								StartChargingProcess();
								return;
							}
						}
					}

					await Task.Delay(2500, cancelTimer.Token);
				} catch (Exception exc) {
					if (!cancelTimer.IsCancellationRequested) {
						Crashes.TrackError(exc);
						// ContinueWith swallows a cancellation of this wait, so the loop condition
						// can end the loop.
						await Task.Delay(2500, cancelTimer.Token).ContinueWith(_ => { });
					}
				}
			}
		}

		async Task StopReservation() {
			// The backend stop is sent only if the session has no stop date yet.
			if (!chargingSessionData.ReservationStopDate.HasValue) {
				await App.RunTaskWithDelay(App.DataManager.StopReservation(chargingSessionData.Id));
			}
		}

		async void ButtonStop_Clicked(object sender, EventArgs e) {

			if (App.IsClickDelayed())
				return;

			if (await DisplayAlert(ChargingResource.ConfirmAction, ChargingResource.CancelReservation + "?", ChargingResource.Yes, ChargingResource.No)) {
				// Polling is stopped before the backend call. After that the page is left through
				// the ChargingSessionsUpdated handler or by going back.
				cancelTimer.Cancel();

				await Task.Run(StopReservation);

				var session = await App.RunTaskWithDelay(App.DataManager.GetChargingSession(chargingSessionData.Id));
				if (session != null) {
					chargingSessionData = session;
				}
			}
		}

		private async void ButtonOpenBarrier_Clicked(object sender, EventArgs e) {

			if (App.IsClickDelayed())
				return;

			if (await DisplayAlert(ChargingResource.ConfirmAction, ChargingResource.OpenBarrier + "?", ChargingResource.Yes, ChargingResource.No)) {
				StartChargingProcess();
			}
		}

		async void StartChargingProcess() {

			// Cancelling stops StartTimer, so the loop cannot navigate while this handler runs.
			cancelTimer.Cancel();

			var session = await App.RunTaskWithDelay(App.DataManager.GetChargingSession(chargingSessionData.Id));
			if (session != null) {
				chargingSessionData = session;
			}

			// Sessions listed in EndShowedChargingSessions do not open the charging view again.
			if (!App.EndShowedChargingSessions.Contains(chargingSessionData.Id)) {
				var port = await App.RunTaskWithDelay(App.DataManager.GetPort(chargingSessionData.Port.Id, "first", false), Navigation);
				if (port != null) {

					// The station is converted to the Station type through a JSON round trip, as
					// in the constructor.
					Station station = JsonConvert.DeserializeObject<Station>(JsonConvert.SerializeObject(chargingSessionData.Station));
					await App.PushAsync(new ChargingModeView(port, false, true, false, true, chargingSessionData, "LiqPay", station: station));
				}
			}
		}
	}
}
