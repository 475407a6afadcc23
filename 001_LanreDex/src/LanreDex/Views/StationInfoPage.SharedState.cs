using System.Collections.Generic;
using System.Threading;
using Norrivio.Chargers.BackendCommon;
using LanreDex.Helpers;
using Xamarin.Forms;

namespace LanreDex.Views
{
    /// <summary>
    /// The constructor, state and port buttons that the rest of StationInfoPage uses.
    /// </summary>
    public partial class StationInfoPage
    {
        /// <summary>
        /// The port tapped on the map card or a station row, preselected by OnAppearing.
        /// </summary>
        public static PortData PortDataOnClick { get; set; }

        Models.Station station;
        int selectedPortIndex = -1;
        int countImg;
        CancellationTokenSource updateNativeDataCancelSource;
        bool isFavoriteButtonClicked;
        // The photo viewer's images; the backend sends no station photos.
        List<Image> StationImages = new List<Image>();

        public StationInfoPage(bool isShowPaymentType = false, Models.Station station = null) : this()
        {
            this.station = station;
            BindingContext = station;
        }

        void InitComponents() => InitializeComponent();

        Button CreatePortButton(PortData port, string portType, int number, double width)
        {
            var button = new Button { BindingContext = port, Text = $"{number} {ReplaceConverter.GetTranslationPortType(portType)}", HorizontalOptions = LayoutOptions.FillAndExpand };
            button.Clicked += (s, e) => ClickOperation(e, port);
            return button;
        }
    }
}
