/*
 * Picks the row template for each item in the rights list. A RensRights item with type 0 gets
 * RightsCommentaire, any other type gets RightsCheckBox, and every other item gets null. This
 * selector never returns RightsString.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    public class RightsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate RightsString { get; set; }
        public DataTemplate RightsCheckBox { get; set; }
        public DataTemplate RightsCommentaire { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null)
            {
                if (item is RensRights)
                {
                    RensRights rights = (RensRights)item;
                    if (rights != null)
                    {
                        // Type 0 is also what an entry keeps when its message carried no type
                        // field, so such an entry is shown as a commentaire row.
                        switch (rights.type)
                        {
                            case 0:
                                return RightsCommentaire;
                            default:
                                return RightsCheckBox;
                        }
                    }
                    else return null;
                }
                else return null;
            }
            else return null;
        }
    }
}
