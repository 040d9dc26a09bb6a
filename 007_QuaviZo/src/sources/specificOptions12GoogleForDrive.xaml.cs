using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The Google Drive account a folder media synchronises with: its address and its token.
    /// </summary>
    public partial class specificOptions12GoogleForDrive : Window
    {
        /// <summary>res1: confirmed; token and myEmail are the Google account's access and address.</summary>
        public bool res1 = false;
        public string token = "";
        public string myEmail = "";

        public specificOptions12GoogleForDrive(string token, int level, string email)
        {
            InitializeComponent();
            Title = "Google Drive";
            this.token = token;
            myEmail = email;
            emailBox.Text = email;
            tokenBox.Text = token;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            token = tokenBox.Text.Trim();
            myEmail = emailBox.Text.Trim();
            res1 = true;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
