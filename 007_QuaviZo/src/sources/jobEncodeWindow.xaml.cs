using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The document panel of the jobs (encodings, publications, tasks) and when each last ran.
    /// </summary>
    public partial class jobEncodeWindow : DevExpress.Xpf.Docking.LayoutPanel
    {
        public jobEncodeWindow()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Caption = "Jobs";
            clickRefresh(null, null);
        }

        private void clickRefresh(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            Liste.ItemsSource = null;
            Liste.ItemsSource = myApp.TELREVEX.telrevex.list_jobs;
        }
    }
}
