/*
 * Provides a list box whose rows each receive their own template, plus a selector that picks that
 * template from a field type code. IDListBox hooks its Loaded and SelectionChanged handlers in the
 * constructor, and as each item container is prepared it asks its ItemTemplateSelector for that
 * item's template. On load the list walks up its parent grids and registers itself with an
 * enclosing SchedulerElement. Selecting an SEItem of type 2 opens schedule group parameters
 * through the App.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using QuaviZo.sources;

namespace QuaviZo
{

    public class IDListBox : ListBox
    {

        public IDListBox() : base()
        {
            myApp = Application.Current as App;
            this.Loaded += mtlbLoaded;
            this.SelectionChanged += mtlbSelectionChanged;
            // Two alternation values, 0 and 1, let item styles alternate row by row through
            // ItemsControl.AlternationIndex.
            this.AlternationCount = 2;
        }

        protected override void PrepareContainerForItemOverride(System.Windows.DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            ListBoxItem? myItem = element as ListBoxItem;
            if (myItem != null)
            {
                // ItemTemplateSelector is used without a null check, so it must be assigned before
                // containers are generated; the template is chosen per item, so rows in one list
                // can use different templates.
                myItem.ContentTemplate = this.ItemTemplateSelector.SelectTemplate(item, this);
            }

        }

        private App myApp;



        private static void OnTemplateChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {

        }


        /// <summary>
        /// Acts only when the sender casts to MultiTemplateListBox and its selected item is an
        /// SEItem; for typeSEI 2 the App flag is set first, so it is already true while
        /// openScheduleGroupParameters runs with the item's MediaItemID and false; every other type
        /// is ignored.
        /// </summary>
        private void mtlbSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MultiTemplateListBox? mylist = sender as MultiTemplateListBox;
            if (mylist != null)
            {
                SEItem? mySEI = mylist.SelectedItem as SEItem;
                if (mySEI != null)
                {
                    switch (mySEI.typeSEI)
                    {
                        case 2:
                            myApp.doNotSelectGroupTab = true;
                            myApp.openScheduleGroupParameters(mySEI.MediaItemID,false);
                            break;
                    }

                   
                }
            }
        }

        /// <summary>
        /// Follows logical Parent links: list, then an optional Grid named newGrid that is skipped,
        /// then one Grid, then its parent Grid, whose TemplatedParent receives this list as
        /// mListBox if it is a SchedulerElement; any non-Grid link stops the walk silently.
        /// </summary>
        private void mtlbLoaded(object sender, RoutedEventArgs e)
        {
            MultiTemplateListBox? mylist = sender as MultiTemplateListBox;
            if (mylist!=null)
            {
                Grid? g1 = mylist.Parent as Grid;
                if ((g1 != null)&&(g1.Name == "newGrid"))
                {
                    g1 = g1.Parent as Grid;
                }
                if (g1 != null)
                {
                  g1 = g1.Parent as Grid;
                  if (g1 != null)
                  {
                    SchedulerElement? se1 = g1.TemplatedParent as SchedulerElement;
                    if (se1 != null)
                    {
                       se1.mListBox = mylist;
                    }
                  }
               }
            }
        }
    }



    /// <summary>
    /// Maps each IDRensItem to one of the assignable templates by its champs.typeChamp code; a
    /// template property left unset makes SelectTemplate return null for that case.
    /// </summary>
    public class IDTemplateSelector: DataTemplateSelector
    {

        public DataTemplate? IDString { get; set; }
        public DataTemplate? IDTexte { get; set; }
        public DataTemplate? IDBool { get; set; }
        public DataTemplate? IDBoolInv { get; set; }
        public DataTemplate? IDComboBox { get; set; }
        public DataTemplate? IDDate { get; set; }
        public DataTemplate? IDDateNull { get; set; }
        public DataTemplate? IDNum { get; set; }
        public DataTemplate? IDList { get; set; }
        public DataTemplate? IDAutoComplete { get; set; }
        public DataTemplate? IDCommentaire { get; set; }

        /// <summary>
        /// Returns null for a null item or any item that is not an IDRensItem.
        /// </summary>
        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {

            if (item != null)
            {
                if (item is IDRensItem)
                {
                    IDRensItem? myrensitem = item as IDRensItem;
                    if (myrensitem != null)
                    {
                        switch (myrensitem.champs.typeChamp)
                        {
                            // Ranges are tested first: 40 to 79 gives IDComboBox and 101 to 139
                            // gives IDList, so 100 and 140 fall through to the inner switch and
                            // end as IDString.
                            case >= 40 and < 80:
                                return this.IDComboBox;
                            case > 100 and < 140:
                                return this.IDList;
                            default:
                                switch (myrensitem.champs.typeChamp) {

                                    case 1:
                                    case 6:
                                        return this.IDNum;
                                    case 2:
                                        return this.IDBool;
                                    case 3:
                                        return this.IDBoolInv;
                                    case 4:
                                        return this.IDTexte;
                                    case 5:
                                        // A date equal to 1 January 1900 is treated as having no
                                        // value and gets IDDateNull; any other date, for example 2
                                        // January 1900, gets IDDate.
                                        DateTime dt = new DateTime(1900, 1, 1);
                                        if (myrensitem._rensDate == dt)
                                        {
                                            return this.IDDateNull;
                                        }
                                        else
                                        {
                                            return this.IDDate;
                                        }
                                    case 8:
                                        return this.IDList;
                                    case 9:
                                        return this.IDAutoComplete;
                                    case 10:
                                        return this.IDCommentaire; // Commentaires
                                    // Every code not listed, for example 0, 7, 90 or 150, is shown
                                    // as a string.
                                    default: // Type String
                                        return this.IDString;



                                } // fin switch typechamp;
                        }

                    } // fin IDRensITem Not Null


                }; // fin if item is idrens

            }  //fin si item.isnotnull
            return null; // cas d'erreur

        }
    }  // fin classe
}
