using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The floating RTF panel: a text the designer hands over, shown and, in mode 1, edited and saved.
    /// </summary>
    public partial class myRTFWindow : DevExpress.Xpf.Docking.LayoutPanel
    {
        private string filename;

        public myRTFWindow()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Caption = "RTF";
        }

        /// <summary>Shows the panel floating over the main window (its own FloatGroup in the main window's dock manager).</summary>
        public void Show()
        {
            DevExpress.Xpf.Docking.DockLayoutManager m = Application.Current.MainWindow == null ? null : Application.Current.MainWindow.FindName("DemoDockContainer") as DevExpress.Xpf.Docking.DockLayoutManager;
            if (m == null) return;
            DevExpress.Xpf.Docking.FloatGroup g = new DevExpress.Xpf.Docking.FloatGroup { FloatSize = new Size(640, 480), FloatLocation = new Point(100, 100) };
            g.Items.Add(this);
            m.FloatGroups.Add(g);
        }

        /// <summary>Shows an RTF file; mode 1 lets it be edited and saved.</summary>
        public void affiche(string filename, int mode)
        {
            this.filename = filename;
            Caption = System.IO.Path.GetFileName(filename);
            System.Windows.Documents.TextRange r = new System.Windows.Documents.TextRange(rtf.Document.ContentStart, rtf.Document.ContentEnd);
            if (System.IO.File.Exists(filename))
                using (System.IO.FileStream f = System.IO.File.OpenRead(filename)) r.Load(f, DataFormats.Rtf);
            rtf.IsReadOnly = mode != 1;
            saveButton.Visibility = mode == 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void clickSave(object sender, RoutedEventArgs e)
        {
            if (filename == null) return;
            System.Windows.Documents.TextRange r = new System.Windows.Documents.TextRange(rtf.Document.ContentStart, rtf.Document.ContentEnd);
            using (System.IO.FileStream f = System.IO.File.Create(filename)) r.Save(f, DataFormats.Rtf);
        }
    }
}
