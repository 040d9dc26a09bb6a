using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The weather media's duration (milliseconds in the media).
    /// </summary>
    public partial class PropertiesSEILMeteoProp : Window
    {
        /// <summary>1 when confirmed; the duration is set in the media.</summary>
        public int com = 0;
        private MediaItems mei;

        public PropertiesSEILMeteoProp(MediaItems mei)
        {
            InitializeComponent();
            this.mei = mei;
            Title = mei.name;
            durationBox.Text = (mei.duration / 1000).ToString();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            int d;
            if (!int.TryParse(durationBox.Text, out d) || d < 0) return;
            mei.duration = d * 1000;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
