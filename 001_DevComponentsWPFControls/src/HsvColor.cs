/*
 * Converts between a WPF color and hue, saturation and value: FromRgb scales the channels to 0-1
 * and takes the hue sector from the largest channel, and ToRgb rebuilds the channels from the
 * chroma, the sector and the offset m, keeping alpha unchanged.
 */
using System;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// A color as hue (0-360), saturation and value (0-1), with the alpha of the color it came from.
    /// </summary>
    public struct HsvColor
    {
        public double H;
        public double S;
        public double V;
        public byte A;

        public static HsvColor FromRgb(Color color)
        {
            double r = color.R / 255d, g = color.G / 255d, b = color.B / 255d;
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            double delta = max - min;

            HsvColor hsv = new HsvColor { V = max, S = max == 0 ? 0 : delta / max, A = color.A };
            if (delta == 0)
                hsv.H = 0;
            else if (max == r)
                hsv.H = 60 * (((g - b) / delta) % 6);
            else if (max == g)
                hsv.H = 60 * ((b - r) / delta + 2);
            else
                hsv.H = 60 * ((r - g) / delta + 4);
            // The % keeps the sign of a negative ratio, so the hue is lifted: magenta (1,0,1)
            // gives 60 * -1 = -60, then 300.
            if (hsv.H < 0)
                hsv.H += 360;
            return hsv;
        }

        public Color ToRgb()
        {
            double c = V * S;
            // h is the sector in [0,6) for a hue of 0 or more: 300 gives 5, so the default case
            // sets red and blue.
            double h = (H % 360) / 60;
            double x = c * (1 - Math.Abs(h % 2 - 1));
            double r = 0, g = 0, b = 0;
            switch ((int)h)
            {
                case 0: r = c; g = x; break;
                case 1: r = x; g = c; break;
                case 2: g = c; b = x; break;
                case 3: g = x; b = c; break;
                case 4: r = x; b = c; break;
                default: r = c; b = x; break;
            }
            double m = V - c;
            return Color.FromArgb(A, (byte)Math.Round((r + m) * 255), (byte)Math.Round((g + m) * 255), (byte)Math.Round((b + m) * 255));
        }
    }
}
