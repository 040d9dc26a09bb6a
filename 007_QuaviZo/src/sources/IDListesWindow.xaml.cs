/*
 * Edits the App's m_RensListeDef collection in place: the upper list shows the definitions,
 * selecting one fills the entries list, and each add or delete changes a collection and then
 * refreshes the affected list. No saving happens here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace QuaviZo.sources
{
    /// <summary>
    /// The lists the list fields take their values from (m_RensListeDef): lists and their entries, added and removed.
    /// </summary>
    public partial class IDListesWindow : Window
    {
        private RensListeDef def = null;

        public IDListesWindow()
        {
            InitializeComponent();
            Title = "Listes";
            showLists();
        }

        private List<RensListeDef> all { get { return (Application.Current as App).TELREVEX.telrevex.m_RensListeDef; } }

        private void showLists()
        {
            // Cleared first so the control rebuilds from the collection's current contents.
            lists.ItemsSource = null;
            lists.ItemsSource = PickerList.named(all, d => d._Nom);
        }

        private void listChanged(object sender, SelectionChangedEventArgs e)
        {
            def = lists.SelectedValue as RensListeDef;
            entries.ItemsSource = null;
            if (def != null) entries.ItemsSource = PickerList.named(def._m_RensListe, r => r._Nom);
        }

        private void clickAddList(object sender, RoutedEventArgs e)
        {
            // Names are trimmed, blank ones are ignored and duplicates are not checked.
            if (listName.Text.Trim() == "") return;
            // The new counter is one above the highest, or 1 when the collection is empty:
            // counters 1, 3, 4 give 5. Deleting the highest lets its counter be handed out again.
            all.Add(new RensListeDef { _Nom = listName.Text.Trim(), _compteur = all.Count == 0 ? 1 : all.Max(d => d._compteur) + 1 });
            showLists();
        }

        private void clickDeleteList(object sender, RoutedEventArgs e)
        {
            if (def == null) return;
            all.Remove(def);
            showLists();
        }

        private void clickAddEntry(object sender, RoutedEventArgs e)
        {
            if (def == null || entryName.Text.Trim() == "") return;
            def._m_RensListe.Add(new RensListe { _Nom = entryName.Text.Trim(), _compteur = def._m_RensListe.Count == 0 ? 1 : def._m_RensListe.Max(r => r._compteur) + 1 });
            // Called with nulls only to rebuild the entries from the still-selected list.
            listChanged(null, null);
        }

        private void clickDeleteEntry(object sender, RoutedEventArgs e)
        {
            RensListe r = entries.SelectedValue as RensListe;
            if (def == null || r == null) return;
            def._m_RensListe.Remove(r);
            listChanged(null, null);
        }
    }
}
