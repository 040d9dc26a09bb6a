/*
 * Binds radio buttons to a value: checked when the value equals the converter parameter, and
 * checking one writes the parameter back.
 */
using System;
using System.Windows.Data;

namespace QuaviZo.sources
{
	public class RadioButtonCheckedConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value.Equals(parameter);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value.Equals(true) ? parameter : Binding.DoNothing;
		}
	}
}
