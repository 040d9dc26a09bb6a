using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for the company the database is for, and its password (a new company, or the one shown in companyName).
    /// </summary>
    public partial class ChoixCreationCompany : Window
    {
        /// <summary>1 when confirmed: company and password are the company's name and password, encrypted as the options keep them.</summary>
        public int com = 0;
        public string company = "";
        public string password = "";

        public ChoixCreationCompany(double dx, double dy)
        {
            InitializeComponent();
            Title = "QuaviZo";
            if (dx > 0 && dy > 0)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = (dx - Width) / 2;
                Top = dy / 3;
            }
            companyName.Focus();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            if (companyName.Text.Trim() == "") return;
            App myApp = Application.Current as App;
            company = myApp.encryptString(companyName.Text.Trim());
            password = myApp.encryptString(companyPassword.Password);
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
