/*
 * Returns the SearchString template for every non-null item and null for a null item. The switch
 * value is fixed at 0, so the case 0 branch is the only one that can run.
 */
using System.Windows;
using System.Windows.Controls;
using QuaviZo.sources;
using DevExpress.Xpf.Grid;

namespace QuaviZo
{
    public class SearchTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SearchString
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null)
            {
                int type = 0;
                switch (type)
                {
                    case 0:
                        return this.SearchString;
                    default:
                        break;
                }
            }
            return null;
        }
    }
}
