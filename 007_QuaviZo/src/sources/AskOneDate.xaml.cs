/*
 * A calendar dialog opened on today. OK or a double-click copies the selected day into res and
 * sets com to 1. Cancel leaves com at 0 and res at today.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for a day on a calendar.
    /// </summary>
    public partial class AskOneDate : Window
    {
        /// <summary>1 when confirmed; res holds the day chosen.</summary>
        public int com = 0;
        public DateTime res = DateTime.Today;

        public AskOneDate(string title)
        {
            InitializeComponent();
            Title = title;
            TitleBox.Text = title;
            DateBox.SelectedDate = DateTime.Today;
            DateBox.DisplayDate = DateTime.Today;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            // With no day selected, OK does nothing and the window stays open.
            if (DateBox.SelectedDate == null) return;
            res = DateBox.SelectedDate.Value;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A double-click goes through the same check as OK.
        /// </summary>
        private void dateDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            clickOK(sender, e);
        }
    }
}
