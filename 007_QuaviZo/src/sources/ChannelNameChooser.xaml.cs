using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for a channel name among the XMLTV channels of the IPTV configuration.
    /// </summary>
    public partial class ChannelNameChooser : Window
    {
        /// <summary>The channel name chosen, "" when cancelled.</summary>
        public string com = "";

        public ChannelNameChooser()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Title = "Channels";
            // The names offered are the XMLTV channels of the IPTV configuration.
            names = new List<string>(myApp.config.XMLTVChannels);
            names.Sort();
            Liste.ItemsSource = names;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            if (Liste.SelectedItem == null) return;
            com = (string)Liste.SelectedItem;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void listeDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            clickOK(sender, e);
        }

        private List<string> names;

        private void filterChanged(object sender, TextChangedEventArgs e)
        {
            Liste.ItemsSource = names.FindAll(n => n.IndexOf(filter.Text, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
