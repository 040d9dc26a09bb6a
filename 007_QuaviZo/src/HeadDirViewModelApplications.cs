using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace QuaviZo
{
    //HEAD CLASS - Applications DIRECTORIES-------------------------
    public class HeadDirViewModelApplications
    {
        readonly ReadOnlyCollection<myDirViewModelApplications> _mydirs;

        // One root folder per identifier, in list order; a null or empty list gives an empty collection.
        public HeadDirViewModelApplications(List<int> myID)
        {
            List<myDirViewModelApplications> DirList = new List<myDirViewModelApplications>();
            if (myID != null)
            {
                for (int i = 0; i < myID.Count; i++)
                {
                    DirList.Add(new myDirViewModelApplications(myID[i], null, true));
                }
            }
            this._mydirs = new ReadOnlyCollection<myDirViewModelApplications>(DirList);
        }

        public ReadOnlyCollection<myDirViewModelApplications> myDirs
        {
            get { return _mydirs; }
        }
    }
}
