using System;
using System.Linq;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// Folder node of the message tree: its children are the App.tvmpl entries whose level is
    /// its ID, folders first, each block in case-insensitive name order (as mmessagescontrol inserts).
    /// </summary>
    public class myDirViewModelMMessages : TreeViewItemViewModelMMessages
    {
        public myDirViewModelMMessages(int leID, myDirViewModelMMessages parent, bool lazyLoadChildren)
            : base(parent, lazyLoadChildren, leID)
        {
            _dirType = 1;
        }

        protected override void LoadChildren()
        {
            var items = myApp.tvmpl.Values.Where(d => d.level == ID && d.compteur != ID)
                .OrderBy(d => d.dirType == 0 ? 1 : 0)
                .ThenBy(d => d.name, StringComparer.CurrentCultureIgnoreCase).ToList();
            foreach (TELREVEXMessage d in items)
            {
                if (d.dirType == 0)
                    Children.Add(new TreeViewItemViewModelMMessages(this, false, d.compteur));
                else
                    Children.Add(new myDirViewModelMMessages(d.compteur, this, true));
            }
        }
    }
}
