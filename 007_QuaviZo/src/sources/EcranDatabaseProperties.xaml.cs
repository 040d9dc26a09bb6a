using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The database's settings for an administrator: the users (rights, folders, log in as one), the FTP server, the diffusion and statistics options.
    /// </summary>
    public partial class EcranDatabaseProperties : Window
    {
        /// <summary>The user to log in as (null: stay as now).</summary>
        public logAsUser logAs = null;

        public EcranDatabaseProperties()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Title = "Database";
            usersList.ItemsSource = PickerList.named(myApp.TELREVEX.telrevex.TELREVEXUserL, u => u.Name);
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
            saveUser(u, w.com);
        }

        private void clickDirs(object sender, RoutedEventArgs e)
        {
            TVTUser u = selectedUser();
            if (u == null) return;
            EcranDatabaseProperties_UserCommonDIr w = new EcranDatabaseProperties_UserCommonDIr(ref u, 0, true);
            w.Owner = this;
            w.ShowDialog();
            saveUser(u, w.com);
        }

        /// <summary>Writes a user whose rights or folders were changed (com 1) to the database, its rights in their stored form.</summary>
        public static void saveUser(TVTUser u, int com)
        {
            App myApp = Application.Current as App;
            if (com != 1 || myApp.TVT.tvtEVW == null) return;
            u.rightString = u.R.saveRights();
            myApp.TVT.tvtEVW.TVTUserUpdate(u);
        }

        private void clickLogAs(object sender, RoutedEventArgs e)
        {
            TVTUser u = selectedUser();
            if (u == null) return;
            logAs = new logAsUser { Name = u.Name, Password = u.password, info = u.password };
            Close();
        }

        private void clickFTP(object sender, RoutedEventArgs e)
        {
            // The publication's transfer settings: prive\QuaviZoFTP.xml.
            App myApp = Application.Current as App;
            string filename = myApp.TVT.BraraLinLocalDirectory + "\\prive\\QuaviZoFTP.xml";
            everyWhereFTPParameters evp = xmlSerial.load<everyWhereFTPParameters>(filename) ?? new everyWhereFTPParameters();
            EcranDatabasePropertiesFTP w = new EcranDatabasePropertiesFTP(evp, true);
            w.Owner = this;
            w.ShowDialog();
            if (w.com == 1) xmlSerial.save(evp, filename);
        }

        private void clickOptions1(object sender, RoutedEventArgs e)
        {
            specificOptions1 w = new specificOptions1();
            w.Owner = this;
            w.ShowDialog();
        }

        private void clickOptions2(object sender, RoutedEventArgs e)
        {
            specificOptions2 w = new specificOptions2();
            w.Owner = this;
            w.ShowDialog();
        }
    }
}

namespace QuaviZo.sources
{
    /// <summary>The account to log in as, chosen in the database settings.</summary>
    public class logAsUser
    {
        public string Name = "";
        public string Password = "";
        public string info = "";
    }
}
