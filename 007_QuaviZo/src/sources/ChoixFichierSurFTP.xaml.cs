using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for a file or a folder in a folder of the server (the synchronised folder of the options).
    /// </summary>
    public partial class ChoixFichierSurFTP : Window
    {
        /// <summary>The entry chosen in the folder (type 1 a file, 0 a folder), null when cancelled.</summary>
        public directoryInfos mySelection = null;

        public ChoixFichierSurFTP(string title, string directory, bool files, bool folders, int mode, bool multi)
        {
            InitializeComponent();
            Title = title;
            TitleBox.Text = directory;
            // The entries of the server's folder: its sub-folders (type 0) and its files (type 1), as asked.
            List<directoryInfos> l = new List<directoryInfos>();
            if (System.IO.Directory.Exists(directory))
            {
                if (folders)
                    foreach (string d in System.IO.Directory.GetDirectories(directory)) l.Add(new directoryInfos { type = 0, filename = System.IO.Path.GetFileName(d) });
                if (files)
                    foreach (string f in System.IO.Directory.GetFiles(directory)) l.Add(new directoryInfos { type = 1, filename = System.IO.Path.GetFileName(f) });
            }
            Liste.ItemsSource = l;
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            mySelection = Liste.SelectedItem as directoryInfos;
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

namespace QuaviZo.sources
{
    /// <summary>An entry of a server's folder: type 0 a folder, 1 a file.</summary>
    public class directoryInfos
    {
        public int type { get; set; }
        public string filename { get; set; } = "";
    }
}
