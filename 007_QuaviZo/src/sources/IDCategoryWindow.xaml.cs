/*
 * Window for editing the category list held in myApp.TVT.tvt.m_rensCategory together with two
 * option values in tvto.bufVX: the category count at index 28 and a sort flag in bit 0 of index
 * 29. The list and mRensCategoryDef, the category being edited, are changed in place by the
 * selection, in-place editing, colour and reordering handlers; nothing is written to storage until
 * clickSaveModif. That method detects list changes by comparing a fresh serialization with the
 * snapshot taken in initListes, and uses doitSauverPal, also set by clickModifyColor, to decide
 * whether the options must be saved. Entry 0 of the list stays first: no move handler shifts it or
 * places another item above it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour IDCategoryWindow.xaml
    /// </summary>
    public partial class IDCategoryWindow : Window
    {
        public App myApp;
        /// <summary>
        /// Serialized copy of the category list taken in initListes; clickSaveModif compares
        /// against it to detect edits.
        /// </summary>
        private string originalRensListeDef;

        /// <summary>
        /// Category currently being edited; outside readers see a read-only dependency property,
        /// and only code in this assembly can set it, so bindings are notified on each change.
        /// </summary>
        public rensCategory mRensCategoryDef
        {
            get { return (rensCategory)GetValue(mRensCategoryDefProperty); }
            internal set { SetValue(mRensCategoryDefPropertyKey, value); }
        }
        private static readonly DependencyPropertyKey mRensCategoryDefPropertyKey =
    DependencyProperty.RegisterReadOnly("mRensCategoryDef", typeof(rensCategory), typeof(IDCategoryWindow),

            new UIPropertyMetadata(
    null));
        /// <summary>
        /// La propriété de dépendance en lecture seule mRensCategoryDef.
        /// </summary>
        public static readonly DependencyProperty mRensCategoryDefProperty
            = mRensCategoryDefPropertyKey.DependencyProperty;

        /// <summary>
        /// Set when an option or colour kept outside the category list has changed, so that
        /// clickSaveModif also calls sauveOptions.
        /// </summary>
        public bool doitSauverPal = false;
        /// <summary>
        /// Ids collected without duplicates by ajouteAListeASignaler; it stays null until the first
        /// id is added.
        /// </summary>
        public List<int> listeASignaler = null;

        public IDCategoryWindow()
        {
            this.myApp = Application.Current as App;
            this.DataContext = this;
            InitializeComponent();
            initListes();

            // A stored count outside 1 to 46 is shown as 46, the same fallback clickSaveModif uses
            // when comparing.
            int numberOfCat = myApp.TVT.tvt.tvto.bufVX[28];
            if (numberOfCat <= 0 || numberOfCat > 46) numberOfCat = 46;
            this.numberOfCat.Text = numberOfCat.ToString();

            numberOfCat = myApp.TVT.tvt.tvto.bufVX[29];
            // Only bit 0 of index 29 is read as the sort flag; the other bits are ignored here and
            // kept by clickSaveModif.
            if ((numberOfCat & 1) != 0)
            {
                sortOrder.IsChecked = true;
            }
            else {
                sortOrder.IsChecked = false;
            }
        }

        /// <summary>
        /// Initialisation des listes
        /// </summary>
        public void initListes()
        {
            Liste.ItemsSource = null;
            Liste.ItemsSource = myApp.TVT.tvt.m_rensCategory;
            // The first entry becomes the initial current category, and the snapshot is taken
            // before any edit, so later changes, reordering included, produce a different
            // serialization.
            mRensCategoryDef = myApp.TVT.tvt.m_rensCategory[0];
            originalRensListeDef = myApp.TVT.SerializeObject(myApp.TVT.tvt.m_rensCategory);
        }

        private void clickNewListe(object sender, RoutedEventArgs e)
        {

        }

        private void clickDeleteListe(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Rebinding clears the selection, which raises this event again with a null item that is
        /// ignored; restoring the selection raises it once more with the item already current, so
        /// the reference test stops the recursion.
        /// </summary>
        private void ListeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Liste.SelectedItem != null)
            {
                rensCategory current = Liste.SelectedItem as rensCategory;
                if (current != mRensCategoryDef)
                {
                    mRensCategoryDef = current;
                    Liste.ItemsSource = null;
                    Liste.ItemsSource = myApp.TVT.tvt.m_rensCategory;
                    Liste.SelectedItem = mRensCategoryDef;
                }
            }
        }

        private void pkd1(object sender, KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Both key handlers forward the event to the base Window preview handler; this one also
        /// makes F2 start in-place editing of the selected category.
        /// </summary>
        private void pkd(object sender, KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.F2)
            {
                rensCategory current = Liste.SelectedItem as rensCategory;
                setEditMode(current);
            }
        }

        /// <summary>
        /// Walks from the generated ListBoxItem to its ContentPresenter, the Grid that is the
        /// presenter's first visual child, and the element named EditT in it; any missing step,
        /// such as a container not generated yet, does nothing, as does a block that is not
        /// editable.
        /// </summary>
        private void setEditMode(rensCategory current)
        {
            if (current != null)
            {
                ListBoxItem item = Liste.ItemContainerGenerator.ContainerFromItem(current) as ListBoxItem;
                if (item != null)
                {
                    ContentPresenter presenter = myApp.FindVisualChild<ContentPresenter>(item);
                    if (presenter != null)
                    {
                        Grid grid = VisualTreeHelper.GetChild(presenter, 0) as Grid;
                        if (grid != null)
                        {
                            EditableTextBlock editText = grid.FindName("EditT") as EditableTextBlock;
                            if (editText != null)
                            {
                                if (editText.IsEditable) editText.IsInEditMode = true;
                            }
                        }
                    }
                }
            }
        }

        private void clickEditListe(object sender, EventArgs e)
        {
            rensCategory current = Liste.SelectedItem as rensCategory;
            if (current != null)
            {
                setEditMode(current);
            }
        }

        /// <summary>
        /// Records id once: the list is created on the first call and later duplicates are skipped.
        /// </summary>
        public void ajouteAListeASignaler(int id)
        {
            if (listeASignaler == null)
            {
                listeASignaler = new List<int>();
                listeASignaler.Add(id);
            }
            else {
                bool dejaPresent = listeASignaler.Any(cus => cus == id);
                if (!dejaPresent)
                {
                    listeASignaler.Add(id);
                }
            }
        }

        /// <summary>
        /// Applies the option fields, renumbers the categories, then saves whatever changed,
        /// showing message 916 once if anything was written.
        /// </summary>
        private void clickSaveModif(object sender, RoutedEventArgs e)
        {
            int oldSortOrder = 0;
            int newSortOrder = 0;
            int bufVX = myApp.TVT.tvt.tvto.bufVX[29];
            if ((bufVX & 1) != 0)
            {
                oldSortOrder = 1;
            }
            if (sortOrder.IsChecked == true) {
                newSortOrder = 1;
            }
            if (oldSortOrder != newSortOrder) {
                // Clears bit 0 by subtracting 1 when it is set, then adds the new flag, so other
                // bits survive: 5 with the box unchecked becomes 4, and 4 with it checked becomes
                // 5.
                if ((bufVX & 1) != 0) bufVX--;
                bufVX = bufVX + newSortOrder;
                myApp.TVT.tvt.tvto.bufVX[29] = bufVX;
                doitSauverPal = true;
            }

            // A non-numeric count is dropped by the empty catch. A value from 1 to 46 that differs
            // from the effective stored one is written and message 915 shown; any valid value
            // marks the options for saving, even when unchanged.
            try {
                int nbCat = int.Parse(this.numberOfCat.Text);
                if (nbCat > 0 && nbCat <= 46)
                {
                    int numberOfCat = myApp.TVT.tvt.tvto.bufVX[28];
                    if (numberOfCat <= 0 || numberOfCat > 46) numberOfCat = 46;
                    if (nbCat != numberOfCat) {

                        myApp.TVT.tvt.tvto.bufVX[28] = nbCat;
                        myApp.TVTMessageBox(myApp.TVT.getMessage(915));
                    }
                    doitSauverPal = true;
                }
            } catch { }

            //on s'assure que les n° de catégories sont ok
            if (myApp.TVT.tvt.m_rensCategory.Count > 1)
            {
                // Each category from index 1 gets its position as its number in _bufVX[0], so
                // reordering changes the numbers; entry 0 is not renumbered. This runs before
                // serializing, so the comparison below sees the new numbers.
                for (int i = 1; i < myApp.TVT.tvt.m_rensCategory.Count; i++)
                {
                    myApp.TVT.tvt.m_rensCategory[i]._bufVX[0] = i;
                }
            }


            bool doitAuMoinsUnSave = false;
            //On vérifie si la liste des catégories a été modifiée, et si oui on sauvegarde
            string liste = myApp.TVT.SerializeObject(myApp.TVT.tvt.m_rensCategory);
            // Only a serialization that differs from the snapshot triggers saveModifRensCategory;
            // the snapshot is not refreshed afterwards.
            if (liste != originalRensListeDef)
            {
                myApp.saveModifRensCategory();
                doitAuMoinsUnSave = true;
            }

            if (doitSauverPal) {
                myApp.sauveOptions();
                doitAuMoinsUnSave = true;
            }

            if (doitAuMoinsUnSave) {
                myApp.TVTMessageBox(myApp.TVT.getMessage(916));
            }
        }

        private void onClosed(object sender, EventArgs e)
        {
        }

        private void clickModifyColor(object sender, RoutedEventArgs e)
        {
            // Category 0 has no editable colour and gets message 913; numbers outside 1 to 45 are
            // ignored.
            int catNum = mRensCategoryDef.catNum;
            if (catNum == 0) {
                myApp.TVTMessageBox(myApp.TVT.getMessage(913));
                return;
            }
            if (catNum < 0 || catNum >= 46) return; 

            System.Windows.Media.Color ancienneCouleur = myApp.QuaviZoColors[catNum].Color;
            AskOneColor d = new AskOneColor("", ancienneCouleur);
            d.Owner = Application.Current.MainWindow;
            d.ShowDialog();
            if (d.com == 1)
            {
                // Colours 1 to 15 are kept in bufVX at 12 + catNum, indices 13 to 27, and colours
                // 16 to 45 in bufVX1 at catNum - 16; category 20 goes to bufVX1[4].
                if (catNum < 16)
                    myApp.TVT.tvt.tvto.bufVX[12 + catNum] = (int)myApp.convertColorToUInt32(d.res);
                else
                    myApp.TVT.tvt.tvto.bufVX1[catNum-16] = (int)myApp.convertColorToUInt32(d.res);

                // The palette is rebuilt from those buffers before the notification below, so the
                // refreshed UI reads the new colour.
                myApp.fabriquePaletteCouleur();
                //notifier le changement de propriete pour que l'ui puisse s'adapter
                mRensCategoryDef.catNum = 0;
                mRensCategoryDef.catNum= catNum;

                // The colour stays in memory only until clickSaveModif sees this flag and calls
                // sauveOptions.
                doitSauverPal = true;
            }
        }

        /// <summary>
        /// Move handlers find the current category by reference, not through the ListBox index. Top
        /// reinserts it at index 1, below the fixed entry 0, and acts only when it is at index 2 or
        /// later.
        /// </summary>
        private void clickTop(object sender, RoutedEventArgs e)
        {
            if (Liste.SelectedItem != null)
            {
                int ix = 0;
                for (; ix < myApp.TVT.tvt.m_rensCategory.Count; ix++)
                {
                    if (mRensCategoryDef == myApp.TVT.tvt.m_rensCategory[ix])
                    {
                        break;
                    }
                }
                if (ix > 1)
                {
                    myApp.TVT.tvt.m_rensCategory.RemoveAt(ix);
                    myApp.TVT.tvt.m_rensCategory.Insert(1, mRensCategoryDef);
                    Liste.ItemsSource = null;
                    Liste.ItemsSource = myApp.TVT.tvt.m_rensCategory;
                }
            }
        }

        private void clickUp(object sender, RoutedEventArgs e)
        {
            if (Liste.SelectedItem != null)
            {
                int ix = 0;
                for (; ix < myApp.TVT.tvt.m_rensCategory.Count; ix++)
                {
                    if (mRensCategoryDef == myApp.TVT.tvt.m_rensCategory[ix])
                    {
                        break;
                    }
                }
                // Index 1 cannot go up because it would pass entry 0; from index 3 the item moves
                // to 2.
                if (ix > 1)
                {
                    myApp.TVT.tvt.m_rensCategory.RemoveAt(ix);
                    myApp.TVT.tvt.m_rensCategory.Insert(ix - 1, mRensCategoryDef);
                    Liste.ItemsSource = null;
                    Liste.ItemsSource = myApp.TVT.tvt.m_rensCategory;
                }
            }
        }

        private void clickDown(object sender, RoutedEventArgs e)
        {
            if (Liste.SelectedItem != null)
            {
                int ix = 0;
                for (; ix < myApp.TVT.tvt.m_rensCategory.Count; ix++)
                {
                    if (mRensCategoryDef == myApp.TVT.tvt.m_rensCategory[ix])
                    {
                        break;
                    }
                }
                // Entry 0 never moves down, and an item not found leaves ix at Count and is
                // skipped. When the item is already last, it is removed and appended back, leaving
                // the order unchanged.
                if (ix > 0 && ix < myApp.TVT.tvt.m_rensCategory.Count)
                {
                    if (ix < myApp.TVT.tvt.m_rensCategory.Count - 1)
                    {
                        myApp.TVT.tvt.m_rensCategory.RemoveAt(ix);
                        myApp.TVT.tvt.m_rensCategory.Insert(ix + 1, mRensCategoryDef);
                    }
                    else {
                        myApp.TVT.tvt.m_rensCategory.RemoveAt(ix);
                        myApp.TVT.tvt.m_rensCategory.Add(mRensCategoryDef);
                    }
                    Liste.ItemsSource = null;
                    Liste.ItemsSource = myApp.TVT.tvt.m_rensCategory;
                }
            }
        }

        private void clickBottom(object sender, RoutedEventArgs e)
        {
            if (Liste.SelectedItem != null)
            {
                int ix = 0;
                for (; ix < myApp.TVT.tvt.m_rensCategory.Count; ix++)
                {
                    if (mRensCategoryDef == myApp.TVT.tvt.m_rensCategory[ix])
                    {
                        break;
                    }
                }
                // Any found item other than entry 0 is moved to the end; one already last is
                // removed and appended back unchanged.
                if (ix > 0 && ix < myApp.TVT.tvt.m_rensCategory.Count)
                {
                    myApp.TVT.tvt.m_rensCategory.RemoveAt(ix);
                    myApp.TVT.tvt.m_rensCategory.Add(mRensCategoryDef);
                    Liste.ItemsSource = null;
                    Liste.ItemsSource = myApp.TVT.tvt.m_rensCategory;
                }
            }
        }
    }
}
