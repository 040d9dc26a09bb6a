/*
 * Imports schedule files into in-memory schedules and resolves backslash-separated names against
 * two dictionaries: mil for media items and sgl for schedule groups. Both are keyed by compteur,
 * and each entry's level points at its parent's key. ImportScheduleZip2 calls ImportScheduleMemory
 * once per type and file of each selected entry. That method, like ImportSchedule, loads and
 * decrypts a schedule, fits its items into the configured day window and groups items that share a
 * start time into SElement blocks. The cherche helpers return 0 when nothing matches, the cree and
 * create helpers add entries to the same dictionaries, and extraitMZRensInv turns file names into
 * "id,type" text.
 */
namespace QuaviZo
{
    using DevExpress.Xpf.Core;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management.Automation;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Windows;

    public partial class App : System.Windows.Application
    {
        protected DateTime StartTime;
        /// <summary>
        /// Exposes the myTVTUser field under another name; ImportScheduleMemory reads its Compteur
        /// when submitting changes and uses 0 when it is null.
        /// </summary>
        public sources.TVTUser myTELREVEXUser { get { return myTVTUser; } set { myTVTUser = value; } }
        /// <summary>
        /// Schedule groups keyed by compteur, since creeScheduleGroups adds each new group under
        /// newGroup.compteur. A group's level holds its parent's key, so chercheIDGroupe and
        /// creeScheduleGroups walk a path one name at a time, starting from the group found at
        /// level 0.
        /// </summary>
        public Dictionary<int, sources.ScheduleGroups> sgl;
        /// <summary>
        /// Media items keyed by compteur, as createMediaItemsDirectory adds them. level holds the
        /// parent item's key, level 0 marks top-level entries and dirType 1 marks a directory.
        /// Every cherche helper scans all values, so each lookup takes time linear in the item
        /// count.
        /// </summary>
        public Dictionary<int, sources.MediaItems> mil;
        public sources.masterTELREVEXClass TELREVEX;
        /// <summary>
        /// Reset to a new empty list at the start of each ImportScheduleZip2 run.
        /// </summary>
        public List<string> circularGroups;

        /// <summary>
        /// Imports every schedule file listed in sle. Each entry with a non-null, non-empty type
        /// list makes one ImportScheduleMemory call per index j, pairing type[j] with name[j], so
        /// name must have at least as many elements as type. Nothing happens when sle is null or
        /// empty.
        /// </summary>
        public void ImportScheduleZip2(int colonne, string scheduleLevelName)
        {
            AjouteDebugPart("ImportScheduleZip2");
            if (sle == null)
                return;
            if (sle.Count == 0)
                return;
   
             string s = sll[selectedScheduleLevel].fullName;
            int nbItem = 0;
            string nameItem = "";
            for (int i = 0; i < sle.Count; i++)
            {
                if (sle[i].type != null)
                {
                    if (sle[i].type.Count > 0)
                    {
                        nbItem += sle[i].type.Count;
                        if (nameItem == "")
                            nameItem = sle[i].levelName + "\\" + sle[i].name[0];
                    }
                }
            }

            AjouteDebugPart("ImportScheduleZip2 P1");
            
            
            circularGroups = new List<string>();
            AjouteDebugPart("ImportScheduleZip2 P2 count=" + sle.Count.ToString());
            for (int i = 0; i < sle.Count; i++)
            {
                AjouteDebugPart("ImportScheduleZip2 P3");
                if (sle[i].type != null)
                {
                    AjouteDebugPart("ImportScheduleZip2 P4");
                    if (sle[i].type.Count > 0)
                    {
                        AjouteDebugPart("ImportScheduleZip2 sle[j].id=" + sle[i].id.ToString() + " name=" + sle[i].name[0]);
                        // An id of 0 stands for the master level: the file is then looked up
                        // directly under schedules and stored against the level
                        // getMasterScheduleLevel returns. Any other id serves both as the sll key
                        // for the subdirectory and as the stored level.
                        int level = sle[i].id;
                        // The try covers one sle entry. An exception, such as a missing sll key,
                        // is logged and the loop moves on to the next entry, so files from earlier
                        // entries stay imported.
                        try
                        {
                            string levelDir = "";
                            if (level != 0)
                            {


                                levelDir = sll[level].fullName;
                            }
                            else
                            {
                                level = getMasterScheduleLevel();
                            }
                            AjouteDebugPart("ImportScheduleZip2 P5");

                            for (int j = 0; j < sle[i].type.Count; j++)
                            {
                                AjouteDebugPart("ImportScheduleZip2 P6");
                                int type = sle[i].type[j];
                                string name = sle[i].name[j];
                                string toolsFilename;
                                // For example, a level fullName of A\B and a file name x give
                                // BraraLinDir\schedules\A\B\x; without a level directory the path
                                // is BraraLinDir\schedules\x.
                                if (levelDir == "")
                                {
                                    toolsFilename = TELREVEX.BraraLinDir + "\\schedules\\" + name;
                                }
                                else
                                {
                                    toolsFilename = TELREVEX.BraraLinDir + "\\schedules\\" + levelDir + "\\" + name;
                                }
                                AjouteDebugPart("ImportScheduleZip2 P7 s=" + toolsFilename + " level=" + level.ToString() + " type=" + type.ToString());
                                ImportScheduleMemory(toolsFilename, level, type);

                            }
                        }
                        catch (Exception e)
                        {
                            AjouteDebugPart("ImportScheduleZip2 exception:" + e.Message.ToString());
                        }
                    }
                }

            }

            AjouteDebugPart("ImportScheduleZip2 Fin");
        }

        /// <summary>
        /// Loads one schedule file into grid column colonne, which is 1-based: newGrille(colonne)
        /// runs first, then the Schedule at index colonne - 1 receives the SElement blocks built
        /// here. Any exception, including a null Items array reaching the GetLength check, is
        /// logged and ends the import, keeping the blocks already added.
        /// </summary>
        public void ImportSchedule(string s, int colonne)
        {

            try
            {
                sources.BraraLinSchedule tvts = new sources.BraraLinSchedule();
                sources.BraraLinSchedule tvts2 = new sources.BraraLinSchedule();

                AjouteDebugPart("Import Schedule: " + s + " colonne=" + colonne.ToString());
                // load is called on the fresh tvts instance and its result replaces tvts2.
                // gereDecryptSchedule then gets tvts2 by reference and may replace it again, so
                // the null checks below apply to the final object. The error text is read from
                // tvts, the instance load was called on.
                tvts2 = tvts.load(s);
               
                gereDecryptSchedule(ref tvts2);

                AjouteDebugPart("Import Schedule loaded ");
                if (tvts2 == null)
                {
                    AjouteDebugPart("tvts is null!!! ");
                    if (tvts.error != "")
                    {
                        AjouteDebugPart("error=" + tvts.error);
                    }
                }
                // These checks only write diagnostics; the next if decides whether the import
                // proceeds.
                if (tvts2 != null)
                    if (tvts2.Items == null)
                        AjouteDebugPart("Items is null!!! ");
                if (tvts2 != null)
                    if (tvts2.Items != null)
                        if (tvts2.Items.GetLength(0) == 0)
                            AjouteDebugPart("Items..GetLength is null!!! ");
                if (tvts2 != null)
                    if (tvts2.Items.GetLength(0) > 0)
                    {
                        AjouteDebugPart("Import Schedule loaded1");
                        newGrille(colonne);
                        AjouteDebugPart("Import Schedule1");
                        sources.Schedule selectedSchedule = TELREVEX.telrevex.sl[colonne - 1];
                        List<sources.Item> _listeDaily = new List<sources.Item>();
                        // ToList gives a new list over the loaded items, so removing Wait items
                        // below does not change the Items array itself.
                        _listeDaily = tvts2.Items.ToList();
                        AjouteDebugPart("Import Schedule3");
                        // The day window uses the same unit as Item.start, hours times 60. With
                        // startHour 6 and nbHours 18, heureDebutJournee is 360 and
                        // heureFinDejournee is 360 + 1080 = 1440. Items at or past the end are
                        // skipped when blocks are built.
                        int heureDebutJournee = sources.ScheduleSettings.startHour * 60;
                        int heureFinDejournee = heureDebutJournee + (int)sources.ScheduleSettings.nbHours * 60;
                        sources.SElement selT = null;
                        int fait = 0;
                        int t1 = 0;
                        int t2 = 0;
                        int t3 = 0;
                        int maxIndex;
                        int timeIndicator;
                        // A leading Wait item is dropped; only the first element is checked. If
                        // that leaves the list empty, the method returns before any block is
                        // added.
                        sources.Item pitem = _listeDaily[0];
                        if (String.Compare(pitem.name, "Wait", StringComparison.OrdinalIgnoreCase) == 0)
                            _listeDaily.RemoveAt(0);
                        if (_listeDaily.Count == 0)
                            return;
                        // Steps backwards past trailing Wait items so maxIndex marks the last item
                        // that is not Wait. Index 0 is never tested, so a list of only Wait items
                        // still gives maxIndex 0. Trailing Wait items are not grouped, but the
                        // first one after maxIndex can later supply the last block's end time.
                        int index = _listeDaily.Count - 1;
                        maxIndex = _listeDaily.Count - 1;
                        while (index > 0)
                        {
                            sources.Item pitem2 = _listeDaily[index];
                            if (String.Compare(pitem2.name, "Wait", StringComparison.OrdinalIgnoreCase) == 0)
                                index--;
                            else
                            {
                                break;
                            }
                        }
                        maxIndex = index;
                        AjouteDebugPart("Import Schedule3");
                        // Checks whether every item up to maxIndex starts inside
                        // [heureDebutJournee, heureFinDejournee); the first item outside sets
                        // timeIndicator and stops the scan.
                        index = 0;
                        timeIndicator = 0;
                        while (!(index > maxIndex))
                        {
                            sources.Item pitem2 = _listeDaily[index];
                            if (!(pitem2.start < heureFinDejournee))
                            {
                                timeIndicator = 1;
                                break;
                            }
                            if (pitem2.start < heureDebutJournee)
                            {
                                timeIndicator = 1;
                                break;
                            }
                            index++;
                        }
                        // When any item falls outside the window, start times are assigned as
                        // 60-unit slots counted from heureDebutJournee. Items sharing an original
                        // start share a slot, and each new original start takes the next slot.
                        // With the day starting at 360 and original starts 100, 100, 250, the
                        // items become 360-420, 360-420 and 420-480. Once the next slot would
                        // reach heureFinDejournee, maxIndex becomes that item's index and slot
                        // assignment stops.
                        if (timeIndicator == 1)
                        {
                            index = 0;
                            int t6 = 0;
                            int t5 = heureDebutJournee;
                            bool fait2 = true;
                            while (!(index > maxIndex))
                            {
                                sources.Item pitem2 = _listeDaily[index];
                                if (fait2)
                                {
                                    fait2 = false;
                                    t6 = pitem2.start;
                                    pitem2.start = t5;
                                    pitem2.end = pitem2.start + 60;
                                }
                                else
                                {
                                    if (!(pitem2.start == t6))
                                    {
                                        t6 = pitem2.start;
                                        t5 = t5 + 60;
                                        if (!(t5 < heureFinDejournee))
                                        {
                                            maxIndex = index;
                                            break;
                                        }
                                    }
                                    pitem2.start = t5;
                                    pitem2.end = pitem2.start + 60;
                                }
                                index++;
                            }
                        }

                        // Main grouping pass: consecutive items with the same start go into one
                        // SElement, and a new start value closes the current block and opens
                        // another. For example, starts 360, 360, 420 give a block from 360 to 420
                        // holding two items, then a block from 420 holding one.
                        index = 0;
                        AjouteDebugPart("Import Schedule4");
                        while (!(index > maxIndex))
                        {
                            sources.Item pitem3 = _listeDaily[index];
                            // Items starting at or after the end of the day are skipped and join
                            // no block.
                            if (pitem3.start < heureFinDejournee)
                            {
                                fait = 0;
                                // For the first block, every path through the before-window branch
                                // ends the same way: fait 1, t2 set to the item's own start and t1
                                // set to heureDebutJournee. The block therefore starts at the day
                                // start, while later items with the same original start still
                                // match t2 and join it.
                                if (selT == null)
                                {
                                    if (pitem3.start < heureDebutJournee)
                                    {
                                        if (index < _listeDaily.Count - 1)
                                        {
                                            for (int j = index + 1; j < _listeDaily.Count; j++)
                                            {
                                                sources.Item pitem4 = _listeDaily[j];
                                                if (!(pitem4.start == pitem3.start))
                                                {
                                                    if (pitem4.start < heureDebutJournee)
                                                        break;
                                                    else
                                                    {
                                                        fait = 1;
                                                        t2 = pitem3.start;
                                                        t1 = heureDebutJournee;
                                                    }
                                                    break;
                                                }
                                            }
                                            if (!(fait == 1))
                                            {
                                                fait = 1;
                                                t2 = pitem3.start;
                                                t1 = heureDebutJournee;
                                            }
                                        }
                                        else
                                        {
                                            if (!(fait == 1))
                                            {
                                                fait = 1;
                                                t2 = pitem3.start;
                                                t1 = heureDebutJournee;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An item inside the window opens the first block at its
                                        // own start.
                                        fait = 1;
                                        t1 = pitem3.start;
                                        t2 = t1;
                                    }
                                }
                                else
                                {
                                    // Once a block is open, a new block starts only when the start
                                    // differs from t2, the start shared by the current block. t3
                                    // records that new start as the end of the block being closed.
                                    if (!(pitem3.start == t2))
                                    {
                                        fait = 1;
                                        t1 = pitem3.start;
                                        t2 = t1;
                                        t3 = pitem3.start;
                                    }
                                }
                                if (fait == 1)
                                {
                                    AjouteDebugPart("Import Schedule creeSE");
                                    // Closes the current block: its EndTime is t3 clamped to
                                    // heureFinDejournee, or heureFinJournee() when t3 is 0. Minute
                                    // values are multiplied by 60 before being passed to creeDate.
                                    // t3 is cleared afterwards so it carries only the boundary
                                    // between two blocks.
                                    if (selT != null)
                                    {
                                        if (t3 == 0)
                                        {
                                            selT.EndTime = heureFinJournee();
                                        }
                                        else
                                        {
                                            if (t3 > heureFinDejournee)
                                            {
                                                selT.EndTime = creeDate(heureFinDejournee * 60);
                                            }
                                            else
                                            {
                                                selT.EndTime = creeDate(t3 * 60);
                                            }
                                        }
                                        t3 = 0;
                                        selectedSchedule.sel.Add(selT);
                                    }
                                    // The new block starts at t1. An opening item with cycle 0
                                    // switches on cycle mode and size-to-content, and faitArgument
                                    // runs after those flags are set.
                                    selT = new sources.SElement();
                                    selT.StartTime = creeDate(t1 * 60);
                                    if (pitem3 != null)
                                    {
                                        if (pitem3.cycle == 0)
                                        {
                                            selT._modeCycle = true;
                                            selT._sizeToContent = true;
                                        }
                                    }
                                    selT.faitArgument();
                                    AjouteDebugPart("Import Schedule creeSE1");
                                }
                                else
                                {
                                    // Inside an open block, a later item with cycle 2 or more
                                    // turns a cycling block off. The flags are cleared,
                                    // faitArgument runs again, and every item already in the block
                                    // is marked _uneFois and refreshed; items added after this
                                    // point are not marked by this step.
                                    if (pitem3.cycle >= 2)
                                    {
                                        if (selT._modeCycle)
                                        {
                                            selT._modeCycle = false;
                                            selT._sizeToContent = false;
                                            selT.faitArgument();
                                            for(int j=0;j<selT.seil.Count;j++)
                                            {
                                                selT.seil[j]._uneFois = true;
                                                selT.seil[j].faitArgument();
                                            }
                                        }
                                    }
                                }
                                // Each item inside the window goes into the current block after
                                // transformeNomVideo rewrites its name in place; a null from
                                // creeSEItemFromItem adds nothing.
                                if (selT != null)
                                {
                                    AjouteDebugPart("Import Schedule1 creeSEItem");
                                    pitem3.name = transformeNomVideo(pitem3.name);
                                    sources.SEItem s2 = creeSEItemFromItem(pitem3);
                                    if (s2 != null)
                                    {
                                        selT.seil.Add(s2);
                                    }
                                    AjouteDebugPart("Import Schedule1 creeSEItem1");
                                }
                            }
                            index++;
                        }
                        AjouteDebugPart("Import Schedule5");
                        // After the loop, index is maxIndex + 1. When an item follows (a trailing
                        // Wait, or an item cut off by slot assignment), its start clamped to the
                        // day end becomes the last block's EndTime; otherwise heureFinJournee() is
                        // used. A nonzero t3 goes straight to the same clamping.
                        if (selT != null)
                        {
                            if (t3 == 0)
                            {
                                if (index < _listeDaily.Count)
                                {
                                    sources.Item pitem5 = _listeDaily[index];
                                    t3 = pitem5.start;
                                    if (t3 > heureFinDejournee)
                                    {
                                        selT.EndTime = creeDate(heureFinDejournee * 60);
                                    }
                                    else
                                    {
                                        selT.EndTime = creeDate(t3 * 60);
                                    }
                                }
                                else
                                {
                                    selT.EndTime = heureFinJournee();
                                }
                            }
                            else
                            {
                                if (t3 > heureFinDejournee)
                                {
                                    selT.EndTime = creeDate(heureFinDejournee * 60);
                                }
                                else
                                {
                                    selT.EndTime = creeDate(t3 * 60);
                                }
                            }
                            selectedSchedule.sel.Add(selT);
                        }
                        AjouteDebugPart("Import Schedule fin");
                    }
            }
            catch (Exception error)
            {
                AjouteDebugPart("Import Schedule ERROR:" + error.Message.ToString());

            }
        }

        
        /// <summary>
        /// Runs the same loading, windowing and grouping as ImportSchedule, but builds a new
        /// Schedule tagged with a day type and level instead of filling a grid column. The Schedule
        /// is submitted through effectueModifs only when at least one block was built. An exception
        /// at any step is logged and stops the import.
        /// </summary>
        public void ImportScheduleMemory(string s, int level, int type)
        {
            sources.Schedule selectedSchedule = null;
            try
            {
                sources.BraraLinSchedule tvts = new sources.BraraLinSchedule();
                sources.BraraLinSchedule tvts2 = new sources.BraraLinSchedule();

                AjouteDebugPart("Import Schedule: " + s + " level=" + level.ToString() + " type=" + type.ToString());
                // As in ImportSchedule, the object left after load and gereDecryptSchedule decides
                // whether anything is imported; a null Items array makes GetLength throw into the
                // catch below.
                tvts2 = tvts.load(s);

                gereDecryptSchedule(ref tvts2);

                AjouteDebugPart("Import Schedule loaded");

                if (tvts2 != null)
                    if (tvts2.Items.GetLength(0) > 0)
                    {
                        int index = TELREVEX.telrevexEVW.trouveSiScheduleExiste(type, "", level, true);
                       

                        selectedSchedule = new sources.Schedule();
                        // SDValid is set to the same fixed 1901 date for every imported schedule.
                        // SLevel takes the level passed in, which ImportScheduleZip2 has already
                        // turned from 0 into the master level.
                        selectedSchedule.SDValid = new DateTime(1901, 1, 1);
                        // Day types are encoded as dates in 1900. Type 1 and unknown types map to
                        // January 1. Types 10 to 16 map to
                        // February 1 to 7; for example, type 12 gives February 3, 1900.
                        if (type == 1)
                        {
                            selectedSchedule.SDay = new DateTime(1900, 1, 1);
                        }else
                            if (type >= 10 && type <= 16)
                        {
                            selectedSchedule.SDay = new DateTime(1900, 2, type- 10+1);
                        }
                        else
                        {
                            selectedSchedule.SDay = new DateTime(1900, 1, 1);
                        }
                        selectedSchedule.SLevel = level;

                        List<sources.Item> _listeDaily = new List<sources.Item>();
                        _listeDaily = tvts2.Items.ToList();
                        AjouteDebugPart("Import Schedule3");
                        int heureDebutJournee = sources.ScheduleSettings.startHour * 60;
                        int heureFinDejournee = heureDebutJournee + (int)sources.ScheduleSettings.nbHours * 60;
                        sources.SElement selT = null;
                        int fait = 0;
                        int t1 = 0;
                        int t2 = 0;
                        int t3 = 0;
                        int maxIndex;
                        int timeIndicator;
                        // A leading Wait item is removed; if the list is then empty, the method
                        // returns and nothing is submitted.
                        sources.Item pitem = _listeDaily[0];
                        if (String.Compare(pitem.name, "Wait", StringComparison.OrdinalIgnoreCase) == 0)
                            _listeDaily.RemoveAt(0);
                        if (_listeDaily.Count == 0)
                            return;
                        // Trailing Wait items are excluded from maxIndex in the same way as in
                        // ImportSchedule.
                        int index1 = _listeDaily.Count - 1;
                        maxIndex = _listeDaily.Count - 1;
                        while (index1 > 0)
                        {
                            sources.Item pitem2 = _listeDaily[index1];
                            if (String.Compare(pitem2.name, "Wait", StringComparison.OrdinalIgnoreCase) == 0)
                                index1--;
                            else
                            {
                                break;
                            }
                        }
                        maxIndex = index1;
                        AjouteDebugPart("Import Schedule3");
                        index1 = 0;
                        timeIndicator = 0;
                        while (!(index1 > maxIndex))
                        {
                            sources.Item pitem2 = _listeDaily[index1];
                            if (!(pitem2.start < heureFinDejournee))
                            {
                                timeIndicator = 1;
                                break;
                            }
                            if (pitem2.start < heureDebutJournee)
                            {
                                timeIndicator = 1;
                                break;
                            }
                            index1++;
                        }
                        // When any item lies outside the window, starts are assigned to 60-unit
                        // slots from the day start. For example, with nbHours 2 only two slots
                        // fit, so the third distinct original start sets maxIndex to its own index
                        // and stops the assignment.
                        if (timeIndicator == 1)
                        {
                            index1 = 0;
                            int t6 = 0;
                            int t5 = heureDebutJournee;
                            bool fait2 = true;
                            while (!(index1 > maxIndex))
                            {
                                sources.Item pitem2 = _listeDaily[index1];
                                if (fait2)
                                {
                                    fait2 = false;
                                    t6 = pitem2.start;
                                    pitem2.start = t5;
                                    pitem2.end = pitem2.start + 60;
                                }
                                else
                                {
                                    if (!(pitem2.start == t6))
                                    {
                                        t6 = pitem2.start;
                                        t5 = t5 + 60;
                                        if (!(t5 < heureFinDejournee))
                                        {
                                            maxIndex = index1;
                                            break;
                                        }
                                    }
                                    pitem2.start = t5;
                                    pitem2.end = pitem2.start + 60;
                                }
                                index1++;
                            }
                        }

                        index1 = 0;
                        AjouteDebugPart("Import Schedule4");
                        // Builds blocks into selectedSchedule.sel. The branches follow
                        // ImportSchedule step for step, so grid imports and stored imports are
                        // grouped alike.
                        while (!(index1 > maxIndex))
                        {
                            sources.Item pitem3 = _listeDaily[index1];
                            if (pitem3.start < heureFinDejournee)
                            {
                                fait = 0;
                                if (selT == null)
                                {
                                    if (pitem3.start < heureDebutJournee)
                                    {
                                        if (index1 < _listeDaily.Count - 1)
                                        {
                                            for (int j = index1 + 1; j < _listeDaily.Count; j++)
                                            {
                                                sources.Item pitem4 = _listeDaily[j];
                                                if (!(pitem4.start == pitem3.start))
                                                {
                                                    if (pitem4.start < heureDebutJournee)
                                                        break;
                                                    else
                                                    {
                                                        fait = 1;
                                                        t2 = pitem3.start;
                                                        t1 = heureDebutJournee;
                                                    }
                                                    break;
                                                }
                                            }
                                            if (!(fait == 1))
                                            {
                                                fait = 1;
                                                t2 = pitem3.start;
                                                t1 = heureDebutJournee;
                                            }
                                        }
                                        else
                                        {
                                            if (!(fait == 1))
                                            {
                                                fait = 1;
                                                t2 = pitem3.start;
                                                t1 = heureDebutJournee;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        fait = 1;
                                        t1 = pitem3.start;
                                        t2 = t1;
                                    }
                                }
                                else
                                {
                                    if (!(pitem3.start == t2))
                                    {
                                        fait = 1;
                                        t1 = pitem3.start;
                                        t2 = t1;
                                        t3 = pitem3.start;
                                    }
                                }
                                // A closing block ends at t3, clamped to the day end, or at
                                // heureFinJournee() when t3 is 0; t3 is cleared after each close.
                                if (fait == 1)
                                {
                                    AjouteDebugPart("Import Schedule creeSE");
                                    if (selT != null)
                                    {
                                        if (t3 == 0)
                                        {
                                            selT.EndTime = heureFinJournee();
                                        }
                                        else
                                        {
                                            if (t3 > heureFinDejournee)
                                            {
                                                selT.EndTime = creeDate(heureFinDejournee * 60);
                                            }
                                            else
                                            {
                                                selT.EndTime = creeDate(t3 * 60);
                                            }
                                        }
                                        t3 = 0;
                                        selectedSchedule.sel.Add(selT);
                                    }
                                    selT = new sources.SElement();
                                    selT.StartTime = creeDate(t1 * 60);
                                    if (pitem3 != null)
                                    {
                                        if (pitem3.cycle == 0)
                                        {
                                            selT._modeCycle = true;
                                            selT._sizeToContent = true;
                                        }
                                    }
                                    selT.faitArgument();
                                    AjouteDebugPart("Import Schedule creeSE1");
                                }
                                else
                                {
                                    // A later item with cycle 2 or more turns off cycle mode for
                                    // the whole block and marks each item already collected as
                                    // _uneFois.
                                    if (pitem3.cycle >= 2)
                                    {
                                        if (selT._modeCycle)
                                        {
                                            selT._modeCycle = false;
                                            selT._sizeToContent = false;
                                            selT.faitArgument();
                                            for (int j = 0; j < selT.seil.Count; j++)
                                            {
                                                selT.seil[j]._uneFois = true;
                                                selT.seil[j].faitArgument();
                                            }
                                        }
                                    }
                                }
                                if (selT != null)
                                {
                                    AjouteDebugPart("Import Schedule1 creeSEItem");
                                    pitem3.name = transformeNomVideo(pitem3.name);
                                    sources.SEItem s2 = creeSEItemFromItem(pitem3);
                                    if (s2 != null)
                                    {
                                        selT.seil.Add(s2);
                                    }
                                    AjouteDebugPart("Import Schedule1 creeSEItem1");
                                }
                            }
                            index1++;
                        }
                        AjouteDebugPart("Import Schedule5");
                        // Closes the final block at the start of the next unprocessed item when
                        // one exists after maxIndex, and at heureFinJournee() otherwise.
                        if (selT != null)
                        {
                            if (t3 == 0)
                            {
                                if (index1 < _listeDaily.Count)
                                {
                                    sources.Item pitem5 = _listeDaily[index1];
                                    t3 = pitem5.start;
                                    if (t3 > heureFinDejournee)
                                    {
                                        selT.EndTime = creeDate(heureFinDejournee * 60);
                                    }
                                    else
                                    {
                                        selT.EndTime = creeDate(t3 * 60);
                                    }
                                }
                                else
                                {
                                    selT.EndTime = heureFinJournee();
                                }
                            }
                            else
                            {
                                if (t3 > heureFinDejournee)
                                {
                                    selT.EndTime = creeDate(heureFinDejournee * 60);
                                }
                                else
                                {
                                    selT.EndTime = creeDate(t3 * 60);
                                }
                            }
                            selectedSchedule.sel.Add(selT);
                        }

                        // Only a schedule with at least one block is submitted. It is wrapped in a
                        // new valiseAModif and passed to effectueModifs with the current user's
                        // Compteur, or 0 when there is no user.
                        if (selectedSchedule.sel != null && selectedSchedule.sel.Count > 0)
                        {
                            sources.valiseAModif valiseTypesModif = new sources.valiseAModif();

                            valiseTypesModif.sl.Add(selectedSchedule);
                            int compteurTELREVEX = 0;
                            if (myTELREVEXUser != null)
                                compteurTELREVEX = myTELREVEXUser.Compteur;
                            TELREVEX.telrevexEVW.effectueModifs(valiseTypesModif, compteurTELREVEX);

                        }
AjouteDebugPart("Import Schedule fin");
                    }


            }
            catch (Exception error)
            {
                AjouteDebugPart("Import Schedule ERROR:" + error.Message.ToString());
            }

        }


        /// <summary>
        /// Returns the key of the first top-level item (level 0) with the given dirType and type,
        /// or 0 when none matches. With several matches, the result depends on dictionary
        /// enumeration order. chercheMediaItemIDFromNameFull calls it with dirType 1 to find a
        /// type's root directory.
        /// </summary>
        public int chercheMediaItemID(int dirType, int type)
        {
            foreach (int i in mil.Keys)
            {
                if (mil[i].level == 0)
                {
                    if (mil[i].dirType == dirType)
                    {
                        if (mil[i].type == type)
                        {
                            return i;
                        }
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Applies the same filter as chercheMediaItemID but collects every matching key; an empty
        /// list means no match.
        /// </summary>
        public List<int> chercheMediaItemIDListe(int dirType, int type)
        {
            List<int> liste = new List<int>();
            foreach (int i in mil.Keys)
            {
                if (mil[i].level == 0)
                {
                    if (mil[i].dirType == dirType)
                    {
                        if (mil[i].type == type)
                        {
                            liste.Add(i);
                        }
                    }
                }
            }
            return liste;
        }

        /// <summary>
        /// Finds a child of parent key level by name, ignoring case, type and dirType; returns 0
        /// when none matches.
        /// </summary>
        public int chercheMediaItemIDFromName(string name, int level)
        {
            foreach (int i in mil.Keys)
            {
                if (mil[i].level == level)
                {
                    if (String.Compare(mil[i].name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return i;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Resolves a backslash path to a media item key. The first segment is skipped and the walk
        /// starts at the type's top-level directory. Each later segment must be found under the
        /// previous one, and each segment but the last must have a nonzero dirType. For example,
        /// Root\Clips\intro.mp4 finds Clips, then intro.mp4 under Clips, and returns its key. A
        /// single segment, a missing segment or a dirType 0 item in the middle gives 0.
        /// </summary>
        public int chercheMediaItemIDFromNameFull(string name, int type)
        {
            int level = chercheMediaItemID(1, type);
            List<string> l = name.Split('\\').ToList();
            int t = 0;
            if (l != null)
                if (l.Count > 1)
                {
                    for (int i = 1; i < l.Count; i++)
                    {
                        int level2 = chercheMediaItemIDFromName(l[i], level);
                        if (level2 == 0)
                            break;
                        if (i < l.Count - 1)
                            if (mil[level2].dirType == 0)
                                break;
                        level = level2;
                        if (i == l.Count - 1)
                            t = level;
                    }
                }
            return t;
        }
        /// <summary>
        /// Looks up a town through the weather service client. A time zone request and a five-day
        /// local weather request, both JSON with location included, are sent with nameD as the
        /// query. The GetTimeZone value and the strings loaded from meteoStrings.xml go to
        /// getLocalWheather, and the first town it produces is returned. No data, no towns or any
        /// exception gives null; if meteoStrings.xml fails to load, this is logged and null strings
        /// are passed on.
        /// </summary>
        public sources.Town chercheTown(string nameD)
        {
            bool done = false;
            try
            {
                // premium
                PremiumAPI ap = new PremiumAPI();
                string Url = "http://api2.worldweatheronline.com/premium/v1/";
                string key = "YOUR_WEATHER_API_KEY";
                premium.localweather.LocalWeatherInput lw = new premium.localweather.LocalWeatherInput();
                lw.query = nameD;
                lw.num_of_days = "5";
                lw.format = "JSON";
                lw.includelocation = "yes";
                premium.timezone.TimeZoneInput tz = new premium.timezone.TimeZoneInput();
                tz.query = nameD;
                int fixdate = ap.GetTimeZone(Url, key, tz);
                premium.localweather.LocalWeather localWeather = ap.GetLocalWeather(Url, key, lw);
                if (localWeather != null)
                    if (localWeather.data != null)
                    {
                        sources.TELREVEXMeteoStrings meteoStrings = new sources.TELREVEXMeteoStrings();
                        meteoStrings = meteoStrings.load("meteoStrings.xml");
                        if (meteoStrings == null)
                        {
                            AjouteDebugPart("doitMeteo Master Meteo cannot load meteoStrings.xml");
                        }
                        sources.TELREVEXMeteoClass m = new sources.TELREVEXMeteoClass();
                        m.getLocalWheather(nameD, localWeather, fixdate, meteoStrings);
                        if (m.towns != null)
                        {
                            if (m.towns.Count > 0)
                                return m.towns[0];
                        }
                    }
            }
            catch (Exception e)
            {
                if (e.Message != null)
                    AjouteDebugPart("doitVille error for " + nameD + ":" + e.Message);
            }
            return null;
        }
        /// <summary>
        /// Same search as chercheMediaItemIDFromName but matches the title field, ignoring case;
        /// returns 0 when no child of level has that title.
        /// </summary>
        public int chercheMediaItemIDFromTitle(string name, int level)
        {
            foreach (int i in mil.Keys)
            {
                if (mil[i].level == level)
                {
                    if (String.Compare(mil[i].title, name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return i;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Makes sure each directory segment in temp exists as a dirType 1 item of the given type,
        /// creating missing ones under the previous segment, and returns the deepest one's key.
        /// temp is passed by reference and loses each consumed segment, leaving only the text after
        /// the last backslash. For example, A\B\clip.mp4 resolves or creates A, then B, returns B's
        /// key and leaves clip.mp4. Without a backslash the result is 0 and temp is unchanged.
        /// </summary>
        public int creeDirectoryFromName(LoadOnDemandDemoControl control, ref string temp, int master, int type, int mode)
        {
            string nom = "";
            string complet = "";
            int maxIndex = temp.IndexOf('\\');
            if (maxIndex == -1)
            {
                return 0;
            }
            while (maxIndex != -1)
            {
                nom = temp.Substring(0, maxIndex);
                if (complet != "")
                    complet = complet + '\\' + nom;
                else
                    complet = nom;
                temp = temp.Substring(maxIndex + 1);

                // Existing directories are matched by full path, not by parent: each candidate's
                // getFullName is compared with the accumulated path complet. In mode 1 the first
                // segment of the full name is removed before comparing, so a full name R\A\B
                // matches complet A\B.
                int index = 0;
                foreach (int i in mil.Keys)
                {
                    if (mil[i].dirType == 1 && mil[i].type == type)
                    {
                        string fn = getFullName(mil[i].compteur, true, true);
                        if (mode == 1)
                        {
                            int posMoins = fn.IndexOf('\\');
                            if (posMoins != -1)
                            {
                                fn = fn.Substring(posMoins + 1);
                            }
                        }
                        if (String.Compare(fn, complet, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            index = i;
                            break;
                        }
                    }
                }
                // A missing directory is created under the current master, and a failure aborts
                // the whole walk with 0. When a tree control is given, the new node is attached
                // under mil[master]._tvivm, so master must be a key in mil.
                if (index == 0)
                {
                    index = createMediaItemsDirectory(master, type, nom, true);
                    if (index == 0) return 0;

                    if (control != null)
                        control.addNode(mil[master]._tvivm, index);



                }
                master = index;
                maxIndex = temp.IndexOf('\\');
            }

            return master;
        }

       /// <summary>
       /// Returns the key of a directory named newFilename, reusing an existing one. ID 0 falls
       /// back to getSelectedLevel(type). An ID whose dirType is 0 is replaced by its parent, so
       /// the directory becomes that item's sibling. autoriseMediaItems must approve the parent, or
       /// 0 is returned. Exceptions are logged and the current index is returned.
       /// </summary>
       public int createMediaItemsDirectory(int ID, int type, string newFilename, bool updateListe, bool createPlaylist = false)
        {
            int index = 0;
            try
            {
                if (ID == 0)
                {
                    ID = getSelectedLevel(type);
                }
                if (ID != 0)
                {
                    int master = 0;
                    if (mil[ID].dirType == 0)
                    {
                        master = mil[ID].level;
                    }
                    else
                    {
                        master = mil[ID].compteur;
                    }
                    index = chercheMediaItemsDirectory(master, type, 1, newFilename);
                    if (index != 0) return index;
                    if (!autoriseMediaItems(mil[master], false))
                        return 0;

                    sources.MediaItems m = createMediaItems(master, type, 1, TELREVEX.selectedCompaniesLevel, "", newFilename, 0, updateListe);
                    if (m != null)
                    {
                        // For a playlist, bit 32768 of var1 is added only when it is clear, so the
                        // addition acts as a bitwise OR: 5 becomes 32773, while 32773 stays
                        // unchanged. putArgument runs before var1 is read, faitArgument after it
                        // changes, and the change goes through updateModifsMediaItems.
                        if (createPlaylist)
                        {
                            m.putArgument();
                            if ((m.var1 & 32768) != 32768)
                            {
                                m.var1 += 32768;
                                m.faitArgument();
                                TELREVEX.telrevexEVW.updateModifsMediaItems(m, 0);
                            }
                        }
                        // The new item is stored in mil under its compteur before
                        // creeDirectoryMediaItems receives that key.
                        mil.Add(m.compteur, m);
                        index = m.compteur;
                        creeDirectoryMediaItems(index, type);
                    }

                }
            }
            catch (Exception e)
            {
                TELREVEX.AjouteDebug("createMediaItemsDirectory exception: " + e.Message.ToString());
            }
            return index;
        }
        /// <summary>
        /// Finds a child of level with matching type and dirType whose name equals newFilename,
        /// ignoring case; returns 0 when none does.
        /// </summary>
        public int chercheMediaItemsDirectory(int level, int type, int dirType, string newFilename)
        {
            foreach (int i in mil.Keys)
            {
                if (mil[i].level == level)
                {
                    if (mil[i].type == type)
                    {
                        if (mil[i].dirType == dirType)
                        {
                            if (String.Compare(mil[i].name, newFilename, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                return i;
                            }
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Rewrites a ¤-separated string. The text before the first ¤ is kept as a prefix, and each
        /// non-empty ¤-terminated field after it is read as a file name and replaced by
        /// extraitMZRensInv's id,type text. For example, P¤a.mp4¤b.emi¤ becomes P¤, then each
        /// file's pair, each followed by ¤. Text after the last ¤ is dropped, and a failed
        /// conversion leaves an empty field. Null, empty or ¤-free input gives an empty string.
        /// </summary>
        public string transformeMZStartCondSEIInv(string source)
        {
            string t = "";
            if (source != null)
            {
                if (source.Length > 0)
                {
                    string filename;
                    string t2 = source;
                    int maxIndex = t2.IndexOf('¤');
                    if (maxIndex != -1)
                    {
                        string t1 = "";
                        List<string> l = new List<string>();
                        // The prefix is kept only when the first ¤ is at position 2 or later; with
                        // the separator at position 0 or 1, t1 stays empty.
                        if ((maxIndex - 1) > 0)
                            t1 = t2.Substring(0, maxIndex);
                        t2 = t2.Substring(maxIndex + 1);
                        while (t2.IndexOf('¤') != -1)
                        {
                            maxIndex = t2.IndexOf('¤');
                            // Empty fields, from two adjacent ¤ characters, are skipped and add
                            // nothing to the output.
                            if (maxIndex > 0)
                            {
                                string removeTELREVEX = "c:\\braralin\\videos\\"; ;
                                filename = t2.Substring(0, maxIndex);
                                // A file name that starts with the fixed videos directory prefix,
                                // compared ignoring case, loses that prefix, so only the remaining
                                // relative part reaches extraitMZRensInv.
                                if(filename.StartsWith(removeTELREVEX, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    int n = removeTELREVEX.Length;
                                    filename = filename.Substring(n);
                                }
                                l.Add(extraitMZRensInv(filename));
                            }
                            t2 = t2.Substring(maxIndex + 1);
                        }

                        t = t1 + "¤";
                        if (l.Count > 0)
                        {
                            for (int i = 0; i < l.Count; i++)
                            {
                                t = t + l[i] + "¤";
                            }
                        }

                    }
                }
            }
            return t;
        }

        /// <summary>
        /// Turns a file name into id,type text, or an empty string when no id results. The
        /// extension is everything after the first dot, so a.b.xml has extension b.xml, and a name
        /// without a dot gives an empty result. Names whose extension contains emi become type 0,
        /// names containing QuaviZoPage type 4, xml files type 1 when they load as parameter files
        /// and type 2 groups otherwise, and all other names type 1.
        /// </summary>
        public string extraitMZRensInv(string source)
        {
            string t = "";
            string ext = "";
            int id = 0;
            int type = 0;
            try
            {
                
                string source2 = source;
                int maxLength = source.IndexOf('.');
                if (maxLength != -1)
                {
                    ext = source.Substring(maxLength + 1);

                    if (stringContains(ext, "emi" ))
                    {
                        id = creeIDFromName(source2, 0, false, true);
                        type = 0;
                    }
                    else
                    {
                        if (stringContains(source, "QuaviZoPage"))
                        {
                            // The page name follows the "QuaviZoPage," prefix. Its length is cut
                            // from the start of the source, which assumes the prefix is at
                            // position 0.
                            string search = "QuaviZoPage,";
                            int maxLength2 = search.Length;
                            search = source.Substring(maxLength2);
                            id = creeIDFromName(search, 4, false, true);
                            type = 4;
                        }
                        else
                        {


                            if (stringContains(ext, "xml"))
                            {
                                //awesomium
                                string source3 = "";
                                // The xml file is opened from the local user videos directory when
                                // modeServer is 1, and from VideosDir otherwise.
                                if (TELREVEX.modeServer == 1)
                                {
                                    source3 = TELREVEX.BraraLinLocalUserDirectory + "\\videos\\" + source2;
                                }
                                else
                                    source3 = TELREVEX.VideosDir + "\\" + source2;
                                sources.TELREVEXAwesomiumParams tmp = new sources.TELREVEXAwesomiumParams();
                                tmp = tmp.load(source3);
                                if (tmp != null)
                                {
                                    id = creeIDFromName(source2, 1, false, true);
                                    type = 1;
                                    // The subtype comes from the loaded parameters. Type 0 with
                                    // var1 3, 4, 5, 6, 9 or 10 gives a named subtype; any other
                                    // var1 gives url and copies non-empty command7 and command6
                                    // into description and title. Type 1 with var1 1 or 2 gives
                                    // stream or kiss. Other types leave the subtype unchanged but
                                    // still call updateModifsMediaItems. A failure here, such as
                                    // id missing from mil, is ignored and the id is still
                                    // returned.
                                    try
                                    {
                                        sources.MediaItems mi = mil[id];
                                        if (mi != null)
                                        {
                                            switch (tmp.type)
                                            {
                                                case 0:
                                                    switch (tmp.var1)
                                                    {
                                                        case 3:
                                                            mi.subtype = "question";
                                                            break;
                                                        case 4:
                                                            mi.subtype = "cinema";
                                                            break;
                                                        case 5:
                                                            mi.subtype = "meteo";
                                                            break;
                                                        case 6:
                                                            mi.subtype = "rss";
                                                            break;
                                                        case 9:
                                                            mi.subtype = "mapbox";
                                                            break;
                                                        case 10:
                                                            mi.subtype = "sharepoint";
                                                            break;
                                                        default:
                                                            mi.subtype = "url";
                                                            if (tmp.command7 != "")
                                                            {
                                                                mi.description = tmp.command7;
                                                            }
                                                            if (tmp.command6 != "")
                                                            {
                                                                mi.title = tmp.command6;
                                                            }
                                                            break;
                                                    }
                                                    break;
                                                case 1:
                                                    if (tmp.var1 == 1)
                                                        mi.subtype = "stream";
                                                    if (tmp.var1 == 2)
                                                        mi.subtype = "kiss";
                                                    break;
                                            }
                                            updateModifsMediaItems(mi, true, false);
                                        }
                                    }
                                    catch { }
                                }
                                else
                                {
                                    // An xml file that does not load as parameters is imported as
                                    // a group, named by the text before the first dot.
                                    source2 = source.Substring(0, maxLength);
                                    type = 2;
                                    id = importeGroupe(source2);
                                }
                            }
                            else
                            {
                                id = creeIDFromName(source2, 1,false , true);
                                type = 1;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TELREVEX.AjouteDebug(" extraitMZRensInv: " + e.Message.ToString());

            }
            // An id of 0 from any branch, or an exception thrown before an id was set, gives an
            // empty string instead of a 0,type pair.
            if (id == 0)
            {
                t = "";
            }
            else
            {
                t = id.ToString() + "," + type.ToString();
            }
            return t;
        }
        /// <summary>
        /// Returns the key of the first group whose parent is level. With 0 this is a top-level
        /// group, which chercheIDGroupe and creeScheduleGroups use as the root of their path walks.
        /// </summary>
        public int chercheScheduleGroupsID(int level)
        {
            foreach (int i in sgl.Keys)
            {
                if (sgl[i].level == level)
                {
                    return i;
                }
            }
            return 0;
        }
        /// <summary>
        /// Resolves a backslash path to a schedule group key by walking down from the root group
        /// one name per level; any missing segment returns 0. For example, News\Morning finds News
        /// under the root group, then Morning under News. A path starting with two backslashes
        /// keeps them in its first segment, because the first separator is searched from position
        /// 2.
        /// </summary>
        public int chercheIDGroupe(string filename)
        {
            int index = 0;
            int index2;

            int currentLevel = chercheScheduleGroupsID(0);
            int level = currentLevel;
            string filename2 = filename;

            if (filename2.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase))
            {
                index2 = filename2.IndexOf('\\', 2);
            }
            else
            {
                index2 = filename2.IndexOf('\\');
            }
            if (index2 == -1)
            {
            }
            else
            {
                string nn = "";
                while (index2 != -1)
                {
                    nn = filename2.Substring(0, index2);
                    filename2 = filename2.Substring(index2 + 1);
                    index = chercheScheduleGroupsIDFromName(nn, level);
                    if (index == 0)
                        return 0;
                    level = index;
                    index2 = filename2.IndexOf('\\');
                }
            }
            // The text after the last backslash, or the whole name when there is none, is looked
            // up under the last resolved level.
            index = chercheScheduleGroupsIDFromName(filename2, level);

            return index;
        }

        public int chercheScheduleGroupsIDFromName(string name, int level)
        {
            foreach (int i in sgl.Keys)
            {
                if (sgl[i].level == level)
                {
                    if (String.Compare(sgl[i].name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return i;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Returns true when the two items differ. Names are compared ignoring case via ToLower,
        /// then inPoint, outPoint, cond, par1 and par2; false only when all match.
        /// </summary>
        public bool compareGroupItem(sources.ItemGroup g1, sources.ItemGroup g2)
        {
            if (g1.name.ToLower() != g2.name.ToLower())
                return true;
            if (g1.inPoint != g2.inPoint)
                return true;
            if (g1.outPoint != g2.outPoint)
                return true;
            if (g1.cond != g2.cond)
                return true;
            if (g1.par1 != g2.par1)
                return true;
            if (g1.par2 != g2.par2)
                return true;

            return false;
        }
        /// <summary>
        /// Returns true when the groups differ. A null on either side counts as different, even
        /// when both are null. Items are compared pairwise by position, so the same items in
        /// another order also count as different.
        /// </summary>
        public bool compareGroup(sources.BraraLinGroup g1, sources.BraraLinGroup g2)
        {
            if (g2 == null)
                return true;
            if (g1 == null)
                return true;
            if (g1.cond != g2.cond)
                return true;
            if (g1.par1 != g2.par1)
                return true;
            if (g1.par2 != g2.par2)
                return true;
            if (g1.Items != null && g2.Items == null)
                return true;
            if (g1.Items == null && g2.Items != null)
                return true;
            if (g1.Items != null && g2.Items != null)
            {
                if (g1.Items.Count() != g2.Items.Count())
                    return true;
                for (int i = 0; i < g1.Items.Count(); i++)
                {
                    if (compareGroupItem(g1.Items[i], g2.Items[i]))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Creates the schedule group for a backslash path and returns its key. Missing
        /// intermediate segments are created as groups with the third argument 1, and existing ones
        /// are reused. The last segment is created with 0 without looking for an existing group of
        /// that name. Each new group is added to sgl under its compteur; a null from
        /// creeScheduleGroup at any step returns 0.
        /// </summary>
        public int creeScheduleGroups(string filename)
        {
            int index = 0;
            int level = chercheScheduleGroupsID(0);
            sources.ScheduleGroups newGroup;
            string filename2 = filename;
            int maxIndex = filename2.IndexOf('\\');
            if (maxIndex == -1)
            {
            }
            else
            {
                string nn = "";
                while (maxIndex != -1)
                {
                    nn = filename2.Substring(0, maxIndex);
                    filename2 = filename2.Substring(maxIndex + 1);
                    index = chercheScheduleGroupsIDFromName(nn, level);
                    if (index == 0)
                    {
                        newGroup = creeScheduleGroup(nn, level, 1, TELREVEX.selectedCompaniesLevel);
                        if (newGroup != null)
                        {
                            sgl.Add(newGroup.compteur, newGroup);
                            index = newGroup.compteur;
                        }
                        else
                            return 0;
                    }
                    level = index;
                    maxIndex = filename2.IndexOf('\\');
                }
            }
            newGroup = creeScheduleGroup(filename2, level, 0, TELREVEX.selectedCompaniesLevel);
            if (newGroup != null)
            {
                sgl.Add(newGroup.compteur, newGroup);

                return newGroup.compteur;
            }
            else
            {
                return 0;
            }
        }
    }
}
