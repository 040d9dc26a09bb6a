/*
 * Edits a level's screen size and display position on the ScheduleLevels object passed in. The
 * constructor fills four boxes, and clickOK writes them back and sets com to 1. Cancel closes with
 * both left untouched.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The level's screen size and the position of the display (resDx, resDy).
    /// </summary>
    public partial class specificOptions11d : Window
    {
        /// <summary>1 when the level's display was changed.</summary>
        public int com = 0;
        private ScheduleLevels SL;

        public specificOptions11d(ScheduleLevels SL)
        {
            InitializeComponent();
            this.SL = SL;
            Title = "Display";
            scrx.Text = SL.scrx.ToString();
            scry.Text = SL.scry.ToString();
            v1.Text = SL.resDx.ToString();
            v2.Text = SL.resDy.ToString();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            int x, y, a, b;
            // If any box is not an integer, this returns with nothing written and the window still
            // open, so the level never takes only some of the four values.
            if (!int.TryParse(scrx.Text, out x) || !int.TryParse(scry.Text, out y) || !int.TryParse(v1.Text, out a) || !int.TryParse(v2.Text, out b)) return;
            SL.scrx = x;
            SL.scry = y;
            SL.resDx = a;
            SL.resDy = b;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
