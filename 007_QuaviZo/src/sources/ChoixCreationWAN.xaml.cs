using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// First start on a server: asks for the server's address and the company account on it.
    /// </summary>
    public partial class ChoixCreationWAN : Window
    {
        /// <summary>1 when confirmed: unc is the server's address, company and password the account on it.</summary>
        public int com = 0;
        public string unc = "";
        public string company = "";
        public string password = "";

        public ChoixCreationWAN(double dx, double dy)
        {
            InitializeComponent();
            Title = "QuaviZo";
            if (dx > 0 && dy > 0)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = (dx - Width) / 2;
                Top = dy / 3;
            }
            serverURL.Focus();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            if (serverURL.Text.Trim() == "") return;
            unc = serverURL.Text.Trim();
            company = companyName.Text.Trim();
            password = companyPassword.Password;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
