/*
 * Edits the IPTV tariffs of the shared App configuration, with the grid bound directly to that
 * collection. Add and delete change the list first and then rebind the grid through clickRefresh.
 * A chooser dialog sets which channel groups the selected tariff covers, read back from the
 * groups' Selected flags.
 */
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
            // Clearing ItemsSource first makes the grid rebind, since assigning the same list
            // object alone would not change the property.
            dataGrid.ItemsSource = myApp.config.IPTVTariffs;
        }

        private void clickAdd(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            myApp.config.IPTVTariffs.Add(new IPTVTariff());
            clickRefresh(null, null);
        }

        /// <summary>The channel groups of the tariff selected are the ones ticked in the group chooser.</summary>
        private void clickGroups(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            // Nothing opens unless a single tariff is selected in the grid.
            if (!(dataGrid.SelectedItem is IPTVTariff t)) return;
            ChannelGroupChooser w = new ChannelGroupChooser(myApp.config) { Owner = Window.GetWindow(this) };
            w.ShowDialog();
            // Only when the chooser ends with com 1 is the tariff's list rebuilt from the compteur
            // of each channel group whose Selected flag is set; ticking groups 1 and 4 gives [1,
            // 4]. Any other com leaves the tariff unchanged.
            if (w.com == 1) t.channelGroupIDs = new System.Collections.ObjectModel.ObservableCollection<int>(myApp.config.IPTVChannelGroups.Where(g => g.Selected).Select(g => g.compteur));
        }

        private void clickDelete(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            // ToList copies the selection first, because each Remove changes SelectedItems during
            // the loop.
            foreach (object o in dataGrid.SelectedItems.Cast<object>().ToList()) myApp.config.IPTVTariffs.Remove((IPTVTariff)o);
            clickRefresh(null, null);
        }
    }
}
