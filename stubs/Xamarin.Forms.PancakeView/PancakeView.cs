// Stand-in for the Xamarin.Forms.PancakeView package (not served by NuGet here): only the members LanreDex calls.
using System;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.PancakeView
{
    /// <summary>A ContentView with rounded corners and a shadow; nothing is drawn headless.</summary>
    public class PancakeView : ContentView
    {
        public static readonly BindableProperty ShadowProperty =
            BindableProperty.Create(nameof(Shadow), typeof(DropShadow), typeof(PancakeView), null);

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(PancakeView), default(CornerRadius));

        public DropShadow Shadow
        {
            get { return (DropShadow)GetValue(ShadowProperty); }
            set { SetValue(ShadowProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }

    /// <summary>
    /// A plain class with auto-properties, so changing a value after the shadow is set notifies no
    /// binding. The library's DropShadow is a BindableObject.
    /// </summary>
    public class DropShadow
    {
        public Color Color { get; set; } = Color.Black;

        public Point Offset { get; set; }

        public float Opacity { get; set; } = 1f;

        public float BlurRadius { get; set; }
    }

    /// <summary>XAML's {ShadowMarkup ...}: makes a DropShadow.</summary>
    public class ShadowMarkupExtension : BindableObject, IMarkupExtension<DropShadow>
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(ShadowMarkupExtension), Color.Black);

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public Point Offset { get; set; }

        public float Opacity { get; set; } = 1f;

        public float BlurRadius { get; set; }

        public DropShadow ProvideValue(IServiceProvider serviceProvider)
        {
            return new DropShadow { Color = Color, Offset = Offset, Opacity = Opacity, BlurRadius = BlurRadius };
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
