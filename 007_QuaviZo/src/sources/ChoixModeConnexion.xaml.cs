using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// First start: asks how the program works, on a local database or through a BraraLin server.
    /// </summary>
    public partial class ChoixModeConnexion : Window
    {
        /// <summary>The way of working chosen: 1 this computer's database, 2 a server over the internet, 3 a server on the local network; 0 when cancelled.</summary>
        public int com = 0;

        public ChoixModeConnexion(double dx, double dy)
        {
            InitializeComponent();
            Title = "QuaviZo";
            // dx, dy: the screen's size, the window sits in its middle.
            if (dx > 0 && dy > 0)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = (dx - Width) / 2;
                Top = dy / 3;
            }
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            com = modeWAN.IsChecked == true ? 2 : (modeLAN.IsChecked == true ? 3 : 1);
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
