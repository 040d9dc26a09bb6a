/*
 * Converts legacy BraraLin items, whose names are file paths under c:\braralin, into schedule
 * records. Each design, video, group or command path is turned into a media ID through
 * creeIDFromName or importeGroupe and wrapped in an SEItem, and command conditions are rewritten
 * field by field. importeGroupe loads a legacy group, creates or reuses an entry in sgl, and fills
 * it through transformeBraraLinGroupEnScheduleGroups. Command conditions can name further groups,
 * so importeGroupe can re-enter itself, and the shared circularGroups set stops a name from being
 * loaded twice. retourneLaListeDesFichiersUtilises passes a file list to QuaviZoCommand.exe
 * through temp files and reads back the files it reports. The remaining methods publish TV slides
 * and map schedule columns and dates between master modes 0 (dated days), 1 (one day coded
 * 1900-01-01) and 2 (a week coded 1900-02-01 for Monday to 1900-02-07 for Sunday).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlServerCe;
using QuaviZo.sources;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using static QuaviZo.App;

namespace QuaviZo
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Builds one SEItem from an item of a legacy group, or returns null when no media ID comes
        /// out. Only types 0 (design), 1 (video) and 3 (command) are handled. Any other type,
        /// including 2, leaves n at 0 and gives null, so an item of that type is not kept here.
        /// creeSEItemFromItem below handles type 2.
        /// </summary>
        public SEItem creeSEItemFromItemGroup(ItemGroup it)
        {
            // n is the media ID. It stays 0 whenever the item cannot be resolved, and the check
            // after the switch then turns that into a null result.
            int n = 0;
            // Condition text stored in the SEItem. It is only filled for commands and stays empty
            // for designs and videos.
            string scond = "";

            switch (it.type)
            {
                case 0:
                    if (stringContains(it.name, "c:\\braralin\\designs"))
                    {
                        // 20 is the length of "c:\braralin\designs\", so the trailing backslash is
                        // dropped too. The cut assumes the name begins with that folder, not just
                        // contains it.
                        string nn = it.name.Substring(20);
                        // The type code passed here (0) matches the case and is also what typeSEI
                        // receives below.
                        n = creeIDFromName(nn, 0, false, true, false);
                    }

                    break;
                case 1:
                    if (stringContains(it.name, "c:\\braralin\\videos"))
                    {
                        // 19 is the length of "c:\braralin\videos\", trailing backslash included.
                        string nn = it.name.Substring(19);
                        n = creeIDFromName(nn, 1, false, true, false);
                    }
                    else if (TVT.modeServer != 3)
                    {
                        // Outside server mode 3, a video is kept only if it is outside the BraraLin
                        // folder and is a UNC path ("\\server\..."). It is then registered by its
                        // full name.
                        if (!it.name.StartsWith(TVT.BraraLinDir, StringComparison.OrdinalIgnoreCase))
                        {
                            if (it.name.StartsWith("\\\\", StringComparison.OrdinalIgnoreCase))
                            {
                                // This is the only call in this method whose third argument is
                                // true, and it passes the full UNC name rather than a name
                                // relative to the videos folder.
                                n = creeIDFromName(it.name, 1, true, true, false);
                            }
                        }
                    }

                    break;
                // A command item's name has the form "path¤condition". For example,
                // "Overlay\MultiZone Start¤abc" gives path3 "Overlay\MultiZone Start" and scond
                // "abc". Without a ¤ the whole name is the path and the condition is empty.
                case 3:
                    string path3;
                    int idx3 = it.name.IndexOf('¤');
                    if (idx3 != -1)
                    {
                        path3 = it.name.Substring(0, idx3);
                        scond = it.name.Substring(idx3 + 1);
                    }
                    else
                    {
                        path3 = it.name;
                        scond = "";
                    }

                    // Only the path is trimmed, and the condition text is kept exactly as written.
                    // Spaces around the path would otherwise break the file lookups below.
                    path3 = path3.Trim();
                    bool b3 = true;
                    bool c3 = false;
                    n = 0;

                    // The .xml file is looked for first, so it wins when both exist. c3 records
                    // whether the command is XML, and b3 whether any file was found.
                    string file3 = TVT.BraraLinDir + "\\Commands\\" + path3 + ".xml";
                    if (!TVT.isFileExist(file3))
                    {
                        file3 = TVT.BraraLinDir + "\\Commands\\" + path3 + ".emi";
                        if (!TVT.isFileExist(file3))
                        {
                            // With neither file present, n stays 0 and the whole item is dropped
                            // (null).
                            TVT.AjouteDebug("cannot find command: " + path3);
                            b3 = false;
                        }
                        else
                        {
                            c3 = false;
                            // file3 becomes the name relative to the Commands folder. That
                            // relative form is what creeIDFromName receives.
                            file3 = path3 + ".emi";
                        }
                    }
                    else
                    {
                        c3 = true;
                        // The relative .xml name is also what transformeXMLCommandCondSEIInv gets,
                        // and it rebuilds the full path itself.
                        file3 = path3 + ".xml";
                    }

                    if (b3)
                    {
                        n = creeIDFromName(file3, 3, false, true, false);
                    }

                    // The condition is only rewritten once the command itself has an ID.
                    if (n != 0)
                    {
                        // The three MultiZone tests all call transformeMZStartCondSEIInv. Because
                        // they come first, a path that also matches a later test keeps the
                        // MultiZone handling.
                        if (stringContains(path3, "Overlay\\MultiZone Start"))
                        {
                            scond = transformeMZStartCondSEIInv(scond);
                        }
                        else if (stringContains(path3, "MZ Background Start"))
                        {
                            scond = transformeMZStartCondSEIInv(scond);
                        }
                        else if (stringContains(path3, "MultiZone Start"))
                        {
                            scond = transformeMZStartCondSEIInv(scond);
                        }
                        else if (stringContains(path3, "QuaviZoPage"))
                        {
                            // A QuaviZoPage command becomes a type 4 item whose ID comes from the
                            // template path in its condition. For example,
                            // "c:\braralin\Templates\news\page1" becomes "news\page1". A condition
                            // that does not start with that folder, including an empty one, makes
                            // the whole item null.
                            string start = "c:\\braralin\\Templates\\";
                            if (!scond.StartsWith(start, StringComparison.OrdinalIgnoreCase)) return null;
                            int i = start.Length;
                            scond = scond.Substring(i);
                            n = creeIDFromName(scond, 4, false, true, false);
                            // typeSEI is read from it.type below, so this makes the new SEItem
                            // type 4. The command's own ID is replaced by the template's.
                            it.type = 4;
                            scond = "";
                        }
                        else if (stringContains(path3, "TVTDatabase"))
                        {
                        }
                        else if (c3)
                        {
                            scond = transformeXMLCommandCondSEIInv(scond, file3);
                        }
                    }

                    break;
            }

            // Reached with 0 for unhandled types, missing folders or files, rejected templates, or
            // when creeIDFromName returns 0.
            if (n == 0) return null;

            SEItem si = new SEItem();
            // CompteurSEI and SEID start at 0. transformeBraraLinGroupEnScheduleGroups sets SEID
            // and order after this returns.
            si.CompteurSEI = 0;
            si.MediaItemID = n;
            si.typeSEI = it.type;
            si.SEID = 0;
            si._condSEI = scond;
            // For example, a duration of 25 is stored as 1000.
            si._duration = it.duration * 40; //set in 40ms unit

            return si;
        }

        /// <summary>
        /// Replaces the content of schedule group id with the items of a legacy group. It copies
        /// the group condition, clears both item lists, converts each item in order, and then calls
        /// updateModifsGroup once. A group with no items returns before sgl is touched, so the
        /// schedule group keeps whatever it held.
        /// </summary>
        public void transformeBraraLinGroupEnScheduleGroups(int id, BraraLinGroup tvtg)
        {
            if (tvtg.Items.GetLength(0) == 0) return;
            // id must already be a key of sgl. importeGroupe always passes the ID just returned by
            // creeScheduleGroups.
            ScheduleGroups sga = sgl[id];
            List<ItemGroup> itc = tvtg.Items.ToList();
            sga.condSEI = tvtg.cond;
            // Both lists are replaced with new empty ones, so any items the group held before are
            // discarded.
            sga.seil = new List<SEItem>();
            sga._seilo = new List<SEItem>();

            int cnt = 0;
            for (int i = 0; i < itc.Count; i++)
            {
                SEItem si;
                // itt is the same element held in tvtg.Items when ItemGroup is a reference type.
                // In that case the remapped name and any type change made in
                // creeSEItemFromItemGroup also reach the loaded group.
                ItemGroup itt = itc[i];

                // Video names are remapped before conversion so the "c:\braralin\videos" checks can
                // match.
                itt.name = transformeNomVideo(itt.name);
                si = creeSEItemFromItemGroup(itt);
                if (si != null)
                {
                    // order counts only the items that were kept, so it has no gaps. For example,
                    // if items 0 and 2 convert but item 1 gives null, the orders are 0 and 1.
                    si.order = cnt++;
                    // SEID is set to the group's counter, negated.
                    si.SEID = -sga.compteur;
                    sga.seil.Add(si);
                }
            }

            updateModifsGroup(sga, 0);
        }

        /// <summary>
        /// Returns the schedule group ID for a legacy group name and imports the group when needed.
        /// It returns 0 when the group cannot be loaded or an exception occurs. Names are added to
        /// circularGroups and never removed here, so a later call with the same name only looks the
        /// ID up.
        /// </summary>
        public int importeGroupe(string name)
        {
            int id = 0;

            // A name seen before, including one met again while its own import is still in
            // progress, is only looked up. This stops endless recursion through group references
            // in command conditions.
            if (circularGroups.Contains(name))
            {
                id = chercheIDGroupe(name);
                return id;
            }

            circularGroups.Add(name);
            try
            {
                // When the legacy group cannot be loaded, id stays 0.
                BraraLinGroup tvtg = chargeBraraLinGroup(name);

                if (tvtg != null)
                {
                    // An existing group with this name is converted back to legacy form so it can
                    // be compared with the file.
                    id = chercheIDGroupe(name);
                    if (id == 0)
                    {
                        id = creeScheduleGroups(name);
                        transformeBraraLinGroupEnScheduleGroups(id, tvtg);
                    }
                    else
                    {
                        //controle si le groupe a été modifié ou pas
                        ScheduleGroups sg = sgl[id];
                        if (sg != null)
                        {
                            BraraLinGroup tvtg1 = null;

                            try
                            {
                                // The stored items are read first when they are not in memory,
                                // because the back-conversion works on the loaded lists.
                                if (!sg.loaded) readAllSEItemOfScheduleGroup(sg);
                                List<TVTSInfoFile> lTVTSISource = new List<TVTSInfoFile>();
                                // lTVTSISource is only needed because of the ref parameter, and
                                // its content is not used afterwards.
                                tvtg1 = transformeScheduleGroupsEnBraraLinGroup(sg, ref lTVTSISource, 0);
                            }
                            catch (Exception ex)
                            {
                                AjouteDebugPart(ex.Message + " 4");
                            }

                            if (tvtg1 != null)
                            {
                                // When compareGroup returns false, nothing changes and the
                                // existing ID is returned. When it returns true, the file is
                                // imported again as a new group under a suffixed name.
                                if (!compareGroup(tvtg1, tvtg))
                                {
                                }
                                else
                                {
                                    int i1;
                                    string name1 = "";
                                    // Tries name_1 up to name_98 and keeps the first one that has
                                    // no group yet. For example, if "news_1" exists but "news_2"
                                    // does not, the copy is named "news_2". If all 98 are taken,
                                    // the loop ends with i1 at 99, nothing is created, and id
                                    // holds the ID found for name_98.
                                    for (i1 = 1; i1 < 99; i1++)
                                    {
                                        name1 = name + "_" + i1.ToString();
                                        id = chercheIDGroupe(name1);
                                        if (id == 0)
                                        {
                                            break;
                                        }
                                    }

                                    if (i1 < 99)
                                    {
                                        id = creeScheduleGroups(name1);
                                        transformeBraraLinGroupEnScheduleGroups(id, tvtg);
                                    }
                                }
                            }
                            else
                            {
                                // The stored group could not be converted back, so it is deleted
                                // and the file is imported again under the same name.
                                ScheduleGroupsDelete(id, false, false);
                                id = creeScheduleGroups(name);
                                transformeBraraLinGroupEnScheduleGroups(id, tvtg);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // id keeps whatever value it had when the exception was thrown.
                AjouteDebugPart(ex.Message + " 5");
            }

            return id;
        }

        /// <summary>
        /// Same conversion as creeSEItemFromItemGroup, with two differences. Type 2 items are
        /// imported as groups, and a QuaviZoPage command with an empty condition keeps its own
        /// command ID and type 3 instead of being dropped.
        /// </summary>
        public SEItem creeSEItemFromItem(Item it)
        {
            int n = 0;
            string scond = "";

            switch (it.type)
            {
                case 0:
                    if (stringContains(it.name, "c:\\braralin\\designs"))
                    {
                        // Same 20-character cut of "c:\braralin\designs\" as in the group version.
                        string nn = it.name.Substring(20);
                        n = creeIDFromName(nn, 0, false, true, false);
                    }

                    break;
                case 1:
                    if (stringContains(it.name, "c:\\braralin\\videos"))
                    {
                        // Same 19-character cut of "c:\braralin\videos\" as in the group version.
                        string nn = it.name.Substring(19);
                        n = creeIDFromName(nn, 1, false, true, false);
                    }
                    else if (TVT.modeServer != 3)
                    {
                        if (!it.name.StartsWith(TVT.BraraLinDir, StringComparison.OrdinalIgnoreCase))
                        {
                            if (it.name.StartsWith("\\\\", StringComparison.OrdinalIgnoreCase))
                            {
                                n = creeIDFromName(it.name, 1, true, true, false);
                            }
                        }
                    }

                    break;

                case 2:
                    if (stringContains(it.name, "c:\\braralin\\groups"))
                    {
                        // 19 is the length of "c:\braralin\groups\". The text from the first ".xml"
                        // on is cut off to get the group name.
                        string nn = it.name.Substring(19);
                        // For example, "c:\braralin\groups\news.xml" gives the group name "news".
                        int j = nn.IndexOf(".xml");
                        if (j != -1)
                        {
                            nn = nn.Substring(0, j);
                        }

                        // The schedule group ID becomes the MediaItemID. A failed import returns
                        // 0, and the item is then null.
                        n = importeGroupe(nn);
                    }

                    break;
                case 3:
                    string path30;
                    int idx3 = it.name.IndexOf('¤');
                    if (idx3 != -1)
                    {
                        path30 = it.name.Substring(0, idx3);
                        scond = it.name.Substring(idx3 + 1);
                    }
                    else
                    {
                        path30 = it.name;
                        scond = "";
                    }

                    path30 = path30.Trim();
                    bool b3 = true;
                    bool c3 = false;
                    n = 0;

                    // Same command lookup as in creeSEItemFromItemGroup: the .xml file first, then
                    // .emi, with file3 reset to the name relative to Commands.
                    string file3 = TVT.BraraLinDir + "\\Commands\\" + path30 + ".xml";
                    if (!TVT.isFileExist(file3))
                    {
                        file3 = TVT.BraraLinDir + "\\Commands\\" + path30 + ".emi";
                        if (!TVT.isFileExist(file3))
                        {
                            TVT.AjouteDebug("cannot find command: " + path30);
                            b3 = false;
                        }
                        else
                        {
                            c3 = false;
                            file3 = path30 + ".emi";
                        }
                    }
                    else
                    {
                        c3 = true;
                        file3 = path30 + ".xml";
                    }

                    if (b3)
                    {
                        n = creeIDFromName(file3, 3, false, true, false);
                    }

                    if (n != 0)
                    {
                        if (stringContains(path30, "Overlay\\MultiZone Start"))
                        {
                            scond = transformeMZStartCondSEIInv(scond);
                        }
                        else if (stringContains(path30, "MZ Background Start"))
                        {
                            scond = transformeMZStartCondSEIInv(scond);
                        }
                        else if (stringContains(path30, "MultiZone Start"))
                        {
                            scond = transformeMZStartCondSEIInv(scond);
                        }
                        else if (stringContains(path30, "QuaviZoPage"))
                        {
                            // Only a nonempty condition turns the command into a template item. An
                            // empty one keeps the QuaviZoPage command's own ID.
                            if (scond != null && scond != "")
                            {
                                string start = "c:\\braralin\\Templates\\";
                                if (!scond.StartsWith(start, StringComparison.OrdinalIgnoreCase)) return null;
                                int i = start.Length;
                                scond = scond.Substring(i);
                                n = creeIDFromName(scond, 4, false, true, false);
                                it.type = 4;
                                scond = "";
                            }
                        }
                        else if (stringContains(path30, "TVTDatabase"))
                        {
                        }
                        else if (c3)
                        {
                            scond = transformeXMLCommandCondSEIInv(scond, file3);
                        }
                    }

                    break;
            }

            // Returns null for unresolved items, exactly as the group version does.
            if (n == 0) return null;

            SEItem si = new SEItem();
            si.CompteurSEI = 0;
            si.MediaItemID = n;
            si.typeSEI = it.type;
            si.SEID = 0;
            si._condSEI = scond;
            si._duration = it.duration * 40; //set in 40ms unit

            return si;
        }

        /// <summary>
        /// Rewrites the condition of an XML command field by field. Up to five fields, each ended
        /// by ¤, are passed through extraitXMLCommandInv. The result always has five slots. A null
        /// or empty source, or a command file that cannot be loaded, gives "".
        /// </summary>
        public string transformeXMLCommandCondSEIInv(string source, string filename)
        {
            string res = "";

            XMLCommand xmlc = new XMLCommand();
            string file;
            // In server mode 1 the command file is read from the local user folder. The existence
            // check in the callers looked under BraraLinDir instead.
            if (TVT.modeServer == 1)
            {
                file = TVT.BraraLinLocalUserDirectory + "\\commands\\" + filename;
            }
            else
            {
                file = TVT.BraraLinDir + "\\commands\\" + filename;
            }

            // load returns the command object, or null when the file cannot be read. A null result
            // keeps res at "".
            xmlc = xmlc.load(file);

            if (xmlc != null)
            {
                if (xmlc.VALUES == null)
                {
                    // An empty part stands in for a missing VALUES block so that num can be read
                    // below.
                    xmlc.VALUES = new XLMCommandPart();
                }

                // Field k is converted with the type of the command's k-th value. When the command
                // declares fewer values, it falls back to type 10.
                int numVal = xmlc.VALUES.num;
                if (source != null && source.Length > 0)
                {
                    string st = source;
                    int n;
                    string sc;

                    string s1 = "";
                    string s2 = "";
                    string s3 = "";
                    string s4 = "";
                    string s5 = "";

                    // A field is only read when a ¤ ends it, and text after the last ¤ is ignored.
                    // For example, "a¤¤b" converts "a", leaves the empty second field as "", and
                    // drops "b". The result is "A¤¤¤¤¤", where A is the converted "a".
                    int i1 = st.IndexOf('¤');
                    if (i1 != -1)
                    {
                        // An empty field (¤ at position 0) is left as "" without calling
                        // extraitXMLCommandInv.
                        if (i1 > 0)
                        {
                            sc = st.Substring(0, i1);
                            if (numVal > 0) n = xmlc.VALUES.Items[0].TYPE;
                            else n = 10;
                            s1 = extraitXMLCommandInv(sc, n);
                        }

                        st = st.Substring(i1 + 1);
                        i1 = st.IndexOf('¤');
                        if (i1 != -1)
                        {
                            if (i1 > 0)
                            {
                                sc = st.Substring(0, i1);
                                if (numVal > 1) n = xmlc.VALUES.Items[1].TYPE;
                                else n = 10;
                                s2 = extraitXMLCommandInv(sc, n);
                            }

                            st = st.Substring(i1 + 1);
                            i1 = st.IndexOf('¤');
                            if (i1 != -1)
                            {
                                if (i1 > 0)
                                {
                                    sc = st.Substring(0, i1);
                                    if (numVal > 2) n = xmlc.VALUES.Items[2].TYPE;
                                    else n = 10;
                                    s3 = extraitXMLCommandInv(sc, n);
                                }

                                st = st.Substring(i1 + 1);
                                i1 = st.IndexOf('¤');
                                if (i1 != -1)
                                {
                                    if (i1 > 0)
                                    {
                                        sc = st.Substring(0, i1);
                                        if (numVal > 3) n = xmlc.VALUES.Items[3].TYPE;
                                        else n = 10;
                                        s4 = extraitXMLCommandInv(sc, n);
                                    }

                                    st = st.Substring(i1 + 1);
                                    i1 = st.IndexOf('¤');
                                    if (i1 != -1)
                                    {
                                        if (i1 > 0)
                                        {
                                            sc = st.Substring(0, i1);
                                            if (numVal > 4) n = xmlc.VALUES.Items[4].TYPE;
                                            else n = 10;
                                            s5 = extraitXMLCommandInv(sc, n);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Every slot is followed by ¤, so unread fields still appear as empty slots.
                    res = s1 + "¤" + s2 + "¤" + s3 + "¤" + s4 + "¤" + s5 + "¤";
                }
            }

            return res;
        }

        /// <summary>
        /// Turns one legacy file path into "id,type" when it lies under the designs (.emi), groups
        /// (.xml) or videos folders. Other paths become "0,path", with a "c:\braralin" prefix
        /// remapped to the BraraLin folder. Any exception gives "0,0".
        /// </summary>
        public string extraitXMLCommandInv(string source, int typeCommand)
        {
            string ret = "";
            string ext = "";
            int id = 0;
            int type = 0;

            string st12 = source;
            int i;

            bool b24 = false;
            try
            {
                // The extension is the text after the first dot in the whole path, and it is
                // matched by containment. A path with no dot skips all three folder checks and
                // goes to the fallback below.
                i = source.IndexOf('.');
                if (i != -1)
                {
                    ext = source.Substring(i + 1);
                    // For example, "c:\braralin\designs\intro.emi" gives "intro.emi", whose design
                    // ID is returned as "id,0".
                    if (stringContains(ext, "emi"))
                    {
                        string start = "c:\\braralin\\designs\\";
                        int j = start.Length;
                        if (st12.StartsWith(start, StringComparison.InvariantCultureIgnoreCase))
                        {
                            st12 = st12.Substring(j);

                            id = creeIDFromName(st12, 0, false, true, false);
                            b24 = true;
                            type = 0;
                        }
                    }
                    else if (stringContains(ext, "xml"))
                    {
                        // The extension is removed before the prefix test. For example,
                        // "c:\braralin\groups\news.xml" imports "news" and returns "id,2".
                        st12 = source.Substring(0, i);
                        string start = "c:\\braralin\\groups\\";
                        if (st12.StartsWith(start, StringComparison.InvariantCultureIgnoreCase))
                        {
                            int j = start.Length;
                            type = 2;
                            st12 = st12.Substring(j);
                            id = importeGroupe(st12);
                            b24 = true;
                        }
                    }
                    else
                    {
                        // Any other extension counts as a video when the path lies under the
                        // videos folder. It gives "id,1".
                        string start = "c:\\braralin\\videos\\";
                        int j = start.Length;
                        if (st12.StartsWith(start, StringComparison.InvariantCultureIgnoreCase))
                        {
                            st12 = st12.Substring(j);
                            id = creeIDFromName(st12, 1, false, true, false);
                            type = 1;
                            b24 = true;
                        }
                    }
                }

                // b24 is set once a known folder matched, even if the ID came back 0. In that case
                // the result is "0,0", "0,1" or "0,2".
                if (b24)
                {
                    ret = id.ToString() + "," + type.ToString();
                }
                else
                {
                    string fname;
                    fname = source;
                    // Only the mapped result uses the lower-cased text. For example,
                    // "C:\BraraLin\Logos\A.png" gives "0," + BraraLinDir + "\logos\a.png", while a
                    // path outside that folder keeps its original case.
                    fname = fname.ToLower();

                    string start = "c:\\braralin";
                    if (fname.StartsWith(start))
                    {
                        ret = "0," + TVT.BraraLinDir + fname.Substring(start.Length);
                    }
                    else
                    {
                        ret = "0," + source;
                    }
                }
            }
            catch (Exception ex)
            {
                TVT.AjouteDebug("extraitXMLCommandInv: " + ex.Message.ToString());
                ret = "0,0";
            }

            return ret;
        }

        /// <summary>
        /// When bit 32 of bufVX[3] is set and the name starts with the text in bufSX[17] (ignoring
        /// case), that text is replaced with "c:\braralin\videos". Replace acts on every occurrence
        /// of the text, not only the leading one.
        /// </summary>
        public string transformeNomVideo(string name)
        {
            string res = name;
            if ((TVT.tvt.tvto.bufVX[3] & 32) == 32)
            {
                if (name.StartsWith(TVT.tvt.tvto.bufSX[17], StringComparison.OrdinalIgnoreCase))
                {
                    res = name.Replace(TVT.tvt.tvto.bufSX[17], "c:\\braralin\\videos");
                }
            }

            return res;
        }

        /// <summary>
        /// Asks QuaviZoCommand.exe which files a schedule uses, and appends them to lTVTSI
        /// with date and length. Only the entries before the first type 10 entry are sent. If
        /// the first entry is one, nothing is done. retour, when not null, collects a trace.
        /// </summary>
        public void retourneLaListeDesFichiersUtilises(List<QuaviZo.sources.TVTSInfoFile> lTVTSISource, ref string retour, ref List<QuaviZo.sources.TVTSInfoFile> lTVTSI)
        {
            // A null or empty source list leaves lTVTSI untouched.
            if (lTVTSISource == null || lTVTSISource.Count == 0) return;

            // idf is always 1, so every call uses the same temp file names ending in "1".
            int idf = 1;

            if (retour != null) retour = retour + "retourneLaListeDesFichiersUtilises enter" + Environment.NewLine;

            try
            {
                int i;
                int numFiles = 0;
                // After the loop, i is the number of entries before the first type 10 entry, or
                // the whole count when there is none.
                for (i = 0; i < lTVTSISource.Count; i++)
                {
                    TVTSInfoFile info = lTVTSISource[i];
                    if (info.type == 10)
                    {
                        break;
                    }
                }

                if (i == 0) return;
                numFiles = i;

                // The selected entries are written as a legacy schedule file, which is the input
                // QuaviZoCommand.exe reads.
                QuaviZo.sources.BraraLinSchedule tvto = new QuaviZo.sources.BraraLinSchedule();
                tvto.Items = new QuaviZo.sources.Item[numFiles];
                for (i = 0; i < numFiles; i++)
                {
                    TVTSInfoFile info = lTVTSISource[i];

                    QuaviZo.sources.Item it = new QuaviZo.sources.Item();
                    it.name = info.name;
                    it.type = info.type;

                    tvto.Items[i] = it;
                    if (retour != null) retour = retour + "fileToTest[" + i.ToString() + "]= " + info.name + " type=" + info.type.ToString() + Environment.NewLine;
                }
                try
                {
                    string filename = TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\scheduleForWeb" + idf.ToString() + ".xml";
                    tvto.save(filename);

                    QuaviZo.sources.EcranCommandParams ecp = new QuaviZo.sources.EcranCommandParams();
                    // Command 21 carries the schedule file path. The command file itself is passed
                    // as the only argument of the process.
                    ecp.typeCommande = 21;
                    ecp.command = filename;
                    ecp.ID = idf;

                    string fname;
                    fname = TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\ecranCommand" + idf.ToString() + ".xml";
                    ecp.write(fname);

                    ProcessStartInfo processInfo = new ProcessStartInfo();
                    processInfo.FileName = "QuaviZoCommand.exe";
                    processInfo.Arguments = fname;
                    string wd = TVT.BraraLinLocalDirectory + "\\prive";
                    processInfo.WorkingDirectory = wd;

                    // The old log and result files are deleted before the run so that output from
                    // an earlier run is never read. Delete errors are ignored. fname ends up as
                    // the result file read after the process exits.
                    fname = TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\logfileTVTSC" + idf.ToString() + ".txt";

                    try
                    {
                        File.Delete(fname);
                    }
                    catch
                    {
                    }

                    fname = TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\resTVTSC" + idf.ToString() + ".txt";

                    try
                    {
                        File.Delete(fname);
                    }
                    catch
                    {
                    }

                    Process process = null;
                    if (retour != null) retour = retour + "starting QuaviZoCommand" + Environment.NewLine;

                    // The process is started through the shell, using the name QuaviZoCommand.exe
                    // and the prive working directory.
                    processInfo.UseShellExecute = true;
                    process = Process.Start(processInfo);

                    // After a 200 ms pause, the exit is polled up to 600 times at 100 ms
                    // intervals, which is about one minute.
                    System.Threading.Thread.Sleep(200);

                    if (process != null)
                    {
                        for (i = 0; i < 600; i++)
                        {
                            if (process.HasExited)
                            {
                                if (retour != null) retour = retour + "quit loop after" + i.ToString() + Environment.NewLine;
                                break;
                            }

                            System.Threading.Thread.Sleep(100);
                        }
                    }

                    if (process != null)
                    {
                        // A process still running after the wait is killed, and its results are
                        // not read.
                        if (!process.HasExited)
                        {
                            process.Kill();
                        }
                        else
                        {
                            if (File.Exists(fname))
                            {
                                // The result file is read with the system's default ANSI encoding.
                                StreamReader sr1 = new StreamReader(fname, Encoding.Default);
                                string logfile = sr1.ReadToEnd();
                                sr1.Close();
                                sr1.Dispose();

                                StringReader reader = new StringReader(logfile);
                                while (true)
                                {
                                    string line = reader.ReadLine();

                                    if (line != null)
                                    {
                                        // Each result line is one file path. A path under
                                        // "c:\braralin" is mapped to the real BraraLin folder for
                                        // its date and length. Files that are missing or outside
                                        // that folder get the date 1900-01-01 and no length.
                                        QuaviZo.sources.TVTSInfoFile ifi = new QuaviZo.sources.TVTSInfoFile();
                                        ifi.name = line;

                                        string start = "c:\\braralin";
                                        if (line.StartsWith(start, StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            int j = start.Length;
                                            string ffile = TVT.BraraLinDir + line.Substring(j);
                                            if (File.Exists(ffile))
                                            {
                                                if (retour != null) retour = retour + ffile + Environment.NewLine;
                                                FileInfo fi = new FileInfo(ffile);
                                                ifi.date = fi.LastWriteTime;
                                                ifi.len = fi.Length;
                                            }
                                            else ifi.date = new DateTime(1900, 1, 1);
                                        }
                                        else
                                        {
                                            ifi.date = new DateTime(1900, 1, 1);
                                        }

                                        lTVTSI.Add(ifi);
                                        // For a video, its thumbnail is also listed when present.
                                        // For example "c:\braralin\videos\a\clip.mp4" adds
                                        // "c:\braralin\videos\a\temp\clip_mp4.jpg".
                                        start = "c:\\braralin\\videos";
                                        if (line.StartsWith(start, StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            int j = start.Length;
                                            // iname is the path relative to the BraraLin folder,
                                            // starting with "\videos".
                                            string iname = "\\videos" + line.Substring(j);

                                            int ix = iname.LastIndexOf('\\');
                                            if (ix != -1)
                                            {
                                                string iname1 = iname.Substring(0, ix);

                                                iname1 = iname1 + "\\temp\\" + iname.Substring(ix + 1);

                                                ix = iname1.LastIndexOf('.');
                                                if (ix != -1)
                                                {
                                                    iname = iname1.Substring(0, ix) + "_" + iname1.Substring(ix + 1) + ".jpg";

                                                    string ffile = TVT.BraraLinDir + iname;
                                                    if (File.Exists(ffile))
                                                    {
                                                        FileInfo fi = new FileInfo(ffile);
                                                        ifi = new QuaviZo.sources.TVTSInfoFile();
                                                        ifi.name = "c:\\braralin" + iname;
                                                        ifi.date = fi.LastWriteTime;
                                                        ifi.len = fi.Length;
                                                        lTVTSI.Add(ifi);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }

                                reader.Close();
                                reader.Dispose();
                            }
                        }

                        process.Close();
                        process.Dispose();
                        process = null;
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only reported in the trace. Entries already added to lTVTSI stay
                    // there.
                    if (ex.Message != null)
                    {
                        if (retour != null) retour = retour + "retourneLaListeDesFichiersUtilises error: " + ex.Message + Environment.NewLine;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    if (retour != null) retour = retour + "retourneLaListeDesFichiersUtilises error: " + ex.Message + Environment.NewLine;
                }
            }

            if (retour != null) retour = retour + "retourneLaListeDesFichiersUtilises quit" + Environment.NewLine;
        }

        /// <summary>
        /// Publishes each listed slide locally and writes a line per slide to report. Slides whose
        /// sll entry has publishEvery 1 are only noted in the report. If that lookup throws, for
        /// example because the id is not a key of sll, the error is swallowed and the slide is
        /// published anyway.
        /// </summary>
        public void publishTVSlideLocal(List<QuaviZo.sources.TVTSInfoFile> lsTVSlide)
        {

            int i;

            // The export list is reset here, and the second pass after the loop works on whatever
            // it holds once every slide has gone through publishTVSlideLocal1.
            lTVTSlideExport = new List<TVTSlideExport>();

            for (i = 0; i < lsTVSlide.Count; i++)
            {
                bool b = true;
                try
                {
                    int id = lsTVSlide[i].id;
                    if (sll[id].publishEvery == 1)
                    {
                        report = report + "\r\n" + TVT.getMessage(1353) + lsTVSlide[i].name + " (not made because dynamic publishing every minute)";
                        b = false;
                    }
                }
                catch
                {
                }

                if (b)
                {
                    report = report + "\r\n" + TVT.getMessage(1353) + lsTVSlide[i].name;
                    publishTVSlideLocal1(TVT.tvt.tvto.bufSX[14], lsTVSlide[i]);
                }
            }

            if (lTVTSlideExport != null && lTVTSlideExport.Count > 0)
            {
                // When the flag read from bufVX[11] (mask 8) is false, faitLeMenageTraiteDir runs
                // on each export's Dir right after it is processed.
                bool refaitTVSlideDir = getBitFromValue(TVT.tvt.tvto.bufVX[11], 8);

                for (i = 0; i < lTVTSlideExport.Count; i++)
                {
                    publishTVSlideLocal1RefaitTVSlideDir(TVT.tvt.tvto.bufSX[14], lTVTSlideExport[i]);

                    if (!refaitTVSlideDir)
                    {
                        faitLeMenageTraiteDir(lTVTSlideExport[i].Dir);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards to publishTVSlide with the same list.
        /// </summary>
        public void publishTVSlidePart(List<QuaviZo.sources.TVTSInfoFile> lsTVSlide)
        {
            publishTVSlide(lsTVSlide);
        }

        /// <summary>
        /// Returns the first key of sll whose level equals level, in the dictionary's enumeration
        /// order, or 0 when none matches. The match is by level only.
        /// </summary>
        public int chercheScheduleLevelID(int level, string name)
        {
            foreach (int key in sll.Keys)
            {
                if (sll[key].level == level)
                {
                    return key;
                }
            }

            return 0;
        }

        /// <summary>
        /// Maps a grid column to a schedule date. Mode 1 gives 1900-01-01 for every column. Mode 2
        /// gives the weekly code for that column. Other modes add colonne days to startDay. For
        /// example, with startDay 1900-02-05 in mode 2, column 4 gives (4+4)%7 = 1, so 1900-02-02.
        /// </summary>
        public DateTime getDateSchedule(int colonne)
        {
            switch (ScheduleSettings.MasterMode)
            {
                case 1:
                    return new DateTime(1900, 1, 1);
                case 2:
                    {
                        int dif;
                        dif = retourneJourSemaine(colonne);
                        return new DateTime(1900, 2, dif + 1);
                    }
            }

            long f = ScheduleSettings.startDay.Ticks;
            // 24 * 3600 * 10000000 is the number of DateTime ticks in one day.
            f += colonne * 24 * 3600 * 10000000L;
            return new DateTime(f);
        }

        /// <summary>
        /// Copies the master mode of the selected schedule level into ScheduleSettings, sets the
        /// start day, and decodes the level's time slot into a start hour and a number of hours. If
        /// selectedScheduleLevel is not a key of sll, the exception is only logged and the settings
        /// are left unchanged.
        /// </summary>
        public void setScheduleSettingsOptions()
        {
            try
            {
                ScheduleLevels sl = sll[selectedScheduleLevel];
                ScheduleSettings.MasterMode = sl.masterMode;

                gereSDay();

                // Mode 1 always shows a 7-day grid.
                if (ScheduleSettings.MasterMode == 1)
                {
                    ScheduleSettings.MaxDayNumber = 7;
                    ScheduleSettings.DayNumber = 7;
                }

                int i = sl.timeSlot;
                // A time slot of 0 means 24 hours starting at 3.
                if (i == 0)
                {
                    ScheduleSettings.startHour = 3;
                    ScheduleSettings.nbHours = 24;
                }
                else
                {
                    // The low byte divided by 2 is the start hour, and the value divided by
                    // 0x10000 is the end hour. For example, 0x120010 gives start 16/2 = 8 and end
                    // 0x12 = 18, so 10 hours.
                    ScheduleSettings.startHour = (i & 0xff) / 2;
                    int i1 = i / 0x10000;
                    // An end hour at or before the start runs into the next day. For example,
                    // start 22 and end 6 give 30 - 22 = 8 hours. The result is capped at 24.
                    if (i1 <= ScheduleSettings.startHour) i1 += 24;
                    ScheduleSettings.nbHours = i1 - ScheduleSettings.startHour;
                    if (ScheduleSettings.nbHours > 24) ScheduleSettings.nbHours = 24;
                }

                if (ScheduleSettings.startHourFromOptionsP1 != ScheduleSettings.startHour)
                {
                    // modifieOptionsP1 is only called when the start hour differs from the one
                    // stored from the options.
                    modifieOptionsP1(true);
                }
            }
            catch (Exception ex)
            {
                AjouteDebugPart("setScheduleSettingsOptions exception=:" + ex.Message);
            }
        }

        /// <summary>
        /// Sets startDay for the current master mode. Mode 1 uses 1900-01-01. Mode 2 uses today's
        /// weekly code, with Monday as 1900-02-01 and Sunday as 1900-02-07. Mode 0 uses today at
        /// midnight. Any other mode leaves startDay as it was.
        /// </summary>
        public void gereSDay()
        {
            switch (ScheduleSettings.MasterMode)
            {
                case 1:
                    ScheduleSettings.startDay = new DateTime(1900, 1, 1);
                    break;
                case 2:
                    //here, we can start the planing on any day (not only monday)
                    DateTime dt3 = DateTime.Now;
                    int i = (int)dt3.DayOfWeek;
                    // DayOfWeek counts Sunday as 0, so it is moved to 7 to give Monday through
                    // Sunday as 1 to 7.
                    if (i == 0) i = 7;
                    ScheduleSettings.startDay = new DateTime(1900, 2, i);
                    break;
                case 0:
                    DateTime dt4 = DateTime.Now;
                    ScheduleSettings.startDay = new DateTime(dt4.Year, dt4.Month, dt4.Day);
                    break;
            }
        }

        /// <summary>
        /// Appends schedule level sl to the comma-separated list in the temp file sshmspf.txt,
        /// creating the file when it is absent. For example, "3,5" becomes "3,5,7" for sl 7.
        /// Existing numbers are not checked, so a level can appear twice. Errors are only logged.
        /// </summary>
        public void ajouteSLPourSaySomebodyHasMadeSynchroPullModeFile(int sl)
        {
            try
            {
                string TVTconfFileText = "";
                string filename = TVT.BraraLinLocalDirectory + "\\prive\\temp\\sshmspf.txt";
                if (File.Exists(filename))
                {
                    StreamReader sr2 = new StreamReader(filename, Encoding.UTF8);
                    TVTconfFileText = sr2.ReadToEnd();
                    sr2.Close();
                    sr2.Dispose();

                    AjouteDebugPart("ajouteSLPourSaySomebodyHasMadeSynchroPullModeFile file exist: " + TVTconfFileText);
                }

                if (TVTconfFileText != "") TVTconfFileText = TVTconfFileText + "," + sl.ToString();
                else TVTconfFileText = sl.ToString();

                // The whole list is written back with false (no append), replacing the file's
                // content.
                StreamWriter sw = new StreamWriter(filename, false, Encoding.UTF8);
                sw.Write(TVTconfFileText);
                sw.Close();
                sw.Dispose();
                AjouteDebugPart("ajouteSLPourSaySomebodyHasMadeSynchroPullModeFile write: " + TVTconfFileText);
            }
            catch (Exception ex)
            {
                if (ex.Message != null) AjouteDebugPart("ajouteSLPourSaySomebodyHasMadeSynchroPullModeFile error:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns today's weekly code, using the same Monday = 1900-02-01 to Sunday = 1900-02-07
        /// mapping as gereSDay.
        /// </summary>
        public DateTime getDateSchedule1()
        {
            DateTime dt = DateTime.Now;

            if (dt.DayOfWeek == DayOfWeek.Monday) return new DateTime(1900, 2, 1);
            else if (dt.DayOfWeek == DayOfWeek.Tuesday) return new DateTime(1900, 2, 2);
            else if (dt.DayOfWeek == DayOfWeek.Wednesday) return new DateTime(1900, 2, 3);
            else if (dt.DayOfWeek == DayOfWeek.Thursday) return new DateTime(1900, 2, 4);
            else if (dt.DayOfWeek == DayOfWeek.Friday) return new DateTime(1900, 2, 5);
            else if (dt.DayOfWeek == DayOfWeek.Saturday) return new DateTime(1900, 2, 6);
            else if (dt.DayOfWeek == DayOfWeek.Sunday) return new DateTime(1900, 2, 7);
            else return dt;
        }

        /// <summary>
        /// Gives the weekday index (0 = Monday … 6 = Sunday) of a column in weekly mode. The index
        /// of startDay within 1900-02-01..07 is added to colonne, modulo 7. For example, startDay
        /// 1900-02-06 (5) and column 3 give 8 % 7 = 1. A startDay outside that range counts as 0.
        /// </summary>
        public int retourneJourSemaine(int colonne)
        {
            int ss = 0;
            if (ScheduleSettings.startDay == new DateTime(1900, 2, 1)) ss = 0;
            if (ScheduleSettings.startDay == new DateTime(1900, 2, 2)) ss = 1;
            if (ScheduleSettings.startDay == new DateTime(1900, 2, 3)) ss = 2;
            if (ScheduleSettings.startDay == new DateTime(1900, 2, 4)) ss = 3;
            if (ScheduleSettings.startDay == new DateTime(1900, 2, 5)) ss = 4;
            if (ScheduleSettings.startDay == new DateTime(1900, 2, 6)) ss = 5;
            if (ScheduleSettings.startDay == new DateTime(1900, 2, 7)) ss = 6;

            ss += colonne;
            ss %= 7;
            return ss;
        }

        /// <summary>
        /// Converts date dt of level scheduleLevel into the matching date of level subLevel,
        /// according to the pair of master modes. Pairs not listed, such as two levels in the same
        /// mode, return dt unchanged.
        /// </summary>
        public DateTime getDateScheduleSubLevel(DateTime dt, int scheduleLevel, int subLevel, int addDays, int addWeeks)
        {
            DateTime res = dt;

            switch (sll[scheduleLevel].masterMode)
            {
                case 0:
                    switch (sll[subLevel].masterMode)
                    {
                        // A single-day sublevel always uses the coded day 1900-01-01.
                        case 1:
                            res = new DateTime(1900, 1, 1);
                            break;
                        case 2:
                            //here, we can start the planing on any day (not only monday)
                            int n = (int)dt.DayOfWeek;
                            if (n == 0) n = 7;
                            res = new DateTime(1900, 2, n);
                            break;
                    }

                    break;
                case 2:
                    switch (sll[subLevel].masterMode)
                    {
                        case 1:
                            res = new DateTime(1900, 1, 1);
                            break;
                        case 0:
                            // Converts the weekly code into a DayOfWeek number: 1900-02-01 gives 1
                            // (Monday) and 1900-02-07 gives 0 (Sunday). A dt outside that range
                            // also gives 0.
                            int pen = 0;
                            if (dt == new DateTime(1900, 2, 1)) pen = 1;
                            if (dt == new DateTime(1900, 2, 2)) pen = 2;
                            if (dt == new DateTime(1900, 2, 3)) pen = 3;
                            if (dt == new DateTime(1900, 2, 4)) pen = 4;
                            if (dt == new DateTime(1900, 2, 5)) pen = 5;
                            if (dt == new DateTime(1900, 2, 6)) pen = 6;
                            if (dt == new DateTime(1900, 2, 7)) pen = 0;

                            DateTime dt1 = DateTime.Now;
                            if (addDays != 0) dt1 = dt1.AddDays(addDays);
                            // Steps forward from today (plus addDays) until the weekday matches.
                            // The seven checks cover every weekday, so this finds the next
                            // matching date on or after that day. For example, on a Wednesday,
                            // code 1900-02-01 gives the coming Monday.
                            for (int i = 0; i < 7; i++)
                            {
                                int j = (int)dt1.DayOfWeek;
                                if (j == pen)
                                {
                                    break;
                                }

                                dt1 = dt1.AddDays(1);
                            }

                            res = new DateTime(dt1.Year, dt1.Month, dt1.Day);
                            // addWeeks then moves the result by whole weeks. For example, 1 gives
                            // the Monday after the coming one.
                            if (addWeeks != 0)
                            {
                                res = res.AddDays(addWeeks * 7);
                            }

                            break;
                    }

                    break;
                default:
                    switch (sll[subLevel].masterMode)
                    {
                        case 2:
                            DateTime dt4;
                            DateTime d = new DateTime(1900, 1, 1);
                            // In this branch the coded single day 1900-01-01 stands for today. Any
                            // other dt is used as given.
                            if (dt == d)
                            {
                                dt4 = DateTime.Now;
                            }
                            else
                            {
                                dt4 = dt;
                            }

                            // addDays is applied before the weekday is taken, so it can move the
                            // result to a different weekly code.
                            if (addDays != 0) dt4 = dt4.AddDays(addDays);

                            //here, we can start the planing on any day (not only monday)
                            int n = (int)dt4.DayOfWeek;
                            if (n == 0) n = 7;
                            res = new DateTime(1900, 2, n);
                            break;
                        case 0:
                            DateTime dt5;
                            DateTime d5 = new DateTime(1900, 1, 1);
                            if (dt == d5)
                            {
                                dt5 = DateTime.Now;
                            }
                            else
                            {
                                dt5 = dt;
                            }

                            // The date is shifted by addDays and then cut to midnight, and
                            // addWeeks adds whole weeks after that.
                            if (addDays != 0) dt5 = dt5.AddDays(addDays);
                            res = new DateTime(dt5.Year, dt5.Month, dt5.Day);
                            if (addWeeks != 0)
                            {
                                res = res.AddDays(addWeeks * 7);
                            }

                            break;
                    }

                    break;
            }

            return res;
        }
    }
}
