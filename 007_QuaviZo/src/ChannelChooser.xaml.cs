/*
 * Lists the configured IPTV channels for picking. The constructor first clears every channel's
 * Selected flag, so the list opens with nothing selected, and then binds the list to those
 * channels; com records how the dialog was closed.
 */
using System.Windows;
using System.Windows.Controls;
using QuaviZo.sources;

namespace QuaviZo
{
    public partial class ChannelChooser : Window
    {
        public App myApp;
        /// <summary>
        /// Stays 0 when the window is closed by Cancel or the title bar; only the OK button path
        /// sets it to 1.
        /// </summary>
        public int com = 0;
        public IPTVConfig myConfig;

        public ChannelChooser(IPTVConfig config)
        {
            myConfig = config;
            myApp = App.Current as App;
            InitializeComponent();
            Title = myApp.TVT.getMessage(1567);
            for (int i = 0; i < myConfig.IPTVChannels.Count; i++)
            {
                myConfig.IPTVChannels[i].Selected = false;
            }
            myListBox.ItemsSource = myConfig.IPTVChannels;
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void clickOK()
        {
            com = 1;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            clickOK();
            this.Close();
        }
    }
}
