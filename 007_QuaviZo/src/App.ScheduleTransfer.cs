/*
 * Handles several application-level jobs on the shared media-item dictionary `mil` and the
 * schedule columns in `TVT.tvt.sl`. It rewrites display options from a schedule level's resolution
 * settings, replaces or imports schedule grids, and resolves or creates media-item IDs from file
 * paths. It queues file transfers to a server, exports a schedule through an external command
 * process, and walks design folders recursively. Several routines temporarily point
 * `TVT.BraraLinDir` and `TVT.VideosDir` at the local user copy and put them back afterwards. Code
 * that reads those roots in between sees the swapped values. Media items are found by linear scans
 * over `mil`, where `level` holds the parent item's key and `dirType`/`type` tell folders from
 * files and media kinds apart.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;
using QuaviZo.sources;

namespace QuaviZo
{
    public partial class App : System.Windows.Application
    {
        #region sl param
        /// <summary>
        /// Copies optionsp1.opt to optionsp2.opt with resolution, layout and load-mode values taken
        /// from the schedule level `sln`. It returns true only when the file was read, was not
        /// empty and was written back. Level 0, a null level, a level without bit 1 in `resFlags`,
        /// empty content and any exception all give false. Any exception, including a failed
        /// lookup, a missing file or an IO error, is caught and logged.
        /// </summary>
        public bool modifieOptionsP2(int sln)
        {
            TVT.AjouteDebug("modifieOptionsP2:"+sln.ToString());
            if (sln == 0) return false;
            try
            {
                ScheduleLevels sl = sll[sln];
                if (sl == null)
                {
                    TVT.AjouteDebug("modifieOptionsP2: return because SL is null!");
                    return false;
                }

                // Bit 1 of `resFlags` turns on the per-level resolution override. Without it the
                // options file is left as it is.
                if((sl.resFlags & 1) == 0)
                {
                    TVT.AjouteDebug("modifieOptionsP2: return!");
                    return false;
                }

                TVT.AjouteDebug("modifieOptionsP2: TVT.BraraLinLocalTempDirectory=" + TVT.BraraLinLocalTempDirectory);
                // lire optionsp1.opt
                string op1 = TVT.BraraLinLocalTempDirectory + "\\prive\\optionsp1.opt";
                System.IO.StreamReader sre1 = new System.IO.StreamReader(op1, System.Text.Encoding.Default);
                string content = sre1.ReadToEnd();
                sre1.Close();
                sre1.Dispose();
                if (content != null && content != "")
                {
                    // Each block below replaces the value after a key such as "V401," up to the
                    // next key. The tail `f` starts two characters before the next key, so
                    // whatever two characters separate entries are kept. For example,
                    // "V401,800\r\nV402,600" with scrx=1920 becomes "V401,1920\r\nV402,600". The
                    // value is replaced only when both the key and the following key are found.
                    int i = content.IndexOf("V401,");
                    if (i != -1)
                    {
                        string s = content.Substring(i + 5, 1);
                        int j = content.IndexOf("V402,");
                        if (j != -1)
                        {
                            j = j - 2;
                            string d = content.Substring(0, i);
                            string f = content.Substring(j);
                            content = d + "V401," + sl.scrx.ToString() + f;
                        }
                    }
                    i = content.IndexOf("V402,");
                    if (i != -1)
                    {
                        string s = content.Substring(i + 5, 1);
                        int j = content.IndexOf("V403,");
                        if (j != -1)
                        {
                            j = j - 2;
                            string d = content.Substring(0, i);
                            string f = content.Substring(j);
                            content = d + "V402," + sl.scry.ToString() + f;
                        }
                    }
                    // V134 and V135 are offsets, so the level's value is added to the one already
                    // in the file rather than replacing it. With "V134,10" and resDx=5 the result
                    // is "V134,15". If the old value is empty or does not parse, `p` stays 0 and
                    // only resDx is written.
                    i = content.IndexOf("V134,");
                    if (i != -1)
                    {
                        string s = content.Substring(i + 5, 1);
                        int p = 0;
                        int j = content.IndexOf("V135,");
                        if (j != -1)
                        {
                            string s2 = "";
                            j = j - 2;
                            // The length check skips parsing when the next key comes directly
                            // after "V134,", leaving nothing between them.
                            if ((j - (i+5)) > 0)
                            {
                                s2 = content.Substring(i+5, j-(i + 5));
                                try
                                {
                                    p = int.Parse(s2);
                                } catch { }
                            }
                            string d = content.Substring(0, i);
                            string f = content.Substring(j);
                            int val = sl.resDx + p;
                            content = d + "V134," + val.ToString() + f;
                        }
                    }
                    i = content.IndexOf("V135,");
                    if (i != -1)
                    {
                        string s = content.Substring(i + 5, 1);
                        int p = 0;

                        int j = content.IndexOf("V136,");
                        if (j != -1)
                        {
                            string s2 = "";
                            j = j - 2;
                            if ((j - (i+5)) > 0)
                            {
                                s2 = content.Substring(i+5, j-(i + 5));
                                try
                                {
                                    p = int.Parse(s2);
                                } catch { }
                            }
                            string d = content.Substring(0, i);
                            string f = content.Substring(j);
                            int val = sl.resDy + p;
                            content = d + "V135," + val.ToString() + f;
                        }
                    }
                    // V136 and V137 take the level's `resTx`/`resTy`. A value of 0 means unset and
                    // falls back to the screen size `scrx`/`scry`.
                    i = content.IndexOf("V136,");
                    if (i != -1)
                    {
                        string s = content.Substring(i + 5, 1);
                        int j = content.IndexOf("V137,");
                        if (j != -1)
                        {
                            j = j - 2;
                            string d = content.Substring(0, i);
                            string f = content.Substring(j);
                            int val = sl.resTx;
                            if (val == 0) val = sl.scrx;
                            content = d + "V136," + val.ToString() + f;
                        }
                    }
                    i = content.IndexOf("V137,");
                    if (i != -1)
                    {
                        string s = content.Substring(i + 5, 1);
                        int j = content.IndexOf("V138,");
                        if (j != -1)
                        {
                            j = j - 2;
                            string d = content.Substring(0, i);
                            string f = content.Substring(j);
                            int val = sl.resTy;
                            if (val == 0) val = sl.scry;
                            content = d + "V137," + val.ToString() + f;
                        }
                    }

                    // V505 is always forced to 0 whenever both it and V506 are present.
                    i = content.IndexOf("V505,");
                    if (i != -1)
                    {
                        string s = content.Substring(i + 5, 1);
                        int j = content.IndexOf("V506,");
                        if (j != -1)
                        {
                            j = j - 2;
                            string d = content.Substring(0, i);
                            string f = content.Substring(j);
                            content = d + "V505,0" + f;
                        }
                    }

                    // The load mode is 0 by default, 1 with flag 4 and 2 with flag 8. Flag 8 is
                    // tested last, so it wins when both bits are set.
                    i = content.IndexOf("V854,");
                    if (i != -1)
                    {
                        string s = content.Substring(i + 5, 1);
                        int j = content.IndexOf("V855,");
                        if (j != -1)
                        {
                            j = j - 2;
                            string d = content.Substring(0, i);
                            string f = content.Substring(j);
                            int val = 0;
                            if ((sl.resFlags & 4) != 0)
                            {
                                val = 1; // load on one screen
                            }
                            if ((sl.resFlags & 8) != 0)
                            {
                                val = 2; // load on demand
                            }
                            content = d + "V854," + val.ToString() + f;
                        }
                    }

                    // sauvegarde optionsp2.opt
                    op1 = TVT.BraraLinLocalTempDirectory + "\\prive\\optionsp2.opt";
                    // The whole rewritten text replaces optionsp2.opt (append is false), using the
                    // same default encoding it was read with.
                    using (StreamWriter sw = new StreamWriter(op1, false, System.Text.Encoding.Default))
                    {
                        sw.Write(content);
                    }

                    return true;
                }
                else
                {
                    TVT.AjouteDebug("modifieOptionsP2: cannot load!");
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("error in modifieOptionsP2:"+e.Message.ToString());
            }
            return false;
        }
        #endregion

        #region schedule
        /// <summary>
        /// Replaces schedule column `colonne` (1-based, so slot colonne-1) with a freshly created
        /// schedule. When the slot already holds a schedule whose STypeTrouve is 0, a transformed
        /// copy is first put on the clipboard. It is wrapped as a type-3 copy object, so the
        /// previous grid can be pasted back.
        /// </summary>
        public void newGrille(int colonne)
        {
            if (TVT.tvt.sl[colonne - 1] != null && TVT.tvt.sl[colonne - 1].STypeTrouve == 0)
            {
                sources.myCopyClass dd = new sources.myCopyClass();
                dd.type = 3;
                dd.s = copySchedule(TVT.tvt.sl[colonne - 1]);
                transformeSchedule(dd.s);
                string clip = TVT.SerializeObject(dd);
                System.Windows.Clipboard.Clear();
                System.Windows.Clipboard.SetData(System.Windows.DataFormats.Serializable, clip);
            }
            
            // The new schedule is created whether or not a backup was put on the clipboard.
            TVT.tvt.sl[colonne - 1] = creeSchedule(colonne - 1);
        }
        #endregion

        #region part
        /// <summary>
        /// Writes two diagnostic lists about the parent links in `mil` to the part debug log. The
        /// first holds items whose `level` names a parent key that is not in the dictionary. The
        /// second holds items whose `level` equals their own Compteur, which makes them their own
        /// parent. Root items with level 0 are never reported.
        /// </summary>
        public void getIDPbs()
        {
            AjouteDebugPart("getIDPbs count=" + mil.Count.ToString());
            string s1 = "";
            string s2 = "";
            List<int> idsDone = new List<int>();
            foreach (int id in mil.Keys)
            {
                int p = mil[id].level;
                if (p != 0)
                {
                    if (!mil.ContainsKey(p))
                    {
                        s1 += mil[id].Compteur.ToString()+"," + mil[id].name + "\r\n";
                        idsDone.Add(mil[id].Compteur);
                    }
                    else
                    {
                        if (mil[id].Compteur == mil[id].level)
                        {
                            s2 += mil[id].Compteur.ToString()+"," + mil[id].name + "\r\n";
                            idsDone.Add(mil[id].Compteur);
                        }
                    }
                }
            }
            AjouteDebugPart("ids sans parent:" + s1);
            AjouteDebugPart("ids récursif:" + s2);
        }

        #region creeIDFromName
        /// <param name="type">0=Designs | 1=Videos</param>
        /// <param name="name">Fullname of directory or medialitem</param>
        /// <param name="searchDir">true if name is for directory</param>
        public int getIDFromName(int type,string name, bool searchDir)
        {
            // The name is reduced to a path relative to the library root before comparison. A
            // hard-coded c:\braralin prefix is tried first, then the configured root. The root is
            // the local user directory in server mode 1.
            string s;

            // Type 0 strips design paths and type 1 strips video paths. Any other type keeps
            // `name` unchanged, so the comparison below is against the raw name.
            switch(type)
            {
                case 0:
                    s = "c:\\braralin\\";
                    if (stringStartWith(name, s)) // on teste C:\\braralin\\
                    {
                        // The hard-coded prefix ends with a backslash, so cutting its length
                        // leaves a relative path. For example, "c:\braralin\Designs\a" becomes
                        // "Designs\a".
                        name = name.Substring(s.Length);
                    } else
                    {
                        if(TVT.modeServer==1)
                            s = TVT.BraraLinLocalUserDirectory;
                        else
                            s = TVT.BraraLinDir;
                        if(stringStartWith(name, s)) // on teste c:\\braralin (indique par TVTDIR, ou par defaut C:\\braralin)
                        {
                            // The configured root is compared without a trailing separator, so one
                            // extra character is skipped to drop the backslash after it.
                            name = name.Substring(s.Length + 1);
                        }
                    }
                    break;
                case 1:
                    s = "c:\\braralin\\videos\\";
                    if (stringStartWith(name, s)) // on teste C:\\braralin\\
                    {
                        name = name.Substring(s.Length);
                    }
                    else
                    {
                        if(TVT.modeServer==1)
                            s = TVT.BraraLinLocalUserDirectory;
                        else
                            s = TVT.VideosDir; // (indique par TVTDIR, ou par defaut C:\\braralin)
                        if(stringStartWith(name, s)) // on teste c:\\braralin (indique par TVTDIR, ou par defaut C:\\braralin)
                        {
                            name = name.Substring(s.Length + 1);
                        }
                    }
                    break;
                default:
                    break;
            }

            // Linear search over every media item. It matches folders (dirType 1) or files
            // (dirType 0) of the same type whose relative full name equals `name`, ignoring case.
            // It returns the dictionary key of the first match, or 0 when there is none.
            foreach (int det in mil.Keys)
            {
                if (searchDir)
                {
                    if (mil[det].dirType == 1 && mil[det].type == type)
                    {
                        string name2 = getFullName(mil[det].compteur, true, false);
                        if (string.Compare(name2, name, StringComparison.OrdinalIgnoreCase) == 0) // same file
                        {
                            return det;
                        }
                    }
                }
                else
                {
                    if (mil[det].dirType == 0 && mil[det].type == type)
                    {
                        string name2 = getFullName(mil[det].compteur, true, false);
                        if (string.Compare(name2, name, StringComparison.OrdinalIgnoreCase) == 0) // same file
                        {
                            return det;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Finds or creates the media item for `filename` and returns its ID, or 0 on failure. It
        /// picks a starting level, reduces the name to a path relative to the media root and
        /// creates any folders in that path. It then reuses an existing item or creates, registers
        /// and displays a new one. With `returnOnlyID` it stops after the lookup and never creates
        /// the item itself. Folders in the path may still be created before that point.
        /// </summary>
        public int creeIDFromName(string filename, int type, bool fullName, bool masterLevel,bool returnOnlyID = false)
        {
            int index;
            int itemID = 0;
            bool externalCS = false;
            string path = "";

            try
            {

                // on cherche le level dans lequel il faut placer le fichier
                int ai = 0;
                // A path starting with two backslashes that is outside BraraLinDir goes to a
                // registered external server entry. The entry must be a root item (level 0,
                // dirType 2, video type) whose name prefixes the path. Server mode 3 never takes
                // this route.
                if (TVT.modeServer != 3 && !filename.StartsWith(TVT.BraraLinDir, StringComparison.OrdinalIgnoreCase) && filename.StartsWith("\\\\", StringComparison.OrdinalIgnoreCase))
                {
                    // cas spécial: le media est un M$ path (\\):
                    // chercher un CS qui correspond avec le premier dossier du chemin
                    foreach (int eia in mil.Keys)
                    {
                        if (mil[eia].level == 0 && mil[eia].dirType == 2 && mil[eia].type == 1) // directory is a server (in ScheduleLevel)
                        {
                            if (filename.StartsWith(mil[eia].name, StringComparison.OrdinalIgnoreCase)) // same name
                            {
                                // `path` becomes the server entry name, and `externalCS` stops the
                                // video case below from overwriting it with VideosDir.
                                path = mil[eia].name;
                                ai = eia;
                                externalCS = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (!masterLevel)
                    {
                        // Without a match, `ai` stays 0 in the UNC branch. In this branch it comes
                        // from the starting level or, for `masterLevel`, from the item found by
                        // `chercheMediaItemID(1, type)`.
                        ai = getStartingLevel(type);
                    }
                    else
                    {
                        ai = chercheMediaItemID(1, type);
                    }
                }

                LoadOnDemandDemoControl myOIP = null;
                int d = 0;
                // Sets the media root and tree control for each type. `d` is passed on to folder
                // creation and is 1 for types kept with their extension. Type 6 has no tree
                // control and any other type keeps the earlier `path` with a null control, so no
                // tree update happens for them.
                switch (type)
                {
                    case 0: // design
                        path = TVT.BraraLinDir + "\\Designs";
                        myOIP = W1.myLoadOnDemand; // design
                        d = 1;
                        break;
                    case 1: // video
                        if (!externalCS) // path not M$ path in videoDir
                        {
                            path = TVT.VideosDir;
                        }                       
                        myOIP = W1.myLoadOnDemand1; // video
                        d = 0;
                        break;
                    case 3: // on command
                        path = TVT.BraraLinDir + "\\Commands";
                        myOIP = W1.myLoadOnDemand2; // command
                        d = 1; // with extension
                        break;
                    case 4: // e-design
                        path = TVT.BraraLinDir + "\\Templates";
                        myOIP = W1.myLoadOnDemand3; // e-design
                        d = 1;
                        break;
                    case 5: // on database
                        path = TVT.BraraLinDir + "\\misc\\Databases";
                        myOIP = W1.myLoadOnDemand4; // Databases
                        d = 1;
                        break;
                    case 6: // template TVTSTemplate with gp
                        path = TVT.BraraLinDir + "\\TVTSTemplate";
                        d = 1;
                        break;
                }
                if (fullName)
                {
                    // A full name outside the chosen root returns 0 at once. Otherwise the root
                    // and its following backslash are cut off, so "<VideosDir>\news\a.mp4" becomes
                    // "news\a.mp4".
                    if (!filename.StartsWith(path, StringComparison.InvariantCultureIgnoreCase)) return 0;  // pas dans BraraLin
                    index = path.Length;
                    path = filename.Substring(index + 1);
                }
                else
                {
                    path = filename;
                    // A relative name with two leading backslashes keeps just one of them.
                    if (path.StartsWith("\\\\", StringComparison.OrdinalIgnoreCase))
                    {
                        path = path.Substring(1);
                    }
                }

                index = path.IndexOf('\\');
                if (index == -1)
                {
                }
                else
                {
                    // When the relative path contains a folder, `creeDirectoryFromName` walks or
                    // creates those folders under `ai`. It updates `path` by reference and returns
                    // the level that should hold the file. 0 aborts the whole call.
                    ai = creeDirectoryFromName(myOIP, ref path, ai, type, d);
                    if (ai == 0) return 0;
                }
                // test si media existe déjà
                itemID = chercheMediaItemIDFromName(path, ai);
                if(returnOnlyID) return itemID;
                
                if (itemID == 0)
                {
                    // Creation is refused, returning 0, when `autoriseMediaItems` rejects the
                    // parent level.
                    if (!autoriseMediaItems(mil[ai], true)) return 0;

                    MediaItems ii = createMediaItems(ai, type, 0, TVT.selectedCompaniesLevel, "", path, 0, false, "");
                    if (ii != null)
                    {
                        // New items are keyed by their `compteur`, which is also the ID returned.
                        mil.Add(ii.compteur, ii);
                        if (type == 1)
                        {
                            string fn = TVT.BraraLinLocalUserDirectory + "\\videos\\" + getFullName(ii.compteur, true, false);
                            string ext = System.IO.Path.GetExtension(fn);
                            // A video item with an .xml extension is a parameter file. Its params
                            // type and var1 set the subtype. Type 0 maps var1 3, 4, 5, 6, 9 and 10
                            // to named kinds and anything else to "url". Type 1 gives "kiss" for
                            // var1 2 and "stream" otherwise.
                            if (string.Compare(ext, ".xml", StringComparison.OrdinalIgnoreCase) == 0) // awesomium
                            {
                                sources.TVTAwesomiumParams tap = new sources.TVTAwesomiumParams();
                                tap = tap.load(fn);
                                if (tap != null)
                                {
                                    if (tap.type == 0)  // IWP 
                                    {
                                        switch (tap.var1)
                                        {
                                            case 3:
                                                ii.subtype = "question";
                                                break;
                                            case 4:
                                                ii.subtype = "cinema";
                                                break;
                                            case 5:
                                                ii.subtype = "meteo";
                                                break;
                                            case 6:
                                                ii.subtype = "rss";
                                                break;
                                            case 9:
                                                ii.subtype = "mapbox";
                                                break;
                                            case 10:
                                                ii.subtype = "sharepoint";
                                                break;
                                            default:
                                                ii.subtype = "url";
                                                break;
                                        }
                                    }
                                    if (tap.type == 1)  // IPTV
                                    {
                                        if (tap.var1 == 2)
                                        {
                                            ii.subtype = "kiss";
                                        }
                                        else
                                        {
                                            ii.subtype = "stream";
                                        }
                                    }

                                    // The arguments are rebuilt and the item is saved only when
                                    // the parameter file loaded, so a failed load leaves the new
                                    // item without a subtype.
                                    ii.faitArgument();
                                    ii.change = true;
                                    updateModifsMediaItems(ii, false, false);
                                }
                            }
                        }

                        itemID = ii.compteur;
                        if (myOIP != null) myOIP.addElement(mil[ai]._tvivm, itemID);
                    }
                }
                else
                {
                    // An existing item is not created again. Its tree node is only refreshed
                    // through `changeNode` with mode 1.
                    if (myOIP != null) myOIP.changeNode(mil[itemID]._tvivm, 1);
                }

                if (itemID != 0)
                {
                    // Runs for both new and existing items, but not for the `returnOnlyID` path,
                    // which returned earlier.
                    finChangementPourMediaItem(0, 2, mil[itemID].compteur, 4);
                }
            }
            catch (Exception e)
            {
                // On an exception `itemID` keeps whatever it held, so a failure after creation can
                // still return a non-zero ID.
                if(e.Message != null) TVTMessageBox("creeIDFromName error! " + e.Message);
            }

            return itemID;
        }

        
        #endregion


        #endregion

        #region transfer
        // ------------ transfer -------------------
        public void ImportScheduleZipToServer(string s, int colonne,string scheduleLevelName, string racineElt, string defaultMediaPath)
        {
            string path = System.IO.Path.GetDirectoryName(s);
            string f = System.IO.Path.GetFileName(s);
   
            List<sources.transferClass> d = new List<sources.transferClass>();
            sources.transferClass ltr = new sources.transferClass();
            ltr._sourceFilename = s;
            ltr._destFilename = "prive\\temp\\" + f;
            ltr._mustUnzip = false; 
            ltr._mode = 1;
            ltr._afaire = 11; // 11 = import on the server once sent (finTransfert)
            ltr._status = 0;
            ltr._typeSource = 2;
            ltr.var1 = colonne;
            ltr.vars1 = scheduleLevelName;
            ltr.vars2 = racineElt;
            ltr.vars3 = defaultMediaPath;
            d.Add(ltr);
            openTransferWindow(d);
        }

        /// <summary>
        /// Sends the media file of `mei` to the server in server modes other than 0 and 3. In modes
        /// 0 and 3 it only makes sure a low-resolution file exists. A null item or one with
        /// compteur 0 is ignored in server modes.
        /// </summary>
        public void updateMedia(MediaItems mei)
        {
            if (TVT.modeServer != 0 && TVT.modeServer != 3)
            {
                if (mei != null && mei.compteur != 0)
                {
                    List<sources.transferClass> d = new List<sources.transferClass>();
                    sources.transferClass ltr = new sources.transferClass();
                    // The local source is the item's relative path under the user's videos folder,
                    // and the server destination is that same relative path.
                    ltr._sourceFilename = TVT.BraraLinLocalUserDirectory + "\\videos\\" + getFullName(mei.compteur, true, false);
                    ltr._destFilename = getFullName(mei.compteur, true, false);
                    ltr._mode = 1;
                    ltr._afaire = 2; // upload
                    System.IO.FileInfo fi = new System.IO.FileInfo(ltr._sourceFilename);
                    // The local write time is sent along and set on the server copy, so both sides
                    // carry the same modification time.
                    ltr._lastModified = fi.LastWriteTime;
                    ltr._mustSetLastModified = true;
                    ltr._mei = mei;
                    ltr._status = 0;
                    ltr._typeSource = 1; //  0:simple cut (stream not stored) , 1: cut with stream, 2: server zip cut, 3:version TVT, 4: bin to cut           
                    ltr._mustVLC = false;
                    d.Add(ltr);
                    openTransferWindow(d);
                }
            }
            else
            {
                createLowResFile(mei, false, true); // always check for lowres file
            }
        }

        // cycle vidéo transcription create CSV and upload.
        public void updateExcelFile(MediaItems mei)
        {
            if (TVT.modeServer != 0 && TVT.modeServer != 3)
            {
                if (mei != null && mei.compteur != 0)
                {
                    // Two transfers are queued in order: the CSV first, then the media file
                    // itself.
                    List<sources.transferClass> d = new List<sources.transferClass>();
                    sources.transferClass ltr;

                     // file .csv                 
                    string fi = getFullName(mei.compteur, true, false);
                    string path = System.IO.Path.GetDirectoryName(fi);
                    string rp = "";
                    // The CSV sits in a temp subfolder next to the item, with the same base name.
                    // "news\clip.hvmp" gives "news\temp\clip.csv", and an item at the root gives
                    // "temp\clip.csv".
                    if (path == null || path == "")
                        rp = "temp\\" + System.IO.Path.GetFileNameWithoutExtension(fi) + ".csv";
                    else
                        rp = path + "\\temp\\" + System.IO.Path.GetFileNameWithoutExtension(fi) + ".csv";

                    ltr = new sources.transferClass();
                    ltr._sourceFilename = TVT.BraraLinLocalUserDirectory + "\\videos\\" + rp;
                    ltr._destFilename = rp;
                    ltr._mode = 1;
                    // The CSV uses `_afaire` 0 and carries no modification time, unlike the media
                    // file below.
                    ltr._afaire = 0; // upload
                    ltr._mei = mei;
                    ltr._status = 0;
                    ltr._typeSource = 1; 
                    d.Add(ltr);

                    // file .hvmp
                    ltr = new sources.transferClass();
                    ltr._sourceFilename = TVT.BraraLinLocalUserDirectory + "\\videos\\" + getFullName(mei.compteur, true, false);
                    ltr._destFilename = getFullName(mei.compteur, true, false);
                    ltr._mode = 1;
                    ltr._afaire = 2; // upload
                    System.IO.FileInfo fi2 = new System.IO.FileInfo(ltr._sourceFilename);
                    ltr._lastModified = fi2.LastWriteTime;
                    ltr._mustSetLastModified = true;
                    ltr._mei = mei;
                    ltr._status = 0;
                    ltr._typeSource = 1; //  0:simple cut (stream not stored) , 1: cut with stream, 2: server zip cut, 3:version TVT, 4: bin to cut           
                    ltr._mustVLC = false;
                    d.Add(ltr);

                    openTransferWindow(d);
                }
            }
            else
            {
                createLowResFile(mei, false, true); // always check for lowres file
            }
        }

        /// <summary>
        /// Asks the server service to import a schedule zip already present there, using command 4
        /// sent through `generic(106, ...)`. Success restarts the automatic publish timer. An error
        /// string from the service is logged and shown, and `v1 == 1` shows message 1355 instead.
        /// Exceptions only show a message box.
        /// </summary>
        public void ImportScheduleZipOnServer(string s, int colonne, bool modeHTTPOnly, string scheduleLevelName, string racineElt, string defaultMediaPath)
        {
            try
            {
                BraraLinService.BraraLinResponseByte tr = new BraraLinService.BraraLinResponseByte();
                initBraraLinResponseByte(ref tr);
                tr.v1 = 4; // CMD_IMPORTSCHEDULEZIPONSERVER
                tr.v2 = colonne;
                tr.v3 = selectedScheduleLevel;
                tr.s1 = s;
                tr.s2 = scheduleLevelName;
                tr.s4 = racineElt; // racine elt on server
                tr.s5 = defaultMediaPath;
                // These flags are set before the call and stay set even when the service reports
                // an error.
                exportOnServer = false;
                mustUpdateAll = true;

                // When bit 0x10000000 of bufVX[3] is set, the request asks the server to run the
                // import as a service.
                if ((TVT.tvt.tvto.bufVX[3] & 0x10000000) != 0)
                    tr.s3 = "service";  //  script python mode service
                BraraLinService.BraraLinResponseByte tr1 = generic(106, tr);
                if (tr1.error != null)
                {
                    string s2 = "ImportScheduleZipOnServer service error:  " + tr1.error;
                    TVT.AjouteDebug(s2);
                    TVTMessageBox(s2);
                }
                else
                {
                    if (tr1.v1 == 1)
                    {
                        TVTMessageBox(TVT.getMessage(1355));
                    }
                    else
                    {
                        // automatic publish
                        if(W1.messageTimerForPublish!=null)
                        {
                            // Any running publish timer is stopped and dropped before
                            // `startTimerForPublish`, so only one timer runs after the import.
                            W1.messageTimerForPublish.Stop();
                            W1.messageTimerForPublish = null;
                        }

                        TVTMessageBox(TVT.getMessage(2327));
                        W1.startTimerForPublish();
                    }
                }
            }
            catch (Exception e)
            {
                TVTMessageBox("ImportScheduleZipOnServer error " + e.Message.ToString());
            }
        }
        /// <summary>
        /// Imports a schedule zip locally in two phases. The first phase unpacks it and creates the
        /// level. The level list is then rebuilt, and the grid phase runs with the library roots
        /// optionally redirected. Afterwards the groups, modification state, grid and media
        /// directory are refreshed.
        /// </summary>
        public void ImportScheduleZip(string s, int colonne, bool modeHTTPOnly, string scheduleLevelName, string racineElt, string defaultMediaPath)
        {
            try
            {
                ImportScheduleZipP1(s, scheduleLevelName, racineElt, defaultMediaPath);
                // Rebuilding the level list can change `selectedScheduleLevel`, so the value is
                // saved and put back before the second phase uses it.
                int scheduleLevel = selectedScheduleLevel;
                W1.initScheduleLevelsList(1, true,0);
                selectedScheduleLevel = scheduleLevel;

                string old = TVT.BraraLinDir;
                string old2 = TVT.VideosDir;
                try
                {
                    // In HTTP-only mode the library roots point at the local user copy during the
                    // import. If ImportScheduleZip2 throws, the catch puts them back.
                    if (modeHTTPOnly)
                    {
                        TVT.BraraLinDir = TVT.BraraLinLocalUserDirectory;
                        TVT.VideosDir = TVT.BraraLinLocalUserDirectory + "\\videos";
                    }
                    ImportScheduleZip2(colonne,scheduleLevelName);

                    if (modeHTTPOnly)
                    {
                        TVT.BraraLinDir = old;
                        TVT.VideosDir = old2;
                    }
                }
                catch (Exception e)
                {
                    if (modeHTTPOnly)
                    {
                        TVT.BraraLinDir = old;
                        TVT.VideosDir = old2;
                    }
                    TVTMessageBox("ImportScheduleZip error1 " + e.Message.ToString());
                }

                // These refreshes also run after an error in the second phase, because that error
                // is caught inside.
                W1.myScheduleGroupsControl.initControl();

                W1.regardeModif(1, true);
                W1.updateGrille(0, true,2);
                scanneMediaItemsDirectory(0, 0, 0);
            }
            catch (Exception e)
            {
                TVTMessageBox("ImportScheduleZip error " + e.Message.ToString());
            }
        }
        #endregion

        #region design
        /// <summary>
        /// Copies design `designID` into the folder `destLevelID` with type 0 and messages on, and
        /// adds the copy to the design tree. It returns the new ID, or 0 when the copy failed, in
        /// which case the tree is left alone.
        /// </summary>
        public int copieDesign(int designID,int destLevelID)
        {
            string fn1 = getFullName(designID, true, false);
            string fn2 = getFullName(destLevelID, true, false);
            int newid = copyMediaItem(destLevelID, designID, 0, true);
            if (newid != 0)
            {
                W1.myLoadOnDemand.addNode(mil[destLevelID]._tvivm, newid);
            }

            return newid;
        }

        /// <summary>
        /// Copies a database item into `destLevelID` with type 5 and adds it to the database tree.
        /// Messages are shown only when asked. It returns the new ID or 0.
        /// </summary>
        public int copieDatabase(int designID, int destLevelID,bool doitAfficherMessage)
        {
            string fn1 = getFullName(designID, true, false);
            string fn2 = getFullName(destLevelID, true, false);
            int newid = copyMediaItem(destLevelID, designID, 5, doitAfficherMessage);
            if (newid != 0)
            {
                W1.myLoadOnDemand4.addNode(mil[destLevelID]._tvivm, newid);
            }

            return newid;
        }
        #endregion

        #region import
        /// <summary>
        /// Builds schedule column `colonne` from a playlist XML file. Entries are matched by file
        /// name to media items in the selected level. It sets each matched item's logo, clock and
        /// ticker flags, and appends one schedule item per match to a single all-day element.
        /// Entries with no matching media are skipped silently. Any error is logged and shown.
        /// </summary>
        public void ImportChyro(string filename, int colonne)
        {
            try
            {
                chyro.playlist myDeserializedClass = null;
                // lecture entière du fichier comme UTF8
                StreamReader sr = new StreamReader(filename, System.Text.Encoding.UTF8);
                string s = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                // The schema attributes are removed and the root element is renamed to "playlist",
                // so that `XmlSerializer` maps the document onto `chyro.playlist`.
                s = s.Replace("xsi:schemaLocation=\"http://www.chyro.fr/PLAYLIST/chyro.xsd \"", "");
                s = s.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "");
                s = s.Replace("chyro_playlist", "playlist");
                XmlSerializer xml = new XmlSerializer(typeof(chyro.playlist));
                MemoryStream stream = new MemoryStream(StringToUTF8ByteArray(s));
                myDeserializedClass = (chyro.playlist)xml.Deserialize(stream);

                if (myDeserializedClass != null && myDeserializedClass.schedule != null && myDeserializedClass.schedule.GetLength(0) > 0)
                {
                    // The existing grid is replaced only when at least one schedule entry was
                    // read. `newGrille` may put the old grid on the clipboard first.
                    newGrille(colonne);

                    TVT.AjouteDebug("Import Schedule1");
                    Schedule sc = TVT.tvt.sl[colonne - 1];
                    List<chyro.schedule> ctt = new List<chyro.schedule>();
                    ctt = myDeserializedClass.schedule.ToList();

                    TVT.AjouteDebug("Import Schedule3");

                    // ajouter un SElement 00:00:00->24:00:00
                    int s1 = ScheduleSettings.startHour * 60; // 00:00
                    int e1 = s1 + ((int)ScheduleSettings.nbHours * 60); // 23:59

                    SElement se = null;

                    // actuellement, on crée qu'un seul SElement qui correspond au range 00:00:00 -> 24:00:00
                    se = new SElement();
                    se.StartTime = creeDate(s1 * 60);
                    se.EndTime = heureFinJournee();
                    se.faitArgument();
                    sc.sel.Add(se);

                    // Media names are searched only inside the level returned by
                    // `getSelectedLevel(1)`, not the whole library.
                    int ay = getSelectedLevel(1);
                    int x = 0;

                    int al = myDeserializedClass.schedule.GetLength(0); // nb de elt chyro
                    for (x = 0; x < al; x++)
                    {
                        chyro.schedule st = ctt[x];

                        int d = chercheMediaItemIDFromName(st.file.name, ay);
                        if (d != 0) // trouvé
                        {
                            MediaItems i = mil[d];
                            SEItem seit = null;

                            // Each flag is 2 unless an event of the entry names that template,
                            // which sets it to 1. Every matched item is therefore written with all
                            // three flags set one way or the other.
                            int logo = 2;
                            int clock = 2;
                            int ticker = 2;

                            if (st.events != null && st.events.GetLength(0) > 0)
                            {
                                for (int eia = 0; eia < st.events.GetLength(0); eia++)
                                {
                                    if (st.events[eia].template == "logo") logo = 1;
                                    if (st.events[eia].template == "clock") clock = 1;
                                    if (st.events[eia].template == "tickerOn") ticker = 1;
                                }
                            }
                            i._logoOn = logo;
                            i._clockOn = clock;
                            i._tickerOn = ticker;
                            i.change = true;
                            updateModifsMediaItems(i, true, false);

                            # region se
                            seit = new SEItem();
                            seit.CompteurSEI = 0;  // id unique
                            seit.MediaItemID = d;  // must be set
                            seit.typeSEI = 1;      // SEI du media = SEItem.TYPE_MI = 1
                            seit.SEID = 0;         // must be set to id of SElement
                            seit._condSEI = "";
                            seit._uneFois = true;
                            int du = 0;
                            int et = 0;
                            int dmd = 0;
                            try
                            {
                                // Each timecode value is multiplied by 40, so "250" becomes 10000.
                                // A value that is missing or not an integer stays 0.
                                du = int.Parse(st.file.timecode.duration);
                                du = du * 40; // chyro to TVT time
                            }
                            catch
                            {

                            }
                            try
                            {
                                et = int.Parse(st.file.timecode.tcin);
                                et = et * 40; // chyro to TVT time
                            }
                            catch
                            {

                            }
                            try
                            {
                                dmd = int.Parse(st.file.timecode.tcout);
                                dmd = dmd * 40; // chyro to TVT time
                            }
                            catch
                            {

                            }
                            // Trim values are stored only when an in or out point is non-zero.
                            // var3 holds the item's own duration, and var4 holds the playlist
                            // duration.
                            if (et != 0 || dmd != 0)
                            {
                                seit.var1 = et;
                                seit.var2 = dmd;
                                seit.var3 = i.duration;
                                seit.var4 = du;
                            }

                            seit.faitArgument();
                            se.seil.Add(seit);
                            #endregion
                        }
                    }

                    TVT.AjouteDebug("Import Schedule fin");
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("Import Schedule ERROR:" + e.Message.ToString());
                TVTMessageBox(e.Message.ToString() + " 7");
            }
        }

        /// <summary>
        /// Exports schedule column `colonne` as a package through the external QuaviZoCommand.exe.
        /// It builds the schedule XML with `publishHead` and copies it to schedules\schedule.xml. A
        /// command file is then written, and the method waits for the process to exit. In server
        /// mode 1 it may publish first and it swaps the library roots to the local user copy, which
        /// are restored at the end.
        /// </summary>
        public void ExportScheduleZip(string s, int colonne, bool doit,bool doNotSaveMedias)
        {
            string old = TVT.BraraLinDir;
            string old2 = TVT.VideosDir;
            try
            {
                System.DateTime d = getDateSchedule(colonne - 1);
                if (TVT.modeServer == 1)
                {
                    if (doit)
                    {
                        bool b = publishPourExportHTTP(d, selectedScheduleLevel, colonne,s);
                        // A failed publish returns before the roots are swapped, so nothing needs
                        // restoring on this path.
                        if (!b) return;
                    }

                    TVT.BraraLinDir = TVT.BraraLinLocalUserDirectory;
                    TVT.VideosDir = TVT.BraraLinLocalUserDirectory + "\\videos";
                }

                string otherPath = "";
                List<string> titresIgnores = new List<string>();
                List<sources.TVTSInfoFile> lfichiers = new List<sources.TVTSInfoFile>();
                List<sources.TVTSInfoFile> lfichiers2 = new List<sources.TVTSInfoFile>();
                                   
                publishHead(d, selectedScheduleLevel, ref otherPath, ref titresIgnores, ref lfichiers2, ref lfichiers, true, 0, 0, false, false);

                // `publishHead` returns the path of the generated schedule in `otherPath`. An
                // empty path shows message 403 and nothing is exported.
                if (otherPath == null || otherPath == "")
                {
                    System.Windows.MessageBox.Show(TVT.getMessage(403));
                }
                else
                {
                    string fn2 = TVT.BraraLinDir + "\\schedules\\schedule.xml";
                    if (string.Compare(fn2, otherPath, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        System.IO.File.Copy(otherPath, fn2, true);
                    }

                    sources.EcranCommandParams sa = new sources.EcranCommandParams();
                    sa.typeCommande = 4; // enregistrer images et JSON file 
                    sa.nomGrille = fn2;
                    sa.scheduleLevel = s;

                    // `duration` carries the no-media flag to the command process: 1 skips saving
                    // the media, 0 includes them.
                    if (doNotSaveMedias)
                        sa.duration = 1;
                    else
                        sa.duration = 0;

                    System.Windows.Interop.HwndSource ss = (System.Windows.Interop.HwndSource)PresentationSource.FromVisual(Application.Current.MainWindow) as System.Windows.Interop.HwndSource;
                    // The main window's handle is passed in the command file so the external
                    // process can refer to it.
                    sa.hwnd = int.Parse(ss.Handle.ToString());
                    sa.write(TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\ecranCommand.xml");

                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = "QuaviZoCommand.exe";
                    string defaultE = TVT.BraraLinLocalDirectory + "\\prive";
                    info.WorkingDirectory = defaultE;
                    Process m_process = null;
                    info.UseShellExecute = true;
                    // `UseShellExecute` is true, so the executable is resolved by the shell with
                    // the prive folder as its working directory.
                    m_process = Process.Start(info);  // starts and wait
                    if (m_process != null)
                    {
                        // The window is kept responsive while waiting for the command process to
                        // exit, polling every 10 ms.
                        while (true)
                        {
                            if (m_process.HasExited) { break; }
                            Thread.Sleep(10);
                            DoEvents();
                        }
                    }
                    if (m_process != null)
                    {
                        if (!m_process.HasExited)
                        {
                            m_process.Kill();
                        }
                        m_process.Close();
                        m_process.Dispose();
                        m_process = null;
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) TVTMessageBox(e.Message.ToString() + " 9");
            }

            // The roots are restored after the try/catch, so an exception during the export still
            // leaves them as they were.
            if (TVT.modeServer == 1)
            {
                TVT.BraraLinDir = old;
                TVT.VideosDir = old2;
            }
        }
        #endregion

        #region utils

        /// <summary>
        /// Walks the design tree below level `id` depth-first. Subfolders (dirType 1) are recursed
        /// into. Each design file (dirType 0) adds one to `total` and has its paths rewritten from
        /// `cheminO` to `cheminD`, while `transformeCheminsDesign` updates `count`. Each level
        /// scans all of `mil`, so the cost grows with the number of items times the number of
        /// folders.
        /// </summary>
        public void updateDesigns(int id, string cheminO, string cheminD, ref int count, ref int total)
        {
            foreach (int det in mil.Keys)
            {
                if (mil[det].type == 0 && mil[det].dirType == 1 && mil[det].level == id)
                {
                    updateDesigns(mil[det].compteur, cheminO, cheminD, ref count, ref total);
                }
                if (mil[det].type == 0 && mil[det].dirType == 0 && mil[det].level == id)
                {
                    total++;
                    transformeCheminsDesign(mil[det].compteur, cheminO, cheminD, ref count);
                }
            }
        }

        /// <summary>
        /// Checks every design file below level `id` recursively and appends the results to
        /// `report`. It also runs `putUniqueIDInDesigns1` on each design. That call's counter and
        /// text are local and are thrown away.
        /// </summary>
        public void verifieDesign(int id, ref string report)
        {
            foreach (int det in mil.Keys)
            {
                if (mil[det].type == 0 && mil[det].dirType == 1 && mil[det].level == id)
                {
                    verifieDesign(mil[det].compteur, ref report);
                }
                if (mil[det].type == 0 && mil[det].dirType == 0 && mil[det].level == id)
                {
                    verifieDesignOne(mil[det].compteur, ref report);
                    int n = 0;
                    string rep = "";
                    putUniqueIDInDesigns1(mil[det], ref n, ref rep);
                }
            }
        }

        /// <summary>
        /// Walks the e-design items (type 4) below level `id` depth-first, rewriting paths from
        /// `cheminO` to `cheminD` in each file. It keeps no counters.
        /// </summary>
        public void updateEDesigns(int id, string cheminO, string cheminD)
        {
            foreach (int det in mil.Keys)
            {
                if (mil[det].type == 4 && mil[det].dirType == 1 && mil[det].level == id)
                {
                    updateEDesigns(mil[det].compteur,  cheminO, cheminD);
                }
                if (mil[det].type == 4 && mil[det].dirType == 0 && mil[det].level == id)
                {
                    transformeCheminsEDesign(mil[det].compteur, cheminO, cheminD);
                }
            }
        }
        #endregion

        /// <summary>
        /// Stores a media/replacement pair in the first free slot of five `command` pairs: 1/2,
        /// 3/4, 5/6, 7/8 and 9/10. A slot is free only when its first field equals "". A null field
        /// therefore counts as used. When all five are taken, the pair is dropped without notice.
        /// </summary>
        public void ajouteNewMediaPathToGP(sources.GeneralParams gp, string media,string newVal)
        {
            if(gp.command1=="")
            {
                gp.command1 = media;
                gp.command2 = newVal;
            } else
            if(gp.command3=="")
            {
                gp.command3 = media;
                gp.command4 = newVal;
            }
            else
            if(gp.command5=="")
            {
                gp.command5 = media;
                gp.command6 = newVal;
            }
            else
            if(gp.command7=="")
            {
                gp.command7 = media;
                gp.command8 = newVal;
            }
            else
            if(gp.command9=="")
            {
                gp.command9 = media;
                gp.command10 = newVal;
            }
        }
        
    }
}
