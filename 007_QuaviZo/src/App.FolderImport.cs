/*
 * Imports a folder as a new media item in the media tree. It then copies the folder, queues jobs
 * or opens a transfer window, depending on the server mode. The rest of the file exports a
 * schedule group to XML, gathers the files used by one day's schedule, pushes a parent's master
 * mode down the schedule-level tree, and publishes flagged videos as a zipped, serialized list to
 * a connected service. It also collects schedule levels for publication, adds a player PC level
 * with default parameters, and reads default resolution values from an options file. The methods
 * share state held on App: the dictionary mil of media items keyed by compteur, sll of schedule
 * levels, sgl of schedule groups, and the option buffers in TVT.tvt.tvto. getDefaultRes calls
 * testSiExisteOptionsP1 before reading, so the options file is in the temp folder first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using Microsoft.Win32;
using System.Globalization;
using System.Xml.Schema;
using Microsoft.VisualBasic.FileIO;
using Path = System.IO.Path;

using System.Runtime.Serialization.Json;

using System.Windows.Media;
using Image = System.Drawing.Image;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Cursors = System.Windows.Input.Cursors;
using Mouse = System.Windows.Input.Mouse;
using Clipboard = System.Windows.Clipboard;
using QuaviZo.sources;

namespace QuaviZo {
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : System.Windows.Application {
        //-------------------------------------------
        public int importMediaItemsAll(int ID, bool doitPictures) {
            // Returns the compteur of the media item it creates, or 0 when the user cancels, a
            // check fails or no level is selected. Once the item exists it is never removed, so
            // later failures still return its ID. A failed copy returns cc, and an exception
            // caught by the outer handler returns newMeiID.
            bool controlKey = false;
            // doitTest marks a source folder taken from the server locations. It skips the
            // videos-folder check, makes the thumbnail come from ChoixFichierSurFTP, and replaces
            // the local copy with a job or transfer that carries sourceDir.
            bool doitTest = false;
            // controlKey is set when Control alone is held; it switches the folder
            // choice from the free browser to the server locations below.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control) {
                controlKey = true;
            }
            TVT.AjouteDebug("importMediaItemsAll");
            // The same flags value goes both to getSelectedLevel and to createMediaItems below.
            int flags = 1;
            int _pTest = 0;
            int cc;
            // Stays 0 until the new item exists, so an exception raised before creation makes the
            // method return 0.
            int newMeiID = 0;
            try {
                MediaItems mee = null;
                string Title = TVT.getMessage(139);
                string description = "";
                // An ID of 0 means the caller leaves the choice to the current selection in the
                // tree.
                if (ID == 0) {
                    ID = getSelectedLevel(flags);
                }
                if (ID == 0) return 0;
                int ll = 0;
                // ll is the parent for the new item: for dirType 0 it is the selected item's level
                // field, otherwise the selected entry's own compteur.
                if (mil[ID].dirType == 0) {
                    ll = mil[ID].level;
                } else {
                    ll = mil[ID].compteur;
                }
                string sourceDir = "";
                // The free folder browser is used only without the Control key and outside
                // modeFenlezo 1; otherwise the folder must come from the configured server paths.
                if (controlKey == false && modeFenlezo != 1) {
                    sourceDir = choisirDirectory(TVT.getMessage(793), customImportDir);
                    if (sourceDir == null) return 0;
                    // Keeps the parent of the chosen folder, so the next browse starts next to it.
                    // For example, choosing D:\media\Holiday stores D:\media.
                    customImportDir = Path.GetDirectoryName(sourceDir);
                } else {
                    // This switch reads myTVTOptions.modeServer, while the transfer switch further
                    // down reads TVT.modeServer, a separate field.
                    switch (myTVTOptions.modeServer) {
                    case 1: {
                            string ss = null;
                            // bufSX[12] is preferred and bufSX[13] is the fallback; if both are
                            // null or empty, message 844 is shown and the import stops.
                            if (TVT.tvt.tvto.bufSX[12] == null ||
                                TVT.tvt.tvto.bufSX[12] == "") {
                                if (TVT.tvt.tvto.bufSX[13] == null ||
                                    TVT.tvt.tvto.bufSX[13] == "") {
                                    TVTMessageBox(TVT.getMessage(844));
                                    return 0;
                                }
                                ss = TVT.tvt.tvto.bufSX[13];
                            } else {
                                ss = TVT.tvt.tvto.bufSX[12];
                            }
                            if (ss != null) {
                                // Only a selection of type 0 is accepted as the folder. Any other
                                // choice, or closing the dialog, leaves sourceDir empty, and the
                                // method returns 0 on the next check.
                                ChoixFichierSurFTP fSFTP = new ChoixFichierSurFTP(TVT.getMessage(846), ss, true, true, 0, false);
                                fSFTP.Owner = App.Current.MainWindow;
                                fSFTP.ShowDialog();
                                directoryInfos _res = fSFTP.mySelection;
                                if (_res != null && _res.type == 0) {
                                    sourceDir = _res.filename;
                                    doitTest = true;
                                }
                                if (sourceDir == null || sourceDir == "") return 0;
                            }
                            break;
                        }
                    case 2: {
                            if (TVT.tvt.tvto.bufSX[13] == null ||
                                TVT.tvt.tvto.bufSX[13] == "") {
                                TVTMessageBox(TVT.getMessage(844));
                                return 0;
                            }
                            // Mode 2 browses locally, starting only from bufSX[13]. If the dialog
                            // returns null, the sourceDir null check below skips the whole import
                            // and 0 is returned.
                            sourceDir = choisirDirectory(TVT.getMessage(846), TVT.tvt.tvto.bufSX[13]);
                            doitTest = true;
                            break;
                        }
                    default: {
                            // ON SELECTIONNE LE DOSSIER DANS LE DOSSIER ps3
                            string sss = null;
                            if (TVT.tvt.tvto.bufSX[12] == null ||
                                TVT.tvt.tvto.bufSX[12] == "") {
                                if (TVT.tvt.tvto.bufSX[13] == null ||
                                    TVT.tvt.tvto.bufSX[13] == "") {
                                    TVTMessageBox(TVT.getMessage(844));
                                    return 0;
                                }
                                sss = TVT.tvt.tvto.bufSX[13];
                            } else {
                                sss = TVT.tvt.tvto.bufSX[12];
                            }
                            if (sss != null) {
                                // Same fallback from bufSX[12] to bufSX[13] as in mode 1, but with
                                // the local folder browser instead of the server listing.
                                sourceDir = choisirDirectory(TVT.getMessage(846), sss);
                                doitTest = true;
                            }
                            break;
                        }
                    }
                }
                // A null sourceDir (cancelled browser) skips everything and the method returns
                // newMeiID, still 0.
                if (sourceDir != null) {
                    // verifie que sourceDir n'est pas dans la structure des videos
                    string vidDir = TVT.VideosDir + "\\";

                    // The trailing backslash appended to VideosDir makes a sibling folder whose
                    // name only starts the same, such as Videos2, pass this check, while any
                    // folder inside the videos tree is refused with message 794.
                    if (!doitTest) {
                        if (sourceDir.StartsWith(vidDir, StringComparison.CurrentCultureIgnoreCase)) {
                            TVTMessageBox(TVT.getMessage(794));
                            return 0;
                        }
                    }
                    string destDir = "";
                    // verifie l'importation
                    string parentLevel = "";
                    // The parent shown to the user is message 170 for a top-level parent (level 0)
                    // or when getFullName gives back nothing; otherwise it is the parent's full
                    // name, inserted into message 790.
                    if (mil[ll].level == 0) {
                        parentLevel = TVT.getMessage(170);
                    } else {
                        parentLevel = getFullName(ll, true, true);
                        if (parentLevel == null || parentLevel == "") {
                            parentLevel = TVT.getMessage(170);
                        }
                    }
                    parentLevel = string.Format(TVT.getMessage(790), parentLevel);
                    // Only an explicit Yes continues; every other result returns 0 before anything
                    // is created.
                    MessageBoxResult mbr = TVTMessageBox(TVT.getMessage(789), sourceDir, parentLevel, "BraraLin", 0);
                    if (mbr != MessageBoxResult.Yes) {
                        return 0;
                    }
                    // retourne le nom du sous repertoire courant
                    string oldTitle = "";
                    // The suggested title is the last path segment; for D:\media\Holiday it is
                    // Holiday. A path without a backslash leaves the suggestion empty.
                    int sss2 = sourceDir.LastIndexOf('\\');
                    if (sss2 != -1) {
                        oldTitle = sourceDir.Substring(sss2 + 1);
                    }
                    // verifie qu'un nom avec le meme titre n'est pas deja dans
                    AskOneString win;
                    // Asks again until the title is not yet used by an item under ll
                    // (chercheMediaItemIDFromName returns 0). Cancelling the dialog (com not 1)
                    // returns 0 without creating anything.
                    while (true) {
                        // affiche un objet de saisie
                        win = new AskOneString(TVT.getMessage(797), TVT.getMessage(798), oldTitle);
                        win.Owner = App.Current.MainWindow;
                        win.ShowDialog();
                        // si abandon
                        if (win.com != 1) return 0;
                        // on retourne si le nouveau titre est deja pris
                        if (chercheMediaItemIDFromName(win.res, ll) == 0) break;
                        TVTMessageBox(TVT.getMessage(799));
                    }
                    Title = win.res;
                    // choisir le nom du fichier IMAGE de reference
                    string vignetteFileName = "";
                    // For a server folder the thumbnail is chosen from that folder's listing, and
                    // only a selection of type 1 is accepted. An empty choice returns 0.
                    if (doitTest) {
                        ChoixFichierSurFTP fSFTP = new ChoixFichierSurFTP(TVT.getMessage(846), sourceDir, true, false, 0, false);
                        fSFTP.Owner = App.Current.MainWindow;
                        fSFTP.ShowDialog();
                        directoryInfos _res = fSFTP.mySelection;
                        if (_res != null && _res.type == 1) {
                            vignetteFileName = _res.filename;
                            doitTest = true;
                        }
                        if (vignetteFileName == null || vignetteFileName == "") return 0;
                    } else {
                        List<string> listeFichiers = null;
                        vignetteFileName = choisirFichier(TVT.getMessage(795), sourceDir, null, null, ref listeFichiers);
                        if (vignetteFileName == null) {
                            return 0;
                        }
                    }

                    // The thumbnail must lie under sourceDir. It is then stored relative to it by
                    // dropping the prefix and the separator: sourceDir D:\kit with
                    // D:\kit\img\a.jpg gives img\a.jpg. Otherwise message 796 is shown and 0 is
                    // returned.
                    if (vignetteFileName.StartsWith(sourceDir, StringComparison.OrdinalIgnoreCase)) {
                        int len = sourceDir.Length;
                        vignetteFileName = vignetteFileName.Substring(len + 1);
                    } else {
                        TVTMessageBox(TVT.getMessage(796));
                        return 0;
                    }
                    // initialise un nouveau BraraLinItem
                    mee = createMediaItems(ll, flags, 0, TVT.selectedCompaniesLevel, Title, description, _pTest, false, "");
                    if (mee == null) return 0;
                    // ajoute dans le dictionnaire
                    mil.Add(mee.compteur, mee);
                    // ajoute le node dans l'interface
                    cc = mee.compteur;
                    newMeiID = cc;
                    // creation du fichier dans le dossier cible
                    destDir = getFullName(mee.compteur, false, true);
                    // With doitPictures the content goes into a pictures subfolder, and the
                    // thumbnail path gets the same prefix. For compteur 57, destDir ends in
                    // \IDs\57\pictures and img\a.jpg becomes pictures\img\a.jpg.
                    if (doitPictures) {
                        destDir = destDir + "\\IDs\\" + cc.ToString() + "\\pictures";
                        vignetteFileName = "pictures\\" + vignetteFileName;

                        // on teste si on est par defaut en _typeIDRens = 3
                        bool doitHisto = getBitFromValue(TVT.tvt.tvto.bufVX[9], 1);
                        if (!doitHisto) {
                            // on le force en mode PICTURE seulement
                            mee._typeIDRens = 2;
                        }
                    } else {
                        destDir = destDir + "\\IDs\\" + cc.ToString();
                    }
                    // The item's name is its title plus .txt, and realName keeps the thumbnail
                    // path relative to the item's content folder.
                    mee.name = mee.title + ".txt";
                    if (vignetteFileName != null) {
                        mee.realName = vignetteFileName;
                    }
                    // The item is saved, shown in the tree and its properties opened before any
                    // copy or transfer starts, so it exists even if the transfer later fails.
                    updateModifsMediaItems(mee, true, false);
                    W1.createNode(mee);
                    openProperties(4, 1, mee, 20);
                    // import des videos
                    // recupere la liste des fichiers a importer
                    switch (TVT.modeServer) {
                    case 0:
                    case 2:
                    case 3: {
                            if (!doitTest) {
                                // TickCount is masked to a non-negative value here and again at
                                // the end, and the difference of the two gives the copy time in
                                // milliseconds when traceDuration is on.
                                int qqq = (Environment.TickCount & Int32.MaxValue);
                                TVT.AjouteDebug("copy " + sourceDir + " to " + destDir);
                                try {
                                    // COPIE OU IMPORTATION DU KIT
                                    FileSystem.CopyDirectory(sourceDir, destDir, UIOption.AllDialogs);
                                } catch (Exception e2) {
                                    TVT.AjouteDebug("copy error" + e2.Message);
                                    return cc;
                                }
                                TVT.AjouteDebug("copied " + sourceDir + " to " + destDir);
                                if (TVT.traceDuration) {
                                    int ss = (Environment.TickCount & Int32.MaxValue) - qqq;
                                    TVT.AjouteDebug("duration of copy: " + ss.ToString() + "ms");
                                }
                                if (vignetteFileName != null) {
                                    try {
                                        // Writes a one-line info file at the item's path from
                                        // getFullName(…, false, false), holding TVTS:, the
                                        // compteur and the relative thumbnail path, for example
                                        // TVTS:57\pictures\img\a.jpg. A write error is only
                                        // logged.
                                        string djV = getFullName(mee.compteur, false, false);
                                        string infoFileName = $"TVTS:{cc.ToString()}\\{vignetteFileName}";
                                        StreamWriter StreamInfoFile =
                                            System.IO.File.CreateText(djV);
                                        StreamInfoFile.WriteLine(infoFileName);
                                        StreamInfoFile.Flush();
                                        StreamInfoFile.Close();
                                    } catch (Exception exp2) {
                                        TVT.AjouteDebug("importMediaItemsAll error1:" + exp2.Message.ToString());
                                    }
                                }

                                // In server mode 2 a job is created for the item's file; no
                                // thumbnail or source folder is passed because the files were just
                                // copied locally. px gets 2 when chercheSiDoitCrypterVideo says
                                // the video must be encrypted, and __crypt is 1 for a pictures
                                // import.
                                if (myTVTOptions.modeServer == 2) {
                                    // creation des jobs
                                    bool fifi = false;
                                    string ficf = getFullMediaItemName(mee.compteur, mee.name, ref fifi, 0, 0, null);
                                    int __crypt = 0;
                                    if (doitPictures) __crypt = 1;
                                    int px = 0;
                                    if (chercheSiDoitCrypterVideo(mee.compteur)) {
                                        px += 2;
                                    }
                                    createNewJob(mee.compteur, ficf, "", px, "", __crypt);
                                } else {
                                    int __crypt = 0;
                                    if (doitPictures) __crypt = 1;
                                    // creation d'une liste des fichiers a envoyer
                                    List<transferClass> ll2 = new List<transferClass>();
                                    transferClass td = new transferClass();
                                    bool fifi = false;
                                    td._sourceFilename = getFullMediaItemName(mee.compteur, mee.name, ref fifi, 0, 0, null);
                                    td._mode = 4; // destination FTP envoi
                                    td._afaire = 6; // destination FTP envoi
                                    td._mei = mee;
                                    td._status = 0; // dans un premier temps, on va cherche la liste locale et comparee
                                    td._serverFileName = "";
                                    td._dirPictures = __crypt;
                                    td._mustVLC = false;
                                    ll2.Add(td);
                                    openTransferWindow(ll2);
                                }
                            } else {
                                // on importe le kit en ftp
                                if (myTVTOptions.modeServer == 2) {
                                    // creation des jobs
                                    bool fifi = false;
                                    string ficf = getFullMediaItemName(mee.compteur, mee.name, ref fifi, 0, 0, null);
                                    int __crypt = 0;
                                    if (doitPictures) __crypt = 1;
                                    int px = 0;
                                    if (chercheSiDoitCrypterVideo(mee.compteur)) {
                                        px += 2;
                                    }
                                    createNewJob(mee.compteur, ficf, vignetteFileName, px, sourceDir, __crypt);
                                } else {
                                    int __crypt = 0;
                                    if (doitPictures) __crypt = 1;
                                    // creation d'une liste des fichiers a envoyer
                                    List<transferClass> ll2 = new List<transferClass>();
                                    transferClass td = new transferClass();
                                    bool fifi = false;
                                    td._sourceFilename = getFullMediaItemName(mee.compteur, mee.name, ref fifi, 0, 0, null);
                                    td._mode = 4; // destination FTP envoi
                                    td._afaire = 6; // destination FTP envoi
                                    td._mei = mee;
                                    td._status = 0; // dans un premier temps, on va cherche la liste locale et comparee
                                    td._serverFileName = sourceDir;
                                    td._dirPictures = __crypt;
                                    td._mustVLC = false;
                                    ll2.Add(td);
                                    openTransferWindow(ll2);
                                }
                            }
                            break;
                        }
                    case 1: {
                            if (!doitTest) {
                                // DirSearch fills vidFiles from sourceDir, and each file gets its
                                // own transfer entry. When the list is empty, no transfer window
                                // opens and the item stays without content.
                                List<string> vidFiles = new List<string>();
                                DirSearch(sourceDir, ref vidFiles);
                                // transfert
                                if (vidFiles.Count > 0) {
                                    List<transferClass> ll2 = new List<transferClass>();
                                    for (int ii = 0; ii < vidFiles.Count; ii++) {
                                        transferClass td = new transferClass();
                                        td._sourceFilename = vidFiles[ii];
                                        int len = sourceDir.Length;
                                        // Each destination is the item's path from getFullName(…,
                                        // true, true), then IDs\<compteur>, an optional \pictures,
                                        // and the file's path after sourceDir with its leading
                                        // backslash. For example, D:\kit\img\a.jpg with sourceDir
                                        // D:\kit ends in \IDs\57\img\a.jpg.
                                        destDir = getFullName(mee.compteur, true, true);
                                        if (doitPictures) {
                                            td._destFilename = destDir +
                                                               "\\IDs\\" + cc.ToString() + "\\pictures" +
                                                               vidFiles[ii].Substring(len); ;
                                        } else {
                                            td._destFilename = destDir +
                                                               "\\IDs\\" + cc.ToString() + vidFiles[ii].Substring(len);
                                        }
                                        td._mode = 1; // destination FTP envoi
                                        // Only the last entry carries the thumbnail, the item and
                                        // _afaire 3; all earlier entries use _afaire 0.
                                        if (ii == vidFiles.Count - 1) {
                                            td._resVignette = vignetteFileName;
                                            td._mei = mee;
                                            td._afaire = 3;
                                        } else td._afaire = 0;
                                        td._status = 0; // dans un premier temps, on va cherche la liste local et comparee
                                        td._typeSource = 1; // local
                                        ll2.Add(td);
                                    }
                                    openTransferWindow(ll2);
                                }
                            } else {
                                // A server folder in mode 1 is handed to a single job with the
                                // thumbnail and source folder, using the same encryption flags as
                                // the other job paths.
                                int __crypt = 0;
                                if (doitPictures) __crypt = 1;
                                bool fifi = false;
                                string ficDest = getFullMediaItemName(mee.compteur, mee.name, ref fifi, 0, 0, null);
                                int px = 0;
                                if (chercheSiDoitCrypterVideo(mee.compteur)) {
                                    px += 2;
                                }
                                createNewJob(mee.compteur, ficDest, vignetteFileName, px, sourceDir,  __crypt);
                            }
                            break;
                        }
                    }
                }
            } catch (System.Exception exp) {
                // Any exception is only logged; the return value then tells whether the item was
                // created before the failure.
                TVT.AjouteDebug(exp.Message);
            }
            return newMeiID;
        }

        public void addRootDirectory(string dirName, string name) {
            // The new root directory is created under the currently selected companies level.
            createRootDirectory(dirName, name, TVT.selectedCompaniesLevel);
        }

        public void exporteGroup(int ID) {
            // Loads the group's items if not loaded yet, converts the group and writes it as XML
            // to the Groups folder, named after getFullGroupName. The folder is under the local
            // user directory in server mode 1, otherwise under BraraLinDir. Every error is only
            // logged with the ID.
            try {
                ScheduleGroups sg = sgl[ID];
                if (sg != null) {
                    if (sg.loaded == false) readAllSEItemOfScheduleGroup(sg);
                    List<TVTSInfoFile> tvsl = new List<TVTSInfoFile>();
                    BraraLinGroup tvg = transformeScheduleGroupsEnBraraLinGroup(sg, ref tvsl, 0);
                    if (tvg != null) {
                        string filename = getFullGroupName(ID, 1);
                        if (myTVTOptions.modeServer == 1) filename = TVT.BraraLinLocalUserDirectory + @"\Groups\" +
                                                                      filename + ".xml";
                        else filename = TVT.BraraLinDir + @"\Groups\" + filename + ".xml";
                        // Encryption runs before save, so when flag 0x400 is set the file holds
                        // only the encrypted form.
                        if ((sg.Flags & 0x400) != 0) gereEncryptGroup(ref tvg);
                        tvg.save(filename);
                    }
                }
            } catch (Exception exp) {
                TVT.AjouteDebug("exporteGroup ERROR for ID:" + ID.ToString() + " " + exp.Message.ToString());
            }
        }

        // pour l'export de la journee a afficher
        public bool publishPourExportHTTP(DateTime dt, int scheduleLevel, int var1, string vars1) {
            // prend le schedule du user courant
            bool erreur = true;
            // Collects the schedules for this level starting at dt with count 1. Master schedules
            // are added only when the level inherits (heritage 0); otherwise a2 stays null.
            List<Schedule> a = chercheSemaine(scheduleLevel, dt, 1, sll[scheduleLevel].masterMode);
            List<List<Schedule>> a2 = null;
            if (sll[scheduleLevel].heritage == 0) {
                a2 = chercheSemaineMaster(scheduleLevel, dt, 1, sll[scheduleLevel].masterMode, 0);
            }
            // The export runs only when exactly one hour-block list with at least one block comes
            // back. In every other case the method returns true, its initial value.
            List<hourBlockList> hbll = HeadFaitListHB(ref a, ref a2, scheduleLevel, 0, true, true);
            if (hbll != null && hbll.Count == 1) {
                hourBlockList a3 = hbll[0];
                if (a3 != null && a3.hbl.Count > 0) {
                    List<TVTSInfoFile> b = new List<TVTSInfoFile>();
                    // Converts the hour blocks into file entries, which are passed with code 10,
                    // var1 and vars1 to getListeFichiersUtilisesParUnSchedule. Its result becomes
                    // the return value.
                    converti(a3, 0, dt, ref b, 0);
                    if (b != null && b.Count > 0) {
                        // The wait cursor covers only the file listing, and is then set to Arrow
                        // rather than cleared.
                        Mouse.OverrideCursor = Cursors.Wait;
                        erreur = getListeFichiersUtilisesParUnSchedule(b, 10, var1, 0, 0, vars1, null, null, null);
                        Mouse.OverrideCursor = Cursors.Arrow;
                    }
                }
            }
            return erreur;
        }

        public int verifieHeritageScheduleLevel(int scheduleLevel) {
            // TEST licence 15/03/2017
            if ((TVT.tvt.tvto.bufVX[3] & 0x00800000) == 0x00800000) return 0;
            if (autoriseScheduleParameters() == false) {
                // rien a faire
                return 0;
            }

            // Counts every level whose masterMode this call and its recursive calls change.
            int retCount = 0;
            // corrige les masterModes lies aux directories
            foreach (KeyValuePair<int, ScheduleLevels> il in sll) {
                ScheduleLevels a = il.Value;
                // pour chaque scheduleLevel fils du level commenceAT
                if (a.level != 0 && a.level == scheduleLevel) {
                    // en heritage
                    // il faut que le level ait un heritage de parent
                    if ((a.heritage == 0) && (a.masterMode != sll[scheduleLevel].masterMode)) {
                        retCount++;
                        a.masterMode = sll[scheduleLevel].masterMode;
                        ScheduleLevelsUpdate(a);
                        // essaie la recursivite
                        retCount += verifieHeritageScheduleLevel(a.compteur);
                    }
                }
            }

            return retCount;
        }
        //----------------------------------------------------
        public void calculeSize(SElement SE) {
            if (SE != null && SE.seil != null && SE.seil.Count > 0) {
                for (int ii = 0; ii < SE.seil.Count; ii++) {
                    if (SE.seil[ii].typeSEI == 1) {
                        if (mil.ContainsKey(SE.seil[ii].MediaItemID)) {
                            MediaItems mii = mil[SE.seil[ii].MediaItemID];
                        } // si contient le media id
                    } // si est un media id
                } // for respect des elements
            } // s'il y a un schelement	
        }
        public void publierWeb() {
            // JJExchange
            JJExchange ex = new JJExchange();
            // Each category in m_rensCategory is copied into the exchange's category list with its
            // number and name.
            if (TVT.tvt.m_rensCategory.Count > 0) {
                for (int ii = 0; ii < TVT.tvt.m_rensCategory.Count; ii++) {

                    JJCategory cc = new JJCategory();
                    cc.type = TVT.tvt.m_rensCategory[ii].catNum;
                    cc.name = TVT.tvt.m_rensCategory[ii].catName;
                    ex.myparam.catList.Add(cc);

                }
            }
            try {
                if (mil != null) {
                    foreach (int ii in mil.Keys) {
                        MediaItems mii = mil[ii];
                        // Only videos (type 1) whose var4 has bit 1 set are published; the title
                        // is used as the name unless it is empty.
                        if (mii.type == 1) //  VIDEO
                        {
                            bool ifd = getBitFromValue(mii.var4, 1);
                            if (ifd == true) {
                                // si publie
                                JJItem nn = new JJItem();
                                if (mii.title == "") nn.name = mii.name;
                                else nn.name = mii.title;
                                //post a DateTime on the string:
                                if (mii._publishedWebDate != "") {
                                    // The date must follow d/M/yyyy: one- or two-digit day and
                                    // month, then a four-digit year. Any other text throws
                                    // FormatException, and the outer catch then ends the whole
                                    // publication with an error box.
                                    CultureInfo provider = new CultureInfo("fr-FR");
                                    nn.datePubD = DateTime.ParseExact(mii._publishedWebDate, "d/M/yyyy", provider);
                                    nn.datePub = mii._publishedWebDate;
                                }
                                nn.info = mii.description;
                                nn.type = mii._typeIDRens;
                                // The thumbnail and video URLs are rewritten from https to http.
                                nn.thumbURL = getImageName(mii.compteur, mii.type, 0);
                                // modifie du https pour http
                                nn.thumbURL = nn.thumbURL.Replace(@"https://", @"http://");
                                // CETTE PARTIE DOIT PRENDRE AUSSI EN COMPTE SI ON UTILISE LE SYSTEME DU FTP HEBERGEMENT (VIDEO POST)
                                // PUIS QUE LE FICHIER N'EST PAS CRYPTE DANS CE CAS

                                nn.videoURL = getLowResVideoName(mii.compteur, false);
                                // modifie du https pour http
                                nn.videoURL = nn.videoURL.Replace(@"https://", @"http://");
                                // ajoute le /web
                                nn.videoURL = nn.videoURL.Replace(@"/temp/", @"/temp/web/");
                                nn.videoURL = nn.videoURL.Replace(@"_wmv.mp4", ".mp4");
                                nn.videoURL2 = nn.videoURL;
                                nn.videoURL2 = nn.videoURL2.Replace(".mp4", ".ogg");
                                ex.Items.Add(nn);
                            }
                        }
                    }
                    // Items are sorted with their default comparer before sending.
                    if (ex.Items.Count > 0) {
                        // trie les mif
                        ex.Items.Sort();
                    }
                }
                // Sending needs both the service window and connectedEVW equal to 1. The exchange
                // is serialized, zipped and sent with method code 2, and the published count is
                // then shown; otherwise only a warning is shown.
                if (weveryWhereWindow != null && connectedEVW == 1) {
                    everyWhereService.BraraLinResponseByte1 cri = new everyWhereService.BraraLinResponseByte1();
                    initBraraLinResponseByte1(ref cri);
                    string ress = TVT.SerializeObject(ex);
                    cri.res = TVT.zipString(ress);
                    oserviceEVW.genericMethod1(2, cri);
                    MessageBox.Show("Published Count=" + ex.Items.Count.ToString());
                } else {
                    MessageBox.Show("You must connect to everyWhereServer before uing this command!");
                }
            } catch (Exception e) {
                // An error at any step, from date parsing to sending, ends up here with a message
                // box.
                if (e.Message != null) MessageBox.Show("Error:" + e.Message);
            }
        }
        //----------------------------------------------
        public void trouveListeScheduleLevelsPourPublication(int scheduleLevel, ref List<string> ls, ref List<int> lsi,
            ref List<TVTSInfoFile> lsTVSlide) {
            // Builds the schedules path from the level's full name, or just the schedules root
            // when that name is empty.
            string flName = getFullScheduleLevelName(scheduleLevel, "");
            if (flName != "") {
                flName = @"c:\braralin\schedules\" + flName;
            } else {
                flName = @"c:\braralin\schedules";
            }
            if (ls != null) {
                // A level whose publishMode has none of bits 1–7 set (mask 254) goes to ls, with
                // its ID in lsi at the same index.
                if ((sll[scheduleLevel].publishMode & 254) == 0) {
                    ls.Add(flName);
                    lsi.Add(scheduleLevel);
                }
            }
            if (lsTVSlide != null) {
                // A level with any of bits 1–7 set goes to lsTVSlide instead, targeted at
                // bufSX[14] plus the level's full name. When bufSX[14] is empty, a message is
                // shown for each such level and the level is skipped.
                if ((sll[scheduleLevel].publishMode & 254) != 0) {
                    if (TVT.tvt.tvto.bufSX[14] == "") {
                        MessageBox.Show("you must set a valid server local Directory for TVTSlide publication!");
                    } else {
                        TVTSInfoFile qq = new TVTSInfoFile();
                        qq.name = flName;
                        if (sll[scheduleLevel].fullName == "")
                            qq.s1 = TVT.tvt.tvto.bufSX[14];
                        else qq.s1 = TVT.tvt.tvto.bufSX[14] + @"\" + sll[scheduleLevel].fullName;
                        qq.id = scheduleLevel;
                        lsTVSlide.Add(qq);
                    }
                }
            }

            // Children are visited recursively only while bit 0 of publishMode is clear. With
            // publishMode 3, for example, the level goes to lsTVSlide (3 & 254 = 2) and its
            // subtree is not searched.
            if ((sll[scheduleLevel].publishMode & 0x00000001) == 0) {
                foreach (KeyValuePair<int, ScheduleLevels> il in sll) {
                    ScheduleLevels a = il.Value;
                    // Only children with a positive compteur are visited, so the negative-keyed
                    // player PC levels are never collected.
                    if (a.compteur > 0 && a.level == scheduleLevel) {
                        trouveListeScheduleLevelsPourPublication(a.compteur, ref ls, ref lsi, ref lsTVSlide);
                    }


                }
            }
        }

        //----------------------------------------------
        public void ScheduleLevelsAddPlayerPC(int master, string name) {
            // The new player PC level sits under master and takes master's company.
            ScheduleLevels a = new ScheduleLevels();
            a.name = name;
            a.level = master;
            a.company_ID = sll[master].company_ID;
            // The new key is one below the smallest negative compteur in sll, or -1 when there is
            // none; existing keys -1 and -4 give -5. This keeps player PCs on negative keys, apart
            // from the positive ones.
            int cp = 0;
            foreach (int ii in sll.Keys) {
                int compteur = sll[ii].compteur;
                if (compteur < 0) {
                    if (compteur < cp) cp = compteur;
                }
            }
            a.compteur = cp - 1;
            // playerPCParamsCom and playerPCParamsVal are filled in step, so the name at each
            // index pairs with the value at the same index. Only description (master's full name),
            // m_port 5100 and typeTransfer 1 differ from empty or 0.
            a.playerPCParamsCom.Add("name");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("description");
            a.playerPCParamsVal.Add(sll[master].fullName);
            a.playerPCParamsCom.Add("adresseIP");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("m_port");
            a.playerPCParamsVal.Add("5100");
            a.playerPCParamsCom.Add("taillePacket");
            a.playerPCParamsVal.Add("0");
            a.playerPCParamsCom.Add("Reboot");
            a.playerPCParamsVal.Add("0");
            a.playerPCParamsCom.Add("Synchro");
            a.playerPCParamsVal.Add("0");
            a.playerPCParamsCom.Add("MenageScript");
            a.playerPCParamsVal.Add("0");
            a.playerPCParamsCom.Add("Interrompre");
            a.playerPCParamsVal.Add("0");
            a.playerPCParamsCom.Add("script");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("dir1");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("dir2");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("typeTransfer");
            a.playerPCParamsVal.Add("1");
            a.playerPCParamsCom.Add("motDePasse");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("compte");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("local");
            a.playerPCParamsVal.Add("0");
            a.playerPCParamsCom.Add("recupererListe");
            a.playerPCParamsVal.Add("0");
            a.playerPCParamsCom.Add("infraRouge");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("typeStreamVideo");
            a.playerPCParamsVal.Add("0");
            a.playerPCParamsCom.Add("FTPRelaiNom");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("FTPRelaiCompte");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("FTPRelaiMDP");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("FTPRelaiDir");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("FTPRelaiFic");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("FTPRelaiDistant");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("FTPRelaiProxy");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("FTPRelaiPASV");
            a.playerPCParamsVal.Add("0");
            a.playerPCParamsCom.Add("FTPRelaiSpeed");
            a.playerPCParamsVal.Add("0");
            a.playerPCParamsCom.Add("FTPRelai");
            a.playerPCParamsVal.Add("0");
            a.playerPCParamsCom.Add("FTPCompte");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("FTPMDP");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("FTPfl");
            a.playerPCParamsVal.Add("0");
            a.playerPCParamsCom.Add("MAC");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("DISTANTF");
            a.playerPCParamsVal.Add("");
            a.playerPCParamsCom.Add("TAILLETCP");
            a.playerPCParamsVal.Add("0");
            a.playerPCParamsCom.Add("TAILLEFTP");
            a.playerPCParamsVal.Add("0");
            // The level is added to sll before updatePlayerPC is called with it.
            sll.Add(a.compteur, a);
            updatePlayerPC(a);
        }
        //------------------------------
        public bool getDefaultRes(ref int tx, ref int ty) {
            // test surimpressing p1 options
            try {
                // Makes sure the options file has been copied into the temp folder before it is
                // read.
                testSiExisteOptionsP1();
                string ssource = TVT.BraraLinLocalTempDirectory + @"\prive\optionsp1.opt";
                // Read with Encoding.Default, the system's ANSI code page under .NET Framework.
                StreamReader StreamConfigFile = new StreamReader(ssource, System.Text.Encoding.Default);
                string s = StreamConfigFile.ReadToEnd();
                StreamConfigFile.Close();
                StreamConfigFile.Dispose();
                if (s != null && s != "") {
                    // Takes the text between the first V401, and the next carriage return as tx;
                    // for example, V401,1920 followed by CR LF gives 1920. If the key or the
                    // carriage return is missing, tx keeps the caller's value.
                    int ww = s.IndexOf("V401,");
                    if (ww != -1) {
                        string s2 = s.Substring(ww + 5);
                        ww = s2.IndexOf("\r");
                        if (ww != -1) {
                            s2 = s2.Substring(0, ww);
                            tx = Int32.Parse(s2);
                        }
                    }

                    // Same rule for V402, and ty. A failed parse throws after tx may already have
                    // been written, and the method then returns false.
                    ww = s.IndexOf("V402,");
                    if (ww != -1) {
                        string s2 = s.Substring(ww + 5);
                        ww = s2.IndexOf("\r");
                        if (ww != -1) {
                            s2 = s2.Substring(0, ww);
                            ty = Int32.Parse(s2);
                        }
                    }

                    // True for any non-empty file, even when neither key was found. False for an
                    // empty file or any exception, such as a missing file or a bad number.
                    return true;
                }
            } catch (System.Exception exp) {
                TVT.AjouteDebug("error in modifieOptionsP1:" + exp.Message.ToString());
            }
            return false;
        }

        public void testSiExisteOptionsP1() {
            try {
                // on verifie que les options P1 en local ont ete transmises en donnees privees 
                if (modeFenlezo == 1) {
                    String ddest = TVT.BraraLinLocalTempDirectory + @"\prive\optionsp1.opt";
                    // Copies only when the target is missing, so an existing temp copy is never
                    // overwritten.
                    if (System.IO.File.Exists(ddest) == false) {
                        String ssource = TVT.BraraLinLocalDirectory + @"\prive\optionsp1.opt";
                        AjouteDebugPart("options copie " + ssource + " en " + ddest);
                        System.IO.File.Copy(ssource, ddest);
                    }
                    // 24/03/2019 upgrade du preview sans log
                    ddest = TVT.BraraLinLocalTempDirectory + @"\prive\options\previewWithoutLog.opt";
                    if (System.IO.File.Exists(ddest) == false) {
                        String ssource = TVT.BraraLinLocalDirectory + @"\prive\options\PreviewWithoutLog.opt";
                        // creeTousDirectory builds the options subfolder first; File.Copy throws
                        // if the target directory does not exist.
                        TVT.creeTousDirectory(ddest);
                        AjouteDebugPart("options copie2 " + ssource + " en " + ddest);
                        System.IO.File.Copy(ssource, ddest);
                    }
                }
            }
            catch (Exception exp)
            {
                // A failed copy, such as a missing source file, is shown in a message box rather
                // than passed to the caller.
                MessageBox.Show("testSiExisteOptionsP1:" + exp.Message.ToString());
            }
        }
    }
}
