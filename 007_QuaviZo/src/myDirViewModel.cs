using System;
using System.Linq;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// Folder node of the media tree: its children are the App.mil entries whose level is its ID,
    /// folders first, each block in case-insensitive nameAndDuration order (as addNode/addElement insert).
    /// </summary>
    public class myDirViewModel : TreeViewItemViewModel
    {
        public myDirViewModel(int leID, myDirViewModel parent, bool lazyLoadChildren)
            : base(parent, lazyLoadChildren, leID)
        {
            _dirType = 1;
        }

        protected override void LoadChildren()
        {
            var items = myApp.mil.Values.Where(m => m.level == ID && m.compteur != ID)
                .OrderBy(m => m.dirType == 0 ? 1 : 0)
                .ThenBy(m => m.nameAndDuration, StringComparer.CurrentCultureIgnoreCase).ToList();
            foreach (MediaItems m in items)
            {
                if (m.dirType == 0)
                    Children.Add(new TreeViewItemViewModel(this, false, m.compteur));
                else
                    Children.Add(new myDirViewModel(m.compteur, this, true));
            }
        }
    }
}
