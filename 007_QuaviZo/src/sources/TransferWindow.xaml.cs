using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The file transfers in progress (App.openTransferWindow): each done in turn, its state shown.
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
        /// Does the next transfer as its mode asks (App.transfereFichier), then the step its caller asked for after it
        /// (App.finTransfert); _status becomes 1 when done, 2 on error.
        /// </summary>
        private async void next()
        {
            running = true;
            while (waiting.Count > 0)
            {
                transferClass t = waiting.Dequeue();
                string s = System.IO.Path.GetFileName(t._destFilename != "" ? t._destFilename : t._sourceFilename);
                lines.Add(s);
                try
                {
                    App myApp = Application.Current as App;
                    await System.Threading.Tasks.Task.Run(() => myApp.transfereFichier(t));
                    t._status = 1;
                    myApp.finTransfert(t);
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
