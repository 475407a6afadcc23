/*
 * Shows a page for opening a barrier. The open button shows a busy popup for three seconds, closes
 * every popup, then shows a short toast, while the back tap pops the page.
 */
using System;
using System.Reflection;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanreDex.Helpers;
using System.Threading.Tasks;

namespace LanreDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarrierView : ContentPage
    {
        public System.Reflection.Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

        public BarrierView()
		{

			InitializeComponent();
            // Runs after InitializeComponent because the named labels and button exist only once
            // the XAML is loaded.
            SetStaticLabels();
        }

        public void SetStaticLabels()
        {
            LabelTitle.Text = Res.ChargingResource.OpenBarrier;
            ButtonOpenBarrier.Text = Res.ChargingResource.Open;
            ConfirmLabel.Text = Res.ChargingResource.ConfirmBarrierOpening;
        }

        async void ButtonOpenBarrier_Click(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new ActivityIndicatorPopUp());
            await Task.Delay(3000);
            // The true argument animates the closing, and the toast follows only once it
            // completes.
            await Navigation.PopAllPopups(true);
            Toast.ToastShort(Navigation, Res.ChargingResource.BarrierOpened);
        }

        async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            // Taps are ignored whenever App.IsClickDelayed(500) returns true.
            if (App.IsClickDelayed(500))
                return;
            await App.PopAsync();
        }
    }
}
