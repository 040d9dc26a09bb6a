/*
 * Edits a level's screen size and TVSlide display size on the ScheduleLevels object it receives.
 * The boxes start from the level's values, and clickOK copies them back and sets com to 1.
 * Cancelling changes neither the level nor com.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The level's screen size and the size of the TVSlide display (resTx, resTy).
    /// </summary>
    public partial class specificOptions11da : Window
    {
        /// <summary>1 when the level's display was changed.</summary>
        public int com = 0;
        private ScheduleLevels SL;

        public specificOptions11da(ScheduleLevels SL)
        {
            InitializeComponent();
            this.SL = SL;
            Title = "Display";
            scrx.Text = SL.scrx.ToString();
            scry.Text = SL.scry.ToString();
            v1.Text = SL.resTx.ToString();
            v2.Text = SL.resTy.ToString();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            int x, y, a, b;
            // All four boxes must parse as integers before any field is set. One bad box keeps the
            // window open and leaves the level exactly as it was.
            if (!int.TryParse(scrx.Text, out x) || !int.TryParse(scry.Text, out y) || !int.TryParse(v1.Text, out a) || !int.TryParse(v2.Text, out b)) return;
            SL.scrx = x;
            SL.scry = y;
            SL.resTx = a;
            SL.resTy = b;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
