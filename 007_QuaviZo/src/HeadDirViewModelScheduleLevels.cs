/*
 * Turns a list of level IDs into a read-only collection of schedule level entries, built once in
 * the constructor and read back through myDirs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;


namespace QuaviZo
{
    //HEAD CLASS - DIRECTORY LEVELS-------------------------
    public class HeadDirViewModelScheduleLevels
    {
        //Directory Level paths list----------------------
        readonly ReadOnlyCollection<myDirViewModelScheduleLevels> _mydirs;

        //constructor
        public HeadDirViewModelScheduleLevels(List<int> myID)
        {
            List<myDirViewModelScheduleLevels> DirList = new List<myDirViewModelScheduleLevels>();
            // With null or no IDs the loop is skipped, and myDirs holds zero items instead of
            // being null.
            if (myID != null && myID.Count > 0)
            {
                for (int i = 0; i < myID.Count; i++)
                {
                    // Each ID becomes its own entry in input order, so IDs {3, 3, 7} give three
                    // entries.
                    var test = new myDirViewModelScheduleLevels(myID[i], null, true);
                    //Add level to list
                    DirList.Add(test);
                }
            }

            //Convert list to ReadOnlyCollection
            this._mydirs = new ReadOnlyCollection<myDirViewModelScheduleLevels>(DirList);
        }


        //ROOT COLLECTION - myDirs-----------------------
        public ReadOnlyCollection<myDirViewModelScheduleLevels> myDirs
        {
            // Returns the same wrapper on every call, and callers cannot add or remove items
            // through it.
            get { return _mydirs; }
        }
    }//CLASS HeadDirViewModelScheduleLevels
}
