/*
 * Saves screenshots of the primary screen as PNG files into a folder the user picks, either once
 * or on a repeating timer. clickCapture asks for the folder and takes one capture at once. If the
 * interval box holds a positive whole number, it replaces any running timer with a DispatcherTimer
 * that captures on each tick. The Stop button and the window's Closed event both end in
 * closeCapture. The folder, the running count and the timer are shared by these handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo
{
    /// <summary>
    /// The screen capture window (ribbon ScheduleScreenCapture): the screen saved as PNG files, once or at intervals.
    /// </summary>
    public partial class ScreenCaptureDoIt : Window
    {
        private System.Windows.Threading.DispatcherTimer timer;
        private string folder;
        private int count = 0;

        public ScreenCaptureDoIt()
        {
            InitializeComponent();
            Title = "Capture";
            // Stops the timer when the window closes, so ticks do not keep writing files
            // afterwards.
            Closed += (s, e) => closeCapture();
        }

        /// <summary>Captures the screen into a folder chosen: once, or every so many seconds until stopped.</summary>
        private void clickCapture(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog d = new System.Windows.Forms.FolderBrowserDialog())
            {
                // A cancelled dialog returns before anything changes: the folder stays the same
                // and any timer keeps running.
                if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                folder = d.SelectedPath;
            }
            int seconds;
            capture();
            // An empty, non-numeric, zero or negative interval gives a single capture. A timer
            // already running keeps going, and it now writes into the new folder, because capture
            // reads folder on each call.
            if (!int.TryParse(intervalBox.Text, out seconds) || seconds <= 0) return;
            // Stops the previous timer before it is replaced, so two timers never capture side by
            // side.
            closeCapture();
            timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
            timer.Tick += (s, a) => capture();
            timer.Start();
        }

        private void capture()
        {
            // Only the primary screen's bounds are copied; other monitors are left out.
            System.Drawing.Rectangle r = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(r.Width, r.Height))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b)) g.CopyFromScreen(r.Location, System.Drawing.Point.Empty, r.Size);
                // The count is incremented before use, so the first file ends in _1. The timestamp
                // only goes down to seconds, so the count keeps two captures in the same second
                // apart.
                b.Save(System.IO.Path.Combine(folder, "capture" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + (++count) + ".png"), System.Drawing.Imaging.ImageFormat.Png);
            }
            stateText.Text = count.ToString();
        }

        private void clickStop(object sender, RoutedEventArgs e)
        {
            closeCapture();
        }

        /// <summary>Stops the captures in progress.</summary>
        public void closeCapture()
        {
            if (timer != null) timer.Stop();
            timer = null;
        }
    }
}
