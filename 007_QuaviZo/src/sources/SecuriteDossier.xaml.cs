/*
 * Edits which users have rights on a media folder: the window lists the application's users,
 * preselects those already in the folder's _slRightL, and on OK replaces that list with the
 * selection before handing the media to the application to record the change. Cancel leaves the
 * list untouched.
 */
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
            List<KeyValuePair<string, TVTUser>> users = PickerList.named(myApp.TELREVEX.telrevex.TELREVEXUserL, u => u.Name);
            Liste.ItemsSource = users;
            foreach (KeyValuePair<string, TVTUser> u in users)
                if (mei._slRightL.Exists(r => r._userID == u.Value.Compteur)) Liste.SelectedItems.Add(u);
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            List<SElementRights> l = new List<SElementRights>();
            foreach (KeyValuePair<string, TVTUser> o in Liste.SelectedItems)
            {
                // A user still selected keeps the entry found here, with its _right, so confirming
                // again does not reset rights; a newly selected user gets _right 0, and users left
                // unselected drop out of the list.
                SElementRights r = mei._slRightL.Find(x => x._userID == o.Value.Compteur);
                l.Add(r ?? new SElementRights { _userID = o.Value.Compteur, _right = 0 });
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
