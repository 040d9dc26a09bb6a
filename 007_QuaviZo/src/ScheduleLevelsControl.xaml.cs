using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// The main window's tree of the schedule levels (sites, screens, players: App.sll, each under its parent level),
    /// from the user's starting level. Choosing one makes it App.selectedScheduleLevel and shows its properties
    /// (App.openProperties 7, the PropertiesScheduleLevel page; a player's page 14 or 9).
    /// </summary>
    public partial class ScheduleLevelsControl : UserControl
    {
        private App myApp;
        /// <summary>Set while a level is selected from code (myselectItem): its properties are not opened again.</summary>
        private bool neDoitPasFaire = false;

        public ScheduleLevelsControl()
        {
            myApp = Application.Current as App;
            InitializeComponent();
        }

        public void initControl()
        {
            myTreeView1.Items.Clear();
            if (myApp.sll == null) return;
            int start = myApp.myTVTUser != null && !myApp.masterAdmin ? myApp.myTVTUser.startingLevel : 0;
            if (start != 0 && myApp.sll.ContainsKey(start))
            {
                TreeViewItem root = node(myApp.sll[start]);
                myTreeView1.Items.Add(root);
                addChildren(root.Items, start);
            }
            else addChildren(myTreeView1.Items, 0);
        }

        private TreeViewItem node(ScheduleLevels sl)
        {
            return new TreeViewItem { Header = sl.name, Tag = sl.compteur };
        }

        private void addChildren(ItemCollection items, int parent)
        {
            foreach (ScheduleLevels sl in myApp.sll.Values.Where(l => l.level == parent && l.compteur != parent).OrderBy(l => l.name))
            {
                TreeViewItem ti = node(sl);
                items.Add(ti);
                addChildren(ti.Items, sl.compteur);
            }
        }

        /// <summary>Selects level in the tree, its parents expanded, without opening its properties.</summary>
        public void myselectItem(int level)
        {
            TreeViewItem ti = find(myTreeView1.Items, level);
            if (ti == null) return;
            for (TreeViewItem p = ti.Parent as TreeViewItem; p != null; p = p.Parent as TreeViewItem) p.IsExpanded = true;
            neDoitPasFaire = true;
            ti.IsSelected = false;
            ti.IsSelected = true;
            neDoitPasFaire = false;
            myApp.selectedScheduleLevel = level;
        }

        private TreeViewItem find(ItemCollection items, int level)
        {
            foreach (TreeViewItem ti in items)
            {
                if ((int)ti.Tag == level) return ti;
                TreeViewItem c = find(ti.Items, level);
                if (c != null) return c;
            }
            return null;
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem ti = e.NewValue as TreeViewItem;
            if (ti == null) return;
            int level = (int)ti.Tag;
            myApp.selectedScheduleLevel = level;
            if (neDoitPasFaire || !myApp.sll.ContainsKey(level)) return;
            // a player (key below 0, App.creeScheduleLevelsFromEVW and creeScheduleLevelsFromPlayerPC): an EveryWhere one
            // (type 1) shows its device's page (14), a local one its own (9); a level its page (7) and its schedule
            ScheduleLevels sl = myApp.sll[level];
            BraraLinResponseComputersEVW c = level < 0 && sl.type == 1 && myApp.listeComputers != null ? myApp.listeComputers.Find(x => -(x.counterID + 1000) == level) : null;
            if (c != null) myApp.openProperties(14, 0, c, 0);
            else if (level < 0 && sl.type == 0) myApp.openProperties(9, 0, level, 0);
            else
            {
                myApp.openProperties(7, 0, level, 0);
                myApp.W1.updateGrille(1, true, 0);
            }
        }
    }
}
