/*
 * Implements media-item work for the App partial class: reporting subtitle files next to a video,
 * copying file and directory items, creating new design files, switching to another server
 * configuration from a zip archive, and wrapping the file and folder dialogs. Most operations
 * branch on TVT.modeServer. In a remote mode the work goes to generic as a BraraLinResponseByte
 * request with a command number (109, 110, 112 or 120), and a non-null error in the reply is
 * logged with TVT.AjouteDebug. In the other modes the same work runs on the local disk under
 * TVT.VideosDir or TVT.BraraLinDir. Copies and new designs first build an item with
 * createMediaItems and register it in mil under its compteur, and only then copy the files behind
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows.Documents;
using Microsoft.Win32;
using System.ServiceProcess;
using Newtonsoft.Json;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ICSharpCode.SharpZipLib.Zip;
using System.Resources;



namespace QuaviZo
{
    public partial class App : Application
    {

        /// <summary>
        /// Shows the user whether a subtitle file exists beside the media item id, using its path
        /// without extension. Any exception is swallowed, so a failure shows no message at all.
        /// </summary>
        public void chercheSiFichierSousTitreExiste(int id)
        {
            try
            {
                string fullName = getFullName(id, true, false);
                string dir0 = Path.GetDirectoryName(fullName);
                string fileWithoutExt;
                // Keeps the folder part so the probe stays relative, for example "Films\\clip.mp4"
                // becomes "Films\\clip", while a bare "clip.mp4" becomes just "clip".
                if (dir0 == "")
                    fileWithoutExt = Path.GetFileNameWithoutExtension(fullName);
                else
                    fileWithoutExt = dir0 + "\\" + Path.GetFileNameWithoutExtension(fullName);

                // Only modeServer 1 asks the service. Every other mode probes the local disk under
                // VideosDir.
                if (TVT.modeServer == 1)
                {
                    
                    var tvwr = new BraraLinService.BraraLinResponseByte();
                    initBraraLinResponseByte(ref tvwr);

                    // Sub-command 42 of command 112 carries the extension-less relative path in
                    // s1. The reply's s1 holds the found file, or is empty when none exists.
                    tvwr.v1 = 42;
                    tvwr.s1 = fileWithoutExt;

                    generic(112, tvwr);
                    var tvwr2 = generic(112, tvwr);


                    if (tvwr2.error != null)
                    {
                        string s1 = "chercheSiFichierSousTitreExist service error:  " + tvwr2.error;
                        TVT.AjouteDebug(s1);
                        TVTMessageBox(s1);
                    }
                    else
                    {
                        // A non-empty s1 is shown after message 1954, and an empty one gives
                        // message 1955.
                        if (tvwr2.s1 != "")
                        {
                            TVTMessageBox(TVT.getMessage(1954) + " " + tvwr2.s1);
                        }
                        else
                        {
                            TVTMessageBox(TVT.getMessage(1955));
                        }
                    }

                }
                else
                {
                    // The list is tried in this order and the first existing file wins, so
                    // "clip.idx" is reported even when "clip.srt" also exists.
                    List<string> l1 = new List<string> { "idx", "srt", "cdg", "sub", "utf", "ass", "ssa", "aqt", "jss", "psb", "rt", "smi", "smil", "stl", "usf", "dks", "pjs", "mpl2", "mks" };

                    // For example, VideosDir "D:\\V" and "Films\\clip" probe
                    // "D:\\V\\Films\\clip.idx", then "D:\\V\\Films\\clip.srt", and so on.
                    string stamp = TVT.VideosDir + "\\" + fileWithoutExt;
                    for (int i = 0; i < l1.Count; i++)
                    {
                        string file = stamp + "." + l1[i];
                        if (File.Exists(file))
                        {
                            TVTMessageBox(TVT.getMessage(1954) + " " + file);
                            return;
                        }

                    }
                    TVTMessageBox( TVT.getMessage(1955) );
                }
            }
            catch { }
        }



        /// <summary>
        /// Copies the directory item IDForCopy into the folder that ID designates, and is reached
        /// from copyMediaItem when the source has dirType 1. It returns the new item's compteur, 0
        /// when ID is 0 or createMediaItems gives null, and -1 when the service rejects the name.
        /// </summary>
        public int copyMediaItemDirectory(int ID, int IDForCopy, int type)
        {
            int newMID = 0;
            if (ID == 0)
            {
               return 0;
            }

            if (ID != 0)
            {
                int niveau = 0;
                // Chooses the parent level. A plain item (dirType 0) puts the copy beside it, at
                // its level, while a directory item puts the copy inside it, at its own compteur.
                // createMediaItems and copyMediaItem use the same rule.
                if (mil[ID].dirType == 0)
                {
                    niveau = mil[ID].level;
                }
                else
                {
                   niveau = mil[ID].compteur;
                }

                sources.MediaItems mi2 = mil[IDForCopy];


                string n1 = "";
                // The " - copy" suffix is added only when the copy lands on the same level as the
                // source. Copying into another folder keeps the original title. An empty title
                // stays empty.
                if (mil[IDForCopy].level == niveau)
                {
                    if (mi2.title != "")
                    {
                        n1 = mi2.title + " - copy";
                    }
                }

                string piste2 = "";

                if (piste2 == "")
                {
                    piste2 = mi2.name;
                    if (mil[IDForCopy].level == niveau)
                    {
                    piste2 = piste2 + " - copy";
                    }
                }

                // The target folder's relative path, which prefixes the proposed name sent to the
                // service.
                string folder = getFullName(ID, true, true);
                if (folder == "toto") folder = "";


                sources.MediaItems mi;
                // In the remote modes (anything but 0 and 3), command 109 checks the proposed path
                // with v2 set to 1. v3 is 0 for types 1 and 5 and 1 otherwise. A non-zero counter
                // in the reply's v1 is appended to make the name unique, so "Clips - copy" with v1
                // = 2 becomes "Clips - copy2".
                if (TVT.modeServer != 0 && TVT.modeServer!=3)
                {
                    var tvwr = new BraraLinService.BraraLinResponseByte();
                    initBraraLinResponseByte(ref tvwr);
                    if (folder != "")
                        tvwr.s1 = folder + "\\" + piste2;
                    else
                        tvwr.s1 = folder + piste2;

                    tvwr.v2 = 1;
                    if (type == 1)
                        tvwr.v3 = 0;
                    else if (type == 5)
                        tvwr.v3 = 0;
                    else
                        tvwr.v3 = 1;


                    var tvwr2 = generic(109, tvwr);// commande v2==1
                    if (tvwr2.error != null)
                    {
                        string s1 = "copyMediaItem:  " + tvwr2.error;
                        TVT.AjouteDebug(s1);
                        TVTMessageBox(s1);
                        // Returning -1 here happens before any item is created, so nothing has to
                        // be undone.
                        return -1;
                    }
                    int cpt = tvwr2.v1;
                    if (cpt != 0)
                        piste2 = piste2 + cpt.ToString();
                }

                // The third argument is 1 here and 0 in copyMediaItem, and the duration is 30.
                // CopyMediaItems is then applied with the source before the item is saved and
                // added to mil.
                mi = createMediaItems(niveau, type, 1, TVT.selectedCompaniesLevel, n1, piste2, 30, false, ""); 

                if (mi != null)
                {
                    newMID = mi.compteur;
                    mi.CopyMediaItems(mi2);

                    updateModifsMediaItems(mi, true, false);
                    mil.Add(mi.compteur, mi);

                    if (TVT.modeServer != 0 && TVT.modeServer != 3)
                    {
                        bool b5 = false; 
                        var tvwr = new BraraLinService.BraraLinResponseByte();
                        initBraraLinResponseByte(ref tvwr);

                        // Command 110 asks the service to copy the contents. v1, v2 and v3
                        // identify the source item, v4 is 1, s1 and s2 are the source and new
                        // relative paths, and s3 is the current Windows account name.
                        tvwr.v1 = IDForCopy;
                        tvwr.v2 = mil[IDForCopy].dirType;
                        tvwr.v3 = mil[IDForCopy].type;
                        tvwr.v4 = 1;
                       
                       
                            b5 = false;
                        string s5 = getFullMediaItemName(mil[newMID].compteur, mil[newMID].name, ref b5, 0,0,null);
                        tvwr.s1 = getFullName(IDForCopy, true, false);
                        tvwr.s2 = getFullName(newMID, true, false);
                        // Paths are made relative to a deeper root. For any type other than 1 the
                        // first segment is cut, and for type 5 one more is cut. For example,
                        // "designs\\A\\B" becomes "A\\B" for type 2 and "B" for type 5.
                        if (type!=1)
                        {
                            int i5 = tvwr.s1.IndexOf('\\');
                            if (i5 != -1)
                                tvwr.s1 = tvwr.s1.Substring(i5 + 1);
                            i5 = tvwr.s2.IndexOf('\\');
                            if (i5 != -1)
                                tvwr.s2 = tvwr.s2.Substring(i5 + 1);
                            if (type == 5)
                            {
                                i5 = tvwr.s1.IndexOf('\\');
                                if (i5 != -1)
                                    tvwr.s1 = tvwr.s1.Substring(i5 + 1);
                                i5 = tvwr.s2.IndexOf('\\');
                                if (i5 != -1)
                                    tvwr.s2 = tvwr.s2.Substring(i5 + 1);

                            }

                        }

                        tvwr.s3 = WindowsIdentity.GetCurrent().Name;
                        var tvwr2 = generic(110, tvwr);
                        // A service failure here is only reported. The new item stays in mil and
                        // its id is still returned.
                        if (tvwr2.error != null)
                        {
                            string s1 = "MediaItemsCopy service error:  " + tvwr2.error;
                            TVT.AjouteDebug(s1);
                            TVTMessageBox(s1);
                        }
                    }
                    else
                    {
                        // In the local modes the whole directory tree is copied with
                        // TVT.DirectoryCopy, using the paths getFullName gives with both flags
                        // false.
                        string fromDir2 = getFullName(IDForCopy, false, false);
                        string toDir2 = getFullName(newMID, false, false);
                        TVT.DirectoryCopy(fromDir2, toDir2, true);
                    }
                    // The parent level's modification date is set after the copy, whichever branch
                    // ran.
                    updateLastModifiedDateForDirectory(niveau, DateTime.Now);
                }

            }



            return newMID;


        }



        /// <summary>
        /// Copies a single media item into the folder ID designates and delegates directory items
        /// (dirType 1) to copyMediaItemDirectory. When ID is 0, getSelectedLevel(type) picks the
        /// folder. It returns the new compteur, 0 when there is no level or creation fails, or -1
        /// on a service error.
        /// </summary>
        public int copyMediaItem(int ID, int IDForCopy, int type, bool doitAfficherMessage)
        {
            if (mil[IDForCopy].dirType == 1)
            {
                return copyMediaItemDirectory(ID, IDForCopy, type);
            }

            int newMID = 0;
            if (ID == 0)
            {
                ID = getSelectedLevel(type);
            }

            if (ID != 0)
            {
                int niveau = 0;
                if (mil[ID].dirType == 0)
                {
                    niveau = mil[ID].level;
                }
                else
                {
                    niveau = mil[ID].compteur;
                }

                sources.MediaItems mi2 = mil[IDForCopy];

                string n1 = "";
                string piste2 = mi2.name;
                string ext = "";

                if (mil[IDForCopy].level == niveau)
                {
                    if (mi2.title != "")
                    {
                        // Puts " - copy" before a three-character extension. For example,
                        // "clip.mp4" has length 8 and its dot at 4, and 4 + 4 = 8, so it becomes
                        // "clip - copy.mp4". A title with no dot such as "notes" becomes "notes -
                        // copy".
                        int point = mi2.title.LastIndexOf('.');
                        if (point == -1) point = 0;
                        if (mi2.title.Length == point + 4)
                            n1 = mi2.title.Substring(0, point) + " - copy" + mi2.title.Substring(point);
                        else
                            n1 = mi2.title + " - copy";
                    }
                }

                // Splits the file name at its last dot, so "clip.mp4" gives stem "clip" and ext
                // ".mp4". A name with no dot keeps the whole name as the stem and an empty ext.
                int pointName = mi2.name.LastIndexOf('.');
                if (pointName != -1)
                {
                    piste2 = mi2.name.Substring(0, pointName);
                    ext = mi2.name.Substring(pointName);
                }
                if (mil[IDForCopy].level == niveau)
                {
                    piste2 = piste2 + " " + TVT.getMessage(2395);
                }
                // The user edits only the stem, because ext is put back afterwards. Accepting the
                // dialog (com 1) also clears the title n1.
                if (doitAfficherMessage)
                {
                    sources.AskOneString abm = new sources.AskOneString("BraraLin", TVT.getMessage(2394), piste2);
                    abm.Owner = Application.Current.MainWindow;
                    abm.ShowDialog();
                    if (abm.com == 1)
                    {
                        n1 = "";
                        piste2 = abm.res;
                    }
                }

                string folder = getFullName(ID, true, true);

                // Command 109 checks the stem path with the extension in s2. v3 is set to 1 for
                // any type but 1. A non-zero counter goes between the stem and the extension, so
                // stem "clip x" with v1 = 3 becomes "clip x3.mp4".
                if (TVT.modeServer != 0 && TVT.modeServer != 3)
                {
                    var tvwr = new BraraLinService.BraraLinResponseByte();
                    initBraraLinResponseByte(ref tvwr);
                    if (folder != "")
                        tvwr.s1 = folder + "\\" + piste2;
                    else
                        tvwr.s1 = folder + piste2;
                    tvwr.s2 = ext;
                    if (type != 1)
                        tvwr.v3 = 1;

                    var tvwr2 = generic(109, tvwr);
                    if (tvwr2.error != null)
                    {
                        string s1 = "copyMediaItem:  " + tvwr2.error;
                        TVT.AjouteDebug(s1);
                        TVTMessageBox(s1);
                        return -1;
                    }
                    int cpt = tvwr2.v1;
                    if (cpt != 0)
                        piste2 = piste2 + cpt.ToString() + ext;
                    else
                        piste2 = piste2 + ext;
                }
                else
                {
                    piste2 = piste2 + ext;
                }

                // The new item is created at the chosen level with duration 30 and the final file
                // name, extension included.
                sources.MediaItems mi = createMediaItems(niveau, type, 0, TVT.selectedCompaniesLevel, n1, piste2, 30, false, "");

                if (mi != null)
                {
                    newMID = mi.compteur;
                    mi.CopyMediaItems(mi2);

                    updateModifsMediaItems(mi, true, false);
                    mil.Add(mi.compteur, mi);

                    if (TVT.modeServer != 0 && TVT.modeServer != 3)
                    {
                        bool b5 = false;
                        var tvwr = new BraraLinService.BraraLinResponseByte();
                        initBraraLinResponseByte(ref tvwr);

                        // Command 110 copies the file on the server side, with the same fields as
                        // in copyMediaItemDirectory but without v4.
                        tvwr.v1 = IDForCopy;
                        tvwr.v2 = mil[IDForCopy].dirType;
                        tvwr.v3 = mil[IDForCopy].type;

                        string s4 = getFullMediaItemName(mil[IDForCopy].compteur, mil[IDForCopy].name, ref b5, 0, 0, null);
                        b5 = false;
                        string s5 = getFullMediaItemName(mil[newMID].compteur, mil[newMID].name, ref b5, 0, 0, null);
                        tvwr.s1 = getFullName(IDForCopy, true, false);
                        tvwr.s2 = getFullName(newMID, true, false);
                        // Both paths are cut by the length of the prefix found on s1: 8 for
                        // "designs\\" and 15 for "misc\\Databases\\". This relies on the copy
                        // having the same prefix as its source.
                        if (tvwr.s1.StartsWith("designs\\"))
                        {
                            tvwr.s1 = tvwr.s1.Substring(8);
                            tvwr.s2 = tvwr.s2.Substring(8);
                        }
                        if (tvwr.s1.StartsWith("misc\\Databases\\"))
                        {
                            tvwr.s1 = tvwr.s1.Substring(15);
                            tvwr.s2 = tvwr.s2.Substring(15);
                        }

                        tvwr.s3 = WindowsIdentity.GetCurrent().Name;
                        var tvwr2 = generic(110, tvwr);
                        if (tvwr2.error != null)
                        {
                            string s1 = "MediaItemsCopy service error:  " + tvwr2.error;
                            TVT.AjouteDebug(s1);
                            TVTMessageBox(s1);
                        }
                    }
                    else
                    {
                        // In the local modes the file itself is copied with TVT.copyVideoFile.
                        string fromFile = getFullName(IDForCopy, false, false);
                        string toFile = getFullName(newMID, false, false);
                        TVT.copyVideoFile(fromFile, toFile);
                    }
                    // Uses the new item's own level, which matches niveau because the item was
                    // created there.
                    updateLastModifiedDateForDirectory(mi.level, DateTime.Now);
                }
            }

            return newMID;
        }



        /// <summary>
        /// mode selects the root that the relative source and dest are joined to: 1 means
        /// VideosDir, any other value BraraLinDir. Errors are only logged.
        /// </summary>
        public void DirectoryCopy(int mode, string source, string dest)
        {
            try
            {
                // In the remote modes the relative paths and mode go to the service as sub-command
                // 153 of command 112, and the service applies the root. Its reply, including any
                // error, is ignored.
                if (TVT.modeServer != 0 && TVT.modeServer!=3)
                {
                    var tvwr = new BraraLinService.BraraLinResponseByte();
                    initBraraLinResponseByte(ref tvwr);

                    tvwr.v1 = 153;
                    tvwr.v2 = mode;
                    tvwr.s1 = source;
                    tvwr.s2 = dest;

                    generic(112, tvwr);
                }
                else
                {
                    switch (mode)
                    {
                        // For example, in mode 1 with VideosDir "D:\\V", source "A" becomes
                        // "D:\\V\\A". Every other mode, 0 included, uses BraraLinDir.
                        default:
                            {
                                source = TVT.BraraLinDir + "\\" + source;
                                dest = TVT.BraraLinDir + "\\" + dest;
                                break;
                            }
                        case 1:
                            {
                                source = TVT.VideosDir + "\\" + source;
                                dest = TVT.VideosDir + "\\" + dest;

                                break;
                            }
                    }
                    TVT.DirectoryCopy(source, dest, true);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                    TVT.AjouteDebug("DirectoryCopy error:" + ex.Message);
            }
        }


        /// <summary>
        /// Replaces accented Latin letters with plain ones. The two strings are aligned by
        /// position, so they must keep the same length and order, with index 0 mapping 'À' to 'A'.
        /// For example, "Éclair à" becomes "Eclair a". Characters not listed pass through
        /// unchanged.
        /// </summary>
        public string convertirChaineSansAccent(string chaine)
        {
            string accents =
                "ÀÁÂÃÄÅàáâãäåÒÓÔÕÖØòóôõöøÈÉÊËèéêëÌÍÎÏìíîïÙÚÛÜùúûüÿÑñÇç";
            string sansAccents =
                "AAAAAAaaaaaaOOOOOOooooooEEEEeeeeIIIIiiiiUUUUuuuuyNnCc";

            char[] c1 = sansAccents.ToCharArray();
            char[] c2 = accents.ToCharArray();
            for (int i = 0; i < accents.Length; i++)
            {
                chaine = chaine.Replace(c2[i].ToString(), c1[i].ToString());
            }

            return chaine;
        }


        /// <summary>
        /// Creates a new design (.emi) item in the folder selected in W1.myLoadOnDemand and opens
        /// it with startCompo. It returns true once the user confirms, and false when the check
        /// below blocks, nothing is selected, a dialog is cancelled, the service fails or an
        /// exception is logged. On success newName and mid receive the file name and the new item
        /// id.
        /// </summary>
        public bool createDesign(ref string newName, ref int mid, int tx, int ty = 0)
        {
            if (myTVTUser != null)
            {
                // A user with rights[8] non-zero and bit 0 of flag clear is refused with message
                // 490.
                if (myTVTUser.R.rights[8] != 0)
                {
                     if ((myTVTUser.flag & 1) == 0)
                    {
                        TVTMessageBox(TVT.getMessage(490));
                        return false;
                    }
                }
            }


            if (W1.myLoadOnDemand.selMediaItems == 0)
            {
                TVTMessageBox(TVT.getMessage(594));
                return false;
            }

            try
            {
                string currentPath = getFullName(W1.myLoadOnDemand.selMediaItems, true, true);
                string message = TVT.getMessage(1431);
                int selectL = W1.myLoadOnDemand.selMediaItems;
                int niv1 = 0;
                if (mil[selectL].dirType == 0)
                {
                    niv1 = mil[selectL].level;
                }
                else
                {
                    niv1 = mil[selectL].compteur;
                }


                // A path containing "gns\\toto" is replaced by "designs" before it is shown in the
                // dialogs.
                if (currentPath.Contains("gns\\toto"))
                {
                    currentPath = "designs";
                }
                string dName = "";
                // When tx and ty are both 0, AskNewDesign supplies the name and both sizes.
                // Otherwise only a name is asked for and the given sizes are kept.
                if (tx == 0 && ty == 0)
                {
                    sources.AskNewDesign dr = new sources.AskNewDesign(currentPath);
                    dr.Owner = Application.Current.MainWindow;
                    dr.ShowDialog();

                    if (dr.com != 1)
                    {
                        return false;
                    }

                    dName = dr.res;
                    tx = dr.tx;
                    ty = dr.ty;
                }
                else
                {
                    sources.AskOneString abm = new sources.AskOneString("BraraLin",  TVT.getMessage(451),"");
                    abm.Owner = Application.Current.MainWindow;
                    abm.ShowDialog();
                    if (abm.com != 1)
                    {
                        return false;
                    }
                    dName = abm.res;
                }



                currentPath = currentPath + "\\" + dName;
                message = message + " " + currentPath;
                MessageBoxResult reponse= TVTMessageBox(message, TVT.getMessage(17), 0);

                // Any answer other than Yes to confirmation 1431 aborts before anything is
                // created.
                if (reponse != MessageBoxResult.Yes) return false;


                // The extension is dropped so a uniqueness counter can go before it. For example,
                // "designs\\Menu.emi" becomes "designs\\Menu" and may become "designs\\Menu2.emi".
                int epoint = currentPath.LastIndexOf(".emi");
                if (epoint != -1)
                {
                    currentPath = currentPath.Substring(0, epoint);
                }


                // Unlike the copy methods, only modeServer 1 asks the service here, with command
                // 109, s2 ".emi" and v3 1.
                if (TVT.modeServer == 1)
                {
                    var tvwr = new BraraLinService.BraraLinResponseByte();
                    initBraraLinResponseByte(ref tvwr);

                    tvwr.s1 = currentPath;
                    tvwr.s2 = ".emi";
                    tvwr.v3 = 1;


                    var tvwr2 = generic(109, tvwr);

                    if (tvwr2.error != null)
                    {
                        TVTMessageBox(tvwr2.error);
                        return false;
                    }

                    int cpt = tvwr2.v1;
                    if (cpt != 0)
                        currentPath += cpt.ToString();
                    currentPath += ".emi";

                }
                else
                {

                    // Local uniqueness probe. It tries "name.emi", then "name1.emi", "name2.emi"
                    // and so on up to "name99.emi", and keeps the first one not on disk under
                    // BraraLinDir.
                    for (int i = 0; i < 100; i++)
                    {
                        string lp = currentPath;
                        if (i!=0) lp = lp + i.ToString();

                        string fsp = TVT.BraraLinDir + "\\" + lp + ".emi";
                        // When all 100 names already exist, currentPath is left with neither a
                        // counter nor ".emi".
                        if (!TVT.isFileExist(fsp))
                        {
                            currentPath = lp + ".emi";
                            break;
                        }

                    }

                }
                
                // Only the file name, such as "Menu2.emi", is used for the item.
                dName = Path.GetFileName(currentPath);

                // The six-argument overload registers the item in mil and adds a tree node. When
                // it returns 0, nothing is opened, but the method still returns true with newName
                // and mid unchanged.
                int mid1 = createMediaItems(W1.myLoadOnDemand.selMediaItems, 0, "", dName, 0, true);
                if (mid1 != 0)
                {
                    newName = dName;
                    mid = mid1;

                    // Only modeServer 1 builds the path from the local user directory. Every other
                    // mode uses BraraLinDir, which matches how the unique name was chosen above.
                    if (TVT.modeServer == 1)
                    {
                        dName = TVT.BraraLinLocalUserDirectory + "\\" + currentPath;
                    }
                    else
                    {
                        dName = TVT.BraraLinDir + "\\" + currentPath;
                    }
                    // The startCompo argument has the form "new:" + full path + "¤" + tx + "¤" +
                    // ty, for example "new:C:\\B\\designs\\Menu.emi¤1920¤1080".
                    dName = "new:" + dName + "¤" + tx.ToString() + "¤" + ty.ToString();
                    startCompo(dName, 0);
                }

                return true;
            }
            catch(Exception ex)
            {
                TVT.AjouteDebug("createDesign catch error" + ex.Message);
            }
            return false;

        }



        /// <summary>
        /// Creates a media item under the level that ID designates, or under getSelectedLevel(type)
        /// when ID is 0. It returns the new compteur, or 0 when there is no level or creation
        /// returns null. The item is added to mil, and when updateListe is true it is also added to
        /// W1's tree.
        /// </summary>
        public int createMediaItems(int ID, int type, string newName = null, string newFilename = null,
            int duration = 0, bool updateListe = false)
        {
            int i51 = 0;
            if (ID == 0)
            {
                ID = getSelectedLevel(type);
            }
            if (ID != 0)
            {
                int niv1=0;
                if (mil[ID].dirType == 0)
                {
                    niv1 = mil[ID].level;
                }
                else
                {
                    niv1 = mil[ID].compteur;
                }

                string n1 = "";
                string f1 = "";

                // Without an explicit name, types 0, 1 and 2 get messages 138, 139 and 140. Any
                // other type gets an empty title. A null newFilename gives an empty file name.
                if (newName != null)
                {
                     n1 = newName;
                    
                }else
                {
                    switch (type)
                    {
                        case 0: n1 = TVT.getMessage(138);  
                            break;
                        case 1: n1 = TVT.getMessage(139);
                            break;
                        case 2: n1 = TVT.getMessage(140);
                            break;

                    }
                }
                if (newFilename!= null)
                {
                    f1 = newFilename;
                }

                sources.MediaItems mi = createMediaItems(niv1, type, 0, TVT.selectedCompaniesLevel, n1, f1, duration, false, "");
                if (mi != null)
                {
                    mil.Add(mi.compteur, mi);
                    i51 = mi.compteur;

                    if (updateListe)
                    {
                        W1.createNode(mi);
                    }

                }
            }
            return i51;
        }



        /// <summary>
        /// Switches to another server configuration stored in a zip archive. An empty filename lets
        /// the user pick a stored configuration, and cancelling leaves it empty so the method
        /// returns false. It returns true only after launching "QuaviZoFlat". After an in-process
        /// reload it returns false.
        /// </summary>
        public bool changerServeur( string filename)
        {
            if (filename == "")
            {
                sources.AskOneCloud askOne2 = new sources.AskOneCloud(TVT.getMessage(1575));
                askOne2.Owner = Application.Current.MainWindow;
                askOne2.ShowDialog();
                if (askOne2.com != 0)
                {
                    filename = TVT.BraraLinLocalDirectory + "\\prive\\QuaviZoConfigs\\" + askOne2.res + ".zip";
                }
            }

            if (filename != "")
            {
                string destinationdir = directoryQuaviZo + "\\temp";
                TVT.creeTousDirectory( destinationdir+"\\toto");

                // An empty filter extracts every entry. The archive must contain
                // braralin\\prive\\QuaviZoOptions.xml, because File.Copy throws if it is missing
                // and nothing here catches that. The certificate is optional.
                FastZip unzip = new FastZip();
                // An empty filter extracts every entry. The archive must contain
                // braralin\\prive\\QuaviZoOptions.xml, because File.Copy throws if it is
                // missing and nothing here catches that. The certificate is optional.
                unzip.ExtractZip(filename, destinationdir , "");
                filename = destinationdir + "\\braralin\\prive\\QuaviZoOptions.xml";
                string dest = TVT.BraraLinLocalTempDirectory + "\\prive\\QuaviZoOptions.xml";
                File.Copy(filename, dest, true);

                filename = destinationdir + "\\braralin\\QuaviZo\\certif.cer";
                if (TVT.isFileExist(filename))
                {
                    dest = directoryQuaviZo + "\\certif.cer";
                    File.Copy(filename, dest, true);
                }

                // With modeFenlezo 1, or when the marker file below exists, the configuration is
                // reloaded in this process. Otherwise the separate launcher takes over.
                bool l5 = false;
                if (modeFenlezo == 1 )
                {
                    l5 = true;
                }
                if (File.Exists("c:\\braralin\\QuaviZo\\Dominique.txt"))
                {
                    l5 = true;
                }

                if (l5)
                {
                    // The order matters: disconnect, load the new configuration, then reconnect,
                    // so the reconnection uses the options just copied in.
                    mustSetLangue = myTVTOptions.langue + 1;
                    W1.databaseDisConnect(true);
          
                    
                    loadConfig(0);

                    TVT.AjouteDebug("A21");
                    W1.databaseConnect(0);
                }
                else
                {
                    lanceLancer("QuaviZoFlat");
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Returns the chosen path, or null when the dialog is cancelled. Windows versions before
        /// Vista get the Win32 SaveFileDialog, and later ones get the API Code Pack
        /// CommonSaveFileDialog. filter is applied only to the Win32 dialog.
        /// </summary>
        public string saveFileDialog(string title, string defaultFileName, string defaultDir, string filter, string defaultExt)
        {
            string result = null;
            if (!IsWinVistaOrHigher())
            {
                Microsoft.Win32.SaveFileDialog sfd1 = new Microsoft.Win32.SaveFileDialog();
                if (title!= null)
                    sfd1.Title = title;
                if (defaultExt != null)
                    sfd1.DefaultExt = defaultExt;
                if (filter != null)
                    sfd1.Filter = filter;


                // A default folder that does not exist discards the default file name as well, so
                // the dialog opens at its own default location.
                if ((defaultDir != null) && (!Directory.Exists(defaultDir)))
                {
                    defaultDir = null;
                    defaultFileName = null;
                }
                if (defaultDir != null)
                    sfd1.InitialDirectory = defaultDir;
                if (defaultFileName != null)
                    sfd1.FileName = defaultFileName;

                
                if (sfd1.ShowDialog() == true)
                    return result = sfd1.FileName;
            }
            else
            {
                var acd1 = new Microsoft.WindowsAPICodePack.Dialogs.CommonSaveFileDialog();
                acd1.EnsureReadOnly = true;
                if (title != null)
                    acd1.Title = title;
                if (defaultExt != null)
                    acd1.DefaultExtension = defaultExt;

                if ((defaultDir != null) && (!Directory.Exists(defaultDir)))
                {
                    defaultDir = null;
                    defaultFileName = null;
                }

                if (defaultDir != null)
                    acd1.DefaultDirectory = defaultDir;
                if (defaultDir != null)
                    acd1.InitialDirectory = defaultDir;
                if (defaultFileName != null)
                    acd1.DefaultFileName = defaultFileName;

                

                if (acd1.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                {
                    return acd1.FileName;;
                }

            }
            return result;

        }


        /// <summary>
        /// Uploads a spreadsheet to the service and is supported only in modeServer 1. Other modes
        /// just show a message. The file is read whole and sent in s2 as Base64, which grows it by
        /// a third, so 3 MB becomes a 4 MB string. It returns true only for an error-free reply.
        /// </summary>
        public bool importeExcel(string filename, string excelName)
        {
            try
            {
                TVT.AjouteDebug("importeExcel filename=" + filename + " excelName=" + excelName );
                if (TVT.modeServer == 1)
                {
                    TVT.AjouteDebug("importeExcel P1");
                    byte[] FileContent = File.ReadAllBytes(excelName);
                    string encoded_string = Convert.ToBase64String(FileContent);

                    TVT.AjouteDebug("importeExcel P2");

                    var tvwr = new BraraLinService.BraraLinResponseByte();
                    initBraraLinResponseByte(ref tvwr);

                    // Sub-command 16 of command 120 carries the target name in s1, the content in
                    // s2 and the source extension in s3.
                    tvwr.v1 = 16;
                    tvwr.s1 = filename;
                    tvwr.s2 = encoded_string;
                    tvwr.s3 = Path.GetExtension(excelName);


                    TVT.AjouteDebug("importeExcel P3");

                    var tvwr2 = generic(120, tvwr);
                    TVT.AjouteDebug("importeExcel P4");
                    if (tvwr2.error != null)
                    {
                        string s1 = "importeExcel service error:  " + tvwr2.error;
                        TVT.AjouteDebug(s1);
                      
                        MessageBox.Show(s1);
                    }
                    else
                    {
                                    TVT.AjouteDebug("importeExcel P5");
                       return true;
                    }

                }
                else
                {
                    MessageBox.Show("on ne peut importer un fichier excel qu'à distance");
                }

            }
            catch(Exception ex)
            {
                TVT.AjouteDebug("importeExcel error" + ex.Message);
                MessageBox.Show(ex.Message);
            }
            return false;

        }
        

        /// <summary>
        /// Returns the first chosen file, or null on cancel. Multiple selection is enabled only
        /// when listFiles is non-null. listFiles is replaced only when more than one file is
        /// chosen, so after a single choice the caller's list is left unchanged.
        /// </summary>
        public string choisirFichier(string title, string defaultDir, string filter, string defaultExt,
            ref List<string> listFiles)
        {
            string result = null;

            Microsoft.Win32.OpenFileDialog sfd1 = new Microsoft.Win32.OpenFileDialog();


            if ((defaultDir != null) && (!Directory.Exists(defaultDir)))
            {
                defaultDir = null;
            }
            if (defaultDir != null)
                sfd1.InitialDirectory = defaultDir;

            if (title != null)
                sfd1.Title = title;
            if (defaultExt != null)
                sfd1.DefaultExt = defaultExt;
            if (filter != null)
                sfd1.Filter = filter;
            if (listFiles != null)
                sfd1.Multiselect = true;

            if (sfd1.ShowDialog() == true)
            {
                result = sfd1.FileName;
                if (sfd1.FileNames.Count() > 1 && listFiles != null)
                {
                    listFiles = sfd1.FileNames.ToList();

                }
            }

            return result;



        }


        /// <summary>
        /// Returns every selected path, or null when the dialog is cancelled.
        /// </summary>
        public List<string> choisirFichiers(string title, string defaultDir, string filter, string defaultExt)
        {
            List<string> result = null;

            Microsoft.Win32.OpenFileDialog sfd1 = new Microsoft.Win32.OpenFileDialog();
            if ((defaultDir != null) && (!Directory.Exists(defaultDir)))
            {
                defaultDir = null;
            }
            if (defaultDir != null)
                sfd1.InitialDirectory = defaultDir;
            if (title != null)
                sfd1.Title = title;
            if (defaultExt != null)
                sfd1.DefaultExt = defaultExt;
            if (filter != null)
                sfd1.Filter = filter;
       
            sfd1.Multiselect = true;

            if (sfd1.ShowDialog() == true)
            {

                result = sfd1.FileNames.ToList();
            }

            return result;



        }

        /// <summary>
        /// Returns the chosen folder, or null on cancel. defaultDir is used only by the Vista and
        /// later folder picker.
        /// </summary>
        public string choisirDirectory(string title, string defaultDir)
        {
            string result = null;
            if (!IsWinVistaOrHigher())
            {
                FolderBrowser fb1 = new FolderBrowser();
                if (title != null)
                    fb1.Title = title;
                fb1.Flags = BrowseFlags.BIF_EDITBOX
                    | BrowseFlags.BIF_NEWDIALOGSTYLE | BrowseFlags.BIF_STATUSTEXT;
                if (fb1.ShowDialog() == true)
                {
                    return result = fb1.DirectoryPath;
                }

            }
            else
            {
                var fb1 = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
                if (title != null)
                    fb1.Title = title;
                fb1.AllowNonFileSystemItems = true;
                fb1.EnsureReadOnly = true;
                fb1.IsFolderPicker = true;


                if ((defaultDir != null) && (!Directory.Exists(defaultDir)))
                {
                    defaultDir = null;
                }

                // DefaultDirectory gets the parent folder, and InitialDirectory gets the folder
                // itself. For example, "D:\\Media\\Clips" gives "D:\\Media" and
                // "D:\\Media\\Clips". A failing parent lookup is ignored.
                if (defaultDir != null)
                {
                    try
                    {
                        fb1.DefaultDirectory = Path.GetDirectoryName(defaultDir);
                    }
                    catch { }
                    if (fb1.DefaultDirectory == "")
                    {
                        fb1.DefaultDirectory = defaultDir;
                    }

                }
                if (defaultDir != null)
                    fb1.InitialDirectory = defaultDir;
                if (fb1.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                {
                     result = fb1.FileName;

                }

            }
            return result;
        }



        /// <summary>
        /// Returns the full path of the first image file found directly in dir, without recursing,
        /// or null when there is none, dir is null or listing fails. The result follows the order
        /// Directory.GetFiles returns.
        /// </summary>
        public string regardeSiDirectoryImage(string dir)
        {
            if (dir == null) return null;
            try
            {
                foreach (var file in Directory.GetFiles(dir))
                {
                    bool isOk = true;
                    string currentFilename = file.Substring(file.LastIndexOf('\\') + 1);

                    // System and metadata files such as thumbs.db, .DS_Store, .index, and names
                    // starting with "~" are skipped, with case ignored.
                    if (currentFilename.Equals("thumbs.db", StringComparison.InvariantCultureIgnoreCase)) isOk = false;
                    if (currentFilename.Equals(".DS_Store", StringComparison.InvariantCultureIgnoreCase)) isOk = false;
                    if (currentFilename.Equals (".index" , StringComparison.InvariantCultureIgnoreCase)) isOk = false;

                    currentFilename = Path.GetFileNameWithoutExtension(file);
                    if (currentFilename.StartsWith("~")) isOk = false;

                    if (isOk)
                    {
                        var extension = Path.GetExtension(file);
                        if (extension.StartsWith("."))
                        {
                            extension = extension.Substring(1);
                        }
                        List<string> lis = new List<string>();
                        lis.Add("tga");
                        lis.Add("cr2");
                        lis.Add("tif");
                        lis.Add("jpeg");
                        lis.Add("jpg");
                        lis.Add("png");
                        lis.Add("bmp");
                        lis.Add("gif");
                        lis.Add("tiff");
                        // Extensions are compared case-insensitively without the dot, so
                        // "PHOTO.JPG" matches "jpg".
                        for (int i1 = 0; i1 < lis.Count; i1++ )
                        {if (extension.Equals(lis[i1], StringComparison.InvariantCultureIgnoreCase))
                            {
                                return file;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TVT.AjouteDebug("regardeSiDirectoryImage error" + ex.Message);
            }
            return null;
        }


        /// <summary>
        /// Keeps a single transfer window. The first call creates and shows it with tfcl, and later
        /// calls only append a non-empty list to the open window.
        /// </summary>
        public void openTransferWindow(List<sources.transferClass> tfcl)
        {
            if (wTransferWindow == null)
            {
                wTransferWindow = new sources.TransferWindow(tfcl);
                wTransferWindow.Owner = Application.Current.MainWindow;
                wTransferWindow.Show();
            }
            else
            {
                if (tfcl != null && tfcl.Count > 0)
                {
                   wTransferWindow.AddTfcl(tfcl);
                }
            }
        }


        /// <summary>
        /// Keeps a single log editor window, so later calls do nothing while wLogFileEditor is set.
        /// </summary>
        public void openLogFileEditorWindow( )
        {
            if (wLogFileEditor == null)
            {
                wLogFileEditor = new sources.logFileEditor();
                wLogFileEditor.Owner = Application.Current.MainWindow;
                wLogFileEditor.Show();
            }
            else
            {
               
            }
        }



        /// <summary>
        /// Refreshes an item's display after a change. It copies compteur into the tree view
        /// model's ID, then reopens the properties through openProperties(4, 1, mi, 16) only when
        /// an open properties window, or the ID parameters window, shows this same item. Exceptions
        /// are swallowed.
        /// </summary>
        public void miseAJourApparenceMediaItem( sources.MediaItems mi)
        {
            if (mi == null) return;
            try
            {
                
                TreeViewItemViewModel item1 = (TreeViewItemViewModel)mi._tvivm;
                if (item1 != null)
                {
                    item1.ID = mi.compteur;

                }


                bool b1 = false;
                if (wTVTProperties != null)
                {

                    // && binds tighter than ||, so each window is tested as its own null check
                    // plus compteur match, and any single match is enough.
                    if (wPropertiesSEILVideo != null && wPropertiesSEILVideo.mei.compteur == mi.compteur
                       || wPropertiesSEILImage != null && wPropertiesSEILImage.mei.compteur == mi.compteur
                       || wPropertiesSEILPDF != null && wPropertiesSEILPDF.mei.compteur == mi.compteur
                         || wPropertiesSEILMeteo != null && wPropertiesSEILMeteo.mei.compteur == mi.compteur
                         || wPropertiesSEILRSS != null && wPropertiesSEILRSS.mei.compteur == mi.compteur
                         || wPropertiesSEILBDD != null && wPropertiesSEILBDD.mei.compteur == mi.compteur
                         || wPropertiesSEILURL != null && wPropertiesSEILURL.mei.compteur == mi.compteur)
                    {
                        b1 = true;

                    }
                }
                if (!b1)
                {
                    if (wIDParameters != null && idForIDParameters == mi.compteur)
                        b1 = true;
                }
                if (b1)
                {
                    openProperties(4, 1, mi, 16);
                }
            }

            catch
            {

            }

        }







    }
}
