/*
 * Turns a Thickness into one of its four side values for bindings that need a single double. A
 * string ConverterParameter picks the side, and the conversion only works one way.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace DevComponents.WPF.Controls
{
    // Converts the Thickness value returned by the Thickness property to the scalar values. 
    public class ThicknessToDoubleConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed Thickness, and any other value, null included, makes this
            // cast throw.
            Thickness t = (Thickness)value;
            string mode = parameter as String;
            if (mode != null)
            {
                // The match is case-sensitive, so for Thickness(1,2,3,4) "Top" returns 2.
                switch (mode)
                {
                    case "Left":
                        return t.Left;

                    case "Top":
                        return t.Top;

                    case "Right":
                        return t.Right;

                    case "Bottom":
                        return t.Bottom;

                    default:
                        break;
                }
            }

            // A missing, non-string or unrecognized parameter falls back to Left, so "top" on
            // Thickness(1,2,3,4) returns 1.
            return t.Left;
        }
        #region IValueConverter Members

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back always throws, so bindings using this converter must be one-way.
            throw new NotImplementedException();
        }

        #endregion
    }
}
