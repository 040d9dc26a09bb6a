using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Creates a chart for the design editor: its title, its kind and its values.
    /// </summary>
    public partial class ChartCreate : Window
    {
        /// <summary>The chart's description written back for the program that asked for it; null when cancelled.</summary>
        public string resName = null;

        public ChartCreate()
        {
            InitializeComponent();
            Title = "Chart";
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            // One line per value: title, type, then the label;value lines as typed.
            resName = chartTitle.Text + "\n" + ((ComboBoxItem)chartType.SelectedItem).Content + "\n" + chartValues.Text;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
