using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The level's other settings: the database levels used for the EveryWhere site and for emergencies.
    /// </summary>
    public partial class MiscSettings : Window
    {
        /// <summary>1 when confirmed: iptv is the database level of the EveryWhere site, emergency the emergency database's level.</summary>
        public int com = 0;
        public int iptv = 0;
        public int emergency = 0;

        public MiscSettings(int iptv, int emergency)
        {
            InitializeComponent();
            Title = "Options";
            this.iptv = iptv;
            this.emergency = emergency;
            iptvBox.Text = iptv.ToString();
            emergencyBox.Text = emergency.ToString();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            int a, b;
            if (!int.TryParse(iptvBox.Text, out a) || !int.TryParse(emergencyBox.Text, out b)) return;
            iptv = a;
            emergency = b;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
