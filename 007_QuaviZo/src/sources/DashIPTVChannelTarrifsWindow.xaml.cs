using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace QuaviZo.sources
{
    /// <summary>
    /// Head dashboard page of the IPTV tariffs of the IPTV configuration (saved when the dashboard closes).
    /// </summary>
    public partial class DashIPTVChannelTarrifsWindow : UserControl
    {
        public DashIPTVChannelTarrifsWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => clickRefresh(null, null);
        }

        private void clickRefresh(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            dataGrid.ItemsSource = null;
            dataGrid.ItemsSource = myApp.config.IPTVTariffs;
        }

        private void clickAdd(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            myApp.config.IPTVTariffs.Add(new IPTVTariff());
            clickRefresh(null, null);
        }

        private void clickDelete(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            foreach (object o in dataGrid.SelectedItems.Cast<object>().ToList()) myApp.config.IPTVTariffs.Remove((IPTVTariff)o);
            clickRefresh(null, null);
        }
    }
}
