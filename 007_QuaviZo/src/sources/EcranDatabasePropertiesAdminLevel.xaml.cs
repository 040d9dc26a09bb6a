using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The users a level administrator manages: their rights and folders, and logging in as one of them.
    /// </summary>
    public partial class EcranDatabasePropertiesAdminLevel : Window
    {
        /// <summary>The user to log in as (null: stay as now).</summary>
        public logAsUser logAs = null;

        public EcranDatabasePropertiesAdminLevel()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Title = "Users";
            // A level administrator sees the users below his starting level.
            usersList.ItemsSource = PickerList.named(myApp.TELREVEX.telrevex.TELREVEXUserL.FindAll(u => myApp.myTELREVEXUser == null || u.startingLevel == myApp.myTELREVEXUser.startingLevel || u.Compteur == myApp.myTELREVEXUser.Compteur), u => u.Name);
        }

        private TVTUser selectedUser()
        {
            return usersList.SelectedValue as TVTUser;
        }

        private void clickRights(object sender, RoutedEventArgs e)
        {
            TVTUser u = selectedUser();
            if (u == null) return;
            EcranDatabaseProperties_UserRights w = new EcranDatabaseProperties_UserRights(ref u.R);
            w.Owner = this;
            w.ShowDialog();
            EcranDatabaseProperties.saveUser(u, w.com);
        }

        private void clickDirs(object sender, RoutedEventArgs e)
        {
            TVTUser u = selectedUser();
            if (u == null) return;
            EcranDatabaseProperties_UserCommonDIr w = new EcranDatabaseProperties_UserCommonDIr(ref u, 0, true);
            w.Owner = this;
            w.ShowDialog();
            EcranDatabaseProperties.saveUser(u, w.com);
        }

        private void clickLogAs(object sender, RoutedEventArgs e)
        {
            TVTUser u = selectedUser();
            if (u == null) return;
            logAs = new logAsUser { Name = u.Name, Password = u.password, info = u.password };
            Close();
        }
    }
}
