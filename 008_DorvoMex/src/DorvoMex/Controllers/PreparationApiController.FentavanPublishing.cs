/*
 * Methods of PreparationApiController that resolve a media item from an id in
 * TELREVEXAwesomiumParams, check the caller's access to its path, and report the outcome as a
 * status string, mostly in command1 as "OK..." or "Error: ...". fentavanPublishPlaylist and
 * fentavanImportExcelFile both look under pi.playlistSalonId for a playlist folder whose name
 * matches a marque name, then work on that folder's children, one per salon. The import reads
 * salon ids from column A of an uploaded spreadsheet and returns the matching playlists in
 * command2 as Base64. Publish mode 1 reads the same list back from argument 37 of a database XML.
 * getAllMediasFromLevel exports a folder's files and their dates to a spreadsheet and returns its
 * URL, verifieRedmineUser resolves and stores a redmine user name, and fentavanVerifieSalon checks
 * that each record linked to one salon playlist exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web.Http;
using DevExpress.Spreadsheet;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{


    /// <summary>
    /// Controller Api pour les actions sur les medias
    /// </summary>
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Publishes or unpublishes every salon playlist under the folder matched to this item's
        /// parent. var2 is the item id. Its full name, without trailing backslashes, serves as the
        /// access-check path and as the relative path of the database XML. mode 0 publishes each
        /// playlist and mode 1 publishes only the salons listed in argument 37. mode 2 deletes each
        /// playlist and mode 3 calls the OP delete for each. Any other mode does nothing but still
        /// returns "OK". command1 carries the result, and the first failing check returns at once
        /// with its own "Error: ..." text.
        /// </summary>
        private TELREVEXAwesomiumParams fentavanPublishPlaylist(myViewBag v, TELREVEXAwesomiumParams telrevexParams, int mode)
        {
            AjouteDebug("fentavanPublishPlaylist");
            try
            {
                int mediaFileId = telrevexParams.var2;
                string root = getFullMediaItemName1(v, mediaFileId, "");
                root = root.TrimEnd('\\');
                AjouteDebug("fentavanPublishPlaylist root=" + root);
                // A null result means access is refused, so nothing else is looked up or touched
                // for this caller.
                if (verifyIfUserCanAccessMedia(v, root, 0, false, null, false) == null)
                {
                    AjouteDebug("fentavanPublishPlaylist UnAuthorized");
                    telrevexParams.command1 = "Error: UnAuthorized";
                    return telrevexParams;
                }
                var mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mediaFileId);
                if (mi == null)
                {
                    AjouteDebug("fentavanPublishPlaylist mi=null");
                    telrevexParams.command1 = "Error: mi=null";
                    return telrevexParams;
                }
                // mi.level holds the id of the item's parent. That parent (marqueMi) supplies the
                // name used to find the playlist folder, so the item passed in is a child of that
                // parent.
                int marqueLevel = mi.level;
                var marqueMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, marqueLevel);
                if (marqueMi == null)
                {
                    AjouteDebug("fentavanPublishPlaylist marqueMi=null");
                    telrevexParams.command1 = "Error: marqueMi=null";
                    return telrevexParams;
                }
                fentavanInfo pi = new fentavanInfo();
                // Two spellings are compared against folder names, the lowercase name and the same
                // with spaces replaced by underscores. For example "Ab Cd" matches a folder named
                // "ab cd" or "ab_cd".
                string marqueName = marqueMi.name.ToLower();
                string marqueName2 = marqueName.Replace(' ', '_');
                // Stays 0 when no folder matches, and 0 is then treated as "not found" (error2).
                int playlistID = 0;
                // pi is a fresh fentavanInfo used only for its playlistSalonId, the level whose
                // children are the candidate playlist folders. The first child whose lowercase
                // name equals either spelling wins.
                List<MediaItems> ml = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, pi.playlistSalonId, null, "", false, "");
                if ((ml == null) || (ml.Count == 0))
                {
                    AjouteDebug("fentavanPublishPlaylist error1");
                    telrevexParams.command1 = "Error: error1";
                    return telrevexParams;
                }
                for (int i = 0; i < ml.Count; i++)
                {
                    string name = ml[i].name.ToLower();
                    AjouteDebug("compare "+ name +" avec "+ marqueName +" ou "+ marqueName2);
                    if ((name == marqueName) || (name == marqueName2))
                    {
                        playlistID = ml[i].compteur;
                        break;
                    }
                }
                if (playlistID == 0)
                {
                    AjouteDebug("fentavanPublishPlaylist error2");
                    telrevexParams.command1 = "Error: error2";
                    return telrevexParams;
                }
                // ml is reused for the children of the matched folder, one item per salon
                // playlist. Each mode iterates over this list.
                ml = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, playlistID, null, "", false, "");
                if ((ml == null) || (ml.Count == 0))
                {
                    AjouteDebug("fentavanPublishPlaylist error3");
                    telrevexParams.command1 = "Error: error3";
                    return telrevexParams;
                }
                // The database file sits under mediasDir\misc\Databases at the same relative path
                // as the media item. For example root "X\\db.xml" gives mediasDir +
                // "\\misc\\Databases\\X\\db.xml".
                string filename = mediasDir + "\\misc\\Databases\\"+ root;
                AjouteDebug("cleanMasterDBHistory name=" + filename);
                if (!System.IO.File.Exists(filename))
                {
                    AjouteDebug("fentavanPublishPlaylist database doesn't exist " + filename);
                    telrevexParams.command1 = "Error: database doesn't exist "+ filename;
                    return telrevexParams;
                }
                var myXML = new myXML();
                myXML = myXML.loadMyXML(filename);
                // The load must give an object with a non-null fields list holding at least two
                // entries. Otherwise the method stops before any mode runs and reports the path it
                // tried.
                if ((!((myXML != null) && (myXML.fields != null))) || (myXML.fields.Count < 2))
                {
                    AjouteDebug("fentavanPublishPlaylist cannot load " + filename);
                    telrevexParams.command1 = "Error: database cannot load " + filename;
                    return telrevexParams;
                }
                // metArgument runs once before the switch, so every mode works on myXML after that
                // call. Mode 1 reads specialTypeParameter only after it.
                myXML.metArgument();
                switch (mode)
                {
                    // Each playlist's compteur is passed with the shared myXML to
                    // fentavanPublishPlaylistOne, in the order getMediaItemFromLevelSQL returned
                    // them.
                    case 0:
                        {
                            for (int i = 0; i < ml.Count; i++)
                            {
                                fentavanPublishPlaylistOne(v, myXML, ml[i].compteur);
                            }
                        }
                        break;
                    // Publishes only the playlists whose names appear in the salon list kept in
                    // argument 37, then records the publish time in the same XML file.
                    case 1:
                        {
                            AjouteDebug("fentavanPublishPlaylist OP=" + myXML.specialTypeParameter);
                            List<string> salons = new List<string>();
                            if (myXML.specialTypeParameter != "")
                            {
                                // Argument 37 holds Base64 UTF-8 text in the same
                                // "id,name;id,name" form that fentavanImportExcelFile returns in
                                // command2, so both methods must keep that format in step.
                                string str = getArgument(myXML.specialTypeParameter, 37);
                                AjouteDebug("fentavanPublishPlaylist 37=" + str);
                                if (str != "")
                                {
                                    byte[] data = Convert.FromBase64String(str);
                                    str = Encoding.UTF8.GetString(data);
                                    AjouteDebug("fentavanPublishPlaylist salons=" + str);

                                    // Example: decoded "12,Ab-1;15,Cd-2" gives salons
                                    // ["Ab-1","Cd-2"]. Only the name after the comma is kept, and
                                    // a piece without exactly one comma is skipped, including the
                                    // single empty piece from an empty string.
                                    var ls = str.Split(';').ToList();
                                    if ((ls != null) && (ls.Count > 0))
                                    {
                                        for (int i = 0; i < ls.Count; i++)
                                        {
                                            var ls1 = ls[i].Split(',').ToList();
                                            if ((ls1 != null) && (ls1.Count == 2))
                                            {
                                                salons.Add(ls1[1]);
                                            }
                                        }
                                    }
                                }
                            }
                            // When the list is empty (no argument 37, an empty value, or no
                            // well-formed pairs), nothing is published and the file is not saved
                            // again, yet command1 still ends as "OK".
                            if (salons.Count > 0)
                            {
                                AjouteDebug("fentavanPublihPlaylist salonl=" + SerializeObject(salons));
                                // Names are compared lowercase on both sides. The inner break
                                // means each playlist is published at most once, even if its name
                                // appears twice in the list.
                                for (int i = 0; i < ml.Count; i++)
                                {
                                    AjouteDebug("fentavanPublihPlaylist regarde si doit publier " +ml[i].name);
                                    for (int j = 0; j < salons.Count; j++)
                                    {
                                        if (ml[i].name.ToLower() == salons[j].ToLower())
                                        {
                                            AjouteDebug("fentavanPublihPlaylist doit publier " + ml[i].name);
                                            fentavanPublishPlaylistOP(v, filename, myXML, ml[i].compteur);
                                            break;
                                        }
                                    }
                                }
                                // publishedDate is written as day/month/year then 24-hour time
                                // with the fr-FR culture, the same "dd/MM/yyyy HH:mm" layout
                                // getAllMediasFromLevel uses for its date cells.
                                CultureInfo culture = new CultureInfo("fr-FR");
                                myXML.publishedDate = DateTime.Now.ToString("dd/MM/yyyy HH:mm", culture);
                                // As in verifieRedmineUser, faitArgument follows the property
                                // change and comes before saveMyXML, which writes the file back to
                                // the path it was loaded from.
                                myXML.faitArgument();
                                myXML.saveMyXML(filename, false, false);
                            }
                        }
                        break;
                    // The delete of each playlist goes through fentavanPublishPlaylistDeleteOne,
                    // which gets no myXML. Mode 3 passes myXML to
                    // fentavanPublishPlaylistDeleteOPOne.
                    case 2:
                        {
                            for (int i = 0; i < ml.Count; i++)
                            {
                                fentavanPublishPlaylistDeleteOne(v, ml[i].compteur);
                            }
                        }
                        break;
                    case 3:
                        {
                            for (int i = 0; i < ml.Count; i++)
                            {
                                fentavanPublishPlaylistDeleteOPOne(v, myXML, ml[i].compteur);
                            }
                        }
                        break;
                }
                // Also reached for mode values outside 0 to 3, which match no case and change
                // nothing.
                telrevexParams.command1 = "OK";
                return telrevexParams;
            }
            catch (Exception e)
            {
                // Any exception ends here, including a FormatException from
                // Convert.FromBase64String on a malformed argument 37. The caller only sees
                // "Error: exception" and the message goes to the debug log. In mode 1 the save is
                // the last step, so a failure before it leaves the file as it was.
                AjouteDebug("fentavanPublihPlaylist Exception error:" + e.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }
            return telrevexParams;
        }

        /// <summary>
        /// Returns the lowercased text before the first '-', so "AB12-Paris" gives "ab12". A name
        /// with no '-' or starting with '-' gives "". v is not used.
        /// </summary>
        private string fentavanRetourneSalonId(myViewBag v, string name)
        {
            string res = "";
            int pos = name.IndexOf('-');
            if(pos != -1)
            {
                res = name.Substring(0, pos).ToLower();
            }
            return res;
        }

        /// <summary>
        /// Maps salon ids listed in an uploaded spreadsheet to salon playlists under the folder
        /// matched to item var2 itself. command2 is the temp upload name under mediasDir\Uploads,
        /// command3 is the original file name (only its extension is used), and var2 is the item
        /// id. On success command2 is overwritten with the Base64 of the UTF-8 list
        /// "id,name;id,name", or "" if nothing matched.
        /// </summary>
        private TELREVEXAwesomiumParams fentavanImportExcelFile(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                AjouteDebug("fentavanImportExcelFile temp file=" + telrevexParams.command2+ " filename="+telrevexParams.command3);
                // All three inputs are required: an empty command2 or command3, or a var2 of 0, is
                // rejected before any lookup.
                if ((telrevexParams.command2 == "")|| (telrevexParams.command3 == "") || (telrevexParams.var2==0))
                {
                    telrevexParams.command1 = "Error: missing parameters";
                    return telrevexParams;
                }
                int mediaFileId = telrevexParams.var2;
                string root = getFullMediaItemName1(v, mediaFileId, "");
                root = root.TrimEnd('\\');
                AjouteDebug("fentavanImportExcelFile root=" + root);
                if (verifyIfUserCanAccessMedia(v, root, 0, false, null, false) == null)
                {
                    AjouteDebug("fentavanImportExcelFile UnAuthorized");
                    telrevexParams.command1 = "Error: UnAuthorized";
                    return telrevexParams;
                }
                var mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mediaFileId);
                if (mi == null)
                {
                    AjouteDebug("fentavanImportExcelFile mi=null");
                    telrevexParams.command1 = "Error: mi=null";
                    return telrevexParams;
                }
                // Unlike fentavanPublishPlaylist, the item var2 points to is itself the brand here,
                // not its parent.
                int marqueId = mi.compteur;
                string marqueName = mi.name;
                AjouteDebug("fentavanImportExcelFile marqueId=" + marqueId+ " marqueName="+marqueName);
                // As in fentavanPublishPlaylist, pi only provides playlistSalonId, and the folder
                // is matched against both spellings of the name.
                fentavanInfo pi = new fentavanInfo();
                string marqueName1 = marqueName.ToLower();
                string marqueName2 = marqueName1.Replace(' ', '_');
                int playlistID = 0;
                List<MediaItems> ml = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, pi.playlistSalonId, null, "", false, "");
                if ((ml == null) || (ml.Count == 0))
                {
                    AjouteDebug("fentavanImportExcelFile error1");
                    telrevexParams.command1 = "Error: error1";
                    return telrevexParams;
                }
                for (int i = 0; i < ml.Count; i++)
                {
                    string name = ml[i].name.ToLower();
                    AjouteDebug("compare " + name + " avec " + marqueName1 + " ou " + marqueName2);
                    if ((name == marqueName1) || (name == marqueName2))
                    {
                        playlistID = ml[i].compteur;
                        break;
                    }
                }
                if (playlistID == 0)
                {
                    AjouteDebug("fentavanImportExcelFile error2");
                    telrevexParams.command1 = "Error: error2";
                    return telrevexParams;
                }
                AjouteDebug("fentavanImportExcelFile playlistId=" + playlistID);
                ml = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, playlistID, null, "", false, "");
                // An empty playlist folder is reported here as an error, not as an empty result,
                // because there would be no salon to match.
                if ((ml == null) || (ml.Count == 0))
                {
                    AjouteDebug("fentavanImportExcelFile aucun salon existant");
                    telrevexParams.command1 = "Error: aucun salon existant";
                    return telrevexParams;
                }
                // sl_ref is the lookup table for spreadsheet rows. Each entry holds a salon
                // playlist's id prefix (from fentavanRetourneSalonId), its compteur and its name.
                List<fentavanImportExcelFileClass> sl_ref = new List<fentavanImportExcelFileClass>();
                fentavanImportExcelFileClass pr;
                for (int i = 0; i < ml.Count; i++)
                {
                    AjouteDebug("fentavanImportExcelFile trouvé salon "+ ml[i].name);
                    pr = new fentavanImportExcelFileClass();
                    pr.salonId = fentavanRetourneSalonId(v, ml[i].name);
                    pr.id = ml[i].compteur;
                    pr.name = ml[i].name;
                    sl_ref.Add(pr);
                }
                string salons = "";
                string filename = mediasDir + "\\Uploads\\" + telrevexParams.command2;
                AjouteDebug("fentavanImportExcelFile filename=" + filename);
                // The path is built first and then passed whole through sanitizeFilename, so the
                // File.Exists check uses the sanitized form.
                filename = sanitizeFilename(filename);
                // If the upload is not found there is no error: salons stays "", command2 is
                // cleared and command1 is still "OK".
                if (System.IO.File.Exists(filename))
                {
                    // Keeps the upload's folder and base name but takes the extension from
                    // command3. For example upload "x.tmp" with command3 "list.xlsx" becomes
                    // "x.xlsx", so the file has its original extension before LoadDocument opens
                    // it.
                    string realfilename = System.IO.Path.GetDirectoryName(filename) + "\\" + System.IO.Path.GetFileNameWithoutExtension(filename) + System.IO.Path.GetExtension(telrevexParams.command3);
                    AjouteDebug("fentavanImportExcelFile realfilename=" + realfilename);
                    try
                    {
                        // Any earlier file at realfilename is removed first, because File.Move
                        // throws when the target exists. A failed delete is ignored, and Move then
                        // reports the problem through the outer catch.
                        System.IO.File.Delete(realfilename);
                    } catch { }
                    System.IO.File.Move(filename, realfilename);
                    Workbook workbook1 = new Workbook();
                    workbook1.LoadDocument(realfilename);
                    Worksheet worksheet1 = workbook1.Worksheets[0];
                    workbook1.Worksheets.ActiveWorksheet = workbook1.Worksheets[0];
                    // Row 1 is treated as a header. Column A is read from A2 and stops at the
                    // first empty cell or at row 999, so at most 998 ids are read.
                    int countrow = 2;
                    string cellname = "";
                    while (countrow < 1000)
                    {
                        cellname = "A" + countrow;
                        var c = worksheet1.Cells[cellname];
                        string salonId = c.Value.ToString();
                        if ((salonId == "")|| (salonId == null))
                        {
                            break;
                        }
                        // Ids are lowercased to match the lowercase prefixes in sl_ref. Because an
                        // empty cell stops the loop first, playlists whose prefix is "" are never
                        // matched.
                        salonId = salonId.ToLower();
                        AjouteDebug("fentavanImportExcelFile doit traiter salon id=" + salonId);
                        // Each id is checked against every playlist, so several playlists with the
                        // same prefix are all added for one row.
                        for (int i = 0;i < sl_ref.Count; i++)
                        {
                            if (salonId == sl_ref[i].salonId)
                            {
                                AjouteDebug("fentavanImportExcelFile trouvé dans la liste");
                                // An entry is "compteur,name", for example "15,Ab-1". The Contains
                                // check stops an entry being appended again when several rows name
                                // the same salon.
                                string str = "" + sl_ref[i].id +","+sl_ref[i].name;
                                if (salons != "")
                                {
                                    if (!salons.Contains(str)) {
                                        salons += ";";
                                        salons += str;
                                    }
                                }
                                else
                                {
                                    salons += str;
                                }
                            }
                        }
                        countrow += 1;
                    }
                }
                if (salons == "")
                {
                    AjouteDebug("fentavanImportExcelFile aucun salon trouvé");
                    telrevexParams.command2 = "";
                }
                else
                {
                    AjouteDebug("fentavanImportExcelFile Liste des salons trouvés:" + salons);
                    // The result replaces the temp file name the caller sent in command2. It is
                    // the list that publish mode 1 later decodes from argument 37.
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(salons);
                    string str = Convert.ToBase64String(data);
                    telrevexParams.command2 = str;
                }
                telrevexParams.command1 = "OK";
                return telrevexParams;
            }
            catch (Exception e)
            {
                AjouteDebug("fentavanImportExcelFile Exception error:" + e.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }
            return telrevexParams;
        }

        /// <summary>
        /// Lists every file below a folder item (var1) into an .xlsx sheet with each file's start
        /// and end dates, and returns "OK: " plus the sheet's URL in command1. Rows hold paths
        /// relative to the folder, with a file's title standing in for its file name when set.
        /// </summary>
        private TELREVEXAwesomiumParams getAllMediasFromLevel(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                int id = telrevexParams.var1;
                AjouteDebug("getAllMediasFromLevel id=" + id);
                string root = getFullMediaItemName1(v, id, "");
                root = root.TrimEnd('\\');
                if (verifyIfUserCanAccessMedia(v, root, 0, false, null, false) == null)
                {
                    AjouteDebug("getAllMediasFromLevel UnAuthorized");
                    telrevexParams.command1 = "Error: UnAuthorized";
                    return telrevexParams;
                }
                var mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id);
                // The item is accepted when either dirType or type is 1. Anything else gets a bare
                // "Error" without detail.
                if ((mi.dirType != 1)&& (mi.type != 1))
                {
                    AjouteDebug("getAllMediasFromLevel error mi.dirType="+ mi.dirType + " type="+mi.type);
                    telrevexParams.command1 = "Error";
                    return telrevexParams;
                }
                // Only a null list is an error. An empty list still produces a sheet with the
                // headers and "Nombre=0".
                List<MediaItems> ml = v.myTELREVEXHelper.getAllChildMedias(mi, null);
                if (ml == null)
                {
                    AjouteDebug("getAllMediasFromLevel no child");
                    telrevexParams.command1 = "Error";
                    return telrevexParams;
                }
                List<getAllMediasFromLevelItem> ll = new List<getAllMediasFromLevelItem>();
                AjouteDebug("getAllMediasFromLeve ml.Count=" + ml.Count);
                for (int i = 0; i < ml.Count; i++)
                {
                    // Only entries with dirType 0 become rows. Entries with any other dirType are
                    // skipped.
                    if (ml[i].dirType == 0)
                    {
                        string path = getFullMediaItemName1(v, ml[i].compteur, "");
                        path = path.TrimEnd('\\');
                        // Only paths under root are kept, and root plus its separating backslash
                        // is cut off. For example root "A\\B" and "A\\B\\C\\f.mp4" give
                        // "C\\f.mp4".
                        if (path.StartsWith(root))
                        {
                            path = path.Substring(root.Length + 1);
                            // A non-empty title replaces the file-name part and keeps the folder:
                            // "C\\f.mp4" with title "Promo" becomes "C\\Promo". A file directly
                            // under root has an empty directory, so it becomes "\\Promo".
                            if (ml[i].title != "")
                            {
                                string dir = System.IO.Path.GetDirectoryName(path);
                                path = dir + "\\" + ml[i].title;
                            }
                            getAllMediasFromLevelItem ga = new getAllMediasFromLevelItem();
                            ga.name = path;
                            // condSEI is parsed by prendConditions after trailing commas are
                            // trimmed. A date equal to new DateTime(2000, 1, 1) counts as "not
                            // set" and is not copied, and the same value is checked again when the
                            // cells are written.
                            if (ml[i].condSEI != "")
                            {
                                var tc = prendConditions(v, ml[i].condSEI.TrimEnd(','));
                                if (tc.sd != new DateTime(2000, 1, 1))
                                {
                                    ga.sd = tc.sd;
                                }
                                if (tc.ed != new DateTime(2000, 1, 1))
                                {
                                    ga.ed = tc.ed;
                                }
                            }
                            ll.Add(ga);
                        }
                    }
                }
                // Sort uses getAllMediasFromLevelItem's own comparison, and that order is the row
                // order in the sheet.
                ll.Sort();
                CultureInfo cul = new CultureInfo("fr-FR");
                Workbook workbook1 = new Workbook();
                Worksheet worksheet1 = workbook1.Worksheets[0];
                workbook1.Worksheets.ActiveWorksheet = workbook1.Worksheets[0];
                // Measurements are set in points, and the cell writes are wrapped in BeginUpdate
                // and EndUpdate so the workbook is updated as one batch.
                workbook1.Unit = DevExpress.Office.DocumentUnit.Point;
                workbook1.BeginUpdate();
                string cellname="";
                char  c;
                c = 'A';
                // Row 1 holds the headers: A start date, B end date, C file name. D holds the row
                // count as "Nombre=N", so the data takes columns A to C only.
                cellname = c + "1";
                var  c1 = worksheet1.Cells[cellname];
                c1.Value = "Date de début";
                c = 'B';
                cellname = c + "1";
                c1 = worksheet1.Cells[cellname];
                c1.Value = "Date de fin";
                c = 'C';
                cellname = c + "1";
                c1 = worksheet1.Cells[cellname];
                c1.Value = "Nom de fichier";
                c = 'D';
                cellname = c + "1";
                c1 = worksheet1.Cells[cellname];
                c1.Value = "Nombre=" + ll.Count;
                worksheet1.Columns["A"].WidthInCharacters = 20;
                worksheet1.Columns["B"].WidthInCharacters = 20;
                worksheet1.Columns["C"].WidthInCharacters = 100;
                // Data starts at row 2, one row per item. A date cell stays empty when the value
                // is the 2000-01-01 marker, and set dates use the fr-FR "dd/MM/yyyy HH:mm" format.
                int countrow = 2;
                for (int i = 0; i < ll.Count; i++) {
                    if (ll[i].sd != new DateTime(2000, 1, 1))
                    {
                        cellname = "A" + countrow.ToString();
                        c1 = worksheet1.Cells[cellname];
                        c1.Value = ll[i].sd.ToString("dd/MM/yyyy HH:mm", cul);
                    }
                    if (ll[i].ed != new DateTime(2000, 1, 1))
                    {
                        cellname = "B" + countrow.ToString();
                        c1 = worksheet1.Cells[cellname];
                        c1.Value = ll[i].ed.ToString("dd/MM/yyyy HH:mm", cul);
                    }
                    cellname = "C" + countrow.ToString();
                    c1 = worksheet1.Cells[cellname];
                    c1.Value = ll[i].name;
                    countrow++;
                }
                workbook1.EndUpdate();
                string name = mi.name;
                // The sheet is named after the folder, for example "Promos_fileList.xlsx", so a
                // later export of the same folder targets the same file name.
                string filename = name + "_fileList.xlsx";
                // "bis\\" is appended straight to mediasDir with no separator, and the URL below
                // uses mediasURL + "bis/" in the same way, so both point to the same place.
                string destFilename = mediasDir + "bis\\" + filename;
                destFilename = sanitizeFilename(destFilename);
                AjouteDebug("getAllMediasFromLevel destFilename=" + destFilename);
                // creeTousDirectory runs before SaveDocument so the target folder exists when the
                // file is written.
                creeTousDirectory(destFilename);
                workbook1.SaveDocument(destFilename, DevExpress.Spreadsheet.DocumentFormat.OpenXml);
                // Only backslashes and spaces are changed for the URL. Backslashes become '/' and
                // spaces become "%20", and every other character is left as it is.
                filename = filename.Replace("\\", "/");
                filename = filename.Replace(" ", "%20");
                filename = mediasURL + "bis/" + filename;
                AjouteDebug("getAllMediasFromLevel finalName=" + filename);
                telrevexParams.command1 = "OK: " + filename;
                AjouteDebug("getAllMediasFromLevel count=" + ll.Count + " ls=" + SerializeObject(ll));
                return telrevexParams;
            }
            catch (Exception e)
            {
                AjouteDebug("getAllMediasFromLevel Exception error:" + e.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }
            return telrevexParams;
        }

        /// <summary>
        /// vérifie le user redmine
        /// </summary>
        /// <param name="telrevexParams">TELREVEX parameters\neommand1 = nom user</param>
        /// <returns>TELREVEX parameters</returns>
        private string verifieRedmineUser(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                redmineDatas rd = null;
                Redmine.User redmineUser = null;
                AjouteDebug("verifieRedmineUser v.telrevexUser.redmineUser="+ v.telrevexUser.redmineUser);
                string redmine = "";
                if (v.telrevexUser.redmineUser != "")
                {
                    redmine = v.telrevexUser.redmineUser;
                }
                else
                {
                    // The fallback reads another user's record through logasEmail. The name found
                    // there is only used for the lookup and is never copied to v.telrevexUser.
                    if (v.logasEmail != "")
                    {
                        var user = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserSQL(v.logasEmail, 0, 0);
                        if (user != null)
                        {
                            // putArgument is called before user.redmineUser is read, the same
                            // order this method follows with v.telrevexUser before changing it.
                            user.putArgument();
                            AjouteDebug("verifieRedmineUser case logasEmail  user.redmineUser=" + user.redmineUser);
                            if (user.redmineUser != "")
                            {
                                redmine = user.redmineUser;
                            }
                        }
                    }
                }
                if (redmine != "")
                {
                    rd = getRedmineDatas();
                    if (rd == null)
                    {
                        AjouteDebug("verifieRedmineUser cannot get redmineDatas");
                        return "Error: cannot get redmineDatas";
                    }
                    redmineUser = rd.getUser(redmine);
                    // A stored name that is not found does not fail the call: control falls
                    // through to the command1 lookup.
                    if (redmineUser != null)
                    {
                        AjouteDebug("verifieRedmineUser " + redmine + " found");
                        return "OK: " + redmine;
                    }
                }
                else
                {
                    // With no stored name, only a user whose rights[41] is non-zero may go on to
                    // the command1 lookup. Everyone else is refused here.
                    if (v.telrevexUser.R.rights[41] == 0)
                    {
                        AjouteDebug("verifieRedmineUser no redmine user and not a site admin");
                        return "Error: no redmine user and not a site admins";
                    }
                }
                if (telrevexParams.command1 == "")
                {
                    AjouteDebug("verifieRedmineUser nothing in command1!");
                    return "NotFound: ";
                }
                // rd is only set if the stored-name branch ran. Otherwise it is fetched now, and a
                // failed fetch gives the same error text.
                if (rd == null)
                {
                    rd = getRedmineDatas();
                    if (rd == null)
                    {
                        AjouteDebug("verifieRedmineUser cannot get redmineDatas1");
                        return "Error: cannot get redmineDatas";
                    }
                }
                redmineUser = rd.getUser(telrevexParams.command1);
                if (redmineUser != null)
                {
                    AjouteDebug("verifieRedmineUser " + telrevexParams.command1 + " found for command1");
                    // The record is written only when command1 differs from the stored name, so
                    // repeated calls with the same name cause no update.
                    if (v.telrevexUser.redmineUser != telrevexParams.command1)
                    {
                        AjouteDebug("verifieRedmineUser save redmine User");
                        // The order matters: putArgument, then the changes, then faitArgument, so
                        // that the updated redmineUser and date are written back before
                        // TELREVEXUserUpdate.
                        v.telrevexUser.putArgument();
                        v.telrevexUser.lastModified = DateTime.Now;
                        v.telrevexUser.redmineUser = telrevexParams.command1;
                        v.telrevexUser.faitArgument();
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserUpdate(v.telrevexUser);
                    }
                    return "OK: " + v.telrevexUser.redmineUser;
                }
                AjouteDebug("verifieRedmineUser cannot find user");
                return "NotFound: " + telrevexParams.command1;
            }
            catch (Exception e)
            {
                AjouteDebug("verifieRedmineUser Exception error:" + e.Message.ToString());
            }
            return "Error: exception";
        }

        /// <summary>
        /// Returns the compteur of the first direct child of item id whose lowercased name is
        /// "masterdb.xml". For example "MasterDB.XML" matches. It returns 0 when there are no
        /// children or no match.
        /// </summary>
        private int getmasterDbId(myViewBag v, int id)
        {
            var ml = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id, null, "", false, "");
            if ((ml != null) && (ml.Count > 0))
            {
                for (int i = 0; i < ml.Count; i++)
                {
                    if (ml[i].name.ToLower() == "masterdb.xml")
                    {
                        return ml[i].compteur;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Checks that all records tied to one salon playlist pe exist: the playlist folder, media
        /// folder, schedule levels and users. An empty return means everything was found. A missing
        /// level or parent user returns one "fentavanCreeSalon errorN" message at once, while a
        /// missing entry for pe.playlistName adds a line and checking goes on. Nothing is created
        /// or changed.
        /// </summary>
        private string fentavanVerifieSalon(myViewBag v, fentavanInfo pi, fentavanExchange pe)
        {
            string res = "";
            try
            {
                string playlistLevel = pe.playlistLevel.ToLower();
                string playlistLevel1 = playlistLevel.Replace(' ', '_');
                int playlistID = 0;
                int headMediaId = 0;
                List<MediaItems> ml = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, pi.playlistSalonId, null, "", false, "");
                if ((ml == null) || (ml.Count == 0))
                {
                    AjouteDebug("fentavanCreeSalon error1");
                    return "fentavanCreeSalon error1";
                }
                for (int i = 0; i < ml.Count; i++)
                {
                    string name = ml[i].name.ToLower();
                    if ((name == playlistLevel) || (name == playlistLevel1))
                    {
                        playlistID = ml[i].compteur;
                        break;
                    }
                }
                AjouteDebug("fentavanCreeSalon playlistId=" + playlistID);
                ml = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, pi.mediaSalonId, null, "", false, "");
                if ((ml == null) || (ml.Count == 0))
                {
                    AjouteDebug("fentavanCreeSalon error2");
                    return "fentavanCreeSalon error2";
                }
                for (int i = 0; i < ml.Count; i++)
                {
                    string name = ml[i].name.ToLower();
                    if ((name == playlistLevel) || (name == playlistLevel1))
                    {
                        headMediaId = ml[i].compteur;
                        break;
                    }
                }
                AjouteDebug("fentavanCreeSalon headMediaId=" + headMediaId);

                int scheduleLevelId = pi.gallevioSalonScheduleLevelId;
                int scheduleId = 0;

                // The "FID" supplier uses the ralbenex schedule and user levels. Every other value
                // uses the gallevio ones.
                if (pe.fournisseur == "FID")
                {
                    scheduleLevelId = pi.ralbenexSalonScheduleLevelId;
                }
                ScheduleLevels sl = null;
                List<ScheduleLevels> sl_ref = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, scheduleLevelId, 1, "");
                if ((sl_ref == null) || (sl_ref.Count == 0))
                {
                    AjouteDebug("fentavanCreeSalon error3");
                    return "fentavanCreeSalon error3";
                }
                for (int i = 0; i < sl_ref.Count; i++)
                {
                    string name = sl_ref[i].name.ToLower();
                    if ((name == playlistLevel) || (name == playlistLevel1))
                    {
                        scheduleId = sl_ref[i].compteur;
                        sl = sl_ref[i];
                        break;
                    }
                }
                AjouteDebug("fentavanCreeSalon scheduleId=" + scheduleId);
                // All three level ids must be found. The message names each of them, so a 0 shows
                // which lookup failed, for example "headMediaId=0 scheduleId=7 playlistID=3".
                if ((headMediaId == 0) || (scheduleId == 0) || playlistID==0)
                {
                    AjouteDebug("fentavanCreeSalon error4");
                    return "fentavanCreeSalon error4 for "+ pe.playlistName + " headMediaId="+ headMediaId + " scheduleId="+ scheduleId + " playlistID="+playlistID;
                }
                // From here names are compared exactly, case included, with pe.playlistName,
                // unlike the lowercase matching of the level names above.
                int mediaFileId = 0;
                int mediaFileId2 = 0;
                int scheduleId1 = 0;
                ml = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, playlistID, null, "", false, "");
                if ((ml != null) && (ml.Count > 0))
                {
                    for (int i = 0;i < ml.Count; i++)
                    {
                        if (ml[i].name == pe.playlistName)
                        {
                            AjouteDebug("fentavanCreeSalon A2");
                            mediaFileId = ml[i].compteur;
                            break;
                        }
                    }
                } 
                if (mediaFileId == 0)
                {
                    // Messages are joined with "\r\n". For example, if two lookups fail the result
                    // is "cannot find salonPlaylistId for X\r\ncannot find mediaId for X".
                    if (res != "") res += "\r\n";
                    res += "cannot find salonPlaylistId for " + pe.playlistName;
                }
                ml = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, headMediaId, null, "", false, "");
                if ((ml != null) && (ml.Count > 0))
                {
                    for (int i = 0; i < ml.Count; i++)
                    {
                        if (ml[i].name == pe.playlistName)
                        {
                            AjouteDebug("fentavanCreeSalon A2");
                            mediaFileId2 = ml[i].compteur;
                            break;
                        }
                    }
                }
                if (mediaFileId2 == 0)
                {
                    if (res != "") res += "\r\n";
                    res += "cannot find mediaId for " + pe.playlistName;
                }
                sl_ref = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, scheduleId, 1, "");
                if ((sl_ref != null) && (sl_ref.Count > 0))
                {
                    for (int i = 0; i < sl_ref.Count; i++)
                    {
                        if (sl_ref[i].name == pe.playlistName)
                        {
                            scheduleId1 = sl_ref[i].compteur;
                            break;
                        }
                    }
                }
                if (scheduleId1 == 0)
                {
                    if (res != "") res += "\r\n";
                    res += "cannot find scheduleLevelId for " + pe.playlistName;
                }
                // The "FID" supplier uses the ralbenex user root, and " f" is added to both
                // spellings it looks for. For example "ab cd" becomes "ab cd f" and "ab_cd f".
                int user_ref = pi.gallevioMarquesUserId;
                if (pe.fournisseur == "FID")
                {
                    user_ref = pi.ralbenexMarquesUserId;
                    playlistLevel += " f";
                    playlistLevel1 += " f";
                }
                TELREVEXUser user = null;
                List<TELREVEXUser> user_ref_user = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, false, user_ref, 1, "");
                if ((user_ref_user != null) && (user_ref_user.Count > 0))
                {
                    for (int i = 0; i < user_ref_user.Count; i++)
                    {
                        // User names are lowercased before comparing, while the playlistLevel
                        // spellings are already lowercase, so the match ignores case.
                        string name = user_ref_user[i].Name.ToLower();
                        if ((name == playlistLevel) || (name == playlistLevel1))
                        {
                            user = user_ref_user[i];
                            break;
                        }
                    }
                }
                // A missing parent user returns only "fentavanCreeSalon error9", and any messages
                // gathered in res so far are not returned.
                if (user == null)
                {
                    AjouteDebug("fentavanCreeSalon error9");
                    return "fentavanCreeSalon error9";
                }
                string ug_ref = pe.playlistName;
                TELREVEXUser ug = null;
                // Looks among the children of the matched user for one whose Name is exactly
                // pe.playlistName.
                List<TELREVEXUser> user_ref1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, false, user.Compteur, 1, "");
                if ((user_ref1 != null) && (user_ref1.Count > 0))
                {
                    for (int i = 0; i < user_ref1.Count; i++)
                    {
                        if (user_ref1[i].Name == ug_ref)
                        {
                            if (ug != null)
                            {
                                if (res != "") res += "\r\n";
                                res += "several time the same user " + ug_ref;
                            } else
                            {
                                ug = user_ref1[i];
                            }
                            break;
                        }
                    }
                }
                if (ug == null)
                {
                    if (res != "") res += "\r\n";
                    res += "cannot find ug for " + pe.playlistName;
                }
            } catch (Exception e)
            {
                // The exception text is appended to res after any earlier findings and also goes
                // to the debug log, so the caller sees every message gathered before the failure.
                AjouteDebug("fentavanCreeSalon Exception error:" + e.Message.ToString());
                if (res != "") res += "\r\n";
                res += "fentavanCreeSalon Exception error:"+e.Message.ToString();
            }
            return res;
        }
    }
}
