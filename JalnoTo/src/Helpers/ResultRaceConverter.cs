/*
 * Shortens result race names on phones, like RaceConverter but with a longer limit and without
 * upper-casing.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using JalnoTo.Properties;

namespace JalnoTo.Helpers
{
	public class ResultRaceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null || string.IsNullOrEmpty (value.ToString ()))
				return "";

			// Names of 35 or more characters become their first 32 plus SPoints; names of 33 or 34
			// characters stay whole.
			if (Device.Idiom == TargetIdiom.Phone)
				if (value.ToString ().Length >= 35)
					return value.ToString ().Substring (0, 32) + Resources.SPoints;

			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value.ToString().Length >= 28 ? value.ToString().Substring(0, 28) : value;
		}
	}
}
