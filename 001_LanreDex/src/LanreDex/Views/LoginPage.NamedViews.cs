/*
 * Declares the login page's named views as fields, so the page's other parts can reach its
 * entries, buttons, picker and logos once InitializeComponent has built and assigned them.
 */
using FFImageLoading.Svg.Forms;
using LanreDex.Helpers;
using Xamarin.Forms;

namespace LanreDex.Views
{
    /// <summary>
    /// The named views that LoginPage.Layout's InitializeComponent builds.
    /// </summary>
    public partial class LoginPage
    {
        /// <summary>
        /// Typed as ContentCommonPage, the base of the refreshable pages, and not as LoginPage.
        /// </summary>
        ContentCommonPage This;
        Grid MainGrid;
        Grid LogoImage;
        SvgCachedImage LogoSvg;
        SvgCachedImage LogoSvgGreen;
        Label LabelLogin;
        CustomEntry EntryLogin;
        Label LabelPass;
        CustomEntry EntryPassword;
        ShowPasswordTriggerAction ShowPasswordActualTrigger;
        Label LabelRestorePass;
        CustomPicker LanguagePicker;
        SvgCachedImage arrowDownDark;
        RoundedButton ButtonLogin;
        RoundedButton ButtonGuest;
        Label LabelCheckIn;
        Label LabelVersionApp;
    }
}
