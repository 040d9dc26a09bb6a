using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// App members that the options windows, the dashboard, the players' properties and the booking screens use and
    /// no other piece held: the resources' types, the booking launcher, the domotic servers' commands, the download
    /// rules of the levels (evWLevelParameter), the cache of the files read from the server, the dashboard's tiles.
    /// </summary>
    public partial class App
    {
        /// <summary>The EveryWhere download rules last read by loadEvWLevelParameter() (level 0: the defaults).</summary>
        public evWLevelParameter evp;
        /// <summary>The designs the messages of a user may use (getDesignListForMessages).</summary>
        public DesignList designListForMessages;

        /// <summary>Gives each resource its type description from the type list (rtm) by its Type.</summary>
        public void metRT(List<ressource> ress)
        {
            if (ress == null) return;
            foreach (ressource r in ress)
            {
                ressourceType t = rtm == null || rtm.types == null ? null : rtm.types.Find(x => x.rType == r.Type);
                r.rt = t == null ? null : t.copy();
            }
        }

        /// <summary>
        /// The booking launcher's parameters (where the media are and their URL: prive\dotNET\TELREVEXBooking\launcher.xml
        /// on the server). True when they differ from the ones saved; with save they are then written, and the launcher,
        /// which watches the file, restarts the booking by itself.
        /// </summary>
        public bool quavizoScannerLauncherParamsChange(TELREVEXBookingParam p, bool save)
        {
            TELREVEXBookingParam lp = new TELREVEXBookingParam();
            lp.TELREVEXBookingElts = null;
            lp.mediasDir = p.mediasDir;
            lp.mediasDirURL = p.mediasDirURL;
            string s = xmlSerial.saveToString(lp);
            string name = "prive\\dotNET\\TELREVEXBooking\\launcher.xml";
            if (loadFile(name, 3, false, 1) == s) return false;
            if (save) saveFile(name, 3, s, 1);
            return true;
        }

        /// <summary>
        /// The access token kept for the booking system (prive\dotNET\QuaviZoScanner\ewsToken2.txt: client id, tenant,
        /// issuer, token, one a line) when it was taken for this client id and tenant; "" otherwise.
        /// </summary>
        public string loadEWSToken2(string clientId, string tenantId)
        {
            string s = loadFile("prive\\dotNET\\QuaviZoScanner\\ewsToken2.txt", 3, false, 1);
            string[] l = s.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (l.Length < 4 || l[0].Trim() != clientId.Trim() || l[1].Trim() != tenantId.Trim()) return "";
            TVT.AjouteDebug("loadEWSToken2 issuer=" + l[2]);
            return l[3];
        }

        /// <summary>
        /// Sends command com (param, the sensor's IEEE address) to the domotic server diffID through the web socket
        /// (module 5, GeneralParams com 9) and waits up to 10 seconds for its answer; title is shown meanwhile.
        /// The answer, or "" when none came.
        /// </summary>
        public string sendCommandeToDomoticServeur(int diffID, int com, string param, string IEEE, string title)
        {
            if (W1 != null) W1.statusBox.Content = title;
            if (connectedWS != 2)
            {
                if (connectedEVW == 0) connectToEveryWhere();
                startWebSocket("");
                for (int i = 0; i < 40 && connectedWS == 1; i++) Thread.Sleep(100);
                if (connectedWS != 2) return "";
            }
            commandWS cws = new commandWS();
            cws.destID.Add(diffID);
            cws.com = 1;
            cws.v2 = 1;
            cws.module = 5;
            GeneralParams gp = new GeneralParams();
            gp.com = 9;
            gp.var1 = myNumID;
            gp.var2 = 2;
            gp.var3 = com;
            gp.command1 = param;
            gp.command2 = DateTime.Now.Ticks.ToString();
            gp.command3 = IEEE;
            cws.s1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(TVT.SerializeObject(gp)));
            answerWebSocket1 = "";
            wsSendMsg(cws);
            for (int i = 0; i < 100 && answerWebSocket1 == ""; i++) Thread.Sleep(100);
            if (W1 != null) W1.statusBox.Content = "";
            return answerWebSocket1;
        }

        /// <summary>
        /// The download rules of a level (its player setting "downloadRules", as the download rules window keeps them),
        /// or with level 0 the EveryWhere defaults (prive\QuaviZoEVWFTP.xml). Kept in evp.
        /// </summary>
        public evWLevelParameter loadEvWLevelParameter(int level = 0)
        {
            if (level != 0)
                evp = sll != null && sll.ContainsKey(level) ? xmlSerial.loadFromString<evWLevelParameter>(sll[level].prendParamPlayerPC("downloadRules")) : null;
            else
                evp = (xmlSerial.load<everyWhereFTPParameters>(TVT.BraraLinLocalDirectory + "\\prive\\QuaviZoEVWFTP.xml") ?? new everyWhereFTPParameters()).evWDefaultParameters;
            if (evp == null) evp = new evWLevelParameter();
            return evp;
        }

        /// <summary>Saves the download rules ep (null: evp) where loadEvWLevelParameter reads them; a level's are saved with the level.</summary>
        public void saveEvWLevelParameter(evWLevelParameter ep = null, int level = 0)
        {
            if (ep == null) ep = evp;
            if (ep == null) return;
            if (level != 0)
            {
                if (sll == null || !sll.ContainsKey(level)) return;
                sll[level].metParamPlayerPC("downloadRules", xmlSerial.saveToString(ep));
                ScheduleLevelsUpdate(sll[level]);
                return;
            }
            string filename = TVT.BraraLinLocalDirectory + "\\prive\\QuaviZoEVWFTP.xml";
            everyWhereFTPParameters f = xmlSerial.load<everyWhereFTPParameters>(filename) ?? new everyWhereFTPParameters();
            f.evWDefaultParameters = ep;
            xmlSerial.save(f, filename);
        }

        /// <summary>Adds a folder kept in step on a player to the rules read (evp), once for each player and folder.</summary>
        public void AddSynchoDirectoryToEvWLevelParameter(evWSynchoDirectory d)
        {
            if (evp == null) loadEvWLevelParameter();
            if (!evp.synchoDirectories.Exists(x => x.pcID == d.pcID && x.dir == d.dir)) evp.synchoDirectories.Add(d);
        }

        /// <summary>Removes the folders kept in step on player pcID from the rules read (evp).</summary>
        public void deleteSynchoDirectoryToEvWLevelParameter(int pcID)
        {
            if (evp == null) loadEvWLevelParameter();
            evp.synchoDirectories.RemoveAll(x => x.pcID == pcID);
        }

        /// <summary>Shows the tree of the levels with what each inherits (heritage) and its master mode, in the log viewer.</summary>
        public void afficheHeritage()
        {
            if (sll == null) return;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (ScheduleLevels sl in sll.Values.Where(x => x.compteur > 0).OrderBy(x => getFullScheduleLevelName(x.compteur, "")))
                sb.AppendLine(getFullScheduleLevelName(sl.compteur, "") + "\theritage=" + sl.heritage + "\tmasterMode=" + sl.masterMode);
            string filename = TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\heritage.txt";
            TVT.creeTousDirectory(filename);
            File.WriteAllText(filename, sb.ToString(), System.Text.Encoding.UTF8);
            openLogfile(filename, false);
        }

        /// <summary>
        /// Adds a screen (a sub-level, asked by name) under level, as long as the level's licences (nbreLicences) are
        /// not all used by the levels under it.
        /// </summary>
        public void procedurePourVisioScreenAjouteSousNiveau(int level)
        {
            if (sll == null || !sll.ContainsKey(level)) return;
            ScheduleLevels parent = sll[level];
            if (sll.Values.Count(x => x.level == level) >= parent.nbreLicences)
            {
                TVTMessageBox("No licence left for a new screen under " + parent.name);
                return;
            }
            AskOneString a = new AskOneString("New screen under " + parent.name, "name", "");
            a.Owner = MainWindow;
            a.ShowDialog();
            if (a.com == 0 || a.res == null || a.res.Trim() == "") return;
            ScheduleLevels SL = new ScheduleLevels();
            SL.company_ID = TVT.selectedCompaniesLevel;
            SL.name = a.res.Trim();
            SL.paramSL = parent.paramSL;
            SL.level = level;
            SL.heritage = 1;
            SL.faitArgument();
            SL.compteur = ScheduleLevelsAddSubLevel(level, SL.name, SL.paramSL, level);
            if (SL.compteur == 0) return;
            sll[SL.compteur] = SL;
            SL.fullName = getFullScheduleLevelName(SL.compteur, "");
            if (W1 != null) W1.initScheduleLevelsList(1, true, 0);
        }

        /// <summary>Saves a player's record on the EveryWhere server (genericMethod1 1) and in the list of the players.</summary>
        public void SaveModifComputer(BraraLinResponseComputersEVW computer)
        {
            if (oserviceEVW == null) connectToEveryWhere();
            if (oserviceEVW == null) return;
            sources.BraraLinResponseByte1 cri = new sources.BraraLinResponseByte1();
            initBraraLinResponseByte1(ref cri);
            cri.res = TVT.zipString(TVT.SerializeObject(computer));
            try
            {
                sources.BraraLinResponseByte1 r = oserviceEVW.genericMethod1(1, cri);
                if (r != null && r.error != null)
                {
                    TVTMessageBox(r.error);
                    return;
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("SaveModifComputer error: " + e.Message);
                return;
            }
            if (listeComputers == null) return;
            int i = listeComputers.FindIndex(c => c.counterID == computer.counterID);
            if (i != -1) listeComputers[i] = computer;
        }

        /// <summary>
        /// The local copy of a file: an address on the server (http...) is downloaded once into the local cache
        /// (prive\cache, or prive\temp\cache when effacable, which may be emptied) and local is that copy; a local file
        /// is its own copy. False when the download failed.
        /// </summary>
        public bool downloadEnCache(string adresse, ref string local, bool effacable)
        {
            local = adresse;
            if (adresse == null || !adresse.StartsWith("http", StringComparison.OrdinalIgnoreCase)) return File.Exists(adresse ?? "");
            try
            {
                Uri u = new Uri(adresse);
                string dest = TVT.BraraLinLocalTempDirectory + (effacable ? "\\prive\\temp\\cache" : "\\prive\\cache") + Uri.UnescapeDataString(u.AbsolutePath).Replace('/', '\\');
                if (!File.Exists(dest))
                {
                    TVT.creeTousDirectory(dest);
                    using (System.Net.Http.HttpClient c = new System.Net.Http.HttpClient())
                        File.WriteAllBytes(dest, c.GetByteArrayAsync(u).GetAwaiter().GetResult());
                }
                local = dest;
                return true;
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("downloadEnCache " + adresse + " error: " + e.Message);
                return false;
            }
        }

        /// <summary>Reads the designs the messages of user userID may use (misc\messages\designList_userID.xml).</summary>
        public void getDesignListForMessages(int userID)
        {
            string s = loadFile("misc\\messages\\designList_" + userID.ToString() + ".xml", 0, false, 1);
            designListForMessages = (s == "" ? null : xmlSerial.loadFromString<DesignList>(s)) ?? new DesignList();
        }

        /// <summary>
        /// Brings into the local cache the files of the wall templates to load (mustLoadTemplateWall, names separated by
        /// ','; under templates\wall). True when they are all there.
        /// </summary>
        public bool getFilesForWallTemplatesList()
        {
            bool fini = true;
            foreach (string t in mustLoadTemplateWall.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string adresse = TVT.BraraLinDir + "\\templates\\wall\\" + t.Trim();
                if (TVT.modeServer == 1) adresse = adresse.Replace('\\', '/').Replace(" ", "%20");
                string local = "";
                if (!downloadEnCache(adresse, ref local, false)) fini = false;
            }
            return fini;
        }

        /// <summary>The tiles of dashboard id (tvapl), their values read from Param1.</summary>
        public List<TELREVEXDashboardItem> getTELREVEXDashboardItemList(int id)
        {
            if (tvapl == null || !tvapl.ContainsKey(id) || tvapl[id].ldi == null) return new List<TELREVEXDashboardItem>();
            foreach (TELREVEXDashboardItem it in tvapl[id].ldi) it.putArgument();
            return tvapl[id].ldi;
        }

        /// <summary>Starts the uploader program (prive\TELREVEXUploader.exe), a program of its own.</summary>
        public void startTELREVEXUploader()
        {
            string exe = TVT.BraraLinLocalDirectory + "\\prive\\TELREVEXUploader.exe";
            if (!File.Exists(exe))
            {
                TVTMessageBox(exe + " not found");
                return;
            }
            ProcessStartInfo pi = new ProcessStartInfo(exe);
            pi.WorkingDirectory = TVT.BraraLinLocalDirectory + "\\prive";
            pi.UseShellExecute = true;
            Process.Start(pi);
        }

        /// <summary>
        /// Looks for the schedule command program (QuaviZoCommand.exe in prive) that the publication starts; with mode 1
        /// a missing program is told to the user.
        /// </summary>
        public bool searchTVTSC(int mode)
        {
            bool found = File.Exists(TVT.BraraLinLocalDirectory + "\\prive\\QuaviZoCommand.exe");
            if (!found && mode == 1) TVTMessageBox("QuaviZoCommand.exe not found in " + TVT.BraraLinLocalDirectory + "\\prive");
            return found;
        }

        /// <summary>Refreshes the players of a list: their record from the list of the players and the state their level entry holds.</summary>
        public void updateDeviceItem(List<everyWhereDatas> l)
        {
            if (l == null) return;
            foreach (everyWhereDatas d in l)
            {
                BraraLinResponseComputersEVW c = getComputerFromId(d.id);
                if (c != null) d.computer = c;
                int k = -(d.id + 1000);
                if (sll != null && sll.ContainsKey(k)) d.state = sll[k].state;
            }
        }

        /// <summary>Fetches the program's installer from the server (setup\QuaviZoSetup.exe), starts it and ends the program.</summary>
        public void updateQuaviZoVersion()
        {
            string adresse = TVT.BraraLinDir + "\\setup\\QuaviZoSetup.exe";
            if (TVT.modeServer == 1) adresse = adresse.Replace('\\', '/');
            string local = "";
            if (!downloadEnCache(adresse, ref local, true) || !File.Exists(local))
            {
                TVTMessageBox(adresse + " not found");
                return;
            }
            Process.Start(new ProcessStartInfo(local) { UseShellExecute = true });
            Shutdown();
        }
    }
}
