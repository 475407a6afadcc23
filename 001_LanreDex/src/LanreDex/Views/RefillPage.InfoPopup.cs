/*
 * Shows an InfoCharge popup over the refill page when its animation view is clicked.
 */
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;

namespace LanreDex.Views
{
    public partial class RefillPage : ContentCommonPage
    {
        private async void AnimationView_OnClick(object sender, EventArgs e)
        {
            // The popup always gets the same fixed arguments, and the trailing true asks the popup
            // library to animate it in.
            await Navigation.PushPopupAsync(new InfoCharge(ChargingMode.Kilowatt, false, RfidType.Undefined, true), true);
        }
    }
}
