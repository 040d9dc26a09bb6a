using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// App members that the callers use and no other piece holds: the day engine of the publication (the weeks of a
    /// level and of its masters cut into hour blocks), the changes of the groups, messages and dashboards in the
    /// database, the entries of the slots, the EveryWhere list and the multi-language texts.
    /// </summary>
    public partial class App
    {
        // ---------------------------------------------------------------- publication: days and hour blocks

        /// <summary>
        /// The weeks of the master levels of scheduleLevel (its parents, nearest first, up to the root), each read as
        /// chercheSemaine reads the level itself, addWeeks weeks later.
        /// </summary>
        public List<List<Schedule>> chercheSemaineMaster(int scheduleLevel, DateTime startDay, int DayNumber, int mode, int addWeeks)
        {
            List<List<Schedule>> l = new List<List<Schedule>>();
            if (sll == null || !sll.ContainsKey(scheduleLevel)) return l;
            DateTime dt = mode == 0 ? startDay.AddDays(7 * addWeeks) : startDay;
            int id = sll[scheduleLevel].level;
            for (int n = 0; id != 0 && sll.ContainsKey(id) && n < 1000; n++)
            {
                l.Add(chercheSemaine(id, dt, DayNumber, sll[id].masterMode));
                if (sll[id].heritage != 0) break;
                id = sll[id].level;
            }
            return l;
        }

        /// <summary>
        /// Cuts schedule s into its hour blocks (s.hB): its slots in start order, each from its start to its end;
        /// a slot is numbered baseNum + its rank (tempId). With cut, a slot that runs past the next one's start ends there.
        /// </summary>
        public void faitListHB(Schedule s, int baseNum, bool cut)
        {
            if (s == null) return;
            s.hB = new hourBlockList();
            List<SElement> sel = s.sel.OrderBy(se => se._StartTime).ToList();
            for (int i = 0; i < sel.Count; i++)
            {
                SElement se = sel[i];
                se.tempId = baseNum + i;
                DateTime end = se._EndTime;
                if (cut && i + 1 < sel.Count && sel[i + 1]._StartTime < end) end = sel[i + 1]._StartTime;
                if (end <= se._StartTime) continue;
                s.hB.hbl.Add(new hourBlock { _start = se._StartTime, _end = end, _se = se });
            }
        }

        /// <summary>
        /// The hour blocks of each day of schedules: the day's own blocks, and where merge is set and masters are
        /// given, the masters' blocks of the same day filling the times the day leaves empty (nearest master first).
        /// </summary>
        public List<hourBlockList> HeadFaitListHB(ref List<Schedule> schedules, ref List<List<Schedule>> masters, int scheduleLevel, int baseNum, bool merge, bool pourDiffusion)
        {
            List<hourBlockList> res = new List<hourBlockList>();
            if (schedules == null) return res;
            for (int d = 0; d < schedules.Count; d++)
            {
                Schedule s = schedules[d];
                faitListHB(s, baseNum, true);
                List<hourBlock> blocks = new List<hourBlock>(s.hB.hbl);
                if (merge && masters != null)
                {
                    for (int m = 0; m < masters.Count; m++)
                    {
                        List<Schedule> ml = masters[m];
                        Schedule ms = getSID(ref ml, d);
                        if (ms == null) continue;
                        faitListHB(ms, baseNum + (m + 1) * 100, true);
                        foreach (hourBlock hb in ms.hB.hbl) blocks.AddRange(libre(blocks, hb));
                        blocks.Sort((a, b) => a._start.CompareTo(b._start));
                    }
                }
                s.hB.hbl = blocks;
                res.Add(s.hB);
            }
            return res;
        }

        /// <summary>The parts of block hb that none of blocks covers.</summary>
        private static List<hourBlock> libre(List<hourBlock> blocks, hourBlock hb)
        {
            List<hourBlock> parts = new List<hourBlock> { new hourBlock { _start = hb._start, _end = hb._end, _se = hb._se } };
            foreach (hourBlock b in blocks)
            {
                List<hourBlock> next = new List<hourBlock>();
                foreach (hourBlock p in parts)
                {
                    if (b._end <= p._start || b._start >= p._end) { next.Add(p); continue; }
                    if (b._start > p._start) next.Add(new hourBlock { _start = p._start, _end = b._start, _se = p._se });
                    if (b._end < p._end) next.Add(new hourBlock { _start = b._end, _end = p._end, _se = p._se });
                }
                parts = next;
            }
            return parts;
        }

        /// <summary>The schedule published when a day has no block: no item.</summary>
        public BraraLinSchedule fabriqueGrilleVide()
        {
            return new BraraLinSchedule();
        }

        /// <summary>Creates an empty schedule for schedule level level in the database; null when it fails.</summary>
        public Schedule creeSchedule(int level)
        {
            if (TVT.tvtEVW == null) return null;
            Schedule s = new Schedule();
            s.SLevel = level;
            s.SName = sll != null && sll.ContainsKey(level) ? sll[level].name : "";
            SqlConnection c = new SqlConnection(TVT.tvtEVW.myConnectionString);
            try
            {
                c.Open();
                TVT.tvtEVW.creeScheduleSQL(ref c, ref s, user);
                return s;
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("creeSchedule error: " + e.Message);
                return null;
            }
            finally { c.Close(); }
        }

        /// <summary>Publishes the files of a publication (the list the schedules and groups were converted into).</summary>
        public void publishTVSlide(List<TVTSInfoFile> lsTVSlide)
        {
            if (lsTVSlide == null || lsTVSlide.Count == 0) return;
            publishTVSlideLocal(lsTVSlide);
        }

        // ---------------------------------------------------------------- publication: files and entries of a screen

        /// <summary>
        /// Copies source into the screen's folder (fileName relative to it, or a full path), unless the same file (same
        /// size and date) is there already; fileName becomes the copied path. outDir gets its folder. True when the
        /// file is in place.
        /// </summary>
        public bool copyFileAndroid(string source, ref string fileName, ref string outDir, CTVSlideDir TVSlideDir, int mode)
        {
            string dest = Path.IsPathRooted(fileName) ? fileName : TVSlideDir.getDir(0) + "\\" + fileName;
            fileName = dest;
            outDir = Path.GetDirectoryName(dest);
            try
            {
                if (!File.Exists(source)) { AjouteDebugPart("copyFileAndroid missing " + source); return false; }
                FileInfo fs = new FileInfo(source), fd = new FileInfo(dest);
                if (fd.Exists && fd.Length == fs.Length && fd.LastWriteTimeUtc == fs.LastWriteTimeUtc) return true;
                TVT.creeTousDirectory(dest);
                File.Copy(source, dest, true);
                File.SetLastWriteTimeUtc(dest, fs.LastWriteTimeUtc);
                return true;
            }
            catch (Exception e)
            {
                AjouteDebugPart("copyFileAndroid error " + source + ": " + e.Message);
                return false;
            }
        }

        /// <summary>Tidies the screen's publication folder before it is listed: removes the folders left empty.</summary>
        public void menageAndroid(CTVSlideDir TVSlideDir)
        {
            string root = TVSlideDir.getDir(1);
            if (!Directory.Exists(root)) return;
            foreach (string d in Directory.GetDirectories(root, "*", SearchOption.AllDirectories).OrderByDescending(d => d.Length))
            {
                try { if (!Directory.EnumerateFileSystemEntries(d).Any()) Directory.Delete(d); }
                catch (Exception e) { AjouteDebugPart("menageAndroid " + d + ": " + e.Message); }
            }
        }

        /// <summary>An entry of tb playing name with the cycle, id, condition and parameters of the schedule's entry sourceI.</summary>
        private void ajouteItem(ref TimeBlock tb, Item sourceI, string name, int duration, int inPoint, int outPoint, int flag, string title, string comment)
        {
            if (tb == null) return;
            ItemA a = new ItemA { name = name, duration = duration, inPoint = inPoint, outPoint = outPoint, Flag = flag, title = title ?? "", comment = comment ?? "" };
            if (sourceI != null)
            {
                a.cycle = sourceI.cycle;
                a.Id = sourceI.Id;
                a.cond = sourceI.cond;
                a.par1 = sourceI.par1;
                a.par2 = sourceI.par2;
            }
            tb.items.Add(a);
        }

        /// <summary>Copies a video (name under the videos folder) to the screen's media folder and plays it in tb.</summary>
        public void publishTVSlideLocal1Video(string name, int duration, int inPoint, int outPoint, int totalDuration, string title, string comment, int flag, CTVSlideDir TVSlideDir, Item sourceI, ref TimeBlock tb, int playlistMode)
        {
            if (stringStartWith(name, @"c:\braralin\videos\")) name = name.Substring(@"c:\braralin\videos\".Length);
            string fileName = TVSlideDir.getDir(1) + "\\videos\\" + name;
            string outDir = null;
            copyFileAndroid(TVT.VideosDir + "\\" + name, ref fileName, ref outDir, TVSlideDir, 0);
            ajouteItem(ref tb, sourceI, @"c:\braralin\videos\" + name, duration, inPoint, outPoint, flag, title, comment);
        }

        /// <summary>Copies a PDF (its full path) to the screen's media folder and shows it in tb.</summary>
        public void publishTVSLidePDF(string name, CTVSlideDir TVSlideDir, Item sourceI, ref TimeBlock tb)
        {
            string rel = stringStartWith(name, TVT.VideosDir + "\\") ? name.Substring(TVT.VideosDir.Length + 1) : Path.GetFileName(name);
            string fileName = TVSlideDir.getDir(1) + "\\videos\\" + rel;
            string outDir = null;
            copyFileAndroid(name, ref fileName, ref outDir, TVSlideDir, 0);
            ajouteItem(ref tb, sourceI, @"c:\braralin\videos\" + rel, 0, 0, 0, 0, "", "");
        }

        /// <summary>A presentation (name under the videos folder) is shown as the pictures of its slides (getPPTVignettes).</summary>
        public void publishTVSLidePPT(string name, int id, CTVSlideDir TVSlideDir, Item sourceI, ref TimeBlock tb)
        {
            List<string> pictures = getPPTVignettes(TVT.VideosDir + "\\" + name);
            if (pictures == null || pictures.Count == 0) { publishTVSlideLocal1Video(name, 0, 0, 0, 0, "", "", 0, TVSlideDir, sourceI, ref tb, 0); return; }
            foreach (string p in pictures)
            {
                string fileName = TVSlideDir.getDir(1) + "\\videos\\" + Path.GetFileName(p);
                string outDir = null;
                copyFileAndroid(p, ref fileName, ref outDir, TVSlideDir, 0);
            }
            ajouteListeImage(pictures.Select(p => @"c:\braralin\videos\" + Path.GetFileName(p)).ToList(), TVSlideDir, sourceI, ref tb);
        }

        /// <summary>The pictures of a presentation's slides: the images of the folder that bears its name beside it, in name order.</summary>
        public List<string> getPPTVignettes(string name)
        {
            string dir = Path.Combine(Path.GetDirectoryName(name) ?? "", Path.GetFileNameWithoutExtension(name));
            if (!Directory.Exists(dir)) return new List<string>();
            return Directory.GetFiles(dir).Where(f => new[] { ".jpg", ".jpeg", ".png", ".bmp" }.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Publishes a design (name relative to dir, e.g. designs\a.xml): the design and the files it uses
        /// (getListeFichiersUtilisesParUnDesignLocal) are copied to the screen, and tb plays it; template marks a page template.
        /// </summary>
        public void publishTVSlideLocal1Design(string dir, string name, int id, CTVSlideDir TVSlideDir, TVTSInfoFile lsTVSlide, Item sourceI, ref TimeBlock tb, bool template)
        {
            string source = Path.IsPathRooted(name) ? name : dir + "\\" + name;
            string rel = stringStartWith(source, TVT.BraraLinDir + "\\") ? source.Substring(TVT.BraraLinDir.Length + 1) : Path.GetFileName(source);
            string fileName = TVSlideDir.getDir(1) + "\\" + rel;
            string outDir = null;
            copyFileAndroid(source, ref fileName, ref outDir, TVSlideDir, 0);
            List<TVTSInfoFile> used = getListeFichiersUtilisesParUnDesignLocal(source, 0, 0, false);
            if (used != null)
                foreach (TVTSInfoFile f in used)
                {
                    if (!stringStartWith(f.name, TVT.BraraLinDir + "\\")) continue;
                    string fn = TVSlideDir.getDir(1) + "\\" + f.name.Substring(TVT.BraraLinDir.Length + 1);
                    string od = null;
                    copyFileAndroid(f.name, ref fn, ref od, TVSlideDir, 0);
                }
            ajouteItem(ref tb, sourceI, @"c:\braralin\" + rel, 0, 0, 0, template ? 1 : 0, "", "");
        }

        // ---------------------------------------------------------------- files, pictures and small look-ups

        /// <summary>Deletes file name (relative to the folder of mode, as loadFile reads it).</summary>
        public void deleteFileF(string name, int mode)
        {
            string fn = Path.IsPathRooted(name) ? name : racine(mode) + "\\" + name;
            try { if (File.Exists(fn)) File.Delete(fn); }
            catch (Exception e) { TVT.AjouteDebug("deleteFileF " + fn + " error: " + e.Message); }
        }

        /// <summary>Deletes the files matching pattern in folder dir (relative to the folder of mode).</summary>
        public void deleteFileW(string dir, int mode, string pattern)
        {
            string d = Path.IsPathRooted(dir) ? dir : racine(mode) + "\\" + dir;
            if (!Directory.Exists(d)) return;
            foreach (string f in Directory.GetFiles(d, pattern))
            {
                try { File.Delete(f); }
                catch (Exception e) { TVT.AjouteDebug("deleteFileW " + f + " error: " + e.Message); }
            }
        }

        /// <summary>The picture of file name, or, with no name, the thumbnail of media item id; null when there is none.</summary>
        public System.Windows.Media.ImageSource GetBitmap(string name, int id, int mode)
        {
            if (string.IsNullOrEmpty(name))
            {
                if (mil == null || !mil.ContainsKey(id)) return null;
                name = getVideoThumbnailName(getFullName(id));
            }
            return string.IsNullOrEmpty(name) || !TVT.isFileExist(name) ? null : getBitmapImage(name);
        }

        /// <summary>The recurrence of a job on one line (getJobRecurenceText without its line breaks).</summary>
        public string getJobRecurenceTextOneLine(ScheduledJobs job)
        {
            return getJobRecurenceText(job).Replace("\r", "").Replace("\n", " ").Trim();
        }

        /// <summary>Whether a media item of type type named name already stands in folder level.</summary>
        public bool chercheSiNomExisteDeja(int level, int type, string name)
        {
            return mil != null && mil.Values.Any(m => m.level == level && m.type == type && string.Equals(m.name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Renames a player's schedule level.</summary>
        public void PlayerPCRename(ScheduleLevels sl, string name)
        {
            if (sl == null || name == null || name.Trim() == "") return;
            sl.name = name.Trim();
            ScheduleLevelsUpdate(sl);
        }

        public bool isFileExist(string name)
        {
            return TVT.isFileExist(name);
        }

        // ---------------------------------------------------------------- media items

        /// <summary>
        /// Deletes media item id (a folder with what it holds) from the database and the list, when the user may change it
        /// and, unless force, no schedule uses it (verifieSiMediasUtilise); silent asks no confirmation ("Delete " name, message 113).
        /// </summary>
        public bool MediaItemsDelete(int id, bool force, int mode, bool silent)
        {
            if (mil == null || !mil.ContainsKey(id) || TVT.tvtEVW == null) return false;
            if (autoriseMediaElement(id)) return false;
            if (!force && verifieSiMediasUtilise(id)) return false;
            if (!silent && mode == 0 && TVTMessageBox(TVT.getMessage(113) + mil[id].name + " ?", "QuaviZo", System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes) return false;
            if (!TVT.tvtEVW.MediaItemsDelete(id, mil[id].dirType != 0 ? 1 : 0, user, "QuaviZo")) return false;
            foreach (int k in mil.Keys.Where(k => mil[k].level == id).ToList()) mil.Remove(k);
            mil.Remove(id);
            metReadyToTestAFalse();
            return true;
        }

        /// <summary>Whether a schedule element uses one of the media items ids (no message: the caller asks).</summary>
        public bool testeSiMediaItemUtilise(List<int> ids)
        {
            if (TVT.tvtEVW == null || ids == null) return false;
            foreach (int id in ids)
            {
                int n = scalarSQL("SELECT COUNT(*) FROM ScheduleElementItems WHERE MediaItemID=@MediaItemID;", "@MediaItemID", id);
                if (n > 0) return true;
            }
            return false;
        }

        /// <summary>Renames media item id (its name, or with mode 1 its title) and saves it.</summary>
        public void renameMediaItems(int id, int mode, string name)
        {
            if (mil == null || !mil.ContainsKey(id) || !autoriseMediaItems(mil[id], true)) return;
            if (mode == 1) mil[id].title = name; else mil[id].name = name;
            updateModifsMediaItems(mil[id], true, false);
        }

        /// <summary>Sets the encoding state of media item id and saves it.</summary>
        public void updateMediaItemsEncoded(int id, int encoded)
        {
            if (mil == null || !mil.ContainsKey(id)) return;
            mil[id].encoded = encoded;
            updateModifsMediaItems(mil[id], true, false);
        }

        /// <summary>Writes the settings of a web / stream media item (its .xml file) after its edit window.</summary>
        public void saveTVTAwesomiumParams(TVTAwesomiumParams gp, int id)
        {
            if (gp == null || mil == null || !mil.ContainsKey(id)) return;
            saveFile(getFullName(id), 0, gp.saveMyXMLToString(), 1);
        }

        // ---------------------------------------------------------------- IPTV configuration

        /// <summary>Reads the IPTV configuration of a dashboard (the file its Param2 names, else config.xml).</summary>
        public void loadIPTVConfig(TVTDashboard d)
        {
            currentIPTVConfig = d != null && d.Param2 != "" ? d.Param2 : "config.xml";
            reloadIPTVConfig();
        }

        /// <summary>Reads the current IPTV configuration (IPTV\currentIPTVConfig) and keeps a copy to see its changes.</summary>
        public void reloadIPTVConfig()
        {
            string s = loadFile("IPTV\\" + (currentIPTVConfig == "" ? "config.xml" : currentIPTVConfig), 0, true, 1);
            if (s != "") config = new IPTVConfig().loadFromString(s);
            if (config == null) config = new IPTVConfig();
            oldConfig = config.copy();
        }

        /// <summary>
        /// Saves the IPTV configuration: with onlyIfChanged only when it differs from the copy read, with ask when the
        /// user agrees (message 1617); silent logs a failure instead of showing it.
        /// </summary>
        public void saveIPTVConfig(bool onlyIfChanged, bool ask, bool silent)
        {
            if (config == null) return;
            string s = xmlSerial.saveToString(config);
            if (onlyIfChanged && oldConfig != null && s == xmlSerial.saveToString(oldConfig)) return;
            if (ask && TVTMessageBox(TVT.getMessage(1617), "QuaviZo", System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes) return;
            try
            {
                saveFile("IPTV\\" + (currentIPTVConfig == "" ? "config.xml" : currentIPTVConfig), 0, s, 1);
                oldConfig = config.copy();
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("saveIPTVConfig error: " + e.Message);
                if (!silent) TVTMessageBox(e.Message);
            }
        }

        // ---------------------------------------------------------------- search presets

        private const int nbPresetsRecherche = 5;

        /// <summary>Reads the names of the search presets (prive\searchPresets.xml), five, unnamed when none is saved.</summary>
        public void initPresetRecherche()
        {
            RechercheElementInfoPresetList = xmlSerial.loadFromString<List<RechercheElementInfoPreset>>(loadFile("prive\\searchPresets.xml", 1, false, 1)) ?? new List<RechercheElementInfoPreset>();
            while (RechercheElementInfoPresetList.Count < nbPresetsRecherche) RechercheElementInfoPresetList.Add(new RechercheElementInfoPreset());
        }

        /// <summary>Saves the criteria of search preset num, and the presets' names.</summary>
        public void savePresetRecherche(int num, List<RechercheElementInfo> criteria)
        {
            saveFile("prive\\searchPreset" + num + ".xml", 1, xmlSerial.saveToString(criteria ?? new List<RechercheElementInfo>()), 1);
            if (RechercheElementInfoPresetList != null) saveFile("prive\\searchPresets.xml", 1, xmlSerial.saveToString(RechercheElementInfoPresetList), 1);
        }

        /// <summary>The criteria of search preset num (an empty list when it was never saved).</summary>
        public List<RechercheElementInfo> loadPresetRecherche(int num)
        {
            return xmlSerial.loadFromString<List<RechercheElementInfo>>(loadFile("prive\\searchPreset" + num + ".xml", 1, false, 1)) ?? new List<RechercheElementInfo>();
        }

        // ---------------------------------------------------------------- slot entries

        /// <summary>Saves an entry of a slot changed by its properties window, and marks its schedule changed.</summary>
        public void updateSEFromSEItem(SEItem sei)
        {
            if (sei == null || TVT.tvtEVW == null) return;
            TVT.tvtEVW.updateSEItemSQL(ref sei, user);
            SElement se = TVT.tvtEVW.getSElementSQL(sei.SEID);
            if (se != null) TVT.tvtEVW.updateScheduleLastModifiedSQL(se.ScheduleID, DateTime.Now);
            metReadyToTestAFalse();
        }

        /// <summary>False once something changed since the publication was last checked.</summary>
        public bool readyToTest;

        /// <summary>A publication is to be checked again before it is sent.</summary>
        public void metReadyToTestAFalse()
        {
            readyToTest = false;
        }

        // ---------------------------------------------------------------- groups (playlists)

        /// <summary>Reads the entries of group sg (ScheduleGroupItems, in order) once.</summary>
        public void readAllSEItemOfScheduleGroup(ScheduleGroups sg)
        {
            if (sg == null || sg.loaded || TVT.tvtEVW == null) return;
            sg._seil = new List<SEItem>();
            try
            {
                using (SqlConnection c = new SqlConnection(TVT.tvtEVW.myConnectionString))
                using (SqlCommand cmd = new SqlCommand("SELECT * FROM ScheduleGroupItems WHERE SGID=@SGID ORDER BY [order];", c))
                {
                    cmd.Parameters.Add("@SGID", SqlDbType.Int).Value = sg.compteur;
                    c.Open();
                    using (SqlDataReader r = cmd.ExecuteReader())
                        while (r.Read()) sg._seil.Add(TVT.tvtEVW.readSEItemSQL(r));
                }
                sg._seilo = new List<SEItem>(sg._seil);
                sg.loaded = true;
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("readAllSEItemOfScheduleGroup error: " + e.Message);
            }
        }

        /// <summary>Saves group sg (its name, settings and, its entries unless flags bit 1 says only the group) in the database.</summary>
        public void updateModifsGroup(ScheduleGroups sg, int flags)
        {
            if (sg == null || TVT.tvtEVW == null) return;
            execSQL("UPDATE ScheduleGroups SET name=@name, title=@title, level=@level, dirType=@dirType, duration=@duration, condSEI=@condSEI, statsConfig=@statsConfig, paramSEI=@paramSEI, lastModified=@lastModified WHERE compteur=@compteur;",
                "@name", sg._name, "@title", sg.title, "@level", sg.level, "@dirType", sg.dirType, "@duration", sg.duration, "@condSEI", sg.condSEI,
                "@statsConfig", sg.statsConfig, "@paramSEI", sg.paramSEI, "@lastModified", DateTime.Now, "@compteur", sg.compteur);
            if ((flags & 1) != 0 || !sg.loaded) return;
            execSQL("DELETE FROM ScheduleGroupItems WHERE SGID=@SGID;", "@SGID", sg.compteur);
            for (int i = 0; i < sg._seil.Count; i++)
            {
                SEItem e = sg._seil[i];
                e.order = i;
                execSQL("INSERT INTO ScheduleGroupItems (SGID, MediaItemID, typeSEI, [order], startTime, duration, condSEI, paramSEI) VALUES (@SGID, @MediaItemID, @typeSEI, @order, @startTime, @duration, @condSEI, @paramSEI);",
                    "@SGID", sg.compteur, "@MediaItemID", e.MediaItemID, "@typeSEI", e.typeSEI, "@order", e.order, "@startTime", e.startTime, "@duration", e._duration, "@condSEI", e._condSEI, "@paramSEI", e._paramSEI);
            }
            sg._seilo = new List<SEItem>(sg._seil);
        }

        /// <summary>Puts group sg in the groups' list and shows it changed.</summary>
        public void updateModifsScheduleGroups(ScheduleGroups sg)
        {
            if (sg == null || sgl == null) return;
            sgl[sg.compteur] = sg;
            metReadyToTestAFalse();
        }

        /// <summary>Creates a group or folder (dirType 1) under level; null when the database refuses it.</summary>
        public ScheduleGroups creeScheduleGroup(string name, int level, int dirType, string company)
        {
            int id = scalarSQL("INSERT INTO ScheduleGroups (name, title, level, dirType, company_ID, lastModified) VALUES (@name, @name, @level, @dirType, @company, @lastModified); SELECT CAST(SCOPE_IDENTITY() AS int);",
                "@name", name, "@level", level, "@dirType", dirType, "@company", company, "@lastModified", DateTime.Now);
            if (id == 0) return null;
            ScheduleGroups sg = new ScheduleGroups();
            sg.compteur = id;
            sg._name = name;
            sg.title = name;
            sg.level = level;
            sg.dirType = dirType;
            sg.loaded = true;
            if (sgl != null) sgl[id] = sg;
            return sg;
        }

        /// <summary>Adds a group (dirType 0) or folder (1) named name under parent; its key, 0 when refused.</summary>
        public int ScheduleGroupsAddSubLevel(int parent, int dirType, string name, bool select)
        {
            if (sgl != null && sgl.ContainsKey(parent) && !autoriseScheduleGroups(1, sgl[parent])) return 0;
            ScheduleGroups sg = creeScheduleGroup(name, parent, dirType, TVT.selectedCompaniesLevel);
            if (sg == null) return 0;
            if (select) selectedScheduleGroups = sg.compteur;
            return sg.compteur;
        }

        public void ScheduleGroupsRename(int id, string name)
        {
            if (sgl == null || !sgl.ContainsKey(id) || !autoriseScheduleGroups(1, sgl[id])) return;
            sgl[id].name = name;
            updateModifsGroup(sgl[id], 1);
        }

        /// <summary>Deletes group id and what lies under it; unless force, the user confirms ("Delete " name, message 113) and the rights are checked.</summary>
        public void ScheduleGroupsDelete(int id, bool force, bool silent)
        {
            if (sgl == null || !sgl.ContainsKey(id)) return;
            if (!force && !autoriseScheduleGroups(2, sgl[id])) return;
            if (!force && !silent && TVTMessageBox(TVT.getMessage(113) + sgl[id].name + " ?", "QuaviZo", System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes) return;
            foreach (int k in sgl.Keys.Where(k => sgl[k].level == id).ToList()) ScheduleGroupsDelete(k, true, true);
            execSQL("DELETE FROM ScheduleGroupItems WHERE SGID=@id; DELETE FROM ScheduleGroups WHERE compteur=@id;", "@id", id);
            sgl.Remove(id);
            if (selectedScheduleGroups == id) selectedScheduleGroups = 0;
        }

        /// <summary>Shows the changed group again in the group windows that are open (playlist manager, group settings).</summary>
        public void updateScheduleGroup(bool properties)
        {
            if (wDashPlaylistManager != null) wDashPlaylistManager.updateScheduleGroup(properties);
            if (wscheduleGroupParameters != null) wscheduleGroupParameters.updateScheduleGroup(properties);
        }

        /// <summary>A group file (a full path, or a name under the groups folder); null when it is not there or does not read.</summary>
        public BraraLinGroup chargeBraraLinGroup(string name)
        {
            string fn = Path.IsPathRooted(name) ? name : TVT.BraraLinDir + "\\groups\\" + name;
            return TVT.isFileExist(fn) ? new BraraLinGroup().load(fn) : null;
        }

        /// <summary>Saves a player's schedule level (its settings, playerPCParams) in the database.</summary>
        public void updatePlayerPC(ScheduleLevels sl)
        {
            ScheduleLevelsUpdate(sl);
        }

        // ---------------------------------------------------------------- messages and dashboards (applications)

        /// <summary>The first message whose folder is level (0 when none).</summary>
        public int chercheMMessagesID(int level)
        {
            return tvmpl == null ? 0 : tvmpl.Values.Where(m => m.level == level).Select(m => m.compteur).FirstOrDefault();
        }

        /// <summary>The first dashboard whose folder is level (0 when none).</summary>
        public int chercheApplicationsID(int level)
        {
            return tvapl == null ? 0 : tvapl.Values.Where(d => d.level == level).Select(d => d.compteur).FirstOrDefault();
        }

        public int MMessagesAddSubLevel(int parent, int dirType, string name, bool select)
        {
            if (tvmpl != null && tvmpl.ContainsKey(parent) && !autoriseMMessages(1, tvmpl[parent])) return 0;
            int id = scalarSQL("INSERT INTO TELREVEXMessages (name, level, dirType) VALUES (@name, @level, @dirType); SELECT CAST(SCOPE_IDENTITY() AS int);",
                "@name", name, "@level", parent, "@dirType", dirType);
            if (id == 0) return 0;
            if (tvmpl != null) tvmpl[id] = new TELREVEXMessage { compteur = id, name = name, level = parent, dirType = dirType };
            if (select) selectedMMessage = id;
            return id;
        }

        public void MMessagesRename(int id, string name)
        {
            if (tvmpl == null || !tvmpl.ContainsKey(id) || !autoriseMMessages(1, tvmpl[id])) return;
            execSQL("UPDATE TELREVEXMessages SET name=@name WHERE compteur=@id;", "@name", name, "@id", id);
            tvmpl[id].name = name;
        }

        public void MMessagesDelete(int id, bool force)
        {
            if (tvmpl == null || !tvmpl.ContainsKey(id) || (!force && !autoriseMMessages(2, tvmpl[id]))) return;
            foreach (int k in tvmpl.Keys.Where(k => tvmpl[k].level == id).ToList()) MMessagesDelete(k, true);
            execSQL("DELETE FROM TELREVEXMessages WHERE compteur=@id;", "@id", id);
            tvmpl.Remove(id);
            if (selectedMMessage == id) selectedMMessage = 0;
        }

        /// <summary>No message is selected any more.</summary>
        public void MMessageItemClear()
        {
            selectedMMessage = 0;
        }

        public int ApplicationsAddSubLevel(int parent, int dirType, string name, bool select)
        {
            if (tvapl != null && tvapl.ContainsKey(parent) && !autoriseApplications(1, tvapl[parent])) return 0;
            int id = scalarSQL("INSERT INTO TELREVEXDashboards (name, level, dirType) VALUES (@name, @level, @dirType); SELECT CAST(SCOPE_IDENTITY() AS int);",
                "@name", name, "@level", parent, "@dirType", dirType);
            if (id == 0) return 0;
            if (tvapl != null) tvapl[id] = new TELREVEXDashboard { compteur = id, name = name, level = parent, dirType = dirType };
            if (select) selectedApplication = id;
            return id;
        }

        public void ApplicationsRename(int id, string name)
        {
            if (tvapl == null || !tvapl.ContainsKey(id) || !autoriseApplications(1, tvapl[id])) return;
            execSQL("UPDATE TELREVEXDashboards SET name=@name WHERE compteur=@id;", "@name", name, "@id", id);
            tvapl[id].name = name;
        }

        public void ApplicationsDelete(int id, bool force)
        {
            if (tvapl == null || !tvapl.ContainsKey(id) || (!force && !autoriseApplications(2, tvapl[id]))) return;
            foreach (int k in tvapl.Keys.Where(k => tvapl[k].level == id).ToList()) ApplicationsDelete(k, true);
            execSQL("DELETE FROM TELREVEXDashboards WHERE compteur=@id;", "@id", id);
            tvapl.Remove(id);
            if (selectedApplication == id) selectedApplication = 0;
        }

        /// <summary>Saves a dashboard's name, parameters (Param2) and tiles (ldi, as XML in items).</summary>
        public void ApplicationsSave(TELREVEXDashboard d)
        {
            execSQL("UPDATE TELREVEXDashboards SET name=@name, Param2=@Param2, items=@items WHERE compteur=@id;",
                "@name", d.name, "@Param2", d.Param2, "@items", xmlSerial.saveToString(d.ldi), "@id", d.compteur);
        }

        /// <summary>Reads the messages (TVT.tvt.list_tvmpl) and the dashboards with their tiles (tvapl) from the database.</summary>
        public void chargeApplicationsMessages()
        {
            TVT.tvt.list_tvmpl = new List<TELREVEXMessage>();
            tvapl = new Dictionary<int, TELREVEXDashboard>();
            readSQL("SELECT compteur, name, level, dirType FROM TELREVEXMessages;", r => TVT.tvt.list_tvmpl.Add(new TELREVEXMessage
                { compteur = Convert.ToInt32(r[0]), name = Convert.ToString(r[1]), level = Convert.ToInt32(r[2]), dirType = Convert.ToInt32(r[3]) }));
            readSQL("SELECT compteur, name, level, dirType, Param2, items FROM TELREVEXDashboards;", r => tvapl[Convert.ToInt32(r[0])] = new TELREVEXDashboard
                { compteur = Convert.ToInt32(r[0]), name = Convert.ToString(r[1]), level = Convert.ToInt32(r[2]), dirType = Convert.ToInt32(r[3]), Param2 = Convert.ToString(r[4]),
                  ldi = (Convert.ToString(r[5]) == "" ? null : xmlSerial.loadFromString<List<TELREVEXDashboardItem>>(Convert.ToString(r[5]))) ?? new List<TELREVEXDashboardItem>() });
        }

        // ---------------------------------------------------------------- EveryWhere, options, notifications

        /// <summary>
        /// Brings the EveryWhere players up to date: connects when not connected, makes the schedule levels of the players
        /// known (listeComputers) and shows them again in the EveryWhere window when it is open.
        /// </summary>
        public void updateListEveryWhere(bool silent)
        {
            if (connectedEVW == 0) connectToEveryWhere();
            if (connectedEVW == 0 || listeComputers == null) return;
            creeScheduleLevelsFromComputers();
            if (weveryWhereWindow != null) weveryWhereWindow.UpdateListe();
        }

        /// <summary>Tells the EveryWhere server (and so the other clients) that the database changed: what is the change.</summary>
        public void notifyBDDChange(string what)
        {
            if (oserviceEVW == null || connectedEVW == 0) return;
            try { oserviceEVW.genericMethod(31, user, 0, what, ""); }
            catch (Exception e) { TVT.AjouteDebug("notifyBDDChange error: " + e.Message); }
        }

        /// <summary>
        /// Saves the options: this station's (QuaviZoOptions.xml) and the company's (TVT.tvt.tvto) in its mainOptions row,
        /// through the server in client-server mode.
        /// </summary>
        public void sauveOptions()
        {
            saveConfig();
            if (TVT.modeServer == 1) sessionCommand(1, TVT.zipString(xmlSerial.saveToString(TVT.tvt.tvto)));
            else if (TVT.tvtEVW != null && !TVT.tvtEVW.saveOptionsSQL(TVT.myCompanyID, TVT.tvt.tvto)) TVT.AjouteDebug("sauveOptions error: " + TVT.tvtEVW.error);
        }

        /// <summary>
        /// The session of the options' company from the server (client-server mode): its users, options row and lists; null
        /// when the server does not give it.
        /// </summary>
        public TVTSession loadSessionFromServer()
        {
            BraraLinService.BraraLinResponseByte tr = sessionCommand(2, null);
            return tr.error == null && tr.res != null ? TVTSession.fromZip(TVT, tr.res) : null;
        }

        /// <summary>
        /// Command session of the server for the company of the options (s1, its password s2), as command 63 for files:
        /// v1 2 reads the session (res, its zipped XML), v1 1 writes the options row res holds (TVTBufOptions, zipped XML).
        /// </summary>
        private BraraLinService.BraraLinResponseByte sessionCommand(int v1, byte[] res)
        {
            BraraLinService.BraraLinResponseByte t = new BraraLinService.BraraLinResponseByte();
            initBraraLinResponseByte(ref t);
            t.v1 = v1;
            t.s1 = myTVTOptions.serverCompany;
            t.s2 = myTVTOptions.serverPassword;
            t.res = res;
            BraraLinService.BraraLinResponseByte tr = generic(BraraLinService.BraraLinMsgType.session, t);
            if (tr.error != null) TVT.AjouteDebug("session " + v1 + ": " + tr.error);
            return tr;
        }

        // ---------------------------------------------------------------- multi-language texts

        // A multi-language text holds one part per language, each "[[n]]" followed by its text (n = myTVTOptions.langue);
        // a text without any part is the default language's.
        private const string mlMark = "[[";

        private static Dictionary<int, string> mlParts(string s)
        {
            Dictionary<int, string> d = new Dictionary<int, string>();
            if (string.IsNullOrEmpty(s)) return d;
            if (!s.StartsWith(mlMark)) { d[0] = s; return d; }
            foreach (string p in s.Split(new[] { mlMark }, StringSplitOptions.RemoveEmptyEntries))
            {
                int e = p.IndexOf("]]");
                if (e > 0 && int.TryParse(p.Substring(0, e), out int n)) d[n] = p.Substring(e + 2);
            }
            return d;
        }

        private static string mlJoin(Dictionary<int, string> d)
        {
            return string.Concat(d.OrderBy(k => k.Key).Select(k => mlMark + k.Key + "]]" + k.Value));
        }

        /// <summary>The text of the current language in a multi-language text (the default language's when it has none).</summary>
        public string setStringMultiLangue(string s)
        {
            Dictionary<int, string> d = mlParts(s);
            int l = myTVTOptions != null ? myTVTOptions.langue : 0;
            return d.ContainsKey(l) ? d[l] : getStringDefaultLangue(s);
        }

        /// <summary>Multi-language text s with the current language's part set to text.</summary>
        public string getStringMultiLangue(string s, string text)
        {
            Dictionary<int, string> d = mlParts(s);
            d[myTVTOptions != null ? myTVTOptions.langue : 0] = text ?? "";
            return mlJoin(d);
        }

        /// <summary>The default language's text of a multi-language text ("" when it has none).</summary>
        public string getStringDefaultLangue(string s)
        {
            Dictionary<int, string> d = mlParts(s);
            return d.ContainsKey(0) ? d[0] : d.Values.FirstOrDefault() ?? "";
        }

        // ---------------------------------------------------------------- database helpers

        private SqlCommand commande(SqlConnection c, string sql, object[] p)
        {
            SqlCommand cmd = new SqlCommand(sql, c);
            for (int i = 0; i + 1 < p.Length; i += 2) cmd.Parameters.AddWithValue((string)p[i], p[i + 1] ?? DBNull.Value);
            return cmd;
        }

        private void execSQL(string sql, params object[] p)
        {
            if (TVT.tvtEVW == null) return;
            try
            {
                using (SqlConnection c = new SqlConnection(TVT.tvtEVW.myConnectionString))
                using (SqlCommand cmd = commande(c, sql, p)) { c.Open(); cmd.ExecuteNonQuery(); }
            }
            catch (Exception e) { TVT.AjouteDebug("execSQL error: " + e.Message); }
        }

        private void readSQL(string sql, Action<SqlDataReader> row)
        {
            if (TVT.tvtEVW == null) return;
            try
            {
                using (SqlConnection c = new SqlConnection(TVT.tvtEVW.myConnectionString))
                using (SqlCommand cmd = new SqlCommand(sql, c)) { c.Open(); using (SqlDataReader r = cmd.ExecuteReader()) while (r.Read()) row(r); }
            }
            catch (Exception e) { TVT.AjouteDebug("readSQL error: " + e.Message); }
        }

        private int scalarSQL(string sql, params object[] p)
        {
            if (TVT.tvtEVW == null) return 0;
            try
            {
                using (SqlConnection c = new SqlConnection(TVT.tvtEVW.myConnectionString))
                using (SqlCommand cmd = commande(c, sql, p)) { c.Open(); return Convert.ToInt32(cmd.ExecuteScalar()); }
            }
            catch (Exception e) { TVT.AjouteDebug("scalarSQL error: " + e.Message); return 0; }
        }
    }
}
