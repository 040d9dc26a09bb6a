using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace QuaviZo
{
    //HEAD CLASS - MEDIA DIRECTORIES-------------------------
    public class HeadDirViewModel
    {
        readonly ReadOnlyCollection<myDirViewModel> _mydirs;

        // One root folder per identifier, in list order; a null or empty list gives an empty collection.
        public HeadDirViewModel(List<int> myID)
        {
            List<myDirViewModel> DirList = new List<myDirViewModel>();
            if (myID != null)
            {
                for (int i = 0; i < myID.Count; i++)
                {
                    DirList.Add(new myDirViewModel(myID[i], null, true));
                }
            }
            this._mydirs = new ReadOnlyCollection<myDirViewModel>(DirList);
        }

        public ReadOnlyCollection<myDirViewModel> myDirs
        {
            get { return _mydirs; }
        }
    }
}
