using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// App members the App pieces call and no piece held: the creation of media items and their folders, the publication
    /// helpers (slot links, conditions, fonts, pictures of a design), the server copies, the information sheets, the
    /// checks and path changes of the designs, the Besat logs, and the creation of the SQL Server databases.
    /// </summary>
    public partial class App
    {
        // ---------------------------------------------------------------- media items

        /// <summary>
        /// Creates a media item (dirType 0), folder (1) or outside folder (2) named name, titled title, under level, in
        /// the database, and returns it (null when the database refuses it); the caller puts it in mil. sourceFile is
        /// the file it is made from, kept as its real name; updateListe shows the lists changed.
        /// </summary>
        public MediaItems createMediaItems(int level, int type, int dirType, string company, string title, string name, int duration, bool updateListe, string sourceFile = "")
        {
            MediaItems mi = new MediaItems();
            mi.level = level;
            mi.type = type;
            mi.dirType = dirType;
            mi.title = title ?? "";
            mi.name = name ?? "";
            mi.duration = duration;
            mi.created = mi.lastModified = DateTime.Now;
            if (!string.IsNullOrEmpty(sourceFile)) mi.realName = Path.GetFileName(sourceFile);
            if (level != 0 && mil != null && mil.ContainsKey(level)) mi.masterLevel = mil[level].masterLevel;
            mi.faitArgument();
            mi.compteur = scalarSQL("INSERT INTO MediaItems ([name],[title],[level],[masterLevel],[dirType],[type],[duration],[paramSEI],[created],[lastModified]) VALUES (@name,@title,@level,@masterLevel,@dirType,@type,@duration,@paramSEI,@created,@lastModified); SELECT CAST(SCOPE_IDENTITY() AS int);",
                "@name", mi.name, "@title", mi.title, "@level", level, "@masterLevel", mi.masterLevel, "@dirType", dirType, "@type", type, "@duration", duration, "@paramSEI", mi.paramSEI, "@created", mi.created, "@lastModified", mi.lastModified);
            if (mi.compteur == 0)
            {
                TVT.AjouteDebug("createMediaItems " + name + " under " + level + " (" + company + ") refused");
                return null;
            }
            if (updateListe) metReadyToTestAFalse();
            return mi;
        }

        /// <summary>Creates the folder of media folder id on disk (designs, videos ... by its type).</summary>
        public void creeDirectoryMediaItems(int id, int type)
        {
            string dir = getFullName(id, false, false);
            if (dir == "") return;
            if (TVT.modeServer == 1)
            {
                creeDirectories(getFullName(id, true, false));
                return;
            }
            try
            {
                Directory.CreateDirectory(dir);
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("creeDirectoryMediaItems " + dir + " (type " + type + ") error: " + e.Message);
            }
        }

        /// <summary>Adds a root folder of videos kept outside (dirType 2): its name shown, the path it stands for.</summary>
        public void createRootDirectory(string dirName, string path, string company)
        {
            MediaItems mi = createMediaItems(0, 1, 2, company, dirName, path, 0, true);
            if (mi == null) return;
            mil.Add(mi.compteur, mi);
            if (W1 != null) W1.createNode(mi);
        }

        /// <summary>
        /// Whether the file may go in media folder level: videos (type 1) only take the extensions the folder lists
        /// (temp\extension.txt of the folder or of one above it); no list, every extension.
        /// </summary>
        public bool regardeSiExtensionAutoriseeBDD(string file, int type, int level)
        {
            if (type != 1) return true;
            List<string> l = getListeExtensionsAutorisees(getFullName(level, false, true) + "\\x");
            if (l == null || l.Count == 0) return true;
            string ext = Path.GetExtension(file ?? "").TrimStart('.');
            return l.Exists(e => string.Equals(e.Trim(), ext, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The end of a change (statut, see modifDefOuMedia) of element id of a list (type: 4 media, 11 dashboards,
        /// 12 messages ...): the other clients are told the database changed, this one needs no reload.
        /// </summary>
        public void finChangementPourMediaItem(int mode, int statut, int id, int type)
        {
            changesDetected = 0;
            notifyBDDChange(type + "," + statut + "," + id + "," + mode);
        }

        /// <summary>
        /// Brings the media items in step with their folders on disk: mode 0 every type, 1 to 7 type mode - 1, 8 the video
        /// folder id, 9 the database folder id. Each file or folder found on disk that no item holds gets one.
        /// </summary>
        public void scanneMediaItemsDirectory(int mode, int flags, int id)
        {
            if (mil == null) return;
            List<int> racines = new List<int>();
            if (mode == 8 || mode == 9) racines.Add(id);
            else
            {
                foreach (MediaItems m in mil.Values)
                    if (m.level == 0 && m.dirType != 0 && (mode == 0 || m.type == mode - 1)) racines.Add(m.compteur);
            }
            int n = 0;
            foreach (int r in racines) n += scanneDossier(r);
            if (n > 0 && W1 != null) W1.initListes();
            TVT.AjouteDebug("scanneMediaItemsDirectory mode " + mode + " (" + flags + "): " + n + " added");
        }

        private int scanneDossier(int folder)
        {
            if (!mil.ContainsKey(folder) || mil[folder].dirType == 0) return 0;
            string dir = mil[folder].dirType == 2 && mil[folder].level == 0 ? mil[folder].name
                : mil[folder].level == 0 ? Path.GetDirectoryName(getFullName(folder, false, true)) : getFullName(folder, false, false);
            if (!Directory.Exists(dir)) return 0;
            int type = mil[folder].type, n = 0;
            List<MediaItems> enfants = mil.Values.Where(m => m.level == folder).ToList();
            foreach (string d in Directory.GetDirectories(dir))
            {
                string nom = Path.GetFileName(d);
                if (nom.Equals("temp", StringComparison.OrdinalIgnoreCase)) continue;
                MediaItems f = enfants.Find(m => m.dirType != 0 && string.Equals(m.name, nom, StringComparison.OrdinalIgnoreCase));
                if (f == null)
                {
                    f = createMediaItems(folder, type, 1, TVT.selectedCompaniesLevel, nom, nom, 0, false);
                    if (f == null) continue;
                    mil.Add(f.compteur, f);
                    n++;
                }
                n += scanneDossier(f.compteur);
            }
            foreach (string fi in Directory.GetFiles(dir))
            {
                string nom = Path.GetFileName(fi);
                if (enfants.Exists(m => m.dirType == 0 && (string.Equals(m.name, nom, StringComparison.OrdinalIgnoreCase) || string.Equals(m.realName, nom, StringComparison.OrdinalIgnoreCase)))) continue;
                if (!regardeSiExtensionAutorisee(fi, type)) continue;
                MediaItems m2 = createMediaItems(folder, type, 0, TVT.selectedCompaniesLevel, Path.GetFileNameWithoutExtension(nom), nom, 0, false, fi);
                if (m2 == null) continue;
                mil.Add(m2.compteur, m2);
                n++;
            }
            return n;
        }

        /// <summary>
        /// Tells the players that keep media folder id (or the folder above it) in step (its listeDiffuseurs) to
        /// bring it up to date (CMD_FORCESYNC).
        /// </summary>
        public void verifieSiDiffuseurDoitDownloader(int id)
        {
            for (int n = 0; mil != null && mil.ContainsKey(id) && n < 1000; n++)
            {
                if (mil[id].listeDiffuseurs != null && mil[id].listeDiffuseurs.Count > 0)
                {
                    sendEVWMessage(mil[id].listeDiffuseurs, CMD_FORCESYNC + "!" + id);
                    return;
                }
                id = mil[id].level;
            }
        }

        // ---------------------------------------------------------------- information sheets (IDs\<id>)

        private string ficheIDName(MediaItems mi)
        {
            return "IDs\\" + mi.compteur + "\\ID.xml";
        }

        /// <summary>The information sheet of media item mi (IDs\&lt;id&gt;\ID.xml); an empty one of its kind when it has none.</summary>
        public IDRens chargeID(MediaItems mi)
        {
            IDRens r = null;
            string s = loadFile(ficheIDName(mi), 0, false, 1);
            if (s != "") r = TELREVEX.DeserializeObjectString(s, new IDRens()) as IDRens;
            return r ?? new IDRens { numIDRens = mi._typeIDRens };
        }

        /// <summary>Writes the sheet newID of mi when it differs from old (or its file is missing).</summary>
        public void sauveID(IDRens newID, IDRens old, MediaItems mi)
        {
            if (newID == null || mi == null) return;
            string s = TELREVEX.SerializeObject(newID);
            if (s == null) return;
            if (old != null && loadFile(ficheIDName(mi), 0, false, 1) != "" && s == TELREVEX.SerializeObject(old)) return;
            saveFile(ficheIDName(mi), 0, s, 1);
        }

        /// <summary>Writes the sorting file of mi (IDs\&lt;id&gt;\tri.txt): its sheet's lines (sauveIDPourTri), then its plain description.</summary>
        public void sauveFichePourTri(MediaItems mi, IDRens id, string autre)
        {
            string s = sauveIDPourTri(id, mi) ?? "";
            if (!string.IsNullOrEmpty(autre)) s += TELREVEX.getMessage(860) + "," + autre.Replace("\r\n", " ") + "\r\n";
            saveFile("IDs\\" + mi.compteur + "\\tri.txt", 0, s, 1);
        }

        // ---------------------------------------------------------------- designs

        private string texteDesign(int id)
        {
            return mil.ContainsKey(id) ? loadFile(getFullName(id, true, false), 0, false, 1) : "";
        }

        private bool remplaceChemin(int id, string cheminO, string cheminD)
        {
            string s = texteDesign(id);
            if (s == "" || string.IsNullOrEmpty(cheminO) || s.IndexOf(cheminO, StringComparison.OrdinalIgnoreCase) < 0) return false;
            saveFile(getFullName(id, true, false), 0, s.Replace(cheminO, cheminD ?? "", StringComparison.OrdinalIgnoreCase), 1);
            return true;
        }

        /// <summary>Replaces the path cheminO by cheminD in design id; count counts the designs changed.</summary>
        public void transformeCheminsDesign(int id, string cheminO, string cheminD, ref int count)
        {
            if (remplaceChemin(id, cheminO, cheminD)) count++;
        }

        /// <summary>Replaces the path cheminO by cheminD in page template id.</summary>
        public void transformeCheminsEDesign(int id, string cheminO, string cheminD)
        {
            remplaceChemin(id, cheminO, cheminD);
        }

        /// <summary>Adds to report the files design id uses that are not there.</summary>
        public void verifieDesignOne(int id, ref string report)
        {
            if (!mil.ContainsKey(id)) return;
            string rel = getFullName(id, true, false);
            List<TVTSInfoFile> l = getListeFichiersUtilisesParUnDesignLocal(rel, 0, 0, false);
            if (l == null) return;
            foreach (TVTSInfoFile f in l)
            {
                string fn = stringStartWith(f.name, "c:\\braralin\\") ? TVT.BraraLinDir + f.name.Substring(11) : f.name;
                if (!TVT.isFileExist(fn)) report += rel + ": " + f.name + "\r\n";
            }
        }

        /// <summary>Puts the id of design mi in its root element (uniqueID) when it lacks it; n counts and rep names the designs changed.</summary>
        public void putUniqueIDInDesigns1(MediaItems mi, ref int n, ref string rep)
        {
            if (mi == null) return;
            string s = texteDesign(mi.compteur);
            if (s == "") return;
            try
            {
                XmlDocument d = new XmlDocument();
                d.LoadXml(s);
                if (d.DocumentElement == null || d.DocumentElement.GetAttribute("uniqueID") == mi.compteur.ToString()) return;
                d.DocumentElement.SetAttribute("uniqueID", mi.compteur.ToString());
                saveFile(getFullName(mi.compteur, true, false), 0, d.OuterXml, 1);
                n++;
                rep += mi.name + "\r\n";
            }
            catch (XmlException e)
            {
                AjouteDebugPart("putUniqueIDInDesigns1 " + mi.name + ": " + e.Message);
            }
        }

        /// <summary>
        /// Opens the designer (QuaviZoCompo.exe of the installation, an outside program) on design dName
        /// ("new:path¤width¤height" for a new one); mode is passed on.
        /// </summary>
        public void startCompo(string dName, int mode)
        {
            try
            {
                System.Diagnostics.ProcessStartInfo pi = new System.Diagnostics.ProcessStartInfo("QuaviZoCompo.exe", "\"" + dName + "\" " + mode);
                pi.WorkingDirectory = TVT.BraraLinLocalDirectory + "\\prive";
                pi.UseShellExecute = true;
                System.Diagnostics.Process.Start(pi);
            }
            catch (Exception e)
            {
                TVTMessageBox("startCompo " + dName + ": " + e.Message);
            }
        }

        /// <summary>
        /// Makes the pictures of design name (id) the way a schedule's are exported: a one-entry schedule playing it goes
        /// to QuaviZoCommand.exe (command 4: pictures and JSON, without the media files, in a zip); the pictures go into
        /// the screen's folder (pictures\ID&lt;id&gt;) and are listed in homeFileList as the screen plays them. source, when
        /// given, is the design's file instead of name (a name relative to the BraraLin folder, or a full path).
        /// </summary>
        public void generePicturesFromDesign(string source, string name, int id, CTVSlideDir TVSlideDir, ref List<string> homeFileList)
        {
            string temp = TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\";
            string outDir = TVSlideDir.getDir(1) + "\\pictures\\ID" + id, zip = temp + "pictures" + id + ".zip";
            try
            {
                string design = source ?? name;
                if (!Path.IsPathRooted(design)) design = "c:\\braralin\\" + design;
                BraraLinSchedule sch = new BraraLinSchedule();
                sch.Items = new[] { new Item { Id = id, type = 0, name = design, duration = 250, end = 1 } };
                sch.save(temp + "pictures" + id + ".xml");
                EcranCommandParams p = new EcranCommandParams { typeCommande = 4, nomGrille = temp + "pictures" + id + ".xml", scheduleLevel = zip, duration = 1 };
                string fp = temp + "ecranCommand" + TVT.IDMachine + ".xml";
                p.write(fp);
                if (File.Exists(zip)) File.Delete(zip);
                System.Diagnostics.ProcessStartInfo pi = new System.Diagnostics.ProcessStartInfo("QuaviZoCommand.exe", fp);
                pi.WorkingDirectory = TVT.BraraLinLocalDirectory + "\\prive";
                pi.UseShellExecute = true;
                using (System.Diagnostics.Process pr = System.Diagnostics.Process.Start(pi))
                {
                    if (pr != null && !pr.WaitForExit(300000)) pr.Kill();
                }
                if (!File.Exists(zip)) { AjouteDebugPart("generePicturesFromDesign " + name + ": no pictures"); return; }
                if (Directory.Exists(outDir)) Directory.Delete(outDir, true);
                System.IO.Compression.ZipFile.ExtractToDirectory(zip, outDir);
                foreach (string f in Directory.GetFiles(outDir, "*", SearchOption.AllDirectories).OrderBy(f => f))
                {
                    string ext = Path.GetExtension(f).ToLowerInvariant();
                    if (ext == ".png" || ext == ".jpg" || ext == ".jpeg") homeFileList.Add("c:\\braralin\\" + f.Substring(TVSlideDir.getDir(1).Length + 1));
                }
            }
            catch (Exception e)
            {
                AjouteDebugPart("generePicturesFromDesign " + name + " error: " + e.Message);
            }
        }

        /// <summary>Copies the fonts of the installation (fonts) into the screen's folder, as the designs played there use them.</summary>
        public void gereFonts1(CTVSlideDir TVSlideDir)
        {
            string dir = TVT.BraraLinDir + "\\fonts";
            if (!Directory.Exists(dir)) return;
            foreach (string f in Directory.GetFiles(dir))
            {
                string fileName = "fonts\\" + Path.GetFileName(f), outDir = null;
                copyFileAndroid(f, ref fileName, ref outDir, TVSlideDir, 0);
            }
        }

        // ---------------------------------------------------------------- server

        /// <summary>Copies a file of the server (source, relative) to dest, relative to the root of mode (see racine), on the server (command 110).</summary>
        public void CopyFileOnServer(string source, string dest, int mode)
        {
            BraraLinService.BraraLinResponseByte t = new BraraLinService.BraraLinResponseByte();
            initBraraLinResponseByte(ref t);
            t.s1 = source;
            t.s2 = dest;
            t.v4 = mode;
            BraraLinService.BraraLinResponseByte r = generic(110, t);
            if (r.error != null) TVT.AjouteDebug("CopyFileOnServer " + source + " to " + dest + ": " + r.error);
        }

        /// <summary>Writes the schedule on the server (schedules\filename1, and schedules\secondSchedule when given).</summary>
        public void EnvoieScheduleSurServeur(BraraLinSchedule schedule, string filename1, string secondSchedule)
        {
            if (schedule == null) return;
            string s = braraLinXml.toString(schedule);
            saveFile("schedules\\" + filename1, 0, s, 1);
            if (!string.IsNullOrEmpty(secondSchedule)) saveFile("schedules\\" + secondSchedule, 0, s, 1);
        }

        /// <summary>
        /// In client-server mode, brings into the local user directory the files the entries l use (and the files their
        /// designs use), when they are missing or older than the server's; the files brought are added to used and
        /// special. False when one could not be had. mode, var1, flEdit, id and name are the caller's, for the log.
        /// </summary>
        public bool getListeFichiersUtilisesParUnSchedule(List<TVTSInfoFile> l, int mode, int var1 = 0, int flEdit = 0, int id = 0, string name = "", List<TVTSInfoFile> used = null, string trace = null, List<TVTSInfoFile> special = null)
        {
            if (l == null || l.Count == 0) return true;
            if (TVT.modeServer != 1) return true;
            List<TVTSInfoFile> files = new List<TVTSInfoFile>();
            retourneLaListeDesFichiersUtilises(l, ref trace, ref files);
            bool ok = true;
            using (System.Net.Http.HttpClient c = new System.Net.Http.HttpClient())
            {
                foreach (TVTSInfoFile f in files)
                {
                    if (!stringStartWith(f.name, "c:\\braralin\\")) continue;
                    string rel = f.name.Substring(12);
                    string local = TVT.BraraLinLocalUserDirectory + "\\" + rel;
                    if (File.Exists(local) && File.GetLastWriteTime(local) >= f.date) continue;
                    try
                    {
                        byte[] b = c.GetByteArrayAsync(TVT.BraraLinDir.TrimEnd('/', '\\') + "/" + rel.Replace('\\', '/')).GetAwaiter().GetResult();
                        TVT.creeTousDirectory(local);
                        File.WriteAllBytes(local, b);
                        if (used != null) used.Add(f);
                        if (special != null) special.Add(f);
                    }
                    catch (Exception e)
                    {
                        AjouteDebugPart("getListeFichiersUtilisesParUnSchedule " + mode + "/" + var1 + "/" + flEdit + " " + id + " " + name + ": " + rel + " " + e.Message);
                        ok = false;
                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// Tells the players of the levels that asked for it (prive\temp\sshmspf.txt, filled by
        /// ajouteSLPourSaySomebodyHasMadeSynchroPullModeFile) that the synchronisation file archive is ready.
        /// </summary>
        public void SaySomebodyHasMadeSynchroPullModeFile(string archive)
        {
            string fn = TVT.BraraLinLocalDirectory + "\\prive\\temp\\sshmspf.txt";
            if (string.IsNullOrEmpty(archive) || !File.Exists(fn)) return;
            List<int> levels = new List<int>();
            foreach (string s in File.ReadAllText(fn).Split(',')) if (int.TryParse(s, out int sl)) levels.Add(sl);
            if (listeComputers != null)
            {
                List<int> ids = listeComputers.Where(c => levels.Contains(c.level)).Select(c => c.counterID).ToList();
                if (ids.Count > 0) sendEVWMessage(ids, CMD_FORCESYNC + "!" + archive);
            }
            try { File.Delete(fn); }
            catch (Exception e) { AjouteDebugPart("SaySomebodyHasMadeSynchroPullModeFile " + e.Message); }
        }

        // ---------------------------------------------------------------- IPTV and messages

        /// <summary>Publishes the IPTV configuration conf (the current one when "") into the IPTV folder of level (config.xml).</summary>
        public void publishIPTVDesign(int level, string conf)
        {
            if (sll == null || !sll.ContainsKey(level)) return;
            if (!string.IsNullOrEmpty(conf)) currentIPTVConfig = conf;
            reloadIPTVConfig();
            string dir = sll[level].iptvDir != "" ? sll[level].iptvDir : TVT.BraraLinDir + "\\schedules\\" + getFullScheduleLevelName(level, "") + "\\IPTV";
            saveFile(dir + "\\config.xml", 0, xmlSerial.saveToString(config), 1);
        }

        /// <summary>Puts in each location of the IPTV configuration its devices (idDevices) as the EveryWhere server knows them.</summary>
        public void putDevicesInLocationsV2()
        {
            if (config == null) return;
            foreach (IPTVLocation loc in config.IPTVLocations)
            {
                List<everyWhereDatas> l = new List<everyWhereDatas>();
                foreach (int d in loc.idDevices)
                {
                    BraraLinResponseComputersEVW c = getComputerFromId(d);
                    if (c != null) l.Add(new everyWhereDatas { id = d, computer = c });
                }
                loc.DevicesWPF = l;
                loc.ListDevices = string.Join(", ", l.Select(e => e.computer.PCName));
            }
        }

        /// <summary>Shows message m on the devices of the locations of the IPTV configuration (through the EveryWhere server).</summary>
        public void sendMessage(TELREVEXMessage m)
        {
            if (m == null || config == null) return;
            List<int> ids = config.IPTVLocations.SelectMany(l => l.idDevices).Distinct().ToList();
            if (ids.Count == 0) { TVT.AjouteDebug("sendMessage " + m.name + ": no device"); return; }
            sendEVWMessage(ids, CMD_OPENMEDIA + "!M" + m.compteur);
        }

        /// <summary>A planned job of type 7: renders web page media job.id to its picture (Param4, else beside it as .jpg); true once the picture is there.</summary>
        public bool gereFiles(ScheduledJobs job)
        {
            if (job == null || mil == null || !mil.ContainsKey(job.id)) return false;
            string media = getFullName(job.id);
            string image = string.IsNullOrEmpty(job.Param4) ? Path.ChangeExtension(media, ".jpg") : job.Param4;
            genereImagefromURL(media, image, false);
            return File.Exists(image);
        }

        // ---------------------------------------------------------------- schedules

        /// <summary>
        /// Puts each player level (negative key, type 0) under the level its description names, and brings the full
        /// names up to date; mode 0 shows the levels again.
        /// </summary>
        public void gereScheduleLevels(int mode)
        {
            if (sll == null) return;
            foreach (ScheduleLevels sl in sll.Values.ToList())
            {
                if (sl.compteur >= 0 || sl.type != 0) continue;
                string name = sl.prendParamPlayerPC("description");
                if (string.IsNullOrEmpty(name)) continue;
                ScheduleLevels p = sll.Values.FirstOrDefault(x => x.compteur >= 0 && x.fullName == name);
                if (p != null && sl.level != p.compteur)
                {
                    sl.level = p.compteur;
                    updatePlayerPC(sl);
                }
            }
            foreach (int k in sll.Keys.ToList()) sll[k].fullName = getFullScheduleLevelName(k, "");
            if (mode == 0 && W1 != null && W1.myScheduleLevelsControl != null) W1.myScheduleLevelsControl.initControl();
        }

        /// <summary>
        /// Applies the times staged in oldStartTime/oldEndTime to the slots of s, when the slots then follow one another
        /// without overlapping and the user may change ref_se: saved, hour blocks made again, 1. Else the staged times
        /// are dropped and 0.
        /// </summary>
        public int recalculeDureeOld(Schedule s, SElement ref_se)
        {
            if (s == null || s.sel == null) return 0;
            List<SElement> l = s.sel.OrderBy(x => x.oldStartTime).ToList();
            bool ok = autoriseSElement(1, ref_se);
            for (int i = 0; ok && i < l.Count; i++)
            {
                if (l[i].oldEndTime <= l[i].oldStartTime) ok = false;
                if (i > 0 && l[i - 1].oldEndTime > l[i].oldStartTime) ok = false;
            }
            foreach (SElement se in s.sel)
            {
                if (!ok)
                {
                    se.oldStartTime = se.StartTime;
                    se.oldEndTime = se.EndTime;
                    continue;
                }
                if (se.StartTime == se.oldStartTime && se.EndTime == se.oldEndTime) continue;
                se.StartTime = se.oldStartTime;
                se.EndTime = se.oldEndTime;
                SElement x = se;
                if (TVT.tvtEVW != null && se.CompteurSE != 0) TVT.tvtEVW.updateSElementSQL(ref x, DateTime.Now);
            }
            if (!ok) return 0;
            faitListHB(s, 0, false);
            return 1;
        }

        /// <summary>The entries of the master's slot that slot se is linked to (se.lie), read from the database.</summary>
        public List<SEItem> insereSElementLieMaster(SElement se)
        {
            SElement m = se == null || se.lie == 0 || TVT.tvtEVW == null ? null : TVT.tvtEVW.getSElementSQL(se.lie);
            return m != null && m._seil != null ? new List<SEItem>(m._seil) : new List<SEItem>();
        }

        /// <summary>
        /// Puts the slot's own entries into the master's entries l, by the link mode: 0 before them, 1 after them, 2 at
        /// position num, 3 one of its entries after every num of the master's, 4 all of them after every num of the
        /// master's, 5 in place of the master's first num, 6 in place of the master's last num.
        /// </summary>
        public void insereSElementLie(SElement se, ref List<SEItem> l, int mode, int num)
        {
            List<SEItem> own = se.seil ?? new List<SEItem>();
            if (own.Count == 0) return;
            int n = Math.Max(num, 1);
            List<SEItem> r = new List<SEItem>();
            switch (mode)
            {
                case 1:
                    r.AddRange(l);
                    r.AddRange(own);
                    break;
                case 2:
                    r.AddRange(l);
                    r.InsertRange(Math.Min(Math.Max(num, 0), r.Count), own);
                    break;
                case 3:
                case 4:
                    int k = 0;
                    for (int i = 0; i < l.Count; i++)
                    {
                        r.Add(l[i]);
                        if ((i + 1) % n != 0) continue;
                        if (mode == 4) r.AddRange(own);
                        else r.Add(own[k++ % own.Count]);
                    }
                    if (l.Count < n) r.AddRange(mode == 4 ? own : own.Take(1));
                    break;
                case 5:
                    r.AddRange(own);
                    r.AddRange(l.Skip(n));
                    break;
                case 6:
                    r.AddRange(l.Take(Math.Max(l.Count - n, 0)));
                    r.AddRange(own);
                    break;
                default:
                    r.AddRange(own);
                    r.AddRange(l);
                    break;
            }
            l = r;
        }

        /// <summary>
        /// An entry of a day schedule from entry sei of a slot: its group form (convertiElement), at start (minutes of
        /// the day) when it opens the block (next 0), else where the one before ends; realEnd, the running end in frames
        /// (25 a second), moves past it.
        /// </summary>
        public Item convertiElement(SEItem sei, int start, ref int realEnd, int cycle, int next, SElement se, DateTime dt, int flags, ref List<TVTSInfoFile> tvtsIL)
        {
            if (sei == null) return null;
            ItemGroup g = convertiElement(sei, flags, ref tvtsIL);
            Item it = new Item { Id = g.Id, type = g.type, name = g.name, duration = g.duration, inPoint = g.inPoint, outPoint = g.outPoint, totalDuration = g.totalDuration, lwt = g.lwt, Flag = g.Flag, title = g.title, comment = g.comment, cond = g.cond, par1 = g.par1, par2 = g.par2 };
            if (next == 0 && realEnd < start * 60 * 25) realEnd = start * 60 * 25;
            it.start = next == 0 ? start : realEnd / (60 * 25);
            it.cycle = cycle;
            it.next = next;
            realEnd += it.duration;
            it.end = realEnd / (60 * 25);
            return it;
        }

        // ---------------------------------------------------------------- conditions

        /// <summary>
        /// The conditions of a record or media ("st:870,et:1020,sd:01/02/2024,ed:..,jj:bits,in:1": minutes, fr-FR
        /// dates, days as bits with Sunday bit 0, in 1 when set by the automatic distribution).
        /// </summary>
        public timeConditions prendConditions(string cond)
        {
            timeConditions tc = new timeConditions();
            if (string.IsNullOrEmpty(cond)) return tc;
            CultureInfo fr = new CultureInfo("fr-FR");
            foreach (string p in cond.Split(','))
            {
                if (p.Length < 4 || p[2] != ':') continue;
                string v = p.Substring(3);
                switch (p.Substring(0, 2))
                {
                    case "st": int.TryParse(v, out tc.st); break;
                    case "et": int.TryParse(v, out tc.et); break;
                    case "sd": DateTime.TryParseExact(v, "d/M/yyyy", fr, DateTimeStyles.None, out tc.sd); break;
                    case "ed": DateTime.TryParseExact(v, "d/M/yyyy", fr, DateTimeStyles.None, out tc.ed); break;
                    case "in": int.TryParse(v, out tc.setIN); break;
                    case "jj":
                        int.TryParse(v, out tc.jj);
                        for (int d = 0; d < 7; d++) tc.days[d] = getBitFromValue(tc.jj, d);
                        break;
                }
            }
            return tc;
        }

        /// <summary>The text of conditions tc, as prendConditions reads it.</summary>
        public string metConditions(timeConditions tc)
        {
            CultureInfo fr = new CultureInfo("fr-FR");
            DateTime d0 = new DateTime(2000, 1, 1);
            List<string> l = new List<string>();
            if (tc.st != 0) l.Add("st:" + tc.st);
            if (tc.et != 0) l.Add("et:" + tc.et);
            if (tc.sd != d0) l.Add("sd:" + tc.sd.ToString("dd/MM/yyyy", fr));
            if (tc.ed != d0) l.Add("ed:" + tc.ed.ToString("dd/MM/yyyy", fr));
            int jj = 0;
            for (int d = 0; d < 7; d++) jj = setValueFromBit(jj, d, tc.days[d]);
            if (jj != 0) l.Add("jj:" + jj);
            if (tc.setIN != 0) l.Add("in:" + tc.setIN);
            return string.Join(",", l);
        }

        // ---------------------------------------------------------------- Besat logs, databases

        /// <summary>
        /// Writes the Besat plays (BesatLogs of the EveryWhere database) of the day of column colonne of level (0: no day
        /// chosen, those of all days) to a CSV file (filename, else exports\besat_level_yyyyMMdd.csv or besat_level_all.csv),
        /// and opens it.
        /// </summary>
        public void chercheBesatLogs(int level, int colonne, string filename)
        {
            if (colonne < 0 || (colonne > 0 && (TVT.tvt.sl == null || colonne > TVT.tvt.sl.Count))) return;
            DateTime day = colonne == 0 ? DateTime.Today : TVT.tvt.sl[colonne - 1].SDay.Date;
            if (string.IsNullOrEmpty(filename)) filename = TVT.BraraLinDir + "\\exports\\besat_" + level + "_" + (colonne == 0 ? "all" : day.ToString("yyyyMMdd")) + ".csv";
            List<string> lines = new List<string> { "date;media;element;mode" };
            try
            {
                using (System.Data.SqlClient.SqlConnection c = new System.Data.SqlClient.SqlConnection(evwConnectionString()))
                using (System.Data.SqlClient.SqlCommand cmd = commande(c, "SELECT dateDiff, idMEI, idSEI, mode FROM BesatLogs" + (colonne == 0 ? "" : " WHERE dateDiff >= @d1 AND dateDiff < @d2") + " ORDER BY dateDiff;", new object[] { "@d1", day, "@d2", day.AddDays(1) }))
                {
                    c.Open();
                    using (System.Data.SqlClient.SqlDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                        {
                            int mei = Convert.ToInt32(r["idMEI"]);
                            lines.Add(Convert.ToDateTime(r["dateDiff"]).ToString("yyyy-MM-dd HH:mm:ss") + ";" + (mil.ContainsKey(mei) ? mil[mei].name : mei.ToString()) + ";" + r["idSEI"] + ";" + r["mode"]);
                        }
                }
                TVT.creeTousDirectory(filename);
                File.WriteAllLines(filename, lines, System.Text.Encoding.UTF8);
                openLogfile(filename, false);
            }
            catch (Exception e)
            {
                TVTMessageBox("chercheBesatLogs: " + e.Message);
            }
        }

        /// <summary>The media information the players sent (MediasInfo), newest first; null when the database cannot be read.</summary>
        public List<BraraLinResponseMediasInfoEVW> getMediasInfoSQL()
        {
            return readBookingSQL("SELECT * FROM MediasInfo ORDER BY startD DESC;", BraraLinLocalDatabase.readRowSQL<BraraLinResponseMediasInfoEVW>);
        }

        /// <summary>The connection string of the EveryWhere database (braralinEVW) beside the program's SQL Server database.</summary>
        private string evwConnectionString()
        {
            string o = decryptString(myTVTOptions.sqlOptions), p = myTVTOptions.sqlPrefix;
            return "Data Source=" + decryptString(myTVTOptions.sqlName) + ";" + (o == "" ? "Trusted_Connection=true" : o) + ";Initial Catalog=" + (p != "" ? p + "_braralinEVW" : "braralinEVW");
        }

        /// <summary>Creates SQL Server database name on server, its files in dir.</summary>
        public void CreateDatabase(string server, string name, string dir)
        {
            Microsoft.SqlServer.Management.Smo.Server s = new Microsoft.SqlServer.Management.Smo.Server(server);
            Microsoft.SqlServer.Management.Smo.Database db = new Microsoft.SqlServer.Management.Smo.Database(s, name);
            Microsoft.SqlServer.Management.Smo.FileGroup fg = new Microsoft.SqlServer.Management.Smo.FileGroup(db, "PRIMARY");
            db.FileGroups.Add(fg);
            fg.Files.Add(new Microsoft.SqlServer.Management.Smo.DataFile(fg, name, Path.Combine(dir, name + ".mdf")));
            db.LogFiles.Add(new Microsoft.SqlServer.Management.Smo.LogFile(db, name + "_log", Path.Combine(dir, name + "_log.ldf")));
            db.Create();
        }

        /// <summary>
        /// The move of the local database to SQL Server that the first start chose (doitImportDatabase): the database
        /// (BraraLin, with the prefix) is created when missing, then the export of the local database (prive\QuaviZo_Export.txt,
        /// or its parts QuaviZo_Export_0000.txt ...) runs into it, and each part done is removed.
        /// </summary>
        public void importDatabase()
        {
            doitImportDatabase = false;
            string server = decryptString(myTVTOptions.sqlName), o = decryptString(myTVTOptions.sqlOptions), p = myTVTOptions.sqlPrefix;
            string name = p != "" ? p + "_BraraLin" : "BraraLin", dir = TVT.BraraLinLocalDirectory + "\\prive";
            string cs = "Data Source=" + server + ";" + (o == "" ? "Trusted_Connection=true" : o);
            List<string> files = File.Exists(dir + "\\QuaviZo_Export.txt") ? new List<string> { dir + "\\QuaviZo_Export.txt" }
                : Directory.GetFiles(dir, "QuaviZo_Export_*.txt").OrderBy(f => f).ToList();
            try
            {
                if (!BraraLinLocalDatabase.CheckDatabaseExists(cs, name, out string er)) CreateDatabase(server, name, dir);
                using (ErikEJ.SqlCeScripting.IRepository r = new ErikEJ.SqlCeScripting.ServerDBRepository(cs + ";Initial Catalog=" + name, false))
                {
                    foreach (string f in files)
                    {
                        r.ExecuteSqlFile(f);
                        File.Delete(f);
                    }
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("importDatabase error: " + e.Message);
                TVTMessageBox("importDatabase: " + e.Message);
            }
        }

        /// <summary>
        /// Makes the EveryWhere database (braralinEVW, with the prefix) beside the program's SQL Server database: created
        /// when missing, then its tables made by BraraLinEveryWhereDatabase. silent logs a failure instead of showing it.
        /// </summary>
        public void importDatabaseEVW(bool silent)
        {
            string server = decryptString(myTVTOptions.sqlName), p = myTVTOptions.sqlPrefix;
            string name = p != "" ? p + "_braralinEVW" : "braralinEVW";
            string err = null;
            try
            {
                Microsoft.SqlServer.Management.Smo.Server s = new Microsoft.SqlServer.Management.Smo.Server(server);
                if (!s.Databases.Contains(name)) CreateDatabase(server, name, TVT.BraraLinLocalDirectory + "\\prive");
                new global::everyWhereDatabase.BraraLinEveryWhereDatabase(server, 2, decryptString(myTVTOptions.sqlOptions), p, ref err);
            }
            catch (Exception e)
            {
                err = e.Message;
            }
            if (err == null) return;
            TVT.AjouteDebug("importDatabaseEVW error: " + err);
            if (!silent) TVTMessageBox("importDatabaseEVW: " + err);
        }
    }
}
