/*
 * Builds the login page's visual tree from its XAML at runtime, then binds each named element to a
 * field of the same name so the rest of the partial class can reach the logos, entries, picker,
 * labels and buttons.
 */
using Xamarin.Forms;

namespace LanreDex.Views
{
    
    public partial class LoginPage : Xamarin.Forms.ContentCommonPage
    {
        private void __InitComponentRuntime() {
            // Loading the XAML must come first, because every FindByName call below searches the
            // element tree this call creates.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml<LoginPage>(this, typeof(LoginPage));
            // The XAML name "This" is looked up like any other element and typed as
            // ContentCommonPage.
            This = this.FindByName<Xamarin.Forms.ContentCommonPage>("This");
            MainGrid = this.FindByName<Xamarin.Forms.Grid>("MainGrid");
            LogoImage = this.FindByName<Xamarin.Forms.Grid>("LogoImage");
            LogoSvg = this.FindByName<FFImageLoading.Svg.Forms.SvgCachedImage>("LogoSvg");
            LogoSvgGreen = this.FindByName<FFImageLoading.Svg.Forms.SvgCachedImage>("LogoSvgGreen");
            LabelLogin = this.FindByName<Xamarin.Forms.Label>("LabelLogin");
            EntryLogin = this.FindByName<LanreDex.Helpers.CustomEntry>("EntryLogin");
            LabelPass = this.FindByName<Xamarin.Forms.Label>("LabelPass");
            EntryPassword = this.FindByName<LanreDex.Helpers.CustomEntry>("EntryPassword");
            // The trigger action is fetched by name just like the visual controls, so class code
            // can reach this instance directly.
            ShowPasswordActualTrigger = this.FindByName<LanreDex.Helpers.ShowPasswordTriggerAction>("ShowPasswordActualTrigger");
            LabelRestorePass = this.FindByName<Xamarin.Forms.Label>("LabelRestorePass");
            LanguagePicker = this.FindByName<LanreDex.Helpers.CustomPicker>("LanguagePicker");
            arrowDownDark = this.FindByName<FFImageLoading.Svg.Forms.SvgCachedImage>("arrowDownDark");
            ButtonLogin = this.FindByName<LanreDex.Helpers.RoundedButton>("ButtonLogin");
            ButtonGuest = this.FindByName<LanreDex.Helpers.RoundedButton>("ButtonGuest");
            LabelCheckIn = this.FindByName<Xamarin.Forms.Label>("LabelCheckIn");
            LabelVersionApp = this.FindByName<Xamarin.Forms.Label>("LabelVersionApp");
        }
    }
}
