namespace DevComponents.WPF.Controls
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Data;
	using System.Windows.Media;

	/// <summary>
	/// This converters serve the purpose of reversing the orientation of a brush.
	/// </summary>
	public class ReverseBrushOrientationValueConverter : IValueConverter
	{
		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Anything other than a LinearGradientBrush, including null, is passed through
			// unchanged.
			object result = ReverseBrush(value as LinearGradientBrush) ?? value;

			return result;
		}

		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>
		/// A converted value. If the method returns null, the valid null value is used.
		/// </returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Swapping X and Y is its own inverse, so converting back uses the same operation as
			// converting.
			object result = ReverseBrush(value as LinearGradientBrush) ?? value;

			return result;
		}

		private static object ReverseBrush(LinearGradientBrush brush)
		{
			if (brush == null)
			{
				return null;
			}

			// The brush is cloned so the source brush is never changed, which would also fail if
			// it were frozen.
			LinearGradientBrush result = brush.Clone();
			// Mirroring each point across the diagonal turns a horizontal gradient into a vertical
			// one. For example, start (0,0) and end (1,0) become (0,0) and (0,1).
			result.StartPoint = new Point(brush.StartPoint.Y, brush.StartPoint.X);
			result.EndPoint = new Point(brush.EndPoint.Y, brush.EndPoint.X);

			return result;
		}
	}
}
