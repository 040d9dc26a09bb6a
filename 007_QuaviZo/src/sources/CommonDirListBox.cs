using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// A checked list of folders, rooms or channels (CommonDirInfo): each row shows its name with a box for _checked
    /// and, where the row may be saved, one for _canSave; the boxes write back into the row.
    /// </summary>
    public class CommonDirListBox : ListBox
    {
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ListBoxItem row = element as ListBoxItem;
            CommonDirInfo info = item as CommonDirInfo;
            if (row == null || info == null) return;
            CheckBox check = new CheckBox { IsChecked = info._checked, Content = info._dirName, VerticalAlignment = VerticalAlignment.Center };
            check.Click += (s, e) => info._checked = check.IsChecked == true;
            CheckBox save = new CheckBox { IsChecked = info._canSave, Margin = new Thickness(10, 0, 0, 0), ToolTip = "Enregistrement", VerticalAlignment = VerticalAlignment.Center };
            save.Click += (s, e) => info._canSave = save.IsChecked == true;
            StackPanel p = new StackPanel { Orientation = Orientation.Horizontal };
            p.Children.Add(check);
            p.Children.Add(save);
            row.ContentTemplate = null;
            row.Content = p;
        }
    }
}
