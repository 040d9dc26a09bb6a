/*
 * Lets an administrator choose which shared directories a user may work in, and whether each one
 * may be saved to, by reading and writing pairs of slots in that user's rights array. The
 * constructor maps the type argument to a starting offset in that array and to one of four
 * directory tables held by the application. It collects candidate ids from that table, marks each
 * one from the user's current pairs, sorts them and binds them to the list box. clickOK() writes
 * the checked entries back as (id, flags) pairs into the same User object and sets com, which
 * clickCancel reads before closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour EcranDatabaseProperties_UserCommonDIr.xaml
    /// </summary>
    public partial class EcranDatabaseProperties_UserCommonDIr : Window
    {
        /// <summary>
        /// Stays 0 until clickOK() has written the selection, then becomes 1, so a caller can tell
        /// after closing whether User was changed.
        /// </summary>
        public int com = 0;

        public int level = 0;
        public int levelDesigns = 0;
        public int levelVideos = 0;
        public int levelGroups = 0;

        public TVTUser User;

        /// <summary>
        /// The same objects are bound to the list box and read back by clickOK(), so their _checked
        /// and _canSave flags carry the choices between the two.
        /// </summary>
        public List<CommonDirInfo> res = null;


        public App myApp;
       
        /// <summary>
        /// Offset in User.R.rights of the first (directory id, flags) pair; later pairs follow in
        /// steps of 2.
        /// </summary>
        int startRight = 0;
        /// <summary>
        /// Selects the table the constructor searches: 0 for the mil tree, 1 for sll, 2 for sgl, 3
        /// for tvapl.
        /// </summary>
        int mode = 0;
        int Type = 0;
        /// <summary>
        /// When false, the sll and sgl lists start at the logged-in user's own starting level, if
        /// one is set.
        /// </summary>
        bool modeAdmin = true;

        public EcranDatabaseProperties_UserCommonDIr( ref TVTUser user, int type, bool modeAdmin1)
        {
            myApp = Application.Current as App;

            modeAdmin = modeAdmin1;

            // clickOK() writes into this object, so the caller sees the new rights without
            // anything being returned.
            User = user;
            InitializeComponent();
            this.Title = myApp.TVT.getMessage(1571);

            List<int> l = new List<int>();



            // A type that matches no case below keeps offset 460 and mode 0, and its tree is
            // searched with getStartingLevel(type).
            startRight = 460;
            Type = type;
            switch (type)
            {
                case 2:
                    startRight = 460;
                    mode = 1;
                    break;
                case 0:
                    startRight = 470;
                    mode = 0;
                    break;
                case 1:
                    startRight = 480;
                    mode = 0;
                    break;
                case 4:
                    startRight = 490;
                    mode = 0;
                    break;
                case 5:
                    startRight = 520;
                    mode = 0;
                    break;
                case 8:
                    startRight = 525;
                    mode = 0;
                    break;
                case 6:
                    startRight = 510;
                    mode = 0;
                    break;
                case 3:
                    startRight = 500;
                    mode = 2;
                    break;
                case 7:
                    startRight = 530;
                    mode = 3;
                    break;
            }

            res = new List<CommonDirInfo>();



            switch (mode)
            {
                case 0:

                    // on recupere le startingLevel a partir duquel l'utilisateur peut travailler sur les Designs
                    
                    int myStartingLevel;
                    // Type 8 shares the starting level of type 5 but keeps its own rights offset.
                    if (type == 8) myStartingLevel = myApp.getStartingLevel(5);
                    else myStartingLevel = myApp.getStartingLevel(type);


                    // Collects up to three levels of dirType 1 entries: roots sit at the starting
                    // level, and an entry belongs under a parent when its level equals that
                    // parent's compteur.
                    foreach (int id in myApp.mil.Keys)
                    {
                        if (myApp.mil[id].level == myStartingLevel && myApp.mil[id].dirType == 1)
                        {

                            myApp.TVT.AjouteDebug("add " + myApp.mil[id].compteur.ToString() + " name=" + myApp.mil[id].name);

                            l.Add(id);

                            // level 2

                            int level2 = myApp.mil[id].compteur;

                            foreach (int id2 in myApp.mil.Keys)
                            {
                                if (myApp.mil[id2].level == level2 && myApp.mil[id2].dirType == 1)
                                {
                                    l.Add(id2);

                                    int level3 = myApp.mil[id2].compteur;
                                    foreach (int id3 in myApp.mil.Keys)
                                    {
                                        if (myApp.mil[id3].level == level3 && myApp.mil[id3].dirType == 1)
                                        {
                                            l.Add(id3);
                                        }
                                    }

                                }
                            }
                        }
                    }

                    // on prend aussi tous les autres dossiers pour lesquels l'utilisateur a des droits

                    if (myApp.myTVTUser != null)
                    {
                        // Reads the logged-in user's rights (myTVTUser), not the edited User, and
                        // only the id of each pair: maxIndex 10 visits offsets 0, 2, 4, 6 and 8,
                        // and maxIndex 5 visits 0, 2 and 4.
                        int maxIndex = 10;
                        if (type == 5 || type == 8) maxIndex = 5;
                        for (int i = 0; i < maxIndex; i += 2)
                        {
                            // Adds folders the logged-in user has rights on even outside the tree;
                            // an id already found above is not added again.
                            if (myApp.myTVTUser.R.rights[startRight + i] != 0 && !l.Contains(myApp.myTVTUser.R.rights[startRight + i]))
                            {
                                l.Add(myApp.myTVTUser.R.rights[startRight + i]);

                            }
                        }


                    }

                    // The display name walks up through the parents, using an entry's level as the
                    // key of its parent. Example: a grandchild G under child C under root R gives
                    // "R\C\G", and a direct child of R gives "R\C".
                    for (int i = 0; i < l.Count; i++)
                    {
                        CommonDirInfo cdi = new CommonDirInfo();

                        // on recupere le nom du répertoire

                        if (myApp.mil[l[i]].level != myStartingLevel)
                        {
                            cdi._dirName = myApp.mil[l[i]].Name;

                            // level 2 ?

                            int level2 = myApp.mil[l[i]].level;

                            cdi._dirName = myApp.mil[level2].Name + "\\" + cdi._dirName;

                            // level 3 ?

                            int level3 = myApp.mil[level2].level;

                            // Stops after one parent for a child directly under a root, because
                            // that root's level is the starting level.
                            if ( level3 != myStartingLevel)
                            {
                                cdi._dirName = myApp.mil[level3].Name + "\\" + cdi._dirName;
                            }

                        }
                        else
                        {
                            cdi._dirName = myApp.mil[l[i]].Name;
                        }

                        cdi._id = l[i];

                        // on verifie s'il a les rights
                        int maxIndex1 = 10;
                        // An entry is checked when any pair holds its id, and it is savable when
                        // bit 0 of that pair's flags is set. For example, flags 3 allows saving,
                        // while flags 2 does not.
                        if (type == 5 || type == 8 ) maxIndex1 = 5;
                        for (int j = 0; j < maxIndex1; j += 2)
                        {
                            if (User.R.rights[startRight + j] == cdi._id)
                            {
                                cdi._checked = true;

                                if ((User.R.rights[startRight + j + 1] & 1) == 1)
                                {
                                    cdi._canSave = true;
                                }
                            }
                        }

                        res.Add(cdi);

                    }
                    break;

                case 1:
                    // Finds the schedule root by a localized name under level 0. For a non-admin,
                    // the user's startingLevel replaces it unless it is 0.
                    int sllStartingLevel = myApp.chercheScheduleLevelID(0, myApp.TVT.getMessage(97));
                    if (!modeAdmin)
                    {
                        if (myApp.myTVTUser.startingLevel != 0)
                        {
                            sllStartingLevel = myApp.myTVTUser.startingLevel;
                        }
                    }

                    foreach (int id in myApp.sll.Keys)
                    {
                        // Entries here are chosen by a positive compteur rather than by dirType,
                        // and only direct children are listed.
                        if (myApp.sll[id].level == sllStartingLevel && myApp.sll[id].compteur > 0)
                        {
                            l.Add(id);
                        }
                    }


                    for (int i = 0; i < l.Count; i++)
                    {
                        CommonDirInfo cdi = new CommonDirInfo();

                        // on recupere le nom du répertoire

                        cdi._dirName = myApp.sll[l[i]].name;

                        cdi._id = l[i];

                        // on verifie s'il a les rights
                        for (int j = 0; j < 10; j += 2)
                        {
                            // Five pairs are checked here, matching the ten slots clickOK() uses
                            // for every type that reaches modes 1 to 3.
                            if (User.R.rights[startRight + j] == cdi._id)
                            {
                                cdi._checked = true;

                                if ((User.R.rights[startRight + j + 1] & 1) == 1)
                                {
                                    cdi._canSave = true;
                                }
                            }
                        }

                        res.Add(cdi);
                    }
                    break;



                case 2:
                    // Same as mode 1, but for sgl, with startingLevelGroups as the non-admin
                    // override.
                    int mslStartingLevel = myApp.chercheScheduleGroupsID(0);
                    if (!modeAdmin)
                    {
                        if (myApp.myTVTUser.startingLevelGroups != 0)
                        {
                            mslStartingLevel = myApp.myTVTUser.startingLevelGroups;
                        }
                    }

                    foreach (int id in myApp.sgl.Keys)
                    {
                        if (myApp.sgl[id].level == mslStartingLevel && myApp.sgl[id].dirType == 1)
                        {
                            l.Add(id);
                        }
                    }


                    for (int i = 0; i < l.Count; i++)
                    {
                        CommonDirInfo cdi = new CommonDirInfo();

                        // on recupere le nom du répertoire

                        cdi._dirName = myApp.sgl[l[i]].name;

                        cdi._id = l[i];

                        // on verifie s'il a les rights
                        for (int j = 0; j < 10; j += 2)
                        {
                            if (User.R.rights[startRight + j] == cdi._id)
                            {
                                cdi._checked = true;

                                if ((User.R.rights[startRight + j + 1] & 1) == 1)
                                {
                                    cdi._canSave = true;
                                }
                            }
                        }

                        res.Add(cdi);
                    }
                    break;





                case 3:
                    // No non-admin override applies to applications.
                    int applicationStartingLevel = myApp.chercheRootApplications();

                    foreach (int id in myApp.tvapl.Keys)
                    {
                        if (myApp.tvapl[id].level == applicationStartingLevel && myApp.tvapl[id].dirType == 1)
                        {
                            l.Add(id);
                        }
                    }


                    for (int i = 0; i < l.Count; i++)
                    {
                        CommonDirInfo cdi = new CommonDirInfo();

                        // on recupere le nom du répertoire

                        cdi._dirName = myApp.tvapl[l[i]].name;

                        cdi._id = l[i];

                        // on verifie s'il a les rights
                        for (int j = 0; j < 10; j += 2)
                        {
                            if (User.R.rights[startRight + j] == cdi._id)
                            {
                                cdi._checked = true;

                                if ((User.R.rights[startRight + j + 1] & 1) == 1)
                                {
                                    cdi._canSave = true;
                                }
                            }
                        }

                        res.Add(cdi);
                    }
                    break;
            }

            // Relies on CommonDirInfo's own ordering. That order also decides which checked
            // entries clickOK() writes first when more are checked than there are slots.
            res.Sort();

            myListBox.ItemsSource = res;
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            // When com is 1, a Yes answer writes the current list into User again. With com 0, the
            // window closes and leaves User untouched.
            if (com == 1)
            {
                MessageBoxResult res = myApp.TVTMessageBox(myApp.TVT.getMessage(489), myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
                if (res == MessageBoxResult.Yes)
                {   
                    clickOK();
                }
            }
            Close();
        }

        private void clickOK()
        {
            // Rewrites the pair slots from startRight in list order, clears the unused tail and
            // sets com.
            int index = 0;
            int deb;
            int maxIndex = 10;
            if (Type == 5 || Type == 8) maxIndex = 5;
            for (int i = 0; i < res.Count; i++)
            {
                CommonDirInfo cdi = (CommonDirInfo)res[i];
                if (cdi._checked)
                {
                    // For types 5 and 8 maxIndex is 5, so only pairs whose flags slot stays below
                    // startRight + 5 are written.
                    if (index + 1 >= maxIndex) break;

                    // Each checked entry takes two slots: its id, then flags of 1 if saving is
                    // allowed or 0 if not. With maxIndex 10, five entries fit at index 0, 2, 4, 6
                    // and 8; a sixth finds index 10 and stops, since 11 >= 10.
                    User.R.rights[startRight + index] = cdi._id;

                    int drights = 0;

                    if (cdi._canSave) drights++;

                    User.R.rights[startRight + index+1] = drights;

                    if (index < maxIndex)
                    {
                        index += 2;
                    }
                    else
                    {
                        break;
                    }

                }
            }

            // Zeroes the slots after the last written pair so that earlier ids do not remain.
            // Example: two checked entries leave index at 4, so offsets 4 to 9 become 0 with
            // maxIndex 10, and only offset 4 with maxIndex 5.
            if (index < 10)
            {
                deb = index;
                for (int i = deb; i < maxIndex; i++)
                {
                    User.R.rights[startRight + i] = 0;
                }

            }

            com = 1;

        }
        /// <summary>
        /// OK writes the selection into User and closes the window.
        /// </summary>
        private void clickOK(object sender, RoutedEventArgs e)
        {
            clickOK();

            Close();
        }
    }
}
