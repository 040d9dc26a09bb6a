using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Turns an enum property into the picker values the default enum editor style lists: one per enum value, named by
    /// the EnumEditorDescriptor's display names (by position, as its value converter does) or else by the value's
    /// name. Ticking a value sets the property: that value alone, or for a [Flags] enum the value's bits added to or
    /// taken from the current ones (the zero value clears them all). The ticks follow the property's value.
    /// </summary>
    public class EnumValuesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            PropertyGridProperty property = value as PropertyGridProperty;
            Type type = property == null || property.PropertyType == null ? null : Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (type == null || !type.IsEnum)
                return null;
            bool flags = type.IsDefined(typeof(FlagsAttribute), false);
            EnumEditorDescriptor descriptor = property.EditorDescriptor as EnumEditorDescriptor;
            List<EnumPickerValue> values = new List<EnumPickerValue>();
            foreach (object enumValue in Enum.GetValues(type))
            {
                string displayName = descriptor != null && values.Count < descriptor.DisplayNames.Count ? descriptor.DisplayNames[values.Count] as string : null;
                values.Add(new EnumPickerValue() { Value = System.Convert.ToInt32(enumValue), DisplayName = displayName ?? enumValue.ToString() });
            }
            bool updating = false;
            Action select = () =>
            {
                int current = property.Value == null ? 0 : System.Convert.ToInt32(property.Value);
                updating = true;
                foreach (EnumPickerValue item in values)
                    item.IsSelected = flags ? (item.Value == 0 ? current == 0 : (current & item.Value) == item.Value) : item.Value == current;
                updating = false;
            };
            foreach (EnumPickerValue item in values)
            {
                EnumPickerValue picked = item;
                picked.PropertyChanged += (s, e) =>
                {
                    if (updating)
                        return;
                    int current = property.Value == null ? 0 : System.Convert.ToInt32(property.Value);
                    if (!flags)
                        current = picked.IsSelected ? picked.Value : current;
                    else if (picked.IsSelected)
                        current = picked.Value == 0 ? 0 : current | picked.Value;
                    else
                        current &= ~picked.Value;
                    property.Value = Enum.ToObject(type, current);
                    select();
                };
            }
            property.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Value")
                    select();
            };
            select();
            return values;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
