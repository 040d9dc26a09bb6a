/*
 * Maps a double to a square Size with that value as both width and height, so 12.5 becomes 12.5 by
 * 12.5. Mapping back keeps only the width, and input of any other type makes the cast throw.
 */
using System;
using System.Globalization;

namespace DevComponents.WPF.Controls
{
    public class DoubleToSizeConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var d = (double) value;
            return new System.Windows.Size(d, d);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = (System.Windows.Size) value;

            return s.Width;
        }

        #endregion //IValueConverter Members

        #endregion //IValueConverter
    }
}
