// Stand-in for the Rg.Plugins.Popup package (not served by NuGet here): only the members LanreDex calls.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get { return (bool)GetValue(CloseWhenBackgroundIsClickedProperty); }
            set { SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        }

        /// <summary>
        /// False lets back close the popup; a popup has no navigation stack of its own.
        /// </summary>
        protected override bool OnBackButtonPressed() => false;
    }
}

// Namespaces the app imports without using anything from them.
namespace Rg.Plugins.Popup.Contracts
{
    internal static class Unused
    {
    }
}

namespace Rg.Plugins.Popup.Events
{
    internal static class Unused
    {
    }
}

namespace Rg.Plugins.Popup.Navigation
{
    internal static class Unused
    {
    }
}
