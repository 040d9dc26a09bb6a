/*
 * Edits the IPTV channel groups of the shared App configuration, with the grid bound directly to
 * that collection. Add and delete change the list first and then rebind the grid through
 * clickRefresh. A chooser dialog sets which channels the selected group holds, read back from the
 * channels' Selected flags.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace QuaviZo.sources
{
    /// <summary>
    /// Head dashboard page of the IPTV channel groups of the IPTV configuration (saved when the dashboard closes).
    /// </summary>
    public partial class DashIPTVChannelGroupsWindow : UserControl
    {
        public DashIPTVChannelGroupsWindow()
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
            dataGrid.ItemsSource = myApp.config.IPTVChannelGroups;
        }

        private void clickAdd(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            myApp.config.IPTVChannelGroups.Add(new IPTVChannelGroup());
            clickRefresh(null, null);
        }

        /// <summary>The channels of the group selected are the ones ticked in the channel chooser.</summary>
        private void clickChannels(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            // Nothing opens unless a single channel group is selected in the grid.
            if (!(dataGrid.SelectedItem is IPTVChannelGroup g)) return;
            ChannelChooser w = new ChannelChooser(myApp.config) { Owner = Window.GetWindow(this) };
            w.ShowDialog();
            // Only when the chooser ends with com 1 is the group's list rebuilt from the compteur
            // of each channel whose Selected flag is set; ticking channels 3 and 7 gives [3, 7].
            // Any other com leaves the group as it was.
            if (w.com == 1) g.channelIDs = new System.Collections.ObjectModel.ObservableCollection<int>(myApp.config.IPTVChannels.Where(c => c.Selected).Select(c => c.compteur));
        }

        private void clickDelete(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            // ToList copies the selection first, because each Remove changes SelectedItems during
            // the loop.
            foreach (object o in dataGrid.SelectedItems.Cast<object>().ToList()) myApp.config.IPTVChannelGroups.Remove((IPTVChannelGroup)o);
            clickRefresh(null, null);
        }
    }
}
