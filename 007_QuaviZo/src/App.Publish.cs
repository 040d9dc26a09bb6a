/*
 * Publishes schedule levels to schedule files and to distribution lists, and converts database
 * items into client elements with client paths. publishHead starts at one level. publishHead1
 * publishes that level through publish and then recurses into its child levels, filling normalized
 * schedule paths in ls, slide descriptors in lsTVSlide and referenced files in tvtsIL. publishHead
 * then expands the groups listed in tvtsIL into their items. publish builds the schedule from week
 * and master schedules, converting one hour block list or falling back to an empty grid, and saves
 * or deletes the files. convertiElement, getFullMediaItemName, getFullName and gereXMLExtension
 * turn item IDs into paths by walking the parent chain in mil; publishHead1 switches the shared
 * ScheduleSettings per sub-level, and the lists passed by ref grow across the whole recursion.
 */
using System;
using System.Windows;
using QuaviZo.sources;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Resources;
using System.Windows.Controls;
using System.Security.Cryptography;

namespace QuaviZo
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Maps a weekday key date to a message: 1 to 6 February 1900 select indexes 330 to 335,
        /// while the 7th, and any other date, leaves num at 0 and selects 329. Example: 3 February
        /// 1900 gives num 3 and getMessage(332). The same dates serve as weekday keys in
        /// getScheduleNameEnglish, where the 1st is Monday.
        /// </summary>
        public string retourneDateDailySchedule(DateTime dt)
        {
            int num = 0;
            if (dt == new DateTime(1900, 2, 1)) num = 1;
            if (dt == new DateTime(1900, 2, 2)) num = 2;
            if (dt == new DateTime(1900, 2, 3)) num = 3;
            if (dt == new DateTime(1900, 2, 4)) num = 4;
            if (dt == new DateTime(1900, 2, 5)) num = 5;
            if (dt == new DateTime(1900, 2, 6)) num = 6;
            if (dt == new DateTime(1900, 2, 7)) num = 0;

            return TVT.getMessage(329 + num);
        }

        /// <summary>
        /// Publishes one level and its descendants through publishHead1, passing scheduleLevel as
        /// subLevel, then expands every group referenced so far in tvtsIL. Any exception is logged
        /// and swallowed, so ls, lsTVSlide and tvtsIL may hold a partial result when it returns.
        /// </summary>
        public void publishHead(DateTime dt, int scheduleLevel, ref string filename, ref List<string> ls, ref List<TVTSInfoFile> lsTVSlide, ref List<TVTSInfoFile> tvtsIL, bool publishPourDiffusion, int addDays, int addWeeks, bool onlyOneLevel, bool pourExport)
        {
            try
            {
                AjouteDebugPart("publishHead scheduleLevel=" + scheduleLevel.ToString());
                publishHead1(dt, scheduleLevel, scheduleLevel, ref filename, ref ls, ref lsTVSlide, ref tvtsIL, publishPourDiffusion, addDays, addWeeks, onlyOneLevel, pourExport);
                int flag = 0;
                try
                {
                    // The level's flags are passed on to convertiElement; a missing level leaves
                    // them at 0 rather than stopping the expansion.
                    flag = sll[scheduleLevel].flags;
                }
                catch { }
                // Bit 512 of bufVX[3] turns the group expansion off entirely; only the schedules
                // are then published.
                if ((TVT.tvt.tvto.bufVX[3] & 512) == 0)
                {
                    if (tvtsIL.Count > 0)
                    {
                        // The walk runs backwards from the count taken before the loop, so entries
                        // at indexes above n1, such as any appended while expanding, are not
                        // visited in this pass.
                        int n1 = tvtsIL.Count - 1;
                        for (int n = n1; n >= 0; --n)
                        {
                            // Only type 2 entries whose id is a key of sgl are expanded; every
                            // other entry stays as it is.
                            if (tvtsIL[n].type == 2 && sgl.ContainsKey(tvtsIL[n].id))
                            {
                                ScheduleGroups sg = sgl[tvtsIL[n].id];
                                if (sg != null)
                                {
                                    // A group not yet marked loaded has its items read before they
                                    // are walked.
                                    if (!sg.loaded)
                                        readAllSEItemOfScheduleGroupPart(sg);

                                    if (sg._seil != null && sg._seil.Count > 0)
                                    {
                                        int order = 0;
                                        for (int i = 0; i < sg._seil.Count; i++)
                                        {
                                            SEItem sei = sg._seil[i];
                                            if (sei != null)
                                            {
                                                // Non-null items are renumbered in list order and
                                                // null entries take no number: three items with a
                                                // null in the middle get orders 0 and 1.
                                                sei.order = order++;
                                                ItemGroup ig = convertiElement(sei, flag, ref tvtsIL);
                                                if (ig != null)
                                                {
                                                    // Each converted item adds its client name, element
                                                    // type and MediaItemID to tvtsIL.
                                                    addToTVTSInfoFile(ref tvtsIL, ig.name, ig.type, sei.MediaItemID);
                                                }
                                            }
                                        }
                                    }
                                }
                                // The group is updated even when it has no items.
                                updateGroup(sg);
                                updateModifsGroupPart(sg, flag);
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                AjouteDebugPart("error in publishHead:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// Returns the first nonzero databaseLevelForEmergency found on the level or on its
        /// ancestors, following sll[level].level upward. Returns 0 when the chain reaches a level
        /// whose parent is 0 without finding one. Example: level 7 with none and parent 3 with 12
        /// gives 12. The chain must end at a parent of 0; a level missing from sll throws, and
        /// findEmergencyDatabase catches that.
        /// </summary>
        public int findEmergencyDatabase1(int level)
        {
            if (sll[level].databaseLevelForEmergency != 0)
                return sll[level].databaseLevelForEmergency;
            else
                if (sll[level].level != 0)
                    return findEmergencyDatabase1(sll[level].level);
                else
                    return 0;
        }

        /// <summary>
        /// Turns the emergency level into a transfer-relative path through getFullName with
        /// forTransfert set. Returns an empty string when no level is found or when any step
        /// throws.
        /// </summary>
        public string findEmergencyDatabase(int level)
        {
            try
            {
                int level1 = findEmergencyDatabase1(level);
                if (level1 != 0)
                {
                    AjouteDebugPart("findEmergencyDatabase found l=" + level1.ToString());
                    // The level found is used as a key into mil, not into sll.
                    string name = getFullName(mil[level1].compteur, true, false);
                    AjouteDebugPart("findEmergencyDatabase found name=" + name);
                    return name;
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebugPart("findEmergencyDatabase level=" + level.ToString() + " exception:" + ex.Message);
                }
            }
            return "";
        }

        /// <summary>
        /// Sets the shared ScheduleSettings start hour and hour count from the level's timeSlot.
        /// publishHead1 calls it for a sub-level before publish and for the main level right after.
        /// A missing level leaves the settings unchanged.
        /// </summary>
        public void metStartHourPourPublish(int level)
        {
            try
            {
                int timeSlot = sll[level].timeSlot;
                if (timeSlot == 0)
                {
                    // A timeSlot of 0 gives the default: a full day starting at 3.
                    ScheduleSettings.startHour = 3;
                    ScheduleSettings.nbHours = 24;
                }
                else
                {
                    // The low 8 bits halved give the start hour, and the value divided by 65536
                    // gives the end hour. Example: 14 + 22 * 65536 gives start 7 and end 22, so 15
                    // hours.
                    ScheduleSettings.startHour = (timeSlot & 255) / 2;
                    int endHour = timeSlot / 65536;
                    // An end at or before the start wraps to the next day: start 22 and end 6
                    // become 22 and 30, so 8 hours; equal start and end give 24.
                    if (endHour <= ScheduleSettings.startHour)
                        endHour += 24;
                    ScheduleSettings.nbHours = endHour - ScheduleSettings.startHour;
                    // Capped so that no window is longer than one day.
                    if (ScheduleSettings.nbHours > 24)
                        ScheduleSettings.nbHours = 24;
                }
            }
            catch { }
        }
        /// <summary>
        /// Publishes subLevel for the date of scheduleLevel and records the result in ls or
        /// lsTVSlide. It then recurses into every level whose parent is subLevel, unless bit 0 of
        /// subLevel's publishMode is set or onlyOneLevel is true. The recursive calls pass
        /// onlyOneLevel as false, so only the top call can limit the walk.
        /// </summary>
        public void publishHead1(DateTime dt, int scheduleLevel, int subLevel, ref string filename, ref List<string> ls, ref List<TVTSInfoFile> lsTVSlide, ref List<TVTSInfoFile> tvtsIL, bool publishPourDiffusion, int addDays, int addWeeks, bool onlyOneLevel, bool pourExport)
        {
            bool publishOk = true;
            DateTime dts = dt;
            if (scheduleLevel != subLevel)
            {
                // Sub-levels are published for a date shifted from dt by addDays and addWeeks.
                dts = getDateScheduleSubLevel(dt, scheduleLevel, subLevel, addDays, addWeeks);
            }

            // destName is built with the c:\braralin prefix that the stored names use, for the
            // duplicate check below.
            string destName = "c:\\braralin\\schedules\\" + getScheduleName(dts, subLevel, sll[subLevel].masterMode);
            if (ls != null)
            {
                if (ls.Contains(destName))
                {
                    // A schedule already present in ls or lsTVSlide is not published again, but
                    // its child levels are still walked.
                    publishOk = false;
                }
            }
            if (lsTVSlide != null && lsTVSlide.Count > 0)
            {
                for (int n = 0; n < lsTVSlide.Count; n++)
                    if (lsTVSlide[n].name == destName)
                    {
                        publishOk = false;
                    }
            }
            if (publishOk)
            {
                if (scheduleLevel != subLevel)
                {
                    // The settings are switched to the sub-level's window for publish and restored
                    // to the main level's window right after; both calls must stay around publish.
                    metStartHourPourPublish(subLevel);
                }
                string schedule2 = "";
                // schedule2 receives the full path of the English-named copy when masterMode is 2,
                // and stays empty otherwise.
                string schedulename = publish(dt, scheduleLevel, subLevel, false, ref tvtsIL, publishPourDiffusion, addDays, addWeeks, ref schedule2);
                if (scheduleLevel != subLevel)
                {
                    metStartHourPourPublish(scheduleLevel);
                }

                if (ls != null)
                {
                    // Paths go to ls for an export, or when bits 1 to 7 of the sub-level's
                    // publishMode are all clear; otherwise the level is published as slides below.
                    if (pourExport || (sll[subLevel].publishMode & 254) == 0)
                    {
                        // Paths are lowercased and the install or local-user directory prefix is
                        // rewritten to c:\braralin. This makes the stored name independent of the
                        // publishing machine and lets Contains detect duplicates. Example:
                        // "D:\Apps\BraraLin\schedules\x.xml", with BraraLinDir "D:\Apps\BraraLin",
                        // becomes "c:\braralin\schedules\x.xml".
                        string n = schedulename;
                        n = n.ToLower();
                        string nr = TVT.BraraLinDir;
                        nr = nr.ToLower();
                        if (n.StartsWith(nr))
                        {
                            n = "c:\\braralin" + n.Substring(nr.Length);
                        }
                        nr = TVT.BraraLinLocalUserDirectory;
                        nr = nr.ToLower();
                        if (n.StartsWith(nr))
                        {
                            n = "c:\\braralin" + n.Substring(nr.Length);
                        }
                        if (!(ls.Contains(n)))
                        {
                            ls.Add(n);
                        }
                        // The English-named copy, when there is one, is normalized the same way
                        // and added as its own entry.
                        if (schedule2 != "")
                        {
                            n = schedule2;
                            n = n.ToLower();
                            nr = TVT.BraraLinDir;
                            nr = nr.ToLower();
                            if (n.StartsWith(nr))
                            {
                                n = "c:\\braralin" + n.Substring(nr.Length);
                            }
                            nr = TVT.BraraLinLocalUserDirectory;
                            nr = nr.ToLower();
                            if (n.StartsWith(nr))
                            {
                                n = "c:\\braralin" + n.Substring(nr.Length);
                            }
                            if (!(ls.Contains(n)))
                            {
                                ls.Add(n);
                            }
                        }
                    }
                }

                // ici on va créer les snax et les mettre dans une liste
                if (lsTVSlide != null && !pourExport)
                {
                    // Uses the same mask as above: any of bits 1 to 7 set means slide publication,
                    // and then nothing goes to ls for this level outside an export.
                    if ((sll[subLevel].publishMode & 254) != 0)
                    {
                        // Slide publication needs a server directory in bufSX[14].
                        // Without one, only a debug message is written and nothing is queued.
                        if (TVT.tvt.tvto.bufSX[14] == "")
                            AjouteDebugPart("you must set a valid server local Directory for TVTSlide publication!");
                        else
                        {
                            string it = schedulename;
                            it = it.ToLower();
                            string itr = TVT.BraraLinDir;
                            itr = itr.ToLower();
                            if (it.StartsWith(itr))
                            {
                                it = "c:\\braralin" + it.Substring(itr.Length);
                            }
                            itr = TVT.BraraLinLocalUserDirectory;
                            itr = itr.ToLower();
                            if (it.StartsWith(itr))
                            {
                                it = "c:\\braralin" + it.Substring(itr.Length);
                            }
                            TVTSInfoFile infoSlide = new TVTSInfoFile();
                            infoSlide.name = it;
                            // s1 is the server directory, with the level's fullName added as a
                            // subfolder when that name is not empty.
                            if (sll[subLevel].fullName == "")
                                infoSlide.s1 = TVT.tvt.tvto.bufSX[14];
                            else
                                infoSlide.s1 = TVT.tvt.tvto.bufSX[14] + "\\" + sll[subLevel].fullName;
                            infoSlide.id = subLevel;
                            // The switch-off flag comes from bit 16384 of the top scheduleLevel's
                            // publishMode, so every sub-level of one publication shares it.
                            if ((sll[scheduleLevel].publishMode & 16384) != 0)
                            {
                                AjouteDebugPart("dest1 " + (sll[scheduleLevel].publishMode & 16384).ToString() + " " + sll[scheduleLevel].publishMode.ToString());
                                infoSlide.generalSwitchOff = 1;
                            }
                            AjouteDebugPart("dest " + it + " generalSwitchOff=" + infoSlide.generalSwitchOff.ToString());
                            infoSlide.ChangeOnlyAfterEndOfCycle = sll[subLevel].ChangeOnlyAfterEndOfCycle;
                            infoSlide.XMLScreenOn = sll[subLevel].XMLScreenOn;
                            infoSlide.XMLScreenOff = sll[subLevel].XMLScreenOff;
                            infoSlide.XMLScreenState = sll[subLevel].XMLScreenState;
                            infoSlide.playlistMode = sll[subLevel].publishMode;
                            infoSlide.iptv = sll[subLevel].iptv;
                            infoSlide.iptvDir = sll[subLevel].iptvDir;
                            // find database for last emergency screensave
                            infoSlide.emergencyDatabase = findEmergencyDatabase(subLevel);
                            infoSlide.scheduleLevelId = subLevel;
                            infoSlide.SamsungScreenCommand = sll[subLevel].SamsungScreenCommand;
                            // Decodes timeSlot the same way as metStartHourPourPublish, but
                            // without the wrap or the cap: 0 gives 3 to 3, and 14 + 22 * 65536
                            // gives 7 to 22.
                            int ts = sll[subLevel].timeSlot;
                            if (ts == 0)
                            {
                                infoSlide.startHour = 3;
                                infoSlide.endHour = 3;
                            }
                            else
                            {
                                infoSlide.startHour = (ts & 255) / 2;
                                infoSlide.endHour = ts / 65536;
                            }
                            // Descriptors are unique by name; a later one with the same name is
                            // dropped.
                            if (lsTVSlide.Count > 0)
                            {
                                bool ok = true;
                                for (int ib = 0; ib < lsTVSlide.Count; ib++)
                                {
                                    if (lsTVSlide[ib].name == infoSlide.name)
                                    {
                                        ok = false;
                                        break;
                                    }

                                }
                                if (ok)
                                {
                                    lsTVSlide.Add(infoSlide);
                                }
                            }
                            else
                            {
                                lsTVSlide.Add(infoSlide);
                            }
                        }
                    }
                }
                // Only the first schedule path published is kept, because later calls find
                // filename already set.
                if (filename == null || filename == "")
                {
                    filename = schedulename;
                }
            }

            // Child levels are those with a positive compteur whose level equals subLevel. Each
            // one is published with the same dt and scheduleLevel, so dates and the slide
            // switch-off stay tied to the top level.
            if (((sll[subLevel].publishMode & 1) == 0) && (!onlyOneLevel))
            {
                foreach (KeyValuePair<int, ScheduleLevels> ssll in sll)
                {
                    ScheduleLevels sl = ssll.Value;
                    if (sl.compteur > 0 && sl.level == subLevel)
                    {
                        publishHead1(dt, scheduleLevel, sl.compteur, ref filename, ref ls, ref lsTVSlide, ref tvtsIL, publishPourDiffusion, addDays, addWeeks, false, pourExport);
                    }
                }
            }
        }

        //==========================================================
        // publish schedule in local client
        //==========================================================
        public string publish(DateTime dt1, int scheduleLevel, int subLevel, bool saveLocal, ref List<TVTSInfoFile> tvtsIL, bool publishPourDiffusion, int addDays, int addWeeks, ref string secondSchedule)
        {
            // Builds one schedule for subLevel and writes it: to scheduleTVTS.xml when saveLocal
            // is set, otherwise under the level's dated name, plus an English-named copy for
            // masterMode 2. The base directory is BraraLinLocalUserDirectory when modeServer is 1
            // and BraraLinDir otherwise. Returns the full path of the main file, and
            // secondSchedule also comes back as a full path when a copy is named.
            AjouteDebugPart("publish scheduleLevel=" + scheduleLevel.ToString());
            int flags = 0;
            try
            {
                // The level's flags default to 0 when it is missing.
                flags = sll[subLevel].flags;
            }
            catch { }
            string destPath = "";
            bool encrypting = false;
            if (sll.ContainsKey(subLevel))
            {
                // Bit 1024 of publishMode sends the schedule through gereEncryptSchedule before it
                // is saved.
                if ((sll[subLevel].publishMode & 1024) != 0) encrypting = true;
            }
            DateTime dt = dt1;
            if (scheduleLevel != subLevel)
            {
                dt = getDateScheduleSubLevel(dt1, scheduleLevel, subLevel, addDays, addWeeks);
            }
            List<Schedule> _schedules = chercheSemainePart(subLevel, dt, 1, sll[subLevel].masterMode);
            List<List<Schedule>> _mschedules = null;
            // Master schedules are only merged in when heritage is 0; otherwise _mschedules stays
            // null for HeadFaitListHB.
            if (sll[subLevel].heritage == 0)
            {
                _mschedules = chercheSemaineMasterPart(subLevel, dt, 1, sll[subLevel].masterMode, addWeeks);
            }
            bool simpleHB = true;
            BraraLinSchedule tts = null;
            List<hourBlockList> hbl = HeadFaitListHB(ref _schedules, ref _mschedules, subLevel, 0, true, publishPourDiffusion);
            // Only a result of exactly one hour block list holding at least one block is
            // converted. An empty, missing or multi-list result leaves simpleHB true, and an empty
            // grid is used instead.
            if (hbl != null && hbl.Count == 1)
            {
                hourBlockList hb = hbl[0];
                if (hb != null)
                    if (hb.hbl.Count > 0)
                    {
                        tts = converti(hb, 0, dt, ref tvtsIL, flags);
                        simpleHB = false;
                    }

            }
            if (simpleHB)
            {
                tts = fabriqueGrilleVide();
            }
            if (tts != null)
            {
                // Start and end groups are referenced by their client path
                // c:\braralin\Groups\<name>.xml and are also added to the distribution list as type
                // 2. A failure while adding is ignored so the schedule is still written.
                if (sll[subLevel].groupeDemarrage != 0)
                {
                    string sst = getFullGroupName(sll[subLevel].groupeDemarrage, 1);
                    tts.myparam.startingGroup = "c:\\braralin\\Groups\\" + sst + ".xml";
                    try
                    {
                        string st = getFullGroupName(sll[subLevel].groupeDemarrage, 1);
                        st = "c:\\braralin\\Groups\\" + st + ".xml";
                        addToTVTSInfoFile(ref tvtsIL, st, 2, sll[subLevel].groupeDemarrage);

                    }
                    catch { }
                }
                if (sll[subLevel].groupeFin != 0)
                {
                    string sst = getFullGroupName(sll[subLevel].groupeFin, 1);
                    tts.myparam.endGroup = "c:\\braralin\\Groups\\" + sst + ".xml";
                    try
                    {
                        string st = getFullGroupName(sll[subLevel].groupeFin, 1);
                        st = "c:\\braralin\\Groups\\" + st + ".xml";
                        addToTVTSInfoFile(ref tvtsIL, st, 2, sll[subLevel].groupeFin);
                    }
                    catch { }
                }
            }
            string name;
            if (TVT.modeServer == 1)
            {
                name = TVT.BraraLinLocalUserDirectory + "\\schedules\\";
            }
            else
            {
                name = TVT.BraraLinDir + "\\schedules\\";
            }
            if (saveLocal)
            {
                name += "scheduleTVTS.xml";
                if (encrypting) gereEncryptSchedule(ref tts);

                tts.save(name);
            }
            else
            {
                string fds = getScheduleName(dt, subLevel, sll[subLevel].masterMode);
                destPath = name;
                name += fds;
                // masterMode 2 adds a second file, named by weekday through
                // getScheduleNameEnglish, in the same directory.
                if (sll[subLevel].masterMode == 2)
                {
                    secondSchedule = getScheduleNameEnglish(dt, subLevel);
                }

                AjouteDebugPart("publish scheduleName=" + name + " dt=" + dt.ToShortDateString());
                // For an empty grid nothing is saved: existing files under both names are deleted,
                // delete errors are ignored, and publishClient is still called with simpleHB true.
                if (simpleHB)
                {
                    try
                    {
                        if (File.Exists(name))
                        {
                            File.Delete(name);
                        }
                        if (File.Exists(destPath + secondSchedule))
                        {
                            File.Delete(destPath + secondSchedule);
                        }
                    }
                    catch { }
                }
                else
                {
                    if (encrypting)
                    {
                        // Encryption happens once, before the first save, so the copy receives the
                        // same encrypted content.
                        gereEncryptSchedule(ref tts);
                    }
                    tts.save(name);
                    if (secondSchedule != "")
                    {
                        tts.save(destPath + secondSchedule);
                    }
                }
                publishClient(tts, simpleHB, fds, secondSchedule);
            }
            // secondSchedule becomes a full path only here, after the save and the delete have
            // both used destPath + secondSchedule.
            if (secondSchedule != "")
            {
                secondSchedule = destPath + secondSchedule;
            }
            return name;
        }
        /// <summary>
        /// Forwards to chercheSemaine unchanged; the other Part wrappers below also forward their
        /// arguments without checks.
        /// </summary>
        public List<Schedule> chercheSemainePart(int scheduleLevel, DateTime startDay, int DayNumber, int mode)
        {
            return chercheSemaine(scheduleLevel, startDay, DayNumber, mode);
        }

        public List<List<Schedule>> chercheSemaineMasterPart(int scheduleLevel, DateTime startDay, int DayNumber, int mode, int addWeeks)
        {
            return chercheSemaineMaster(scheduleLevel, startDay, DayNumber, mode, addWeeks);
        }

        public void readAllSEItemOfScheduleGroupPart(ScheduleGroups sg)
        {
            readAllSEItemOfScheduleGroup(sg);
        }

        //==========================================================
        // find shedule name (with short day date) in english
        //==========================================================
        public string getScheduleNameEnglish(DateTime dt, int scheduleLevel)
        {
            // Example: sd Lobby with 3 February 1900 gives Lobby\Wednesday.xml. Any date other
            // than 1 to 6 February 1900 names Sunday, and an empty sd leaves just the file name.
            string sd = getFullScheduleLevelName(scheduleLevel, "A22");
            string res = "Sunday";
            if (dt == new DateTime(1900, 2, 1)) res = "Monday";
            if (dt == new DateTime(1900, 2, 2)) res = "Tuesday";
            if (dt == new DateTime(1900, 2, 3)) res = "Wednesday";
            if (dt == new DateTime(1900, 2, 4)) res = "Thursday";
            if (dt == new DateTime(1900, 2, 5)) res = "Friday";
            if (dt == new DateTime(1900, 2, 6)) res = "Saturday";
            res += ".xml";
            if (sd != "") res = sd + "\\" + res;
            return res;
        }
        //==========================================================
        // convertit les items dans un groupe de la base de données en un element pour le client
        //==========================================================
        public ItemGroup convertiElement(SEItem sei, int flags, ref List<TVTSInfoFile> tvtsIL)
        {
            // Builds the client element for one group item. Common fields come first. For types 0,
            // 1 and 3 it then adds log and statistics tags in par1, display bits in Flag, and the
            // title and comment. A name specific to the type follows; types 4 and 5 are sent as
            // type 3 with a tagged name.
            ItemGroup elt = new ItemGroup();
            elt.type = sei.typeSEI;
            elt.lwt = 0;
            elt.inPoint = 0;
            elt.outPoint = 0;
            elt.totalDuration = 0;
            // Durations, in points and out points are all stored divided by 40 with integer
            // truncation: 1000 gives 25, and 79 gives 1.
            elt.duration = sei.duration / 40;
            // A condition of 512 characters or more is left out of the element.
            if (sei.condSEI != null && sei.condSEI.Length < 512)
                elt.cond = sei.condSEI;
            elt.Id = sei.ID;


            bool flagaway = false;
            if (sei._uneFois)
            {
                // par1 collects key=value tags separated by ';'. With onlyOnce set and bits 2 and
                // 3 of var4 set, it becomes onlyOnce=1;Log=1;Stat=1.
                elt.par1 = "onlyOnce=1";
            }
            elt.Flag = 0;
            switch (sei.typeSEI)
            {
                case 0:
                case 1:
                case 3:
                    bool res1 = getBitFromValue(mil[sei.ID].var4, 2);
                    if (res1)
                    {
                        if (elt.par1 == "") elt.par1 = "Log=1"; else elt.par1 += ";Log=1";
                    }
                    res1 = getBitFromValue(mil[sei.ID].var4, 3);
                    // Statistics are also forced on for every item when bit 0 of the caller's
                    // flags is set.
                    if (res1 || (flags & 1) == 1)
                    {
                        if (elt.par1 == "") elt.par1 = "Stat=1"; else elt.par1 += ";Stat=1";
                    }
                    // Flag bits: 4, 16 and 32 for the three must-show options, 64 or 128 for logo
                    // mode 1 or 2, 256 or 512 for the clock, 1024 or 2048 for the ticker, 8 for a
                    // custom title, and the playout delay times 4096 above these. Example: logo 1,
                    // clock 2 and delay 3 give 64 + 512 + 12288 = 12864.
                    if (mil[sei.ID]._playoutMustShow)
                        elt.Flag += 4;
                    if (mil[sei.ID]._playoutMustShow1)
                        elt.Flag += 16;
                    if (mil[sei.ID]._playoutMustShow2)
                        elt.Flag += 32;
                    if (mil[sei.ID]._logoOn == 1)
                        elt.Flag += 64;
                    if (mil[sei.ID]._logoOn == 2)
                        elt.Flag += 128;
                    if (mil[sei.ID]._clockOn == 1)
                        elt.Flag += 256;
                    if (mil[sei.ID]._clockOn == 2)
                        elt.Flag += 512;
                    if (mil[sei.ID]._tickerOn == 1)
                        elt.Flag += 1024;
                    if (mil[sei.ID]._tickerOn == 2)
                        elt.Flag += 2048;
                    if (mil[sei.ID]._playoutDelay != 0)
                        elt.Flag += 4096*mil[sei.ID]._playoutDelay;
                    if (mil[sei.ID]._playoutUseCustomTitle)
                    {
                        elt.Flag += 8;
                        elt.title = mil[sei.ID]._playoutCustomTitle;
                        elt.comment = mil[sei.ID]._playoutCustomDescription;
                    }
                    else
                    {
                        elt.title = mil[sei.ID].title;
                        elt.comment = mil[sei.ID].description;
                    }
                    // sei._var5 is added arithmetically, so a bit it shares with the bits set
                    // above carries into the next bit instead of being combined.
                    if (sei._var5 != 0)
                    {
                        elt.Flag += sei._var5;
                    }

                    break;
                default:
                    break;
            }

            string tvp = TVT.BraraLinDir;

            switch (sei.typeSEI)
            {
                case 0:
                    // Designs are referenced by their client path under c:\braralin\designs,
                    // whatever the local directory is.
                    string name = getFullMediaItemName(sei.ID, mil[sei.ID].name, ref flagaway, 0, 0, null);
                    elt.name = "c:\\braralin\\designs\\" + name;
                    break;
                case 1:
                    bool bo3 = true;
                    // A video with an empty name falls back to its title for the file name.
                    string s3 = mil[sei.ID].name;
                    if (s3 == "")
                        s3 = mil[sei.ID].title;

                    name = getFullMediaItemName(sei.ID, s3, ref flagaway, 0, 0, null);
                    // gereXMLExtension may replace an .xml name with a downloaded file or a zip
                    // path; this happens before the directory prefix is added.
                    name = gereXMLExtension(name, sei.ID);

                    // getFullMediaItemName sets flagaway when the item sits under a dirType 2
                    // root; such names keep their own path and get no VideosDir prefix.
                    if (!flagaway)
                        name = TVT.VideosDir + '\\' + name;
                    string tS = TVT.BraraLinDir;
                    // The name is also compared against the http form of an https BraraLinDir, so
                    // either prefix is recognised.
                    if (tS.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                    {
                        tS = tS.Replace("https://", "http://");
                    }
                    if (name.StartsWith(tvp, StringComparison.OrdinalIgnoreCase) || name.StartsWith(tS, StringComparison.OrdinalIgnoreCase))
                    {
                        // The prefix cut uses the length of VideosDir, even when the match was
                        // made against BraraLinDir. With bit 32 of bufVX[3], the path is rebased
                        // onto bufSX[17] instead of c:\braralin\videos.
                        int ld = TVT.VideosDir.Length;
                        if ((TVT.tvt.tvto.bufVX[3] & 32) ==32)
                        {
                            elt.name = TVT.tvt.tvto.bufSX[17] + name.Substring(ld);
                        }
                        else
                        {
                            elt.name = "c:\\braralin\\videos" + name.Substring(ld);
                        }
                    }
                    else
                    {
                        // Names outside the local directories are sent unchanged.
                        elt.name = name;
                    }
                    elt.par2 = mil[sei.ID]._customProp;
                    string subArgs;
                    // In and out points set on the group item (var1 or var2 nonzero) override the
                    // media item's own values. var4 then gives the duration and var3 gives the
                    // total duration.
                    if (sei._var1 != 0 || sei._var2 != 0)
                    {

                        elt.duration = sei._var4 / 40;
                        int _tmp = sei._var1;
                        _tmp /= 40;
                        elt.inPoint = _tmp;
                        _tmp = sei._var2;
                        _tmp /= 40;
                        elt.outPoint = _tmp;
                        _tmp = sei._var3;
                        _tmp /= 40;
                        elt.totalDuration = _tmp;
                    }
                    else
                    {
                        MediaItems mi = (MediaItems)mil[sei.ID];

                        // Otherwise the media item's duration is used, or 750 when it is 0, and
                        // arguments 1, 2 and 3 of paramSEI give the in point, out point and total
                        // duration.
                        elt.duration = mi.duration / 40;
                        if (bo3)
                        {
                            if (elt.duration == 0)
                            {
                                elt.duration = 750;
                            }
                        }
                        // inPoint, outPoint
                        if ((mi.paramSEI != null) && (mi.paramSEI != ""))
                        {
                            subArgs = getArgument(mi.paramSEI, 1);
                            if (subArgs != "")
                            {
                                // int.Parse throws on a non-numeric argument. convertiElement does
                                // not catch it, so the exception goes to the caller, where
                                // publishHead logs it.
                                int val = int.Parse(subArgs);
                                val /= 40;
                                elt.inPoint = val;
                            }
                            subArgs = getArgument(mi.paramSEI, 2);
                            if (subArgs != "")
                            {
                                int val = int.Parse(subArgs);
                                val /= 40;
                                elt.outPoint = val;
                            }
                            subArgs = getArgument(mi.paramSEI, 3);
                            if (subArgs != "")
                            {
                                int val = int.Parse(subArgs);
                                val /= 40;
                                elt.totalDuration = val;
                            }
                        }
                    }

                    break;
                case 3:
                    name = getFullMediaItemName(sei.ID, mil[sei.ID].name, ref flagaway, 0, 0, null);
                    // The name is split at its last dot. The extension decides the XML command
                    // case and is not kept in elt.name.
                    int i = name.LastIndexOf(".");
                    string ext = name.Substring(i + 1);
                    name = name.Substring(0, i);
                    if (sei._condSEI != null && sei._condSEI != "")
                    {
                        // The checks run in order and the first match wins. The three multizone
                        // start names share one transform, and the Aircast case also fills the
                        // title and comment. The result follows the name after a ¤ separator, as
                        // in name¤condition; with no match, the raw condition is appended.
                        string sod = sei._condSEI;
                        if (stringContains(name, "Overlay\\MultiZone Start"))
                        {
                            sod = transformeMZStartCondSEI(sei._condSEI, ref tvtsIL);
                        }
                        else
                            if (stringContains(name, "MZ Background Start"))
                        {
                            sod = transformeMZStartCondSEI(sei._condSEI, ref tvtsIL);
                        }
                        else
                            if (stringContains(name, "MultiZone Start"))
                        {
                            sod = transformeMZStartCondSEI(sei._condSEI, ref tvtsIL);
                        }
                        else
                            if (stringContains(name, "Videos\\Aircast\\Aircast coming soon"))
                        {
                            sod = transformeXMLCommandAircastComingSoon(sei._condSEI, ref elt.title, ref elt.comment);
                        }
                        else
                            if (string.Compare("xml", ext, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            sod = transformeXMLCommandCondSEI(sei._condSEI, ref tvtsIL);
                        }
                        elt.name = name + "¤" + sod;
                    }
                    else
                    {
                        elt.name = name;
                    }
                    break;
                case 4:
                    // Templates are sent as type 3 with the QuaviZoPage tag and the client
                    // template path.
                    elt.type = 3;
                    name = getFullMediaItemName(sei.ID, mil[sei.ID].name, ref flagaway, 0, 0, null);
                    elt.name = "QuaviZoPage¤c:\\braralin\\Templates\\" + name;
                    break;
                case 5:
                    // Databases are sent as type 3 tagged TVTDatabase. When the database file
                    // names a preview design, its ID and client design path are appended, as in
                    // TVTDatabase¤base¤42¤c:\braralin\designs\d. A failure while reading is
                    // logged, and the element keeps the shorter name.
                    elt.type = 3;
                    name = getFullMediaItemName(sei.ID, mil[sei.ID].name, ref flagaway, 0, 0, null);
                    elt.name = "TVTDatabase¤" + name;
                    try
                    {
                        // pour remettre un design une fois la rotation fini
                        string name1 = getFullName(mil[sei.ID].compteur, true, false);
                        // The file is read from the transfer-relative path that getFullName
                        // returns; an empty result skips the design lookup.
                        string doc = loadFile(name1, 0, false, 1);
                        if (doc != "")
                        {
                            myXML lireMx = new myXML();
                            lireMx = lireMx.loadMyXMLFromString(doc);
                            if (lireMx != null)
                            {
                                if (lireMx.previewDesignID != 0)
                                {
                                    string name2 = getFullMediaItemName(lireMx.previewDesignID, mil[lireMx.previewDesignID].name, ref flagaway, 0, 0, null);
                                    name2 = "c:\\braralin\\designs\\" + name2;
                                    elt.name = elt.name + "¤" + lireMx.previewDesignID.ToString() + "¤" + name2;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message != null) AjouteDebugPart("convertiElement Database error for " + name + " error=" + ex.Message.ToString());
                    }
                    break;
                default:
                    break;
            }
            return elt;
        }

        /*
         * get a bit from the value (0,1)
         */
        public bool getBitFromValue(int val, int numByte)
        {
            // numByte is a bit index counted from 0, not a byte. Example: val 12 with index 2
            // tests mask 4 and gives true; with index 0 it gives false.
            int i = 1 << numByte;
            if ((val & i) != 0)
                return true;
            else
                return false;

        }

        /*
         * return the value filled with the bit (0,1)
         */
        public int setValueFromBit(int val, int numByte, bool bit)
        {
            // Clears and then sets the bit at index numByte, leaving the other bits alone.
            // Examples: val 5, index 2, false gives 1; val 1, index 2, true gives 5; setting a bit
            // that is already set keeps 5.
            int i = 1 << numByte;
            //enlever le bit d'avant
            if ((val & i) != 0)
            {
                val -= i;
            }
            //mettre le nouveau
            if (bit)
            {
                val += i;
            }
            return val;
        }

        //==========================================================
        // very quick, must be really quick
        //==========================================================
        public string getFullMediaItemName(int id, string name, ref bool dirType2, int currentCount = 0, int maxLevel = 0, List<int> ids = null)
        {
            // Builds an item's path by prepending the names of its parents from mil, one level per
            // recursive call, until the parent is a root (level 0). The root's own name is added
            // only when its dirType is 2, which also sets dirType2. Example: item c under b under
            // root a gives b\c, or a\b\c with dirType2 true when a has dirType 2.
            if (name == null)
                name = "";
            try
            {
                // ids, when given, receives id and is printed in the debug messages.
                if (ids != null) ids.Add(id);
                if (!mil.ContainsKey(id))
                {
                    if (ids != null)
                    {
                        AjouteDebugPart("!!! getFullMediaItemName id not found " + string.Join<int>(",", ids) + " name=" + name);
                    }
                    else
                    {
                        AjouteDebugPart("!!! getFullMediaItemName id=" + id.ToString() + " not found name=" + name);
                    }
                    return "";
                }
                int id1 = mil[id].level;
                // An item that is its own parent would recurse without end, so it ends the walk
                // with an empty string.
                if (id1 == id)
                {
                    if (ids != null)
                    {
                        AjouteDebugPart("!!! getFullMediaItemName gros problème pour id " + string.Join<int>(",", ids) + " name=" + name);
                    }
                    else
                    {
                        AjouteDebugPart("!!! getFullMediaItemName gros problème pour id=" + id.ToString() + " name=" + name);
                    }
                    return "";
                }
                // The item itself is a root: its name is returned unchanged, and dirType2 is set
                // when its dirType is 2.
                if (id1 == 0)
                {
                    if (mil[id].dirType == 2)
                    {
                        dirType2 = true;
                    }
                    return name;
                }
                if (mil[id1].level == 0)
                {
                    if (mil[id1].dirType == 2)
                    {
                        dirType2 = true;
                        name = mil[id1].name + '\\' + name;
                    }
                    return name;
                }
                // An empty name becomes the parent's name without a leading separator.
                if (name != "") name = mil[id1].name + '\\' + name;
                else name = mil[id1].name;

                currentCount++;
                // A maxLevel of 0 means no depth limit; otherwise, more than maxLevel steps up
                // return an empty string.
                if (maxLevel > 0)
                {
                    if (currentCount > maxLevel)
                    {
                        if (ids != null)
                        {
                            AjouteDebugPart("!!! getFullMediaItemName too many level " + string.Join<int>(",", ids) + " name=" + name);
                        }
                        else
                        {
                            AjouteDebugPart("!!! getFullMediaItemName too many level pour id=" + id.ToString() + " name=" + name);
                        }
                        return "";
                    }
                }
                return getFullMediaItemName(id1, name, ref dirType2, currentCount, maxLevel);
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                    AjouteDebugPart("getFullMediaItemName error for id=" + id.ToString() + " name=" + name + " " + ex.Message.ToString());
            }

            // Any exception is logged and ends in an empty string, the same result as a missing or
            // self-parented ID.
            return "";
        }

        /*
         * gere la redirection si awesomium
         */
        public string gereXMLExtension(string name, int id)
        {
            // For an .xml name, returns the file of the first ytFiles entry whose _diffusion is 2,
            // or whose _diffusion is 1 with _status 2. For a name of type IDSPP whose item is
            // marked _mustRePublish, returns a zip path in a temp folder named from the file and
            // its extension: dir\f.e becomes dir\temp\f_e\myPPt.zip. In every other case, and on
            // any exception, the name comes back unchanged.
            try
            {
                string ext = System.IO.Path.GetExtension(name);
                if (string.Compare(ext, ".xml", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    TVTAwesomiumParams xmlVideo = getTVTAwesomiumParamsPart(id);
                    if (xmlVideo != null)
                    {
                        if (xmlVideo.ytFiles != null && xmlVideo.ytFiles.Count > 0)
                        {
                            for (int n1 = 0; n1 < xmlVideo.ytFiles.Count; n1++)
                            {
                                if ((xmlVideo.ytFiles[n1]._status == 2 && xmlVideo.ytFiles[n1]._diffusion == 1) || xmlVideo.ytFiles[n1]._diffusion == 2)
                                {
                                    return xmlVideo.ytFiles[n1]._filename;
                                }
                            }
                        }
                    }
                }
                int vstype = trouveType(name, null);
                if (vstype == (int)MyMedias.IDSPP)
                {
                    if (mil[id]._mustRePublish) // re publi
                    {
                        string dest = "";
                        string n = name;
                        ext = "";
                        int cpt = name.LastIndexOf('\\');
                        if (cpt != -1)
                        {
                            dest = name.Substring(0, cpt);
                            n = name.Substring(cpt + 1);
                        }
                        // A name without a directory gives a relative temp\ path. A name without a
                        // dot leaves ext empty, so f gives temp\f_\myPPt.zip.
                        cpt = n.LastIndexOf('.');
                        if (cpt != -1)
                        {
                            ext = n.Substring(cpt + 1);
                            n = n.Substring(0, cpt);
                        }
                        if (dest != "")
                            dest = dest + "\\temp\\" + n + "_" + ext + "\\myPPt.zip";
                        else
                            dest = "temp\\" + n + "_" + ext + "\\myPPt.zip";

                        return dest;
                    }
                }
            }
            catch
            {
            }
            return name;
        }

        public TVTAwesomiumParams getTVTAwesomiumParamsPart(int ID)
        {
            return getTVTAwesomiumParams(ID);
        }
        //==========================================================
        // calcul du chemin d'accès a partir du compteur
        //==========================================================
        public string getFullName(int id, bool forTransfert = false, bool onlyDirectory = false)
        {
            // Returns the path of item id: its name under its parent folders, then a prefix chosen
            // by type. With forTransfert the prefix is relative, as in commands\Overlay\Start.xml;
            // otherwise the path is rooted at BraraLinDir, or at VideosDir for videos. A missing
            // ID or an empty path gives an empty string; an exception is logged and the path built
            // so far is returned.
            string name = "";
            try
            {
                if (!mil.ContainsKey(id))
                {
                    return "";
                }
                string s1 = "";
                // Roots (level 0) start from an empty name, so the path comes back empty and so
                // does this method, unless onlyDirectory is set.
                if (mil[id].level != 0)
                {
                    s1 = mil[id].name;
                }
                if (onlyDirectory)
                {
                    if (s1 == null || s1 == "")
                    {
                        // With onlyDirectory, a placeholder file name makes GetDirectoryName
                        // return the item's own folder. For a root, toto gives an empty folder;
                        // after the prefix and TrimEnd, that yields just designs for type 0 with
                        // forTransfert.
                        s1 = "toto"; // pour avoir le repertoire
                    }
                }

                bool dirtype2 = false;
                name = getFullMediaItemName(id, s1, ref dirtype2);
                if (name == "") return "";

                if (onlyDirectory)
                {
                    // Only dirType 0 items are cut down to their directory; other items keep the
                    // full path.
                    if (mil[id].dirType == 0)
                    {
                        if (name != null && name != "")
                        {
                            name = System.IO.Path.GetDirectoryName(name);
                        }
                    }
                    if (name == null) name = "";
                }

                switch (mil[id].type)
                {
                    case 0:
                        if (!forTransfert)
                            name = TVT.BraraLinDir + "\\designs\\" + name;
                        else
                            name = "designs\\" + name;
                        break;
                    case 1:
                        // Videos get no prefix when forTransfert is set or when the path is under
                        // a dirType 2 root.
                        if (!forTransfert && !dirtype2) name = TVT.VideosDir + '\\' + name;
                        break;
                    case 3:
                        if (!forTransfert)
                            name = TVT.BraraLinDir + "\\commands\\" + name;
                        else
                            name = "commands\\" + name;
                        break;
                    case 4:
                        if (!forTransfert)
                            name = TVT.BraraLinDir + "\\Templates\\" + name;
                        else
                            name = "Templates\\" + name;
                        break;
                    case 5:
                        if (!forTransfert)
                            name = TVT.BraraLinDir + "\\misc\\Databases\\" + name;
                        else
                            name = "misc\\Databases\\" + name;
                        break;
                    case 6:
                        if (!forTransfert)
                            name = TVT.BraraLinDir + "\\TVTSTemplate\\" + name;
                        else
                            name = "TVTSTemplate\\" + name;
                        break;
                    default:
                        break;
                }
                // Trailing separators are removed, so an empty name after designs\ gives designs.
                name = name.TrimEnd('\\');
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                    AjouteDebugPart("getFullName error:" + ex.Message.ToString());
            }
            return name;
        }

        public string loadFilePart(string name, int type, bool interactif, int encodingMode)
        {
            return loadFile(name, type, interactif, encodingMode);
        }

        public int getNumberOfArgument(string instance)
        {
            // Counts comma-separated fields without looking at their content: a,b,c gives 3, a,
            // gives 2 and a single field gives 1; null or empty gives 0.
            if (instance == null || instance == "")
                return 0;
            int count = 0;
            foreach (char ch in instance)
            {
                if (ch == ',')
                    count++;
            }
            return count + 1;
        }

        public string getSubArgument(string source, int num, int max)
        {
            if (source == null || source == "")
                return "";
            // Returns field num, counted from 0, of a comma-separated list of max fields. The last
            // field, num max-1, takes the rest of the string, commas included. Example with a,b,c
            // and max 3: num 1 gives b and num 2 gives c. An empty field, a missing field, or a
            // field before the last with no comma after it gives an empty string.
            int pos = 0;
            int len = source.Length;
            for (int n = 0; n < num; n++)
            {
                pos = source.IndexOf(',', pos);
                // pos >= len - 1 catches a comma in the last position, which leaves no character
                // for the field.
                if (pos == -1 || pos >= len - 1)
                    return "";
                pos++;
            }
            if (source[pos] == ',')
                return "";
            if (num == max - 1)
                return source.Substring(pos);
            int next = source.IndexOf(',', pos);
            if (next == -1)
                return "";
            return source.Substring(pos, next - pos);
        }
    }
}
