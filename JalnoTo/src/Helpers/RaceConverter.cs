/*
 * Shortens race names for phone layouts.
 */
using System;
using System.Globalization;
using JalnoTo.Properties;
using Xamarin.Forms;

namespace JalnoTo.Helpers
{
    public class RaceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
                return "";

            // On phones only, names of 25 or more characters become their first 22 characters in
            // upper case plus SPoints, so a 30-character name keeps 22. Shorter names, and names
            // on other idioms, are returned unchanged and not upper-cased.
            if (Device.Idiom == TargetIdiom.Phone)
                if (value.ToString().Length >= 25)
                    return value.ToString().Substring(0, 22).ToUpper() + Resources.SPoints;

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString().Length >= 28 ? value.ToString().Substring(0, 28) : value;
        }
    }
}
