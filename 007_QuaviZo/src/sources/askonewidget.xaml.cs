/*
 * Lets the user pick one widget entry by browsing the item table myApp.mil as a tree of
 * directories and entries, starting from a root directory chosen by mode. On load, afficheVignette
 * finds that root and stores it in masterLevel, then afficheLevel builds vl._m_VignetteEmission
 * from an optional back tile, the sorted directory tiles and then the sorted entry tiles, and
 * binds it to vignetteListBox. sel acts on the selected tile: it opens a directory, climbs back
 * through the back tile, or records an entry's counter in ID. ID and mustEditTemplate hold the
 * outcome once the window has closed.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour AskOneWidget.xaml
    /// </summary>
    public partial class AskOneWidget : Window
    {
        /// <summary>
        /// Holds the tile list bound to vignetteListBox; afficheLevel gives it a fresh list on
        /// every call.
        /// </summary>
        public VignetteEmissionListe1 vl = new VignetteEmissionListe1();
        public App myApp = null;

        /// <summary>
        /// Root directory IDs. afficheLevel shows no back tile for these, and sel returns to them
        /// when climbing reaches the root.
        /// </summary>
        public List<int> masterLevel = new List<int>();
        public string defautRacine = "";
        public string racine = "";
        /// <summary>
        /// Counter of the chosen entry, 0 while nothing is chosen; only sel assigns it.
        /// </summary>
        public int ID;
        /// <summary>
        /// Set only by Button_Click, just before it closes the window.
        /// </summary>
        public bool mustEditTemplate = false;

        // mode=1 => meteo
        // mode-2 => rss
        public int mode = 0;

        /// <summary>
        /// mode1 selects the root directory in afficheVignette; a value other than 1 or 2 leaves
        /// masterLevel empty, so the list shows nothing.
        /// </summary>
        public AskOneWidget(int mode1)
        {
            mode = mode1;

            myApp = (System.Windows.Application.Current as App);

            InitializeComponent();

            // The title comes from the message table, not from the XAML.
            Title = myApp.TVT.getMessage(2417);

            ID = 0;
        }

        /// <summary>
        /// sel(0) never closes the window itself, so a selected entry is first recorded in ID and
        /// then Close runs here.
        /// </summary>
        private void fermer(object sender, RoutedEventArgs e)
        {
            sel(0);
            Close();
        }

        private void myLoaded(object sender, RoutedEventArgs e)
        {
            afficheVignette();
        }

        /// <summary>
        /// Any exception is swallowed, so a failed lookup leaves the list empty instead of raising
        /// an error.
        /// </summary>
        public void afficheVignette()
        {
            try
            {
                // racine depends on modeServer: the per-user directory when it is 1, otherwise the
                // shared directory.
                if (myApp.TVT.modeServer == 1)
                {
                    racine = myApp.TVT.BraraLinLocalUserDirectory;
                }
                else
                {
                    racine = myApp.TVT.BraraLinDir;
                }

                masterLevel = new List<int>();

                int masterLevel1 = 0;

                switch (mode)
                {
                    case 1:
                        // getIDFromName returns the root's ID, and 0 stands for not found.
                        masterLevel1 = myApp.getIDFromName(0, @"c:\braralin\designs\_default\widgets\meteo", true);
                        break;
                    case 2:
                        masterLevel1 = myApp.getIDFromName(0, @"c:\braralin\designs\_default\widgets\rss", true);
                        break;
                }
               
                // A zero ID is left out, so afficheLevel gets an empty list and builds no tiles.
                if (masterLevel1 != 0)
                {
                    masterLevel.Add(masterLevel1);
                }

                afficheLevel(masterLevel);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Linear search; a null or empty masterLevel answers false.
        /// </summary>
        public bool levelInMasterLevel(int level)
        {
            if (masterLevel == null || masterLevel.Count == 0) return false;

            for (int i = 0; i < masterLevel.Count; i++)
            {
                if (level == masterLevel[i]) return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts a temp folder before the file name, e.g. "a\\b\\c.png" becomes
        /// "a\\b\\temp\\c.png" and "c.png" becomes "temp\\c.png". A forward slash is tried only
        /// when there is no backslash, but the result is always joined with backslashes, so
        /// "a/b.png" becomes "a\\temp\\b.png".
        /// </summary>
        public string retourneTemp(string name)
        {
            string path = "";
            int index = name.LastIndexOf('\\');

            if (index == -1)
            {
                index = name.LastIndexOf('/');
            }

            if (index != -1)
            {
                path = name.Substring(0, index);
                name = name.Substring(index + 1);
            }

            if (path == "") return "temp\\" + name;
            else return path + "\\" + "temp\\" + name;
        }

        /// <summary>
        /// Builds the tiles for every level in levels, merging the children of all of them. Two
        /// passes over myApp.mil keep directories (dirType 1) ahead of entries (dirType 0), and
        /// each group is sorted on its own.
        /// </summary>
        public void afficheLevel(List<int> levels)
        {
            vl._m_VignetteEmission = new List<VignetteEmission1>();
            vignetteListBox.ItemsSource = null;

            try
            {
                if (levels.Count > 0)
                {
                    // The back tile appears only below the root. numeroPage keeps the shown
                    // level's ID so that sel can find its parent, and id 0 is what marks the tile
                    // as a back tile.
                    if (levels[0] != 0 && !levelInMasterLevel(levels[0]))
                    {
                        VignetteEmission1 item = new VignetteEmission1();

                        string image0 = myApp.TVT.BraraLinLocalDirectory + "\\QuaviZo\\Images1\\DirectoryReturn.png";
                        BitmapImage bi = myApp.getBitmapImage(image0);

                        item.numeroPage = levels[0];

                        item.image = bi;
                        item.id = 0;

                        item.title = "";

                        if (item.image != null)
                        {
                            // Landscape images get height 200. Otherwise the height is
                            // width*200/height, e.g. 100x200 gives 100. A missing image also gets
                            // 200.
                            if (item.image.Width > item.image.Height)
                            {
                                item.height = 200.0;
                            }
                            else
                            {
                                item.height = ((double)item.image.Width) * 200.0 / ((double)item.image.Height);
                            }
                        }
                        else
                        {
                            item.height = 200.0;
                        }

                        vl._m_VignetteEmission.Add(item);
                    }
                }
            }
            catch
            {
                               
            }

            List<VignetteEmission1> vItem = new List<VignetteEmission1>();

            // First pass: directory tiles, whose id is the directory's counter so that sel can
            // open it.
            for (int level = 0; level < levels.Count; level++)
            {
                int level2 = levels[level];

                try
                {
                    foreach (int index in myApp.mil.Keys)
                    {
                        if (myApp.mil[index].type == 0 && myApp.mil[index].level == level2)
                        {
                            if (myApp.mil[index].dirType == 1)
                            {
                                VignetteEmission1 item = new VignetteEmission1();

                                string image0 = myApp.TVT.BraraLinLocalDirectory + "\\QuaviZo\\Images1\\Directory.png";
                                BitmapImage bi = myApp.getBitmapImage(image0);

                                item.image = bi;

                                item.id = myApp.mil[index].compteur;

                                item.title = myApp.mil[index].name;

                                if (item.image != null)
                                {
                                    if (item.image.Width > item.image.Height)
                                    {
                                        item.height = 200.0;
                                    }
                                    else
                                    {
                                        item.height = ((double)item.image.Width) * 200.0 / ((double)item.image.Height);
                                    }
                                }
                                else
                                {
                                    item.height = 200.0;
                                }

                                vItem.Add(item);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors in this pass go to a message box, while the entry pass logs them
                    // through AjouteDebug.
                    if (ex.Message != null) myApp.TVTMessageBox("afficheLevel error:" + ex.Message);
                }
            }

            if (vItem.Count > 0)
            {
                // Sort uses VignetteEmission1's default comparison.
                vItem.Sort();
                for (int i = 0; i < vItem.Count; i++)
                {
                    vl._m_VignetteEmission.Add(vItem[i]);
                }
            }

            vItem = new List<VignetteEmission1>();

            for (int level = 0; level < levels.Count; level++)
            {
                int level2 = levels[level];

                try
                {
                    foreach (int index in myApp.mil.Keys)
                    {
                        if (myApp.mil[index].type == 0 && myApp.mil[index].level == level2)
                        {
                            if (myApp.mil[index].dirType == 0)
                            {
                                VignetteEmission1 item = new VignetteEmission1();

                                // The thumbnail comes from GetBitmap; a result that is not a
                                // BitmapImage becomes null and takes the 200 default height.
                                item.image = myApp.GetBitmap("", myApp.mil[index].compteur, 99) as BitmapImage;

                                // An empty title falls back to the item's name.
                                if (myApp.mil[index].title != "") item.title = myApp.mil[index].title;
                                else item.title = myApp.mil[index].name;

                                try
                                {
                                    if (item.image != null)
                                    {
                                        if (item.image.Width > item.image.Height)
                                        {
                                            item.height = 200.0;
                                        }
                                        else
                                        {
                                            item.height = ((double)item.image.Width) * 200.0 / ((double)item.image.Height);
                                        }
                                    }
                                    else
                                    {
                                        item.height = 200.0;
                                    }

                                    item.id = myApp.mil[index].compteur;
                                    vItem.Add(item);
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ex.Message != null) myApp.TVT.AjouteDebug("afficheLevel error:" + ex.Message);
                }
            }

            if (vItem.Count > 0)
            {
                vItem.Sort();

                for (int i = 0; i < vItem.Count; i++)
                {
                    vl._m_VignetteEmission.Add(vItem[i]);
                }
            }

            vignetteListBox.ItemsSource = vl._m_VignetteEmission;
        }

        /// <summary>
        /// Closes without calling sel, so ID keeps whatever an earlier selection set, 0 if none.
        /// </summary>
        private void mycancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// mode 1 closes the window when an entry is picked; mode 0 only records it. Directory and
        /// back tiles always redraw the list instead.
        /// </summary>
        private void sel(int mode)
        {
            VignetteEmission1 vignetteEmission = this.vignetteListBox.SelectedItem as VignetteEmission1;

            if (vignetteEmission != null)
            {
                if (vignetteEmission.id != 0)
                {
                    // A tile's id is also its key in myApp.mil, so this lookup fails on an id that
                    // is missing from the table.
                    if (myApp.mil[vignetteEmission.id].dirType == 1)
                    {
                        List<int> levels = new List<int>();
                        levels.Add(vignetteEmission.id);
                        afficheLevel(levels);
                    }
                    else
                    {
                        ID = vignetteEmission.id;
                        if (mode == 1) this.Close();
                    }
                }
                else
                {
                    List<int> levels1 = new List<int>();
                    if (vignetteEmission.numeroPage != 0)
                    {
                        // The shown level's own level field is its parent directory.
                        int level = myApp.mil[vignetteEmission.numeroPage].level;

                        int i = 0;
                        // When the parent is a root, the whole masterLevel list is shown, so that
                        // the root view has no back tile.
                        for (i = 0; i < masterLevel.Count; i++)
                        {
                            if (level == masterLevel[i])
                            {
                                afficheLevel(masterLevel);
                                return;
                            }
                        }

                        levels1.Add(level);
                        afficheLevel(levels1);
                    }
                    else
                    {
                        afficheLevel(masterLevel);
                    }
                }
            }
            else
            {
                // With nothing selected, the view resets to the root.
                afficheLevel(masterLevel);
            }
        }

        /// <summary>
        /// A double-click selects and closes when the tile is an entry.
        /// </summary>
        private void ldd(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            sel(1);
        }

        /// <summary>
        /// Records the current selection like fermer, but also flags that the template should be
        /// edited.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            mustEditTemplate = true;

            sel(0);
            this.Close();
        }
    }
}
