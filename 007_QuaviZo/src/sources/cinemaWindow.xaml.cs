using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The cinema listings panel: the cinemas of a listings media, each edited in CinemaProperties.
    /// </summary>
    public partial class cinemaWindow : DevExpress.Xpf.Docking.LayoutPanel
    {
        private List<Cinema> cinemas = new List<Cinema>();
        private string filename = null;

        public cinemaWindow()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Caption = "Cinéma";
        }

        private void show()
        {
            Liste.ItemsSource = cinemas.ConvertAll(c => c.title);
        }

        /// <summary>Opens the listings of the media id (its XML file).</summary>
        public void loadXMLFormID(int id)
        {
            App myApp = Application.Current as App;
            filename = myApp.TVT.BraraLinLocalDirectory + "\\" + myApp.getFullName(id);
            cinemas = (System.IO.File.Exists(filename) ? xmlSerial.load<List<Cinema>>(filename) : null) ?? new List<Cinema>();
            show();
        }

        public void saveXML()
        {
            if (filename == null) { saveAsXML(0); return; }
            xmlSerial.save(cinemas, filename);
        }

        public void saveAsXML(int format)
        {
            Microsoft.Win32.SaveFileDialog d = new Microsoft.Win32.SaveFileDialog { Filter = "XML|*.xml" };
            if (d.ShowDialog() != true) return;
            filename = d.FileName;
            saveXML();
        }

        public void clearAll()
        {
            cinemas = new List<Cinema>();
            filename = null;
            show();
        }

        /// <summary>Edits the selected cinema, or adds one when none is selected.</summary>
        public void Parametres()
        {
            Cinema c = Liste.SelectedIndex >= 0 ? cinemas[Liste.SelectedIndex] : null;
            if (c == null)
            {
                c = new Cinema { guid = Guid.NewGuid().ToString() };
                cinemas.Add(c);
            }
            CinemaProperties w = new CinemaProperties(c);
            w.Owner = Application.Current.MainWindow;
            w.ShowDialog();
            show();
        }

        private void listeDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Parametres();
        }
    }
}
