using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for entries of the list a list field takes its values from.
    /// </summary>
    public partial class ChoixIDListes : Window
    {
        /// <summary>The entries chosen in the field's list; empty when cancelled.</summary>
        public List<RensListe> lsel = new List<RensListe>();

        public ChoixIDListes(int typeChamp)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Title = "Listes";
            // The list of a list field is the one its definition names; a field with none takes the list numbered as its type.
            RensListeDef def = null;
            foreach (Champs c in myApp.TELREVEX.telrevex.m_nomsChamps)
                if (c._typeChamp == typeChamp && c._listeDef != null) def = c._listeDef;
            if (def == null)
                foreach (RensListeDef d in myApp.TELREVEX.telrevex.m_RensListeDef)
                    if (d._compteur == typeChamp) def = d;
            if (def != null) Liste.ItemsSource = PickerList.named(def._m_RensListe, r => r._Nom);
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            lsel.Clear();
            foreach (KeyValuePair<string, RensListe> o in Liste.SelectedItems) lsel.Add(o.Value);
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
