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
