/*
 * StackLayout that holds gradient start and end colors as plain, non-bindable properties.
 */
using Xamarin.Forms;
namespace LanreDex.Helpers
{
    public class GradientStack : StackLayout
    {
        public Color StartColor { get; set; }

        public Color EndColor { get; set; }
    }
}
