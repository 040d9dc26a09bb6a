/*
 * Edits the application config's IPTV genre list in place: Add appends a blank genre, Delete
 * removes the selected ones, and each change rebinds the grid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The IPTV genres of the IPTV configuration, added and removed in place.
    /// </summary>
    public partial class genreConfig : Window
    {
        public genreConfig()
        {
            InitializeComponent();
            Title = "genres";
            show();
        }

        private void show()
        {
            App myApp = Application.Current as App;
            // Clearing the source first makes the grid re-read the same list after an Add or
            // Remove.
            dataGrid.ItemsSource = null;
            dataGrid.ItemsSource = myApp.config.IPTVGenres;
        }

        private void clickAdd(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).config.IPTVGenres.Add(new IPTVGenre());
            show();
        }

        private void clickDelete(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            // The selection is copied first so that the loop does not walk SelectedItems while
            // removing.
            foreach (object o in new System.Collections.ArrayList(dataGrid.SelectedItems)) myApp.config.IPTVGenres.Remove((IPTVGenre)o);
            show();
        }
    }
}
