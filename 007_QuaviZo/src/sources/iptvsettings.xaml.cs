/*
 * Dialog that edits an IPTV on/off flag and a directory. It loads both into its controls and
 * copies them back to the public iptv and iptvDir fields only on save, which also sets com to 1.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources {
    public partial class IPTVSettings : Window {
        public App myApp;
        public int com = 0;
        public bool iptv;
        public string iptvDir;
        public IPTVSettings(bool iptv1, String iptvDir1) {
            iptv = iptv1;
            iptvDir = iptvDir1;
            myApp = System.Windows.Application.Current as App;
            this.DataContext = this;
            InitializeComponent();
            this.Title = myApp.TVT.getMessage(1734);
            iptvDirectory.Text = iptvDir;
            checkIPTV.IsChecked = iptv;
        }



        private void onClosed(object sender, EventArgs e) {
        }

        private void clickSaveModif(object sender, RoutedEventArgs e) {
            iptvDir = iptvDirectory.Text;
            // A null IsChecked, the indeterminate state, counts as false.
            if (checkIPTV.IsChecked == true) iptv = true; else iptv = false;
            com = 1;
            this.Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e) {
            // Null from the server file chooser leaves the typed directory as it is.
            String p = myApp.choixFichierSurServeur("iptv", 0, myApp.TVT.getMessage(1735), null, myApp.TVT.getMessage(133), false);
            if (p != null) {
                iptvDirectory.Text = p;
            }
        }
    }
}
