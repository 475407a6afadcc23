/*
 * Code-behind for a card row that lets the user edit, remove, or block and unblock a stored card.
 * Edit opens an edit page prefilled from the row's bound card. Remove hands the bound item to a
 * delegate the owner assigns. The switch saves the block status to the backend, reloads customer
 * data into app-wide state, then shows a toast.
 */
using Norrivio.Chargers.BackendCommon;
using System;
using LanreDex.Res;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views.MAC1.LoginView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PncCell : ContentView
    {
        public delegate void OnRemoveButtonClickedDelegate(RFIDData rfid);
        public OnRemoveButtonClickedDelegate OnRemoveButtonClickedD { get; set; }

        public PncCell()
        {
            InitializeComponent();
        }
        private async void EditRfids_Tapped(object sender, EventArgs e)
        {
            Models.RfidCard rfid = (Models.RfidCard)((Grid)sender).BindingContext;

            bool isNFC = false;
            // A card whose type matches PnC opens the edit page in plug-and-charge mode.
            if (rfid.Type == Norrivio.Chargers.BackendCommon.RfidType.PnC.ToString())
                isNFC = true;

            await Navigation.PushAsync(new LanreDex.Views.MAC1.LoginView.MAC1.PersonalInfo.RfidEditPage(isEdit:true, placeHolderValue: rfid.Value, placeHolderComment: rfid.Comments, isPlugnCharge: isNFC,false,"",rfid));

        }
        private void RemoveCell_Tapped(object sender, EventArgs args)
        {
            // With no handler assigned, the tap does nothing.
            if (OnRemoveButtonClickedD != null)
            {
                var rfid = (RFIDData)((Grid)sender).BindingContext;
                OnRemoveButtonClickedD(rfid);
            }
        }

        private async void SwitchPNC_Toggled(object sender, ToggledEventArgs e)
        {
            Switch switchButton = sender as Switch;
            Models.RfidCard rfid = switchButton.BindingContext as Models.RfidCard;
            


            if (switchButton.IsToggled != rfid.blocked)
            {
                // The switch being on means the card is unblocked, so the block flag is its
                // inverse.
                rfid.Blocked = !switchButton.IsToggled;

                await App.DataManager.SetRFIDBlockStatus(rfid);

                // Customer data is reloaded after the save so the app-wide card list shows the new
                // status.
                var customerData = await App.RunTaskWithDelay(App.DataManager.GetCustomerData(), Navigation);

                App.CustomerData = customerData;

                App.RFIDs = customerData.RFIDs;

                if (rfid.Blocked.Value)
                {
                    LanreDex.Helpers.Toast.ToastShort(Navigation, MenuResource.BlockPnc);
                }
                else
                {
                    LanreDex.Helpers.Toast.ToastShort(Navigation,MenuResource.UnblockPnc);
                }
            }
            
        }
    }
}
