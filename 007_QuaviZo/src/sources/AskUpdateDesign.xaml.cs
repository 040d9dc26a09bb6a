/*
 * Collects the design, and optionally the database, that a new design replaces. Each choose button
 * opens AskOneMedia2 over the medias tree. The button's Tag picks which field of
 * updateDatabasesParams receives the chosen id and which text box shows its full name. OK closes
 * with com set to 1 only once a design is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for the design (and its database) that the new design replaces.
    /// </summary>
    public partial class AskUpdateDesign : Window
    {
        /// <summary>1 when confirmed; updateDatabasesParams holds the design and the database to replace.</summary>
        public int com = 0;
        public updateDatabasesParameters updateDatabasesParams = new updateDatabasesParameters();

        public AskUpdateDesign()
        {
            InitializeComponent();
            Title = "Design";
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            // The database level may stay 0; the design level may not.
            if (updateDatabasesParams.oldDesignLevel == 0) return;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void choose(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            AskOneMedia2 a = new AskOneMedia2(Title, (int)AskOneMedia2.AskOMType.MEDIA, 0, false, false);
            a.Owner = this;
            a.ShowDialog();
            // A cancelled picker leaves both fields and texts unchanged.
            if (a.com == 0) return;
            // Tag "0" marks the design button; any other Tag fills the database.
            if ((string)((Button)sender).Tag == "0")
            {
                updateDatabasesParams.oldDesignLevel = a.res;
                designName.Text = myApp.getFullName(a.res);
            }
            else
            {
                updateDatabasesParams.oldDatabaseLevel = a.res;
                databaseName.Text = myApp.getFullName(a.res);
            }
        }
    }
}
