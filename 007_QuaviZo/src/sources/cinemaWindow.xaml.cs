/*
 * Edits the cinemas of one listings media, held in a TVTAwesomiumParams page file and shown in
 * Liste by title. loadXMLFormID sets the shared filename, gp and cinemas. Parametres edits the
 * list in place. saveXML puts the list back into gp and writes it to filename, or asks for a file
 * first.
 */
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
        private TVTAwesomiumParams gp = new TVTAwesomiumParams { var1 = 4 };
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

        /// <summary>Opens the listings of the media id (the cinemas of its page file, a TVTAwesomiumParams).</summary>
        public void loadXMLFormID(int id)
        {
            App myApp = Application.Current as App;
            filename = myApp.getFullName(id);
            // A missing file, or a load that returns null, gives fresh parameters, as clearAll
            // does.
            gp = (System.IO.File.Exists(filename) ? new TVTAwesomiumParams().load(filename) : null) ?? new TVTAwesomiumParams { var1 = 4 };
            // A null list becomes empty so that show and Parametres can still work on it.
            cinemas = gp.cinemas ?? new List<Cinema>();
            show();
        }

        public void saveXML()
        {
            // saveAsXML sets filename and calls back here, so the write happens once. If its
            // dialog is cancelled, nothing is written.
            if (filename == null) { saveAsXML(0); return; }
            // The list is put back before writing because cinemas may be a new list that gp does
            // not hold.
            gp.cinemas = cinemas;
            gp.write(filename);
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
            gp = new TVTAwesomiumParams { var1 = 4 };
            filename = null;
            show();
        }

        /// <summary>Edits the selected cinema, or adds one when none is selected.</summary>
        public void Parametres()
        {
            // The selected index also indexes cinemas, since show keeps the list's order.
            Cinema c = Liste.SelectedIndex >= 0 ? cinemas[Liste.SelectedIndex] : null;
            if (c == null)
            {
                c = new Cinema { guid = Guid.NewGuid().ToString() };
                // The new cinema is added before the dialog opens, whatever the dialog's outcome.
                cinemas.Add(c);
            }
            CinemaProperties w = new CinemaProperties(c);
            w.Owner = Application.Current.MainWindow;
            w.ShowDialog();
            // Titles are rebuilt, as the dialog may have renamed the cinema.
            show();
        }

        private void listeDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Parametres();
        }
    }
}
