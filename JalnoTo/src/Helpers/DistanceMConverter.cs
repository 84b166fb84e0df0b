/*
 * Shows a distance in metres between the BarSpaced prefix and the M suffix.
 */
using System;
using System.Globalization;
using JalnoTo.Properties;
using Xamarin.Forms;

namespace JalnoTo.Helpers
{
	public class DistanceMConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{

			// Non-int input shows as 0. N0 adds group separators, so 12500 gives 12,500 under
			// en-US.
			int distance = value is int ? (int)value : 0;
		
			return Resources.BarSpaced + distance.ToString("N0") + Resources.M;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value.ToString().Length >= 28 ? value.ToString().Substring(0, 28) : value;
		}
	}
}
