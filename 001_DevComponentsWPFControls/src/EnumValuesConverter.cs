using System;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Turns an enum type into the list of its values; the default enum editor style lists them.
    /// </summary>
    public class EnumValuesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Type type = value as Type;
            if (type == null)
                return null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsEnum ? Enum.GetValues(type) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
