/*
 * Edits the IPTV channels of the shared App configuration, with the grid bound directly to that
 * collection. Add and delete change the list first and then rebind the grid. A double-click opens
 * the selected channel in channelConfig and rebinds the grid afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace QuaviZo.sources
{
    /// <summary>
    /// Head dashboard page of the IPTV channels of the IPTV configuration (saved when the dashboard closes).
    /// </summary>
    public partial class DashIPTVChannelsWindow : UserControl
    {
        public DashIPTVChannelsWindow()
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
            dataGrid.ItemsSource = myApp.config.IPTVChannels;
        }

        private void clickAdd(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            myApp.config.IPTVChannels.Add(new IPTVChannel());
            clickRefresh(null, null);
        }

        /// <summary>The channel double-clicked is edited in its settings window (channelConfig).</summary>
        private void clickEdit(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click with no channel selected does nothing.
            if (!(dataGrid.SelectedItem is IPTVChannel c)) return;
            new channelConfig(c) { Owner = Window.GetWindow(this) }.ShowDialog();
            // Rebinding after the dialog closes lets the grid show any changes channelConfig made
            // to the channel.
            clickRefresh(null, null);
        }

        private void clickDelete(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            // ToList copies the selection first, because each Remove changes SelectedItems during
            // the loop.
            foreach (object o in dataGrid.SelectedItems.Cast<object>().ToList()) myApp.config.IPTVChannels.Remove((IPTVChannel)o);
            clickRefresh(null, null);
        }
    }
}
