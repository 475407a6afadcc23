// Stand-in for the BadgeView plugin (its BadgeView class is not in the repo and not served by NuGet):
// only the members LanreDex uses. It is compiled into LanreDex because the XAML names
// clr-namespace:BadgeView.Shared without an assembly.
using Xamarin.Forms;

namespace BadgeView.Shared
{
    public class BadgeView : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(BadgeView), string.Empty);
        public static readonly BindableProperty BadgeColorProperty = BindableProperty.Create(nameof(BadgeColor), typeof(Color), typeof(BadgeView), Color.Red);

        public BadgeView()
        {
            var label = new Label { FontSize = 10, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            var frame = new Frame { Padding = new Thickness(4, 0), CornerRadius = 8, HasShadow = false, Content = label };
            frame.SetBinding(BackgroundColorProperty, new Binding(nameof(BadgeColor), source: this));
            Content = frame;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color BadgeColor
        {
            get => (Color)GetValue(BadgeColorProperty);
            set => SetValue(BadgeColorProperty, value);
        }
    }
}
