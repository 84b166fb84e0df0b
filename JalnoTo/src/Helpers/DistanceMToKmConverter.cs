/*
 * Shows a distance given in metres as whole kilometres, followed by the Km label.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using JalnoTo.Properties;

namespace JalnoTo.Helpers
{
	public class DistanceMToKmConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{

			int distance = value is int ? (int)value : 0;

			// Integer division runs before the conversion to double, so 12,500 m gives 12 and 999
			// m gives 0.
			double km = distance / 1000;

			return km.ToString("N0") + Resources.Space + Resources.Km;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value.ToString().Length >= 28 ? value.ToString().Substring(0, 28) : value;
		}
	}
}
