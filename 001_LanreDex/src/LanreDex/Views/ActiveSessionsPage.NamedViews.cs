using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace LanreDex.Views
{
    /// <summary>
    /// The named views that ActiveSessionsPage.xaml.cs's InitializeComponent builds.
    /// </summary>
    public partial class ActiveSessionsPage
    {
        ContentCommonPage This;
        ListView ListViewActiveSessions;
        Label LabelNoActiveSessions;
        Grid MenuGrid;
        SvgCachedImage MenuIcon;
        Label LabelActiveSessions;
    }
}
