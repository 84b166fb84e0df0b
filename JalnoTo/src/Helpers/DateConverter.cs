/*
 * Formats a date as day and month for display.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalnoTo.Helpers
{
    public class DateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-DateTime value becomes DateTime's default and shows as 01/01. For
            // example, 5 March shows as 05/03.
            var date = value as DateTime? ?? default(DateTime);

            return date.ToString("dd/MM");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            var date = value as DateTime? ?? default(DateTime);
            return date.ToString("dd/MM");
        }
    }
}
