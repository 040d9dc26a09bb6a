/*
 * Shows the config's channel groups in a list with every Selected flag cleared, and records
 * whether the window was closed with OK (com becomes 1) or Cancel (com stays 0).
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo
{
    public partial class ChannelGroupChooser : Window
    {
        public App myApp;
        public QuaviZo.sources.IPTVConfig myConfig;
        /// <summary>
        /// Stays 0 unless the OK handler runs; the cancel handler and closing the window leave it
        /// at 0.
        /// </summary>
        public int com = 0;

        public ChannelGroupChooser(QuaviZo.sources.IPTVConfig config)
        {
            myConfig = config;
            myApp = Application.Current as App;
            InitializeComponent();
            Title = myApp.TVT.getMessage(1568);
            // The flags are cleared on the shared config objects themselves.
            for (int i = 0; i < myConfig.IPTVChannelGroups.Count; i++)
            {
                myConfig.IPTVChannelGroups[i].Selected=false;
            }
            // The list is bound directly to the config's group collection.
            myListBox.ItemsSource=myConfig.IPTVChannelGroups;
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void clickOK()
        {
            com = 1;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            clickOK();
            Close();
        }
    }
}
