/*
 * A XAML content view compiled at build time, which builds its visual tree in the constructor and
 * exposes the assembly that defines App.
 */
using System.CodeDom.Compiler;
using System.Reflection;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogoView : ContentView
    {
        public LogoView()
        {
            // Builds the controls from the compiled XAML, and the constructor that takes a
            // parameter also reaches this step through this().
            InitializeComponent();
        }

        public LogoView(
            string logoAdaptiveSource = null) : this()
        {
        }

        /// <summary>
        /// Recomputed on each read and returns the assembly that contains App.
        /// </summary>
        public Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

        public void SetIsVisible(bool visible)
        {

        }

    }
}
