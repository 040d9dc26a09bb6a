/*
 * Edits the zones of the shared App configuration, which are stored in the IPTVCountries
 * collection. The grid is bound directly to that collection, and add and delete change the list
 * first, then rebind the grid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace QuaviZo.sources
{
    /// <summary>
    /// Head dashboard page of the IPTV zones of the IPTV configuration (saved when the dashboard closes).
    /// </summary>
    public partial class DashZonesWindow : UserControl
    {
        public DashZonesWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => clickRefresh(null, null);
        }

        private void clickRefresh(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            dataGrid.ItemsSource = null;
            // Clearing ItemsSource first makes the grid rebind, since assigning the same list
            // object alone would not change the property.
            dataGrid.ItemsSource = myApp.config.IPTVCountries;
        }

        private void clickAdd(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            myApp.config.IPTVCountries.Add(new IPTVCountry());
            clickRefresh(null, null);
        }

        private void clickDelete(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            // ToList copies the selection first, because each Remove changes SelectedItems during
            // the loop.
            foreach (object o in dataGrid.SelectedItems.Cast<object>().ToList()) myApp.config.IPTVCountries.Remove((IPTVCountry)o);
            clickRefresh(null, null);
        }
    }
}
