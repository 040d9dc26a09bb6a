/*
 * Value converter that rotates a Color's hue by the number of degrees in the converter parameter
 * string, converting through HSV and back. Values that are not a Color, and parameters that do not
 * parse as a double, are returned unchanged.
 */
namespace DevComponents.WPF.Controls
{
    using System;
    using System.Windows.Data;
    using System.Windows.Media;

    public class HueOffsetColorConverter: IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double offset;
            if(!double.TryParse(parameter as string,out offset))
                return value;

            if(value is System.Windows.Media.Color)
            {
                Color color=(Color)value;
                HsvColor hsv=HsvColor.FromRgb(color);
                hsv.H=hsv.H+offset;
                // Wraps once: H 350 with offset 30 gives 380, then 20. A single correction keeps H
                // within range only for offsets between -360 and 360.
                if(hsv.H>360)
                    hsv.H=hsv.H-360;
                else if(hsv.H<0)
                    hsv.H=360+hsv.H;

                return hsv.ToRgb();
            }
            return value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
