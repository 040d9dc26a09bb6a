/*
 * A search-criterion editor bound to a RechercheElementInfo. On load it takes the criterion from
 * its DataContext. update then decides which input is visible: a text box, the category combo, a
 * date picker, a list button or a check box. For _type 1 to 5 that depends on _type alone; for any
 * other _type it depends on the chosen field's _typeChamp. The field picker and the list-item
 * picker write their result into the criterion and call update again. Category choices are copied
 * back through clickCatChanged, gated by doitTypeCat.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QuaviZo.sources;
using DevExpress.Xpf.Grid;

namespace QuaviZo
{
    public partial class SearchString : UserControl
    {

        public App myApp;
        public RechercheElementInfo res = null;
        /// <summary>
        /// The criterion being edited. The pickers and the category combo change this object in
        /// place.
        /// </summary>
        public RechercheElementInfo sourceRes = null;
        /// <summary>
        /// Kept false while update fills the category combo, so the selection changes this causes
        /// are not written into _categorie; it turns true only after the initial category is
        /// selected.
        /// </summary>
        private bool doitTypeCat = false;
        /// <summary>
        /// Lets update open the field picker automatically at most once for this control.
        /// </summary>
        private bool choisirChampFL = false;
        /// <summary>
        /// Lets choisirChamp open the list-item picker automatically at most once, after the first
        /// field is picked.
        /// </summary>
        private bool choisirChampFL1 = false;
       

        public SearchString()
        {
            res = null;
            doitTypeCat = false;
            choisirChampFL = false;
            choisirChampFL1 = false;
            myApp = App.Current as App;
            InitializeComponent();
            buttonForList.Visibility = Visibility.Collapsed;
            dateTimeInput.Visibility = Visibility.Collapsed;
            textToSearchBox.Visibility = Visibility.Visible;
            dateTimeInput.Value = DateTime.Now;
        }

        /// <summary>
        /// Walks up the visual tree one parent at a time and returns the nearest ancestor of type
        /// T. It returns null at the root, or as soon as a parent is not a UIElement, because the
        /// as cast then yields null.
        /// </summary>
        public static T FindParent<T>(UIElement control) where T : UIElement
        {
            UIElement parent = VisualTreeHelper.GetParent(control) as UIElement;
            if (parent != null)
            {
                if (parent is T)
                    return parent as T;
                else
                    return FindParent<T>(parent);
            }
            return null;
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            // This is an explicit cast, so a DataContext of another type throws here; a null
            // DataContext leaves sourceRes null and skips update.
            sourceRes = (RechercheElementInfo)(sender as SearchString).DataContext;
            if (sourceRes != null)
            {
                update();
            }
        }

        /// <summary>
        /// Rebuilds the visible input for the current sourceRes. Any exception is caught and
        /// ignored, so the controls keep whatever state had been set before the failure.
        /// </summary>
        public void update()
        {
            // Cleared first, so that assigning ItemsSource and SelectedItem below does not push
            // selections through clickCatChanged into _categorie.
            doitTypeCat = false;
            try
            {
                // Types 1, 3, 4 and 5 differ only in the label text and all show the free text
                // box; type 2 shows the category combo; any other type is driven by the chosen
                // field.
                switch (sourceRes._type)
                {
                    case 1:
                        typeCat.Visibility = Visibility.Collapsed;
                        field.Content = myApp.TVT.getMessage(921);
                        buttonForList.Visibility = Visibility.Collapsed;
                        dateTimeInput.Visibility = Visibility.Collapsed;
                        textToSearchBox.Visibility = Visibility.Visible;
                        myCheckBox.Visibility = Visibility.Collapsed;
                        textToSearchBox.Focus();
                        break;
                    case 4:
                        typeCat.Visibility = Visibility.Collapsed;
                        field.Content = myApp.TVT.getMessage(920);
                        buttonForList.Visibility = Visibility.Collapsed;
                        dateTimeInput.Visibility = Visibility.Collapsed;
                        textToSearchBox.Visibility = Visibility.Visible;
                        myCheckBox.Visibility = Visibility.Collapsed;
                        textToSearchBox.Focus();
                        break;
                    case 5:
                        typeCat.Visibility = Visibility.Collapsed;
                        field.Content = myApp.TVT.getMessage(153);
                        buttonForList.Visibility = Visibility.Collapsed;
                        dateTimeInput.Visibility = Visibility.Collapsed;
                        textToSearchBox.Visibility = Visibility.Visible;
                        myCheckBox.Visibility = Visibility.Collapsed;
                        textToSearchBox.Focus();
                        break;
                    case 2:
                        field.Content = myApp.TVT.getMessage(387);
                        buttonForList.Visibility = Visibility.Collapsed;
                        dateTimeInput.Visibility = Visibility.Collapsed;
                        textToSearchBox.Visibility = Visibility.Collapsed;
                        typeCat.ItemsSource = myApp.TVT.tvt.m_rensCategory;
                        typeCat.Visibility = Visibility.Visible;
                        myCheckBox.Visibility = Visibility.Collapsed;
                        // A _categorie of 0 selects the first category. Otherwise the category
                        // whose _catNum matches is selected; if none matches, the combo keeps
                        // whatever selection it has.
                        if (sourceRes._categorie == 0)
                        {
                            typeCat.SelectedIndex = 0;
                        }
                        else
                        {
                            for (int i = 0; i < myApp.TVT.tvt.m_rensCategory.Count; i++)
                            {
                                if(myApp.TVT.tvt.m_rensCategory[i]._catNum == sourceRes._categorie)
                                {
                                    typeCat.SelectedItem = myApp.TVT.tvt.m_rensCategory[i];
                                    break;
                                }
                            }
                        }
                        // Enabled only at this point, so from here on only the user's selections
                        // are copied into _categorie.
                        doitTypeCat = true;
                        break;
                    case 3:
                        typeCat.Visibility = Visibility.Collapsed;
                        field.Content = myApp.TVT.getMessage(154);
                        buttonForList.Visibility = Visibility.Collapsed;
                        dateTimeInput.Visibility = Visibility.Collapsed;
                        textToSearchBox.Visibility = Visibility.Visible;
                        myCheckBox.Visibility = Visibility.Collapsed;
                        textToSearchBox.Focus();
                        break;
                    default:
                        typeCat.Visibility = Visibility.Collapsed;
                        if (sourceRes.mChamps != null)
                        {
                            field.Content = sourceRes.mChamps._nomChamp;
                            int typeChamp = sourceRes.mChamps._typeChamp;
                            // Field types 41 to 79 and 101 to 139 are picked from a list. For
                            // example, 50 or 120 shows the list button, while 40, 80 or 140 fall
                            // through to the switch below.
                            if ((typeChamp > 40 && typeChamp < 80) || (typeChamp > 100 && typeChamp < 140))
                            {
                                buttonForList.Visibility = Visibility.Visible;
                                textToSearchBox.Visibility = Visibility.Collapsed;
                                dateTimeInput.Visibility = Visibility.Collapsed;
                                myCheckBox.Visibility = Visibility.Collapsed;
                                if (sourceRes.rens != null)
                                {
                                    // Shows the chosen list entry's _Nom; with no entry yet, the
                                    // label comes from message 31.
                                    buttonForList.Content = sourceRes.rens._Nom;
                                }
                                else
                                {
                                    buttonForList.Content = myApp.TVT.getMessage(31);
                                }
                            }
                            else
                            {
                                switch (sourceRes.mChamps._typeChamp)
                                {
                                    // Types 5, 11 and 12 take a date and 2 and 3 a check box.
                                    // Types 8 to 10 show none of these inputs, and every other
                                    // type shows the text box.
                                    case 5:
                                    case 11:
                                    case 12:
                                        dateTimeInput.Visibility = Visibility.Visible;
                                        buttonForList.Visibility = Visibility.Collapsed;
                                        textToSearchBox.Visibility = Visibility.Collapsed;
                                        myCheckBox.Visibility = Visibility.Collapsed;
                                        break;
                                    case 8:
                                    case 9:
                                    case 10:
                                        dateTimeInput.Visibility = Visibility.Collapsed;
                                        buttonForList.Visibility = Visibility.Collapsed;
                                        textToSearchBox.Visibility = Visibility.Collapsed;
                                        myCheckBox.Visibility = Visibility.Collapsed;
                                        break;
                                    case 2:
                                    case 3:
                                        dateTimeInput.Visibility = Visibility.Collapsed;
                                        buttonForList.Visibility = Visibility.Collapsed;
                                        textToSearchBox.Visibility = Visibility.Collapsed;
                                        myCheckBox.Visibility = Visibility.Visible;
                                        break;

                                    default:
                                        buttonForList.Visibility = Visibility.Collapsed;
                                        dateTimeInput.Visibility = Visibility.Collapsed;
                                        textToSearchBox.Visibility = Visibility.Visible;
                                        myCheckBox.Visibility = Visibility.Collapsed;
                                        textToSearchBox.Focus();
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // No field is chosen yet, so the label is set and the text box shown,
                            // and then the field picker is opened once.
                            field.Content = myApp.TVT.getMessage(897);
                            buttonForList.Visibility = Visibility.Collapsed;
                            dateTimeInput.Visibility = Visibility.Collapsed;
                            textToSearchBox.Visibility = Visibility.Visible;
                            if (!choisirChampFL)
                            {
                                // Set before the call, so no later update opens the picker again,
                                // even when it was cancelled; after that, only clickChoisir
                                // reopens it.
                                choisirChampFL = true;
                                choisirChamp();
                            }
                            textToSearchBox.Focus();
                        }
                        break;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Acts only on criteria of _type 0. It opens the field picker modally over the main window
        /// and, if a field comes back, stores it in mChamps and refreshes the inputs.
        /// </summary>
        private void choisirChamp()
        {
            if (sourceRes == null || sourceRes._type != 0) return;
            try
            {
                ChoixChamp win = new ChoixChamp();
                win.Owner = App.Current.MainWindow;
                win.ShowDialog();
                if (win.res != null)
                {
                    sourceRes.mChamps = win.res;
                    // Refreshes first, so the label and the list button already match the new
                    // field before the list check.
                    update();
                    // The first time a list-type field is picked (the same 41–79 and 101–139
                    // ranges) with no entry set, the list-item picker opens at once; later changes
                    // are left to clickChoisirListItem.
                    if (!choisirChampFL1)
                    {
                        choisirChampFL1 = true;
                        if (sourceRes.mChamps != null)
                        {
                            field.Content = sourceRes.mChamps._nomChamp;
                            int j = sourceRes.mChamps._typeChamp;
                            if ((j > 40 && j < 80) || (j > 100 && j < 140))
                            {
                                if (sourceRes.rens == null)
                                {
                                    choisirListItem();
                                }
                            }
                        }
                    }
                }
            }
            catch
            { }
        }

        private void clickChoisir(object sender, RoutedEventArgs e)
        {
            choisirChamp();
        }

        /// <summary>
        /// Opens the list picker for the field's _typeChamp and keeps only the first entry of its
        /// selection; an empty selection leaves rens unchanged.
        /// </summary>
        private void choisirListItem()
        {
            if (sourceRes.mChamps != null)
            {
                ChoixIDListes win = new ChoixIDListes(sourceRes.mChamps._typeChamp);
                win.Owner = App.Current.MainWindow;
                win.ShowDialog();
                if (win.lsel.Count > 0)
                {
                    sourceRes.rens = win.lsel[0];
                    update();
                }
            }
        }

        private void clickChoisirListItem(object sender, RoutedEventArgs e)
        {
            choisirListItem();
        }

        private void clickCatChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores the selection changes that update itself makes while it fills the combo.
            if(doitTypeCat)
            {
                rensCategory mc = typeCat.SelectedItem as rensCategory;
                if(mc != null)
                {
                    sourceRes._categorie = mc._catNum;
                }
            }
        }
    }
}
