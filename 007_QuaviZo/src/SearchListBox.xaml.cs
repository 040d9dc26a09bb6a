/*
 * A ListBox that takes each item container's template from its ItemTemplateSelector and alternates
 * its rows in two groups. Selecting an SEItem whose typeSEI is 2 opens the schedule group
 * parameters for that item's MediaItemID.
 */
using System.Windows;
using System.Windows.Controls;
using QuaviZo.sources;
using DevExpress.Xpf.Grid;

namespace QuaviZo
{
    public class SearchListBox : ListBox
    {
        App myApp;

        public SearchListBox()
        {
            myApp = App.Current as App;
            this.Loaded += mtlbLoaded;
            this.SelectionChanged += mtlbSelectionChanged;
            this.AlternationCount = 2;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ListBoxItem itemUiElement = element as ListBoxItem;
            if (itemUiElement != null)
            {
                // ItemTemplateSelector must be set, because it is called for every container and a
                // null selector throws here.
                itemUiElement.ContentTemplate = this.ItemTemplateSelector.SelectTemplate(item, this);
            }
        }

        private static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void mtlbSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            SearchListBox mtlb = sender as SearchListBox;
            if (mtlb != null)
            {
                SEItem sei = mtlb.SelectedItem as SEItem;
                if (sei != null)
                {
                    switch (sei.typeSEI)
                    {
                        case 2:
                            // Set before the open call, so the flag is already in place while
                            // openScheduleGroupParameters runs; other typeSEI values do nothing.
                            myApp.doNotSelectGroupTab = true;
                            myApp.openScheduleGroupParameters(sei.MediaItemID, false);
                            break;
                    }
                }
            }
        }

        private void mtlbLoaded(object sender, RoutedEventArgs e)
        {
        }

    }
}
