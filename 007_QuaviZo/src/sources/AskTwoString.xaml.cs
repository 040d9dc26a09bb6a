using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for two lines of text, such as a name and an e-mail address.
    /// </summary>
    public partial class AskTwoString : Window
    {
        /// <summary>1 when confirmed; res and res1 hold the two texts typed.</summary>
        public int com = 0;
        public string res = null;
        public string res1 = null;

        public AskTwoString(string windowTitle, string title, string defaultText, string title1)
        {
            InitializeComponent();
            Title = windowTitle;
            TitleBox.Text = title;
            TitleBox1.Text = title1;
            TextBox.Text = defaultText;
            TextBox.Focus();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            res = TextBox.Text;
            res1 = TextBox1.Text;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
