/*
 * Lists the saved configurations as the sorted file names, without extension, of the zip files in
 * prive\QuaviZoConfigs under the local directory. OK or a double-click sets res to the chosen name
 * and com to 1; Cancel leaves com at 0 and res empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for one of the saved server configurations (the zip files of prive\QuaviZoConfigs).
    /// </summary>
    public partial class AskOneCloud : Window
    {
        /// <summary>1 when confirmed; res is the name of the configuration chosen (prive\QuaviZoConfigs\res.zip).</summary>
        public int com = 0;
        public string res = "";

        public AskOneCloud(string title)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Title = title;
            TitleBox.Text = title;
            List<string> l = new List<string>();
            string dir = myApp.TVT.BraraLinLocalDirectory + "\\prive\\QuaviZoConfigs";
            // A missing folder leaves the list empty, so OK can never confirm.
            if (System.IO.Directory.Exists(dir))
                foreach (string f in System.IO.Directory.GetFiles(dir, "*.zip")) l.Add(System.IO.Path.GetFileNameWithoutExtension(f));
            l.Sort();
            Liste.ItemsSource = l;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            // With nothing selected the window stays open.
            if (Liste.SelectedItem == null) return;
            res = (string)Liste.SelectedItem;
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void listeDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            clickOK(sender, e);
        }
    }
}
