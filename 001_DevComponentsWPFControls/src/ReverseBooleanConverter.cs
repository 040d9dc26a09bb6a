/*
 * Negates a boolean in both directions, so a two-way binding stores the opposite of what the
 * target shows.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    public class ReverseBooleanConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws for null or non-boolean values.
            return !((bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !((bool)value);
        }

        #endregion
    }
}
