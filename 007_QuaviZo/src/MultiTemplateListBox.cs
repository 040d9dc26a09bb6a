using System.Windows;
using System.Windows.Controls;

namespace QuaviZo
{
    /// <summary>
    /// The list of a playlist group's items (SEItem): each row is a DeveloperView2 (its time bar, its drag and drop),
    /// or the template the list's ItemTemplateSelector gives; rows alternate their style.
    /// </summary>
    public class MultiTemplateListBox : ListBox
    {
        private static readonly DataTemplate rowTemplate = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(DeveloperView2)) };

        public MultiTemplateListBox()
        {
            AlternationCount = 2;
            ItemTemplate = rowTemplate;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ListBoxItem row = element as ListBoxItem;
            if (row != null && ItemTemplateSelector != null)
            {
                row.ContentTemplate = ItemTemplateSelector.SelectTemplate(item, this);
            }
        }
    }
}
