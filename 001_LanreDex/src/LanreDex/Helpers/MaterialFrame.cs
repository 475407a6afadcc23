/*
 * Frame with bindable Elevation and ShadowColor values, defaulting to 4.0 and black, both with
 * two-way binding. The CLR properties only wrap GetValue and SetValue, so bindings, styles and
 * code all share one stored value.
 */
using Xamarin.Forms;

namespace LanreDex.Helpers
{
    public class MaterialFrame : Frame
    {
        public static BindableProperty ElevationProperty { get; set; } = BindableProperty.Create(
            "Elevation",
            typeof(double),
            typeof(Button), 4.0, // 4.0 it's a default value for our elevation
            BindingMode.TwoWay);

        public static BindableProperty ShadowColorProperty { get; set; } = BindableProperty.Create(
            "ShadowColor",
            typeof(Color),
            typeof(Frame), Color.FromHex("#000000"),
            BindingMode.TwoWay);

        public double Elevation
        {
            set
            {
                SetValue(ElevationProperty, value);
            }
            get
            {
                return (double)GetValue(ElevationProperty);
            }
        }

        public Color ShadowColor { set { SetValue(ShadowColorProperty, value); } get { return (Color)GetValue(ShadowColorProperty); } }
    }
}
