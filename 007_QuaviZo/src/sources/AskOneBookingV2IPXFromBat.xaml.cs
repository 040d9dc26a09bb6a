using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for one of the building's IPX800 relay boards and the port a sensor is wired on.
    /// </summary>
    public partial class AskOneBookingV2IPXFromBat : Window
    {
        /// <summary>The IPX800 chosen (its id, 0 when cancelled) and com1 its input port.</summary>
        public int com = 0;
        public int com1 = 0;

        public AskOneBookingV2IPXFromBat(string title, Batiment bat)
        {
            InitializeComponent();
            Title = title;
            TitleBox.Text = title;
            Liste.ItemsSource = PickerList.named(bat.IPX800s, x => x.name);
            if (bat.IPX800s.Count > 0) Liste.SelectedIndex = 0;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            IPX800 ipx = Liste.SelectedValue as IPX800;
            int port;
            if (ipx == null || !int.TryParse(portBox.Text, out port) || port < 0) return;
            com = ipx.id;
            com1 = port;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
