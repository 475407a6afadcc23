/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML compiled at build time, with
 * handlers for switch toggle events.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Filter
    {
        public Filter()
        {
            // Builds the controls declared in the XAML, so any use of those controls must come
            // after this call.
            InitializeComponent();
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
        }

        private void SwitchFree_Toggled(object sender, ToggledEventArgs e)
        {

        }

        private void SwitchFavorites_Toggled(object sender, ToggledEventArgs e)
        {

        }
    }
}
