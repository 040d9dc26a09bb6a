/*
 * Dialog that lets the user build an ordered list of search criteria, reorder or delete them, and
 * save or load up to five named presets through the application object. The working list is
 * sourceRes, which the caller may fill before the window loads; onLoaded creates it if it is still
 * null and binds it to myListBox. Every handler that changes sourceRes rebinds myListBox so the
 * list is redrawn. Only clickSearch copies the list reference into res, so a caller reading res
 * after the dialog closes gets null on cancel or on closing the window, and the edited list
 * otherwise.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Serialization;
using System.Timers;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour FieldSearch1.xaml
    /// </summary>
    public partial class FieldSearch1 : Window
    {
        public App myApp;
        /// <summary>
        /// Result read by the caller once the window has closed; it stays null unless the search
        /// button was used.
        /// </summary>
        public List<RechercheElementInfo> res = null;
        /// <summary>
        /// Working list of criteria shown in myListBox and edited in place by every handler;
        /// clickSearch hands this same object over as res, not a copy.
        /// </summary>
        public List<RechercheElementInfo> sourceRes = null;

        public FieldSearch1()
        {
            res = null;
            this.myApp = Application.Current as App;
            this.DataContext = this;
            InitializeComponent();
        }

        private void onLoaded(object sender, RoutedEventArgs e) {
            // The preset list must be initialised before it is indexed below; the loop reads
            // entries 0 to 4, so it needs at least five.
            myApp.initPresetRecherche();

            for (int i = 0; i < 5; i++)
            {
                RechercheElementInfoPreset tmp = myApp.RechercheElementInfoPresetList[i];
                string txt;
                // An empty preset name falls back to message 901 followed by the one-based slot
                // number, so index 2 shows that text plus " 3".
                if (tmp.presetName != "")
                {
                    txt = tmp.presetName;
                }
                else {
                    txt = myApp.TVT.getMessage(901) + " " + (i + 1).ToString();
                }

                // Only indices 0 to 3 have a label assigned here, to Preset1 through Preset4.
                switch (i)
                {
                    case 0:
                        Preset1.Content = txt;
                        break;

                    case 1:
                        Preset2.Content = txt;
                        break;

                    case 2:
                        Preset3.Content = txt;
                        break;

                    case 3:
                        Preset4.Content = txt;
                        break;
                }
            }

            // A list supplied by the caller before loading is kept; otherwise the dialog starts
            // empty.
            if (sourceRes == null)
            {
                sourceRes = new List<RechercheElementInfo>();
            }
            myListBox.ItemsSource = sourceRes;
        }

        private void onClosed(object sender, EventArgs e)
        {
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void clickSearch(object sender, RoutedEventArgs e)
        {
            res = sourceRes;
            Close();
        }

        /// <summary>
        /// The five fixed add handlers differ only in the type code given to the new blank
        /// criterion: 5, 4, 1, 2 and 3, in the order they appear.
        /// </summary>
        private void addTitleClick(object sender, RoutedEventArgs e) {
            RechercheElementInfo mChamp = new RechercheElementInfo();
            mChamp.type = 5;
            sourceRes.Add(mChamp);
            // List<T> raises no collection-change notification, so ItemsSource is cleared and set
            // again to force the ListBox to redraw; assigning the same instance alone would not
            // refresh it.
            myListBox.ItemsSource = null;
            myListBox.ItemsSource = sourceRes;
        }

        private void addNameClick(object sender, RoutedEventArgs e)
        {
            RechercheElementInfo mChamp = new RechercheElementInfo();
            mChamp.type = 4;
            sourceRes.Add(mChamp);
            myListBox.ItemsSource = null;
            myListBox.ItemsSource = sourceRes;
        }

        private void addTitleOrNameClick(object sender, RoutedEventArgs e) {
            RechercheElementInfo mChamp = new RechercheElementInfo();
            mChamp.type = 1;
            sourceRes.Add(mChamp);
            myListBox.ItemsSource = null;
            myListBox.ItemsSource = sourceRes;
        }

        private void addCategorieClick(object sender, RoutedEventArgs e) {
            RechercheElementInfo mChamp = new RechercheElementInfo();
            mChamp.type = 2;
            sourceRes.Add(mChamp);
            myListBox.ItemsSource = null;
            myListBox.ItemsSource = sourceRes;
        }

        private void addDescriptionClick(object sender, RoutedEventArgs e) {
            RechercheElementInfo mChamp = new RechercheElementInfo();
            mChamp.type = 3;
            sourceRes.Add(mChamp);
            myListBox.ItemsSource = null;
            myListBox.ItemsSource = sourceRes;
        }

        /// <summary>
        /// Asks for a field through ChoixChamp; nothing is added if that dialog returns no field.
        /// </summary>
        private void addChampClick(object sender, RoutedEventArgs e) {
            RechercheElementInfo mChamp = new RechercheElementInfo();
            // Any exception raised by the dialogs is swallowed; if it occurs before the Add, the
            // list is left unchanged.
            try
            {
                ChoixChamp d = new ChoixChamp();
                d.Owner = Application.Current.MainWindow;
                d.ShowDialog();

                if (d.res != null) {
                    mChamp.mChamps = d.res;
                    int nump = mChamp.mChamps._typeChamp;
                    // Field types 41 to 79 and 101 to 139 need a second choice from ChoixIDListes,
                    // built with the type number; the first selected entry becomes rens, and with
                    // no selection critere is set to 6 instead. Type 50 opens the second dialog,
                    // while 80 or 100 does not.
                    if ((nump > 40 && nump < 80) || (nump > 100 && nump < 140))
                    {
                        ChoixIDListes d1 = new ChoixIDListes(nump);
                        d1.Owner = Application.Current.MainWindow;
                        d1.ShowDialog();
                        if (d1.lsel.Count > 0)
                        {
                            mChamp.rens = d1.lsel[0];
                        }
                        else
                        {
                            mChamp.critere = 6;
                        }
                    }
                    sourceRes.Add(mChamp);
                    myListBox.ItemsSource = null;
                    myListBox.ItemsSource = sourceRes;
                }                
            }
            catch { }
        }

        /// <summary>
        /// Removes the selected criterion and keeps a selection at the same position, or on the new
        /// last item when the removed one was last; with nothing selected, the first criterion is
        /// removed instead.
        /// </summary>
        private void clickDeleteCriteria(object sender, RoutedEventArgs e) {
            if (myListBox.SelectedItem != null)
            {
                RechercheElementInfo current = myListBox.SelectedItem as RechercheElementInfo;
                if (current != null)
                {
                    // The index is read before rebinding, since clearing ItemsSource drops the
                    // selection. With three items, deleting index 2 leaves two, 2 is not below 2,
                    // so index 1 is selected.
                    int indx = myListBox.SelectedIndex;
                    sourceRes.Remove(current);
                    myListBox.ItemsSource = null;
                    myListBox.ItemsSource = sourceRes;
                    if (sourceRes.Count > 0)
                    {
                        if (indx < sourceRes.Count)
                        {
                            myListBox.SelectedIndex = indx;
                        }
                        else {
                            myListBox.SelectedIndex = sourceRes.Count - 1;
                        }
                    }
                }
            }
            else {
                if (sourceRes.Count > 0)
                {
                    sourceRes.RemoveAt(0);
                    myListBox.ItemsSource = null;
                    myListBox.ItemsSource = sourceRes;
                    if (sourceRes.Count > 0)
                        myListBox.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Holding exactly Ctrl, with no other modifier, saves the current criteria into slot num;
        /// a plain click replaces the working list with the one loaded from that slot.
        /// </summary>
        private void presetClick(int num) {
            if (sourceRes == null) return;
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                #region ecriture_preset
                string curName = myApp.RechercheElementInfoPresetList[num].presetName;

                AskOneString d = new AskOneString(myApp.TVT.getMessage(902), myApp.TVT.getMessage(903), curName);
                d.Owner = Application.Current.MainWindow;
                d.ShowDialog();
                // The name and button label change only when the name dialog returns com 1, but
                // the criteria are saved below in either case.
                if (d.com == 1)
                {
                    myApp.RechercheElementInfoPresetList[num].presetName = d.res;
                    switch (num)
                    {
                        case 0:
                            Preset1.Content = d.res;
                            break;

                        case 1:
                            Preset2.Content = d.res;
                            break;

                        case 2:
                            Preset3.Content = d.res;
                            break;

                        case 3:
                            Preset4.Content = d.res;
                            break;
                    }
                }

                myApp.savePresetRecherche(num, sourceRes);
                myApp.TVTMessageBox(myApp.TVT.getMessage(904));
                #endregion
            }
            else {
                //lecture du preset
                sourceRes = myApp.loadPresetRecherche(num);
                // sourceRes now refers to the list returned by loadPresetRecherche, so the ListBox
                // is rebound to that new object.
                myListBox.ItemsSource = null;
                myListBox.ItemsSource = sourceRes;
            }
        }


        /// <summary>
        /// Preset buttons map to zero-based slots 0 to 4.
        /// </summary>
        private void preset1Click(object sender, RoutedEventArgs e) {
            presetClick(0);
        }

        private void preset2Click(object sender, RoutedEventArgs e) {
            presetClick(1);
        }

        private void preset3Click(object sender, RoutedEventArgs e) {
            presetClick(2);
        }

        private void preset4Click(object sender, RoutedEventArgs e) {
            presetClick(3);
        }

        private void preset5Click(object sender, RoutedEventArgs e) {
            presetClick(4);
        }

        /// <summary>
        /// Moves the selected criterion to the front; ListBox indices match sourceRes because it is
        /// the bound source. The item is reselected by reference after rebinding so repeated moves
        /// keep acting on it.
        /// </summary>
        private void clickTop(object sender, RoutedEventArgs e)
        {
            int p_indx = myListBox.SelectedIndex;
            if (p_indx == -1) return;
            int p_ix = p_indx;
            //remonte le plus haut possible
            if (p_ix > 0)
            {
                RechercheElementInfo o = sourceRes[p_ix];
                sourceRes.RemoveAt(p_ix);
                sourceRes.Insert(0, o);

                myListBox.ItemsSource = null;
                myListBox.ItemsSource = sourceRes;
                myListBox.SelectedItem = o;
            }
        }

        private void clickUp(object sender, RoutedEventArgs e)
        {
            int p_indx = myListBox.SelectedIndex;
            if (p_indx == -1) return;
            int p_ix = p_indx;
            //remonte d'une position
            if (p_ix > 0)
            {
                RechercheElementInfo o = sourceRes[p_ix];
                sourceRes.RemoveAt(p_ix);
                // Removing first and inserting at p_ix - 1 swaps it with its predecessor: an item
                // at index 3 lands at 2.
                sourceRes.Insert(p_ix - 1, o);

                myListBox.ItemsSource = null;
                myListBox.ItemsSource = sourceRes;
                myListBox.SelectedItem = o;
            }
        }

        private void clickDown(object sender, RoutedEventArgs e)
        {
            int p_indx = myListBox.SelectedIndex;
            if (p_indx == -1) return;
            int p_ix = p_indx;
            //descend d'une position
            if (p_ix < sourceRes.Count)
            {
                RechercheElementInfo o = sourceRes[p_ix];
                if (p_ix < sourceRes.Count - 1)
                {
                    sourceRes.RemoveAt(p_ix);
                    sourceRes.Insert(p_ix + 1, o);
                }
                else {
                    sourceRes.RemoveAt(p_ix);
                    sourceRes.Add(o);
                }

                myListBox.ItemsSource = null;
                myListBox.ItemsSource = sourceRes;
                myListBox.SelectedItem = o;

            }
        }

        private void clickBottom(object sender, RoutedEventArgs e)
        {
            int p_indx = myListBox.SelectedIndex;
            if (p_indx == -1) return;
            int p_ix = p_indx;
            //descend le plus bas possible
            if (p_ix < sourceRes.Count - 1)
            {
                RechercheElementInfo o = sourceRes[p_ix];
                sourceRes.RemoveAt(p_ix);
                sourceRes.Add(o);

                myListBox.ItemsSource = null;
                myListBox.ItemsSource = sourceRes;
                myListBox.SelectedItem = o;
            }
        }
    }
}
