using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Who may use a folder of the medias: its users' rights (slRightL), saved with the media.
    /// </summary>
    public partial class SecuriteDossier : Window
    {
        public SecuriteDossier(MediaItems mei)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            this.mei = mei;
            Title = mei.name;
            nameText.Text = mei.name;
            // The folder's rights: a user listed in slRightL may use it.
            Liste.ItemsSource = myApp.TELREVEX.telrevex.TELREVEXUserL;
            foreach (TVTUser u in myApp.TELREVEX.telrevex.TELREVEXUserL)
                if (mei._slRightL.Exists(r => r._userID == u.Compteur)) Liste.SelectedItems.Add(u);
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            List<SElementRights> l = new List<SElementRights>();
            foreach (object o in Liste.SelectedItems)
            {
                SElementRights r = mei._slRightL.Find(x => x._userID == ((TVTUser)o).Compteur);
                l.Add(r ?? new SElementRights { _userID = ((TVTUser)o).Compteur, _right = 0 });
            }
            mei._slRightL = l;
            App myApp = Application.Current as App;
            mei.faitArgument();
            myApp.updateModifsMediaItems(mei, true, false);
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private MediaItems mei;
    }
}
