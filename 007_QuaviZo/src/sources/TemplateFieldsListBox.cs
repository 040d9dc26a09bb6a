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

        /// <summary>The file shown: a page template, or a database (masterDb.xml) whose records are its fields.</summary>
        public string filename = null;
        public TVTTemplateDef template = new TVTTemplateDef();
        public myXML database = null;

        /// <summary>
        /// Reads and shows the fields of file, a database (myXML.editFields) or a template. A file that cannot be read
        /// (a database, or a template file that is there) is never saved over; a new template is written when saved.
        /// </summary>
        public void load(string file, bool isDatabase)
        {
            database = isDatabase ? new myXML().loadMyXML(file) : null;
            TVTTemplateDef t = isDatabase ? (database == null ? null : new TVTTemplateDef { fields = database.editFields() }) : new TVTTemplateDef().load(file, null);
            filename = t != null || !isDatabase && !System.IO.File.Exists(file) ? file : null;
            show(t ?? new TVTTemplateDef());
        }

        public void show(TVTTemplateDef t)
        {
            template = t;
            fields = t.fields;
            update();
        }

        /// <summary>Writes the fields back to the file: the database's records (the values in the language shown), or the template.</summary>
        public void save()
        {
            if (string.IsNullOrEmpty(filename)) return;
            if (database == null)
            {
                xmlSerial.save(template, filename);
                return;
            }
            App myApp = Application.Current as App;
            foreach (TVTTemplateDefField f in fields) f.Content = myApp.setStringMultiLangue(f.Content);
            database.putEditFields(fields);
            database.saveMyXML(filename, false, false);
        }

        /// <summary>Shows the fields again (after a change of their list or of a field).</summary>
        public void update()
        {
            ItemsSource = null;
            ItemsSource = fields;
        }

        public void selectLine(TELREVEXTemplateDefField f)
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

        /// <summary>Takes a field out; true when it was there (the list then needs update). A database's fields (its records' values) stay.</summary>
        public bool gereDelete(TVTTemplateDefField f)
        {
            return database == null ? fields.Remove(f) : fields.Contains(f);
        }
    }
}
