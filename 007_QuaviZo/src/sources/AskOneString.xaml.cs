using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for one line of text: a name, a path, a value.
    /// </summary>
    public partial class AskOneString : Window
    {
        /// <summary>1 when confirmed; res holds the text typed.</summary>
        public int com = 0;
        public string res = null;

        public AskOneString(string windowTitle, string title, string defaultText)
        {
            InitializeComponent();
            Title = windowTitle;
            TitleBox.Text = title;
            TextBox.Text = defaultText;
            TextBox.SelectAll();
            TextBox.Focus();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            res = TextBox.Text;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
