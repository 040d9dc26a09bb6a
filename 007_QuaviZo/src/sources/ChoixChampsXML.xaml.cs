using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks the designer's XML fields: the information-sheet fields chosen are written for the designer to read.
    /// </summary>
    public partial class ChoixChampsXML : Window
    {
        public ChoixChampsXML()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Title = "XML";
            Liste.ItemsSource = PickerList.named(myApp.TELREVEX.telrevex.m_nomsChamps, c => c._nomChamp);
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            // The designer reads the fields chosen, one name a line, in prive\temp\QuaviZoChampsXMLRes.txt.
            App myApp = Application.Current as App;
            List<string> l = new List<string>();
            foreach (KeyValuePair<string, Champs> o in Liste.SelectedItems) l.Add(o.Key);
            System.IO.File.WriteAllLines(myApp.TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\QuaviZoChampsXMLRes.txt", l, System.Text.Encoding.UTF8);
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
