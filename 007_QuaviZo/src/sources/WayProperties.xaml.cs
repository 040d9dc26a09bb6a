/*
 * Edits a way-finding plan's size, mark size, line thickness and picture and mask file names. The
 * constructor fills the boxes from the plan, and OK writes them back into that same plan object
 * and sets com to 1, so the caller sees the changes in its own TVTWayF. Cancel or closing the
 * window leaves both the plan and com untouched.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The settings of a wayfinding plan: its size, its points, its line, its picture and mask.
    /// </summary>
    public partial class WayProperties : Window
    {
        /// <summary>1 when the plan's settings were changed.</summary>
        public int com = 0;
        /// <summary>
        /// The caller's plan itself, not a copy: OK changes it in place.
        /// </summary>
        private TVTWayF way;

        public WayProperties(string name, TVTWayF way)
        {
            InitializeComponent();
            this.way = way;
            Title = name;
            nameText.Text = name;
            widthBox.Text = way.Width.ToString();
            heightBox.Text = way.Height.ToString();
            pointX.Text = way.sizePointX.ToString();
            pointY.Text = way.sizePointY.ToString();
            thickness.Text = way.Thickness.ToString();
            bitmap.Text = way.bitmapFilename;
            mask.Text = way.maskFilename;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            double w, h;
            int px, py, t;
            // If any of the five numbers fails to parse (a width of "12a", say), OK does nothing.
            // The window stays open and no field of the plan is changed, so the plan never gets a
            // partial update.
            if (!double.TryParse(widthBox.Text, out w) || !double.TryParse(heightBox.Text, out h) || !int.TryParse(pointX.Text, out px)
                || !int.TryParse(pointY.Text, out py) || !int.TryParse(thickness.Text, out t)) return;
            way.Width = w;
            way.Height = h;
            way.sizePointX = px;
            way.sizePointY = py;
            way.Thickness = t;
            // The file names are taken as typed, with no check that the files exist.
            way.bitmapFilename = bitmap.Text;
            way.maskFilename = mask.Text;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
