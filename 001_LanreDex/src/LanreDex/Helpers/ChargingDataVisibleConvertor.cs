/*
 * Visibility converter: null, or a value whose ToString is empty, gives false and anything else
 * gives true, so whitespace or "0" still shows. ConvertBack ignores its input and returns true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
namespace LanreDex.Helpers
{
    public class ChargingDataVisibleConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (value == null || value.ToString().Equals(string.Empty))
            {
                return false;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return true;
        }
    }
}
