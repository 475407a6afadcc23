/*
 * Shows a station's details with localized captions and turns taps on the website, phone and map
 * cells into URIs opened by the platform. Each tap handler reads the station from the view's
 * BindingContext, so a Station must be bound before any cell is tapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reflection;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OtherStationInfoView : ContentView
    {
        public OtherStationInfoView()
        {
            InitializeComponent();
            // Runs after InitializeComponent, because the named labels are only created there.
            SetStaticLabels();
        }

        public System.Reflection.Assembly SvgAssembly
        {
            get
            {
                // Gives the assembly that defines App.
                return typeof(App).GetTypeInfo().Assembly;
            }
        }

        public void SetStaticLabels()
        {
            LabelRoute.Text = Res.MapResource.Route;

            LabelPhone.Text = Res.PersonalDataResource.Phone;

            LabelWebSite.Text = Res.MapResource.WebSite;
        }

        void CellWebSite_Tapped(object sender, EventArgs e)
        {
            var StationInfo = (LanreDex.Models.Station)BindingContext;

            // Without a web address the tap does nothing, since a Uri cannot be built from null.
            if (StationInfo.Web != null)
                Device.OpenUri(new Uri(StationInfo.Web));
        }

        void CellPhone_Tapped(object sender, EventArgs e)
        {
            // Dialing happens only on Android; on other platforms the tap does nothing.
            if (Device.RuntimePlatform == Device.Android)
            {
                var StationInfo = (LanreDex.Models.Station)BindingContext;

                Device.OpenUri(new Uri($"tel:{StationInfo.Phones}"));
            }
        }

        void CellGoogleMap_Tapped(object sender, EventArgs e)
        {
            var StationInfo = (LanreDex.Models.Station)BindingContext;

            Device.OpenUri(new Uri(StationInfo.MapUrl));
        }
    }
}
