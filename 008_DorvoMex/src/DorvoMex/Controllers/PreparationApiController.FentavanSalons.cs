/*
 * Builds, removes and maintains per-salon entries that span four trees reached through
 * v.myTVTHelper: playlist media, plain media, schedule levels and users, each rooted at an id held
 * in fentavanInfo. Creation finds the category folder named after pe.playlistLevel under each root
 * and adds an entry named pe.playlistName below it. Deletion clears everything two levels under
 * each root, and migration points matching computers at the new schedule level. gereFentavanTest
 * walks a schedule tree and fills empty schedule items with the playlist masterDb. The
 * string-returning methods report failure as text, catch exceptions into that text, and leave
 * changes already made in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Clears the salon trees two levels deep: for each direct child of a root it deletes that
        /// child's own children but keeps the child itself. The roots are handled in a fixed order:
        /// playlist media, media, the GALLEVIO and FID schedule roots, then the two user roots. An
        /// empty media or schedule root returns an error code at once, so roots later in that order
        /// stay untouched while earlier deletions remain. Returns an empty string when no step
        /// failed.
        /// </summary>
        private string fentavanDeleteSalon(myViewBag v, fentavanInfo pi)
        {
            string err = "";
            try
            {
                int k;
                int i;
                // Set to the compteur of each child as the loops advance; after its loop each
                // holds the last child visited, which is what the log line after the media loop
                // prints.
                int digiMasterLevel = 0;
                int medMasterLevel = 0;
                List<MediaItems> mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, pi.playlistSalonId, null, "", false);
                if (mil == null || mil.Count == 0)
                {
                    AjouteDebug("fentavanCreeSalon error1");
                    return "fentavanCreeSalon error1";
                }
                for (k = 0; k < mil.Count; k++)
                {
                    digiMasterLevel = mil[k].compteur;
                    AjouteDebug("fentavanCreeSalon pplaylist doit supprimer Marque" + mil[k].name);
                    List<MediaItems> mil2 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, digiMasterLevel, null, "", false);
                    if (mil2 != null && mil2.Count > 0)
                    {
                        for (i = 0; i < mil2.Count; i++)
                        {
                            AjouteDebug("fentavanCreeSalon playlist doit supprimer " + mil2[i].name);
                            deleteDirectoryTVT(mil2[i].compteur, 5);
                        }
                    }
                }

                mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, pi.mediaSalonId, null, "", false);
                if (mil == null || mil.Count == 0)
                {
                    AjouteDebug("fentavanCreeSalon error2");
                    return "fentavanCreeSalon error2";
                }
                for (k = 0; k < mil.Count; k++)
                {
                    medMasterLevel = mil[k].compteur;
                    AjouteDebug("fentavanCreeSalon media doit supprimer Marque " + mil[k].name);
                    List<MediaItems> mil2 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, medMasterLevel, null, "", false);
                    if (mil2 != null && mil2.Count > 0)
                    {
                        for (i = 0; i < mil2.Count; i++)
                        {
                            AjouteDebug("fentavanCreeSalon media doit supprimer " + mil2[i].name);
                            deleteDirectoryTVT(mil2[i].compteur, 0);
                        }
                    }
                }
                AjouteDebug("fentavanCreeSalon headMediaId=" + medMasterLevel);

                // Schedule levels are listed with mode 1, the form used throughout this file to
                // walk down a tree. Each grandchild is deleted by passing its compteur in tap.var1
                // to scheduleLevelsDeleteLevel.
                int sll = pi.gallevioSalonScheduleLevelId;
                List<ScheduleLevels> schll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, sll, 1, "");
                if (schll == null || schll.Count == 0)
                {
                    AjouteDebug("fentavanCreeSalon error3");
                    return "fentavanCreeSalon error3";
                }
                for (k = 0; k < schll.Count; k++)
                {
                    int sllT = schll[k].compteur;
                    AjouteDebug("fentavanCreeSalon schedule GALLEVIO doit supprimer Marque " + schll[k].name);
                    List<ScheduleLevels> schll2 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, sllT, 1, "");
                    if (schll2 != null && schll2.Count > 0)
                    {
                        for (i = 0; i < schll2.Count; i++)
                        {
                            AjouteDebug("fentavanCreeSalon schedule GALLEVIO doit supprimer " + schll2[i].name);
                            TVTAwesomiumParams tap = new TVTAwesomiumParams();
                            tap.var1 = schll2[i].compteur;
                            scheduleLevelsDeleteLevel(v, tap);
                        }
                    }
                }

                sll = pi.fiducialSalonScheduleLevelId;
                schll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, sll, 1, "");
                // Returns the same error3 text as the GALLEVIO root above, so the text alone does
                // not tell which schedule root was empty; the GALLEVIO deletions are already done
                // by then.
                if (schll == null || schll.Count == 0)
                {
                    AjouteDebug("fentavanCreeSalon error3");
                    return "fentavanCreeSalon error3";
                }
                for (k = 0; k < schll.Count; k++)
                {
                    int sllT = schll[k].compteur;
                    AjouteDebug("fentavanCreeSalon schedule FID doit supprimer MARQUE " + schll[k].name);
                    List<ScheduleLevels> schll2 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, sllT, 1, "");
                    if (schll2 != null && schll2.Count > 0)
                    {
                        for (i = 0; i < schll2.Count; i++)
                        {
                            AjouteDebug("fentavanCreeSalon schedule FID doit supprimer " + schll2[i].name);
                            TVTAwesomiumParams tap = new TVTAwesomiumParams();
                            tap.var1 = schll2[i].compteur;
                            scheduleLevelsDeleteLevel(v, tap);
                        }
                    }
                }

                // Unlike the media and schedule roots, an empty or missing user list is not an
                // error here: the step is skipped and the method goes on. Each grandchild user is
                // removed through deleteUser with true.
                int pulmULId = pi.gallevioMarquesUserId;
                TVTUser pulmL;
                pulmL = null;
                List<TVTUser> pmul = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, pulmULId, 1, "");
                if (pmul != null && pmul.Count > 0)
                {
                    for (k = 0; k < pmul.Count; k++)
                    {
                        pulmL = pmul[k];
                        AjouteDebug("fentavanCreeSalon user DIG doit supprimer Marque " + pmul[k].Name);
                        List<TVTUser> pmul2 = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, pmul[k].Compteur, 1, "");
                        if (pmul2 != null && pmul2.Count > 0)
                        {
                            for (i = 0; i < pmul2.Count; i++)
                            {
                                AjouteDebug("fentavanCreeSalon user DIG doit supprimer " + pmul2[i].Name);
                                deleteUser(pmul2[i].Compteur, true);
                            }
                        }
                    }
                }

                pulmULId = pi.fiducialMarquesUserId;
                pulmL = null;
                pmul = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, pulmULId, 1, "");
                if (pmul != null && pmul.Count > 0)
                {
                    for (k = 0; k < pmul.Count; k++)
                    {
                        pulmL = pmul[k];
                        AjouteDebug("fentavanCreeSalon user FID doit supprimer Marque " + pmul[k].Name);
                        List<TVTUser> pmul2 = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, pmul[k].Compteur, 1, "");
                        if (pmul2 != null && pmul2.Count > 0)
                        {
                            for (i = 0; i < pmul2.Count; i++)
                            {
                                AjouteDebug("fentavanCreeSalon user DIG doit supprimer " + pmul2[i].Name);
                                deleteUser(pmul2[i].Compteur, true);
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                AjouteDebug("fentavanCreeSalon Exception error:" + e.Message.ToString());
                // The exception text is returned to the caller; items deleted before the throw are
                // not restored.
                err += "fentavanCreeSalon Exception error:" + e.Message.ToString();
            }

            return err;
        }
        /// <summary>
        /// Moves matching computers to the schedule level created for a salon. Only entries whose
        /// computer.level equals 1655 and whose PCName equals pe.nomDiffuseur ignoring case are
        /// handled. For each one, the category level under the GALLEVIO or FID root is found by
        /// name, then its child named exactly pe.playlistName. When both exist, the computer's
        /// schedule level is saved and a command carrying the full level name is sent to that
        /// computer. A null list returns an empty string, and lookups that find nothing are only
        /// logged, so the returned text stays empty.
        /// </summary>
        private string fentavanMigreDiffuseur(myViewBag v, List<everyWhereDatas> ewl, fentavanInfo pi, fentavanExchange pe)
        {
            string err = "";
            try
            {
                int e;
                AjouteDebug("fentavanMigreDiffuseur A1");

                if (ewl == null)
                    return "";
                AjouteDebug("fentavanMigreDiffuseur ewl.Count=" + ewl.Count);
                for (e = 0; e < ewl.Count; e++)
                {
                    int level = ewl[e].computer.level;
                    AjouteDebug("fentavanMigreDiffuseur name=" + ewl[e].computer.PCName+ " level = "+level);
                    if (level == 1655)
                    {
                        AjouteDebug("fentavanMigreDiffuseur compare " + ewl[e].computer.PCName + " avec " + pe.playlistName);
                        if (ewl[e].computer.PCName.ToLower() == pe.nomDiffuseur.ToLower())

                        {
                            AjouteDebug("fentavanMigreDiffuseur doit migrer " + ewl[e].computer.PCName + " vers " + pe.playlistName);
                            // Same two-form category match as in fentavanCreeSalon: the lowercased
                            // level name and its variant with spaces turned into underscores.
                            string name = pe.playlistLevel.ToLower();
                            string name1 = name.Replace(' ', '_');
                            int sll = pi.gallevioSalonScheduleLevelId;
                            int findSlId = 0;
                            int scheduleLevelId = 0;
                            // Only the exact, case-sensitive value "FID" selects the fiducial
                            // schedule root; every other fournisseur, null included, uses the
                            // GALLEVIO root.
                            if (pe.fournisseur == "FID")
                            {
                                sll = pi.fiducialSalonScheduleLevelId;
                            }
                            ScheduleLevels schale = null;
                            List<ScheduleLevels> schll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, sll, 1, "");
                            if (schll == null || schll.Count == 0)
                            {
                                AjouteDebug("fentavanMigreDiffuseur cannot get sll");
                            }
                            else
                            {
                                for (int i1 = 0; i1 < schll.Count; i1++)
                                {
                                    string scheduleName = schll[i1].name.ToLower();
                                    if (scheduleName == name || scheduleName == name1)
                                    {
                                        findSlId = schll[i1].compteur;
                                        schale = schll[i1];
                                        break;
                                    }
                                }
                                // findSlId stays 0 when no category matches, which leaves
                                // scheduleLevelId at 0 and also leads to the second not-found log
                                // below.
                                if (findSlId != 0)
                                {
                                    List<ScheduleLevels> schll1 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, findSlId, 1, "");
                                    if (schll1 != null && schll1.Count > 0)
                                    {
                                        for (int i = 0; i < schll1.Count; i++)
                                        {
                                            // The playlist level must match pe.playlistName
                                            // exactly, case included, unlike the category lookup
                                            // above.
                                            if (schll1[i].name == pe.playlistName)
                                            {
                                                scheduleLevelId = schll1[i].compteur;
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                    AjouteDebug("fentavanMigreDiffuseur aucun schedule trouvé!");

                                if (scheduleLevelId != 0)
                                {
                                    string fullScheduleName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, scheduleLevelId);
                                    AjouteDebug("fentavanMigreDiffuseur scheduleLevelId="+ scheduleLevelId+" fullScheduleName="+ fullScheduleName);
                                    // A new connection is configured for each matched computer,
                                    // and its session is stopped right after the command. When
                                    // status is false nothing is saved or sent and only a log line
                                    // is written.
                                    everyWhereConnection ewc = configureEVW(v, true);
                                    if (ewc.status == true)
                                    {
                                        int counterID = ewl[e].computer.counterID;
                                        string info1 = "";
                                        // saveComputerScheduleLevel runs before the command is
                                        // sent, so its effect stays even if the send then throws.
                                        v.myTVTHelper.saveComputerScheduleLevel(counterID, scheduleLevelId, fullScheduleName, ref info1);
                                        List<int> intl = new List<int>();
                                        intl.Add(counterID);
                                        // Command layout: "1!", the connection's myNumID, "!059",
                                        // the separator ¤, the full level name and a closing $.
                                        // Example: myNumID 12 and the name Salons\Est\Shop give
                                        // 1!12!059¤Salons\Est\Shop$.
                                        string cmd = "1!" + ewc.myNumID.ToString() + "!059" + "¤" + fullScheduleName + "$";
                                        ewc.oserviceEVW.sendCommandPPCDebut1(intl.ToArray(), cmd, ewc.myNumID);
                                        ewc.oserviceEVW.StopSession1(ewc.myNumID);
                                    }
                                    else
                                    {
                                        AjouteDebug("fentavanMigreDiffuseur myEveryWhereConnection.status = false!");
                                    }


                                }
                                else
                                {
                                    AjouteDebug("fentavanMigreDiffuseur aucun schedule trouvé1!");
                                }

                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                AjouteDebug("fentavanMigreDiffuseur Exception error:" + e.Message.ToString());
                err += "fentavanMigreDiffuseur Exception error:" + e.Message.ToString();
            }

            return err;
        }
        /// <summary>
        /// Creates or completes one salon. Mode 1 only returns fentavanVerifieSalon's result.
        /// Otherwise the category named by pe.playlistLevel must exist under the playlist, media
        /// and schedule roots (error1 to error4). Under the playlist category, a folder named
        /// pe.playlistName is reused or pasted from the generic playlist, and a freshly pasted copy
        /// has its Playlist masterDb rewritten to link to its own OP and Local masterDbs. A media
        /// folder, a schedule sublevel with its schedule, and a user are then each reused by exact
        /// name or created, so a second call adds only what is missing. Returns an empty string on
        /// success.
        /// </summary>
        private string fentavanCreeSalon(myViewBag v, fentavanInfo pi, fentavanExchange pe, int mode)
        {
            string err = "";
            if (mode == 1)
            {
                return fentavanVerifieSalon(v, pi, pe);
            }

            try
            {
                int i;
                AjouteDebug("fentavanCreeSalon " + pe.playlistName);


                // Categories are matched on two forms of pe.playlistLevel: for "Grand Est", the
                // lowercased child names are compared with "grand est" and "grand_est". The
                // schedule level and user lookups below reuse the same pair.
                string name = pe.playlistLevel.ToLower();
                string name1 = name.Replace(' ', '_');
                int playlistId = 0;
                int headMediaId = 0;

                List<MediaItems> mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, pi.playlistSalonId, null, "", false);
                if (mil == null || mil.Count == 0)
                {
                    AjouteDebug("fentavanCreeSalon error1");
                    return "fentavanCreeSalon error1";

                }
                // The first match wins; playlistId stays 0 when no child matches, which is only
                // reported as error4 after the other two roots have been read.
                for (i = 0; i < mil.Count; i++)
                {
                    string mediaName = mil[i].name.ToLower();
                    AjouteDebug("compare " + mediaName + " avec " + name + " ou " + name1);
                    if (mediaName == name || mediaName == name1)
                    {
                        playlistId = mil[i].compteur;
                        break;
                    }
                }
                AjouteDebug("fentavanCreeSalon playlistId=" + playlistId);

                mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, pi.mediaSalonId, null, "", false);
                if (mil == null || mil.Count == 0)
                {
                    AjouteDebug("fentavanCreeSalon error2");
                    return "fentavanCreeSalon error2";
                }
                for (i = 0; i < mil.Count; i++)
                {
                    string mediaName = mil[i].name.ToLower();
                    if (mediaName == name || mediaName == name1)
                    {
                        headMediaId = mil[i].compteur;
                        break;
                    }
                }
                AjouteDebug("fentavanCreeSalon headMediaId=" + headMediaId);

                int sll = pi.gallevioSalonScheduleLevelId;
                int scheduleLevelId = 0;
                if (pe.fournisseur == "FID")
                {
                    sll = pi.fiducialSalonScheduleLevelId;
                }
                ScheduleLevels schale = null;
                List<ScheduleLevels> schll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, sll, 1, "");
                if (schll == null || schll.Count == 0)
                {
                    AjouteDebug("fentavanCreeSalon error3");
                    return "fentavanCreeSalon error3";
                }
                for (i = 0; i < schll.Count; i++)
                {
                    string scheduleName1 = schll[i].name.ToLower();
                    if (scheduleName1 == name || scheduleName1 == name1)
                    {
                        scheduleLevelId = schll[i].compteur;
                        schale = schll[i];
                        break;
                    }
                }
                AjouteDebug("fentavanCreeSalon scheduleId=" + scheduleLevelId);
                // All three category ids are required. Nothing has been created up to this point,
                // so error1 to error4 leave the trees unchanged.
                if ((headMediaId == 0 || scheduleLevelId == 0) || playlistId == 0)
                {
                    AjouteDebug("fentavanCreeSalon error4");
                    return "fentavanCreeSalon error4";
                }
                int playlistMdlyId = 0;
                int opMdlyId = 0;
                int localMdlyId = 0;
                int mediaMdlyid = 0;
                int pasteId = 0;
                // When a folder named exactly pe.playlistName already exists under the playlist
                // category, it is reused and the whole paste and masterDb rewrite block is
                // skipped. That leaves playlistMdlyId at 0 for the schedule step below.
                mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, playlistId, null, "", false);
                if (mil != null && mil.Count > 0)
                {
                    for (i = 0; i < mil.Count; i++)
                    {
                        if (mil[i].name == pe.playlistName)
                        {
                            AjouteDebug("fentavanCreeSalon A2");
                            pasteId = mil[i].compteur;
                            break;
                        }
                    }
                }
                if (pasteId == 0)
                {
                    // Copies the generic playlist folder into the category under the salon's name.
                    // The call's result is not read, so the new folder's compteur is found by
                    // listing the category again; error6 means no child of that name appeared.
                    pasteDirectoryTVT(playlistId, pi.genericPlaylistSalonId, 5, pe.playlistName, false, false, false);
                    mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, playlistId, null, "", false);
                    if (mil == null || mil.Count == 0)
                    {
                        AjouteDebug("fentavanCreeSalon error5");
                        return ("fentavanCreeSalon error5");
                    } else    AjouteDebug("fentavanCreeSalon A1 count=" + mil.Count);
                    for (i = 0; i < mil.Count; i++)
                    {
                        if (mil[i].name == pe.playlistName)
                        {
                            AjouteDebug("fentavanCreeSalon A2");
                            pasteId = mil[i].compteur;
                            break;
                        }
                    }
                    if (pasteId == 0)
                    {
                        AjouteDebug("fentavanCreeSalon error6 ");
                        return "fentavanCreeSalon error6 pour "+ pe.playlistName;
                    }
                    //Le parent est Playlist   
                    string rootName = getFullMediaItemName1(v, pasteId, "");
                    // rootName is the pasted folder's full media name without a trailing
                    // backslash; it becomes the folder part of the OP and Local links written into
                    // the XML below.
                    rootName = rootName.TrimEnd('\\');
                    AjouteDebug("fentavanCreeSalon rootNameHead =" + rootName);
                    //C'est le masterDb pour la playlist associé.
                    mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, pasteId, null, "", false);
                    if (mil != null && mil.Count > 0)
                    {
                        AjouteDebug("createPlaylistFromUser A3");
                        for (int i1 = 0; i1 < mil.Count; i1++)
                        {
                            AjouteDebug("createPlaylistFromUser name=" + mil[i1].name);
                            // Child folder names are compared ignoring case, and each is mapped to
                            // its masterDb id. Playlist, OP and Local must all resolve, otherwise
                            // error7 is returned with the pasted folder left in place.
                            if (mil[i1].name.ToLower() == "playlist")
                            {
                                playlistMdlyId = getmasterDbId(v, mil[i1].compteur);
                            }
                            if (mil[i1].name.ToLower() == "op")
                            {
                                opMdlyId = getmasterDbId(v, mil[i1].compteur);
                            }
                            if (mil[i1].name.ToLower() == "local")
                            {
                                localMdlyId = getmasterDbId(v, mil[i1].compteur);
                            }
                        }
                    }
                    if (playlistMdlyId == 0 || opMdlyId == 0 || localMdlyId ==0)
                    {
                        AjouteDebug("fentavanCreeSalon error7");
                        return "fentavanCreeSalon error7";
                    }
                    string fullMediaName = getFullMediaItemName1(v, playlistMdlyId, "");
                    // The Playlist masterDb file is read from mediasDir\misc\Databases\ followed
                    // by its full media name, with any trailing backslash removed. A failed load
                    // or fewer than two fields gives error8.
                    string mdDbPath = mediasDir + "\\misc\\Databases\\" + fullMediaName;
                    mdDbPath = mdDbPath.TrimEnd('\\');
                    myXML lmyXML = new myXML();
                    lmyXML = lmyXML.loadMyXML(mdDbPath);
                    if (!(lmyXML != null && lmyXML.fields != null) || lmyXML.fields.Count < 2)
                    {
                        AjouteDebug("fentavanCreeSalon  cannot load " + mdDbPath);
                        return "fentavanCreeSalon error8";
                    }
                    else AjouteDebug("createPlaylistFromUser loaded " + mdDbPath);
                    lmyXML.specialType = 0;
                    lmyXML.specialTypeParameter = "";
                    // The row count comes from field 0. A row whose field 10 value is exactly
                    // "Playlist : OP" or "Playlist : Local" gets its field 9 id set to the
                    // matching masterDb and its field 9 value set to a TVTCloud link. Example:
                    // rootName Salons\Grand Est\Shop 1 gives
                    // TVTCloud:/medias/misc/databases/Salons/Grand%20Est/Shop%201/OP/masterDb.xml,
                    // with backslashes turned to slashes and spaces to %20.
                    if (lmyXML.fields[0].records != null && lmyXML.fields[0].records.Count > 0)
                    {
                        for (int i1 = 0; i1 < lmyXML.fields[0].records.Count; i1++)
                        {
                            if (lmyXML.fields[10].records[i1].val == "Playlist : OP")
                            {
                                lmyXML.fields[9].records[i1].id = opMdlyId;
                                string s = "TVTCloud:/medias/misc/databases/"+ rootName+"/OP/masterDb.xml";  
                                s = s.Replace("\\", "/");
                                s = s.Replace(" ", "%20");
                                lmyXML.fields[9].records[i1].val = s;
                                AjouteDebug("ADPublish Playlist : OP found "+ s);
                            }
                            if (lmyXML.fields[10].records[i1].val == "Playlist : Local")
                            {
                                lmyXML.fields[9].records[i1].id = localMdlyId;
                                string s = "TVTCloud:/medias/misc/databases/" + rootName + "/Local/masterDb.xml";
                                s = s.Replace("\\", "/");
                                s = s.Replace(" ", "%20");
                                lmyXML.fields[9].records[i1].val = s;
                                AjouteDebug("ADPublish Playlist : Local found "+ s);
                            }
                        }
                    }
                    // The edited XML, with specialType and its parameter cleared, is written back
                    // over the file it was loaded from.
                    lmyXML.saveMyXML(mdDbPath, false, false);
                }

                // Media folder step: the child of the media category named exactly pe.playlistName
                // is reused; otherwise one is created with createMediaItemsDirectory and its
                // returned id is kept.
                mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, headMediaId, null, "", false);
                if (mil != null && mil.Count > 0)
                {
                    for (i = 0; i < mil.Count; i++)
                    {
                        if (mil[i].name == pe.playlistName)
                        {
                           AjouteDebug("fentavanCreeSalon A2");
                            mediaMdlyid = mil[i].compteur;
                            break;
                        }
                    }
                }
                if (mediaMdlyid == 0)
                {
                    mediaMdlyid = v.myTVTHelper.createMediaItemsDirectory(headMediaId, 1, pe.playlistName, true);
                }

                int scheduleLevelMdlyId = 0;
                // Schedule step: a sublevel named exactly pe.playlistName under the category level
                // is reused as it is. Only a newly added one is configured and given a schedule.
                List<ScheduleLevels> schll1 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleLevelId, 1, "");
                if (schll1 != null && schll1.Count > 0)
                {
                    for (i = 0; i < schll1.Count; i++)
                    {
                        if (schll1[i].name == pe.playlistName)
                        {
                            scheduleLevelMdlyId = schll1[i].compteur;
                            break;
                        }
                    }
                }
                AjouteDebug("fentavanCreeSalon scheduleLevelId=" + scheduleLevelMdlyId);
                if (scheduleLevelMdlyId == 0)
                {
                    // schale is the category level found earlier, non-null because scheduleLevelId
                    // passed the error4 check. Its paramSL and masterLevel are handed to the new
                    // sublevel, which is then read back by id with mode 0, taking the first entry.
                    scheduleLevelMdlyId = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, scheduleLevelId, pe.playlistName, schale.paramSL, schale.masterLevel);
                    AjouteDebug("fentavanCreeSalon scheduleLevelId2=" + scheduleLevelMdlyId);
                    schll1 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleLevelMdlyId, 0, "");

                    if (schll1 != null && schll1.Count > 0)
                    {
                        AjouteDebug("fentavanCreeSalon scheduleLevel ici .masterMode=" + schale.masterMode+" name="+ schale.name);
                        ScheduleLevels schl1 = schll1[0];
                        // Fields are changed between putArgument and faitArgument, the same
                        // pairing used on the new user below, before ScheduleLevelsUpdate stores
                        // the level with the caller's user compteur. masterMode becomes 1,
                        // publishMode becomes 2, and tvtcond is copied from the category.
                        schl1.putArgument();
                        schl1.masterMode = 1;
                        schl1.publishMode = 2;
                        schl1.tvtcond = schale.tvtcond;
                        schl1.faitArgument();
                        v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(schl1, v.tvtUser.Compteur);

                        TVTAwesomiumParams tap = new TVTAwesomiumParams();
                        // playlistMdlyId is still 0 when the pasted folder was reused, so the
                        // Playlist child's masterDb id is looked up again under pasteId before it
                        // is passed in tap.var1 to creeSchedule2.
                        if (playlistMdlyId == 0)
                        {
                            List<MediaItems> milP = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, pasteId, null, "", false);
                            if (milP != null)
                            {
                                for (int i1 = 0; i1 < milP.Count; i1++)
                                {
                                    if (milP[i1].name.ToLower() == "playlist")
                                        playlistMdlyId = getmasterDbId(v, milP[i1].compteur);
                                }
                            }
                        }
                        tap.var1 = playlistMdlyId;
                        AjouteDebug("fentavanCreeSalon creeSchedule2 avec " + playlistMdlyId);
                        creeSchedule2(v, schl1, false, 6, 0, tap);
                    }
                }
                // User step: the marque user is looked up under the GALLEVIO or FID user root with
                // the same name pair, where FID appends " f", so "Grand Est" is matched as "grand
                // est f" or "grand_est f". Without it error9 is returned, after the media folder
                // and schedule level above already exist.
                int usl = pi.gallevioMarquesUserId;
                if (pe.fournisseur == "FID")
                {
                    usl = pi.fiducialMarquesUserId;
                    name += " f";
                    name1 += " f";
                }
                TVTUser pulmM;
                pulmM = null;
                List<TVTUser> pmul = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, usl, 1, "");
                if (pmul != null && pmul.Count > 0)
                {
                    for (i = 0; i < pmul.Count; i++)
                    {
                        string scheduleName1 = pmul[i].Name.ToLower();
                        if (scheduleName1 == name || scheduleName1 == name1)
                        {
                            pulmM = pmul[i];
                            break;
                        }
                    }
                }
                if(pulmM == null)
                {
                    AjouteDebug("fentavanCreeSalon error9");
                    return "fentavanCreeSalon error9";
                }
                string name2 = pe.playlistName;
                TVTUser pulmU;
                pulmU = null;
                // Among the marque user's children, the salon user must match pe.playlistName
                // exactly; if it exists, nothing about it is changed.
                List<TVTUser> pmul1 = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, pulmM.Compteur, 1, "");
                if (pmul1 != null && pmul1.Count > 0)
                {
                    for (i = 0; i < pmul1.Count; i++)
                    {
                        string scheduleName1 = pmul1[i].Name.ToLower();
                        if (pmul1[i].Name == name2)
                        {
                            pulmU = pmul1[i];
                            break;
                        }
                    }
                }
                if (pulmU == null)
                {
                    // The new user is a copy of the marque user with Admin set to the marque's
                    // compteur, a mail address built from codeSalon on a domain chosen by
                    // fournisseur, and a generated password of which only the hash is stored. Its
                    // starting levels point at the new schedule sublevel, the playlist folder and
                    // the media folder.
                    pulmU = pulmM.copyUser();
                    pulmU.putArgument();
                    pulmU.Admin = pulmM.Compteur;
                    string email = pe.codeSalon + "@salons-d.example";
                    if(pe.fournisseur == "FID")
                        email = pe.codeSalon + "@salons-f.example";
                    pulmU.email = email;
                    pulmU.Name = pe.playlistName;
                    string pass = v.myTVTHelper.generatePassword();
                    pulmU.info = "";
                    pulmU.Password = v.myTVTHelper.passwordHash(pass);
                    pulmU.phone = pe.telephone;
                    DateTime d = DateTime.Now;
                    // info is built as CRLF-separated lines. Coordinateur is added when not empty,
                    // while Animateur and Sage are also left out when they are "0".
                    pulmU.info += "\r\nemail:"+ pe.email + "\r\nUrl:" + pe.url + "\r\nDomaine:" + pe.domaine +"\r\n";
                    if(pe.coordinateur != "")
                    {
                        pulmU.info += "Coordinateur:" + pe.coordinateur+ "\r\n";
                    }
                    if (pe.animateur != "" && pe.animateur !="0")
                    {
                        pulmU.info += "Animateur:" + pe.animateur + "\r\n";
                    }
                    if (pe.sage != "" && pe.sage != "0")
                    {
                        pulmU.info += "Sage:" + pe.sage+ "\r\n";
                    }
                    pulmU.startingLevel = scheduleLevelMdlyId;
                    pulmU.startingLevelDatabase = pasteId;
                    pulmU.startingLevelVideos = mediaMdlyid;
                    // Rights are loaded from rightString, entry 41 is set to 0, and the result is
                    // written back to rightString before faitArgument and TVTUserAdd.
                    pulmU.R.chargeRights(pulmU.rightString);
                    pulmU.R.rights[41] = 0;
                    pulmU.rightString = pulmU.R.saveRights();
                    pulmU.faitArgument();
                    v.myTVTHelper.TVT.tvtEVW.TVTUserAdd(pulmU, v.myTVTHelper.TVT.myCompanyID);
                }

            }
            catch (Exception e)
            {
                AjouteDebug("fentavanCreeSalon Exception error:" + e.Message.ToString());
                // Any exception is returned as text; folders, levels and users created before it
                // remain.
                err += "fentavanCreeSalon Exception error:" + e.Message.ToString();
            }

            return err;
        }

        /// <summary>
        /// Repairs the items of one schedule level whose MediaItemID is 0. A negative id names a
        /// single SElement by its absolute value, whose scheduleLevel is taken from its Schedule; a
        /// positive id loads the level's content through getScheduleContent. For each empty item,
        /// the last segment of the level's full name is matched against the media listed under the
        /// playlist root. When that folder has a Playlist child with a masterDb, the item is
        /// pointed at it with typeSEI 5, the schedule's modification time is updated and the level
        /// is republished.
        /// </summary>
        private void gereFentavanTest1(myViewBag v, int id)
        {
            SElement se = null;
            if (id < 0)
            {
                se = v.myTVTHelper.TVT.tvtEVW.getSElementSQL(-id);
                if (se != null)
                {
                    Schedule sc= v.myTVTHelper.TVT.tvtEVW.getScheduleSQL(se.ScheduleID,1);
                    if (sc != null)
                        se.scheduleLevel = sc.SLevel;
                }
            }
            else
                se = getScheduleContent(v, id);
            if (se != null && se._seil != null && se._seil.Count != 0)
            {
                List<SEItem> seil = se._seil;
                int count = seil.Count;
                for (int i = 0; i < count; i++)
                {
                    int itemId = seil[i].MediaItemID;
                    if (itemId == 0)
                    {
                        string fileName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, id);
                        AjouteDebug("gereFentavanTest1 id=0 for " + fileName);
                        // GetFileNameWithoutExtension keeps the text after the last separator and
                        // drops anything from its last dot: Salons\Grand Est\Shop 1 gives Shop 1,
                        // and Shop 1.2 would also give Shop 1.
                        fileName = Path.GetFileNameWithoutExtension(fileName);
                        AjouteDebug("gereFentavanTest1 name=" + fileName);
                        // The playlist root id comes from a newly constructed fentavanInfo, so
                        // from whatever values its constructor sets, not from info supplied by a
                        // caller.
                        fentavanInfo pi = new fentavanInfo();

                        string name = fileName.ToLower();
                        string name1 = name.Replace(' ', '_');
                        MediaItems mi2 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, pi.playlistSalonId);
                        List<MediaItems> mil = v.myTVTHelper.getAllChildMedias(mi2, null);
                        for (int j = 0; j < mil.Count; j++)
                        {
                            string mdName = mil[j].name.ToLower();
                            if (mdName == name || mdName == name1)
                            {
                                AjouteDebug("gereFentavanTest1 trouvé!! "+getFullMediaItemName1(v, mil[j].compteur));
                                int mlid = mil[j].compteur;
                                int maid =0;
                                List<MediaItems> mil2 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, mlid, null, "", false);
                                if (mil2 != null && mil2.Count > 0)
                                {
                                    int count1 = mil2.Count;
                                    AjouteDebug("gereFentavanTest1 mil.Count="+ count1);
                                    for (int j2 = 0; j2 < count1; j2++)
                                    {
                                        AjouteDebug("gereFentavanTest1 compare "+ mil2[j2].name);
                                        // No break here: if several children are named playlist
                                        // ignoring case, the last one's masterDb id is kept.
                                        if (mil2[j2].name.ToLower() == "playlist")
                                        {
                                            AjouteDebug("gereFentavanTest1 ici");
                                            maid = getmasterDbId(v, mil2[j2].compteur);
                                            AjouteDebug("gereFentavanTest1 masterdb trouvée!! " + getFullMediaItemName1(v, maid));
                                        }
                                    }
                                }
                                else
                                    AjouteDebug("gereFentavanTest1 nothing");
                                if (maid !=0)
                                {
                                    AjouteDebug("gereFentavanTest1 update se");
                                    SEItem s = seil[i];
                                    s.MediaItemID = maid;
                                    s.typeSEI = 5;
                                    DateTime dt = DateTime.Now;
                                    v.myTVTHelper.TVT.tvtEVW.updateSEItemSQL(ref s, v.tvtUser.Compteur);
                                    // The modification time is set on schedule id before the
                                    // level, read back with mode 0, is republished; the publish
                                    // result is not used.
                                    v.myTVTHelper.TVT.tvtEVW.updateScheduleLastModifiedSQL(id, dt);
                                    List<ScheduleLevels> schll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, id, 0, "");
                                    if (schll == null || schll.Count == 0)
                                    {
                                        AjouteDebug("gereFentavanTest1 cannot find sll");
                                    } else
                                    {
                                        ScheduleLevels scale = schll[0];
                                        scale.putArgument();
                                        string result = publishSchedule(v, 0, id, 0, scale, 0, 1, "", "", "", "");
                                    }
                                }
                                // Leaves the media search after the first name match, whether or
                                // not a masterDb was found.
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                AjouteDebug("gereFentavanTest1 no se");
            }
        }
        /// <summary>
        /// Depth-first walk of a schedule tree: the level itself is repaired first, then each child
        /// listed with mode 1 is walked the same way, so the recursion goes as deep as the tree.
        /// </summary>
        private void gereFentavanTest(myViewBag v,int headSlId)
        {
            gereFentavanTest1(v, headSlId);
            List<ScheduleLevels> ssll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, headSlId, 1, "");
            if(ssll !=null && ssll.Count > 0)
            {
                for (int i =0;i < ssll.Count;i++)
                {
                    gereFentavanTest(v, ssll[i].compteur);
                }
            }
        }

    }
}
