using System;
using System.Linq;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// Folder node of the schedule group tree: its children are the App.sgl entries whose level is
    /// its ID, folders first, each block in case-insensitive name order (as ScheduleGroupsControl inserts).
    /// </summary>
    public class myDirViewModelScheduleGroups : TreeViewItemViewModelScheduleGroups
    {
        public myDirViewModelScheduleGroups(int leID, myDirViewModelScheduleGroups parent, bool lazyLoadChildren)
            : base(parent, lazyLoadChildren, leID)
        {
            _dirType = 1;
        }

        protected override void LoadChildren()
        {
            var items = myApp.sgl.Values.Where(g => g.level == ID && g.compteur != ID)
                .OrderBy(g => g.dirType == 0 ? 1 : 0)
                .ThenBy(g => g._name, StringComparer.CurrentCultureIgnoreCase).ToList();
            foreach (ScheduleGroups g in items)
            {
                if (g.dirType == 0)
                    Children.Add(new TreeViewItemViewModelScheduleGroups(this, false, g.compteur));
                else
                    Children.Add(new myDirViewModelScheduleGroups(g.compteur, this, true));
            }
        }
    }
}
