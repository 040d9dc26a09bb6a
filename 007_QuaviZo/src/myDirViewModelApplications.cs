using System;
using System.Linq;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// Folder node of the dashboard tree: its children are the App.tvapl entries whose level is
    /// its ID, folders first, each block in case-insensitive name order (as ApplicationsControl inserts).
    /// </summary>
    public class myDirViewModelApplications : TreeViewItemViewModelApplications
    {
        public myDirViewModelApplications(int leID, myDirViewModelApplications parent, bool lazyLoadChildren)
            : base(parent, lazyLoadChildren, leID)
        {
            _dirType = 1;
        }

        protected override void LoadChildren()
        {
            var items = myApp.tvapl.Values.Where(d => d.level == ID && d.compteur != ID)
                .OrderBy(d => d.dirType == 0 ? 1 : 0)
                .ThenBy(d => d.name, StringComparer.CurrentCultureIgnoreCase).ToList();
            foreach (TELREVEXDashboard d in items)
            {
                if (d.dirType == 0)
                    Children.Add(new TreeViewItemViewModelApplications(this, false, d.compteur));
                else
                    Children.Add(new myDirViewModelApplications(d.compteur, this, true));
            }
        }
    }
}
