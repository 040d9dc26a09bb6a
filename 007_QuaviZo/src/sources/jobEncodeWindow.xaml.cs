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
            // the jobs as saved (prive\jobs.xml); the columns bind to properties, which the jobs' fields are not
            myApp.getScheduledJobsList();
            Liste.ItemsSource = myApp.TELREVEX.telrevex.list_jobs.ConvertAll(j => new { j.name, j.type, j.lastExecuted });
        }
    }
}
