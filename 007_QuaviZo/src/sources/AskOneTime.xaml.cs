using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for a time of day (HH:mm:ss), with its date when withDate is set; an end time (endOfDay) may be 24:00.
    /// </summary>
    public partial class AskOneTime : Window
    {
        /// <summary>1 when confirmed; res holds the date and time chosen.</summary>
        public int com = 0;
        public DateTime res;
        private bool endOfDay;

        public AskOneTime(string title, DateTime value, bool withDate, bool endOfDay)
        {
            InitializeComponent();
            Title = title;
            TitleBox.Text = title;
            res = value;
            this.endOfDay = endOfDay;
            DateBox.SelectedDate = value.Date;
            // Only the time is asked when the day is fixed by the caller.
            DateBox.Visibility = withDate ? Visibility.Visible : Visibility.Collapsed;
            TimeBox.Text = value.ToString("HH:mm:ss");
            TimeBox.Focus();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            DateTime day = DateBox.SelectedDate ?? res.Date;
            string[] p = TimeBox.Text.Trim().Split(':');
            int h, m = 0, s = 0;
            if (p.Length < 1 || !int.TryParse(p[0], out h) || (p.Length > 1 && !int.TryParse(p[1], out m)) || (p.Length > 2 && !int.TryParse(p[2], out s))
                || h < 0 || m < 0 || m > 59 || s < 0 || s > 59 || h > 24 || (h == 24 && (!endOfDay || m != 0 || s != 0)))
            {
                TimeBox.Focus();
                TimeBox.SelectAll();
                return;
            }
            // An end time may be 24:00, the midnight that ends the day.
            res = day.AddHours(h).AddMinutes(m).AddSeconds(s);
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
