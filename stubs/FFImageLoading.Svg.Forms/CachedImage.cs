// Stand-in for the FFImageLoading.Forms package (not served by NuGet here): only the members LanreDex calls.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        /// <summary>
        /// Also takes a string (as a DynamicResource or binding gives it), turned into an
        /// ImageSource as XAML does. Declared as object so that Xamarin.Forms does not first turn
        /// "resource://" strings into a UriImageSource.
        /// </summary>
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(object), typeof(CachedImage), null, coerceValue: CoerceSource);

        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        public static readonly BindableProperty CacheDurationProperty =
            BindableProperty.Create(nameof(CacheDuration), typeof(TimeSpan?), typeof(CachedImage), null);

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Aspect Aspect
        {
            get { return (Aspect)GetValue(AspectProperty); }
            set { SetValue(AspectProperty, value); }
        }

        public TimeSpan? CacheDuration
        {
            get { return (TimeSpan?)GetValue(CacheDurationProperty); }
            set { SetValue(CacheDurationProperty, value); }
        }

        private static object CoerceSource(BindableObject bindable, object value)
        {
            var text = value as string;
            if (text != null)
            {
                return new ImageSourceConverter().ConvertFromInvariantString(text);
            }
            return value as ImageSource;
        }
    }
}
