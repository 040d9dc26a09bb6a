/*
 * Builds a fixed list of schedule group entries, one for each ID passed to the constructor, and
 * exposes it through myDirs. The list is filled once at construction and then only wrapped, so its
 * contents do not change for the life of the object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace QuaviZo
{
    //HEAD CLASS - DIRECTORY GROUPS-------------------------
    public class HeadDirViewModelScheduleGroups
    {
        //Directory Group paths list----------------------
        readonly ReadOnlyCollection<myDirViewModelScheduleGroups> _mydirs;

        //constructor
        public HeadDirViewModelScheduleGroups(List<int> myID)
        {
            List<myDirViewModelScheduleGroups> DirList = new List<myDirViewModelScheduleGroups>();
            // A null or empty ID list skips the loop, so myDirs is then an empty collection rather
            // than null.
            if (myID != null && myID.Count > 0)
            {
                for (int i=0; i<myID.Count; i++)
                {
                    // Entries keep the order of myID, and a repeated ID gets a separate entry each
                    // time it appears.
                    var test = new myDirViewModelScheduleGroups(myID[i], null, true);
                    //Add group to list
                    DirList.Add(test);
                }
            }

            //Convert list to ReadOnlyCollection
            this._mydirs = new ReadOnlyCollection<myDirViewModelScheduleGroups>(DirList);
        }


        //ROOT COLLECTION - myDirs-----------------------
        public ReadOnlyCollection<myDirViewModelScheduleGroups> myDirs
        {
            get{ return _mydirs; }
        }
    }//CLASS HeadDirViewModelScheduleGroups
}
