using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for the name and the size of a new design created in currentPath.
    /// </summary>
    public partial class AskNewDesign : Window
    {
        /// <summary>1 when confirmed; res is the new design's name, tx and ty its size in pixels.</summary>
        public int com = 0;
        public string res = null;
        public int tx = 1920;
        public int ty = 1080;

        public AskNewDesign(string currentPath)
        {
            InitializeComponent();
            Title = "Design";
            PathText.Text = currentPath;
            WidthBox.Text = tx.ToString();
            HeightBox.Text = ty.ToString();
            NameBox.Focus();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            int w, h;
            if (NameBox.Text.Trim() == "" || !int.TryParse(WidthBox.Text, out w) || !int.TryParse(HeightBox.Text, out h) || w <= 0 || h <= 0) return;
            res = NameBox.Text.Trim();
            tx = w;
            ty = h;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
