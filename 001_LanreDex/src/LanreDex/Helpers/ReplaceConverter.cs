/*
 * Display-text helpers: port type names mapped to short labels, a binding converter that turns
 * spaces and hyphens into underscores, and currency codes translated into the app's stored
 * language.
 */
using Norrivio.Chargers.BackendCommon;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanreDex.Helpers
{
    public class ReplaceConverter : IValueConverter
    {
        public static string GetTranslationPortType(string portType)
        {
            string ret = string.Empty;

            // Compares against enum names. "CCS" becomes "CCS2", the two combined types get
            // slash-separated labels, and any other name passes through unchanged.
            if (portType == PortTypeEnum.CCS.ToString())
            {
                ret = portType + "2";
            }
            else if (portType == PortTypeEnum.J1772AndType2.ToString())
            {
                ret = "J17172/T2";
            }
            else if (portType == PortTypeEnum.CHAdeMO_GB_T.ToString())
            {
                ret = "CHAdeMO/GB/T";
            }

            else
            {
                ret = portType;
            }

            return ret;
        }

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Works in one direction only: "Type 2-AC" becomes "Type_2_AC". ConvertBack throws, so
            // a two-way binding fails when it tries to write back.
            return value.ToString().Replace(' ', '_').Replace('-', '_');
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static string GetCurrencyTranslation(string currency)
        {
            string result = null;

            if (currency == "EUR")
            {
                // The language comes from the "Language" app property and is English when that
                // property is unset.
                result = CurrencyEnum.EUR.GetTranslation((App.GetProperty<LanguageEnum>("Language", LanguageEnum.en)));
            }

            else if (currency == "UAH")
            {
                result = CurrencyEnum.UAH.GetTranslation((App.GetProperty<LanguageEnum>("Language", LanguageEnum.en)));
            }
            else if (currency == "USD")
            {
                result = CurrencyEnum.USD.GetTranslation((App.GetProperty<LanguageEnum>("Language", LanguageEnum.en)));
            }
            else
            {
                // Any unrecognized code, including null, falls back to the UAH translation.
                result = CurrencyEnum.UAH.GetTranslation((App.GetProperty<LanguageEnum>("Language", LanguageEnum.en)));
            }
            return result;
        }
    }
}
