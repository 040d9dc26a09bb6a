/*
 * Edits the up to five parameter zones of a command described by an XML file, for a timed SEItem
 * entry or for a MediaItems object directly. Page_Loaded finds the edited object and loads its
 * command file from the commands folder into xmlc. It names the zones, shows their edit buttons
 * through cacheBoutons, and splits the entry's stored _condSEI string into the per-zone arrays mid
 * and typed and the zone texts. Zones are filled by drag and drop (myDrop), by a file dialog
 * (choisirProp with choixFichier) or by typing, and are cleared with Ctrl+click (montreProp). Each
 * change goes through maj, which rebuilds _condSEI from mid, typed and the texts and hands the
 * entry back to the application. The zone index is 1-based in myDrop and 0-based in the other
 * per-zone methods.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Shapes;

namespace QuaviZo.sources
{
    public partial class PropertiesSEILXMLCommand2 : CustomPage
    {
        /// <summary>
        /// Application object, read once in the constructor; almost every lookup (mil, sgl,
        /// TELREVEX, file loading) goes through it.
        /// </summary>
        private App myApp;

        /// <summary>
        /// Bound through DataContext; Page_Loaded sets its Number to the command's parameter count.
        /// </summary>
        public MZStartNumber MZNumber { get; set; }
        /// <summary>
        /// Entry being edited, or null when the page was opened on a MediaItems object; maj writes
        /// back only when this is set.
        /// </summary>
        public SEItem sei;
        /// <summary>
        /// Media item whose command file is loaded; comes from sei.MediaItemID, or directly from
        /// the page parameter when there is no SEItem.
        /// </summary>
        public MediaItems mei;

        public timecode duration { get; set; }
        public timecode startTime { get; set; }
        public timecode endTime { get; set; }

        /// <summary>
        /// Serialized snapshot of mei taken in Page_Loaded; static, so it is shared by every
        /// instance of this page and reset on each load.
        /// </summary>
        public static string oldMeiS = "";
        /// <summary>
        /// Object rebuilt from oldMeiS when the page loads.
        /// </summary>
        public MediaItems oldMei;

        public static string oldTitle = "";

        /// <summary>
        /// Stays 0 until Page_Loaded finishes, so tab selection events raised during loading are
        /// not stored in selIndex.
        /// </summary>
        public int modeRun = 0;

        private multiZoneCommand mz;
        /// <summary>
        /// Command definition read from the command file; choisirProp, myDrop, montreProp and
        /// cacheBoutons read the parameter types from xmlc.VALUES.Items.
        /// </summary>
        private XMLCommand xmlc;

        [DllImport("BraraLinDLL1.dll", EntryPoint = "chercheHandle", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr chercheHandle(string source);

        /// <summary>
        /// Win32 call that queues a message for a window and returns without waiting for it to be
        /// processed.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
        private static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The bound objects are created before InitializeComponent and DataContext is set to the
        /// page itself, so the XAML bindings resolve against these properties and never against
        /// null.
        /// </summary>
        public PropertiesSEILXMLCommand2()
        {
            modeRun = 0;
            MZNumber = new MZStartNumber();
            duration = new timecode();
            startTime = new timecode();
            endTime = new timecode();

            myApp = Application.Current as App;

            mz = new multiZoneCommand();
            xmlc = new XMLCommand();

            InitializeComponent();
            this.DataContext = this;
        }

        public string filename = null;
        /// <summary>
        /// Per-zone id of the referenced item or group (0 means the zone is empty), indexed 0 to 4.
        /// </summary>
        private int[] mid = new int[5];
        /// <summary>
        /// Per-zone kind of content: 0 or 1 is a media item type taken from mil, 2 is a group from
        /// sgl, and 10 means the zone text itself is stored.
        /// </summary>
        private int[] typed = new int[5];

        /// <summary>
        /// Runs each time the page is shown. It resets the shared state, finds the edited object
        /// and loads its command file. It then fills the zones from the stored string and finally
        /// sets edit-button visibility and the remembered tab.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            myApp.getWMainPage(this, EventArgs.Empty);

            oldMeiS = "";
            mei = null;
            oldMei = null;
            oldTitle = null;

            // pour initialisation sur le cas ou ecran vide
            duration.myBool = false;
            // Zeroes the timecodes so that a page opened without an SEItem shows empty times and
            // never values left from an earlier load.
            duration.TC = 0;
            startTime.TC = 0;
            endTime.TC = 0;

            sei = myApp.wTELREVEXProperties.objectEcranParam as SEItem;
            if (sei != null)
            {
                startTime.TC = sei.startTime;
                duration.TC = sei.duration;
                // End time is derived: for example, a start of 10000 and a duration of 5000 give
                // 15000.
                endTime.TC = startTime.TC + duration.TC;
                duration.myBool = sei._uneFois;
                // Indexes mil directly with the entry's media id, so that id has to exist in mil
                // at this point.
                mei = myApp.mil[sei.MediaItemID];

            }
            else
            {
                mei = myApp.wTELREVEXProperties.objectEcranParam as MediaItems;
            }



            // backup more info
            if (mei != null)
            {

                // Keeps a serialized copy of the media item as it was when the page opened, plus
                // an object rebuilt from that text.
                oldMeiS = myApp.TELREVEX.SerializeObject(mei);
                oldMei = new MediaItems();
                oldMei = (MediaItems)myApp.TELREVEX.DeserializeObjectString(oldMeiS, oldMei);
            }

            // Empties mid, typed and the zone texts before they are filled from the loaded data,
            // so no value from an earlier load remains.
            clear();

            if (mei != null)
            {
                string aFile;
                bool bmode = false;

                // The command file path is "commands\" followed by the item's full name as built
                // by getFullMediaItemName; the same name is shown in comCommande below.
                aFile = "commands\\" + myApp.getFullMediaItemName(mei.compteur, mei.name, ref bmode, 0, 0, null);

                xmlc = new XMLCommand().loadFromString(myApp.loadFile(aFile, 0, true, 0));
                // loadFromString can give null, for example when the file could not be read; the
                // else branch then hides all five edit buttons.
                if (xmlc != null)
                {
                    if (xmlc.VALUES == null)
                    {
                        // Gives an empty parameter part so the reads of num and Items below do not
                        // run on null.
                        xmlc.VALUES = new XLMCommandPart();
                    }
                    Int32 n = xmlc.VALUES.num;
                    MZNumber.Number = n;
                    cacheBoutons();

                    bmode = false;
                    comCommande.Text = myApp.getFullMediaItemName(mei.compteur, mei.name, ref bmode, 0, 0, null);
                    myDescription.Text = xmlc.NAME;

                    // on nomme
                    if (n > 0)
                    {
                        Zone1T.Text = xmlc.VALUES.Items[0].NAME;
                    }
                    if (n > 1)
                    {
                        Zone2T.Text = xmlc.VALUES.Items[1].NAME;
                    }
                    if (n > 2)
                    {
                        Zone3T.Text = xmlc.VALUES.Items[2].NAME;
                    }
                    if (n > 3)
                    {
                        Zone4T.Text = xmlc.VALUES.Items[3].NAME;
                    }
                    if (n > 4)
                    {
                        Zone5T.Text = xmlc.VALUES.Items[4].NAME;
                    }

                    if (sei != null)
                    {
                        // Splits the duration in milliseconds into hours, minutes and seconds:
                        // 3725000 ms gives 3725 s, which is 1 h, 2 min and 5 s. The DateTime
                        // constructor accepts only hours 0 to 23, so a duration of 24 hours or
                        // more throws here.
                        int nbTimeD = (Int32)sei.duration / 1000;
                        int nbrH = nbTimeD / 3600;
                        int nbrM = (nbTimeD % 3600) / 60;
                        int nbrS = nbTimeD % 60;
                        DateTime newCD = new DateTime(1901, 1, 1, nbrH, nbrM, nbrS);

                        // _condSEI holds one segment per zone, each ended by '¤', in the form maj
                        // writes. Each non-empty segment goes to extraitMZRens, which fills that
                        // zone's mid and typed entries and the text shown in the zone.
                        if (sei._condSEI != null && sei._condSEI.Length > 0)
                        {
                            aFile = sei._condSEI;
                            string substring;
                            string just = "";

                            int index = aFile.IndexOf('¤');
                            if (index != -1)
                            {
                                // An empty segment (two '¤' in a row) leaves that zone as clear()
                                // set it.
                                if (index > 0)
                                {
                                    substring = aFile.Substring(0, index);
                                    myApp.extraitMZRens(substring, ref mid[0], ref typed[0], ref just);
                                    Zone1.Text = just;
                                }
                                aFile = aFile.Substring(index + 1);
                                index = aFile.IndexOf('¤');
                                if (index != -1)
                                {
                                    if (index > 0)
                                    {
                                        substring = aFile.Substring(0, index);
                                        myApp.extraitMZRens(substring, ref mid[1], ref typed[1], ref just);
                                        Zone2.Text = just;
                                    }
                                    aFile = aFile.Substring(index + 1);
                                    index = aFile.IndexOf('¤');
                                    if (index != -1)
                                    {
                                        if (index > 0)
                                        {
                                            substring = aFile.Substring(0, index);
                                            myApp.extraitMZRens(substring, ref mid[2], ref typed[2], ref just);
                                            Zone3.Text = just;
                                        }
                                        aFile = aFile.Substring(index + 1);
                                        index = aFile.IndexOf('¤');
                                        if (index != -1)
                                        {
                                            if (index > 0)
                                            {
                                                substring = aFile.Substring(0, index);
                                                myApp.extraitMZRens(substring, ref mid[3], ref typed[3], ref just);
                                                Zone4.Text = just;
                                                // The fifth segment is looked for only inside this
                                                // branch, that is, only when the fourth segment is
                                                // non-empty.
                                                aFile = aFile.Substring(index + 1);
                                                index = aFile.IndexOf('¤');
                                                if (index != -1)
                                                {
                                                    if (index > 0)
                                                    {
                                                        substring = aFile.Substring(0, index);
                                                        myApp.extraitMZRens(substring, ref mid[4], ref typed[4], ref just);
                                                        Zone5.Text = just;
                                                    }
                                                }

                                            }

                                        }

                                    }

                                }
                            }
                        }
                    }
                }
                else
                {
                    z1e.Visibility = Visibility.Hidden;
                    z2e.Visibility = Visibility.Hidden;
                    z3e.Visibility = Visibility.Hidden;
                    z4e.Visibility = Visibility.Hidden;
                    z5e.Visibility = Visibility.Hidden;

                }
            }
            else
            {
                z1e.Visibility = Visibility.Hidden;
                z2e.Visibility = Visibility.Hidden;
                z3e.Visibility = Visibility.Hidden;
                z4e.Visibility = Visibility.Hidden;
                z5e.Visibility = Visibility.Hidden;
            }

            // In server mode all five edit buttons are hidden, whatever cacheBoutons or the
            // branches above decided.
            if (myApp.TELREVEX.modeServer == 1)
            {
                z1e.Visibility = Visibility.Hidden;
                z2e.Visibility = Visibility.Hidden;
                z3e.Visibility = Visibility.Hidden;
                z4e.Visibility = Visibility.Hidden;
                z5e.Visibility = Visibility.Hidden;
            }

            // Set true here; montreProp sets it back to false just before it opens the properties
            // of a referenced item.
            myApp.nePasAfficherLesProprietes = true;
            // Restores the tab last chosen on this page. modeRun is still 0 here, so the
            // SelectionChanged raised by this line is not stored back.
            myTabControl.SelectedIndex = selIndex;

            modeRun = 1;
        }

        private static int selIndex = 0;


        /// <summary>
        /// Shows the edit button of a zone only when the zone is within the command's parameter
        /// count and its parameter TYPE is neither 0 nor 1. For example, with num 3 and types {0,
        /// 6, 5}, z1e is collapsed, z2e and z3e are visible, and z4e and z5e are collapsed.
        /// </summary>
        private void cacheBoutons()
        {
            Visibility item = Visibility.Collapsed;
            if (xmlc.VALUES.DURATION)
            {
                item = Visibility.Visible;
            }

            for (int n = 0; n < 5; n++)
            {
                item = Visibility.Collapsed;
                // Slots at or beyond num stay collapsed, so Items is read only for existing
                // parameters.
                if (n < xmlc.VALUES.num)
                {
                    item = Visibility.Visible;
                    switch (xmlc.VALUES.Items[n].TYPE)
                    {
                        case 0:
                        case 1:
                            item = Visibility.Collapsed;
                            break;
                        default:
                            break;
                    }

                }

                switch (n)
                {
                    case 0:
                        z1e.Visibility = item;
                        break;
                    case 1:
                        z2e.Visibility = item;
                        break;
                    case 2:
                        z3e.Visibility = item;
                        break;
                    case 3:
                        z4e.Visibility = item;
                        break;
                    case 4:
                        z5e.Visibility = item;
                        break;
                }

            }

            // Server mode overrides the loop and hides every edit button.
            if (myApp.TELREVEX.modeServer == 1)
            {
                z1e.Visibility = Visibility.Hidden;
                z2e.Visibility = Visibility.Hidden;
                z3e.Visibility = Visibility.Hidden;
                z4e.Visibility = Visibility.Hidden;
                z5e.Visibility = Visibility.Hidden;
            }

        }

        private void EditClick(object sender, RoutedEventArgs e)
        {

        }


        private void EditZone1(object sender, RoutedEventArgs e)
        {

        }

        private void EditZone2(object sender, RoutedEventArgs e)
        {

        }

        private void EditZone3(object sender, RoutedEventArgs e)
        {

        }

        private void EditZone4(object sender, RoutedEventArgs e)
        {

        }

        private void EditZone5(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Replaces both arrays with new zeroed ones and blanks the command name and all five zone
        /// texts.
        /// </summary>
        private void clear()
        {
            mid = new Int32[5];
            typed = new Int32[5];
            for (int n = 0; n < 5; n++)
            {
               
                mid[n] = 0;
                typed[n] = 0;
            }

            comCommande.Text = "";
            Zone1.Text = "";
            Zone2.Text = "";
            Zone3.Text = "";
            Zone4.Text = "";
            Zone5.Text = "";

        }


        /// <summary>
        /// Writes the current zone state back into the entry and does nothing when there is no
        /// SEItem. Every zone changer calls it after updating mid, typed or the texts, so the
        /// stored string always follows what the page shows.
        /// </summary>
        private void maj()
        {
            if (sei != null)
            {
                int nbS = 0;
                sei.duration = nbS * 1000;
                duration.TC = sei.duration;
                // End time follows start plus duration, as in Page_Loaded.
                endTime.TC = startTime.TC + duration.TC;

                sei._condSEI = "";
                // Builds five segments "id,value¤" and then one more '¤'. The value is the zone
                // text when typed is 10, otherwise the type number. For example, mid {12,0,0,0,0},
                // typed {0,10,0,0,0} and a second zone text "x.png" give
                // "12,0¤0,x.png¤0,0¤0,0¤0,0¤¤".
                for (int n = 0; n < 5; n++)
                {
                    sei._condSEI += mid[n].ToString() + ",";
                    if (typed[n] == 10)
                    {
                        switch (n)
                        {
                            case 0:
                                sei._condSEI += Zone1.Text;
                                break;
                            case 1:
                                sei._condSEI += Zone2.Text;
                                break;
                            case 2:
                                sei._condSEI += Zone3.Text;
                                break;
                            case 3:
                                sei._condSEI += Zone4.Text;
                                break;
                            case 4:
                                sei._condSEI += Zone5.Text;
                                break;
                        }
                    }
                    else
                    {
                        sei._condSEI += typed[n].ToString();
                    }
                    sei._condSEI += "¤";
                }
                sei._condSEI += "¤";

                // faitArgument runs on the entry once _condSEI is rebuilt, and then
                // updateSEFromSEItem hands the entry to the application.
                sei.faitArgument();
                myApp.updateSEFromSEItem(sei);
            }
        }

        /// <summary>
        /// Handles a drop on zone 1 to 5; note the 1-based index, so the arrays and Items are read
        /// at zone-1.
        /// </summary>
        private void myDrop(int zone, DragEventArgs e)
        {
            myDragAndDropClass madnd = null;

            // The payload is first read as a serialized string and deserialized. Only when that
            // gives nothing is it read as a myDragAndDropClass object.
            if (e.Data.GetDataPresent(DataFormats.Serializable))
            {
                string s = e.Data.GetData(DataFormats.Serializable) as string;
                if (s != null)
                {
                    madnd = new myDragAndDropClass();
                    madnd = (myDragAndDropClass)myApp.TELREVEX.DeserializeObjectStringOrNull(s, madnd);
                }
            }

            if (madnd == null)
            {
                madnd = e.Data.GetData(typeof(myDragAndDropClass)) as myDragAndDropClass;
            }

            if (madnd != null)
            {
                // Only payload types 1 and 10 are handled; any other drop is ignored.
                switch (madnd.type)
                {
                    case 1:
                    case 10:

                        myFirstDragObject mf = madnd.mf;
                        // Needs a typed source with at least one id; only the first id is used, so
                        // dropping several items keeps just the first.
                        if (mf != null && mf.type != -1 && mf.id != null && mf.id.Count > 0)
                        {
                            string just = "";

                            // manage type
                            bool bIsOK = false;
                            if (xmlc != null)
                            {
                                // The parameter TYPE decides what the zone accepts. Type 3 takes
                                // only a dragged item whose media entry has type 0, type 4 takes
                                // anything, and type 5 takes only a group (mf.type 2). Any other
                                // type rejects the drop.
                                switch (xmlc.VALUES.Items[zone - 1].TYPE)
                                {
                                    case 3:
                                        if (mf.type == 0) // item
                                        {
                                            if (myApp.mil[mf.id[0]].type == 0)
                                            {
                                                bIsOK = true;
                                            }
                                        }
                                        break;
                                    case 4:
                                        bIsOK = true;
                                        break;
                                    case 5:
                                        if (mf.type == 2) // group
                                        {
                                            bIsOK = true;

                                        }
                                        break;

                                }
                            }


                            if (bIsOK==true)
                            {
                                // mid and typed are set before the name is checked, so a source
                                // with an empty name changes the arrays without updating the text
                                // or calling maj.
                                mid[zone-1] = mf.id[0];
                                switch (mf.type)
                                {
                                    case 2:
                                        just = myApp.sgl[mf.id[0]].name;
                                        // Groups are looked up in sgl and stored with kind 2.
                                        // Everything else comes from mil and keeps that media
                                        // item's own type as its kind.
                                        typed[zone-1] = 2;
                                        break;
                                    default:
                                        just = myApp.mil[mf.id[0]].name;
                                        typed[zone - 1] = myApp.mil[mf.id[0]].type;
                                        break;
                                }
                                if (just != "")
                                {
                                    switch (zone)
                                    {
                                        case 1:
                                            Zone1.Text = just;
                                            break;
                                        case 2:
                                            Zone2.Text = just;
                                            break;
                                        case 3:
                                            Zone3.Text = just;
                                            break;
                                        case 4:
                                            Zone4.Text = just;
                                            break;
                                        case 5:
                                            Zone5.Text = just;
                                            break;
                                    }

                                    maj();
                                }
                            }
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// Each drop handler forwards to myDrop with its 1-based zone number.
        /// </summary>
        private void DropZone1(object sender, DragEventArgs e)
        {
            myDrop(1, e);

        }

        private void DropZone2(object sender, DragEventArgs e)
        {
            myDrop(2, e);
        }

        private void DropZone3(object sender, DragEventArgs e)
        {
            myDrop(3, e);

        }

        private void DropZone4(object sender, DragEventArgs e)
        {
            myDrop(4, e);;
        }

        private void DropZone5(object sender, DragEventArgs e)
        {
            myDrop(5, e);

        }

        /// <summary>
        /// Handles a click on zone 0 to 4. Ctrl+click empties the zone and saves it. A plain click
        /// on a filled zone opens what it references. On an empty zone, it only sets whether the
        /// mouse event keeps routing.
        /// </summary>
        private void montreProp(int zone, MouseButtonEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                mid[zone] = 0;
                typed[zone] = 0;
                switch (zone)
                {
                    case 0:
                        Zone1.Text = "";
                        break;
                    case 1:
                        Zone2.Text = "";
                        break;
                    case 2:
                        Zone3.Text = "";
                        break;
                    case 3:
                        Zone4.Text = "";
                        break;
                    case 4:
                        Zone5.Text = "";
                        break;
                }
                maj();
                if (e != null) e.Handled = true;

            }
            else
            {
                // The handler leaves Handled false and sets it to true only in the branches below.
                e.Handled = false; // pour double clic on alloue et on valide
                if (mid[zone] != 0)
                {
                    bool bReset = false;
                    // Kind 0 opens the media item properties, kind 1 opens the same lookup with
                    // different openProperties arguments, and kind 2 shows the group. Kind 10
                    // (text) does nothing here.
                    switch (typed[zone])
                    {
                        case 0:
                            if (myApp.mil.ContainsKey(mid[zone]))
                            {
                                myApp.nePasAfficherLesProprietes = false;
                                MediaItems mItem = myApp.mil[mid[zone]];
                                myApp.openProperties(5, 1, mItem, 49);
                            }
                            else
                            {
                                bReset = true;
                            }
                            if (e != null) e.Handled = true;
                            break;
                        case 1:
                            if (myApp.mil.ContainsKey(mid[zone]))
                            {
                                myApp.nePasAfficherLesProprietes = false;
                                MediaItems sequenceItem = myApp.mil[mid[zone]];
                                myApp.openProperties(4, 1, sequenceItem, 50);
                            }
                            else
                            {
                                bReset = true;
                            }
                            if (e != null) e.Handled = true;
                            break;
                        case 2:
                            if (myApp.sgl.ContainsKey(mid[zone]))
                            {
                                myApp.montreGroup(mid[zone], true);
                            }
                            else
                            {
                                bReset = true;
                            }
                            if (e != null) e.Handled = true;
                            break;
                    }

                    // The referenced id no longer exists in mil or sgl, so after the message the
                    // zone's id and text are cleared; typed keeps its value.
                    if (bReset == true)
                    {
                        myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(895));
                        mid[zone] = 0;
                        switch (zone)
                        {
                            case 0:
                                Zone1.Text = "";
                                break;
                            case 1:
                                Zone2.Text = "";
                                break;
                            case 2:
                                Zone3.Text = "";
                                break;
                            case 3:
                                Zone4.Text = "";
                                break;
                            case 4:
                                Zone5.Text = "";
                                break;
                        }
                        e.Handled = true;
                    }
                }
                else
                {
                    if (xmlc != null)
                    {
                        // For an empty zone, parameter types 3 and 5 stop the event, type 4 lets
                        // it continue, and other types leave Handled false.
                        switch (xmlc.VALUES.Items[zone].TYPE)
                        {
                            case 3:
                                if (e != null) e.Handled = true;
                                break;
                            case 4:
                                if (e != null) e.Handled = false;
                                break;
                            case 5:
                                if (e != null) e.Handled = true;
                                break;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Each click handler forwards to montreProp with its 0-based zone number.
        /// </summary>
        private void zone1Click(object sender, MouseButtonEventArgs e)
        {
            montreProp(0, e);
        }

        private void zone2Click(object sender, MouseButtonEventArgs e)
        {
            montreProp(1, e);
        }

        private void zone3Click(object sender, MouseButtonEventArgs e)
        {
            montreProp(2, e);
        }

        private void zone4Click(object sender, MouseButtonEventArgs e)
        {
            montreProp(3, e);
        }

        private void zone5Click(object sender, MouseButtonEventArgs e)
        {
            montreProp(4, e);
        }
        /// <summary>
        /// Asks the user for a file and returns its path, or an empty string when nothing was
        /// chosen. Server mode uses the application's server-side chooser; otherwise it uses the
        /// common dialog on Vista or later and the classic dialog on older systems.
        /// </summary>
        private String choixFichier(string dir)
        {
            String selectedFile = "";

            if (myApp.TELREVEX.modeServer == 1)
            {
                selectedFile = myApp.choixFichierSurServeur(dir, 0, myApp.TELREVEX.getMessage(132), ".*", myApp.TELREVEX.getMessage(113), false);
            }
            else
            {
                if (myApp.IsWinVistaOrHigher())
                {
                    // Create a new instance of the CommonOpenFileDialog sub class
                    var dialog = new CommonOpenFileDialog();

                    // This features allow files from shell like zip file to be selected
                    dialog.AllowNonFileSystemItems = true;

                    // "EnsureReadOnly = true"Specifies to not allow results with a path pointing to a read-only shell item
                    //not allow a result path pointing to a read-only folder
                    dialog.EnsureReadOnly = true;

                    // Set the selected path
                    dialog.DefaultDirectory = dir;
                    // Both the default and the initial folder get dir, so the dialog opens in the
                    // computed folder.
                    dialog.InitialDirectory = dir;

                    if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                    {
                        selectedFile = dialog.FileName;
                    }
                }
                else
                {
                    // WinXP

                    Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                    dialog.Title = myApp.TELREVEX.getMessage(141);
                    dialog.InitialDirectory = dir;

                    // Show open file dialog box
                    bool? result = dialog.ShowDialog();

                    // Process open file dialog box results
                    if (result == true)
                    {
                        selectedFile = dialog.FileName;

                    }
                }
            }

            return selectedFile;
        }

        /// <summary>
        /// Fills an empty zone with a path picked in a file dialog; a zone that already holds an id
        /// gives a message instead. The parameter type decides whether picking is allowed. Type 3
        /// is refused with a message, type 4 is allowed, and type 5 is allowed only when the
        /// command TYPE is "PLAYOLDGROUP".
        /// </summary>
        private void choisirProp(int zone)
        {
            if (mid[zone] == 0)
            {
                bool bIsOK = true;
                bool bIsOldGroup = false;
                string oldString = "";

                if (xmlc != null)
                {
                    switch (xmlc.VALUES.Items[zone].TYPE)
                    {
                        case 3:
                            myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(694));
                            bIsOK = false;
                            break;
                        case 4:
                            break;
                        case 5:
                            if (xmlc.TYPE == "PLAYOLDGROUP")
                            {
                                bIsOldGroup = true;
                            }
                            else
                            {
                                bIsOK = false;
                                myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(695));
                            }
                            break;
                    }

                }

                if (bIsOK == true)
                {

                    string lastIndication = "";

                    #region choix Fichier
                    lastIndication = "";
                    // Marks the zone as text before the dialog opens, so even when the dialog is
                    // cancelled maj stores the zone text, not a type number.
                    typed[zone] = 10;
                    switch (zone)
                    {
                        case 0:
                            lastIndication = Zone1.Text;
                            break;
                        case 1:
                            lastIndication = Zone2.Text;
                            break;
                        case 2:
                            lastIndication = Zone3.Text;
                            break;
                        case 3:
                            lastIndication = Zone4.Text;
                            break;
                        case 4:
                            lastIndication = Zone5.Text;
                            break;
                    }

                    string deflt;

                    // The starting folder follows the parameter type. It is relative in server
                    // mode and under BraraLinDir locally.
                    switch (xmlc.VALUES.Items[zone].TYPE)
                    {
                        case 2:
                            if (myApp.TELREVEX.modeServer == 1)
                                deflt = "backgrounds";
                            else
                                deflt = myApp.TELREVEX.BraraLinDir + "\\backgrounds";

                            break;
                        case 5:
                            if (myApp.TELREVEX.modeServer == 1)
                                deflt = "groups";
                            else
                                deflt = myApp.TELREVEX.BraraLinDir + "\\groups";

                            break;
                        case 6:
                            if (myApp.TELREVEX.modeServer == 1)
                                deflt = "images";
                            else
                                deflt = myApp.TELREVEX.BraraLinDir + "\\images";

                            break;
                        case 7:
                            if (myApp.TELREVEX.modeServer == 1)
                                deflt = "anims";
                            else
                                deflt = myApp.TELREVEX.BraraLinDir + "\\anims";

                            break;
                        case 10:
                            if (myApp.TELREVEX.modeServer == 1)
                                deflt = "misc";
                            else
                                deflt = myApp.TELREVEX.BraraLinDir + "\\misc";

                            break;
                        default:
                            if (myApp.TELREVEX.modeServer == 1)
                                deflt = "";
                            else
                                deflt = myApp.TELREVEX.BraraLinDir;
                            break;
                    }

                    string initialDirectory = deflt;

                    // For an old-style group the previous text is set aside, so the dialog opens
                    // in the default folder; it is put back if nothing is picked.
                    if (bIsOldGroup==true)
                    {
                        oldString = lastIndication;
                        lastIndication = "";
                    }

                    // Stored paths use the fixed "c:\braralin" root. That root is mapped back to
                    // the real tools folder, or stripped in server mode, before taking the folder
                    // name.
                    if (lastIndication != null && lastIndication != "")
                    {
                        if (lastIndication.StartsWith("c:\\braralin", StringComparison.OrdinalIgnoreCase))
                        {
                            if (myApp.TELREVEX.modeServer == 1)
                            {
                                initialDirectory = lastIndication.Replace("c:\\braralin\\", "");
                            }
                            else
                            {
                                initialDirectory = lastIndication.Replace("c:\\braralin", myApp.TELREVEX.BraraLinDir);
                            }

                            // Example: with BraraLinDir "D:\TV", a stored
                            // "c:\braralin\images\a.png" becomes "D:\TV\images\a.png" and the
                            // dialog opens in "D:\TV\images". In server mode it becomes
                            // "images\a.png" and opens in "images".
                            initialDirectory = System.IO.Path.GetDirectoryName(initialDirectory);
                        }
                        else
                        {
                            // A path outside the fixed root opens the dialog in that path's own
                            // folder; a bare file name gives an empty folder.
                            initialDirectory = System.IO.Path.GetDirectoryName(lastIndication);
                        }


                    }

                    #region Ouvrir
                    string selectedFolder = choixFichier(initialDirectory);

                    // Turns the choice back into the fixed root form. For example, with BraraLinDir
                    // "D:\TV", picking "D:\TV\images\a.png" gives "c:\braralin\images\a.png". In
                    // server mode, "a.png" with the default folder "images" gives the same result.
                    if (selectedFolder != "")
                    {
                        if (myApp.TELREVEX.modeServer == 1)
                        {
                            if (deflt == "")
                            {
                                selectedFolder = "c:\\braralin\\" + selectedFolder;
                            }
                            else
                            {
                                selectedFolder = "c:\\braralin\\" + deflt + "\\" + selectedFolder;
                            }
                        }
                        else
                        {
                            // Only paths under BraraLinDir are rewritten to the fixed root; a file
                            // picked elsewhere is stored with its full path as it is.
                            if (selectedFolder.StartsWith(myApp.TELREVEX.BraraLinDir, StringComparison.OrdinalIgnoreCase))
                            {
                                // on remplace
                                selectedFolder = selectedFolder.Replace(myApp.TELREVEX.BraraLinDir, "c:\\braralin");
                            }

                        }
                        // If the dialog was cancelled, lastIndication keeps the zone's previous
                        // text, so the zone is rewritten unchanged.
                        lastIndication = selectedFolder;

                    }

                    if (bIsOldGroup==true)
                    {
                        if (lastIndication == "") lastIndication = oldString;
                    }

                    #endregion Ouvrir

                    #endregion choix

                     switch (zone)
                     {
                         case 0:
                             Zone1.Text = lastIndication;
                             break;
                        case 1:
                             Zone2.Text = lastIndication;
                             break;
                         case 2:
                             Zone3.Text = lastIndication;
                            break;
                        case 3:
                             Zone4.Text = lastIndication;
                             break;
                         case 4:
                             Zone5.Text = lastIndication;
                            break;
                     }

                    maj();

                }
            }
            else
            {
                myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(693));
            }

        }

        /// <summary>
        /// Each edit-button handler forwards to choisirProp with its 0-based zone number.
        /// </summary>
        private void Clickz1e(object sender, RoutedEventArgs e)
        {
            choisirProp(0);
        }
        private void Clickz2e(object sender, RoutedEventArgs e)
        {
            choisirProp(1);
        }

        private void Clickz3e(object sender, RoutedEventArgs e)
        {
            choisirProp(2);
        }

        private void Clickz4e(object sender, RoutedEventArgs e)
        {
            choisirProp(3);
        }

        private void Clickz5e(object sender, RoutedEventArgs e)
        {
            choisirProp(4);
        }

        /// <summary>
        /// Stores the chosen tab in the static selIndex so the next load of this page reopens it;
        /// it is ignored while modeRun is 0 during loading.
        /// </summary>
        private void mySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (modeRun==1)
            { 
                selIndex = myTabControl.SelectedIndex;
            }
        }

        /// <summary>
        /// Copies the duration's myBool flag into the entry's _uneFois and rebuilds its argument.
        /// It then updates the entry directly in the scheduler when both the main window and its
        /// scheduler exist. This path does not go through maj or updateSEFromSEItem.
        /// </summary>
        private void OnlyOnceClick(object sender, RoutedEventArgs e)
        {
            if (sei != null)
            {
                sei._uneFois = duration.myBool;
                sei.faitArgument();

                if (myApp.W1 != null && myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.updateSEItem(sei);
            }
        }

        private void onLostKeyboardFocusH(object sender, KeyboardFocusChangedEventArgs e)
        {
            maj();
        }

        /// <summary>
        /// Typing in a zone turns it into a text zone, so its typed text is stored while its id is
        /// kept. For example, a zone holding group 7 with kind 2 is saved as "7,&lt;text&gt;" after
        /// editing.
        /// </summary>
        private void onLostKeyboardFocus1(object sender, KeyboardFocusChangedEventArgs e)
        {
            typed[0] = 10;
            maj();
        }

        private void onLostKeyboardFocus2(object sender, KeyboardFocusChangedEventArgs e)
        {
            typed[1] = 10;
            maj();
        }

        private void onLostKeyboardFocus3(object sender, KeyboardFocusChangedEventArgs e)
        {
            typed[2] = 10;
            maj();
        }

        private void onLostKeyboardFocus4(object sender, KeyboardFocusChangedEventArgs e)
        {
            typed[3] = 10;
            maj();
        }

        private void onLostKeyboardFocus5(object sender, KeyboardFocusChangedEventArgs e)
        {
            typed[4] = 10;
            maj();
        }

        private void onLostKeyboardFocusDuration(object sender, KeyboardFocusChangedEventArgs e)
        {
            maj();
        }

        /// <summary>
        /// Accepts every drop effect and marks the event handled, so drops reach the DropZone
        /// handlers.
        /// </summary>
        public void OnDragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.All;
            e.Handled = true;
        }


        /// <summary>
        /// The Return key saves the entry through maj, just as losing focus does.
        /// </summary>
        private void myDuration_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                maj();
            }
        }

    }
}
