/*
 * Three WPF value converters turn a bound object into display text. The first two read one string
 * property of a JourneeInfo, and the third ignores its input and returns a fixed string. None of
 * them converts back, so they only work in one-way bindings.
 */
using System;
using System.Data.SqlServerCe;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using QuaviZo;
using QuaviZo.sources;

namespace QuaviZo
{
    public class journeeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string id = "";
            // The as cast gives null for a null value or for any other type, so the converter then
            // returns the empty string instead of throwing.
            JourneeInfo st = value as JourneeInfo;
            if (st != null)
            {
                id = st.Jour;
            }
            return id;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A binding that pushes a value back through this converter gets this exception.
            throw new NotSupportedException("Not supported");
        }
    }

    public class journeeConverter1 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string id = "";
            JourneeInfo st = value as JourneeInfo;
            if (st != null)
            {
                id = st.Schedule;
            }
            return id;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Not supported");
        }
    }

    public class journeeConverter2 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value, target type, parameter and culture are all ignored.
            string id = "tutu";
            return id;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Not supported");
        }
    }
}
