/*
 * A docking panel that lists the database's users by name, filled when it is created and refilled
 * by its refresh button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The floating panel of the users of the database.
    /// </summary>
    public partial class userActiveWindow : DevExpress.Xpf.Docking.LayoutPanel
    {
        public userActiveWindow()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Caption = "Users";
            clickRefresh(null, null);
        }

        private void clickRefresh(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            // Clearing the source first makes the list drop its old items before the fresh list is
            // bound.
            Liste.ItemsSource = null;
            Liste.ItemsSource = PickerList.named(myApp.TELREVEX.telrevex.TELREVEXUserL, u => u.Name);
        }
    }
}
