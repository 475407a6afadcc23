/*
 * Shows charging sessions for a chosen date range as a list that grows in portions while the user
 * scrolls. Date pickers are clamped so neither date passes today and the end never precedes the
 * start. Accepting stores the range and awaits RefreshData under a busy popup. RefreshData
 * fetches, filters, converts and sorts sessions newest first, keeps them in chargingSessions and
 * renders up to the first portion. OnScrolled then appends further portions through
 * AddScrollPortion whenever the bottom is reached, both sharing countShowedPortion.
 */
using FFImageLoading.Forms;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LanreDex.Controls;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReportsPage : ContentCommonPage
	{
		private const int ScrollPortion = 20;
		/// <summary>
		/// Number of cells already added, which is also the index of the next session
		/// AddScrollPortion renders.
		/// </summary>
		private int countShowedPortion = ScrollPortion;
		/// <summary>
		/// Stops a burst of bottom-reached scroll events from starting several appends while the
		/// popup is awaited.
		/// </summary>
		private volatile bool isAddingScrollPortion;
		/// <summary>
		/// Both dates stay null until Accept is pressed, so a refresh started from OnAppearing
		/// searches with null bounds.
		/// </summary>
		private DateTime? dateStart;
		private DateTime? dateEnd;
		/// <summary>
		/// Null when the last search returned nothing usable.
		/// </summary>
		private List<ChargingSession> chargingSessions;
		public ReportsPage()
		{
			InitializeComponent();
			ButtonAccept.Text = PaymentArchiveResource.Accept;
			// Enabled only after the first Accept, once there are results to toggle back to.
			CalendarButton.IsEnabled = false;
		}

		public System.Reflection.Assembly SvgAssembly
		{
			get => typeof(App).GetTypeInfo().Assembly;
		}

		public void SetStaticLabels()
		{
			LabelNoChargingSessions.Text = ReportsResource.NoChargingSessions;
			LabelHistory.Text = ReportsResource.History;
			ButtonAccept.Text = ReportsResource.Accept;
			LabelStringPeriod.Text = $"{ReportsResource.SelectPeriod}:";
			LabelFromDate.Text = ReportsResource.From;
			LabelByDate.Text = ReportsResource.By;
		}

		protected override void OnAppearing()
		{
			DateLabel1.Text = PickerDate1.Date.ToString("dd.MM.yyyy");
			DateLabel2.Text = PickerDate2.Date.ToString("dd.MM.yyyy");
			App.MasterCommonPage.SetActiveMenuItem(5);
			// Only an arrival from the main menu resets the page; the flag is cleared so returning
			// from elsewhere keeps the loaded list.
			if (App.IsReportsFromMainMenu)
			{
				StackLayoutTimeChoice.IsVisible = true;
				ScrollViewReports.IsVisible = false;
				MainStackLayout.Children.Clear();
				App.IsReportsFromMainMenu = false;
				RefreshData().Forget();
			}
			SetStaticLabels();
			base.OnAppearing();
		}

		protected override bool OnBackButtonPressed()
		{
			App.OpenMainMenu();
			return true;
		}

		private void ButtonBack_Tapped(object sender, EventArgs e)
		{
			if (App.IsClickDelayed())
				return;
			OnBackButtonPressed();
		}

		bool calendarClicked;
		private void CalendarButton_Clicked(object sender, EventArgs e)
		{
			// Each click flips between the date chooser and the results view.
			calendarClicked = !calendarClicked;
			if (calendarClicked)
			{
				StackLayoutTimeChoice.IsVisible = true;
				ScrollViewReports.IsVisible = false;
			}
			else
			{
				StackLayoutTimeChoice.IsVisible = false;
				ScrollViewReports.IsVisible = true;
			}
		}

		private async void ButtonAccept_Clicked(object sender, EventArgs e)
		{
			dateStart = PickerDate1.Date;
			dateEnd = PickerDate2.Date;
			CalendarButton.IsEnabled = true;
			StackLayoutTimeChoice.IsVisible = false;
			ScrollViewReports.IsVisible = true;
			MainStackLayout.Children.Clear();

			await Navigation.PushPopupAsync(new ActivityIndicatorPopUp());
			await RefreshData();
			await Navigation.PopAllPopups();
		}

		void DateLabel1_Tapped(object sender, EventArgs e)
		{
			PickerDate1.Focus();
		}

		private void PickerDate1_DateSelected(object sender, DateChangedEventArgs e)
		{
			// A start date after now snaps to now; otherwise an end date earlier than the start is
			// moved up, e.g. end 10th and start picked 12th makes end the 12th.
			if (PickerDate1.Date > DateTime.Now)
				PickerDate1.Date = DateTime.Now;
			else if (PickerDate2.Date < PickerDate1.Date)
				PickerDate2.Date = PickerDate1.Date;
			DateLabel1.Text = PickerDate1.Date.ToString("dd.MM.yyyy");
		}

		void DateLabel2_Tapped(object sender, EventArgs e)
		{
			PickerDate2.Focus();
		}

		private void PickerDate2_DateSelected(object sender, DateChangedEventArgs e)
		{
			if (PickerDate2.Date > DateTime.Now)
				PickerDate2.Date = DateTime.Now;
			else if (PickerDate2.Date < PickerDate1.Date)
				PickerDate2.Date = PickerDate1.Date;
			DateLabel2.Text = PickerDate2.Date.ToString("dd.MM.yyyy");
		}

		private async void OnScrolled(object sender, ScrolledEventArgs e)
		{
			ScrollView scrollView = sender as ScrollView;
			// The bottom is reached when ScrollY is at least the content height minus the visible
			// height.
			if (scrollView.ContentSize.Height - scrollView.Height <= e.ScrollY)
			{
				// With chargingSessions null the lifted comparison is false, so nothing is
				// appended.
				if (!isAddingScrollPortion && countShowedPortion < chargingSessions?.Count)
				{
					isAddingScrollPortion = true;
					await Navigation.PushPopupAsync(new ActivityIndicatorPopUp());
					AddScrollPortion();
					await Navigation.PopAllPopups();
					isAddingScrollPortion = false;
				}
			}
		}

		private void AddScrollPortion()
		{
			// With 45 sessions and 40 shown, j is 60, clamped to 45, so indices 40 to 44 are
			// added.
			int j = countShowedPortion + ScrollPortion;
			if (j > chargingSessions.Count)
				j = chargingSessions.Count;
			for (int i = countShowedPortion; i < j; i++)
			{
				MainStackLayout.Children.Add(new ReportsStackCell(chargingSessions[i]) { BindingContext = chargingSessions[i] });
			}
			countShowedPortion = j;
		}

		private async System.Threading.Tasks.Task RefreshData()
		{
			// The end bound is the day after the chosen end date, moving it past that date's
			// midnight.
			List<ChargingSessionData> chargingSessionDatas = await App.RunTaskWithDelay(App.DataManager.SearchChargingSessions(dateStart, dateEnd?.AddDays(1)));
			this.chargingSessions = null;

			if (chargingSessionDatas?.Count > 0)
			{
				// Drops sessions without a reservation time that either never started or lack a
				// stop time while stopped by the customer.
				chargingSessionDatas.RemoveAll(cs => (cs.ReservationTime == null || cs.ReservationTime == 0) && (cs.ChargeStartDateEpochtime == null || (cs.ChargeStopDateEpochtime == null && cs.StopReason == StopReasonEnum.StoppedByCustomer.ToString())));
				// The JSON round trip converts each ChargingSessionData into a ChargingSession by
				// matching property names.
				List<ChargingSession> chargingSessions = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(chargingSessionDatas));
				if (chargingSessions.Count != 0)
				{
					// Compares b to a, giving descending order by DateForSort.
					chargingSessions.Sort((a, b) => b.DateForSort.CompareTo(a.DateForSort));
					this.chargingSessions = chargingSessions;
					// Reset so later scroll portions continue right after the first cells rendered
					// here.
					countShowedPortion = ScrollPortion;
					LabelNoChargingSessions.IsVisible = false;
					MainStackLayout.Children.Clear();
					int count = chargingSessions.Count < ScrollPortion ? chargingSessions.Count : ScrollPortion;
					for (int i = 0; i < count; i++)
					{
						MainStackLayout.Children.Add(new ReportsStackCell(chargingSessions[i]) { BindingContext = chargingSessions[i] });
					}
				}
				else
				{
					LabelNoChargingSessions.IsVisible = true;
				}
			}
			else
			{
				LabelNoChargingSessions.IsVisible = true;
			}
		}
	}
}
