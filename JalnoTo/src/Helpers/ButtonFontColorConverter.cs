/*
 * Picks a year button's text colour to match ButtonColorConverter: white on the selected year, and
 * otherwise black on iOS and Android and white on Windows Phone.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalnoTo.Helpers
{
	public class ButtonFontColorConverter : IValueConverter
	{
		private readonly int _year;
		/// <summary>
		///   Recalcula el color de la fonto del botón según el año
		/// </summary>
		public ButtonFontColorConverter(int year)
		{
			_year = year;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return _year == (int)value ? Color.White : Device.OnPlatform (Color.Black ,Color.Black, Color.White  );
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Returns a colour just as Convert does rather than a year, so the mapping only runs
			// one way.
			return _year == (int)value ? Color.White : Device.OnPlatform (Color.Black ,Color.Black, Color.White  );
		}


	}
}
