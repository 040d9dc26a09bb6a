/*
 * Shows the IPTV languages from the App's shared configuration in a data grid, and lets the user
 * add or remove them. Each button changes that list in place, then show() rebinds the grid so it
 * displays the current contents.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The IPTV languages of the IPTV configuration, added and removed in place.
    /// </summary>
    public partial class langageConfig : Window
    {
        public langageConfig()
        {
            InitializeComponent();
            Title = "languages";
            show();
        }

        private void show()
        {
            App myApp = Application.Current as App;
            // Setting the source to null first makes the grid reload even when the same list
            // object is assigned again.
            dataGrid.ItemsSource = null;
            dataGrid.ItemsSource = myApp.config.IPTVLangues;
        }

        private void clickAdd(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).config.IPTVLangues.Add(new IPTVLangue());
            show();
        }

        private void clickDelete(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            // The selection is copied first, because removing items from the bound list changes
            // SelectedItems while the loop runs.
            foreach (object o in new System.Collections.ArrayList(dataGrid.SelectedItems)) myApp.config.IPTVLangues.Remove((IPTVLangue)o);
            show();
        }
    }
}
