using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace QuaviZo
{
    //HEAD CLASS - MMessages DIRECTORIES-------------------------
    public class HeadDirViewModelMMessages
    {
        readonly ReadOnlyCollection<myDirViewModelMMessages> _mydirs;

        // One root folder per identifier, in list order; a null or empty list gives an empty collection.
        public HeadDirViewModelMMessages(List<int> myID)
        {
            List<myDirViewModelMMessages> DirList = new List<myDirViewModelMMessages>();
            if (myID != null)
            {
                for (int i = 0; i < myID.Count; i++)
                {
                    DirList.Add(new myDirViewModelMMessages(myID[i], null, true));
                }
            }
            this._mydirs = new ReadOnlyCollection<myDirViewModelMMessages>(DirList);
        }

        public ReadOnlyCollection<myDirViewModelMMessages> myDirs
        {
            get { return _mydirs; }
        }
    }
}
