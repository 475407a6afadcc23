/*
 * Gives a BoxView a bindable double BadgeCornerRadius, defaulting to 0 and bound one-way, whose
 * wrapper property reads and writes through the bindable property store.
 */
using Xamarin.Forms;

namespace BadgeView.Shared
{
    public class CircleView : BoxView
    {
        public static readonly BindableProperty BadgeCornerRadiusProperty =
               BindableProperty.Create("BadgeCornerRadius",
                   typeof(double),
                   typeof(CircleView),
                   default(double),
                   BindingMode.OneWay);

        public double BadgeCornerRadius
        {
            get { return (double)GetValue(BadgeCornerRadiusProperty); }
            set { SetValue(BadgeCornerRadiusProperty, value); }
        }
    }
}
