// Stand-in for the Sharpnado.Shadows package (not served by NuGet here): only the members LanreDex calls.
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sharpnado.Shades
{
    /// <summary>Holds its content and the shades drawn behind it; nothing is drawn headless.</summary>
    public class Shadows : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Shadows), 0);

        public static readonly BindableProperty ShadesProperty =
            BindableProperty.Create(nameof(Shades), typeof(IEnumerable<Shade>), typeof(Shadows), Array.Empty<Shade>(),
                propertyChanged: OnShadesChanged);

        public int CornerRadius
        {
            get { return (int)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public IEnumerable<Shade> Shades
        {
            get { return (IEnumerable<Shade>)GetValue(ShadesProperty); }
            set { SetValue(ShadesProperty, value); }
        }

        private static void OnShadesChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Each shade hangs under its Shadows, so its DynamicResource colours resolve.
            foreach (var shade in (IEnumerable<Shade>)oldValue ?? Array.Empty<Shade>())
            {
                if (shade.Parent == bindable)
                {
                    shade.Parent = null;
                }
            }
            foreach (var shade in (IEnumerable<Shade>)newValue ?? Array.Empty<Shade>())
            {
                shade.Parent = (Element)bindable;
            }
        }
    }

    public class Shade : Element
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(Shade), Color.Black);

        public static readonly BindableProperty BlurRadiusProperty =
            BindableProperty.Create(nameof(BlurRadius), typeof(double), typeof(Shade), 0d);

        public static readonly BindableProperty OpacityProperty =
            BindableProperty.Create(nameof(Opacity), typeof(double), typeof(Shade), 1d);

        public static readonly BindableProperty OffsetProperty =
            BindableProperty.Create(nameof(Offset), typeof(Point), typeof(Shade), Point.Zero);

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public double BlurRadius
        {
            get { return (double)GetValue(BlurRadiusProperty); }
            set { SetValue(BlurRadiusProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public Point Offset
        {
            get { return (Point)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }
    }

    /// <summary>XAML's way to give Shadows.Shades a fixed list.</summary>
    [ContentProperty(nameof(Shades))]
    public class ImmutableShades : IMarkupExtension<IReadOnlyCollection<Shade>>
    {
        public List<Shade> Shades { get; } = new List<Shade>();

        public IReadOnlyCollection<Shade> ProvideValue(IServiceProvider serviceProvider)
        {
            return Shades.AsReadOnly();
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
