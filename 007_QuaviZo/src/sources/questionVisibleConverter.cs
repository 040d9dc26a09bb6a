/*
 * Maps an int code to a Visibility for a binding, with the converter parameter picking one of
 * eight slots. The code is split into a low nibble (va & 0x0F) and the rest (va / 16). Slots 0 to
 * 3 need the rest to be zero, slots 4 to 7 need it to be non-zero, and within each group the slots
 * match nibbles 2, 3, 4 and 5 in order. Every other combination collapses.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace QuaviZo.sources {
    public class questionVisibleConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // The bound value must be a boxed int, since this cast runs before either try block.
            int va = (int)value;
            int val = 0;
            try {
                // A missing or non-numeric parameter leaves val at 0, so the element behaves as
                // slot 0.
                val = int.Parse(parameter as string);
            } catch { }
            try {
                switch (val) {
                    case 0:
                        // Example: va = 4 gives 4 / 16 = 0 and nibble 4, so only parameter 2 shows
                        // it.
                        if ((va / 16) != 0) {
                            return Visibility.Collapsed;
                        }
                        int v = va & 0x0F;
                        if (v == 2) return Visibility.Visible;
                        break;
                    case 1:
                        if ((va / 16) != 0) {
                            return Visibility.Collapsed;
                        }
                        int v2 = va & 0x0F;
                        if (v2 == 3) return Visibility.Visible;
                        break;
                    case 2:
                        if ((va / 16) != 0) {
                            return Visibility.Collapsed;
                        }
                        int v3 = va & 0x0F;
                        if (v3 == 4) return Visibility.Visible;
                        break;
                    case 3:
                        if ((va / 16) != 0) {
                            return Visibility.Collapsed;
                        }
                        int v4 = va & 0x0F;
                        if (v4 == 5) return Visibility.Visible;
                        break;
                    case 4:
                        if ((va / 16) != 0) {
                            // Example: va = 0x13 (19) gives 19 / 16 = 1 and nibble 3, so parameter
                            // 5 shows it while parameter 1 collapses it.
                            int v5 = va & 0x0F;
                            if (v5 == 2) return Visibility.Visible;
                        } else {
                            return Visibility.Collapsed;
                        }
                        break;
                    case 5:
                        if ((va / 16) != 0) {
                            int v6 = va & 0x0F;
                            if (v6 == 3) return Visibility.Visible;
                        } else {
                            return Visibility.Collapsed;
                        }
                        break;
                    case 6:
                        if ((va / 16) != 0) {
                            int v7 = va & 0x0F;
                            if (v7 == 4) return Visibility.Visible;
                        } else {
                            return Visibility.Collapsed;
                        }
                        break;
                    case 7:
                        if ((va / 16) != 0) {
                            int v8 = va & 0x0F;
                            if (v8 == 5) return Visibility.Visible;
                        } else {
                            return Visibility.Collapsed;
                        }
                        break;

                }
            } catch { }
            // Reached for parameters outside 0 to 7 and for any nibble that does not match the
            // slot.
            return Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Only one-way conversion is supported, and converting back always throws.
            throw new NotImplementedException();
        }
    }
}
