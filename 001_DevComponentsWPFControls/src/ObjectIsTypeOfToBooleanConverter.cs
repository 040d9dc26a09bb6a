/*
 * Converts a value to true only when its exact runtime type equals the type given as the converter
 * parameter; a null value or null parameter gives false.
 */
using System;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
    public class ObjectIsTypeOfToBooleanConverter:IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;

            // A parameter that is not a Type stands for its own runtime type, e.g. a string
            // parameter tests for string, and subclasses never match.
            var type = parameter as Type;
            if (type == null && parameter != null)
                type = parameter.GetType();

            if (type == null)
                return false;

            return value.GetType() == type;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
