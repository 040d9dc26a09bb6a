using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for one of the users; id is the one selected at first.
    /// </summary>
    public partial class choixUsers : Window
    {
        /// <summary>The id (Compteur) of the user chosen, 0 when none.</summary>
        public int com = 0;

        public choixUsers(int id)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Title = "Utilisateurs";
            Liste.ItemsSource = PickerList.named(myApp.TELREVEX.telrevex.TELREVEXUserL, u => u.Name);
            foreach (TVTUser u in myApp.TELREVEX.telrevex.TELREVEXUserL)
                if (u.Compteur == id) Liste.SelectedValue = u;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            TVTUser sel = Liste.SelectedValue as TVTUser;
            if (sel == null) return;
            com = sel.Compteur;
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
