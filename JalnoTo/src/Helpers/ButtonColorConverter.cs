/*
 * Colours a year button. It uses the accent colour when the bound year equals the year given to
 * the constructor, and otherwise gray on iOS and Android and black on Windows Phone.
 */
using System;
using System.Globalization;
using JalnoTo.Helpers.Styles;
using Xamarin.Forms;

namespace JalnoTo.Helpers
{
    public class ButtonColorConverter : IValueConverter
    {
        private readonly int _year;
        /// <summary>
        ///   Recalcula el color del botón según el año
        /// </summary>
        public ButtonColorConverter(int year)
        {
            _year = year;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed int; anything else, null included, makes the cast
            // throw.
            return _year == (int)value ? PrinotorBaseColors.Accent : Device.OnPlatform(Color.Gray, Color.Gray, Color.Black);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _year == (int)value ? PrinotorBaseColors.Accent : Device.OnPlatform(Color.Gray, Color.Gray, Color.Black);
        }
    }
}
