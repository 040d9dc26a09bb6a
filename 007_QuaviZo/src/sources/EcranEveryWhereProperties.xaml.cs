/*
 * Opens the EveryWhere settings dialogs from three buttons, each modal and owned by this window.
 * The server and IPTV dialogs handle their own data, while the transfer button reads the settings
 * file, hands the object to its dialog and writes it back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The EveryWhere settings: the server and its remote tools, the transfers, the IPTV messages.
    /// </summary>
    public partial class EcranEveryWhereProperties : Window
    {
        public EcranEveryWhereProperties()
        {
            InitializeComponent();
            Title = "EveryWhere";
        }

        private void clickServer(object sender, RoutedEventArgs e)
        {
            EcranOptionsEveryWhere w = new EcranOptionsEveryWhere();
            w.Owner = this;
            w.ShowDialog();
        }

        private void clickFTP(object sender, RoutedEventArgs e)
        {
            // The EveryWhere transfer settings: prive\QuaviZoEVWFTP.xml.
            App myApp = Application.Current as App;
            string filename = myApp.TVT.BraraLinLocalDirectory + "\\prive\\QuaviZoEVWFTP.xml";
            // When loading the file gives null, the dialog starts from a new default object
            // instead.
            everyWhereFTPParameters evp = xmlSerial.load<everyWhereFTPParameters>(filename) ?? new everyWhereFTPParameters();
            EcranEveryWherePropertiesFTP w = new EcranEveryWherePropertiesFTP(evp);
            w.Owner = this;
            w.ShowDialog();
            // The same evp given to the dialog is written only when it reports com 1; any other
            // value leaves the file untouched.
            if (w.com == 1) xmlSerial.save(evp, filename);
        }

        private void clickIPTV(object sender, RoutedEventArgs e)
        {
            EcranEveryWhereIPTV w = new EcranEveryWhereIPTV();
            w.Owner = this;
            w.ShowDialog();
        }
    }
}
