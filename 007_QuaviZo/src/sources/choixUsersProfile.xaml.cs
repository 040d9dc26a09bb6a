using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for one of the stock rights profiles (prive\\QuaviZoUserProfiles.xml).
    /// </summary>
    public partial class choixUsersProfile : Window
    {
        /// <summary>The profile chosen, null when cancelled.</summary>
        public TVTUserProfile com = null;

        public choixUsersProfile()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Title = "Profils";
            // The stock profiles: prive\QuaviZoUserProfiles.xml, a list of a name and the rights it sets.
            List<TVTUserProfile> l = xmlSerial.load<List<TVTUserProfile>>(myApp.TVT.BraraLinLocalDirectory + "\\prive\\QuaviZoUserProfiles.xml");
            Liste.ItemsSource = l ?? new List<TVTUserProfile>();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            com = Liste.SelectedItem as TVTUserProfile;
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
    }
}
