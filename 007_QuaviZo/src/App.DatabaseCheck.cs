/*
 * Turns a schedule file into a published schedule, and checks media databases.
 * publishTVSlideLocal1 loads a BraraLinSchedule and builds a BraraLinScheduleA of time blocks. It
 * adds the optional starting and ending groups, hands every item to publishTVSlideLocal1Sub, then
 * writes the target xml, or deletes it when no blocks came out, and records a reason string.
 * verifieDatabase walks the shared mil dictionary level by level and recurses into sets; the other
 * helpers edit or check rows of myXML tables, whose fields are parallel record lists indexed by
 * row. Progress and failures go through AjouteDebugPart; most methods catch their own exceptions
 * and only log them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using QuaviZo.sources;
using System.IO;
#pragma warning disable 0618

namespace QuaviZo
{
    public partial class App : Application
    {



        public float dd;


        /// <summary>
        /// Read only by publishTVSlideLocal1: when needReScan is false and this is true, the
        /// comparison with the schedule already on disk is not run and the save reason names this
        /// flag.
        /// </summary>
        public bool forceChangeFlag;

        //              a schedule is published
        public void publishTVSlideLocal1(string racineTVSlide, TVTSInfoFile lsTVSlide)
        {
            // Converts one schedule into its published form in two phases. First it builds
            // scheduleA from the source items. Then it picks the target file under
            // getDir(0)\schedules and either deletes it, when scheduleA is null or has no blocks,
            // or saves it. Any exception not caught by an inner try ends the whole call with only
            // a log line, and pel.publishResult is then left unchanged.
            try
            {
                // Passed by ref to the group and item publishers; when one of them sets it, the
                // save path reports that group content changed and comparePlayLists is not
                // consulted.
                bool needReScan                 = false;
                String slideName                = lsTVSlide.name;
                // Lower-casing lets the prefix test below match the lower-case constant whatever
                // case the caller used.
                slideName                       = slideName.ToLower();
                const string constScheduleDir   = "c:\\braralin";

                AjouteDebugPart("");
                AjouteDebugPart("");
                AjouteDebugPart("publishTVSlideLocal1 schedule=" + slideName + " lsTVSlide.s1=" + lsTVSlide.s1 + " RacineTVSlide=" + racineTVSlide);
                // Names outside this prefix are only logged: nothing is built, written or deleted,
                // and pel.publishResult is not set.
                if (slideName.StartsWith(constScheduleDir))
                {
                    // Rebases the lower-cased path onto TVT.BraraLinDir by cutting the prefix
                    // length, e.g. "c:\braralin\schedules\x.xml" becomes BraraLinDir +
                    // "\schedules\x.xml".
                    slideName         = TVT.BraraLinDir + slideName.Substring(constScheduleDir.Length);
                    // Stays null when the schedule fails to load; the second phase then takes the
                    // empty-schedule path and deletes the target file.
                    BraraLinScheduleA scheduleA             = null;
                    BraraLinSchedule schedule               = new BraraLinSchedule();

                    // getDir(0) is the base used for every output below: the schedules folder,
                    // flag.txt, the file list and the fonts step.
                    CTVSlideDir ctvsd                               = new CTVSlideDir(racineTVSlide, lsTVSlide.s1, lsTVSlide.playlistMode);
                    AjouteDebugPart("racine=" + ctvsd.racineTVSlide + " scheduleLevel=" + ctvsd.scheduleLevel + " error=" + ctvsd.error);
                    AjouteDebugPart("getDir(0)=" + ctvsd.getDir(0) + " getDir(1)=" + ctvsd.getDir(1));
                    // The helper is given file paths here, with a dummy last segment, and later
                    // the schedule file path itself, so it is fed paths whose parent folders must
                    // exist before writing.
                    TVT.creeTousDirectory(racineTVSlide + "\\.Publish.\\toto");
                    TVT.creeTousDirectory(ctvsd.getDir(0) + "\\toto");
                    // Filled by the group and item publishers through ref, then handed to
                    // ajouteATVSliderDirListe on both the delete and the save paths.
                    List<string> modifiedFile       = new List<string>();

                    // The new instance only serves to call load; its return value replaces it, and
                    // null means the file could not be read.
                    schedule    = schedule.load(slideName);

                    if (schedule != null)
                    {
                        scheduleA                             = new BraraLinScheduleA();
                        // Stored times are minutes since midnight, formatted as HH:MM; for example
                        // 485 gives 485/60 = 8 and 485%60 = 5, so "08:05".
                        scheduleA.myparam.heureDebutJournee   = string.Format("{0:D2}:{1:D2}", (schedule.myparam.heureDebutJournee / 60), schedule.myparam.heureDebutJournee % 60);

                        List<Item> lsi  = new List<Item>();
                        // If Items is null, ToList throws and the outer catch logs it, so no file
                        // is written or deleted.
                        lsi = schedule.Items.ToList();
                        if (lsi != null && lsi.Count > 0)
                        {
                            // With an empty s1 neither groups nor items are processed here, so no
                            // time blocks are added by this method.
                            if (lsTVSlide.s1 != "")
                            {
                                try
                                {
                                    // A starting group is used only if its path lies under
                                    // c:\braralin\groups\; scheduleA keeps just the part after
                                    // that folder.
                                    if (schedule.myparam.startingGroup != "")
                                    {
                                        string sg       = schedule.myparam.startingGroup;
                                        string gDir     = constScheduleDir + "\\groups\\";
                                        if (stringStartWith(sg, gDir))
                                        {
                                            // The fresh TimeBlock and Item only fill the
                                            // parameters; whatever the call leaves in tbm is
                                            // dropped when this block ends, so the group reaches
                                            // the schedule through its relative name, modifiedFile
                                            // and needReScan.
                                            TimeBlock tbm   = new TimeBlock();
                                            Item itm        = new Item();
                                            scheduleA.myparam.startingGroup   = sg.Substring(gDir.Length);
                                            // Rebased like the schedule path:
                                            // "c:\braralin\groups\intro" becomes BraraLinDir +
                                            // "\groups\intro", published with the start tag
                                            // "TVTAGS¤".
                                            publishTVSlideLocal1Group(TVT.BraraLinDir + "\\groups\\" + sg.Substring(gDir.Length), ctvsd, lsTVSlide, ref modifiedFile, ref needReScan, "TVTAGS¤", itm, ref tbm);
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    // A failing starting group is only logged, so the ending group
                                    // and the items are still processed.
                                    if (exc.Message != null) AjouteDebugPart("publishTVSlideLocal1 for " + lsTVSlide.name + " error1:" + exc.Message);
                                }
                                try
                                {
                                    // Same handling as the starting group, with the end tag
                                    // "TVTAGE¤" and scheduleA.myparam.endGroup.
                                    if (schedule.myparam.endGroup != "")
                                    {
                                        string eg       = schedule.myparam.endGroup;
                                        string gDir     = constScheduleDir + "\\groups\\";
                                        if (stringStartWith(eg, gDir))
                                        {
                                            TimeBlock tbm   = new TimeBlock();
                                            Item itm        = new Item();
                                            scheduleA.myparam.endGroup         = eg.Substring(gDir.Length);
                                            publishTVSlideLocal1Group(TVT.BraraLinDir + "\\groups\\" + eg.Substring(gDir.Length), ctvsd, lsTVSlide, ref modifiedFile, ref needReScan, "TVTAGE¤", itm, ref tbm);
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    if (exc.Message != null) AjouteDebugPart("publishTVSlideLocal1 for " + lsTVSlide.name + " error2:" + exc.Message);
                                }
                                int i           = 0;
                                // Groups items into blocks. The first item always opens a block,
                                // whatever its next value. Later items open a new block only when
                                // next is 0; otherwise they join the latest block. For example,
                                // next values 5,0,3 give block A = item 0 and block B = items 1
                                // and 2, each block taking cycle and start from the item that
                                // opened it.
                                for (i = 0; i < lsi.Count; i++)
                                {
                                    if (scheduleA.timeBlocks.Count != 0)
                                    {
                                        if (lsi[i].next == 0)                       //          0=new block
                                        {
                                            TimeBlock tb    = new TimeBlock();
                                            tb.cycle        = lsi[i].cycle;
                                            tb.start        = string.Format("{0:D2}:{1:D2}", (lsi[i].start / 60), lsi[i].start % 60);
                                            scheduleA.timeBlocks.Add(tb);
                                        }
                                    }
                                    else
                                    {
                                        TimeBlock tb       = new TimeBlock();      // virgin
                                        tb.cycle           = lsi[i].cycle;
                                        tb.start           = string.Format("{0:D2}:{1:D2}", (lsi[i].start / 60), lsi[i].start % 60);
                                        scheduleA.timeBlocks.Add(tb);
                                    }
                                    try
                                    {
                                        // There is always at least one block at this point,
                                        // because the first pass adds one, so Count - 1 is never
                                        // negative.
                                        TimeBlock tb       = scheduleA.timeBlocks[scheduleA.timeBlocks.Count - 1];

                                        // The current block is passed by ref together with the
                                        // item and its separate fields; an exception for one item
                                        // is logged and the loop goes on with the next item.
                                        publishTVSlideLocal1Sub(lsi[i].type, lsi[i].name, lsi[i].Id, lsi[i].duration, lsi[i].inPoint, lsi[i].outPoint, lsi[i].totalDuration,
                                                    lsi[i].title, lsi[i].comment, lsi[i].Flag, ctvsd, lsTVSlide, ref modifiedFile, lsi[i], ref tb, ref needReScan);
                                    }
                                    catch (Exception exc)
                                    {
                                        if (exc.Message != null) AjouteDebugPart("publishTVSlideLocal1 for " + lsTVSlide.name + " error3:" + exc.Message);
                                    }
                                }

                                // A block left with cycle 0 is raised to cycle 1 when any of its
                                // items has a nonzero cycle. For example, item cycles 0 and 2 set
                                // j = 1 and the block cycle becomes 1, while a block whose items
                                // all have cycle 0 stays 0.
                                if (scheduleA.timeBlocks.Count > 0)     //  sétup cycle=0
                                {
                                    i       = 0;
                                    for (i = 0; i < scheduleA.timeBlocks.Count; i++)
                                    {
                                        TimeBlock tb        = scheduleA.timeBlocks[i];
                                        if (tb.cycle == 0 && tb.items.Count > 0)
                                        {
                                            int j           = 0;
                                            for (int k = 0; k < tb.items.Count; k++)
                                            {
                                                ItemA item      = tb.items[k];
                                                if (item.cycle != 0) j       = 1;
                                            }
                                            if (j             == 1)
                                            {
                                                tb.cycle      = 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else AjouteDebugPart("schedule is null!");

                    // Second phase: the target file name is worked out from the original, not the
                    // rebased, schedule path.
                    string sn       = "";
                    // Re-read because slideName was rebased onto BraraLinDir above and no longer
                    // starts with the c:\braralin prefix.
                    slideName       = lsTVSlide.name;
                    slideName       = slideName.ToLower();
                    // Only schedules in this folder get a file named after them; every other path
                    // is published as schedule.xml.
                    const string constSchedule  = "c:\\braralin\\schedules\\";
                    bool found      = false;

                    //                      schedule==>saved on "schedule.xml"
                    //                      not schedule ==> ie monday==> saved on monday.xml
                    if (slideName.StartsWith(constSchedule))
                    {
                        // For example "c:\braralin\schedules\lundi.xml" gives "lundi", which maps
                        // to "Monday", so sn becomes getDir(0) + "\schedules\Monday.xml".
                        slideName         = Path.GetFileNameWithoutExtension(slideName);
                        AjouteDebugPart("schedule name " + slideName);

                        // slideName is lower case here, so a file named Schedule.xml also matches.
                        if (slideName == "schedule") sn   = ctvsd.getDir(0) + "\\schedules\\schedule.xml";
                        else
                        {
                            // French day names map to English ones. found is set only when a day
                            // name matched, and is passed on to ajouteATVSliderDirListe. Any other
                            // name is kept in lower case, so "special.xml" is published as
                            // special.xml with found false.
                            if (slideName.Equals("Dimanche", StringComparison.InvariantCultureIgnoreCase)) { slideName   = "Sunday"; found = true; }
                            if (!found && slideName.Equals("Lundi", StringComparison.InvariantCultureIgnoreCase)) { slideName   = "Monday"; found = true; }
                            if (!found && slideName.Equals("Mardi", StringComparison.InvariantCultureIgnoreCase)) { slideName   = "Tuesday"; found = true; }
                            if (!found && slideName.Equals("Mercredi", StringComparison.InvariantCultureIgnoreCase)) { slideName   = "Wednesday"; found = true; }
                            if (!found && slideName.Equals("Jeudi", StringComparison.InvariantCultureIgnoreCase)) { slideName   = "Thursday"; found = true; }
                            if (!found && slideName.Equals("Vendredi", StringComparison.InvariantCultureIgnoreCase)) { slideName   = "Friday"; found = true; }
                            if (!found && slideName.Equals("Samedi", StringComparison.InvariantCultureIgnoreCase)) { slideName   = "Saturday"; found = true; }

                            // The English names are still tested because slideName is lower case;
                            // a match rewrites it with a leading capital, so "monday" is published
                            // as Monday.xml.
                            if (!found && slideName.Equals("Sunday", StringComparison.InvariantCultureIgnoreCase)) { slideName   = "Sunday"; found = true; }
                            if (!found && slideName.Equals("Monday", StringComparison.InvariantCultureIgnoreCase)) { slideName   = "Monday"; found = true; }
                            if (!found && slideName.Equals("Tuesday", StringComparison.InvariantCultureIgnoreCase)) { slideName   = "Tuesday"; found = true; }
                            if (!found && slideName.Equals("Wednesday", StringComparison.InvariantCultureIgnoreCase)) { slideName   = "Wednesday"; found = true; }
                            if (!found && slideName.Equals("Thursday", StringComparison.InvariantCultureIgnoreCase)) { slideName   = "Thursday"; found = true; }
                            if (!found && slideName.Equals("Friday", StringComparison.InvariantCultureIgnoreCase)) { slideName   = "Friday"; found = true; }
                            if (!found && slideName.Equals("Saturday", StringComparison.InvariantCultureIgnoreCase)) { slideName   = "Saturday"; found = true; }
                            sn      = ctvsd.getDir(0) + "\\schedules\\" + slideName + ".xml";
                        }
                    }
                    else sn         = ctvsd.getDir(0) + "\\schedules\\schedule.xml";

                    // Collects the outcome text, starting with the target path, and is copied to
                    // lsTVSlide.pel.publishResult at the end.
                    string reason           = sn;
                    bool reallyregenerate   = true;

                    // An empty result removes the published file instead of writing an empty one;
                    // a failing delete is ignored.
                    if (scheduleA == null || scheduleA.timeBlocks.Count == 0)
                    {
                        try
                        {
                            File.Delete(sn);
                        }
                        catch
                        {

                        }

                        reason                  += " schedule is empty, delete schedule";
                        AjouteDebugPart("scheduleA == null || scheduleA.timeBlocks.Count==0");
                        // Still called after a delete, with whatever modifiedFile gathered, so the
                        // folder listing follows the removal too.
                        ajouteATVSliderDirListe(ctvsd.getDir(0), modifiedFile, found, lsTVSlide);
                        reallyregenerate        = false;
                    }
                    else
                    {
                        // The checks run in a fixed order: group change first, then
                        // forceChangeFlag, and only when both are off, and a previous file exists,
                        // does comparePlayLists see the old and new schedules.
                        if (needReScan)
                        {
                            reason              += " must save because groups' content change.";
                            AjouteDebugPart("must really save, because groups' content change.");
                        }
                        else
                        {
                            if (forceChangeFlag)
                            {
                                reason          += " must really save, because forceChangeFlag == true.";
                                AjouteDebugPart("must really save, because forceChangeFlag == true.");
                            }
                            else
                            {
                                if (TVT.isFileExist(sn))
                                {
                                    AjouteDebugPart("old schedule exist.");
                                    BraraLinScheduleA oldRaw     = new BraraLinScheduleA();
                                    // As with the source schedule, load returns the instance read
                                    // from sn, which is what gets compared.
                                    oldRaw                      = oldRaw.load(sn);
                                    if (comparePlayLists(scheduleA, oldRaw))
                                    {
                                        AjouteDebugPart("same schedule.");
                                        var path            = ctvsd.getDir(0) + "\\flag.txt";
                                        if (TVT.isFileExist(path))
                                        {
                                            AjouteDebugPart("flag.txt not found!!");
                                            reallyregenerate        = true;
                                        }
                                    }
                                    else
                                    {
                                        AjouteDebugPart("not the same schedule.");
                                    }
                                }

                            }
                        }

                        if (reallyregenerate)
                        {
                            // Given the file path itself, so the schedules folder under getDir(0)
                            // exists before saving.
                            TVT.creeTousDirectory(sn);
                            scheduleA.save(sn);

                            // save reports failure through scheduleA.error rather than by
                            // throwing; the file list and fonts steps below still run after a save
                            // error.
                            if (scheduleA.error != "")
                            {
                                reason                  += " save schedule error: " + scheduleA.error;
                                AjouteDebugPart("publishTVSlideLocal1 save " + sn + " schedule error: " + scheduleA.error);
                            }
                            else reason                     += " saved";
                            ajouteATVSliderDirListe(ctvsd.getDir(0), modifiedFile, found, lsTVSlide);

                            // Fonts are handled only on this save path, not after a delete.
                            gereFonts1(ctvsd);
                        }
                        else
                        {
                            reason                  += " same playlist doesn't save.";
                            AjouteDebugPart("same playlist doesn't save " + sn);
                        }
                    }
                    // pel is optional; when present it receives text such as "<path> saved" or
                    // "<path> schedule is empty, delete schedule".
                    if (lsTVSlide.pel != null) lsTVSlide.pel.publishResult = reason;
                }
                else
                {
                    AjouteDebugPart("schedule's name doens't start with c:\\braralin!");
                }
            }
            catch (Exception exc)
            {
                if (exc.Message != null) AjouteDebugPart("publishTVSlideLocal1 for " + lsTVSlide.name + " error:" + exc.Message);
            }
        }

        private void AjouteDebugRemoveBDD(String mes)
        {
            // Appends one line to a per-day log named logRemoveBDD_yyyyMMdd.txt, relative to the
            // current directory. Each line starts with the local time in the current culture. Any
            // I/O failure is swallowed, so the message is then lost without a trace.
            try
            {
                StreamWriter sw;
                string fname        = "logRemoveBDD_" + string.Format("{0:yyyy}{1:MM}{2:dd}", DateTime.Now, DateTime.Now, DateTime.Now) + ".txt";
                if (File.Exists(fname))
                {

                    sw = File.AppendText(fname);

                }
                else
                {

                    sw = File.CreateText(fname);

                }
                sw.WriteLine(DateTime.Now.ToString() + ":" + mes);
                sw.Flush();
                sw.Close();
                sw.Dispose();
            }
            catch
            { }
        }

        void verifieDatabase(int level, exportDatabaseParameters myParams = null)
        {
            // Checks every file entry (dirType 0) of mil at this level with verifieDatabase1. If
            // masterDb.xml is among them, it marks the level's own entry with bit 0x8000. It then
            // recurses into each set entry (dirType 1, type 5), using the set's compteur as the
            // next level. An exception, such as a missing mil[level] key, ends the work for this
            // level but still logs the end line.
            try
            {
                AjouteDebugPart("verifieDatabase level=" + level);
                bool hasmasterDB        = false;
                foreach (int k in mil.Keys)
                {
                    if (mil[k].level == level && mil[k].dirType == 0)
                    {
                        // Case-insensitive match, so "MasterDB.XML" also counts.
                        if (string.Compare(mil[k].name, "masterDb.xml", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            hasmasterDB         = true;
                        }
                        verifieDatabase1(mil[k], myParams, false);
                    }
                }
                if (hasmasterDB)
                {
                    mil[level].putArgument();
                    // Adding 0x8000 only when the bit is clear is the same as setting it; for
                    // example var1 0x0003 becomes 0x8003. When the bit is already set, nothing is
                    // written and no update is sent.
                    if (!((mil[level].var1 & 0x08000) == 0x08000))
                    {
                        mil[level].var1         += 0x8000;
                        // faitArgument and updateModifsMediaItems run only after var1 has changed,
                        // and putArgument was called before var1 was tested.
                        mil[level].faitArgument();
                        TVT.tvtEVW.updateModifsMediaItems(mil[level], 0);
                    }
                }

                // The set keys are gathered first, so the nested calls run after the enumeration
                // of mil.Keys has finished.
                List<int> listeset      = new List<int>();
                foreach (int i in mil.Keys)
                {
                    if (mil[i].level == level && mil[i].dirType == 1 && mil[i].type == 5)
                    {
                        listeset.Add(i);
                    }
                }
                if (listeset.Count > 0)
                {
                    for (int i         = 0; i < listeset.Count; i++)
                    {
                        // The recursive call leaves myParams at its default of null, so only the
                        // top level passes the caller's parameters to verifieDatabase1.
                        verifieDatabase(mil[listeset[i]].compteur);
                    }
                }
            }
            catch (Exception exce)
            {
                if (exce.Message != null) AjouteDebugPart("verifieDatabase for level=" + level + " error:" + exce.Message);
            }
            AjouteDebugPart("verifieDatabase fin level=" + level);
        }

        public void traiteNorvanix1(String name)
        {
            // Resets a table and its companion file under BraraLinDir. In every record, field 12
            // of the main xml becomes "False", and fields 2 to 5 of the first record of the "bis"
            // file become "0". Both files must load with at least two fields and one record before
            // anything is changed. The saves come after every edit, so an index error in either
            // table stops both saves.
            try
            {
                name                = TVT.BraraLinDir + "\\" + name;
                AjouteDebugPart("traiteNorvanix1 name=" + name);
                if (File.Exists(name))
                {
                    myXML res           = new myXML();
                    res                 = res.loadMyXML(name);
                    if (res == null || res.fields == null || res.fields.Count < 2 || res.fields[0].records == null || res.fields[0].records.Count == 0) { AjouteDebugPart("traiteNorvanix1 rien dans resXML pour " + name); return; }
                    // Every ".xml" in the path is replaced, so "reset.xml" gives "resetbis.xml".
                    string name2       = name.Replace(".xml", "bis.xml");
                    myXML res2          = new myXML();
                    res2                = res2.loadMyXML(name2);
                    if (res2 == null || res2.fields == null || res2.fields.Count < 2 || res2.fields[0].records == null || res2.fields[0].records.Count == 0) { AjouteDebugPart("traiteNorvanix1 pas pu changer bis " + name2); return; }

                    AjouteDebugPart("traiteNorvanix1 raz ok pour " + name);
                    for (int i = 0; i < res.fields[0].records.Count; i++)
                    {
                        // Uses field index 12, so the file must hold at least 13
                        // fields; fewer throw and are logged without saving.
                        res.fields[12].records[i].val     = "False";
                    }
                    // The bis file needs at least six fields and a first record; fewer throw here,
                    // before either file is saved.
                    res2.fields[2].records[0].val   = "0";
                    res2.fields[3].records[0].val   = "0";
                    res2.fields[4].records[0].val   = "0";
                    res2.fields[5].records[0].val   = "0";

                    res.saveMyXML(name, false, false);
                    res2.saveMyXML(name2, false, false);
                }
                else
                {
                    AjouteDebugPart("traiteNorvanix1 pas pu trouver " + name);
                }
            }
            catch (Exception exc)
            {
                AjouteDebugPart("traiteNorvanix1 exception:" + exc.Message);
            }
        }

        public void removeOldConditionsDansOriginalDatabase(string filename, int id)
        {
            // Deletes the first row whose field 0 parses to id, removing that row index from every
            // field so the parallel record lists stay aligned, and saves only when a row was
            // removed. A value that does not parse counts as 0, so id 0 also matches such a row. A
            // load failure, or a missing id, is only logged.
            try
            {
                myXML res       = new myXML();
                res             = res.loadMyXML(filename);
                bool foundFlag  = false;
                if (res != null && res.fields[0].records.Count > 0)
                {
                    if (res != null && res.fields[0].records.Count > 0)
                    {
                        for (int i = 0; i < res.fields[0].records.Count; i++)
                        {
                            int wantedid    = 0;
                            try
                            {
                                wantedid    = Int32.Parse(res.fields[0].records[i].val);
                            }
                            catch
                            {

                            }
                            if (id == wantedid)
                            {
                                for (int j = 0; j < res.fields.Count; j++) res.fields[j].records.RemoveAt(i);
                                foundFlag   = true;
                                // Stops at the first match; only one row is removed even when the
                                // id appears several times, and the indices after it have shifted
                                // anyway.
                                break;
                            }
                        }
                        if (foundFlag) res.saveMyXML(filename, false, false);
                        else AjouteDebugPart("removeOldConditionsDansOriginalDatabase cannot finf id=" + id + " in " + filename);
                    }
                }
                else
                {
                    AjouteDebugPart("removeOldConditionsDansOriginalDatabase cannot load " + filename);
                }
            }
            catch (Exception exc)
            {
                if (exc.Message != null) AjouteDebugPart("removeOldConditionsDansOriginalDatabase for " + filename + " catch error: " + exc.Message);
            }
        }

        /// <summary>
        /// Returns 0 when the record is valid or not a multicast one, 1 with a reason added to
        /// message otherwise. Field 13 holds Base64 UTF-8 text of the parameters; an
        /// empty value is taken as valid.
        /// </summary>
        private int verifieSiRecordValideMulticast(MediaItems miO, string filename, myXML res, int i, ref String message)
        {
            // Only records whose decoded parameters have com == 1 are checked; any other com value
            // falls through to the final return of 0.
            try
            {
                string tvtp1            = res.fields[13].records[i].val;
                if (tvtp1 != "")
                {
                    // Base64 of UTF-8 text; a malformed value throws and is caught below.
                    var b               = System.Convert.FromBase64String(tvtp1);
                    tvtp1               = System.Text.Encoding.UTF8.GetString(b);
                    TVTAwesomiumParams tvtp        = new TVTAwesomiumParams();
                    TVTAwesomiumParams tvtp2       = tvtp.loadFromString(tvtp1);
                    if (tvtp2 != null)
                    {
                        if (tvtp2.com == 1)
                        {
                            // var1 names a level key in mil, and var2 the id of the record wanted
                            // in that level's masterDb.xml.
                            int lvl     = tvtp2.var1;
                            if (lvl > 0)
                            {
                                if (mil.ContainsKey(lvl))
                                {
                                    if (tvtp2.var2 > 0)
                                    {
                                        MediaItems lmi  = mil[lvl];

                                        message = message + "found id=" + lvl + " name=" + lmi.name + "\r\n";
                                        lmi     = null;
                                        // Searches the entries of that level for masterDb.xml; if
                                        // several match, the last one found wins.
                                        foreach (int li in mil.Keys)
                                        {
                                            if (mil[li].level == lvl)
                                            {
                                                if (string.Compare(mil[li].name, "masterDb.xml", StringComparison.OrdinalIgnoreCase) == 0)
                                                {
                                                    lmi         = mil[li];
                                                }
                                            }
                                        }
                                        if (lmi != null)
                                        {
                                            // An empty full name skips the loading block entirely,
                                            // so the method reaches its final return of 0 without
                                            // adding a message.
                                            string lp1          = getFullName(lmi.compteur, true);
                                            if (lp1 != "")
                                            {
                                                string lres     = loadFile(lp1, 0, true);
                                                if (lres != null && lres != "")
                                                {
                                                    myXML res2                  = new myXML();
                                                    res2                        = res2.loadMyXMLFromString(lres);
                                                    // The source must hold more than 14 fields
                                                    // so field 13 can be read for every record.
                                                    if (res2 != null && res2.fields.Count > 14)
                                                    {
                                                        if (res2.fields[0].records.Count > 0)
                                                        {
                                                            // Looks for the source row whose field 0 parses to
                                                            // var2; the first such row decides the result.
                                                            for (int j = 0; j < res2.fields[0].records.Count; j++)
                                                            {
                                                                int lv2           = 0;
                                                                try
                                                                {
                                                                    lv2           = Int32.Parse(res2.fields[0].records[j].val);
                                                                }
                                                                catch
                                                                {

                                                                }
                                                                if (lv2 == tvtp2.var2)
                                                                {
                                                                    if (res2.fields[13].records[j].val == "")
                                                                    {
                                                                        message = message + "multicast record id=" + lv2 + " found but no tvtparam1 in " + lp1 + "!\r\n";
                                                                        return (1);
                                                                    }
                                                                    b                   = System.Convert.FromBase64String(res2.fields[13].records[j].val);
                                                                    tvtp1               = System.Text.Encoding.UTF8.GetString(b);
                                                                    tvtp.error          = "";
                                                                    TVTAwesomiumParams tvtp3    = tvtp.loadFromString(tvtp1);
                                                                    if (tvtp3 != null)
                                                                    {
                                                                        // The source record must have com == 0 and a comma
                                                                        // list of levels in command1; the record is valid
                                                                        // when one of them equals miO.level.
                                                                        if (tvtp3.com == 0)
                                                                        {
                                                                            if (tvtp3.command1 != "")
                                                                            {
                                                                                // For example command1 "12,abc,7" with miO.level 7:
                                                                                // "12" does not match, "abc" parses to nothing and
                                                                                // stays 0, so it is skipped, and "7" matches, giving
                                                                                // 0.
                                                                                string[] cmds   = tvtp3.command1.Split(',');
                                                                                if (cmds != null && cmds.Length > 0)
                                                                                {
                                                                                    for (int k = 0; k < cmds.Length; k++)
                                                                                    {
                                                                                        int lv3         = 0;
                                                                                        try
                                                                                        {
                                                                                            lv3         = Int32.Parse(cmds[k]);
                                                                                        }
                                                                                        catch
                                                                                        {

                                                                                        }
                                                                                        if (lv3 != 0)
                                                                                        {
                                                                                            if (lv3 == miO.level)
                                                                                            {
                                                                                                message    = message + "id found in " + lp1 + ", all is OK\r\n";
                                                                                                return (0);
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                                message         = message + "destination id (" + miO.level + ") not found in source database" + lp1 + " id=" + tvtp2.var2 + "\r\n";
                                                                                return (1);
                                                                            }
                                                                            else
                                                                            {
                                                                                message         = message + "no entry in gp2.command1 in " + lp1 + "\r\n";
                                                                                return (1);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            message         = message + "strange gp2.com=" + tvtp3.com + " in " + lp1 + ".\r\n";
                                                                            return (1);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        message             = message + "cannot serialize aweParams in " + lp1 + " error2=" + tvtp.error + ".\r\n";
                                                                        return (1);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        message     = message + "destination id (" + tvtp2.var2 + ") not found in source database " + lp1 + "\r\n";
                                                        return (1);
                                                    }
                                                    else
                                                    {
                                                        message = message + "error while loading " + lp1 + " for id=" + lvl + "\r\n";
                                                        return (1);
                                                    }
                                                }
                                                else
                                                {
                                                    message = message + "error while getting fullname for id=" + lvl + ".\r\n";
                                                    return (1);
                                                }

                                            }

                                        }
                                        else
                                        {
                                            message = message + "cannot find masterdb.xml for level id=" + lvl + ".\r\n";
                                            return (1);
                                        }
                                    }
                                    else
                                    {
                                        message = message + "no id for record\r\n";
                                        return (1);
                                    }
                                }
                                else
                                {
                                    message = message + "cannot find id=" + lvl + "\r\n";
                                    return (1);
                                }
                            }
                            else
                            {
                                message = message + "id=0!\r\n";
                                return (1);
                            }
                        }
                    }
                    else
                    {
                        // Besides returning 1, this clears field 13 of the checked record in res,
                        // so the caller's table no longer holds the unreadable parameters.
                        message = message + "cannot serialize aweParams error=" + tvtp.error + "\r\n";
                        res.fields[13].records[i].val  = "";
                        return (1);
                    }
                }
            }
            catch (Exception exc)
            {
                // An exception, such as bad Base64 or a short field list, is only added to message
                // and the method still returns 0.
                if (exc.Message != null) message = message + " exception pos=" + i + " error=" + exc.Message + "\r\n";
            }
            return (0);
        }

        private int verifieSiRecordValidePDF(string filename, myXML res, int i, ref String message)
        {
            return (0);
        }
        private void verifieDatabases_copyThumbnail(myXML res, string name, string thumbName, int i)
        {
        }

        private void saveReason(String reason, string clientName)
        {

        }

    }
}
