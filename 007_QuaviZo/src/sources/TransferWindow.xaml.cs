using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The file transfers in progress (App.openTransferWindow): each copied in turn, its state shown.
    /// </summary>
    public partial class TransferWindow : Window
    {
        private readonly System.Collections.ObjectModel.ObservableCollection<string> lines = new System.Collections.ObjectModel.ObservableCollection<string>();
        private readonly Queue<transferClass> waiting = new Queue<transferClass>();
        private bool running = false;

        public TransferWindow(List<transferClass> tfcl)
        {
            InitializeComponent();
            Title = "Transferts";
            Liste.ItemsSource = lines;
            Closed += (s, e) => (Application.Current as App).wTransferWindow = null;
            AddTfcl(tfcl);
        }

        /// <summary>Adds transfers to the list; they are done one after the other.</summary>
        public void AddTfcl(List<transferClass> tfcl)
        {
            if (tfcl != null) foreach (transferClass t in tfcl) waiting.Enqueue(t);
            if (!running) next();
        }

        /// <summary>
        /// Copies the next file (_sourceFilename to _destFilename), sets its date, unzips it where asked; _status becomes
        /// 1 when done, 2 on error.
        /// </summary>
        private async void next()
        {
            running = true;
            while (waiting.Count > 0)
            {
                transferClass t = waiting.Dequeue();
                string s = System.IO.Path.GetFileName(t._destFilename);
                lines.Add(s);
                try
                {
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(t._destFilename));
                        System.IO.File.Copy(t._sourceFilename, t._destFilename, true);
                        if (t._mustSetLastModified) System.IO.File.SetLastWriteTime(t._destFilename, t._lastModified);
                        if (t._mustUnzip) new ICSharpCode.SharpZipLib.Zip.FastZip().ExtractZip(t._destFilename, System.IO.Path.GetDirectoryName(t._destFilename), null);
                    });
                    t._status = 1;
                    lines[lines.Count - 1] = s + " : OK";
                }
                catch (Exception e)
                {
                    t._status = 2;
                    lines[lines.Count - 1] = s + " : " + e.Message;
                }
            }
            running = false;
        }

        private void clickClose(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
