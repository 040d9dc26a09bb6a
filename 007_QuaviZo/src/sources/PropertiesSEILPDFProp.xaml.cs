using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The PDF document's display: its duration (milliseconds in the media) and its custom properties.
    /// </summary>
    public partial class PropertiesSEILPDFProp : Window
    {
        /// <summary>1 when confirmed: res is the document's custom properties, the duration is set in the media.</summary>
        public int com = 0;
        public string res = "";
        private MediaItems mei;

        public PropertiesSEILPDFProp(MediaItems mei, string customProp)
        {
            InitializeComponent();
            this.mei = mei;
            Title = mei.name;
            res = customProp;
            durationBox.Text = (mei.duration / 1000).ToString();
            propBox.Text = customProp;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            int d;
            if (!int.TryParse(durationBox.Text, out d) || d < 0) return;
            mei.duration = d * 1000;
            res = propBox.Text;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
