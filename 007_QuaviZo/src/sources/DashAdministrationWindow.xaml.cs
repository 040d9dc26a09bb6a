/*
 * Edits the configuration's IPTV client list in a grid. Adding and deleting act directly on
 * myApp.config.IPTVClients, and after each change the grid is rebound so it shows the list as it
 * now stands.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace QuaviZo.sources
{
    /// <summary>
    /// Head dashboard page of the IPTV users (the rooms' sessions) of the IPTV configuration (saved when the dashboard closes).
    /// </summary>
    public partial class DashAdministrationWindow : UserControl
    {
        public DashAdministrationWindow()
        {
            InitializeComponent();
            // The grid is filled once the control is shown; clickRefresh ignores its arguments, so
            // nulls are passed.
            Loaded += (s, e) => clickRefresh(null, null);
        }

        private void clickRefresh(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            // ItemsSource is cleared first because setting the same collection again would not
            // change the property, and the grid would not show added or removed rows.
            dataGrid.ItemsSource = null;
            dataGrid.ItemsSource = myApp.config.IPTVClients;
        }

        private void clickAdd(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            myApp.config.IPTVClients.Add(new IPTVClient2());
            clickRefresh(null, null);
        }

        private void clickDelete(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            // The selection is copied before removing, so the loop does not walk a collection that
            // changes under it.
            foreach (object o in dataGrid.SelectedItems.Cast<object>().ToList()) myApp.config.IPTVClients.Remove((IPTVClient2)o);
            clickRefresh(null, null);
        }
    }
}
