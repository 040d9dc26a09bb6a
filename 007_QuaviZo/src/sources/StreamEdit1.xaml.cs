using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The files a stream media downloads: their addresses, each becomes a checked entry of urls.
    /// </summary>
    public partial class StreamEdit1 : Window
    {
        /// <summary>1 when confirmed; urls are the streams offered, those checked (_myChecked) are to be downloaded.</summary>
        public int com = 0;
        public List<YouTubeVideoQuality> urls = new List<YouTubeVideoQuality>();

        public StreamEdit1(TVTAwesomiumParams gp)
        {
            InitializeComponent();
            Title = "Streams";
            foreach (ytDownloadedFile f in gp.ytFiles) urlBox.AppendText(System.Web.HttpUtility.HtmlDecode(f._downloadUrl) + "\n");
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            urls.Clear();
            foreach (string line in urlBox.Text.Split('\n'))
            {
                string u = line.Trim();
                if (u == "") continue;
                string name = u.Substring(u.LastIndexOf('/') + 1);
                int q = name.IndexOf('?');
                if (q >= 0) name = name.Substring(0, q);
                int d = name.LastIndexOf('.');
                urls.Add(new YouTubeVideoQuality { name = d > 0 ? name.Substring(0, d) : name, Extention = d > 0 ? name.Substring(d + 1) : "", DownloadUrl = u, _myChecked = true });
            }
            com = 1;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
