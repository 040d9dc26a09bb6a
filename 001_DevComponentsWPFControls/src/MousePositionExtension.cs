using System.Runtime.InteropServices;
using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Reads the cursor position from the system. During a drag WPF's own mouse position is not
    /// updated, so this is the position to use there.
    /// </summary>
    public static class MousePositionExtension
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT point);

        /// <summary>
        /// Gets the cursor position relative to the element.
        /// </summary>
        public static Point TrueCursorPosition(this UIElement element)
        {
            POINT point;
            GetCursorPos(out point);
            return element.PointFromScreen(new Point(point.X, point.Y));
        }
    }
}
