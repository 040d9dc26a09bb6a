/*
 * Shows the application's single IPTV configuration object as one row in a grid, filled each time
 * the page loads and whenever the user refreshes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace QuaviZo.sources
{
    /// <summary>
    /// Head dashboard page of the IPTV configuration's own settings.
    /// </summary>
    public partial class DashConfigurationWindow : UserControl
    {
        public DashConfigurationWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => clickRefresh(null, null);
        }

        private void clickRefresh(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            dataGrid.ItemsSource = null;
            // The configuration is wrapped in a one-element list because ItemsSource needs a
            // collection, so the grid shows exactly one row.
            dataGrid.ItemsSource = new List<IPTVConfig> { myApp.config };
        }
    }
}
