/*
 * Part of the App class. It keeps the schedule-level dictionary sll in step with player PCs, looks
 * up IDs by name or parent chain, builds thumbnail and derived-video paths, shows dialogs sized to
 * their text, and opens the page-edit and schedule-group panels. Player PCs from the EVW list go
 * into sll under keys computed as -(counterID + 1000), and deleteScheduleLevelsFromEVW removes
 * them again by that range. When a player PC is described by a backslash path,
 * creeScheduleLevelsFromPlayerPC creates any missing intermediate levels. A new page-edit window
 * defers its last step to a one-shot timer that posts a message to the main window. Many methods
 * catch exceptions and report them to the debug log or a message box instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Xpf.Printing;
using System.Windows.Navigation;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Documents;
using System.Net.Mail;
using SuperSocket.ClientEngine;
using WebSocket4Net;
using System.Net.WebSockets;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using ImageProcessor;
using ImageProcessor.Imaging;
using System.Net.NetworkInformation;

namespace QuaviZo
{
    public partial class App : Application
    {
        //Pas besoin d'envoyer la liste dans BraraLinInit puisque qu'on la modifie directement ici.
        public void creeScheduleLevelsFromEVW(sources.BraraLinResponseComputersEVW ev, int pos, List<sources.everyWhereDatas> myList)
		{
			// Any exception, including ArgumentException from sll.Add when the computed key
			// already exists, is caught below and only logged, so a duplicate player PC is skipped
			// silently.
			try
			{
                // The player PC is added only when its level is non-zero and already a key in sll,
                // so it can hang under an existing level. A PC whose level is unknown gets no
                // entry.
                int masterLevel = 0;
                if (ev.level != 0 && sll.ContainsKey(ev.level)) // modif du 22/10/2012...
                {
                    masterLevel = ev.level;
                }
                if (masterLevel != 0) // modif du 12-09-2012 on verifie qu'il y a un masterLevel pour le Player
				{
					// A state of 0 means the PC was not found in myList, or was found with state
					// 0. In both cases a default state is computed below.
					int state = 0;
                    // A null or empty myList skips the lookup, and every PC is then treated as
                    // unknown.
                    if (myList != null && myList.Count > 0)
                    {
                        for (int i = 0; i < myList.Count; i++)
						{
                            // Matching is by counterID, and the first match wins.
                            if (myList[i].computer.counterID == ev.counterID)
                            {
                                state = myList[i].state;
                                break;
                            }
						}
					}
					sources.ScheduleLevels sl = new sources.ScheduleLevels();
					// The entry is tied to the company level that is selected at the time of the
					// call.
					sl.company_ID = TVT.selectedCompaniesLevel; 
					sl.name = ev.PCName;
					sl.level = masterLevel;
                    sl.type = 1; // c'est un playerPC	
                    // Example: counterID 5 gives key -1005. Any counterID of 0 or more gives a key
                    // of -1000 or less, which is the range deleteScheduleLevelsFromEVW removes.
                    // The same value is used as the dictionary key on the Add below.
                    sl.compteur = -(ev.counterID + 1000); // modif du 26/06/2023  les sll qui representent un PlayerPC ont des nom superieur à 1000, inferieur à -1000.
                    // The default state starts at 1 and adds one distinct flag per player type.
                    // Example: type 2 gives 1 + 16 = 17, and type 6 gives 1 + 128 = 129. Any other
                    // type keeps 1.
                    if (state == 0) // si le state est 0 , c'est que le PlayerPC n'est pas connu
					{
                        state = 1;
                        if (ev.type == 2) // player browser
                        {
                            state += 16;
                        }
                        if (ev.type == 4) // player web
                        {
                            state += 32;
                        }
                        if (ev.type == 5) // remote playback
                        {
                            state += 64;
                        }
                        if (ev.type == 6) // GPIO
                        {
                            state += 128;
                        }
                    }
                    sl.state = state;   
					// Add, unlike the indexer, throws when the key is already present. A second
					// call for the same counterID therefore fails and is logged instead of
					// replacing the entry.
					sll.Add(sl.compteur, sl);
                }
			}
			catch (Exception e) 
			{
				if (e.Message != null)TVT.AjouteDebug("creeScheduleLevelsFromEVW error="+e.Message.ToString());
			}

		}

        /// <summary>
        /// Removes every entry whose compteur is -1000 or below, which is the range
        /// creeScheduleLevelsFromEVW assigns to player PCs. When doit1 is true and something was
        /// removed, the schedule-level list in W1 is rebuilt.
        /// </summary>
        public void deleteScheduleLevelsFromEVW(bool doit1)
        {
            try
            {
                bool changed = false;
                // The keys are collected first because removing from a Dictionary while
                // enumerating its Keys throws InvalidOperationException.
                List<int> toDelete = new List<int>();
                foreach (int i in sll.Keys) // obligatoire de faire une liste  cause du remove... nouveaute .net
                {
                    // Selection is by the stored compteur value, not the key. The two are equal
                    // for entries made by creeScheduleLevelsFromEVW.
                    if (sll[i].compteur <= -1000)
                    {
                        toDelete.Add(i);
                    }
                } 
                
                if (toDelete.Count > 0)
                {
                    for (int i = 0; i < toDelete.Count; i++)
                    {
                        sll.Remove(toDelete[i]);
                        changed = true;
                    } 
                }
                // With doit1 false, the caller is responsible for refreshing W1 after the removal.
                if (doit1)
                {
                    if (changed && W1 != null) W1.initScheduleLevelsList(2, true, 0);
                }

            }
            catch (Exception e)
            {
                if (e.Message != null) TVT.AjouteDebug("deleteScheduleLevelsFromEVW error=" + e.Message.ToString()); ;
            }
        }

        /// <summary>
        /// Moves the player PC stored under id to levelId. It changes the in-memory entry and the
        /// open properties window only while the EVW window is open, connectedEVW is 1, and that
        /// window shows a computer on a different level.
        /// </summary>
        public void playerPCChangeLevelEVW(int id, int levelId)
        {
            try
            {
                // The indexer throws KeyNotFoundException for an unknown id or level. That
                // exception lands in the catch, which shows the message with " 3" appended.
                sources.ScheduleLevels sl = sll[id];
                // A negative levelId is a player-PC key. It is replaced by the level that entry
                // hangs under. Example: -1005 becomes sll[-1005].level.
                if (levelId < 0)
                {
                    levelId = sll[levelId].level;
                }
                // This lookup only checks that the target level exists. An unknown level aborts
                // before anything changes.
                sources.ScheduleLevels level = sll[levelId];
                if (weveryWhereWindow != null && connectedEVW == 1 && wPropertiesPlayerPC != null && wPropertiesPlayerPC.computer != null && wPropertiesPlayerPC.computer.level != levelId)
                {
                    // sl.level is updated only inside this guard. In every other case the method
                    // leaves sll untouched.
                    sl.level = levelId;
                    wPropertiesPlayerPC.changeLevel(levelId);
                }
            }
            catch (Exception e)
            {
                TVTMessageBox(e.Message.ToString() + " 3");
            }
        }

        /// <summary>
        /// Runs in two passes. First, player-PC entries (negative compteur, type 0) whose
        /// "description" parameter matches the fullName of an existing non-negative entry are
        /// attached to it, and unmatched descriptions are collected once each. Second, each
        /// unmatched description is treated as a backslash path, and any missing level along it is
        /// created. Nothing here catches exceptions, so failures reach the caller.
        /// </summary>
        public void creeScheduleLevelsFromPlayerPC( )
        {
            //modifs du 16/12/2017 pour creer les levels qui n'existe pas et les rattacher aux sll -i. Ce qui permettra de mettre à jour les sll -i.
            //Ils seront ensuite mis à jour dans gereScheduleLevels(0).
            List<string> l = new List<string>();
            List<string> m = new List<string>();
            foreach (int i in sll.Keys)
            {
                if (sll[i].compteur < 0 && sll[i].type == 0)
                {
                    string name = sll[i].prendParamPlayerPC("description");
                    // A missing or empty description leaves the entry unchanged and is not
                    // collected.
                    if (name != null && name != "")
                    {
                        bool compteur_trouve=false;
                        foreach (int j in sll.Keys)
                        {
                            // The first non-negative entry with the same full name wins. Its
                            // compteur becomes the player PC's parent level.
                            if (sll[j].compteur >= 0 && sll[j].fullName == name)
                            {
                                sll[i].level=sll[j].compteur; //cest une bonne idee de mettre à jour sll[-i].level !
                                compteur_trouve = true;
                                break;
                            }
                        }
                        if (!compteur_trouve)
                        {
                            bool deja_dans_l = false;
                            //on va creer les levels necessaire pour que le playerPC soit assigné à un sl qui existe. 
                            //Ils ne seront crees qu'une fois. def playerPCChangeLevel verra que le sl existe.
                            for (int k = 0; k < l.Count; k++)
                            {
                                // A linear search keeps l free of duplicates, so each missing path
                                // is created only once even when several player PCs share it.
                                if (l[k] == name)
                                {
                                    deja_dans_l = true;
                                    break;
                                }
                            }
                            if (!deja_dans_l)
                            {
                                l.Add(name);
                            }
                        }
                    }
                }
            }
            // When every description matched, or none existed, no level is created and
            // gereScheduleLevels(0) is not called.
            if (l.Count > 0)
            {
                //on va creer les levels necessaires
                for (int i = 0; i < l.Count; i++)
                {
                    //chaque level est de la forme niveau\sous_niveau\sous_sous_niveau
                    string name = l[i];
                    // Creation starts under the currently selected schedule level. Each found or
                    // created segment then becomes the parent for the next segment.
                    int level = selectedScheduleLevel;
                    string rootfullname = "";
                    // The path is consumed one segment at a time. Example: "A\\B\\C" yields v =
                    // "A", then "B", then "C", while rootfullname grows to "A", "A\\B", "A\\B\\C".
                    while(name != "")
                    {
                        string v;
                        int j = name.IndexOf('\\');
                        // Without a backslash the remaining text is the last segment, and clearing
                        // name ends the loop. A trailing backslash ends the loop the same way on
                        // an empty remainder.
                        if (j != -1)
                        {
                            v = name.Substring(0, j);
                            name = name.Substring(j + 1);
                        }
                        else
                        {
                            v = name;
                            name = "";
                        }
                        if (rootfullname == "")
                        {
                            rootfullname = v;
                        }
                        else
                        {
                            rootfullname = rootfullname + "\\" + v;
                        }
                        
                        // org_level stays 1 when no entry with a non-negative level already has
                        // this full name, which means the segment must be created.
                        int org_level = 1;
                        foreach (int k in sll.Keys)
                        {
                            // When a matching entry exists, its key becomes the parent for the
                            // next segment. No new level is made.
                            if (sll[k].level >= 0 && sll[k].fullName == rootfullname)
                            {
                                level = k;
                                org_level = 0;
                                break;
                            }
                        }
                        if (org_level == 1)// on doit creer un sl
                        {
                            sources.ScheduleLevels sl = new sources.ScheduleLevels();
                            sl.company_ID = TVT.selectedCompaniesLevel;
                            sl.name = v;
                            // The new level copies paramSL and masterLevel from its parent. These
                            // values are also passed to ScheduleLevelsAddSubLevel, whose return
                            // value becomes the key.
                            sl.paramSL = (sll[level]).paramSL;
                            sl.level = level;
                            sl.masterLevel = (sll[level]).masterLevel;
                            sl.compteur = ScheduleLevelsAddSubLevel(level, v, sl.paramSL, sl.masterLevel);
                            sll.Add(sl.compteur, sl);
                            // fullName is filled in right away so the search at the next segment,
                            // and for later paths, finds this new level instead of creating it a
                            // second time.
                            sll[sl.compteur].fullName = getFullScheduleLevelName(sl.compteur, ""); // on met à jour  ici pour qu'il soit visible dans sll lors de l'update de chaque sll[-i] sl qui peut dependre du sl que l'on vient de creer.
                            // A matching folder under "schedules" is created for each new level.
                            creeDirectories("schedules\\" + sll[sl.compteur].fullName);
                            level = sl.compteur;
                        }
                    }
                }
                // One refresh after all paths are processed brings the newly attached player-PC
                // entries up to date.
                gereScheduleLevels(0);
            }
        }

		/// <summary>
		/// Returns the key of the first entry in tvmpl that has the given parent level and whose
		/// name equals name with ordinal, case-insensitive comparison. Returns 0 when there is
		/// none.
		/// </summary>
		public int chercheMMessagesIDFromName(string name, int level)
		{
			foreach (int i in tvmpl.Keys)
			{
				if (tvmpl[i].level == level)
				{
					if (String.Compare(tvmpl[i].name, name, StringComparison.OrdinalIgnoreCase) == 0)
					{
					    return i;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Works like chercheMMessagesIDFromName, but over tvapl. Example: "Clock" matches a stored
		/// "clock" on the same level. It returns 0 when nothing matches.
		/// </summary>
		public int chercheApplicationsIDFromName(string name, int level)
		{
			foreach (int i in tvapl.Keys)
			{
				if (tvapl[i].level == level)
				{
					if (String.Compare(tvapl[i].name, name, StringComparison.OrdinalIgnoreCase) == 0)
					{
					    return i;
					}
				}
			}
			return 0;
		}

        /// <summary>
        /// Returns the key of the first top-level (level 0) application entry with dirType 1.
        /// Returns 0 when there is none.
        /// </summary>
        public int chercheRootApplications()
        {
            foreach (int i in tvapl.Keys)
            {
                if (tvapl[i].level == 0 && tvapl[i].dirType == 1)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Scans cll for an entry whose compteur equals id and returns its key. Returns 0 when none
        /// is found.
        /// </summary>
        public int chercheCompaniesLevelID(int id)
        {
            foreach (int i in this.cll.Keys)
            {
                if (this.cll[i].compteur == id)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Builds a dictionary keyed by compteur. A null list gives an empty dictionary. Two items
        /// with the same compteur make Add throw ArgumentException, which is not caught here.
        /// </summary>
        public Dictionary<int, sources.CompaniesLevels> getCompaniesLevels(List<sources.CompaniesLevels> l)
        {
            Dictionary<int, sources.CompaniesLevels> list = new Dictionary<int, sources.CompaniesLevels>();
            if (l != null)
            {
                for (int i = 0, len = l.Count; i < len; i++)
                {
                    list.Add(l[i].compteur, l[i]);
                }
            }
            return list;
        }

        /// <summary>
        /// Writes the schedules, elements and items of vAM to the debug log, followed by the IDs
        /// listed for removal. It does not change anything.
        /// </summary>
        public void afficheValiseAModif(sources.valiseAModif vAM)
        {
            TVT.AjouteDebug("affiche valiseAModif");
            List<sources.Schedule> sl = vAM.sl;
            if (sl != null && sl.Count > 0)
            {
                for (int i = 0, len = sl.Count; i < len; i++)
                { 
                    // A null schedule is logged as "[i]=null!" and the loop moves on instead of
                    // stopping.
                    sources.Schedule S = this.getSID(ref sl,i);
                    TVT.AjouteDebug("");
                    if (S != null)
                    {
                        TVT.AjouteDebug("schedule[" + i.ToString() + "]= ID:" + S.CompteurS.ToString() + S.SName + "  " + S.STypeTrouve.ToString());
                        if (S.sel.Count > 0)
                        {
                            for (int j = 0, lenSE = S.sel.Count; j < lenSE; j++)
                            {
                                sources.SElement SE = S.sel[j];
                                TVT.AjouteDebug("   element[" + j.ToString() + "]=" + SE.CompteurSE.ToString() + " ScheduleID:" + SE.ScheduleID.ToString() + " Name:" + SE.SEName + " startTime:" + SE.StartTime.ToShortTimeString() + " endTime:" + SE.EndTime.ToShortTimeString());
                                for (int k = 0, lenSEI = SE.seil.Count; k < lenSEI; k++)
                                {
                                    sources.SEItem SEI = SE.seil[k];
                                    TVT.AjouteDebug("        item[" + k.ToString() + "]=" + SEI.CompteurSEI.ToString() + " SEID:" + SEI.SEID.ToString() + " Name:" + SEI.mname + " MediaID:" + SEI.MediaItemID.ToString());
                                }
                            }
                        }
                    }
                    else TVT.AjouteDebug("["+i.ToString()+"]=null!");
                }
            }
            TVT.AjouteDebug("affiche valiseAModif: Liste de SElementAVirer:" + vAM.SElementAVirer.Count.ToString());
            for (int i = 0, len = vAM.SElementAVirer.Count; i < len; i++)
            {
                TVT.AjouteDebug("["+i.ToString()+"]=" + vAM.SElementAVirer[i].ToString());
            }
            TVT.AjouteDebug("affiche valiseAModif: Liste de SEItemAVirer:" + vAM.SEItemAVirer.Count.ToString());
            for (int i = 0, len = vAM.SEItemAVirer.Count; i < len; i++)
            {
                TVT.AjouteDebug("[" + i.ToString() + "]=" + vAM.SEItemAVirer[i].ToString());
            }
            TVT.AjouteDebug("fin affiche valiseAModif");
        }

        /// <summary>
        /// Rebuilds Name1 for each user from getFullUserName, then sorts the list. The sort comes
        /// after all names are set so the ordering sees the new values. A null or empty list
        /// returns at once.
        /// </summary>
        public void refaitUserList()
        {
            if (TVT.tvt.TVTUserL == null || TVT.tvt.TVTUserL.Count == 0) return;
            for (int i = 0; i < TVT.tvt.TVTUserL.Count; i++)
            {
                string s = "";
                s = getFullUserName(TVT.tvt.TVTUserL[i], s);
                TVT.tvt.TVTUserL[i].Name1 = s;
            }
            TVT.tvt.TVTUserL.Sort();
        }

        /// <summary>
        /// In server mode the parameters are deserialized from the text returned by loadFile, and
        /// null text returns null. Otherwise they are loaded from the videos folder under
        /// BraraLinDir, and a failed load shows a message box and returns null. After an exception
        /// the value already held is returned, possibly the freshly constructed default.
        /// </summary>
        public sources.TVTAwesomiumParams getTVTAwesomiumParams(int ID)
        {
            sources.TVTAwesomiumParams tvtparams = new sources.TVTAwesomiumParams();
            try
            {
                if (TVT.modeServer == 1)
                {
                    string filename = getFullName(ID, true, false);
                    string ss = loadFile(filename, 1, true, 0);
                    if (ss != null)
                    {
                        tvtparams = (sources.TVTAwesomiumParams)TVT.DeserializeObjectString(ss, tvtparams);  
                    }
                    else
                    {
                        tvtparams = null;
                    }
                }
                else
                {
                    string filename = getFullName(ID, true, false);
                    filename = TVT.BraraLinDir + "\\videos\\" + filename; 
                    tvtparams = tvtparams.load(filename);
                    if (tvtparams == null)
                    {
                        TVTMessageBox("problem with .xml file:" + filename);
                    }
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("getTVTAwesomiumParams error= "+e.Message);
            }
            return tvtparams;
        }

        /// <summary>
        /// Appends the chain of parent levels of media item id to myList, nearest first. Example:
        /// id 7 with level 3, where mil[3].level is 1 and mil[1].level is 0, appends 3 and then 1.
        /// The walk stops at the first ancestor whose own level is 0.
        /// </summary>
        public void getFullMediaItemListID(int id, ref List<int> myList)
        {
            try
            {
                // A missing key throws KeyNotFoundException, which is logged. myList keeps
                // whatever was appended before the failure.
                int level = mil[id].level;
                myList.Add(level);
                if (mil[level].level == 0)
                {
                }
                else
                {
                    getFullMediaItemListID(level, ref myList);
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) TVT.AjouteDebug("getFullMediaItemListID:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// The same parent-chain walk as getFullMediaItemListID, over tvapl.
        /// </summary>
        public void getFullApplicationsListID(int id, ref List<int> myList)
        {
            try
            {
                int level = this.tvapl[id].level;
                myList.Add(level);
                if (tvapl[level].level == 0)
                {
                }
                else
                {
                    getFullApplicationsListID(level, ref myList);
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) TVT.AjouteDebug("getFullApplicationsListID:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// The same parent-chain walk as getFullMediaItemListID, over tvmpl.
        /// </summary>
        public void getFullMMessagesListID(int id, ref List<int> myList)
        {
            try
            {
                int level = this.tvmpl[id].level;
                myList.Add(level);
                if (tvmpl[level].level == 0)
                {
                }
                else
                {
                    getFullMMessagesListID(level, ref myList);
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) TVT.AjouteDebug("getFullMMessagesListID:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// The same parent-chain walk as getFullMediaItemListID, over sgl.
        /// </summary>
        public void getFullScheduleGroupsListID(int id, ref List<int> myList)
        {
            try
            {
                int level = this.sgl[id].level;
                myList.Add(level);
                if (sgl[level].level == 0)
                {
                }
                else
                {
                    getFullScheduleGroupsListID(level, ref myList);
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) TVT.AjouteDebug("getFullScheduleGroupsListID:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// The same parent-chain walk as getFullMediaItemListID, over sll.
        /// </summary>
        public void getFullScheduleLevelListID(int id, ref List<int> myList)
        {
            try
            {
                int level = this.sll[id].level;
                myList.Add(level);
                if (sll[level].level == 0)
                {
                }
                else
                {
                    getFullScheduleLevelListID(level, ref myList);
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) TVT.AjouteDebug("getFullScheduleLevelListID:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// Returns the thumbnail path for an item. type 0 is a playlist, 1 a media item, 2 and 5
        /// share a fixed group icon, and 4 is a message. Any other type returns null. In server
        /// mode the result is made URL-like at the end.
        /// </summary>
        public string getImageName(int ID, int type, int mode = 0)
        {
            string dn = null;
            try
            {
                string filename;
                switch (type)
                {
                    case 0: //playlist

                        filename = getFullName(ID, false, false);
                        // Without a backslash in the name, dn stays null. Thumbnails live in a
                        // temp folder beside the file.
                        int j = filename.LastIndexOf('\\');
                        if (j != -1)
                        {
                            string dir = filename.Substring(0, j);
                            String name = filename.Substring(j + 1);
                            j = name.LastIndexOf('.');
                            if (j != -1)
                            {
                                name = name.Substring(0, j);
                                // Example for "dir\\list.xml": mode 0 gives
                                // "dir\\temp\\list_vign\\1.png", mode 2 gives
                                // "dir\\temp\\list.png", and any other mode gives the folder
                                // "dir\\temp\\list_vign\\".
                                if (mode == 0) dn = dir + "\\temp\\" + name + "_vign\\1.png";
                                else
                                {
                                    if (mode == 2) dn = dir + "\\temp\\" + name + ".png"; //vignette grand
                                    else dn = dir + "\\temp\\" + name + "_vign\\"; //vignette petit
                                    
                                }
                            }
                        }
                        break;
                    case 1:// media item
                        filename = getFullName(ID, false, false);
                        j = filename.LastIndexOf('\\');
                        if (j != -1)
                        {
                            bool org_image = true;
                            // The extension test is case-sensitive, so ".PNG" is treated like any
                            // other file and gets a derived thumbnail.
                            if (System.IO.Path.GetExtension(filename) == ".png")
                            {
                                //on verifie la taille
                                try
                                {
                                    // A PNG whose known size is under 320 in both dimensions is
                                    // used as its own thumbnail. A missing mil entry or a zero
                                    // size falls through to the derived name, and the inner catch
                                    // keeps that lookup from aborting the method.
                                    if (mil[ID].sizex != 0 && mil[ID].sizex < 320 && mil[ID].sizey != 0 && mil[ID].sizey < 320)
                                    {
                                        org_image = false;
                                        dn = filename;
                                    }
                                }
                                catch { }
                            }
                            if (org_image)
                            {
                                string dir = filename.Substring(0, j);
                                dir = dir + "\\temp\\" + filename.Substring(j + 1);
                                j = dir.LastIndexOf('.');
                                if (j != -1)
                                {
                                    // The extension is folded into the thumbnail name. Example:
                                    // "dir\\clip.mp4" gives "dir\\temp\\clip_mp4.jpg", which keeps
                                    // "clip.mp4" and "clip.mov" apart.
                                    dn = dir.Substring(0, j) + "_" + dir.Substring(j + 1) + ".jpg";
                                }
                            }
                        }
                        break;
                    case 2: //folder et schedules
                    case 5: // ScheduleGroup
                        // A bare file name with no separators, so the server-mode rewrite below
                        // leaves it unchanged.
                        dn = "vignetteGroupe.png";
                        break;
                   case 4: //mmessages
                        filename = getFullName(ID, false, false);
                        j = filename.LastIndexOf('\\');
                        if (j != -1)
                        {
                            string dir = filename.Substring(0, j);
                            String name = filename.Substring(j + 1);
                            j = name.LastIndexOf('.');
                            if (j != -1)
                            {
                                name = name.Substring(0, j);
                                // Example: "dir\\news.xml" gives "dir\\temp\\news.png".
                                dn = dir + "\\temp\\" + name + ".png";
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("getImageName for ID:" + ID.ToString() + " error: " + e.Message.ToString());
            }
            // In server mode backslashes become forward slashes and spaces become "%20". Example:
            // "a b\\c.png" gives "a%20b/c.png".
            if (TVT.modeServer == 1 && dn != null)
            {
                dn = dn.Replace('\\', '/');
                dn = dn.Replace(" ", "%20");
            }
            return dn;
        }

        /// <summary>
        /// Returns the name from getFullMediaItemName. Only when forTransfert is false and the
        /// media is not an original is it prefixed with VideosDir and, in server mode, made
        /// URL-like. A missing mil entry is logged and null is returned.
        /// </summary>
        public string getLowResVideoName(int ID, bool forTransfert)
        {
            string dn = null;
            try
            {
                string filename;
                bool org_media = false;
                filename = getFullMediaItemName(ID, mil[ID].name, ref org_media, 0, 0, null);
                dn = filename;

                if (!forTransfert && !org_media)
                {
                    dn = TVT.VideosDir + "\\" + dn;
                    if (TVT.modeServer == 1)
                    {
                        dn = dn.Replace('\\', '/');
                        dn = dn.Replace(" ", "%20");
                    }
                }
                
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("getLowResVideoName: " + e.Message.ToString());
            }
            return dn;
        }

        /// <summary>
        /// Builds the path of the derived HTML file for a media item. Example: "sub\\clip.mp4"
        /// gives "sub\\temp\\clip_mp4.html". With mode 0 and a non-original media item it is
        /// prefixed with VideosDir, and no server-mode separator rewrite is done here.
        /// </summary>
        public string getIISSmoothVideoName(int ID, int mode)
        {
            string dn = null;
            try
            {
                string filename;
                bool org_media = false;
                string s1;
                filename = getFullMediaItemName(ID, mil[ID].name, ref org_media, 0, 0, null);
                int j = filename.LastIndexOf('\\');
                if (j != -1)
                {
                    string dir = filename.Substring(0, j);
                    dir = dir + "\\temp\\" + filename.Substring(j + 1);
                    s1 = dir;
                }
                else
                {
                    // With no backslash, j is -1 and Substring(0) keeps the whole name, so the
                    // result is simply placed under "temp\\".
                    s1 = "temp\\" + filename.Substring(j + 1);

                }
                // A name with no dot makes Substring(0, -1) throw. The exception is logged and
                // null is returned.
                j = s1.LastIndexOf('.');
                dn = s1.Substring(0, j) + "_" + s1.Substring(j + 1) + ".html";
                if (mode == 0 && !org_media) dn = TVT.VideosDir + "\\" + dn;
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("getLowResVideoName: " + e.Message.ToString());
            }
            return dn;
        }

        public MessageBoxResult TVTMessageBox(string message, string title,int mode)
        {
            try
            {
                // The message is measured in 14-point Tahoma to size the dialog. The measured
                // width plus a 50 margin is clamped to 250..1280. Example: a 100-wide text gives
                // 250, and a 1400-wide text gives 1280.
                FormattedText formattedText = new FormattedText(
                    message,
                    CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface("Tahoma"),
                    14,
                    Brushes.Black);
                double w = formattedText.Width;
                w += 50;
                if (w < 250) w = 250;
                if (w > 1280) w = 1280;
                sources.AskYesNo W = new sources.AskYesNo(title, message, w, mode);
                W.Owner = App.Current.MainWindow;
                // ShowDialog blocks until the dialog closes, so com is read only after the user
                // chooses.
                W.ShowDialog();
                // com 1 maps to Yes, com 2 to Cancel, and anything else to No. Any exception while
                // building or showing the dialog also results in No.
                if (W.com == 1)
                {
                    return MessageBoxResult.Yes;
                }
                else
                {
                    if (W.com == 2)
                    {
                        return MessageBoxResult.Cancel;
                    }
                    else
                    {
                        return MessageBoxResult.No;
                    }
                }
            }
            catch
            {
            }
            return MessageBoxResult.No;
        }

        /// <summary>
        /// Same sizing and result mapping as the one-message TVTMessageBox, but shown in the
        /// AskYesNoBig dialog.
        /// </summary>
        public MessageBoxResult TVTMessageBoxBig(string message, string title, int mode)
        {
            try
            {
                FormattedText formattedText = new FormattedText(
                    message,
                    CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface("Tahoma"),
                    14,
                    Brushes.Black);
                double w = formattedText.Width;
                w += 50;
                if (w < 250) w = 250;
                if (w > 1280) w = 1280;
                sources.AskYesNoBig W = new sources.AskYesNoBig(title, message, w, mode);
                W.Owner = App.Current.MainWindow;
                W.ShowDialog();
                if (W.com == 1)
                {
                    return MessageBoxResult.Yes;
                }
                else
                {
                    if (W.com == 2)
                    {
                        return MessageBoxResult.Cancel;
                    }
                    else
                    {
                        return MessageBoxResult.No;
                    }
                }
            }
            catch
            {
            }
            return MessageBoxResult.No;
        }

        /// <summary>
        /// Two-message variant. The wider of the two measured texts decides the width before the
        /// same margin and 250..1280 clamp are applied.
        /// </summary>
        public MessageBoxResult TVTMessageBox(string message, string message1, string title, int mode)
        {
            try
            {
                FormattedText formattedText = new FormattedText(
                    message,
                    CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface("Tahoma"),
                    14,
                    Brushes.Black);
                FormattedText formattedText1 = new FormattedText(
                    message1,
                    CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface("Tahoma"),
                    14,
                    Brushes.Black);
                double w = formattedText.Width;
                double w1 = formattedText1.Width;
                if (w1 > w) w = w1;
                w += 50;
                if (w < 250) w = 250;
                if (w > 1280) w = 1280;
                sources.AskYesNo1 W = new sources.AskYesNo1(title, message, message1, w, mode);
                W.Owner = App.Current.MainWindow;
                W.ShowDialog();
                if (W.com == 1)
                {
                    return MessageBoxResult.Yes;
                }
                else
                {
                    if (W.com == 2)
                    {
                        return MessageBoxResult.Cancel;
                    }
                    else
                    {
                        return MessageBoxResult.No;
                    }
                }
            }
            catch
            {
            }
            return MessageBoxResult.No;
        }

        /// <summary>
        /// Three-message variant. The widest of the three texts sets the dialog width. mode
        /// defaults to 0, and the result mapping matches the other variants.
        /// </summary>
        public MessageBoxResult TVTMessageBox(string message, string message1, string message2, string title, int mode = 0)
        {
            try
            {
                FormattedText formattedText = new FormattedText(
                    message,
                    CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface("Tahoma"),
                    14,
                    Brushes.Black);
                FormattedText formattedText1 = new FormattedText(
                    message1,
                    CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface("Tahoma"),
                    14,
                    Brushes.Black);
                FormattedText formattedText2 = new FormattedText(
                    message2,
                    CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface("Tahoma"),
                    14,
                    Brushes.Black);
                double w = formattedText.Width;
                double w1 = formattedText1.Width;
                double w2 = formattedText2.Width;
                if (w1 > w) w = w1;
                if (w2 > w) w = w2;
                w += 50;
                if (w < 250) w = 250;
                if (w > 1280) w = 1280;
                sources.AskYesNo2 W = new sources.AskYesNo2(title, message, message1, message2, w, mode);
                W.Owner = App.Current.MainWindow;
                W.ShowDialog();
                if (W.com == 1)
                {
                    return MessageBoxResult.Yes;
                }
                else
                {
                    if (W.com == 2)
                    {
                        return MessageBoxResult.Cancel;
                    }
                    else
                    {
                        return MessageBoxResult.No;
                    }
                }
            }
            catch
            {
            }
            return MessageBoxResult.No;
        }

        /// <summary>
        /// Both references are cleared first, so at most one is set afterwards. A sender of any
        /// other type leaves both null.
        /// </summary>
        public void getWIDParameters(object sender, EventArgs e)
        {
            this.wIDParametersNothing = null;
            this.wIDParameters = null;
            if (sender is sources.IDParametersNothing)
            {
                wIDParametersNothing = sender as sources.IDParametersNothing;
            }
            if (sender is sources.IDParameters)
            {
                wIDParameters = sender as sources.IDParameters;
            }
        }

        /// <summary>
        /// Stopping first makes the timer fire only once. The message is posted, not sent, so the
        /// main window handles it later with CMD_OPENMEDIA as its first parameter. A W1 without an
        /// HwndSource would make hwndSource null and throw here.
        /// </summary>
        private void timerForPageEdit_Tick(object sender, EventArgs e)
        {
            this.timerForPageEdit.Stop();

            HwndSource hwndSource = PresentationSource.FromVisual(W1) as HwndSource;
            PostMessage(hwndSource.Handle, 0x0400 + 118, (IntPtr)CMD_OPENMEDIA, (IntPtr)0);
        }

        /// <summary>
        /// The same pattern as getWIDParameters. The page-edit references are reset, and only the
        /// one matching the sender's type is kept.
        /// </summary>
        public void getWPageEdit(object sender, EventArgs e)
        {
            this.wPageEditNothing = null;
            this.wPageEdit = null;
            if (sender is sources.PageEditNothing)
            {
                wPageEditNothing = sender as sources.PageEditNothing;
            }
            if (sender is sources.PageEdit)
            {
                wPageEdit = sender as sources.PageEdit;
            }
        }

        /// <summary>
        /// The arguments are stored in fields before any early return. When
        /// afficheUniquementSiOuvert is true, a missing or closed editor panel ends the call
        /// without opening anything.
        /// </summary>
        public void openPageEdit(int num, string name, bool modeEdit, int id,bool afficheUniquementSiOuvert)
        {
            numForPageEdit = num;
            idForPageEdit = id;
            flForPageEdit = modeEdit;
            nameForPageEdit = name;
            if (wPageEditWindow == null)
            {
                if (afficheUniquementSiOuvert) return;
            }
            else
            {
                if (W1.DemoDockContainer.ClosedPanels != null && W1.DemoDockContainer.ClosedPanels.Count > 0)
                    if (W1.DemoDockContainer.ClosedPanels.Contains(wPageEditWindow))
                    {
                        if (afficheUniquementSiOuvert) return;
                    }
            }

            // In server mode the files needed by the page, either a template by name when id is 0
            // or the item by id, are gathered before opening. A false result cancels the opening.
            if (myTVTOptions.modeServer == 1)
            {
                string s = "";
                if (id == 0)
                {
                    s = "QuaviZoPage¤c:\\braralin\\TVTSTemplate\\" + name + ".xml";
                }
                else
                {
                    s = "QuaviZoPage¤c:\\braralin\\" + getFullName(id, true, false);
                }
                List<sources.TVTSInfoFile> l = new List<sources.TVTSInfoFile>();
                addToTVTSInfoFile(ref l, s, 3, 0);
                // The wait cursor covers the file gathering and is set back to the arrow right
                // after the call.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                int flEdit = 0;
                if (modeEdit) flEdit = 1;
                // specialEDesign is replaced on every server-mode call and is filled by the
                // gathering call.
                this.specialEDesign = new List<sources.TVTSInfoFile>();
                bool ok = getListeFichiersUtilisesParUnSchedule(l, 15, num, flEdit, id, name, null, null,specialEDesign);
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                if (!ok) return;
            }
            openPageEdit1(num, name, modeEdit, id);
        }
        /// <summary>
        /// Stores the target in the same fields and then shows it. A missing window is created and
        /// the rest is handed to a one-shot timer. An existing window is restored if closed and
        /// navigated directly.
        /// </summary>
        public void openPageEdit1(int num, string name, bool modeEdit, int id)
        {
            numForPageEdit = num;
            idForPageEdit = id;
            flForPageEdit = modeEdit;
            nameForPageEdit = name;
            if (wPageEditWindow == null)
            {
                openPageEdit(true);
                // SystemIdle priority plus the 1000 ms interval delays the tick until the new
                // panel has had time to be added and laid out.
                timerForPageEdit = new DispatcherTimer(DispatcherPriority.SystemIdle, Dispatcher);
                timerForPageEdit.Tick += new EventHandler(timerForPageEdit_Tick);
                timerForPageEdit.Interval = TimeSpan.FromMilliseconds(1000);
                timerForPageEdit.Start();
            }
            else
            {
                if (W1.DemoDockContainer.ClosedPanels != null && W1.DemoDockContainer.ClosedPanels.Count > 0)
                    if (W1.DemoDockContainer.ClosedPanels.Contains(wPageEditWindow))
                    {
                        W1.DemoDockContainer.DockController.Restore(wPageEditWindow);
                        W1.DemoDockContainer.DockController.Activate(wPageEditWindow);
                    }
                // num 0 shows the empty page unless one is already registered, and num 1 replaces
                // the editor. Other values only restore the window.
                switch (num)
                {
                    case 0:
                        if (this.wPageEditNothing == null)
                        {
                            sources.PageEditNothing fenetre = new sources.PageEditNothing();
                            wPageEditWindow.myFrame.NavigationService.Navigate(fenetre);
                        }
                        break;
                    case 1:
                        if (wPageEdit != null)
                        {
                            // The current editor checks for a changed template and closes its
                            // player before the frame moves on to a new PageEdit.
                            wPageEdit.verifieSiTemplateChange();
                            wPageEdit.closePlayer();
                        }
                        sources.PageEdit W = new sources.PageEdit(name, modeEdit, id);
                        wPageEditWindow.myFrame.NavigationService.Navigate(W);
                        break;
                }

            }
        }

        /// <summary>
        /// With no window, a new panel is added to the document container and activated if
        /// selected. A closed panel is restored. An open panel is closed and the reference cleared,
        /// so calling this on a visible editor hides it.
        /// </summary>
        public void openPageEdit(bool selected)
        {
            try
            {
                if (wPageEditWindow == null)
                {
                    wPageEditWindow = new sources.PageEditWindow();
                    W1.documentContainer.Add(wPageEditWindow);
                    if (selected)
                    {
                        W1.DemoDockContainer.DockController.Activate(wPageEditWindow);
                    }
                }
                else
                {
                    if (W1.DemoDockContainer.ClosedPanels != null && W1.DemoDockContainer.ClosedPanels.Count > 0)
                        if (W1.DemoDockContainer.ClosedPanels.Contains(wPageEditWindow))
                        {
                            W1.DemoDockContainer.DockController.Restore(wPageEditWindow);
                            if (selected)
                            {
                                W1.DemoDockContainer.DockController.Activate(wPageEditWindow);
                            }
                            return;
                        }

                    // This point is reached only when the window exists and is not among the
                    // closed panels.
                    W1.DemoDockContainer.DockController.Close(wPageEditWindow);
                    wPageEditWindow = null;
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("openPageEditWindow error:"+e.Message);
                // Clearing the reference after a failure makes the next call build a fresh window.
                wPageEditWindow = null;
            }
        }

        /// <summary>
        /// Opens the schedule-group window. If it exists, pending changes are checked while the
        /// previous ID is still set, and only then is the new ID stored and its parameters loaded.
        /// </summary>
        public void openScheduleGroupParameters(int id,bool sel)
        {
            this.openScheduleGroupWindow(sel,true);
            if (this.wscheduleGroupParameters != null)
            {
                wscheduleGroupParameters.chercheModifs();
                this.scheduleGroupParametersID = id;
                wscheduleGroupParameters.putParameters();
            };
        }
    }
}
