/*
 * Holds three stateless, one-way WPF value converters. The first turns a double into a Thickness
 * on one side or on all sides, picked by a string parameter. The second maps a bool to Visible or
 * Collapsed, reversed by "Inverse". The third turns a 0 to 1 fraction into arc geometry. Each
 * ConvertBack throws NotSupportedException, so bindings that use them must not write back to the
 * source.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Thickness converters that produce a thickness based on thickness
    /// specified as parameter.
    /// </summary>
    public class DoubleToThicknessConverter: IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double; null or any other type makes this cast throw.
            double val = (double)value;
            // A parameter that is not a string becomes null, matches no case, and gets the uniform
            // thickness below.
            switch(parameter as string)
            {
                case "Top":
                    return new Thickness(0, val, 0, 0);
                case "Left":
                    return new Thickness(val, 0, 0, 0);
                case "Right":
                    return new Thickness(0, 0, val, 0);
                case "Bottom":
                    return new Thickness(0, 0, 0, val);
                case "-Top":
                    return new Thickness(0, -val, 0, 0);
                case "-Left":
                    return new Thickness(-val, 0, 0, 0);
                case "-Right":
                    return new Thickness(0, 0, -val, 0);
                case "-Bottom":
                    return new Thickness(0, 0, 0, -val);
                case "-":
                    return new Thickness(-val);
            }
            // Unknown or missing parameters fall through to the same value on all four sides, e.g.
            // 4 gives (4,4,4,4).
            return new Thickness(val);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// Converts boolean value into Visibility value. True is converted to visible and false to collapsed.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string mode = parameter as string;
            // Only the exact, case-sensitive string "Inverse" flips the mapping; any other
            // parameter keeps true as Visible.
            if (mode != "Inverse")
                return (bool)value ? Visibility.Visible : Visibility.Collapsed;

            return (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// Converts a CircularProgressControl's NormalizedValue (0 to 1) into the arc its template draws in Percent mode:
    /// clockwise from the top of a circle of radius 45 around (50,50), in the template's 100 by 100 box.
    /// </summary>
    public class ProgressArcConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double fraction = value is double ? (double)value : 0;
            // Written negated so that NaN, zero and negative fractions all give an empty geometry.
            if (!(fraction > 0))
                return Geometry.Empty;
            // A full circle is returned as an ellipse because an arc whose end point equals its
            // start point draws nothing.
            if (fraction >= 1)
                return new EllipseGeometry(new Point(50, 50), 45, 45);
            double angle = fraction * 2 * Math.PI;
            // The angle runs clockwise from 12 o'clock, so 0.25 gives π/2 and the end point
            // (95,50), and 0.5 gives (50,95).
            Point end = new Point(50 + 45 * Math.Sin(angle), 50 - 45 * Math.Cos(angle));
            // IsLargeArc is set past half a turn so the longer way round is drawn. The figure
            // stays open, so no chord closes it back to (50,5).
            PathFigure figure = new PathFigure(new Point(50, 5), new PathSegment[] { new ArcSegment(end, new Size(45, 45), 0, fraction > 0.5, SweepDirection.Clockwise, true) }, false);
            return new PathGeometry(new[] { figure });
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
