using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for a licence key.
    /// </summary>
    public partial class AskOneLicence : Window
    {
        /// <summary>1 when confirmed; res holds the licence key typed, without surrounding blanks.</summary>
        public int com = 0;
        public string res = null;

        public AskOneLicence(string windowTitle, string title, string defaultKey)
        {
            InitializeComponent();
            Title = windowTitle;
            TitleBox.Text = title;
            KeyBox.Text = defaultKey;
            KeyBox.Focus();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            res = KeyBox.Text.Trim();
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
