/*
 * Shows a wayfinding point's dx, dy and type in text boxes. Apply writes them back and moves the
 * point's image on its canvas.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The property page of a wayfinding point: its position and kind.
    /// </summary>
    public partial class PropertiesWFNode : CustomPage
    {
        /// <summary>The wayfinding point shown.</summary>
        public pointW sel;

        public PropertiesWFNode(object sender)
        {
            InitializeComponent();
            sel = sender as pointW;
            // The handler is hooked before the null check, so the page registers with App even
            // without a point.
            Loaded += (s, e) => (Application.Current as App).getWMainPage(this, EventArgs.Empty);
            // A sender that is not a pointW leaves the boxes empty, and Apply then does nothing.
            if (sel == null) return;
            dxBox.Text = sel.dx.ToString();
            dyBox.Text = sel.dy.ToString();
            typeBox.Text = sel.type.ToString();
        }

        private void clickApply(object sender, RoutedEventArgs e)
        {
            int x, y, t;
            // Nothing changes unless all three boxes parse as integers. For example, "12.5" in
            // dxBox leaves the point as it was.
            if (sel == null || !int.TryParse(dxBox.Text, out x) || !int.TryParse(dyBox.Text, out y) || !int.TryParse(typeBox.Text, out t)) return;
            sel.dx = x;
            sel.dy = y;
            sel.type = t;
            // Without an image only the stored values change.
            if (sel.im != null)
            {
                System.Windows.Controls.Canvas.SetLeft(sel.im, x);
                System.Windows.Controls.Canvas.SetTop(sel.im, y);
            }
        }
    }
}
