using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>One entry of a tree the pickers browse: a media, a playlist group, a level; level is its parent's id.</summary>
    public class PickerEntry
    {
        public int id;
        public int level;
        public bool folder;
        public string name = "";

        public override string ToString()
        {
            return folder ? "[" + name + "]" : name;
        }
    }

    /// <summary>
    /// The folder a picker shows (AskOneMedia, AskOneMedia1, AskOneMedia2, AskOneMediaAll, AskOneGroup,
    /// AskOneScheduleLevel): its entries, folders first then by name; a double click opens a folder, Up goes to the parent.
    /// </summary>
    public class PickerList
    {
        private readonly List<PickerEntry> all;
        private readonly ListBox liste;
        public int level;

        public PickerList(IEnumerable<PickerEntry> entries, int level, ListBox liste)
        {
            all = entries.ToList();
            this.liste = liste;
            // A starting level that is no folder of the tree starts at the root.
            this.level = (level == 0 || all.Any(e => e.id == level)) ? level : 0;
            show();
        }

        private void show()
        {
            liste.ItemsSource = all.Where(e => e.level == level).OrderBy(e => !e.folder).ThenBy(e => e.name).ToList();
        }

        /// <summary>A list shown by name (DisplayMemberPath "Key"), the item itself being the Value (SelectedValuePath "Value"): the models hold fields, which a binding cannot read.</summary>
        public static List<KeyValuePair<string, T>> named<T>(IEnumerable<T> l, System.Func<T, string> name)
        {
            return l.Select(x => new KeyValuePair<string, T>(name(x), x)).ToList();
        }

        public static IEnumerable<PickerEntry> medias(Dictionary<int, MediaItems> mil)
        {
            return mil.Values.Select(m => new PickerEntry { id = m.compteur, level = m.level, folder = m.dirType != 0, name = m.name });
        }

        public static IEnumerable<PickerEntry> groups(Dictionary<int, ScheduleGroups> sgl)
        {
            return sgl.Values.Select(g => new PickerEntry { id = g.compteur, level = g.level, folder = g.dirType != 0, name = g.name });
        }

        public static IEnumerable<PickerEntry> levels(Dictionary<int, ScheduleLevels> sll)
        {
            return sll.Values.Select(l => new PickerEntry { id = l.compteur, level = l.level, folder = sll.Values.Any(c => c.level == l.compteur), name = l.name });
        }

        public PickerEntry selected { get { return liste.SelectedItem as PickerEntry; } }

        /// <summary>Goes to the parent folder; false at the root.</summary>
        public bool up()
        {
            PickerEntry p = all.FirstOrDefault(e => e.id == level);
            if (p == null) return false;
            int from = level;
            level = p.level;
            show();
            liste.SelectedItem = all.FirstOrDefault(e => e.id == from);
            return true;
        }

        /// <summary>A double click: opens the selected folder (null), or gives the entry chosen.</summary>
        public PickerEntry open()
        {
            PickerEntry e = selected;
            if (e == null) return null;
            if (e.folder && all.Any(c => c.level == e.id))
            {
                level = e.id;
                show();
                return null;
            }
            return e;
        }
    }
    /// <summary>
    /// The window the pickers share (their XAML: TitleBox, an Up button, the list, OK and Cancel): com is 1 and res
    /// the id chosen when confirmed; chosen lets a picker keep more of the entry before the window closes.
    /// </summary>
    public class PickerWindow : System.Windows.Window
    {
        public int com = 0;
        public int res = 0;
        private PickerList picker;

        protected void startPicker(string title, TextBlock titleBox, IEnumerable<PickerEntry> entries, int level, ListBox liste)
        {
            Title = title;
            titleBox.Text = title;
            picker = new PickerList(entries, level, liste);
        }

        protected virtual void chosen(PickerEntry sel)
        {
        }

        protected void clickOK(object sender, System.Windows.RoutedEventArgs e)
        {
            PickerEntry sel = picker.selected;
            if (sel == null) return;
            res = sel.id;
            com = 1;
            chosen(sel);
            Close();
        }

        protected void clickCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        protected void clickUp(object sender, System.Windows.RoutedEventArgs e)
        {
            picker.up();
        }

        protected void listeDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (picker.open() != null) clickOK(sender, e);
        }
    }
}
