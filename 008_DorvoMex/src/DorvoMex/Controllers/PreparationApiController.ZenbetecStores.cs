/*
 * Handles three operations on the schedule tree. The first deletes a user under a fixed kind of
 * parent, together with that user's schedule level, content, playlist and design folders and
 * records, and its user records. The second reads, and optionally saves, the customer details
 * linked to a user's schedule level, syncing them with a remote customer service over HTTP. The
 * third pastes a copied schedule level under a new parent and publishes it. Each entry point takes
 * the request's view bag and a parameter object whose var and command fields carry the inputs and
 * are overwritten with the results. Permission gates return null, while later failures return the
 * parameter object with an error code. ClientFinal1ToSL and SLToClientFinal1 convert between the
 * remote customer record and the local schedule level, with 0 standing for an absent distributor
 * or installer id.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Http;
using System.Net;
using QuaviZo.sources;
using DorvoMex.Models;
using System.Text;
using System.IO;
using System.Web;
using System.Linq;
using System.Xml.Serialization;


namespace DorvoMex.Controllers
{


    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Deletes the user whose id arrives in var1, together with that user's schedule level,
        /// content and playlist folders, the design folder when its path checks out, and the user
        /// records. Access failures return null. Each later refusal sets its own error code in
        /// command1 and returns before anything is deleted, so all checks must stay ahead of the
        /// first delete. Success sets command1 to OK, and an exception yields error.
        /// </summary>
        private TVTAwesomiumParams deleteZenbetecStore(myViewBag v, TVTAwesomiumParams telrevexParams)
        {
            try
            {
                // The caller must be logged in, have a non-empty email and hold the schedule-edit
                // right; otherwise null is returned and the parameters are left unchanged.
                if (v == null || v.telrevexUser == null)
                {
                    return null;
                }
                if (v.userEmail == "")
                {
                    return null;
                }
                if (v.telrevexUser.R.rights[(int)UserRight.canEditSchedule] == 0)
                {
                    return null;
                }

                // The same id is used again at the end, when the user records themselves are
                // deleted.
                int level = telrevexParams.var1; //user to delete
                AjouteDebug("deleteZenbetecStore level=" + level);
                // The target's Admin field holds its parent user's id. An Admin of 0 means the
                // target has no parent and is refused as error1b, so a top-level user can never be
                // removed here.
                TELREVEXUser userToDelete = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(level);
                if (userToDelete == null)
                {
                    telrevexParams.command1 = "error1a";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                if (userToDelete.Admin == 0)
                {
                    telrevexParams.command1 = "error1b";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                // The parent must itself sit directly under one of three fixed user ids; any other
                // grandparent gives error1d.
                TELREVEXUser user = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(userToDelete.Admin);
                if (user == null)
                {
                    telrevexParams.command1 = "error1c";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                if (user.Admin == 1216 || user.Admin == 18 || user.Admin == 5253)
                {
                    AjouteDebug("createZenbetecStore masterUser is a child of GD or Menu Board");
                }
                else
                {
                    telrevexParams.command1 = "error1d";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                AjouteDebug("P2");
                // putArgument runs on the loaded user before verifieSiUserEstAccessible, the same
                // order getZenbetecCustomerDatas uses.
                userToDelete.putArgument();
                if (!verifieSiUserEstAccessible(v, userToDelete))
                {
                    telrevexParams.command1 = "error2";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                AjouteDebug("P3");
                // Deletion is allowed only when the configured media URL, lower-cased, contains
                // one of two host fragments, and only for a fixed list of caller emails. The email
                // test uses exact string equality, so an address that differs only in letter case
                // is refused with error2b.
                configuration c = HttpContext.Current.Application["Configuration"] as configuration;
                string mediasURL = c.mediasURL.ToLower();
                if (mediasURL.Contains("n6.hosting-one.example") || mediasURL.Contains("store.partner-one.example"))
                {
                }
                else
                {
                    telrevexParams.command1 = "error2a";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                AjouteDebug("P4");
                if (v.telrevexUser.email == "owner@hosting-two.example" || v.telrevexUser.email == "contact@partner-one.example" || v.telrevexUser.email == "support@hosting-one.example" || v.telrevexUser.email == "adm@hosting-one.example")
                {
                }
                else
                {
                    telrevexParams.command1 = "error2b";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                AjouteDebug("P5");
                //on efface les levels puis le TELREVEXUser
                int userSchedule = userToDelete.startingLevel;
                // Each pair holds the starting level of the target and of its parent for one tree:
                // schedule, playlists, content or designs. The paths built from these pairs are
                // compared below.
                int userSchedule1 = user.startingLevel;
                int userPlaylists = userToDelete.startingLevelDatabase;
                int userPlaylists1 = user.startingLevelDatabase;
                int userContent = userToDelete.startingLevelVideos;
                int userContent1 = user.startingLevelVideos;
                int userDesigns = userToDelete.startingLevelDesigns;
                int userDesigns1 = user.startingLevelDesigns;
                int userGroups = userToDelete.startingLevelGroups;
                int userGroups1 = user.startingLevelGroups;
                // The target's schedule path must equal the parent's path plus a backslash and the
                // target's name, which proves the target's level sits directly under the parent's.
                // For example, a parent path Root\Stores and a target named Shop1 require the
                // target path Root\Stores\Shop1; any other value stops with error2c.
                string level0 = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, userSchedule);
                string level1 = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, userSchedule1);
                level1 = level1 + "\\" + userToDelete.Name;
                AjouteDebug("ScheduleLevel to delete:" + level0);
                AjouteDebug("ScheduleLevel parent:" + level1);
                if (level1 != level0)
                {
                    telrevexParams.command1 = "error2c";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                // getFullMediaItemName1 paths are trimmed of trailing backslashes before the name
                // is appended. For example, Root\Lists\ from the parent becomes Root\Lists\Shop1
                // and is compared with the trimmed target path. A mismatch gives error2bc.
                string level2 = getFullMediaItemName1(v, userPlaylists, "");
                level2 = level2.TrimEnd(new char[] { '\\' });
                string level3 = getFullMediaItemName1(v, userPlaylists1, "");
                level3 = level3.TrimEnd(new char[] { '\\' });
                level3 = level3 + "\\" + userToDelete.Name;
                AjouteDebug("playlistLevel to delete:" + level2);
                AjouteDebug("playlistLevel parent:" + level3);
                if (level3 != level2)
                {
                    telrevexParams.command1 = "error2bc";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                // The same check runs for the content tree and is refused as error2d. This is the
                // last refusal, so every step after it deletes something.
                string level4 = getFullMediaItemName1(v, userContent, "");
                level4 = level4.TrimEnd(new char[] { '\\' });
                string level5 = getFullMediaItemName1(v, userContent1, "");
                level5 = level5.TrimEnd(new char[] { '\\' });
                level5 = level5 + "\\" + userToDelete.Name;
                AjouteDebug("mediaLevel to delete:" + level4);
                AjouteDebug("mediaLevel parent:" + level5);
                if (level5 != level4)
                {
                    telrevexParams.command1 = "error2d";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                // The schedule level is removed through scheduleLevelsDeleteLevel. The target's
                // schedule starting level is passed in var1 of a fresh parameter object, so the
                // caller's telrevexParams is not altered by that call.
                TELREVEXAwesomiumParams p = new TELREVEXAwesomiumParams();
                p.var1 = userSchedule;
                scheduleLevelsDeleteLevel(v, p);
                //media level
                string source = mediasDir + "\\videos\\" + level4;
                // The folder on disk is built from mediasDir, the media subfolder and the trimmed
                // tree path. A failed recursive delete is swallowed, so the database records below
                // are removed even when files remain on disk.
                AjouteDebug("delete source=" + source);
                try
                {
                    Directory.Delete(source, true);
                }
                catch { }
                // The content items are removed from the database. A MediaItems_Modif change is
                // then recorded for that level, with this machine's id and the caller's email, and
                // legalDocVerifeSiDoitMettreAJourFichier runs for the same level.
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.MediaItemsDelete(userContent, 1, v.telrevexUser.Compteur, source);
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, (int)ChangementStatutOperation.change, v.myTELREVEXHelper.TELREVEX.IDMachine, userContent, (int)ChangementTypeOperation.MediaItems_Modif, v.telrevexUser.email);
                legalDocVerifeSiDoitMettreAJourFichier(v, userContent);
                //database(playlists) level
                source = mediasDir + "\\misc\\databases\\" + level2;
                // The playlist database folder and its records follow the same pattern as the
                // content tree, without the legal document step.
                AjouteDebug("delete source=" + source);
                try
                {
                    Directory.Delete(source, true);
                }
                catch { }
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.MediaItemsDelete(userPlaylists, 1, v.telrevexUser.Compteur, source);
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, (int)ChangementStatutOperation.change, v.myTELREVEXHelper.TELREVEX.IDMachine, userPlaylists, (int)ChangementTypeOperation.MediaItems_Modif, v.telrevexUser.email);
                //design level
                string level6 = getFullMediaItemName1(v, userDesigns, "");
                level6 = level6.TrimEnd(new char[] { '\\' });
                string level7 = getFullMediaItemName1(v, userDesigns1, "");
                level7 = level7.TrimEnd(new char[] { '\\' });
                level7 = level7 + "\\" + userToDelete.Name;
                AjouteDebug("designLevel to delete:" + level6);
                AjouteDebug("designLevel parent:" + level7);
                // Unlike the other trees, a design path mismatch does not abort. The design folder
                // and records are simply left in place and the deletion carries on.
                if (level7 != level6)
                {
                    AjouteDebug("cannot delete designs");
                }
                else
                {
                    source = mediasDir + "\\designs\\" + level6;
                    AjouteDebug("delete source=" + source);
                    try
                    {
                        Directory.Delete(source, true);
                    }
                    catch { }
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.MediaItemsDelete(userDesigns, 1, v.telrevexUser.Compteur, source);
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, (int)ChangementStatutOperation.change, v.myTELREVEXHelper.TELREVEX.IDMachine, userDesigns, (int)ChangementTypeOperation.MediaItems_Modif, v.telrevexUser.email);
                }
                //user
                bool b = false;
                // The company's full user list is loaded to choose between a cascade and a single
                // delete: if any user has the target as its Admin, the target has children.
                List<TELREVEXUser> userl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, false, 0, 0, "");
                if (userl != null && userl.Count > 0)
                {
                    for (int r = 0; r < userl.Count; r++)
                    {
                        if (userl[r].Admin == level)
                        {//user worked for this user
                            b = true;
                            break;
                        }
                    }
                    if (b)
                    {//deleting user
                        // getAllChildUsers collects users starting from the target within the
                        // loaded list. When it returns more than 100 users, nothing is deleted,
                        // only logged, and command1 still ends as OK.
                        List<TELREVEXUser> l0 = getAllChildUsers(userToDelete, null, userl);
                        if (l0 != null && l0.Count > 0)
                        {
                            if (l0.Count > 100)
                            {
                                AjouteDebug("deleteUser too dangerous to delete so many users: " + l0.Count);
                            }
                            else
                            {
                                AjouteDebug("deleteUser must delete " + l0.Count + " users");
                                for (int i0 = 0; i0 < l0.Count; i0++)
                                {
                                    AjouteDebug("deleteUser name=" + l0[i0].Name + " email=" + l0[i0].email);
                                    // Entries with Compteur 0 are skipped, so TELREVEXUserDelete
                                    // is never called with id 0.
                                    if (l0[i0].Compteur != 0) 
                                    {
                                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserDelete(l0[i0].Compteur);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {//FIX19_08_04 simple delete of single user
                        // With no children, only the target's own user record is deleted, using
                        // its id.
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserDelete(level);
                    }
                }
                else    
                {
                    // An empty or missing user list deletes no user record. The levels and folders
                    // above are already gone, and command1 is still set to OK.
                    AjouteDebug("deleteUser userl=null!");
                }

                telrevexParams.command1 = "OK";
                return telrevexParams;

            }
            catch (Exception er)
            {
                AjouteDebug("deleteZenbetecStore Exception error:" + er.Message);
            }
            // Reached only after an exception, since every other path has already returned.
            telrevexParams.command1 = "error";
            return telrevexParams;
        }

        /// <summary>
        /// Copies a remote customer record onto a schedule level. Every text field is trimmed, a
        /// null text becomes an empty string, and a missing distributor or installer id becomes 0,
        /// so SL never holds null in these fields. The jjID link is overwritten with the record's
        /// id. An exception is only logged and can leave SL partly filled.
        /// </summary>
        private void ClientFinal1ToSL(myViewBag v, ClientFinal1 c, ScheduleLevels SL) 
        {
            try
            {
                SL.jjID = c.ClientFinalId;
                if (c.Societe != null) 
                {
                    SL.Societe = c.Societe.Trim(); 
                }
                else 
                {
                    SL.Societe = ""; 
                }
                if (c.Adresse != null)
                {
                    SL.adresse = c.Adresse.Trim();
                }
                else
                {
                    SL.adresse = "";
                }
                if (c.CP != null)
                {
                    SL.codePostal = c.CP.Trim();
                }
                else
                {
                    SL.codePostal = "";
                }
                if (c.Ville != null)
                {
                    SL.ville = c.Ville.Trim();
                }
                else
                {
                    SL.ville = "";
                }
                if (c.Pays != null)
                {
                    SL.pays = c.Pays.Trim();
                }
                else
                {
                    SL.pays = "";
                }
                if (c.Contact != null)
                {
                    SL.clientName = c.Contact.Trim();
                }
                else
                {
                    SL.clientName = "";
                }
                if (c.Mail_Contact != null)
                {
                    SL.clientMail = c.Mail_Contact.Trim();
                }
                else
                {
                    SL.clientMail = "";
                }
                if (c.TelFixe != null)
                {
                    SL.clientTel = c.TelFixe.Trim();
                }
                else
                {
                    SL.clientTel = "";
                }
                if (c.TelMobile != null)
                {
                    SL.clientPortable = c.TelMobile.Trim();
                }
                else
                {
                    SL.clientPortable = "";
                }
                if (c.Contact_Administratif != null)
                {
                    SL.adminName = c.Contact_Administratif.Trim();
                }
                else
                {
                    SL.adminName = "";
                }
                if (c.Mail_Contact_A != null)
                {
                    SL.adminMail = c.Mail_Contact_A.Trim();
                }
                else
                {
                    SL.adminMail = "";
                }
                if (c.TelFixe_Contact_A != null)
                {
                    SL.adminTel = c.TelFixe_Contact_A.Trim();
                }
                else
                {
                    SL.adminTel = "";
                }
                if (c.TelMobile_Contact_A != null)
                {
                    SL.adminPortable = c.TelMobile_Contact_A.Trim();
                }
                else
                {
                    SL.adminPortable = "";
                }
                if (c.Commentaires != null) 
                {
                    SL.commentaires = c.Commentaires.Trim(); 
                }
                else 
                {
                    SL.commentaires = ""; 
                }
                // 0 marks "no distributor" here; SLToClientFinal1 relies on this to skip the id on
                // the way back.
                if (c.DistributeurId.HasValue)
                {
                    SL.DistributeurId = c.DistributeurId.Value; 
                }
                else 
                {
                    SL.DistributeurId = 0; 
                }
                if (c.InstallateurId.HasValue)
                {
                    SL.InstallateurId = c.InstallateurId.Value; 
                }
                else 
                {
                    SL.InstallateurId = 0; 
                }
            }
            catch (Exception er)
            {
                AjouteDebug("dClientFinal1ToSL Exception error:" + er.Message);
            }
        }

        /// <summary>
        /// Reverse copy, from a schedule level to a customer record, for sending to the remote
        /// service. Text is copied as it is, without trimming. A distributor or installer id of 0
        /// is not written, so c keeps whatever value it already held, and callers can still set
        /// those ids after this call.
        /// </summary>
        private void SLToClientFinal1(myViewBag v, ScheduleLevels SL, ClientFinal1 c) 
        {
            try
            {
                c.ClientFinalId = SL.jjID;
                c.Societe = SL.Societe;
                c.Adresse = SL.adresse;
                c.CP = SL.codePostal;
                c.Ville = SL.ville;
                c.Pays = SL.pays;
                c.Contact = SL.clientName;
                c.Mail_Contact = SL.clientMail;
                c.TelFixe = SL.clientTel;
                c.TelMobile = SL.clientPortable;
                c.Contact_Administratif = SL.adminName;
                c.Mail_Contact_A = SL.adminMail;
                c.TelFixe_Contact_A = SL.adminTel;
                c.TelMobile_Contact_A = SL.adminPortable;
                c.Commentaires = SL.commentaires;
                if (SL.DistributeurId != 0) 
                {
                    c.DistributeurId = SL.DistributeurId; 
                }
                if (SL.InstallateurId != 0) 
                {
                    c.InstallateurId = SL.InstallateurId; 
                }
            }
            catch (Exception er)
            {
                AjouteDebug("dClientFinal1ToSL Exception error:" + er.Message);
            }
        }

        /// <summary>
        /// Reads, and when var2 is 1 also saves, the customer details linked to the schedule level
        /// of the user id in var1. The details come back in command1 to command6, with the remote
        /// customer id in var1. A refused access returns null, while data problems set the error
        /// field and return the parameters. The local level is written only when something changed
        /// or no customer is linked yet.
        /// </summary>
        private TVTAwesomiumParams getZenbetecCustomerDatas(myViewBag v, TVTAwesomiumParams telrevexParams)//FIX19_08_05_7
        {
            try
            {
                // error is cleared first so that a leftover value from the caller cannot be read
                // as a failure.
                telrevexParams.error = "";
                int level = telrevexParams.var1;//user
                if (v.userEmail == "")
                {
                    return null;
                }
                if (v.telrevexUser.R.rights[(int)UserRight.canEditSchedule] == 0)
                {
                    return null;
                }
                // mode picks the deployment rules from the configured media URL: 1 for the first
                // host fragment with a fixed list of caller emails, 2 for a second host with one
                // caller email, and 0 for a third host with another single email. Any other host
                // or caller returns null. The mode later selects the hierarchy check, the customer
                // id excluded from saving, and the installer id for new customers.
                int mode = 0;
                configuration c = HttpContext.Current.Application["Configuration"] as configuration;
                string mediasURL = c.mediasURL.ToLower();
                if (mediasURL.Contains("store.partner-one.example"))
                {
                    mode = 1;
                    if (v.telrevexUser.email == "owner@hosting-two.example" || v.telrevexUser.email == "contact@partner-one.example" || v.telrevexUser.email == "support@hosting-one.example" || v.telrevexUser.email == "adm@hosting-one.example")
                    { 
                    }
                    else
                    {
                        AjouteDebug("getZenbetecCustomerDatas only owner or gd user");
                        return null;
                    }
                }
                else if (mediasURL.Contains("prod8.hosting-two.example") && v.telrevexUser.email == "AD@hosting-two.example")
                {
                    mode = 2;
                }
                else if (mediasURL.Contains("n6.hosting-one.example"))
                {
                    if (v.telrevexUser.email == "owner@hosting-two.example")
                    {
                        mode = 0;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
                AjouteDebug("getZenbetecCustomerDatas level=" + level + " mode=" + mode);
                // Three generations are loaded: the target, its parent through Admin, and the
                // grandparent through the parent's Admin. A missing grandparent only changes the
                // log line here, but modes 0 and 2 require it below.
                TELREVEXUser userToDelete = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(level);
                if (userToDelete == null)
                {
                    AjouteDebug("getZenbetecCustomerDatas no User");
                    return null;
                }
                if (userToDelete.Admin == 0)
                {
                    AjouteDebug("getZenbetecCustomerDatas no admin");
                    return null;
                }
                userToDelete.putArgument();
                if (!verifieSiUserEstAccessible(v, userToDelete))
                {
                    AjouteDebug("getZenbetecCustomerDatas user no accessible");
                    return null;
                }
                TELREVEXUser user = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(userToDelete.Admin);
                if (user == null)
                {
                    AjouteDebug("getZenbetecCustomerDatas cannot admin user");
                    return null;
                }
                TELREVEXUser user0 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(user.Admin);
                if (user0 != null)
                {
                    AjouteDebug("getZenbetecCustomerDatas user:" + userToDelete.Name + " masterUser=" + user.Name + " headMasterUser=" + user0.Name);
                }
                else
                {
                    AjouteDebug("getZenbetecCustomerDatas user:" + userToDelete.Name + " masterUser=" + user.Name);
                }
                // Each mode demands a different place in the hierarchy. Mode 1 needs the parent's
                // Admin to equal a fixed id, mode 2 needs the grandparent's own id to equal a
                // fixed id, and mode 0 needs the grandparent's Admin to equal a fixed id. Failing
                // the check returns null.
                switch (mode)
                {
                    case 1://gd8
                        {
                            if (user.Admin == 1216/*gd*/)
                            {
                                AjouteDebug("getZenbetecCustomerDatas masterUser is a child of GD");
                            }
                            else
                            {
                                AjouteDebug("getZenbetecCustomerDatas masterUser is NOT a child of GD or Menu Board");
                                return null;
                            }
                            break;
                        }
                    case 2://prod8
                        {
                            if (user0 != null)
                            {
                                if (user0.Compteur == 2572/*distrib*/)
                                {
                                    AjouteDebug("getZenbetecCustomerDatas prod8 headMasterUser is Distributeurs");
                                }
                                else
                                {
                                    AjouteDebug("getZenbetecCustomerDatas prod8 headMasterUser is NOT Distributeurs");
                                    return null;
                                }
                            }
                            else
                            {
                                AjouteDebug("getZenbetecCustomerDatas prod8 headMasterUser=null!");
                                return null;
                            }
                            break;
                        }
                    case 0://n6
                        {
                            if (user0 != null)
                            {
                                if (user0.Admin == 989/*distrib*/)
                                {
                                    AjouteDebug("getZenbetecCustomerDatas n6 headMasterUser is a child of Distributeurs");
                                }
                                else
                                {
                                    AjouteDebug("getZenbetecCustomerDatas n6 headMasterUser is NOT a child of Distributeurs");
                                    return null;
                                }
                            }
                            else
                            {
                                AjouteDebug("getZenbetecCustomerDatas n6 headMasterUser=null!");
                                return null;
                            }
                            break;
                        }
                    default:
                        return null;
                }
                int userSchedule = userToDelete.startingLevel;
                int userSchedule1 = user.startingLevel;
               
                string level0 = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, userSchedule);
                string level1 = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, userSchedule1);
                level1 = level1 + "\\" + userToDelete.Name;
                AjouteDebug("getZenbetecCustomerDatas schedule level" + level0);
                AjouteDebug("getZenbetecCustomerDatas schedule level from parent:" + level1);
                // A schedule path mismatch is only logged here, unlike in deleteZenbetecStore, so
                // the details are still read and can be saved.
                if (level1 != level0)
                {
                    AjouteDebug("getZenbetecCustomerDatas not same schedule level: " + level0 + " and " + level1);
                }
                int myScheduleLevel = userSchedule;
                // The target's starting schedule level must come back as exactly one record; none
                // or several gives error3. putArgument is applied before its fields are read.
                List<ScheduleLevels> SLl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, myScheduleLevel, 0, "");
                if (SLl == null || SLl.Count != 1)
                {
                    telrevexParams.error = "error3";
                    AjouteDebug(telrevexParams.error);
                    return telrevexParams;
                }
                ScheduleLevels SL = SLl[0];
                SL.putArgument();
                // Mode 1 also loads the level named by SL.level. It gives error4 when that cannot
                // be loaded as a single record, and error5 unless that record's own level is one
                // of two fixed values. Other modes skip this check.
                switch (mode)
                {
                    case 1://gd8
                        {
                            SLl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, SL.level, 0, "");
                            if (SLl == null || SLl.Count != 1)
                            {
                                telrevexParams.error = "error4";
                                AjouteDebug(telrevexParams.error);
                                return telrevexParams;
                            }
                            ScheduleLevels SL0 = SLl[0];
                            if (SL0.level == 1803 || SL0.level == 220) { }
                            else
                            {
                                telrevexParams.error = "error5";
                                AjouteDebug(telrevexParams.error);
                                return telrevexParams;
                            }                           
                            break;
                        }
                }

                // A linked customer is refreshed from the remote service first, so a read returns
                // the remote values and a save compares the caller's input against them. The reply
                // is XML for a list of ClientFinal1, of which only the first entry is used. An
                // empty list logs the raw reply and keeps the local values.
                if (SL.jjID != 0)
                {
                    using (var client = new WebClient())
                    {
                        var values = new NameValueCollection();
                        string dt = SL.jjID.ToString();
                        values.Add("idclient", dt);

                        var response = client.UploadValues("http://ns1.hosting-one.example/basetvt/ClientFinals/LitClient", values);
                        var ms = new MemoryStream(response);

                        var serializer = new XmlSerializer(typeof(List<ClientFinal1>));
                        List<ClientFinal1> l = (List<ClientFinal1>)serializer.Deserialize(ms);
                        if (l != null && l.Count > 0)
                        {
                            ClientFinal1ToSL(v, l[0], SL);
                        }
                        else
                        {
                            string s = Encoding.UTF8.GetString(response);
                            AjouteDebug("getZenbetecCustomerDatas ERROR! str=" + s);
                        }
                    }
                }
                // This id is excluded from saving: a level linked to 2399 in modes 0 and 1, or to
                // 4558 in mode 2, can be read but never changed here.
                int zenbetecCustomerCode = 2399;//gd8
                switch (mode)
                {
                    case 1:
                        {
                            zenbetecCustomerCode = 2399;//gd8
                            break;
                        }
                    case 2:
                        {
                            zenbetecCustomerCode = 4558;//prod8
                            break;
                        }
                }
                // Saving compares each incoming field with SL and records whether anything
                // differs. An unchanged form with an existing customer id therefore causes no
                // remote or local write.
                if (telrevexParams.var2 == 1 && SL.jjID != zenbetecCustomerCode)
                {
                    bool changes = false;//detect if need to update record
                    if (SL.Societe != telrevexParams.command1)
                    {
                        SL.Societe = telrevexParams.command1;
                        changes = true;
                    }
                    if (SL.clientMail != telrevexParams.command3)
                    {
                        SL.clientMail = telrevexParams.command3;
                        changes = true;
                    }
                    if (SL.adresse != telrevexParams.command4)
                    {
                        SL.adresse = telrevexParams.command4;
                        changes = true;
                    }
                    if (SL.commentaires != telrevexParams.command6)
                    {
                        SL.commentaires = telrevexParams.command6;
                        changes = true;
                    }
                    // command2 holds the contact name, a skipped slot, the fixed phone and an
                    // optional mobile, separated by semicolons, matching the output built at the
                    // end. For example, Ann;;0102;0607 sets name Ann, phone 0102 and mobile 0607,
                    // while Ann;;0102 clears the mobile. Fewer than three parts stops with an
                    // error.
                    var items = telrevexParams.command2.Split(';').ToList();
                    if (items != null && items.Count > 2)
                    {
                        if (SL.clientName != items[0])
                        {
                            SL.clientName = items[0];
                            changes = true;
                        }
                        if (SL.clientTel != items[2])
                        {
                            SL.clientTel = items[2];
                            changes = true;
                        }
                        if (items.Count > 3)
                        {
                            if (SL.clientPortable != items[3])
                            {
                                SL.clientPortable = items[3];
                                changes = true;
                            }
                        }
                        else
                        {
                            if (SL.clientPortable != "")
                            {
                                SL.clientPortable = "";
                                changes = true;
                            }
                        }
                    }
                    else
                    {
                        // Returning here leaves any fields already assigned to SL in memory only;
                        // nothing is saved.
                        telrevexParams.error = "not enough datas in command2";
                        AjouteDebug(telrevexParams.error);
                        return telrevexParams;
                    }
                    // command5 holds the city, postal code and an optional country. For example,
                    // Town;12345 sets the first two and clears the country. Fewer than two parts
                    // stops with an error.
                    items = telrevexParams.command5.Split(';').ToList();
                    if (items != null && items.Count > 1)
                    {
                        if (SL.ville != items[0])
                        {
                            SL.ville = items[0];
                            changes = true;
                        }
                        if (SL.codePostal != items[1])
                        {
                            SL.codePostal = items[1];
                            changes = true;
                        }
                        if (items.Count > 2)
                        {
                            if (SL.pays != items[2])
                            {
                                SL.pays = items[2];
                                changes = true;
                            }
                        }
                        else
                        {
                            if (SL.pays != "")
                            {
                                SL.pays = "";
                                changes = true;
                            }
                        }
                    }
                    else
                    {
                        telrevexParams.error = "not enough datas in command5";
                        AjouteDebug(telrevexParams.error);
                        return telrevexParams;
                    }
                    // A write happens when a field changed or no customer is linked yet, and only
                    // when the company name is non-empty, since that name is what finds or creates
                    // the remote customer.
                    if (changes || SL.jjID == 0)
                    {
                        if (SL.Societe != "")
                        {
                            if (SL.jjID == 0)
                            {
                                // With no linked id, the whole remote customer list is fetched.
                                // The first entry whose company name matches, ignoring case, is
                                // copied onto SL, which also sets jjID and replaces the values
                                // just taken from the caller. n keeps that id for the test below.
                                int n = 0;
                                using (var client = new WebClient())
                                {
                                    var values = new NameValueCollection();
                                    var response = client.UploadValues("http://ns1.hosting-one.example/basetvt/ClientFinals/LitClients", values);
                                    var ms = new MemoryStream(response);

                                    var serializer = new XmlSerializer(typeof(List<ClientFinal1>));
                                    List<ClientFinal1> l = (List<ClientFinal1>)serializer.Deserialize(ms);
                                    if (l != null && l.Count > 0)
                                    {
                                        for (int i = 0; i < l.Count; i++)
                                        {
                                            if (string.Compare(l[i].Societe, SL.Societe, StringComparison.OrdinalIgnoreCase) == 0)
                                            {
                                                n = l[i].ClientFinalId;
                                                ClientFinal1ToSL(v, l[i], SL);
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        string s = Encoding.UTF8.GetString(response);
                                        AjouteDebug("getZenbetecCustomerDatas ERROR! str1=" + s);
                                    }
                                }
                                // A new remote customer is created only when no match exists and
                                // the mode is not 0. In mode 0 the level is saved locally, still
                                // without a customer id.
                                if (n == 0 && mode!=0)//create new customer
                                {
                                    ClientFinal1 cf = new ClientFinal1();
                                    SLToClientFinal1(v, SL, cf);
                                    using (var client = new WebClient())
                                    {
                                        // The record is sent as its XML text, UTF-8 encoded and
                                        // then Base64 encoded, in the objclient form field. The
                                        // distributor id is fixed and the installer id depends on
                                        // the mode; both are set after SLToClientFinal1, so they
                                        // override the copied values.
                                        cf.DistributeurId = 9;
                                        if(mode == 1)cf.InstallateurId = 1083;
                                        if(mode == 2)cf.InstallateurId = 1051;
                                        string s= cf.saveMyXMLToString();
                                        byte[] bytes = Encoding.UTF8.GetBytes(s);
                                        var base64String = Convert.ToBase64String(bytes);
                                        var values = new NameValueCollection();
                                        values.Add("objclient", base64String);
                                        var response = client.UploadValues("http://ns1.hosting-one.example/basetvt/ClientFinals/EnregClient", values);
                                        string s3 = Encoding.UTF8.GetString(response);
                                        AjouteDebug("getZenbetecCustomerDatas nouveau client=" + s3);
                                        // The reply is parsed into ResultatJJ3. The returned
                                        // customer is copied back onto SL only when the status is
                                        // not echec and lower-cases to ok.
                                        ResultatJJ3 r3 = new ResultatJJ3();
                                        r3 = r3.loadFromString(s3);
                                        if (r3 != null)
                                        {
                                            if (r3.statut != "echec")
                                            {
                                                if (r3.statut.ToLower() == "ok")
                                                {
                                                    AjouteDebug("getZenbetecCustomerDatas nouveau client succes!!");
                                                    // When the reply carries id 0, the id is read from
                                                    // the message text after the n° marker: the marker's
                                                    // two characters plus one more are skipped, and the
                                                    // characters up to the next space are parsed. A
                                                    // message containing n° 1234 created yields 1234. If
                                                    // no space follows, or the text is not a number, the
                                                    // id stays 0.
                                                    if (r3.client.ClientFinalId == 0)
                                                    {
                                                        AjouteDebug("getZenbetecCustomerDatas id=0 message=" + r3.message);
                                                        int first = r3.message.IndexOf("n°");
                                                        if (first != -1)
                                                        {
                                                            string s9 = r3.message.Substring(first + 3);
                                                            first = s9.IndexOf(" ");
                                                            if (first != -1)
                                                            {
                                                                try
                                                                {
                                                                    r3.client.ClientFinalId = int.Parse(s9.Substring(0, first));
                                                                }
                                                                catch{}
                                                            }
                                                            AjouteDebug("getZenbetecCustomerDatas trouvé " + r3.client.ClientFinalId);
                                                        }
                                                    }
                                                    ClientFinal1ToSL(v, r3.client, SL);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A linked customer is updated with the same encoded post. A
                                // successful reply is copied back onto SL; otherwise SL keeps the
                                // caller's values.
                                ClientFinal1 cf = new ClientFinal1();
                                SLToClientFinal1(v, SL, cf);
                                using (var client = new WebClient())
                                {
                                    string s = cf.saveMyXMLToString();
                                    byte[] bytes = Encoding.UTF8.GetBytes(s);
                                    var base64String = Convert.ToBase64String(bytes);
                                    var values = new NameValueCollection();
                                    values.Add("objclient", base64String);
                                    var response = client.UploadValues("http://ns1.hosting-one.example/basetvt/ClientFinals/EnregClient", values);
                                    string s3 = Encoding.UTF8.GetString(response);
                                    AjouteDebug("getZenbetecCustomerDatas nouveau client=" + s3);
                                    ResultatJJ3 r3 = new ResultatJJ3();
                                    r3 = r3.loadFromString(s3);
                                    if (r3 != null)
                                    {
                                        if (r3.statut != "echec")
                                        {
                                            if (r3.statut.ToLower() == "ok")
                                            {
                                                AjouteDebug("getZenbetecCustomerDatas nouveau client succes!!");
                                                ClientFinal1ToSL(v, r3.client, SL);
                                            }
                                        }
                                    }
                                }
                            }
                            // The local level is written whatever the remote outcome. faitArgument
                            // runs first, as the counterpart of the putArgument done after
                            // loading.
                            SL.faitArgument();
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdate(SL, v.telrevexUser.Compteur);
                        }
                    }
                }
                // The reply always reflects SL as it stands: remote values after a read, merged
                // values after a save. command2 is rebuilt with an empty second slot so it can be
                // sent back unchanged in a later save. var1 carries the remote customer id, or 0
                // when none is linked.
                telrevexParams.command1 = SL.Societe;
                telrevexParams.command2 = SL.clientName + ";;" + SL.clientTel + ";" + SL.clientPortable;
                telrevexParams.command3 = SL.clientMail;
                telrevexParams.command4 = SL.adresse;
                telrevexParams.command5 = SL.ville + ";" + SL.codePostal + ";" + SL.pays;
                telrevexParams.command6 = SL.commentaires;
                telrevexParams.var1 = SL.jjID;
            }
            catch (Exception er)
            {
                // On an exception, the parameters are returned with error set to exception, along
                // with whatever fields were already filled.
                telrevexParams.error = "exception";
                AjouteDebug("deleteZenbetecStore Exception error:" + er.Message);
            }
            return telrevexParams;
        }

        /// <summary>
        /// Copies the schedule level in var1 under the parent in var2, using the name in command1,
        /// then publishes the copy. Both levels must be editable by the caller; otherwise null is
        /// returned.
        /// </summary>
        private TVTAwesomiumParams pasteScheduleLevel(myViewBag v, TVTAwesomiumParams telrevexParams)
        {
            try
            {
                if (v == null || v.telrevexUser == null)
                {
                    return null;
                }
                if (v.userEmail == "")
                {
                    return null;
                }
                if (v.telrevexUser.R.rights[(int)UserRight.canEditSchedule] == 0)
                {
                    return null;
                }
                int id = telrevexParams.var1; //item copied
                int id1 = telrevexParams.var2; //new parent
                string name = telrevexParams.command1;

                if(!verifieSiScheduleLevelEstAccessible(v, id, (int)canEditScheduleLevel.cannot_edit_own_group_and_lower_levels_only))
                {
                    AjouteDebug("pasteScheduleLevel id=" + id + " not accessible for user " + v.userEmail);
                    return null;
                }
                if (!verifieSiScheduleLevelEstAccessible(v, id1, (int)canEditScheduleLevel.cannot_edit_own_group_and_lower_levels_only))
                {
                    AjouteDebug("pasteScheduleLevel id=" + id1 + " not accessible for user " + v.userEmail);
                    return null;
                }
                // pasteScheduleLevel1 receives the full list of the company's levels and returns
                // the id of the new level.
                List<ScheduleLevels> SLl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsList(v.myTELREVEXHelper.TELREVEX.myCompanyID,v.telrevexUser);
                if (SLl != null && SLl.Count>0)
                {
                    int out1 = pasteScheduleLevel1(v, SLl, id, id1, name, true);

                    ScheduleLevels SL = null;
                    // The new level is reloaded by id before publishing. If it cannot be found,
                    // only a log line is written, and the method still reports success with that
                    // id.
                    List<ScheduleLevels> SLl1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, out1, 0, "");
                    if (SLl1 == null || SLl1.Count == 0)
                    {
                        AjouteDebug("createLegalSolution cannot find scheduleLevel " + out1);
                    }
                    else
                    {
                        SL = SLl1[0];
                        SL.putArgument();
                        DateTime now = DateTime.Now;
                        //change: we save the last modified dates now because when we publish and the player sees the changes
                        //it goes to the server to download the server changes. Since this auto publish occurs in a thread it is possible
                        //that the upload schedule is called before the database changes finish to update the schedulelevel dates
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleLastModifiedSQL(out1, now);
                        publishSchedule(v, 0, out1, 0, SL, 0, 1, "", "", "", "");
                    }
                    telrevexParams.command1 = "success";
                    telrevexParams.var1 = out1;
                    return telrevexParams;
                }
            }
            catch (Exception er)
            {
                AjouteDebug("pasteScheduleLevel Exception error:" + er.Message);
            }
            // Reached when the level list is empty or an exception occurred.
            telrevexParams.command1 = "error";
            return telrevexParams;
        }

 
       
    }

 
}
