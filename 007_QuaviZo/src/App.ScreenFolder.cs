/*
 * Turns schedule entries into playlist items for one export folder and packages that folder for
 * players. traiteCommandValue sorts each entry name by extension and prefix. It hands the entry to
 * the design, template, group, database or media publishers along with the TimeBlock passed by
 * ref. Groups are expanded through publishTVSlideLocal1Group, which shares the listeGroups list to
 * stop cycles and rewrites a group file only when compareGroups finds a change, raising
 * mustUpdate. publishTVSlideLocal1RefaitTVSlideDir then copies the dated schedules of the seven
 * days starting yesterday to weekday names, zips schedules, command files and groups into
 * playlist.tvt, and writes flag.txt. It takes its settings from a TVTSlideExport, which
 * ajouteATVSliderDirListe registers once per directory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Routes one schedule entry to the publisher that matches its form. emiFind marks the
        /// entry as claimed, so each later test runs only while no earlier branch has taken it; the
        /// order is .emi design, QuaviZoPage template, .xml path or name, then any media file. An
        /// empty name or type 0 adds nothing. sourceI supplies cycle, Id, cond, par1 and par2 for
        /// items built here, so it must not be null when a database item is created.
        /// </summary>
        public void traiteCommandValue(int type, String name,
                    CTVSlideDir TVSlideDir,
                    TVTSInfoFile lsTVSlide,
                    ref List<string> listeGroups,
                    Item sourceI, ref TimeBlock tb, ref bool mustUpdate)
        {
            if (name == "")
                return;

            if (type == 0)//BraraLin
                return;


            string ext = "";
            string racine;
            string name2;


            // The extension is the text after the last dot, so "clip.mp4" gives "mp4". A name with
            // no dot leaves ext empty, which skips the emi and xml tests.
            int ddl = name.LastIndexOf('.');
            if (ddl != -1)
            {
                ext = name.Substring(ddl + 1);
            }

            bool emiFind = false;
            if (ext.Equals("emi", StringComparison.InvariantCultureIgnoreCase))
            {
                emiFind = true;
                // racine is reused below as the prefix being tested in each branch.
                racine = "c:\\braralin\\designs";
                string prefix2;
                // The fixed c:\braralin\designs prefix is cut off so the design is looked up under
                // TVT.BraraLinDir instead. The +1 also drops the separating backslash, e.g.
                // "c:\braralin\designs\a.emi" becomes "a.emi". Both branches pick the same base
                // directory.
                if (stringStartWith(name, racine))
                {
                    prefix2 = TVT.BraraLinDir;
                    name = name.Substring(racine.Length + 1);
                }
                else
                {
                    prefix2 = TVT.BraraLinDir;
                }
                // Outside the fixed prefix, the full name is appended to "designs\\" unchanged. No
                // item is added to tb directly here; that is left to publishTVSlideLocal1Design.
                publishTVSlideLocal1Design(prefix2, "designs\\" + name, 0,
                        TVSlideDir, lsTVSlide, sourceI, ref tb, false);

            }

            racine = "QuaviZoPage,";
            if (!emiFind)
            {
                // This check runs before the extension test, so a "QuaviZoPage,x.xml" entry
                // is published as a template and not as a group. The comma prefix becomes the ¤
                // header, followed by the full template path.
                if (name.StartsWith(racine))
                {
                    emiFind = true;
                    //QuaviZoPage,xml_diverse/info.xml
                    name = "QuaviZoPage¤" + TVT.BraraLinDir + "\\Templates\\" +
                           name.Substring(racine.Length);
                    publishTVSlideLocal1TemplateHead(name, 0,
                        TVSlideDir, lsTVSlide, sourceI, ref tb, ref mustUpdate);
                }
            }

            if (!emiFind)
            {
                if (ext.Equals("xml", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Setting the flag for every .xml entry means an .xml name is never retried as
                    // a media file, even when none of the lookups below finds it.
                    emiFind = true;
                    racine = "c:\\braralin";
                    // An absolute .xml path under c:\braralin is sent to groups, videos or
                    // Templates by its subfolder and rebased onto the configured directories. Any
                    // other path under c:\braralin is ignored.
                    if (stringStartWith(name, racine))
                    {
                        // groupes
                        racine = "c:\\braralin\\groups";
                        if (stringStartWith(name, racine))
                        {
                            // Substring keeps the leading backslash, so
                            // "c:\braralin\groups\news.xml" becomes BraraLinDir +
                            // "\groups\news.xml".
                            name = TVT.BraraLinDir + "\\groups" + name.Substring(racine.Length);
                            BraraLinGroup tvtg = new BraraLinGroup();
                            // This load only checks that the file loads; publishTVSlideLocal1Group
                            // loads it again from name itself, so a file that fails to load adds
                            // nothing.
                            tvtg = tvtg.load(name);
                            if (tvtg != null)
                            {
                                gereDecryptGroup(ref tvtg);
                                // TVTAG¤ is the header put before "groups\\file.xml" in the
                                // reference item that the group publisher adds to tb.
                                publishTVSlideLocal1Group
                                    (name, TVSlideDir, lsTVSlide, ref listeGroups, ref mustUpdate, "TVTAG¤",
                                      sourceI, ref tb);

                            }
                        }
                        else
                        {
                            racine = "c:\\braralin\\videos";
                            if (stringStartWith(name, racine))
                            {
                                // Same rebasing onto VideosDir as for groups; a file missing there
                                // is skipped without a log entry.
                                name = TVT.VideosDir + name.Substring(racine.Length);
                                if (File.Exists(name))
                                {
                                    publishTVSlideLocal1Video(name, 0, 0, 0, 0, "", "", 0,
                                        TVSlideDir, sourceI, ref tb, lsTVSlide.playlistMode);
                                }
                            }
                            else
                            {
                                // This prefix ends with a backslash, unlike the groups and videos
                                // ones, so the Substring below has no leading separator and is
                                // joined after "\Templates\".
                                racine = "c:\\braralin\\Templates\\";
                                if (stringStartWith(name, racine))
                                {
                                    name = "QuaviZoPage¤" + TVT.BraraLinDir + "\\Templates\\" +
                                           name.Substring(racine.Length);
                                    publishTVSlideLocal1TemplateHead(name, 0,
                                        TVSlideDir, lsTVSlide, sourceI, ref tb, ref mustUpdate);
                                }
                            }
                        }
                    }
                    else
                    {

                        racine = "TVTDatabase,";
                        if (stringStartWith(name, racine))
                        {
                            // Database entries get no file check: the comma becomes ¤, and a name
                            // containing masterDb.xml (case-sensitive) gets the TVTMasterDatabase
                            // header, so "TVTDatabase,shop\masterDb.xml" becomes
                            // "TVTMasterDatabase¤shop\masterDb.xml".
                            ItemA vTVT = new ItemA();
                            vTVT.name = name;
                            vTVT.name = vTVT.name.Replace("TVTDatabase,", "TVTDatabase¤");
                            if (vTVT.name.Contains("masterDb.xml"))
                            {
                                vTVT.name = vTVT.name.Replace("TVTDatabase", "TVTMasterDatabase");
                            }

                            // The item inherits its scheduling fields from sourceI, as every ItemA
                            // built in this file does.
                            vTVT.cycle = sourceI.cycle;
                            vTVT.Id = sourceI.Id;
                            vTVT.cond = sourceI.cond;
                            vTVT.par1 = sourceI.par1;
                            vTVT.par2 = sourceI.par2;
                            tb.items.Add(vTVT);
                        }
                        else
                        {
                            // groupe local
                            name2 = TVT.BraraLinDir + "\\groups\\" + name;

                            // A bare .xml name is tried in turn as a group under
                            // BraraLinDir\groups, as a file in VideosDir, then as a template under
                            // BraraLinDir\Templates. The first that exists wins, and nothing is
                            // added if none does.
                            BraraLinGroup tvtg = new BraraLinGroup();
                            tvtg = tvtg.load(name2);
                            if (tvtg != null)
                            {
                                gereDecryptGroup(ref tvtg);
                                publishTVSlideLocal1Group(name2, TVSlideDir, lsTVSlide, ref listeGroups,
                                 ref mustUpdate, "TVTAG¤", sourceI, ref tb);
                            }
                            else
                            {
                                name2 = TVT.VideosDir + "\\" + name;
                                if (File.Exists(name2))
                                {
                                    publishTVSlideLocal1Video(name, 0, 0, 0, 0, "", "", 0, TVSlideDir,
                                        sourceI, ref tb, lsTVSlide.playlistMode);
                                }
                                else
                                {
                                    name2 = TVT.BraraLinDir + "\\Templates\\" + name;
                                    if (File.Exists(name2))
                                    {
                                        name2 = "QuaviZoPage¤" + name2;
                                        publishTVSlideLocal1TemplateHead(name2, 0,
                                            TVSlideDir, lsTVSlide, sourceI, ref tb, ref mustUpdate);
                                    }
                                }
                            }
                        }
                    }



                }

            }

            // Anything still unclaimed is treated as a media file in the videos folder: a bare
            // name is joined with a backslash, and a c:\braralin\videos path is rebased.
            if (!emiFind)
            {
                //let's see a video
                racine = "c:\\braralin\\videos";
                if (stringStartWith(name, racine))
                {
                    name = TVT.VideosDir + name.Substring(racine.Length);

                }
                else
                {
                    name = TVT.VideosDir + "\\" + name;
                }
                // Files that do not exist are dropped without a log entry.
                if (File.Exists(name))
                {
                    // The VideosDir length is cut from the rebased path, which yields the
                    // relative name whatever the configured directory.
                    String name2_2 = name.Substring(TVT.VideosDir.Length);
                    // trouveType picks the publisher. 5 goes to the PDF path with a full path
                    // rebuilt from VideosDir, 7 goes to the PPT path with only the part after
                    // VideosDir, and any other value goes to the video publisher with the full
                    // path.
                    int ttyp = trouveType(name, null);
                    if (ttyp == 5) // PDF
                    {
                        string name22 = TVT.VideosDir + "\\" + name2_2;
                        publishTVSLidePDF(name22, TVSlideDir, sourceI, ref tb);
                    }
                    else
                    if (ttyp == 7) // PPT
                    {
                        publishTVSLidePPT(name2_2, 0, TVSlideDir, sourceI, ref tb);
                    }
                    else
                    {
                        publishTVSlideLocal1Video(name, 0, 0, 0, 0, "", "", 0, TVSlideDir,
                                                sourceI, ref tb, lsTVSlide.playlistMode);
                    }
                }
            }
        }
        /// <summary>
        /// Case-insensitive linear search of the groups already being expanded; a null or empty
        /// list counts as no match. For example "D:\out\groups\News.xml" matches an entry
        /// "d:\out\groups\news.xml".
        /// </summary>
        public bool referenceCirculaireListeGroups(String name, List<string> listeGroups)
        {
            if (listeGroups != null && listeGroups.Count > 0)
            {
                for (int j = 0; j < listeGroups.Count; j++)
                {
                    if (listeGroups[j].Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Expands a group file into its own BraraLinGroupA, saved under the folder's groups
        /// directory, and adds one reference item (headerG + "groups\\" + file) to tb. The target
        /// path is added to listeGroups before the members are expanded, so a group that contains
        /// itself, directly or through other groups, only gets a reference and the recursion stops.
        /// </summary>
        public void publishTVSlideLocal1Group(String source,
        CTVSlideDir TVSlideDir,
        TVTSInfoFile lsTVSlide, ref List<string> listeGroups,
        ref bool mustUpdate, String headerG,
        Item sourceI, ref TimeBlock tb)
        {
            // The destination is keyed by file name only, with the extension forced to .xml.
            // Sources "a\news.txt" and "b\news.xml" both map to getDir(0)\groups\news.xml and
            // share one listeGroups entry.
            String destG = TVSlideDir.getDir(0) + "\\groups\\" + Path.GetFileNameWithoutExtension(source) + ".xml";
            if (referenceCirculaireListeGroups(destG, listeGroups))
            {
                // A repeated group yields only a reference item, built the same way as the one
                // added after a successful expansion.
                string file2 = headerG + "groups\\" + Path.GetFileName(destG);
                ItemA v2 = new ItemA();
                v2.name = file2;
                v2.cycle = sourceI.cycle;
                v2.Id = sourceI.Id;
                v2.cond = sourceI.cond;
                v2.par1 = sourceI.par1;
                v2.par2 = sourceI.par2;
                tb.items.Add(v2);
                return;
            }
            // listeGroups must not be null here, since the entry is added before the file is
            // loaded. The entry stays in the list after return, so a second reference to the same
            // group in the same run also gets only a reference item.
            listeGroups.Add(destG);
            BraraLinGroup tvtg3 = new BraraLinGroup();
            tvtg3 = tvtg3.load(source);
            if (tvtg3 != null)
            {
                gereDecryptGroup(ref tvtg3);
                BraraLinGroupA tvtga = new BraraLinGroupA();
                // Id comes from the calling entry when there is one; each member item below
                // carries its own Id, cond, par1 and par2.
                if (sourceI != null)
                {
                    tvtga.Id = sourceI.Id;
                }
                // ToList takes the members into a fixed list before any of them is published.
                List<ItemGroup> items2 = tvtg3.Items.ToList();
                for (int j = 0; j < items2.Count; j++)
                {
                    // Each member becomes an Item whose cycle stays at its default; its timing and
                    // text fields go to publishTVSlideLocal1Sub as separate arguments. Members are
                    // published into tvtga.tB, the group's own block, not into tb. listeGroups
                    // goes along so nested groups are checked against this one.
                    Item itGr = new Item();
                    itGr.Id = items2[j].Id;
                    itGr.cond = items2[j].cond;
                    itGr.par1 = items2[j].par1;
                    itGr.par2 = items2[j].par2;

                    publishTVSlideLocal1Sub(items2[j].type, items2[j].name, items2[j].Id,
                        items2[j].duration, items2[j].inPoint, items2[j].outPoint, items2[j].totalDuration,
                        items2[j].title, items2[j].comment, items2[j].Flag,
                        TVSlideDir, lsTVSlide,
                        ref listeGroups, itGr, ref tvtga.tB, ref mustUpdate);


                }
                // When no member produced anything, the earlier saved file is removed, with delete
                // errors ignored, and no reference is added to tb, so the group drops out of the
                // playlist. mustUpdate is not raised on this path.
                if (tvtga.tB == null || tvtga.tB.items == null || tvtga.tB.items.Count == 0)
                {
                    AjouteDebugPart($"publishTVSlideLocal1Group delete {destG} because all is null");
                    try
                    {
                        File.Delete(destG);
                    }
                    catch
                    {

                    }
                }
                else
                {

                    bool mustSave = true;
                    // destG55 is built by the same expression as destG.
                    String destG55 = TVSlideDir.getDir(0) + "\\groups\\" + Path.GetFileNameWithoutExtension(source) + ".xml";
                    if (TVT.isFileExist(destG55))
                    {
                        BraraLinGroupA tvtgaOld = new BraraLinGroupA();
                        tvtgaOld = tvtgaOld.load(destG55);


                        // Saving only on a change leaves the file and mustUpdate untouched when
                        // the expansion matches what is on disk, for instance when the same
                        // schedule is rebuilt twice.
                        if (compareGroups(tvtga, tvtgaOld))
                        {
                            mustSave = false;
                            AjouteDebugPart($"publishTVSlideLocal1Group {source} same content, doesn't change it!");
                        }
                    }

                    if (mustSave)
                    {
                        AjouteDebugPart($"publishTVSlideLocal1Group save {destG}");
                        tvtga.save(destG);
                        // This method only ever sets mustUpdate to true and never resets it, so a
                        // caller can accumulate it over many entries.
                        mustUpdate = true;
                    }

                    // The reference is added whether the file was rewritten or left as it was.
                    string file = headerG + "groups\\" + Path.GetFileName(destG);
                    ItemA v = new ItemA();
                    v.name = file;
                    v.cycle = sourceI.cycle;
                    v.Id = sourceI.Id;
                    v.cond = sourceI.cond;
                    v.par1 = sourceI.par1;
                    v.par2 = sourceI.par2;
                    tb.items.Add(v);
                }
            }
            else
            {
                AjouteDebugPart($"publishTVSlideLocal1Group cannot load name={source}");
            }
        }

        /// <summary>
        /// Returns true when two schedules match block by block and item by item, in the same
        /// order. Any difference, null mismatch or exception returns false and logs a P-code naming
        /// the test that failed. Two null schedules compare equal.
        /// </summary>
        public bool comparePlayLists(BraraLinScheduleA newSP, BraraLinScheduleA oldSP)
        {
            try
            {
                if (newSP == null && oldSP != null)
                {
                    AjouteDebugPart($"comparePlaylist P1");
                    return false;
                }
                if (newSP != null && oldSP == null)
                {
                    AjouteDebugPart($"comparePlaylist P2");
                    return false;
                }
                if (newSP == null && oldSP == null)
                {
                    return true;
                }

                if (newSP.timeBlocks == null || oldSP.timeBlocks == null)
                {
                    AjouteDebugPart($"comparePlaylist P3");
                    return false;
                }
                if (newSP.timeBlocks.Count != oldSP.timeBlocks.Count)
                {
                    AjouteDebugPart($"comparePlaylist P4");
                    return false;
                }

                for (int j = 0; j < newSP.timeBlocks.Count; j++)
                {
                    TimeBlock newTB = newSP.timeBlocks[j];
                    TimeBlock oldTB = oldSP.timeBlocks[j];

                    if (newTB == null && oldTB != null)
                    {
                        AjouteDebugPart($"comparePlaylist P5");
                        return false;
                    }
                    if (newTB != null && oldTB == null)
                    {
                        AjouteDebugPart($"comparePlaylist P6");
                        return false;
                    }
                    // Two null blocks at the same index end the comparison with true at once, so
                    // blocks after that index are not compared.
                    if (newTB == null && oldTB == null)
                    {
                        return true;
                    }

                    // Block cycle and start must match exactly before the items are looked at.
                    if (newTB.cycle != oldTB.cycle)
                        return false;

                    if (newTB.start != oldTB.start)
                        return false;

                    if (newTB.items == null || oldTB.items == null)
                    {
                        AjouteDebugPart($"comparePlaylist P7");
                        return false;
                    }

                    if (newTB.items.Count != oldTB.items.Count)
                    {
                        AjouteDebugPart($"comparePlaylist P8");
                        return false;
                    }

                    // Items are compared by position, so the same items in another order count as
                    // a change. The fields checked are name, cycle, duration, inPoint, outPoint,
                    // cond, comment, title, Flag, par1 and par2.
                    for (int i = 0; i < newTB.items.Count; i++)
                    {

                        if (newTB.items[i].name != oldTB.items[i].name)
                        {
                            AjouteDebugPart($"comparePlaylist 9  new={newTB.items[i].name} old={oldTB.items[i].name}");
                            return false;
                        }

                        if (newTB.items[i].cycle != oldTB.items[i].cycle)
                        {
                            AjouteDebugPart($"comparePlaylist P10");
                            return false;
                        }

                        if (newTB.items[i].duration != oldTB.items[i].duration)
                        {
                            AjouteDebugPart($"comparePlaylist P11");
                            return false;
                        }
                        if (newTB.items[i].inPoint != oldTB.items[i].inPoint)
                        {
                            AjouteDebugPart($"comparePlaylist P12");
                            return false;
                        }
                        if (newTB.items[i].outPoint != oldTB.items[i].outPoint)
                        {
                            AjouteDebugPart($"comparePlaylist P13");
                            return false;
                        }
                        if (newTB.items[i].cond != oldTB.items[i].cond)
                        {
                            AjouteDebugPart($"comparePlaylist P14");
                            return false;
                        }
                        if (newTB.items[i].comment != oldTB.items[i].comment)
                        {
                            AjouteDebugPart($"comparePlaylist P15");
                            return false;
                        }
                        if (newTB.items[i].title != oldTB.items[i].title)
                        {
                            AjouteDebugPart($"comparePlaylist P16");
                            return false;
                        }
                        if (newTB.items[i].Flag != oldTB.items[i].Flag)
                        {
                            AjouteDebugPart($"comparePlaylist P17");
                            return false;
                        }

                        if (newTB.items[i].par1 != oldTB.items[i].par1)
                        {
                            AjouteDebugPart($"comparePlaylist P18");
                            return false;
                        }

                        if (newTB.items[i].par2 != oldTB.items[i].par2)
                        {
                            AjouteDebugPart($"comparePlaylist P19");
                            return false;
                        }

                    }

                }
            }
            catch
            {
                // A null item or any other exception inside the loops lands here and reports the
                // schedules as different.
                AjouteDebugPart($"comparePlaylist catch error!");
                AjouteDebugPart($"comparePlaylist P14");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Same as comparePlayLists but for one group block. cycle is not compared here, so
        /// changing only that value does not trigger a save.
        /// </summary>
        public bool compareGroups(BraraLinGroupA newSP, BraraLinGroupA oldSP)
        {
            try
            {

                if (newSP == null && oldSP != null)
                {
                    return false;
                }
                if (newSP != null && oldSP == null)
                {
                    return false;
                }
                if (newSP == null && oldSP == null)
                {
                    return true;
                }
                if (newSP.tB == null || oldSP.tB == null)
                {
                    return false;
                }
                if (newSP.tB.items == null || oldSP.tB.items == null)
                {
                    return false;
                }

                if (newSP.tB.items.Count != oldSP.tB.items.Count)
                {
                    return false;
                }

                // Items are matched by index, so reordering the members of a group counts as a
                // change and causes a save.
                for (int i = 0; i < newSP.tB.items.Count; i++)
                {

                    if (newSP.tB.items[i].name != oldSP.tB.items[i].name)
                    {
                        return false;
                    }

                    if (newSP.tB.items[i].cond != oldSP.tB.items[i].cond)
                    {
                        return false;
                    }

                    if (newSP.tB.items[i].duration != oldSP.tB.items[i].duration)
                    {
                        return false;
                    }

                    if (newSP.tB.items[i].inPoint != oldSP.tB.items[i].inPoint)
                    {
                        return false;
                    }

                    if (newSP.tB.items[i].outPoint != oldSP.tB.items[i].outPoint)
                    {
                        return false;
                    }

                    if (newSP.tB.items[i].title != oldSP.tB.items[i].title)
                    {
                        return false;
                    }

                    if (newSP.tB.items[i].Flag != oldSP.tB.items[i].Flag)
                    {
                        return false;
                    }

                    if (newSP.tB.items[i].comment != oldSP.tB.items[i].comment)
                    {
                        return false;
                    }

                    if (newSP.tB.items[i].par1 != oldSP.tB.items[i].par1)
                    {
                        return false;
                    }


                    if (newSP.tB.items[i].par2 != oldSP.tB.items[i].par2)
                    {
                        return false;
                    }

                }

            }
            catch
            {
                // An exception counts as a difference, which makes the caller save the new group.
                return false;
            }
            return true;
        }
        /// <summary>
        /// Copies each dated schedule of the seven days starting yesterday to a file named after
        /// its weekday. The window covers seven consecutive days, so each weekday name is written
        /// at most once per call; days without a dated file leave their weekday file alone.
        /// </summary>
        public void traiteDays(CTVSlideDir TVSlideDir)
        {
            string destS, nameS;
            DateTime d1 = DateTime.Now;
            TimeSpan ts = new TimeSpan(1, 0, 0, 0);
            d1 = d1.Subtract(ts);


            for (int i1 = 0; i1 < 7; i1++)
            {
                int year = d1.Year - 2000;
                // The dated name is dd-MM-yy.xml under schedules: two-digit day and month, and the
                // year minus 2000 padded to two digits.
                destS = TVSlideDir.getDir(0) + "\\schedules\\" + d1.Day.ToString("D2") + "-" + d1.Month.ToString("D2") + "-" + year.ToString("D2") + ".xml";
                AjouteDebugPart($"test if exists {destS}");
                if (TVT.isFileExist(destS))
                {
                    string day13 = "";
                    // Weekday names come from the DayOfWeek number rather than a culture, so they
                    // are English whatever the system language: 0 is Sunday through 6 Saturday.
                    int ww = (int)(d1.DayOfWeek);
                    if (ww == 0) day13 = "Sunday";
                    if (ww == 1) day13 = "Monday";
                    if (ww == 2) day13 = "Tuesday";
                    if (ww == 3) day13 = "Wednesday";
                    if (ww == 4) day13 = "Thursday";
                    if (ww == 5) day13 = "Friday";
                    if (ww == 6) day13 = "Saturday";

                    nameS = "schedules\\" + day13 + ".xml";

                    String decryptDirOut = null;
                    // nameS is passed by ref as the relative target schedules\<Weekday>.xml;
                    // decryptDirOut is not used afterwards.
                    copyFileAndroid(destS, ref nameS, ref decryptDirOut, TVSlideDir, 0);
                    AjouteDebugPart($"{destS} exists! copy to {nameS}");

                }
                d1 = d1.AddDays(1);

            }
        }
        /// <summary>
        /// Looks for the off-days file of a schedule level, walking up through sll to parent levels
        /// until one has offDays_&lt;id&gt;.xml under BraraLinDir\misc\Databases\_misc\offDays.
        /// When found it returns the matching TVTCloud path; otherwise it returns the level id as
        /// text, so the result is never empty.
        /// </summary>
        public string bankHoliday(int scheduleLevelId)
        {

            string flg = scheduleLevelId.ToString();
            try
            {
                if (sll != null && sll.Count > 0)
                {
                    int v = scheduleLevelId;
                    int ti = 0;
                    // The loop stops at level 0, at a level missing from sll, or after 20 steps,
                    // which bounds a chain of levels that points back on itself. Example: id 12
                    // with sll[12].level 3 and only offDays_3.xml present returns the path ending
                    // in offDays_3.xml on the second pass.
                    while (v != 0 && ti < 20)
                    {
                        if (sll.ContainsKey(v))
                        {
                            string basesc2 = TVT.BraraLinDir + "\\misc\\Databases\\_misc\\offDays\\offDays_" + v.ToString() + ".xml";
                            if (File.Exists(basesc2))
                            {
                                flg = "TVTCloud:/Medias/misc/Databases/_misc/offDays/offDays_" + v.ToString() + ".xml";
                                return flg;
                            }
                            else
                            {
                                v = sll[v].level;
                            }
                        }
                        else
                        {
                            v = 0;
                        }
                        ti++;
                    }
                }
                else
                {
                    AjouteDebugPart($"bankHoliday sll=null");
                }
            }
            catch (Exception e)
            {
                // Errors are logged, and the id text set at the start is still returned.
                AjouteDebugPart($"bankHoliday error {e.Message}");
            }
            return flg;
        }

        /// <summary>
        /// Rebuilds the playlist.tvt bundle and flag.txt for the export folder described by ls.
        /// Weekday schedules are refreshed first; then schedule files, screen command files and
        /// group files are zipped. When no schedule or command file exists, the bundle is deleted
        /// and flag.txt is left as it is.
        /// </summary>
        public void publishTVSlideLocal1RefaitTVSlideDir(string racineTVSlide, TVTSlideExport ls)
        {

            AjouteDebugPart($"");
            AjouteDebugPart($"");
            AjouteDebugPart($"publishTVSlideLocal1RefaitTVSlideDir pour level {ls.Dir}");

            CTVSlideDir TVSlideDir = new CTVSlideDir(racineTVSlide, ls.Dir, ls.playlistMode);

            int startHour = ls.StartHour;
            int endHour = ls.EndHour;

            List<string> list7 = new List<string>();


            string dest3;
            string nameS;

            string source = "";
            string prefix = "";

            dest3 = TVSlideDir.getDir(0) + "\\playlist.tvt";

            // traiteDays runs before the schedules folder is listed, so any files it copies there
            // are picked up.
            traiteDays(TVSlideDir);
            menageAndroid(TVSlideDir);

            try
            {
                if (System.IO.Directory.Exists(TVSlideDir.getDir(0) + "\\schedules"))
                {
                    // Listing errors are swallowed and simply leave list7 shorter.
                    string[] listeF = System.IO.Directory.GetFiles(TVSlideDir.getDir(0) + "\\schedules", "*.xml");
                    foreach (string file in listeF)
                    {
                        list7.Add(file);
                    }
                }
            }
            catch { }
            AjouteDebugPart($"files.Count={list7.Count}");
            for (int i = 0; i < list7.Count; i++)
            {
                AjouteDebugPart($"files[{i}]={list7[i]}");
            }

            // Each non-empty screen command file is read from BraraLinDir\commands and copied into
            // the folder under its bare file name.
            if (ls.XMLScreenOn != "")
            {
                prefix = TVT.BraraLinDir + "\\commands\\";
                source = prefix + ls.XMLScreenOn;
                nameS = Path.GetFileName(source);
                string decryptDirOut = null;
                copyFileAndroid(source, ref nameS, ref decryptDirOut, TVSlideDir, 0);
                // The existence test uses nameS as copyFileAndroid left it through ref, so the
                // command file is zipped only if a file exists at that name after the copy.
                if (TVT.isFileExist(nameS))
                {
                    list7.Add(nameS);
                }
            }
            if (ls.XMLScreenOff != "")
            {
                prefix = TVT.BraraLinDir + "\\commands\\";
                source = prefix + ls.XMLScreenOff;
                nameS = Path.GetFileName(source);
                string decryptDirOut = null;
                copyFileAndroid(source, ref nameS, ref decryptDirOut, TVSlideDir, 0);
                if (TVT.isFileExist(nameS))
                {
                    list7.Add(nameS);
                }
            }
            if (ls.XMLScreenState != "")
            {
                prefix = TVT.BraraLinDir + "\\commands\\";
                source = prefix + ls.XMLScreenState;
                nameS = Path.GetFileName(source);
                string decryptDirOut = null;
                copyFileAndroid(source, ref nameS, ref decryptDirOut, TVSlideDir, 0);
                if (TVT.isFileExist(nameS))
                {
                    list7.Add(nameS);
                }
            }


            // Groups are added only when at least one schedule or command file exists, so a folder
            // holding only groups gets no bundle.
            if (list7.Count > 0)
            {
                try
                {
                    if (System.IO.Directory.Exists(TVSlideDir.getDir(0) + "\\groups"))
                    {
                        string[] listeG = System.IO.Directory.GetFiles(TVSlideDir.getDir(0) + "\\groups", "*.xml");
                        foreach (string file in listeG)
                        {
                            list7.Add(file);
                        }
                    }
                }
                catch { }

                CompressZipFileWithRacine(dest3, list7, TVSlideDir.getDir(0), true);

                string zipAndroidDate = "";

                try
                {
                    // The emergency date is optional: a missing or unreadable AndroidEmergency.xml
                    // leaves zipAndroidDate empty, and its line is left out of flag.txt.
                    EcranCommandParams heb = new EcranCommandParams();
                    heb = heb.load(TVT.BraraLinLocalDirectory + "\\prive\\dotnet\\QuaviZoScanner\\AndroidEmergency.xml");
                    if (heb != null)
                    {
                        zipAndroidDate = heb.command;
                    }
                }
                catch
                {

                }



                AjouteDebugPart($"sauve flag.txt pour level {TVSlideDir.getDir(0)}");
                nameS = TVSlideDir.getDir(0) + "\\flag.txt";
                CultureInfo myCI = new CultureInfo("fr-FR");
                // flag.txt is a list of key=value lines ending in CRLF. The date uses the fr-FR
                // day/month/year order, while the time uses the current culture's long time
                // format.
                string fMes = System.DateTime.Now.ToString("dd/MM/yyyy", myCI) + " " + System.DateTime.Now.ToLongTimeString() + "\r\n";
                // Hours are whole numbers followed by ":00", e.g. StartHour 8 gives
                // "startHour=8:00".
                fMes = fMes + "startHour=" + startHour.ToString() + ":00\r\n";
                fMes = fMes + "endHour=" + endHour.ToString() + ":00\r\n";
                // Optional keys appear only when their value is set, and playlistMode 0 is left
                // out. ChangeOnlyAfterEndOfCycle, generalSwitchOff and bankHoliday are always
                // written.
                if (ls.find) fMes += "modeWeek=1\r\n";
                fMes = fMes + "ChangeOnlyAfterEndOfCycle=" + ls.ChangeOnlyAfterEndOfCycle.ToString() + "\r\n";


                if (zipAndroidDate != "") fMes = fMes + "AndroidEmergencyZipDate=" + zipAndroidDate + "\r\n";
                if (ls.XMLScreenOn != "") fMes = fMes + "XMLScreenOn=" + Path.GetFileName(ls.XMLScreenOn) + "\r\n";
                if (ls.XMLScreenOff != "") fMes = fMes + "XMLScreenOff=" + Path.GetFileName(ls.XMLScreenOff) + "\r\n";
                if (ls.XMLScreenState != "") fMes = fMes + "XMLScreenState=" + Path.GetFileName(ls.XMLScreenState) + "\r\n";

                if (ls.playlistMode != 0) fMes = fMes + "playlistMode=" + ls.playlistMode.ToString() + "\r\n";
                if (ls.iptv)
                {
                    fMes += "modeIPTV=1\r\n";
                    // bufSX[10] is the media base URL. iptvConf is always
                    // written in IPTV mode, even when empty.
                    fMes = fMes + "iptvDir=" + TVT.tvt.tvto.bufSX[10] + "/IPTV\r\n";
                    if (ls.iptvDir != "")
                    {
                        // The IPTV configuration path is made URL-like: backslashes become slashes
                        // and spaces become %20, so "tv\my list" becomes "tv/my%20list".
                        string zDire = ls.iptvDir;
                        zDire = zDire.Replace('\\', '/');
                        zDire = zDire.Replace(" ", "%20");
                        fMes = fMes + "iptvConf=" + zDire + "\r\n";
                    }
                    else
                        fMes += "iptvConf=\r\n";
                }

                if (ls.SamsungScreenCommand != "") fMes = fMes + "SamsungScreenCommand=" + ls.SamsungScreenCommand + "\r\n";
                // emergencyDatabase is treated as a folder, and masterDB.xml is appended after a
                // backslash.
                if (ls.emergencyDatabase != "") fMes = fMes + "emergencyDatabase=" + ls.emergencyDatabase + "\\masterDB.xml\r\n";
                fMes = fMes + "generalSwitchOff=" + ls.generalSwitchOff.ToString() + "\r\n";

                // bankHoliday never returns an empty string, so this line is always present; it
                // holds either a TVTCloud path or the bare level id.
                string flg = bankHoliday(ls.scheduleLevelId);
                if (flg != "") fMes = fMes + "bankHoliday=" + flg + "\r\n";


                // The text is encoded with Windows code page 1250, so characters outside that code
                // page are not kept as typed.
                tryToWrite(nameS, fMes, Encoding.GetEncoding(1250));
            }
            else
            {
                try
                {
                    // With nothing to bundle, any old playlist.tvt is removed; a failed delete is
                    // ignored.
                    File.Delete(dest3);
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Registers an export folder in lTVTSlideExport once per Dir. A later call for the same
        /// Dir is ignored, so the settings of the first TVTSInfoFile seen win. listeGroups is
        /// stored as the same list object, so entries added to it later are visible through the
        /// export.
        /// </summary>
        static void ajouteATVSliderDirListe(String name,
            List<String> listeGroups, bool find, TVTSInfoFile lsTVSlide)
        {
            bool aa = lTVTSlideExport.Any(cus => cus.Dir == name);
            if (!aa)
            {
                TVTSlideExport v = new TVTSlideExport();
                v.Dir = name;
                v.StartHour = lsTVSlide.startHour;
                v.EndHour = lsTVSlide.endHour;
                v.ChangeOnlyAfterEndOfCycle = lsTVSlide.ChangeOnlyAfterEndOfCycle;
                v.generalSwitchOff = lsTVSlide.generalSwitchOff;
                v.listeGroups = listeGroups;
                v.find = find;
                v.XMLScreenOn = lsTVSlide.XMLScreenOn;
                v.XMLScreenOff = lsTVSlide.XMLScreenOff;
                v.XMLScreenState = lsTVSlide.XMLScreenState;
                v.playlistMode = lsTVSlide.playlistMode;
                v.iptv = lsTVSlide.iptv;
                v.iptvDir = lsTVSlide.iptvDir;
                v.SamsungScreenCommand = lsTVSlide.SamsungScreenCommand;
                v.emergencyDatabase = lsTVSlide.emergencyDatabase;
                v.scheduleLevelId = lsTVSlide.scheduleLevelId;


                lTVTSlideExport.Add(v);
            }
        }
        /// <summary>
        /// Adds one item per image entry, named "name,checksum" or "name,checksum,source", where
        /// the checksum is what computeMD5 returns for the local path. "pic.jpg,src,rest" gives
        /// name "pic.jpg" and source "src". "pic.jpg,,rest" gives an empty source and no third
        /// field. An entry without a comma has no source.
        /// </summary>
        public void ajouteListeImage(List<String> listeImages, CTVSlideDir TVSlideDir,
                    Item sourceI, ref TimeBlock tb)
        {
            if (listeImages.Count > 0)
            {
                string source, destS, name;
                for (int i = 0; i < listeImages.Count; i++)
                {
                    source = "";
                    AjouteDebugPart($"ajouteListeImage[{i}]={listeImages[i]}");

                    if (listeImages[i].Contains(','))
                    {
                        int pp = listeImages[i].IndexOf(',');
                        name = listeImages[i].Substring(0, pp);
                        source = listeImages[i].Substring(pp + 1);
                        pp = source.IndexOf(',');
                        if (pp != -1)
                        {
                            try
                            {
                                if (pp == 0) source = "";
                                else
                                    source = source.Substring(0, pp);
                            }
                            catch
                            {

                            }
                        }
                    }
                    else
                    {
                        name = listeImages[i];
                    }

                    if (name.StartsWith("c:\\braralin\\", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // 11 is the length of "c:\braralin\", so the remaining relative path is
                        // resolved under folder 1 instead of folder 0.
                        string name2 = name.Substring(11);
                        destS = TVSlideDir.getDir(1) + "\\" + name2;
                        destS = computeMD5(destS);
                    }
                    else
                    {
                        destS = TVSlideDir.getDir(0) + "\\" + name;
                        destS = computeMD5(destS);
                    }

                    // An empty result from computeMD5 is sent as "badCRC", so the second field is
                    // never empty.
                    if (destS == "")
                        destS = "badCRC";

                    // The item keeps the name as written in the entry, including any c:\braralin\
                    // prefix, not the resolved path.
                    string file = name + "," + destS;
                    if (source != "")
                        file = file + "," + source;

                    AjouteDebugPart($"ajouteListeImage[{i}] final={file}");

                    ItemA v = new ItemA();
                    if (file.EndsWith("µ"))
                    {
                        // TrimEnd removes every trailing µ, not just one.
                        file = file.TrimEnd('µ');
                    }
                    v.name = file;
                    v.cycle = sourceI.cycle;
                    v.Id = sourceI.Id;
                    v.cond = sourceI.cond;
                    v.par1 = sourceI.par1;
                    v.par2 = sourceI.par2;
                    // A null tb drops the item without a log entry, but sourceI must still be
                    // non-null because its fields were read above.
                    if (tb != null)
                        tb.items.Add(v);
                }
            }
        }
        /// <summary>
        /// Copies a template file into the folder and emits a TVTeDesign¤name¤decryptDir item. Its
        /// design is then published only when the design path lies under TVT.BraraLinDir. A missing
        /// or unreadable template adds nothing.
        /// </summary>
        public void publishTVSlideLocal1Template(string racine, String source, int id,
                CTVSlideDir TVSlideDir, TVTSInfoFile lsTVSlide,
                Item sourceI, ref TimeBlock tb, bool modeTemplate)
        {
            // source is relative to BraraLinDir\Templates and may contain subfolders; only its
            // last segment names the copied file and the item.
            string destDDD = TVT.BraraLinDir + "\\Templates\\" + source;
            if (File.Exists(destDDD))
            {
                TVTTemplateDef json3 = new TVTTemplateDef();
                json3 = json3.load(destDDD, TVT.BraraLinDir);
                if (json3 != null)
                {


                    string name = source;
                    int ppp = source.LastIndexOf('\\');
                    if (ppp != -1)
                    {
                        name = source.Substring(ppp + 1);
                    }
                    string name2 = name;
                    String decryptDirOut = "";
                    // decryptDirOut starts empty here, and whatever copyFileAndroid leaves in it
                    // through ref becomes the third ¤ field.
                    copyFileAndroid(destDDD, ref name2, ref decryptDirOut, TVSlideDir, 0);

                    string file = "TVTeDesign¤" + name + "¤" + decryptDirOut;
                    ItemA v2 = new ItemA();
                    if (file.EndsWith("µ"))
                    {
                        file = file.TrimEnd('µ');
                    }
                    v2.name = file;
                    v2.cycle = sourceI.cycle;
                    v2.Id = sourceI.Id;
                    v2.cond = sourceI.cond;
                    v2.par1 = sourceI.par1;
                    v2.par2 = sourceI.par2;
                    tb.items.Add(v2);


                    // The prefix test is case-sensitive. A design stored outside BraraLinDir is
                    // not published, while the TVTeDesign item added above stays in tb.
                    if (json3.design.StartsWith(TVT.BraraLinDir))
                    {
                        // The +1 drops the separator after the base directory, giving a path
                        // relative to BraraLinDir.
                        destDDD = json3.design.Substring(TVT.BraraLinDir.Length + 1);
                        publishTVSlideLocal1Design(TVT.BraraLinDir, destDDD, 0, TVSlideDir,
                                    lsTVSlide, sourceI, ref tb, false);
                    }

                }
            }

        }
    }
}
