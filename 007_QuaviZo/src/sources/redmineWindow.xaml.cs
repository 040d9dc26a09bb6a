using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The document panel of the Redmine tracker, in a browser.
    /// </summary>
    public partial class redmineWindow : DevExpress.Xpf.Docking.LayoutPanel
    {
        public redmineWindow()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Caption = "Redmine";
            update();
        }

        /// <summary>Shows the site of the web access address of the options (bufSX[CMD_OPENMEDIA]).</summary>
        public void update()
        {
            App myApp = Application.Current as App;
            string url = myApp.TELREVEX.telrevex.tvto.bufSX[App.CMD_OPENMEDIA];
            if (string.IsNullOrEmpty(url)) return;
            address.Text = url;
            browser.Navigate(url);
        }

        private void addressKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return && address.Text.Trim() != "") browser.Navigate(address.Text.Trim());
        }
    }
}
