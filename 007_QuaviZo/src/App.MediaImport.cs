/*
 * Imports media files into the in-memory media tree `mil` and pushes schedules to a server.
 * `importMediaItems` is the entry point. It picks a target folder and a file, checks for
 * duplicates, the confirmation answer and allowed extensions, then creates the item, assigns its
 * name and copies the file. After that it either queues a server job or opens a transfer window.
 * When the picker returns several files, it hands off to `importMediaItemsMulti`, which loops over
 * them and collects transfer entries in one shared list. `copieVideoInfos` and `copieVideoInfos1`
 * copy the side files that sit next to a media file in a "temp" folder, such as a thumbnail,
 * preview, duration and MD5. `copieVideoInfos` also returns the duration read from the ".txt" side
 * file. `DirSearch` gathers file paths recursively, and `updateLastModifiedDateForDirectory`
 * stamps the parent folders of an item.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using QuaviZo.sources;
using static QuaviZo.sources.masterTVTClass;

namespace QuaviZo
{
    public partial class App : Application
    {
        /// <summary>
        /// Sends schedule files on only when `TVT.modeServer` equals 1; any other value returns at
        /// once. With `fl` set, it sends a request through `generic` that names the schedule files
        /// by relative path. Otherwise it calls `EnvoieScheduleSurServeur`, and `schedule` is used
        /// only in that branch.
        /// </summary>
        public void publishClient(BraraLinSchedule schedule, bool fl, string filename1, string secondSchedule)
        {
            if (TVT.modeServer != 1) return;
            if (fl)
            {
                // force  sync P and S
                BraraLinService.BraraLinResponseByte req = new BraraLinService.BraraLinResponseByte();
                // The request is reset by `initBraraLinResponseByte` first, so fields not set
                // below keep the values that call gives, including `s2` when there is no second
                // schedule.
                initBraraLinResponseByte(ref req);
                req.v1 = 5;
                // Paths are made relative to a "schedules" folder, for example `filename1`
                // "day.xml" becomes "schedules\day.xml".
                req.s1 = "schedules\\" + filename1;
                // An empty secondSchedule means there is no second schedule, so req.s2 keeps the
                // value given by initBraraLinResponseByte.
                if (secondSchedule != "")
                {
                    req.s2 = "schedules\\" + secondSchedule;
                }
                // The reply is stored in `retour` but is not read here, so a failed reply goes
                // unnoticed by this method.
                BraraLinService.BraraLinResponseByte retour = generic(112, req);
            }
            else
            {
                EnvoieScheduleSurServeur(schedule, filename1, secondSchedule);
            }
        }

        /// <summary>
        /// Copies one side file, named by `newExt`, from the source media's temp folder to the
        /// destination media's temp folder. When `tfcl` is not null it also queues an upload entry
        /// for that side file. It returns the parsed duration only when `modeDuree` is set and the
        /// copied file holds an integer; in every other case it returns 0.
        /// </summary>
        public int copieVideoInfos1(String s, String news, String newst, String newExt, FileInfo fi, List<transferClass> tfcl, bool modeDuree)
        {
            int duration = 0;
            try
            {
                string l1 = Path.GetDirectoryName(s);
                string l2 = Path.GetDirectoryName(news);
                string s1 = Path.GetFileNameWithoutExtension(s);
                string s2 = Path.GetFileNameWithoutExtension(news);
                string l1ext = Path.GetExtension(s);
                l1ext = l1ext.TrimStart('.');
                // Side file names join the media base name and its extension without the dot. For
                // example, s "C:\media\clip.mov" with `newExt` ".jpg" gives s3
                // "C:\media\temp\clip_mov.jpg". news "D:\lib\ID42.mov" gives s4
                // "D:\lib\temp\ID42_mov.jpg", because the source extension "mov" is kept, not the
                // new file's.
                string s3 = l1 + "\\temp\\" + s1 + "_" + l1ext + newExt;
                string s4 = l2 + "\\temp\\" + s2 + "_" + l1ext + newExt;
                string s5 = "";
                // s5 is the relative server path for the upload entry and stays "" when `newst` is
                // null, which is the case in local mode.
                if (newst != null)
                {
                    string newstd = Path.GetDirectoryName(newst);
                    // For `newst` "ID42.mov", `GetDirectoryName` returns "", so s5 becomes
                    // "temp\ID42_mov.jpg" with no leading separator. "folder\ID42.mov" gives
                    // "folder\temp\ID42_mov.jpg".
                    if (newstd == "")
                        s5 = "temp\\" + s2 + "_" + l1ext + newExt;
                    else
                        s5 = newstd + "\\temp\\" + s2 + "_" + l1ext + newExt;
                }
                // Most side files are optional. When one is absent, this returns 0 before any copy
                // is made or entry queued, so the caller sees no duration.
                if (!File.Exists(s3))
                    return 0;

                // `File.Copy` fails when the destination folder is missing, so this call, given
                // the destination path s4, runs before the copy.
                TVT.creeTousDirectory(s4);

                // When source and destination are the same path, no copy is attempted, since
                // `File.Copy` onto itself would throw.
                if (s3 != s4)
                {
                    try
                    {
                        // Overwrites any earlier copy. A failure is only logged, and the method
                        // goes on to read s4 and queue the entry anyway.
                        File.Copy(s3, s4, true);
                    }
                    catch (Exception e5)
                    {
                        TVT.AjouteDebug("copieVideoInfos error: " + e5.Message);
                    }
                }

                // lire durée de TXT
                if (modeDuree)
                {
                    // The duration is read from the copied file s4, not the source. `Int32.Parse`
                    // accepts surrounding white space, so "3600\r\n" yields 3600, while any other
                    // text is logged and leaves duration at 0.
                    try
                    {
                        StreamReader sr = new StreamReader(s4);
                        s = sr.ReadToEnd();
                        sr.Close();
                        sr.Dispose();
                        duration = Int32.Parse(s);
                    }
                    catch (Exception e5)
                    {
                        TVT.AjouteDebug("copieVideoInfos error2: " + e5.Message);
                    }
                }

                // A null `tfcl` means nothing is uploaded; the local import paths pass null.
                if (tfcl != null)
                {
                    // update serveur
                    transferClass tfc = new transferClass();
                    // The entry uploads the source-side file s3 to s5. It takes `fi`'s write time,
                    // which is the main media file's, not the side file's own.
                    tfc._sourceFilename = s3;
                    tfc._destFilename = s5;
                    tfc._mode = 1;
                    tfc._afaire = 0;
                    tfc._lastModified = fi.LastWriteTime;
                    tfc._mustSetLastModified = true;
                    tfc._status = 0;
                    tfc._typeSource = 1;
                    tfcl.Add(tfc);
                }
            }
            catch (Exception e2)
            {
                // Any failure in path building or directory creation is logged, and the duration
                // found so far, usually 0, is returned.
                TVT.AjouteDebug("copieVideoInfos error1: " + e2.Message);
            }
            return duration;
        }

        public int copieVideoInfos(String s, String news, String newst, FileInfo fi, List<transferClass> tfcl)
        {
            // Calls `copieVideoInfos1` once for each of eight side-file suffixes in a fixed order,
            // so upload entries are appended to `tfcl` in that order. Only the ".txt" call reads a
            // duration, and its result is the value returned; a missing or unparsable duration
            // file gives 0.
            int duration = 0;
            // 3.2.157.7 ajouter miniature
            copieVideoInfos1(s, news, newst, ".jpg", fi, tfcl, false);
            // 3.2.157.7 ajouter original miniature
            copieVideoInfos1(s, news, newst, "_orig.jpg", fi, tfcl, false);
            // 3.2.157.8 ajouter Preview
            copieVideoInfos1(s, news, newst, ".wmv", fi, tfcl, false);
            // 3.2.157.8 ajouter Preview
            copieVideoInfos1(s, news, newst, ".mp4", fi, tfcl, false);
            // 3.2.157.7 ajouter durée
            duration = copieVideoInfos1(s, news, newst, ".txt", fi, tfcl, true);
            // 3.2.157.7 ajouter pdfprop
            copieVideoInfos1(s, news, newst, "_pdfprop.txt", fi, tfcl, false);
            // 3.2.157.9 video cryptée
            copieVideoInfos1(s, news, newst, "_encrypted.txt", fi, tfcl, false);

            // 3.2.157.9 MD5
            copieVideoInfos1(s, news, newst, "_md5.txt", fi, tfcl, false);

            return duration;
        }


        /// <summary>
        /// Copies media id either to a folder under the local BraraLin directory or, in
        /// client-server mode, onto the server. Local copy errors are logged, not thrown.
        /// </summary>
        public void copyMediaInTVTBookingDir(int id, string dest)
        {
            // Holds the full source path, which `getFullName` builds with different flags
            // depending on the mode.
            string fn;

            try
            {
                // Only the listed modes are handled; any other value of `TVT.modeServer` leaves
                // the method without copying anything.
                switch (TVT.modeServer)
                {
                    case BraraLin_mode_server.NO_SERVER:
                    case BraraLin_mode_server.FIREBIRD_SERVER:
                    case BraraLin_mode_server.SQLSERVER_SERVER:
                        // In the non client-server modes the file is copied to a path under
                        // `TVT.BraraLinLocalDirectory` built from `dest`. The `AllDialogs` option
                        // lets the file system show its own progress and conflict dialogs.
                        fn = getFullName(id, false, false);
                        String dest1 = TVT.BraraLinLocalDirectory + "\\" + dest;
                        TVT.AjouteDebug("copy " + fn + " to " + dest1);
                        try
                        {
                            Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(fn, dest1, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);
                        }
                        catch (Exception e)
                        {
                            // A failed or cancelled copy is logged here and not thrown, so the
                            // caller gets no signal.
                            TVT.AjouteDebug("copy error" + e.Message);
                        }

                        break;
                    case BraraLin_mode_server.CLIENT_SERVER_MODE:
                        // In client-server mode the name is built with the first flag set, and the
                        // file is handed to `CopyFileOnServer` with the same `dest`.
                        fn = getFullName(id, true, false);
                        //upload
                        CopyFileOnServer(fn, dest, 2);
                        break;
                }
            }
            catch (Exception e)
            {
                // Catches errors raised outside the inner copy, such as from `getFullName` or
                // `CopyFileOnServer`.
                TVT.AjouteDebug("copyMediaInTVTBookingDir error" + e.Message);
            }
        }
        /// <summary>
        /// Linear scan over every entry of `mil` for an item whose `level` equals the given folder
        /// and whose `name` matches ignoring case. It returns the first match in key enumeration
        /// order, or null.
        /// </summary>
        public MediaItems findIfMediasIsAllreadyHere(int level, String name)
        {
            foreach (int n in mil.Keys)
            {
                MediaItems mi = mil[n];
                if (mi.level == level && String.Compare(mi.name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return mi;
                }
            }
            return null;
        }


        /// <summary>
        /// Imports one file, or hands several off to `importMediaItemsMulti`, into the folder
        /// chosen from `ID`. It returns the new item's `compteur`, or 0 when nothing was created.
        /// An exception thrown after creation can still return the new id, since the catch falls
        /// through to `newID`.
        /// </summary>
        public int importMediaItems(int ID, int type, string newFilename, bool confirmation)
        {
            // Uploader, mail, ....
            bool fl = false;
            // Holding Control, like `modeOmniware` 1, skips the local file picker and goes to the
            // mode-specific picker further down.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                fl = true;
            }


            TVT.AjouteDebug("importMediaItems");
            int newID = 0;
            int ttsposition = 0;
            bool fromWrongMedia = false;

            try
            {
                String desktopPath = null;
                // `ID` 0 means use the current selection for this media type; if there is still
                // none, nothing is imported.
                if (ID == 0)
                {
                    ID = getSelectedLevel(type);
                }
                if (ID == 0)
                    return 0;

                // 3.1.919 pour les synchronisateurs
                if (!autoriseMediaItems(mil[ID], true))
                {
                    return 0;
                }

                // ID2 is the destination folder. For example, selecting media item 17 that sits in
                // folder 5 (`dirType` 0) gives its parent `level` 5, while selecting folder 5
                // itself gives its own `compteur` 5.
                int ID2 = 0;
                // 3.2.940.0 BUG:
                // si rattaché au répertoire
                if (mil[ID].dirType == 0)
                {
                    ID2 = mil[ID].level;
                }
                else
                {   // sinon c'est la directory
                    ID2 = mil[ID].compteur;
                }
                String newfile = null;
                // A caller-given file name bypasses every picker and is treated as a local file
                // (`fromWrongMedia` stays false).
                if (newFilename != null && newFilename != "")
                    newfile = newFilename;
                else
                {
                    if (!fl && modeOmniware != 1)
                    {
                        // 2020 MULTI
                        List<string> newFiles = new List<string>();
                        // `choisirFichier` returns the first choice and fills `newFiles` with all
                        // of them. The chosen folder is remembered in `customImportDir` for the
                        // next picker.
                        newfile = choisirFichier(TVT.getMessage(132), customImportDir, TVT.getMessage(133), null, ref newFiles);
                        if (newfile != null)
                        {
                            customImportDir = System.IO.Path.GetDirectoryName(newfile);
                            // Two or more files switch to the batch import into ID2, and its
                            // result is returned in place of this method's.
                            if (newFiles.Count > 1)
                            {
                                return importMediaItemsMulti(ID2, type, newFiles, confirmation);
                            }
                        }
                    }
                    else
                    {
                        // This branch switches on `myTVTOptions.modeServer`, while the copy step
                        // later switches on `TVT.modeServer`. Every file picked here sets
                        // `fromWrongMedia`, so it is registered where it is and not copied.
                        switch (myTVTOptions.modeServer)
                        {
                            case BraraLin_mode_server.CLIENT_SERVER_MODE:
                                // server content manager
                                String ppp = null;
                                // bufSX[12] wins over bufSX[13]; when both are empty
                                // there is nowhere to pick from, so the user is told and the
                                // import stops.
                                if (TVT.tvt.tvto.bufSX[12] == null || TVT.tvt.tvto.bufSX[12] == "")
                                {
                                    if (TVT.tvt.tvto.bufSX[13] == null || TVT.tvt.tvto.bufSX[13] == "")
                                    {
                                        TVTMessageBox(TVT.getMessage(844));
                                        return 0;
                                    }
                                    ppp = TVT.tvt.tvto.bufSX[13];
                                }
                                else
                                {
                                    ppp = TVT.tvt.tvto.bufSX[12];
                                }
                                if (ppp != null)
                                {
                                    // dialogue choix fichier sur serveur (pas tout le serveur)
                                    ChoixFichierSurFTP choixServeur = new ChoixFichierSurFTP(TVT.getMessage(845), ppp, true, false, 0, false);
                                    // Owning the dialog by the main window keeps it in front of
                                    // the window while it is modal.
                                    choixServeur.Owner = Application.Current.MainWindow;
                                    choixServeur.ShowDialog();
                                    directoryInfos selection = choixServeur.mySelection;
                                    // Only a selection whose type is 1 is accepted, and the path
                                    // is built by joining the chosen folder and
                                    // `selection.filename`. Cancelling, or choosing an entry of
                                    // another type, leaves `newfile` null and ends the import with
                                    // 0.
                                    if (selection != null && selection.type == 1)
                                    {
                                        newfile = ppp + "\\" + selection.filename;
                                        fromWrongMedia = true;
                                    }
                                    if (newfile == null)
                                        return 0;
                                }
                                break;

                            case BraraLin_mode_server.FIREBIRD_SERVER:
                                // `FIREBIRD_SERVER` picks only from `bufSX[13]`; when that is
                                // empty, message 844 is shown and nothing is imported.
                                if (TVT.tvt.tvto.bufSX[13] == null || TVT.tvt.tvto.bufSX[13] == "")
                                {
                                    TVTMessageBox(TVT.getMessage(844));
                                    return 0;
                                }

                                List<string> newFiles1 = null;
                                // A cancelled picker returns null here, which makes the later
                                // `newfile` check skip everything and return 0.
                                newfile = choisirFichier(TVT.getMessage(845), TVT.tvt.tvto.bufSX[13], TVT.getMessage(133), null, ref newFiles1);
                                fromWrongMedia = true;
                                break;

                            default:
                                // local content manager
                                ppp = null;
                                // The local content manager uses the same preference as
                                // client-server, `bufSX[12]` before `bufSX[13]`, but browses with
                                // the regular file picker.
                                if (TVT.tvt.tvto.bufSX[12] == null || TVT.tvt.tvto.bufSX[12] == "")
                                {
                                    if (TVT.tvt.tvto.bufSX[13] == null || TVT.tvt.tvto.bufSX[13] == "")
                                    {
                                        TVTMessageBox(TVT.getMessage(844));
                                        return 0;
                                    }
                                    ppp = TVT.tvt.tvto.bufSX[13];
                                }
                                else
                                {
                                    ppp = TVT.tvt.tvto.bufSX[12];
                                }
                                if (ppp != null)
                                {
                                    // ne pas lister les extensions
                                    List<string> newFiles2 = null;
                                    newfile = choisirFichier(TVT.getMessage(845), ppp, TVT.getMessage(133), null, ref newFiles2);
                                    fromWrongMedia = true;
                                }
                                break;
                        }
                    }
                }

                // With no file chosen, the method falls through and returns 0.
                if (newfile != null)
                {
                    bool gw = false;
                    // `gw` decides whether the file must be copied into the library. Files picked
                    // from the content-manager folders are never copied. Client-server mode always
                    // copies. Otherwise a file is copied unless `valideNomDirectory` accepts it
                    // and it already sits in the target folder's directory under `TVT.VideosDir`.
                    if (!fromWrongMedia)
                    {
                        if (myTVTOptions.modeServer == BraraLin_mode_server.CLIENT_SERVER_MODE)
                        {
                            gw = true;
                        }
                        else
                        {
                            //le répertoire existe?
                            if (!valideNomDirectory(newfile, false))
                            {
                                gw = true;
                            }
                            else
                            {
                                desktopPath = TVT.VideosDir + "\\";
                                // For example, with `VideosDir` "C:\V", file "C:\V\news\a.mp4" and
                                // target folder path "C:\V\news", the directories match ignoring
                                // case, so the file is registered in place without a copy.
                                if (newfile.StartsWith(desktopPath, StringComparison.CurrentCultureIgnoreCase) == true)
                                {
                                    String s11a = getFullName(ID2, false, true);
                                    String s11 = Path.GetDirectoryName(newfile);
                                    if (String.Compare(s11a, s11, true) != 0)
                                    {
                                        gw = true;
                                    }
                                    else
                                    {
                                        gw = false;
                                    }
                                }
                                else
                                {
                                    gw = true;
                                }
                            }
                        }
                    }

                    // create mediaItems and copy
                    MediaItems mef1 = null;
                    String stringasuppr1 = "";
                    // The placeholder title depends on `type` 0, 1 or 2; any other type passes "".
                    switch (type)
                    {
                        case 0: stringasuppr1 = TVT.getMessage(138); break;
                        case 1: stringasuppr1 = TVT.getMessage(139); break;
                        case 2: stringasuppr1 = TVT.getMessage(140); break;
                    }
                    // The duplicate check compares the picked file's short name with the names
                    // already under ID2, and stops with message 2357 before anything is created.
                    MediaItems savedmi = findIfMediasIsAllreadyHere(ID2, Path.GetFileName(newfile));
                    if (savedmi != null)
                    {
                        TVTMessageBox(TVT.getMessage(2357));
                        return 0;
                    }

                    if (confirmation)
                    {
                        // modif 2.920.0
                        string l52a;
                        // A folder whose `level` is 0 is shown with message 170 in place of a
                        // path; an empty path falls back to the same label.
                        if (mil[ID2].level == 0)
                        {
                            l52a = TVT.getMessage(170);
                        }
                        else
                        {
                            l52a = getFullName(ID2, true, true);
                            if (l52a == null || l52a == "")
                            {
                                l52a = TVT.getMessage(170);
                            }
                        }
                        l52a = String.Format(TVT.getMessage(790), l52a);
                        // Any answer other than Yes cancels the import after a second message box.
                        MessageBoxResult mrb = TVTMessageBox(TVT.getMessage(789), newfile, l52a, "BraraLin");
                        if (mrb != MessageBoxResult.Yes)
                        {
                            TVTMessageBox("cannot create mediaItem!");
                            return 0;
                        }
                    }

                    // voir si l'extension est autorisée dans la BDD
                    if (!regardeSiExtensionAutoriseeBDD(newfile, type, ID2))
                    {
                        // An extension rejected by `regardeSiExtensionAutoriseeBDD` stops the
                        // import before creation. The explanation is shown only when
                        // `confirmation` is set; otherwise the method returns 0 silently.
                        if (confirmation)
                        {
                            TVTMessageBox(TVT.getMessage(2278));
                        }
                        return 0;
                    }

                    // `createMediaItems` gives the new item its `compteur`, used below. A null
                    // result returns 0 before anything is added to `mil`.
                    mef1 = createMediaItems(ID2, type, 0, TVT.selectedCompaniesLevel, stringasuppr1, "", ttsposition, false, newfile);
                    if (mef1 == null)
                    {
                        return 0;
                    }

                    String shortfileName = Path.GetFileName(newfile);
                    mef1.realName = shortfileName;

                    // 2020-11-09 pour les nouveaux répertoires on remet l  id dans le filename
                    int cd22;
                    // Files that `valideNomDirectory` rejects keep their original name as `title`
                    // and are stored as "ID" plus the counter and extension. For example,
                    // "holiday.mp4" with `compteur` 42 becomes "ID42.mp4". A name without a dot
                    // keeps its original name.
                    if (!valideNomDirectory(newfile, false))
                    {
                        mef1.title = shortfileName;
                        cd22 = shortfileName.LastIndexOf('.');
                        if (cd22 != -1)
                        {

                            // 2.921.0 supprime l'underscore
                            // pas d'underscore pour le getmediaitem dans mediadll
                            shortfileName = "ID" + mef1.compteur.ToString() + "." + shortfileName.Substring(cd22 + 1);
                        }
                    }
                    mef1.name = shortfileName;
                    // A title equal to the type-1 placeholder, message 139, is cleared to empty.
                    if (String.Compare(mef1.title, TVT.getMessage(139), StringComparison.OrdinalIgnoreCase) == 0)
                        mef1.title = "";

                    // 4.9.524: ne pas changer le type de media
                    bool jh = getBitFromValue(TVT.tvt.tvto.bufVX[9], 1);
                    // When bit 1 of `bufVX[9]` is set, the media type id is left at 0 instead of
                    // being derived from the file.
                    if (!jh)
                    {
                        mef1._typeIDRens = TVT.retourneTypeMedia(newfile);
                    }
                    else
                    {
                        mef1._typeIDRens = 0;
                    }

                    // The item enters `mil` before any copy, so a failed copy below still leaves
                    // it there.
                    mil.Add(mef1.compteur, mef1);
                    newID = mef1.compteur;
                    // The copy switches on `TVT.modeServer`. A value not listed here leaves the
                    // file uncopied and runs the shared steps after the switch.
                    if (gw)
                    {
                        switch (TVT.modeServer)
                        {
                            case BraraLin_mode_server.NO_SERVER:
                            case BraraLin_mode_server.FIREBIRD_SERVER:
                            case BraraLin_mode_server.SQLSERVER_SERVER:
                                {
                                    // h24 correction compilo
                                    int tickCountV1 = Environment.TickCount & Int32.MaxValue;
                                    // copy file
                                    // 2020.09.02 full path
                                    desktopPath = getFullName(mef1.compteur, false, true);
                                    desktopPath = desktopPath + "\\" + shortfileName;
                                    TVT.AjouteDebug("copy " + newfile + " to " + desktopPath);

                                    try
                                    {
                                        // copy with folder if it does not exists
                                        System.IO.FileInfo fo = new System.IO.FileInfo(newfile);
                                        // Files under 100 * 1024 * 1024 = 104,857,600 bytes are
                                        // copied silently with overwrite. Larger ones show the
                                        // system copy dialogs so the user sees progress and can
                                        // cancel.
                                        if (fo.Length < 100 * 1024 * 1024)
                                        {
                                            Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(newfile, desktopPath, true);
                                        }
                                        else
                                        {
                                            Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(newfile, desktopPath, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // On a failed or cancelled copy the method returns the new
                                        // id before `updateModifsMediaItems`, node creation and
                                        // job creation run for the item already in `mil`.
                                        gw = false;
                                        TVT.AjouteDebug("copy error" + e.Message);
                                        return newID;
                                    }
                                    TVT.AjouteDebug("copied " + newfile + " to " + desktopPath);

                                    // pas de serveur
                                    // copie fichiers info complementaires
                                    FileInfo fi = new System.IO.FileInfo(desktopPath);
                                    // pas de transferclass car pas de serveur
                                    copieVideoInfos(newfile, desktopPath, null, fi, null);

                                    // Masking with `Int32.MaxValue` clears the sign bit of both
                                    // tick readings before the elapsed milliseconds are logged.
                                    if (TVT.traceDuration)
                                    {
                                        int t3 = (Environment.TickCount & Int32.MaxValue) - tickCountV1;
                                        TVT.AjouteDebug("duration of copy: " + t3.ToString() + "ms");
                                    }
                                    // After a local copy `newfile` is set to null, so the later
                                    // job or transfer entry receives null as its server file name.
                                    newfile = null;
                                    break;
                                }

                            case BraraLin_mode_server.CLIENT_SERVER_MODE:
                                // 3.1.600 [ + 1 ]
                                desktopPath = getFullName(mef1.compteur, true, true);
                                // The local mirror is the user directory's "videos" folder plus
                                // the item's server-relative folder, if any, plus the short name.
                                if (desktopPath == "")
                                {
                                    desktopPath = TVT.BraraLinLocalUserDirectory + "\\videos\\" + shortfileName;
                                }
                                else
                                {
                                    desktopPath = TVT.BraraLinLocalUserDirectory + "\\videos\\" + desktopPath + "\\" + shortfileName;
                                }
                                // copy file
                                TVT.AjouteDebug("copy " + newfile + " to " + desktopPath);
                                try
                                {
                                    // When the picked file already is the mirror path, the copy is
                                    // skipped and only logged.
                                    if (newfile == desktopPath)
                                    {
                                        TVT.AjouteDebug("Heu....importMediaItems same name! " + desktopPath);
                                    }
                                    else
                                    {
                                        // copy with folder if it does not exists
                                        System.IO.FileInfo fo = new System.IO.FileInfo(newfile);
                                        if (fo.Length < 100 * 1024 * 1024)
                                        {
                                            Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(newfile, desktopPath, true);
                                        }
                                        else
                                        {
                                            Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(newfile, desktopPath, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    TVT.AjouteDebug("copy error" + e.Message);
                                }
                                // upload sur serveur
                                List<transferClass> tfcl = new List<transferClass>();
                                // A copy failure above is only logged; the upload entry is still
                                // built from the mirror path.
                                transferClass tfc = new transferClass();
                                tfc._sourceFilename = desktopPath;
                                // 3.1.600
                                String servName = getFullName(mef1.compteur, true, true);
                                if (servName != "")
                                    tfc._destFilename = servName + "\\" + shortfileName;
                                else
                                    tfc._destFilename = shortfileName;

                                tfc._mode = 1;
                                // The main upload starts with `_afaire` 2 and is reset to 0 below
                                // when a duration side file was found.
                                tfc._afaire = 2;
                                tfc._mei = mef1;
                                FileInfo fi1 = new System.IO.FileInfo(desktopPath);
                                tfc._lastModified = fi1.LastWriteTime;
                                tfc._mustSetLastModified = true;
                                tfc._status = 0;
                                tfc._typeSource = 1;

                                // copie fichiers info complementaires
                                // le tfc est ajouté dans la fonction et on récupère la durée
                                int iduration = copieVideoInfos(newfile, desktopPath, tfc._destFilename, fi1, tfcl);
                                // A duration from the ".txt" side file marks the item as not
                                // needing encoding (`encoded` 0) and stores the duration.
                                if (iduration != 0)
                                {
                                    mef1.encoded = 0;
                                    mef1.duration = iduration;
                                    tfc._afaire = 0;
                                }
                                // The main file's entry is appended after the side-file entries
                                // that `copieVideoInfos` added, so it comes last in the list.
                                tfcl.Add(tfc);

                                updateModifsMediaItems(mef1, true, false);
                                // 3.2.157.7: update size of video
                                if (iduration != 0)
                                    updateMediaItemsEncoded(mef1.compteur, 0);

                                // update root directory
                                W1.createNode(mef1);
                                openProperties(4, 1, mef1, 20);
                                // 3.3.987.8 update lastModified date for parent directories (recursive)
                                updateLastModifiedDateForDirectory(mef1.level, DateTime.Now);

                                // send it, close it when transfer is done
                                openTransferWindow(tfcl);

                                // Client-server imports end here once the transfer window is
                                // opened, so the shared job and transfer steps below never run for
                                // them.
                                return newID;
                        }

                    }
                    else
                    {
                        // An uncopied local file is registered in place with a null server file
                        // name. A file picked from a content-manager folder keeps its path, which
                        // is later passed to the job or transfer.
                        if (!fromWrongMedia)
                        {
                            // suppress link with "link" file (lnk)
                            newfile = null;
                        }
                        else
                        {
                            // le fichier vient du wrongMedia ou du forceSync: 3.1.930
                        }
                    }

                    // Shared steps for every import that did not return earlier: persist the item,
                    // add it to the tree, open its properties and stamp the parent folders.
                    updateModifsMediaItems(mef1, true, false);
                    // update root directory
                    W1.createNode(mef1);
                    openProperties(4, 1, mef1, 20);
                    // 3.3.987.8 update lastModified date for parent directories (recursive)
                    updateLastModifiedDateForDirectory(mef1.level, DateTime.Now);

                    bool donefile = false;
                    // get real name
                    String sss = getFullMediaItemName(mef1.compteur, mef1.name, ref donefile, 0, 0, null);

                    // on envoie toujours la vidéo pour qu'elle soit analysée
                    bool fl1 = false;
                    // `fl1` is set only when bit 5 of `bufVX[9]` is on and the stored name's
                    // extension is mov in any case. For example, "ID42.MOV" gives ".MOV", then
                    // "MOV", then "mov", which matches.
                    bool fl2 = getBitFromValue(TVT.tvt.tvto.bufVX[9], 5);
                    if (fl2)
                    {
                        String back2 = Path.GetExtension(sss);
                        if (back2.StartsWith("."))
                            back2 = back2.Substring(1);
                        back2 = back2.ToLower();
                        if (back2 == "mov")
                        {
                            fl1 = true;
                        }
                    }

                    // Modes other than `NO_SERVER` and `SQLSERVER_SERVER` go through
                    // `createNewJob`. `mods1` adds 1 for the mov flag and 2 when the item must be
                    // encrypted, giving 0 to 3; a .mov to encrypt gives 3.
                    if (myTVTOptions.modeServer != BraraLin_mode_server.NO_SERVER && myTVTOptions.modeServer != BraraLin_mode_server.SQLSERVER_SERVER)
                    {
                        int mods1 = 0;
                        if (fl1)
                            mods1 = 1;
                        if (chercheSiDoitCrypterVideo(mef1.compteur))
                            mods1 += 2;

                        // 3.1.930 y compris si vient du widget habumaj
                        createNewJob(mef1.compteur, sss, "", mods1, newfile, 0);
                    }
                    else
                    {
                        // NO_MODE
                        // SQLSERVER_SERVER
                        List<transferClass> tfcl = new List<transferClass>();
                        transferClass tfc = new transferClass();
                        tfc._sourceFilename = sss;
                        // `NO_SERVER` and `SQLSERVER_SERVER` queue a single mode 4 entry whose
                        // source is the item's full name and whose server file name is `newfile`,
                        // null when it was copied locally.
                        tfc._mode = 4;
                        tfc._afaire = 6;
                        tfc._mei = mef1;
                        tfc._status = 0;
                        tfc._serverFileName = newfile;
                        tfc._mustVLC = fl1;
                        tfc._dirPictures = 0;
                        tfcl.Add(tfc);
                        // After the transfer window is opened, `verifieSiDiffuseurDoitDownloader`
                        // is called with the new item's counter.
                        openTransferWindow(tfcl);

                        // #2
                        verifieSiDiffuseurDoitDownloader(mef1.compteur);
                    }
                }
            }
            catch (Exception e2)
            {
                TVT.AjouteDebug(e2.Message);
            }
            return newID;
        }

        /// <summary>
        /// Sets `lastModified` on a folder and saves it, then repeats for each ancestor through
        /// `level` until a folder with `level` 0 is reached. Any item that is not a folder of
        /// `dirType` 1 and `type` 1 stops the climb without being changed.
        /// </summary>
        public void updateLastModifiedDateForDirectory(int dirID, DateTime newDate)
        {
            try
            {
                MediaItems dir = mil[dirID];
                // Called with a media item's `level`, so the first item examined is its containing
                // folder; a null entry is skipped.
                if (dir != null && dir.dirType == 1 && dir.type == 1)
                {
                    dir.lastModified = newDate;
                    updateModifsMediaItems(dir, true, false);
                    // remonte vers les répertoires parents
                    if (dir.level != 0)
                    {
                        // The root, with `level` 0, is updated but not climbed past.
                        updateLastModifiedDateForDirectory(dir.level, newDate);
                    }
                }
            }
            catch (Exception e)
            {
                // A failed lookup or save is logged, and ancestors above that point keep their old
                // date.
                TVT.AjouteDebug("updateLastModifiedDateForDirectory Exception error:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// Batch form of `importMediaItems` for files already chosen, all placed in folder `level`.
        /// It skips the duplicate and extension checks and returns the `compteur` of the last item
        /// created, or 0. Transfer entries from all files are collected in one list and opened in a
        /// single window at the end.
        /// </summary>
        public int importMediaItemsMulti(int level, int type, List<string> newFiles, bool confirmation)
        {
            int newID = 0;
            int ttsposition = 0;
            try
            {
                // 3.2.157.7: 1) confirm
                if (confirmation)
                {
                    // modif 2.920.0
                    string l52a;
                    // One confirmation covers the whole batch, and it shows only the first file's
                    // name.
                    if (mil[level].level == 0)
                    {
                        l52a = TVT.getMessage(170);
                    }
                    else
                    {
                        l52a = getFullName(level, true, true);
                        if (l52a == null || l52a == "")
                        {
                            l52a = TVT.getMessage(170);
                        }
                    }
                    l52a = String.Format(TVT.getMessage(790), l52a);
                    MessageBoxResult mrb = TVTMessageBox(TVT.getMessage(789), newFiles[0], l52a, "BraraLin");
                    if (mrb != MessageBoxResult.Yes)
                    {
                        TVTMessageBox("cannot create mediaItem!");
                        return 0;
                    }
                }

                // `tfcl` is shared by every iteration, and `desktopPath` is reused from one file
                // to the next.
                List<transferClass> tfcl = new List<transferClass>();
                String desktopPath = null;

                // 2.A creer les mediaItems
                for (int cd = 0; cd < newFiles.Count; cd++)
                {
                    String newfile = newFiles[cd];

                    // create mediaItems and copy
                    MediaItems mef1 = null;
                    String stringasuppr1 = "";
                    switch (type)
                    {
                        case 0: stringasuppr1 = TVT.getMessage(138); break;
                        case 1: stringasuppr1 = TVT.getMessage(139); break;
                        case 2: stringasuppr1 = TVT.getMessage(140); break;
                    }

                    // If any creation returns null, the method returns 0 at once. Items created
                    // for earlier files stay, and their collected transfers are not opened.
                    mef1 = createMediaItems(level, type, 0, TVT.selectedCompaniesLevel, stringasuppr1, "", ttsposition, false, newfile);
                    if (mef1 == null)
                    {
                        return 0;
                    }

                    String shortfileName = Path.GetFileName(newfile);
                    mef1.realName = shortfileName;

                    // 2020-11-09 pour les nouveaux répertoires on remet l  id dans le filename
                    int cd22;
                    // Same renaming as the single import; for example, "a.jpg" with `compteur` 7
                    // is stored as "ID7.jpg".
                    if (!valideNomDirectory(newfile, false))
                    {
                        mef1.title = shortfileName;
                        cd22 = shortfileName.LastIndexOf('.');
                        if (cd22 != -1)
                        {
                            // pas d'underscore pour le getmediaitem dans mediadll
                            shortfileName = "ID" + mef1.compteur.ToString() + "." + shortfileName.Substring(cd22 + 1);
                        }
                    }
                    mef1.name = shortfileName;
                    if (String.Compare(mef1.title, TVT.getMessage(139), StringComparison.OrdinalIgnoreCase) == 0)
                        mef1.title = "";

                    // 4.9.524: ne pas changer le type de media
                    bool jh = getBitFromValue(TVT.tvt.tvto.bufVX[9], 1);
                    if (!jh)
                    {
                        mef1._typeIDRens = TVT.retourneTypeMedia(newfile);
                    }
                    else
                    {
                        mef1._typeIDRens = 0;
                    }

                    mil.Add(mef1.compteur, mef1);
                    newID = mef1.compteur;

                    // 2020 recherche la position du fichier et du répertoire
                    bool gw = false;
                    // The copy decision for every file is taken from `newFiles[0]`, the first
                    // file's path, not the current `newfile`.
                    if (myTVTOptions.modeServer == BraraLin_mode_server.CLIENT_SERVER_MODE)
                    {
                        gw = true;
                    }
                    else
                    {
                        //le répertoire existe?
                        if (!valideNomDirectory(newFiles[0], false))
                        {
                            gw = true;
                        }
                        else
                        {
                            desktopPath = TVT.VideosDir + "\\";
                            if (newFiles[0].StartsWith(desktopPath, StringComparison.CurrentCultureIgnoreCase) == true)
                            {
                                String s11a = getFullName(level, false, true);
                                String s11 = Path.GetDirectoryName(newFiles[0]);
                                if (String.Compare(s11a, s11, true) != 0)
                                {
                                    gw = true;
                                }
                                else
                                {
                                    gw = false;
                                }
                            }
                            else
                            {
                                gw = true;
                            }
                        }
                    }

                    // 2B Copier les medias dans les répertoires
                    // create mediaItems and copy
                    if (gw)
                    {
                        // The same size threshold and dialog choice as the single import apply to
                        // each file.
                        switch (TVT.modeServer)
                        {
                            case BraraLin_mode_server.NO_SERVER:
                            case BraraLin_mode_server.FIREBIRD_SERVER:
                            case BraraLin_mode_server.SQLSERVER_SERVER:
                                {
                                    // h24 correction compilo
                                    int tickCountV1 = Environment.TickCount & Int32.MaxValue;
                                    // copy file
                                    // 2020.09.02 full path
                                    desktopPath = getFullName(mef1.compteur, false, true);
                                    desktopPath = desktopPath + "\\" + shortfileName;
                                    TVT.AjouteDebug("copy " + newfile + " to " + desktopPath);

                                    try
                                    {
                                        // copy with folder if it does not exists
                                        System.IO.FileInfo fo = new System.IO.FileInfo(newfile);
                                        if (fo.Length < 100 * 1024 * 1024)
                                        {
                                            Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(newfile, desktopPath, true);
                                        }
                                        else
                                        {
                                            Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(newfile, desktopPath, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        gw = false;
                                        TVT.AjouteDebug("copy error" + e.Message);
                                        // A failed copy returns this file's id and drops the rest
                                        // of the batch, including the transfer window for entries
                                        // already collected.
                                        return newID;
                                    }
                                    TVT.AjouteDebug("copied " + newfile + " to " + desktopPath);

                                    // pas de serveur
                                    // copie fichiers info complementaires
                                    FileInfo fi = new System.IO.FileInfo(desktopPath);
                                    // pas de transferclass car pas de serveur
                                    copieVideoInfos(newfile, desktopPath, null, fi, null);

                                    if (TVT.traceDuration)
                                    {
                                        int t3 = (Environment.TickCount & Int32.MaxValue) - tickCountV1;
                                        TVT.AjouteDebug("duration of copy: " + t3.ToString() + "ms");
                                    }
                                    // As in the single import, a copied file passes a null server
                                    // file name to the job or transfer entry.
                                    newfile = null;
                                    break;
                                }

                            case BraraLin_mode_server.CLIENT_SERVER_MODE:
                                // 3.1.600 [ + 1 ]
                                desktopPath = getFullName(mef1.compteur, true, true);
                                if (desktopPath == "")
                                {
                                    desktopPath = TVT.BraraLinLocalUserDirectory + "\\videos\\" + shortfileName;
                                }
                                else
                                {
                                    desktopPath = TVT.BraraLinLocalUserDirectory + "\\videos\\" + desktopPath + "\\" + shortfileName;
                                }
                                // copy file
                                TVT.AjouteDebug("copy " + newfile + " to " + desktopPath);
                                try
                                {
                                    if (newfile == desktopPath)
                                    {
                                        TVT.AjouteDebug("Heu....importMediaItems same name! " + desktopPath);
                                    }
                                    else
                                    {
                                        // copy with folder if it does not exists
                                        System.IO.FileInfo fo = new System.IO.FileInfo(newfile);
                                        if (fo.Length < 100 * 1024 * 1024)
                                        {
                                            Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(newfile, desktopPath, true);
                                        }
                                        else
                                        {
                                            Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(newfile, desktopPath, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    TVT.AjouteDebug("copy error" + e.Message);
                                }
                                // upload sur serveur
                                transferClass tfc = new transferClass();
                                // Client-server entries are added to the shared `tfcl`, so the
                                // side-file and main entries of all files upload together in one
                                // window.
                                tfc._sourceFilename = desktopPath;
                                // 3.1.600
                                String servName = getFullName(mef1.compteur, true, true);
                                if (servName != "")
                                    tfc._destFilename = servName + "\\" + shortfileName;
                                else
                                    tfc._destFilename = shortfileName;

                                tfc._mode = 1;
                                tfc._afaire = 2;
                                tfc._mei = mef1;
                                FileInfo fi1 = new System.IO.FileInfo(desktopPath);
                                tfc._lastModified = fi1.LastWriteTime;
                                tfc._mustSetLastModified = true;
                                tfc._status = 0;
                                tfc._typeSource = 1;

                                // copie fichiers info complementaires
                                // le tfc est ajouté dans la fonction et on récupère la durée
                                int iduration = copieVideoInfos(newfile, desktopPath, tfc._destFilename, fi1, tfcl);
                                // A duration side file clears the encode need and sets the main
                                // entry's `_afaire` to 0, as in the single import.
                                if (iduration != 0)
                                {
                                    mef1.encoded = 0;
                                    mef1.duration = iduration;
                                    tfc._afaire = 0;
                                }
                                tfcl.Add(tfc);

                                updateModifsMediaItems(mef1, true, false);
                                // 3.2.157.7: update size of video
                                if (iduration != 0)
                                    updateMediaItemsEncoded(mef1.compteur, 0);

                                // update root directory
                                W1.createNode(mef1);
                                // The `continue` after this line skips the parent-folder stamp and
                                // job creation for client-server files.
                                openProperties(4, 1, mef1, 20);
                                // pour ne pas envoyer sur le serveur
                                continue;
                        }

                    }
                    else
                    {
                        // suppress link with "link" file (lnk)
                        newfile = null;
                    }

                    updateModifsMediaItems(mef1, true, false);
                    // update root directory
                    W1.createNode(mef1);
                    openProperties(4, 1, mef1, 20);
                    // 3.3.987.8 update lastModified date for parent directories (recursive)
                    updateLastModifiedDateForDirectory(mef1.level, DateTime.Now);

                    bool donefile = false;
                    String sss = getFullMediaItemName(mef1.compteur, mef1.name, ref donefile, 0, 0, null);

                    // on envoie toujours la vidéo pour qu'elle soit analysée
                    bool fl1 = false;
                    bool fl2 = getBitFromValue(TVT.tvt.tvto.bufVX[9], 5);
                    if (fl2)
                    {
                        String back2 = Path.GetExtension(sss);
                        if (back2.StartsWith("."))
                            back2 = back2.Substring(1);
                        back2 = back2.ToLower();
                        if (back2 == "mov")
                        {
                            fl1 = true;
                        }
                    }

                    // As in the single import, `createNewJob` runs per file for the other server
                    // modes, while `NO_SERVER` and `SQLSERVER_SERVER` add a mode 4 entry to the
                    // shared list.
                    if (myTVTOptions.modeServer != BraraLin_mode_server.NO_SERVER && myTVTOptions.modeServer != BraraLin_mode_server.SQLSERVER_SERVER)
                    {
                        int mods1 = 0;
                        if (fl1)
                            mods1 = 1;
                        if (chercheSiDoitCrypterVideo(mef1.compteur))
                            mods1 += 2;

                        // 3.1.930 y compris si vient du widget habumaj
                        createNewJob(mef1.compteur, sss, "", mods1, newfile, 0);
                    }
                    else
                    {
                        // NO_MODE
                        // SQLSERVER_SERVER
                        transferClass tfc = new transferClass();
                        tfc._sourceFilename = sss;
                        tfc._mode = 4;
                        tfc._afaire = 6;
                        tfc._mei = mef1;
                        tfc._status = 0;
                        tfc._serverFileName = newfile;
                        tfc._mustVLC = fl1;
                        tfc._dirPictures = 0;
                        // The shared list is opened once after the loop, and only when it holds at
                        // least one entry.
                        tfcl.Add(tfc);

                        // #2
                        verifieSiDiffuseurDoitDownloader(mef1.compteur);
                    }
                }

                // 4.3.983.6 open transfer window anyway
                if (tfcl.Count > 0)
                    openTransferWindow(tfcl);

            }
            catch (Exception e2)
            {
                TVT.AjouteDebug(e2.Message);
            }
            // The result is the last created item's counter, which is still the id set before the
            // exception when the catch above logged one.
            return newID;
        }

        /// <summary>
        /// Appends to `l` every file path under `sDir`, depth first: a folder's own files come
        /// before its subfolders'. Names starting with "thumbs.db", ".DS_Store" or ".index" in any
        /// case are skipped, as are names whose part before the extension starts with "~".
        /// </summary>
        public void DirSearch(string sDir, ref List<String> l)
        {
            try
            {
                foreach (string f in Directory.GetFiles(sDir))
                {
                    int ecris = 1;
                    // The short name is everything after the last backslash. The prefix checks run
                    // on the full name, so "thumbs.db.bak" is skipped too.
                    String fE = f.Substring(f.LastIndexOf('\\') + 1);
                    if (fE.StartsWith("thumbs.db", StringComparison.InvariantCultureIgnoreCase)) ecris = 0;
                    if (fE.StartsWith(".DS_Store", StringComparison.InvariantCultureIgnoreCase)) ecris = 0;
                    if (fE.StartsWith(".index", StringComparison.InvariantCultureIgnoreCase)) ecris = 0;
                    // The "~" test uses the name without extension, so "~draft.docx" is skipped
                    // while "a~b.txt" is kept.
                    fE = System.IO.Path.GetFileNameWithoutExtension(f);
                    if (fE.StartsWith("~")) ecris = 0;
                    if (ecris == 1)
                    {
                        l.Add(f);
                    }
                }
                // Each subfolder is searched with its own call, so an unreadable subfolder is
                // caught there and its siblings are still searched.
                foreach (string d in Directory.GetDirectories(sDir))
                {
                    DirSearch(d, ref l);
                }
            }
            catch (System.Exception excpt)
            {
                // A failure while listing `sDir` is only logged. Files already added stay in `l`,
                // and the rest of that folder, including its subfolders, is skipped.
                TVT.AjouteDebug(excpt.Message);
            }
        }

    }


}
