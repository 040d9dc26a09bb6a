/*
 * Shows one zone of a multizone command as a list row and lets the user set, clear or open what
 * the zone points to. The ListBox subclass gives rows alternating indexes and takes each
 * container's template from its selector, which returns the single ligneMultizoneCommand template
 * for every non-null item. The row control keeps its bound MZElementInfo in sourceRes when loaded.
 * The click, Ctrl-click and drop handlers then edit its mid, typed and text together and, where
 * those windows are open, ask the two start properties windows to refresh through maj. The click
 * handlers expect onLoaded to have run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// List box whose rows can be styled by alternation index and whose containers get their
    /// template straight from ItemTemplateSelector.
    /// </summary>
    public class ligneMultizoneCommandListBox : System.Windows.Controls.ListBox
    {
        private App myApp;
        public ligneMultizoneCommandListBox()
        {
            myApp = System.Windows.Application.Current as App;
            // With a count of 2, generated containers get AlternationIndex 0, 1, 0, 1 and so on,
            // which row styles can bind to.
            this.AlternationCount = 2;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            var lbi = element as ListBoxItem;
            if (lbi != null)
            {
                // The template goes on the container itself, so ItemTemplateSelector must be set
                // before items are generated; the call is made without a null check.
                lbi.ContentTemplate = this.ItemTemplateSelector.SelectTemplate(item, this);
            }
        }

        private static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

    }

    public class ligneMultizoneCommandTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        public System.Windows.DataTemplate ligneMultizoneCommand { get; set; }

        /// <summary>
        /// Returns the same template for every non-null item; a null item gets no template.
        /// </summary>
        public override System.Windows.DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            if (item != null)
            {
                return this.ligneMultizoneCommand;
            }
            else
                return null;
        }

    }
    public partial class ligneMultizoneCommand : UserControl
    {
        public App myApp;
        public ligneMultizoneCommand()
        {
            myApp = System.Windows.Application.Current as App;
            InitializeComponent();
        }
        /// <summary>
        /// Zone data read and changed by every handler below. A mid of 0 is treated as empty:
        /// Clickze then creates a design instead of opening one.
        /// </summary>
        public MZElementInfo sourceRes = null;

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached to the control itself. A DataContext of another type makes
            // this cast throw, and a null one leaves sourceRes null.
            sourceRes = (MZElementInfo)(sender as ligneMultizoneCommand).DataContext;

        }



        public static T FindParent<T>(UIElement control) where T : UIElement
        {
            UIElement parent = VisualTreeHelper.GetParent(control) as UIElement;

            if (parent != null)
            {

                if (parent is T)
                    return parent as T;

                return FindParent<T>(parent);
            }

            return null;
        }
        /// <summary>
        /// Ctrl-click empties the zone in either mode; a plain click picks something only in
        /// modeSpecial.
        /// </summary>
        private void zoneClick(object sender, MouseButtonEventArgs e)
        {
            // Bitwise test, so Ctrl still counts when Shift or Alt is held as well.
            if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                sourceRes.mid = 0;
                sourceRes.typed = 0;
                sourceRes.text = "";
                // Clearing here refreshes the properties windows even in modeSpecial, unlike the
                // clear in Clickze.
                if (myApp.wPropertiesSEILCommandeMZStart != null)
                    myApp.wPropertiesSEILCommandeMZStart.maj();
                if (myApp.wPropertiesSEILCommandeMZBackStart != null)
                    myApp.wPropertiesSEILCommandeMZBackStart.maj();
                return;
            }
            if (sourceRes.modeSpecial)
            {
                AskOneMediaAll ma = new AskOneMediaAll();
                ma.Owner = System.Windows.Application.Current.MainWindow;
                ma.ShowDialog();
                // A res of 0 leaves the zone unchanged.
                if (ma.res != 0)
                {
                    sourceRes.mid = ma.res;
                    sourceRes.typed = ma.resType;
                    String nom = "";
                    // A typed value of 2 takes the name from sgl; any other value reads mil and
                    // replaces typed with the item's own type. Example: resType 3 and res 15 give
                    // text mil[15].name and typed mil[15].type. No refresh is requested on this
                    // path.
                    switch (sourceRes.typed)
                    {
                        case 2:
                            nom = myApp.sgl[sourceRes.mid].name;
                            break;
                        default:
                            nom = myApp.mil[sourceRes.mid].name;
                            sourceRes.typed = myApp.mil[sourceRes.mid].type;
                            break;
                    }
                    sourceRes.text = nom;
                }
            }
        }


        /// <summary>
        /// Ctrl-click empties the zone; otherwise a set zone is opened and an empty one gets a
        /// newly created design.
        /// </summary>
        private void Clickze(object sender, RoutedEventArgs e)
        {
            if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                sourceRes.mid = 0;
                sourceRes.typed = 0;
                sourceRes.text = "";
                // In modeSpecial the zone is cleared without refreshing the properties windows.
                if (sourceRes.modeSpecial == false)
                {
                    if (myApp.wPropertiesSEILCommandeMZStart != null)
                        myApp.wPropertiesSEILCommandeMZStart.maj();
                    if (myApp.wPropertiesSEILCommandeMZBackStart != null)
                        myApp.wPropertiesSEILCommandeMZBackStart.maj();
                }
                return;
            }
            if (sourceRes.mid != 0)
            {
                if (sourceRes.modeSpecial == false)
                {
                    // typed 0 and 1 open the properties of mil item mid with different property
                    // types, 2 shows group mid, and 4 opens T_DE_RSS properties. Any other value,
                    // and any set zone in modeSpecial, does nothing.
                    switch (sourceRes.typed)
                    {
                        case 0:
                            myApp.nePasAfficherLesProprietes = false;
                            MediaItems mi = myApp.mil[sourceRes.mid];
                            myApp.openProperties((int)PropertiesWindow.PropertiesType.T_DE_DESSIN_ANIME, (int)PropertiesWindow.ModeLed.MODE_LED_YES, mi, 49);
                            break;
                        case 1:
                            myApp.nePasAfficherLesProprietes = false;
                            MediaItems mi1 = myApp.mil[sourceRes.mid];
                            myApp.openProperties((int)PropertiesWindow.PropertiesType.T_DE_PICTURES, (int)PropertiesWindow.ModeLed.MODE_LED_YES, mi1, 50);
                            break;
                        case 2:
                            myApp.montreGroup(sourceRes.mid, true);
                            break;
                        case 4:
                            myApp.nePasAfficherLesProprietes = false;
                            MediaItems mi2 = myApp.mil[sourceRes.mid];
                            myApp.openProperties((int)PropertiesWindow.PropertiesType.T_DE_RSS, (int)PropertiesWindow.ModeLed.MODE_LED_YES, mi2, 18);
                            break;
                    }
                }
            }
            else
            {
                int tx, ty;
                // The Back zone sizes the new design from _maxx/_maxy, and any other zone uses
                // _tx/_ty. The name comparison is case-sensitive.
                if (sourceRes._nomZone == "Back")
                {
                    tx = sourceRes._maxx;
                    ty = sourceRes._maxy;
                }
                else
                {
                    tx = sourceRes._tx;
                    ty = sourceRes._ty;
                }
                String o = "";
                int n = 0;
                // createDesign returns the new design's name and id through o and n, and on false
                // the zone stays empty. Unlike the open path, this also runs in modeSpecial, but
                // there the refresh is skipped.
                if (myApp.createDesign(ref o, ref n, tx, ty))
                {
                    sourceRes.text = o;
                    sourceRes.mid = n;
                    sourceRes.typed = 0;
                    if (sourceRes.modeSpecial == false)
                    {
                        if (myApp.wPropertiesSEILCommandeMZStart != null)
                            myApp.wPropertiesSEILCommandeMZStart.maj();
                        if (myApp.wPropertiesSEILCommandeMZBackStart != null)
                            myApp.wPropertiesSEILCommandeMZBackStart.maj();
                    }
                }
            }
        }

        /// <summary>
        /// Drops are ignored until onLoaded has set sourceRes, and also in modeSpecial.
        /// </summary>
        private void DropZone(object sender, DragEventArgs e)
        {
            if (sourceRes == null) return;
            if (sourceRes.modeSpecial) return;
            myDragAndDropClass p = null;
            // A serialized string payload is tried first; only if that yields nothing is the
            // payload read as a myDragAndDropClass object.
            if (e.Data.GetDataPresent(DataFormats.Serializable))
            {
                string s = e.Data.GetData(DataFormats.Serializable) as string;
                if (s != null)
                {
                    p = new myDragAndDropClass();
                    p = (myDragAndDropClass)myApp.TVT.DeserializeObjectStringOrNull(s, p);
                }
            }
            if (p == null)
                p = e.Data.GetData(typeof(myDragAndDropClass)) as myDragAndDropClass;
            if (p != null)
            {
                // Only SIMPLEMEDIA drops with at least one id are handled, and only the first id
                // is used.
                switch (p.type)
                {
                    case (int)myDragAndDropClass.DDCType.SIMPLEMEDIA:
                        myFirstDragObject fi = p.mf;
                        if (fi != null && fi.type != (int)myFirstDragObject.FDOType.INEXISTANT && fi.id != null && fi.id.Count > 0)
                        {
                            String nom = "";
                            switch (fi.type)
                            {
                                // Groups take their name from sgl and are stored with typed 2, the
                                // value Clickze opens through montreGroup.
                                case (int)myFirstDragObject.FDOType.GROUPE:
                                    nom = myApp.sgl[fi.id[0]].name;
                                    sourceRes.typed = 2;
                                    break;
                                default:
                                    {
                                        // Media of type 5 are accepted only when named
                                        // masterdb.xml, in any letter case. Any other type 5 item
                                        // shows message 2354, and the drop changes nothing.
                                        if (myApp.mil[fi.id[0]].type == 5)
                                        {
                                            if (string.Compare(myApp.mil[fi.id[0]].name, "masterdb.xml", StringComparison.OrdinalIgnoreCase) == 0)
                                            {
                                            }
                                            else
                                            {
                                                myApp.TVTMessageBox(myApp.TVT.getMessage(2354));
                                                return;
                                            }
                                        }
                                        nom = myApp.mil[fi.id[0]].name;
                                        sourceRes.typed = myApp.mil[fi.id[0]].type;
                                        break;
                                    }
                            }
                            // mid is assigned with the text, after validation, so a rejected type 5 item
                            // leaves the zone as it was.
                            sourceRes.mid = fi.id[0];
                            sourceRes.text = nom;
                            if (myApp.wPropertiesSEILCommandeMZStart != null)
                                myApp.wPropertiesSEILCommandeMZStart.maj();
                            if (myApp.wPropertiesSEILCommandeMZBackStart != null)
                                myApp.wPropertiesSEILCommandeMZBackStart.maj();
                        }
                        break;
                }

            }
        }
    }
}
