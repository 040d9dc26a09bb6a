/*
 * Maintains the list of licence servers kept in an XML file under the local directory: the
 * constructor loads it, or starts with an empty list when the load returns null. Every add, edit
 * and delete works on that in-memory list, which only OK writes back to the file.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The licence servers (prive\\QuaviZoLicenceServers.xml): added, edited in ServeursEdition, removed.
    /// </summary>
    public partial class ServeursLicense : Window
    {
        private List<SLicense> servers;
        private string filename;

        public ServeursLicense()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Title = "Licences";
            // The licence servers: prive\QuaviZoLicenceServers.xml, each edited in ServeursEdition.
            filename = myApp.TVT.BraraLinLocalDirectory + "\\prive\\QuaviZoLicenceServers.xml";
            servers = xmlSerial.load<List<SLicense>>(filename) ?? new List<SLicense>();
            show();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            xmlSerial.save(servers, filename);
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void show()
        {
            // The displayed list is rebuilt from servers each time, so row i of Liste is
            // servers[i]; clickEdit and clickDelete rely on that order.
            Liste.ItemsSource = servers.ConvertAll(s => s.Company + " - " + s.URL);
        }

        private void edit(SLicense s)
        {
            ServeursEdition w = new ServeursEdition(s);
            w.Owner = this;
            w.ShowDialog();
            // ShowDialog blocks until the edit window closes, so the list is refreshed only after
            // s has been changed.
            show();
        }

        private void clickAdd(object sender, RoutedEventArgs e)
        {
            SLicense s = new SLicense();
            // The server is added before the dialog opens, so it stays in the list, even if left
            // blank, until it is deleted.
            servers.Add(s);
            edit(s);
        }

        private void clickEdit(object sender, RoutedEventArgs e)
        {
            if (Liste.SelectedIndex >= 0) edit(servers[Liste.SelectedIndex]);
        }

        private void clickDelete(object sender, RoutedEventArgs e)
        {
            if (Liste.SelectedIndex < 0) return;
            servers.RemoveAt(Liste.SelectedIndex);
            show();
        }
    }
}
