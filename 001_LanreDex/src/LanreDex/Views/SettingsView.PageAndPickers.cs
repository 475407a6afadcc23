/*
 * Drives the settings page. When the page appears, it subscribes to charging-session updates and
 * loads the logged-in customer's comma-separated notification and settings strings into switches
 * and the refund picker. It then fills the localized labels and sets up the search-radius slider.
 * The theme and language picker handlers apply the choice and persist it through App.SetProperty
 * or App.SetLanguage. They then remove and re-add a fixed list of child views in each settings
 * stack. The isAppearing flag is true only while OnAppearing runs, and a language change raised in
 * that window skips App.RestartLPForAllStations and App.WasCultureChanged.
 */
using System;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using System.Linq;
using Norrivio.Chargers.BackendCommon;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms.Xaml;
using System.Globalization;
using LanreDex.Services;
using LanreDex.Res;

namespace LanreDex.Views
{
        public partial class SettingsView : ContentCommonPage, INotifyPropertyChanged

    {

        /// <summary>
        /// Sets the two theme-change flags, then removes and re-adds each listed child at the end
        /// of its parent stack, one after another. The listed children therefore end up after any
        /// unlisted ones, in the order written here. Finally the refund description is rebuilt to
        /// match the refund picker.
        /// </summary>
        public void SetCult()
        {
			IsThemeChangedForMenu = true;
			IsThemeChangedForPortCircles = true;
			MenuGrid.Children.Remove(MenuIcon);
			MenuGrid.Children.Add(MenuIcon);

			MenuBackgroundGrid.Children.Remove(MenuBackgroundiOS);
			MenuBackgroundGrid.Children.Add(MenuBackgroundiOS);

			MenuBackgroundGrid.Children.Remove(MenuBackgroundAndroid);
			MenuBackgroundGrid.Children.Add(MenuBackgroundAndroid);

			StackTheme.Children.Remove(GridTheme);
			StackTheme.Children.Add(GridTheme);

			StackTheme.Children.Remove(GridPickerTheme);
			StackTheme.Children.Add(GridPickerTheme);

			StackDist.Children.Remove(GridDist);
			StackDist.Children.Add(GridDist);

			StackDist.Children.Remove(LabelDist);
			StackDist.Children.Add(LabelDist);

			StackDist.Children.Remove(SliderDist);
			StackDist.Children.Add(SliderDist);

			StackCult.Children.Remove(GridCult);
			StackCult.Children.Add(GridCult);

			StackCult.Children.Remove(GridPickerCult);
			StackCult.Children.Add(GridPickerCult);

			StackNotifDelivery.Children.Remove(GridNotifDelivery);
			StackNotifDelivery.Children.Add(GridNotifDelivery);

			StackNotifDelivery.Children.Remove(GridNotifDelivery1);
			StackNotifDelivery.Children.Add(GridNotifDelivery1);

			StackNotifDelivery.Children.Remove(GridNotifDelivery2);
			StackNotifDelivery.Children.Add(GridNotifDelivery2);

			StackNotifType.Children.Remove(GridNotifType);
			StackNotifType.Children.Add(GridNotifType);

			StackNotifType.Children.Remove(GridNotifType1);
			StackNotifType.Children.Add(GridNotifType1);

			StackNotifType.Children.Remove(GridNotifType2);
			StackNotifType.Children.Add(GridNotifType2);

			StackNotifType.Children.Remove(GridNotifType3);
			StackNotifType.Children.Add(GridNotifType3);

			StackNotifType.Children.Remove(GridNotifType4);
			StackNotifType.Children.Add(GridNotifType4);

			StackNotifType.Children.Remove(GridNotifType5);
			StackNotifType.Children.Add(GridNotifType5);

			StackNotifType.Children.Remove(GridNotifType6);
			StackNotifType.Children.Add(GridNotifType6);

			StackNotifType.Children.Remove(GridNotifType7);
			StackNotifType.Children.Add(GridNotifType7);

			StackNotifType.Children.Remove(GridNotifType8);
			StackNotifType.Children.Add(GridNotifType8);

			StackRefundType.Children.Remove(GridRefundType);
			StackRefundType.Children.Add(GridRefundType);

			StackRefundType.Children.Remove(GridPickerRefundType);
			StackRefundType.Children.Add(GridPickerRefundType);
			StackRefundType.Children.Remove(GridDisc);
			StackRefundType.Children.Add(GridDisc);

			// Index 1 is refund-to-account; any other index, including -1 when nothing is
			// selected, shows the refund-to-card text, the same mapping OnAppearing uses.
			if(this.PickerRefundMethod.SelectedIndex==1){
				this.LabelRefundDiscription.Text = MenuResource.RefondToAccountDiscription+Environment.NewLine+MenuResource.SettingAppliesToAllCards;
			}
			else{
				this.LabelRefundDiscription.Text = MenuResource.RefondToCardDiscription + Environment.NewLine+MenuResource.SettingAppliesToAllCards;
			}
        }

        /// <summary>
        /// GpsRange is treated as metres, since the label divides it by 1000 and appends
        /// Resource.KM. The value is assigned while any earlier subscription is still attached, so
        /// on repeat calls a changed value can fire OnSliderValueChanged.
        /// </summary>
        public void SliderConfiguration()
        {
			SliderDist.Value = MapManager.GpsRange;
			// Math.Round uses banker's rounding here, e.g. 2500 m gives 2.5, which rounds to 2,
			// and 3500 m gives 3.5, which rounds to 4.
			LabelDist.Text = Math.Round(MapManager.GpsRange / 1000).ToString() + " " + Resource.KM;
			// Removing before adding keeps exactly one subscription, however many times this
			// method runs (OnAppearing reaches it twice).
			this.SliderDist.ValueChanged -= OnSliderValueChanged;
			this.SliderDist.ValueChanged += OnSliderValueChanged;
        }

		public void OnSliderValueChanged(object sender, ValueChangedEventArgs e)
		{

            // The new value is rounded to whole metres, divided by 1000 and formatted with no
            // decimals, e.g. 15600 gives 15.6, shown as "16".
            var stroutVal = string.Format("{0:F0}", Math.Round(Double.Parse(e.NewValue.ToString(), System.Globalization.CultureInfo.InvariantCulture))/1000);

            LabelDist.Text = stroutVal + " " + Resource.KM;
			// The rounded metre value becomes the shared range, is persisted under "GpsRange", and
			// raises App.IsNearestStationsSettingsUpdated.
			MapManager.GpsRange = Math.Round(Double.Parse(e.NewValue.ToString(), System.Globalization.CultureInfo.InvariantCulture),0);

			App.SetProperty("GpsRange", MapManager.GpsRange);
            App.IsNearestStationsSettingsUpdated = true;
			// Snapping the slider to the rounded value can raise ValueChanged once more; that pass
			// rounds to the same number, so assigning it again changes nothing and the chain
			// stops.
			SliderDist.Value = Math.Round(e.NewValue);
		}

        /// <summary>
        /// Text comes from resource classes and from enum GetTranslation calls with
        /// App.DataManager.CurrentLanguage, so calling this again after a language change refreshes
        /// every label. It ends by rebuilding the kilometre label through SliderConfiguration.
        /// </summary>
        public void SetStaticLabels(){

			LabelRadiusOfSearchStations.Text = ReportsResource.RadiusSearch;

            LabelTheme.Text = ReportsResource.Theme;
            LabelLanguage.Text = ReportsResource.Language;
            LabelSettings.Text = ReportsResource.Settings;
            LabelDark.Text = ReportsResource.Dark;
            LabelLight.Text = ReportsResource.Light;
            SystemTheme.Text = PersonalDataResource.SystemTheme;

            LabelEngl.Text = ReportsResource.English;
            LabelRus.Text = ReportsResource.Russian;
            LabelUkr.Text = ReportsResource.Ukraine;
            LabelPort.Text = ReportsResource.Portuguese;
            LabelSlovakia.Text = Res.MenuResource.Slovak;

            LabelNotifDelivery.Text = ReportsResource.NotificationDeliveryTypes;
            LabelPushNotif.Text = Norrivio.Chargers.BackendCommon.NotificationDeliveryEnum.MA.GetTranslation(App.DataManager.CurrentLanguage);
            LabelEmailNotif.Text = Norrivio.Chargers.BackendCommon.NotificationDeliveryEnum.EM.GetTranslation(App.DataManager.CurrentLanguage);

            LabelNotifType.Text = ReportsResource.NotificationTypes;
            LabelAddFunds.Text = Norrivio.Chargers.BackendCommon.NotificationTypeEnum.AF.GetTranslation(App.DataManager.CurrentLanguage);
            LabelChargingStarted.Text = Norrivio.Chargers.BackendCommon.NotificationTypeEnum.CS.GetTranslation(App.DataManager.CurrentLanguage);
            LabelChargingInterrupted.Text = Norrivio.Chargers.BackendCommon.NotificationTypeEnum.CI.GetTranslation(App.DataManager.CurrentLanguage);
            LabelChargingDone.Text = Norrivio.Chargers.BackendCommon.NotificationTypeEnum.CD.GetTranslation(App.DataManager.CurrentLanguage);
            LabelReservationIsOver.Text = Norrivio.Chargers.BackendCommon.NotificationTypeEnum.RO.GetTranslation(App.DataManager.CurrentLanguage);
            LabelStationInfo.Text = Res.ChargingResource.CLStatusiInfo;
            LabelConnectionLost.Text= Res.ChargingResource.StationLostConnection;
            LabelRefundType.Text = Res.ChargingResource.RefundMethod;
            LabelRefundToVirtualAccount.Text = Res.ChargingResource.ReturnToMainAccount;
            LabelRefundToCard.Text = Res.ChargingResource.ReturnToCard;
            LabelTermsOfUse.Text = Res.MenuResource.TermsOfUse;
            LabelIdleEnd.Text = Res.ChargingResource.EndIdle;
            LabelIdleStart.Text = Res.ChargingResource.StartIdle;
            SliderConfiguration();
        }

        protected override void OnAppearing()
		{
            // Subscribed here and unsubscribed in OnDisappearing, so each appear/disappear pair
            // adds and removes one handler.
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;

            // Called once directly so the badge reflects current sessions without waiting for an
            // event; being async void, it is not awaited and may finish after this method returns.
            App_ChargingSessionsUpdated();
			// Picker changes made below while this is true reach PickerCult_CheckedChanged with
			// the flag set, which keeps it from restarting stations.
			this.isAppearing = true;
			this.StackNotifDelivery.IsVisible = App.DataManager.IsLoggedIn;
			this.StackNotifType.IsVisible = App.DataManager.IsLoggedIn;
			if (App.DataManager.IsLoggedIn)
			{
				// Tokens must equal the enum name exactly, since the split does no trimming: "MA,
				// EM" would not match EM because of the leading space.
				string[] notifDeliveriesList = App.CustomerData.NotificationDeliveries.Split(',');
				this.SwitchPushNotif.IsToggled = notifDeliveriesList.Contains(NotificationDeliveryEnum.MA.ToString());
				this.SwitchEmailNotif.IsToggled = notifDeliveriesList.Contains(NotificationDeliveryEnum.EM.ToString());

				string[] notifTypesList = App.CustomerData.NotificationTypes.Split(',');

				this.SwitchAddFunds.IsToggled = notifTypesList.Contains(NotificationTypeEnum.AF.ToString());
				this.SwitchChargingStarted.IsToggled = notifTypesList.Contains(NotificationTypeEnum.CS.ToString());
				this.SwitchChargingInterrupted.IsToggled = notifTypesList.Contains(NotificationTypeEnum.CI.ToString());
				this.SwitchChargingDone.IsToggled = notifTypesList.Contains(NotificationTypeEnum.CD.ToString());
				this.SwitchReservationIsOver.IsToggled = notifTypesList.Contains(NotificationTypeEnum.RO.ToString());
				// PC drives the connection-lost switch, IS the idle-start switch and ID the
				// idle-end switch.
				this.SwitchConnectionLost.IsToggled = notifTypesList.Contains(NotificationTypeEnum.PC.ToString());
				this.SwitchIdleStart.IsToggled = notifTypesList.Contains(NotificationTypeEnum.IS.ToString());
				this.SwitchIdleEnd.IsToggled = notifTypesList.Contains(NotificationTypeEnum.ID.ToString());
				// Unlike the notification strings, CustomerData and Settings are null-checked
				// here; a null Settings falls back to refund-to-card, index 0.
				string[] listSettings = App.CustomerData?.Settings?.Split(',');
				if (listSettings != null)
				{
					// Only the presence of the RM token selects refund-to-account.
					if (listSettings.Contains(SettingEnum.RM.ToString()))
					{
						PickerRefundMethod.SelectedIndex = 1;
						LabelRefundDiscription.Text = MenuResource.RefondToAccountDiscription+Environment.NewLine+MenuResource.SettingAppliesToAllCards;
					} else{
						PickerRefundMethod.SelectedIndex = 0;
						LabelRefundDiscription.Text = MenuResource.RefondToCardDiscription + Environment.NewLine+MenuResource.SettingAppliesToAllCards;
					}
				}
				else{
					PickerRefundMethod.SelectedIndex = 0;
					LabelRefundDiscription.Text = MenuResource.RefondToCardDiscription + Environment.NewLine+MenuResource.SettingAppliesToAllCards;	
				}
			}
			// Guests get menu item 6 and lose the refund section; logged-in users get menu item 7.
			if (!App.DataManager.IsLoggedIn)
			{
				App.MasterCommonPage.SetActiveMenuItem(6);
				this.StackRefundType.IsVisible = false;
			} else{
				App.MasterCommonPage.SetActiveMenuItem(7);
			} 
				
			
			// Labels are set after the switches, then base.OnAppearing runs, then
			// SliderConfiguration runs again; its unsubscribe-then-subscribe keeps a single
			// handler.
			SetStaticLabels();
			base.OnAppearing();
			SliderConfiguration();
            this.isAppearing = false;
           
		}

        protected override void OnDisappearing()
        {
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            base.OnDisappearing();
        }
        /// <summary>
        /// Loads active sessions for App.CustomerData.Id. With at least one session, it shows the
        /// layout and a count badge, colouring the badge by the first session: purple if
        /// ReservationStartDate is set, amber if only IdleStartDate is set, and otherwise
        /// unchanged. Any exception from the call or the UI updates is caught and sent to
        /// Crashes.TrackError.
        /// </summary>
        private async void App_ChargingSessionsUpdated()
        {
            try
            {
                var sessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);

                if (sessions.Count > 0)
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = sessions.Count.ToString();
                    var session = sessions.First();
                    ActiveSessionsButtonBadge2.IsVisible = true;
                    if (session.ReservationStartDate != null)
                        this.ActiveSessionsButtonBadge2.BadgeColor = Xamarin.Forms.Color.FromHex("#a558de");
                    else if(session.IdleStartDate != null)
                        this.ActiveSessionsButtonBadge2.BadgeColor = Xamarin.Forms.Color.FromHex("#FFBD2E");
                        
                }
                else if(sessions.Count<=0)
                {
                    // With no sessions, both the layout and the badge are hidden and the badge
                    // text becomes "0".
                    ActiveSessionLayout.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = sessions.Count.ToString();
                }
                
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the page is not popped; the main menu
        /// opens instead.
        /// </summary>
        protected override bool OnBackButtonPressed(){
            App.OpenMainMenu();
			return true;
		}

		private void ButtonBack_Tapped(object sender, EventArgs e)
		{
            // When App.IsClickDelayed returns true, the tap is ignored.
            if (App.IsClickDelayed(500))
                return;

			OnBackButtonPressed();
		}

		private async void TapStation_Info(object sender, EventArgs e)
		{
            // Same guard as the back button but with 1000, then pushes a new ChargingInfo page.
            if (App.IsClickDelayed(1000))
                return;
            
			await App.PushAsync(new ChargingInfo());
		}

		/// <summary>
		/// Index 0 selects Black, 1 White and 2 SystemTheme, each setting App.currTheme, applying
		/// the theme and persisting it. Any other index, such as -1, applies and persists Black but
		/// leaves App.currTheme as it was. The same remove/re-add sequence as SetCult follows,
		/// without the theme flags or the refund text.
		/// </summary>
		private void PickerTheme_CheckedChanged(object sender, EventArgs e)
		{


			if (PickerTheme.SelectedIndex == 0)
			{
				App.currTheme = Theme.Black.ToString();
				SetTheme(Theme.Black);
				App.SetProperty("Theme", Theme.Black);
			} else if (PickerTheme.SelectedIndex == 1) {
				App.currTheme = Theme.White.ToString();
				SetTheme(Theme.White);
				App.SetProperty("Theme", Theme.White);
			}else if (PickerTheme.SelectedIndex == 2) {
                App.currTheme = Theme.SystemTheme.ToString();
                SetTheme(Theme.SystemTheme);
				App.SetProperty("Theme", Theme.SystemTheme);
			}
			else{
				SetTheme(Theme.Black);
				App.SetProperty("Theme", Theme.Black);
			}


			MenuGrid.Children.Remove(MenuIcon);
			MenuGrid.Children.Add(MenuIcon);

			MenuBackgroundGrid.Children.Remove(MenuBackgroundiOS);
			MenuBackgroundGrid.Children.Add(MenuBackgroundiOS);

			MenuBackgroundGrid.Children.Remove(MenuBackgroundAndroid);
			MenuBackgroundGrid.Children.Add(MenuBackgroundAndroid);

			StackTheme.Children.Remove(GridTheme);
			StackTheme.Children.Add(GridTheme);

			StackTheme.Children.Remove(GridPickerTheme);
			StackTheme.Children.Add(GridPickerTheme);

			StackDist.Children.Remove(GridDist);
			StackDist.Children.Add(GridDist);

			StackDist.Children.Remove(LabelDist);
			StackDist.Children.Add(LabelDist);

			StackDist.Children.Remove(SliderDist);
			StackDist.Children.Add(SliderDist);

			StackCult.Children.Remove(GridCult);
			StackCult.Children.Add(GridCult);

			StackCult.Children.Remove(GridPickerCult);
			StackCult.Children.Add(GridPickerCult);

			StackNotifDelivery.Children.Remove(GridNotifDelivery);
			StackNotifDelivery.Children.Add(GridNotifDelivery);

			StackNotifDelivery.Children.Remove(GridNotifDelivery1);
			StackNotifDelivery.Children.Add(GridNotifDelivery1);

			StackNotifDelivery.Children.Remove(GridNotifDelivery2);
			StackNotifDelivery.Children.Add(GridNotifDelivery2);

			StackNotifType.Children.Remove(GridNotifType);
			StackNotifType.Children.Add(GridNotifType);

			StackNotifType.Children.Remove(GridNotifType1);
			StackNotifType.Children.Add(GridNotifType1);

			StackNotifType.Children.Remove(GridNotifType2);
			StackNotifType.Children.Add(GridNotifType2);

			StackNotifType.Children.Remove(GridNotifType3);
			StackNotifType.Children.Add(GridNotifType3);

			StackNotifType.Children.Remove(GridNotifType4);
			StackNotifType.Children.Add(GridNotifType4);

			StackNotifType.Children.Remove(GridNotifType5);
			StackNotifType.Children.Add(GridNotifType5);

			StackNotifType.Children.Remove(GridNotifType6);
			StackNotifType.Children.Add(GridNotifType6);

			StackNotifType.Children.Remove(GridNotifType7);
			StackNotifType.Children.Add(GridNotifType7);

			StackNotifType.Children.Remove(GridNotifType8);
			StackNotifType.Children.Add(GridNotifType8);

			StackRefundType.Children.Remove(GridRefundType);
			StackRefundType.Children.Add(GridRefundType);

			StackRefundType.Children.Remove(GridPickerRefundType);
			StackRefundType.Children.Add(GridPickerRefundType);

			StackRefundType.Children.Remove(GridDisc);
			StackRefundType.Children.Add(GridDisc);

		}


        /// <summary>
        /// The index maps to a language: 0 uk, 1 ru, 2 en, 3 pt, and any other index, including -1,
        /// sk.
        /// </summary>
        private async void PickerCult_CheckedChanged(object sender, EventArgs e)
		{
            try
            {
                LanguageEnum language;
                if (this.PickerCult.SelectedIndex == 0)
                {
                    language = LanguageEnum.uk;
                }
                else if (this.PickerCult.SelectedIndex == 1)
                {
                    language = LanguageEnum.ru;
                }
                else if (this.PickerCult.SelectedIndex == 2)
                {
                    language = LanguageEnum.en;
                }
                else if (this.PickerCult.SelectedIndex == 3)
                {
                    language = LanguageEnum.pt;
                }
                else
                {
                    language = LanguageEnum.sk;
                }
                // Compared with the stored "Language", which defaults to en. Only a different
                // language calls App.SetLanguage and, for a logged-in user, sends customer data
                // through App.RunTaskWithDelay. The ChangeCustomerData task is already started
                // when it is passed in.
                LanguageEnum currentLang = App.GetProperty("Language", LanguageEnum.en);
                if (language != currentLang)
                {
                    App.SetLanguage(language.ToString());
                    if (App.DataManager.IsLoggedIn)
                    {
                        await App.RunTaskWithDelay(App.DataManager.ChangeCustomerData(App.CustomerData,false));
                    }
                }

                // Labels and layout are refreshed even when the language did not change.
                SetStaticLabels();
                SetCult();
				// Outside OnAppearing, a selection restarts station handling through
				// App.RestartLPForAllStations and sets App.WasCultureChanged.
				if (!this.isAppearing)
				{
                    App.RestartLPForAllStations();
                    App.WasCultureChanged = true;
				}
            }
            catch (Exception ex)
            {
                // A failure is sent to Crashes and written to the console; the picker keeps its
                // new index, even if the language was not applied.
                Crashes.TrackError(ex);
                Console.WriteLine("Exception changed lang erorr :" + ex.Message);
            }
        }
    }
}
