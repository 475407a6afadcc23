/*
 * A list cell for RFID entries: tapping opens an edit page, removal is handed to a callback set by
 * the owner, and the switch blocks or unblocks a card on the backend, then reloads customer data
 * and shows a toast.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanreDex.Res;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Views.MAC1.LoginView.MAC1.PersonalInfo;

using Norrivio.Chargers.BackendCommon;

namespace LanreDex.Views.MAC1.LoginView
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RfidCell : ContentView
	{

		public delegate void OnRemoveButtonClickedDelegate(RFIDData rfid);
		/// <summary>
		/// Set by the view hosting the cell; while it is null, tapping remove does nothing.
		/// </summary>
		public OnRemoveButtonClickedDelegate OnRemoveButtonClickedD { get; set; }


		public RfidCell()
		{
			InitializeComponent();
		}

		private async void EditRfids_Tapped(object sender, EventArgs e)
		{
			var rfidData = (RFIDData)((Grid)sender).BindingContext;

			var rfidVisible = false;

			// Only PnC entries open the edit page with the RFID field visible.
			if (rfidData.Type == RfidType.PnC.ToString())
			{
				rfidVisible = true;
			}

			await Navigation.PushAsync(new RfidEditPage(true, rfidData.Value, rfidData.Comments, rfidVisible, false, "", rfidData));
		}

		void RemoveCell_Tapped(object sender, EventArgs args)
		{
			if (OnRemoveButtonClickedD != null)
			{
				var rfid = (RFIDData)((Grid)sender).BindingContext;

				OnRemoveButtonClickedD(rfid);

			}
		}

		async void SwitchRFID_Toggled(object sender, ToggledEventArgs e)
		{
			Switch switchRFID = sender as Switch;

			RfidCard rfid = switchRFID.BindingContext as RfidCard;

			// The switch is on when the card is not blocked, so equal values mean nothing changed
			// and no backend call is made.
			if (switchRFID.IsToggled != rfid.blocked)
			{

				rfid.Blocked = !switchRFID.IsToggled;

				// change status on backend
				await App.DataManager.SetRFIDBlockStatus(rfid);

				//reload customerData
				var customerData = await App.RunTaskWithDelay(App.DataManager.GetCustomerData(), Navigation);
				App.CustomerData = customerData;
				// Both globals are replaced from the reloaded data so other screens see the new
				// status.
				App.RFIDs = customerData.RFIDs;

				// Blocked was assigned just above, so Value is present here.
				if (rfid.Blocked.Value)
				{
					Toast.ToastShort(Navigation, MenuResource.RfidDisable);
				}
				else
				{
					Toast.ToastShort(Navigation, MenuResource.RfidEnable);
				}
			}
		}
	}
}
