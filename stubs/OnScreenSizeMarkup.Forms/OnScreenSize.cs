// Stand-in for the OnScreenSizeMarkup.Forms package (not served by NuGet here): only the members LanreDex calls.
using System;
using System.Globalization;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OnScreenSizeMarkup.Forms
{
    /// <summary>
    /// Picks a value by screen size. The headless screen counts as the default size, then
    /// Medium, then whichever value is set; the value comes back as the target property's type
    /// (a double when there is no target).
    /// </summary>
    public class OnScreenSize : IMarkupExtension
    {
        public object ExtraSmall { get; set; }

        public object Small { get; set; }

        public object DefaultSize { get; set; }

        public object Medium { get; set; }

        public object Large { get; set; }

        public object ExtraLarge { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var value = DefaultSize ?? Medium ?? Small ?? Large ?? ExtraSmall ?? ExtraLarge;
            var type = typeof(double);
            var target = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (target?.TargetProperty is BindableProperty property)
            {
                type = property.ReturnType;
            }
            else if (target?.TargetProperty is PropertyInfo info)
            {
                type = info.PropertyType;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value.ToString());
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
