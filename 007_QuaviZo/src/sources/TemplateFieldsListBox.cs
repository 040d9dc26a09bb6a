using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The fields of a page template (TVTTemplateDefField), each in its editor: a picture field (ISource) in a
    /// PageImage, a field with choices (lr) in a PageCombo, the others in a PageRTF. The page editors (PageEdit,
    /// BDDWindow, DashBDDWindow, DasheDesignWindow) hold one as myListe.
    /// </summary>
    public class TemplateFieldsListBox : ListBox
    {
        public List<TVTTemplateDefField> fields = new List<TVTTemplateDefField>();

        private static DataTemplate editor(System.Type t)
        {
            return new DataTemplate { VisualTree = new FrameworkElementFactory(t) };
        }

        private static readonly DataTemplate imageEditor = editor(typeof(PageImage));
        private static readonly DataTemplate comboEditor = editor(typeof(PageCombo));
        private static readonly DataTemplate textEditor = editor(typeof(PageRTF));

        public TemplateFieldsListBox()
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            ItemsSource = fields;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ListBoxItem row = element as ListBoxItem;
            TVTTemplateDefField f = item as TVTTemplateDefField;
            if (row == null || f == null) return;
            row.ContentTemplate = f.ISource != "" ? imageEditor : (f.lr.Count > 0 ? comboEditor : textEditor);
        }

        /// <summary>Shows the fields again (after a change of their list or of a field).</summary>
        public void update()
        {
            ItemsSource = null;
            ItemsSource = fields;
        }

        public void selectLine(TVTTemplateDefField f)
        {
            SelectedItem = f;
            if (f != null) ScrollIntoView(f);
        }

        /// <summary>A picture put into a field: its size, and the field added when new.</summary>
        public void gereInsertion(TVTTemplateDefField f, int w, int h)
        {
            f.IVar4 = w;
            f.IVar5 = h;
            if (!fields.Contains(f)) fields.Add(f);
        }

        /// <summary>Takes a field out; true when it was there (the list then needs update).</summary>
        public bool gereDelete(TVTTemplateDefField f)
        {
            return fields.Remove(f);
        }
    }
}
