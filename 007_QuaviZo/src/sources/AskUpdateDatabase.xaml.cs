using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for the database that the new one replaces in the designs that use it.
    /// </summary>
    public partial class AskUpdateDatabase : Window
    {
        /// <summary>1 when confirmed; updateDatabasesParams holds the levels of the databases to replace.</summary>
        public int com = 0;
        public updateDatabasesParameters updateDatabasesParams = new updateDatabasesParameters();

        public AskUpdateDatabase()
        {
            InitializeComponent();
            Title = "Database";
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            if (updateDatabasesParams.oldDatabaseLevel == 0) return;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void chooseDatabase(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            AskOneMedia2 a = new AskOneMedia2(Title, (int)AskOneMedia2.AskOMType.MEDIA, 0, false, false);
            a.Owner = this;
            a.ShowDialog();
            if (a.com == 0) return;
            updateDatabasesParams.oldDatabaseLevel = a.res;
            databaseName.Text = myApp.getFullName(a.res);
        }
    }
}

namespace QuaviZo.sources
{
    /// <summary>The database and design a new one replaces (AskUpdateDatabase, AskUpdateDesign; App.updateDatabases).</summary>
    public class updateDatabasesParameters
    {
        public int oldDatabaseLevel = 0;
        public int oldDesignLevel = 0;
    }
}
