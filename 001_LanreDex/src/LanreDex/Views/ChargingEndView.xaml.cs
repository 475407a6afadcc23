/*
 * Builds the content of a data template: each time the template is used, a new page is created and
 * returns a centered vertical stack of two labels bound to the item's Name and Text. The first
 * label's font size comes from a screen-size markup extension called in code through a small
 * service provider. The second label's style is looked up in the page's resources first, then in
 * the application's.
 */
using System;
using OnScreenSizeMarkup.Forms;
using LanreDex.Helpers;
using LanreDex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChargingEndView : ContentPage
    {
        /// <summary>
        /// The value-and-caption circle (a CircleData item) as a DataTemplate, for
        /// ChargingProcessView's DataTypeCarousel.
        /// </summary>
        public static DataTemplate PercentTemplate => new DataTemplate(() => new ChargingEndView().LoadPercentTemplate());

        private object LoadPercentTemplate()
        {
            var layout = new StackLayout
            {
                Spacing = 0d,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            var labelPercent = new Label { StyleId = "LabelPercent" };
            var labelPercentSign = new Label { StyleId = "LabelPercentSign" };

            // Attaching a name scope to the layout and registering both labels under their StyleId
            // values lets name lookups that start at the layout find them, as they would in XAML.
            var nameScope = new NameScope();
            NameScope.SetNameScope(layout, nameScope);
            ((INameScope)nameScope).RegisterName("LabelPercent", labelPercent);
            ((INameScope)nameScope).RegisterName("LabelPercentSign", labelPercentSign);

            labelPercent.SetBinding(Label.TextProperty, new Binding("Name"));
            labelPercent.HorizontalOptions = LayoutOptions.Center;
            // A dynamic resource, unlike a one-time lookup, lets the text color follow later
            // changes to the "mainTextColor" resource.
            labelPercent.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            labelPercent.FontAttributes = FontAttributes.Bold;
            labelPercent.VerticalOptions = LayoutOptions.Center;
            var percentSize = new OnScreenSize
            {
                ExtraSmall = "30",
                Small = "30",
                DefaultSize = "40",
                Medium = "30",
                Large = "44",
                ExtraLarge = "44"
            };
            // The extension gets a provider that names this label and its FontSize property, so it
            // can work out a size for that target. The result is cast to double, so it must return
            // a number here.
            labelPercent.FontSize = (double)((IMarkupExtension)percentSize).ProvideValue(
                new PropertyTarget(labelPercent, Label.FontSizeProperty));
            layout.Children.Add(labelPercent);

            labelPercentSign.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            labelPercentSign.SetBinding(Label.TextProperty, new Binding("Text"));
            labelPercentSign.HorizontalOptions = LayoutOptions.Center;
            labelPercentSign.VerticalOptions = LayoutOptions.Center;
            // Only iOS and Android get the fixed 17-point size; other platforms keep the label's
            // default size.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                labelPercentSign.FontSize = 17d;
            }
            // If the key is missing or the value is not a Style, "as" gives null and the label has
            // no style.
            labelPercentSign.Style = FindStaticResource("NormalLabelStyle") as Style;
            layout.Children.Add(labelPercentSign);

            return layout;
        }

        /// <summary>
        /// Page resources are checked before application resources, so a page entry overrides an
        /// application entry with the same key. The method returns null if neither has the key.
        /// </summary>
        private object FindStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        private sealed class PropertyTarget : IServiceProvider, IProvideValueTarget
        {
            public PropertyTarget(object targetObject, BindableProperty targetProperty)
            {
                TargetObject = targetObject;
                TargetProperty = targetProperty;
            }

            public object TargetObject { get; }

            public object TargetProperty { get; }

            /// <summary>
            /// Only IProvideValueTarget is answered; every other service type gets null.
            /// </summary>
            public object GetService(Type serviceType)
            {
                return serviceType == typeof(IProvideValueTarget) ? this : null;
            }
        }
    }
}
