using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for the kind of a new scheduled task: a batch file run on the devices, or a publication (type 11).
    /// </summary>
    public partial class AskOneNewJob : Window
    {
        /// <summary>1 when confirmed; res is the kind of task chosen (ScheduledJobs.type).</summary>
        public int com = 0;
        public int res = 0;

        public AskOneNewJob(string title)
        {
            InitializeComponent();
            Title = title;
            TitleBox.Text = title;
            Liste.ItemsSource = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(0, "Tâche (.bat)"),
                new KeyValuePair<int, string>(11, "Publication"),
            };
            Liste.SelectedIndex = 0;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            if (Liste.SelectedValue == null) return;
            res = (int)Liste.SelectedValue;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void listeDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            clickOK(sender, e);
        }
    }
}
