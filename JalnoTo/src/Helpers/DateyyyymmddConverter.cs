using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalnoTo.Helpers
{
	/// <summary>
	/// Turns a yyyymmdd string into dd/MM/yyyy, e.g. "20150315" becomes "15/03/2015".
	/// </summary>
	public class DateyyyymmddConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            // Null or empty input gives an empty string. Other values must have at least eight
            // digits. Otherwise Substring or int.Parse throws, and an impossible date makes the
            // DateTime constructor throw.
            if (!string.IsNullOrEmpty(value?.ToString()))
            {
                var ano = int.Parse(value.ToString().Substring(0, 4));
                var mes = int.Parse(value.ToString().Substring(4, 2));
                var dia = int.Parse(value.ToString().Substring(6, 2));

                var date = new DateTime(ano, mes, dia);

                return date.ToString("dd/MM/yyyy");
            }
            else
            {
                return "";
            }
		}

		/// <summary>
		/// Does the same conversion as Convert, with the same input rules, but without the empty
		/// check.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{

			var ano = int.Parse (value.ToString ().Substring (0, 4));
			var mes = int.Parse (value.ToString ().Substring (4, 2));
			var dia = int.Parse (value.ToString ().Substring (6, 2));

			var date = new DateTime (ano,mes,dia);

			return date.ToString ("dd/MM/yyyy");
		}
	}
}
