/*
 * Links a combo box inside a list item to the TVTTemplateDefField that item holds. On load it
 * fills the box from the field's lr list and selects the entry whose _Nom equals the field's
 * Content. When the user picks an entry, its _Nom is written back to Content. The doitTypeCat flag
 * keeps the selection handler idle while loading sets the selection. An image click resets Content
 * and, from the second click on, asks any enclosing editor or preview window to refresh.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using QuaviZo.sources;

// Namespace propre au projet TVT

namespace QuaviZo
{
    public partial class PageCombo : UserControl
    {
        private App myApp = null;
        /// <summary>
        /// Records whether the image has been clicked once; only later clicks trigger the refresh
        /// calls.
        /// </summary>
        bool changed = false;
        bool doitTypeCat = false;
        public PageCombo()
        {
            InitializeComponent();
            myApp = System.Windows.Application.Current as App;
            changed = false;
            doitTypeCat = false;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Turned off during setup so that setting ItemsSource and SelectedIndex does not write
            // back to page.Content through clickCatChanged.
            doitTypeCat = false;
            ListBoxItem LBI = PageCombo.FindParent<ListBoxItem>(sender as UIElement);
            if (LBI != null)
            {
                TVTTemplateDefField page = LBI.Content as TVTTemplateDefField;
                if (page != null)
                {
                    m_Combo.ItemsSource = page.lr;
                    if (page.Content != null && page.Content != "")
                    {
                        if (page.lr != null && page.lr.Count>0)
                        {
                            // There is no break, so if several entries share the name the last
                            // match is selected. Null or empty Content leaves nothing selected.
                            for (int i=0 ; i<page.lr.Count ; i++)
                            {
                                if (page.Content==page.lr[i]._Nom)
                                {
                                    m_Combo.SelectedIndex = i;
                                }
                            }
                        }
                    }
                }
            }
            doitTypeCat = true;
        }
        private void clickCatChanged(object sender, SelectionChangedEventArgs e)
        {
            if (doitTypeCat)
            {
                ListBoxItem LBI = PageCombo.FindParent<ListBoxItem>(sender as UIElement);
                if (LBI != null)
                {
                    TVTTemplateDefField page = LBI.Content as TVTTemplateDefField;
                    if (page != null)
                    {
                        RensListe rl = m_Combo.SelectedItem as RensListe;
                        // Copies the chosen entry's name into the field, the reverse of the
                        // matching done on load.
                        page.Content = rl._Nom;
                    }
                }
            }
        }
        /// <summary>
        /// Walks up the visual tree from the parent and returns the nearest ancestor of type T, or
        /// null.
        /// </summary>
        public static T FindParent<T>(UIElement control) where T : UIElement
        {
            UIElement elementParent = System.Windows.Media.VisualTreeHelper.GetParent(control) as UIElement;
            if (elementParent != null)
            {
                if (elementParent is T) return elementParent as T;
                else return FindParent<T>(elementParent);
            }
            else return default(T);
        }

        private void Image_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem LBI = PageCombo.FindParent<ListBoxItem>(sender as UIElement);
            if (LBI != null)
            {
                TVTTemplateDefField page = LBI.Content as TVTTemplateDefField;
                if (page != null)
                {
                    // This fixed value is written on every click, before the refresh decision.
                    page.Content = "ComboBox";
                }
            }
            // Mise a jour HTML
            if (!changed)
            {
                changed = true;
            }
            else
            {
                // Each window type is looked up on its own, so every matching enclosing window is
                // refreshed, not just the nearest one.
                PageEdit PE = PageCombo.FindParent<PageEdit>(sender as UIElement);
                if (PE != null)
                {
                    PE.update(true);
                }
                BDDWindow BDD = PageCombo.FindParent<BDDWindow>(sender as UIElement);
                if (BDD != null)
                {
                    BDD.updatePreview1(null);
                }
                DashBDDWindow DBDD = PageCombo.FindParent<DashBDDWindow>(sender as UIElement);
                if (DBDD != null)
                {
                    DBDD.updatePreview1(null);
                }
                DasheDesignWindow DD = PageCombo.FindParent<DasheDesignWindow>(sender as UIElement);
                if (DD != null)
                {
                    DD.update(true);
                }
            }
        }
    }
}
