using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The media's statistics: whether its playings are counted, and how (statsConfig).
    /// </summary>
    public partial class StatsProperties : Window
    {
        /// <summary>1 when the media's statistics settings were changed.</summary>
        public int com = 0;
        private MediaItems mei;

        public StatsProperties(MediaItems mei, bool withConfig)
        {
            InitializeComponent();
            this.mei = mei;
            Title = mei.name;
            statsOn.IsChecked = mei.statsConfig != "";
            configBox.Text = mei.statsConfig;
            configBox.IsEnabled = withConfig;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            // An empty configuration turns the statistics off.
            mei.statsConfig = statsOn.IsChecked == true ? (configBox.Text.Trim() == "" ? "1" : configBox.Text.Trim()) : "";
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
