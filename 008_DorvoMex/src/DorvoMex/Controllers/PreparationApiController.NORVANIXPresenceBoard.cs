/*
 * Sets up per-store content from fixed templates and switches a remote relay. Both builder methods
 * derive a store name from the head schedule level and find the store's folder under the user's
 * starting database level by name or by an id in tvtParams. They then make sure a
 * Projet_Specifique child exists, copy a template directory into it, and copy and publish a
 * template schedule level under mySlspe. Results go back through tvtParams: command1 becomes "OK"
 * or "error", and var2 carries the database store id. Items made by paste calls are found again by
 * re-listing their parent level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.IO;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Steps run in a fixed order: resolve the store name, find the store on the media side and
        /// chain four media levels, find it on the database side, copy the template directory,
        /// relink its two XML tables, then copy and publish the template schedule level. Each
        /// failed lookup logs a message and returns with command1 "error". Anything created before
        /// the failure stays in place.
        /// </summary>
        private TVTAwesomiumParams createNORVANIXTableauDePresence(myViewBag v, TVTAwesomiumParams tvtParams, ScheduleLevels mySlHead, ScheduleLevels mySlspe)
        {
            try
            {
                AjouteDebug("createNORVANIXTableauDePresence name=" + mySlHead.name);

                // These are the fixed copy source and the name every copy gets. destParent places
                // the copy directly under mySlspe, which is also the level searched later for an
                // existing copy.
                int sourceLevel = 15345;
                int destParent = mySlspe.compteur; // rubrique NORVANIX
                string newName = "Tableau_Presence_V2";


                // The three checks run in sequence, and each later match overwrites magasin, so a
                // " - " separator wins over either prefix.
                String magasin = "";
                if (mySlHead.name.ToLower().StartsWith("norvanix_"))
                {
                    magasin = mySlHead.name.Substring(5);
                }
                if (mySlHead.name.ToLower().StartsWith("ikeadm_"))
                {
                    magasin = mySlHead.name.Substring(7);
                }

                // Example: "Store - North_Hall" gives pos 5 and magasin "North_Hall". Lowering and
                // replacing underscores below then give "north hall".
                int pos = mySlHead.name.IndexOf(" - ");

                if (pos!=-1)
                {
                    magasin = mySlHead.name.Substring(pos + 3);

                }

                // With no known prefix and no separator, magasin stays empty. Stopping here
                // matters because Contains("") is true for every name, so the searches below would
                // otherwise take the first child.
                if (magasin=="")
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find name");
                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                // Child names get the same lowering and '_'-to-space treatment before Contains, so
                // "north hall" matches a child named "NORVANIX_North_Hall".
                magasin = magasin.ToLower();
                magasin = magasin.Replace('_', ' ');
                AjouteDebug("createNORVANIXTableauDePresence magasin name=" + magasin);

                // lecture du niveau media NORVANIX pour trouver le magasin

                MediaItems miDatabase = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser.startingLevelVideos);
                // The starting media item is fetched only to confirm it exists; the store search
                // uses the listing of its children.
                if (miDatabase == null)
                {

                    AjouteDebug("createNORVANIXTableauDePresence cannot find head Media id=" + v.tvtUser.startingLevelVideos);

                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                // Only direct children of the starting media level are candidates. The list must
                // be non-empty even when var3 supplies the store id directly.
                List<MediaItems> mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser.startingLevelVideos, null, "", false, "");

                if (mil == null || mil.Count == 0)
                {

                    AjouteDebug("createNORVANIXTableauDePresence cannot find milM");

                    tvtParams.command1 = "error";
                    return tvtParams;
                }
                MediaItems storeM = null;


                // si magasin direct
                if (tvtParams.var3 != 0)
                {


                    storeM = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, tvtParams.var3);

                }
                else
                { 
                    // The first child whose normalized name contains the search term wins. With
                    // children "north hall" and "north hall annex", the order of the returned list
                    // decides which one is used.
                    for (int ii = 0; ii < mil.Count; ii++)
                    {
                        String name2 = mil[ii].name.ToLower();
                        name2 = name2.Replace('_', ' ');

                        String magasin2 = magasin;
                        // The short store name "bs" is searched as "bureau de service" on the
                        // media side only. The database search below uses magasin unchanged.
                        if (magasin.ToLower()=="bs")
                            magasin2 = "bureau de service";


                        AjouteDebug("createNORVANIXTableauDePresence compare " + name2 + " name=" + magasin + " name2=" + magasin2);

                        if (name2.ToLower().Contains(magasin2))
                        {

                            AjouteDebug("createNORVANIXTableauDePresence found storeM:" + mil[ii].name + " id=" + mil[ii].Compteur);

                            storeM = mil[ii];

                            break;
                        }
                    }
                }
                // storeM is null both when no child matched and when the id given in var3 was not
                // found.
                if (storeM == null)
                {

                    AjouteDebug("createNORVANIXTableauDePresence cannot find storeMiM");

                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                // on teste/crée le niveau Projet_Specifique

                MediaItems specificMiM = testeOuCreeNiveauMediaOuDatabase(v, storeM.compteur, 1, "Projet_Specifique");
                if (specificMiM == null)
                {

                    AjouteDebug("createNORVANIXTableauDePresence cannot find specificMiM");

                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                // on crée / teste le niveau RH

                MediaItems specificMiM2 = testeOuCreeNiveauMediaOuDatabase(v, specificMiM.compteur, 1, "RH");
                if (specificMiM2 == null)
                {

                    AjouteDebug("createNORVANIXTableauDePresence cannot find specificMiM2");

                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                // on crée / teste le niveau Tableau de Presence
                MediaItems specificMiM3 = testeOuCreeNiveauMediaOuDatabase(v, specificMiM2.compteur, 1, "Tableau de Presence");
                if (specificMiM3 == null)
                {

                    AjouteDebug("createNORVANIXTableauDePresence cannot find specificMiM3");

                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                // on crée / teste le niveau Photos des collaborateurs
                MediaItems specificMiM4 = testeOuCreeNiveauMediaOuDatabase(v, specificMiM3.compteur, 1, "Photos des collaborateurs");
                if (specificMiM4 == null)
                {

                    AjouteDebug("createNORVANIXTableauDePresence cannot find specificMiM4");

                    tvtParams.command1 = "error";
                    return tvtParams;
                }


                // lecture du niveau Database NORVANIX pour trouver le magasin


                MediaItems miDatabase2 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser.startingLevelDatabase);
                // The database side repeats the store search from the user's starting database
                // level, independently of the media store found above. The root item is only
                // checked for existence.
                if (miDatabase2 == null)
                {

                    AjouteDebug("createNORVANIXTableauDePresence cannot find head Database id=" + v.tvtUser.startingLevelDatabase);

                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                List<MediaItems> mil2 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser.startingLevelDatabase, null, "", false, "");
                if (mil2 == null || mil2.Count == 0)
                {

                    AjouteDebug("createNORVANIXTableauDePresence cannot find mil");

                    tvtParams.command1 = "error";
                    return tvtParams;
                }
                MediaItems storeMi = null;

                // si magasin direct
                if (tvtParams.var2 != 0)
                {


                    storeMi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, tvtParams.var2);

                }
                else
                {

                    for (int ii = 0; ii < mil2.Count; ii++)
                    {
                        String name2 = mil2[ii].name.ToLower();
                        name2 = name2.Replace('_', ' ');


                        if (name2.ToLower().Contains(magasin))
                        {
                            AjouteDebug("createNORVANIXTableauDePresence found store:" + mil2[ii].name + " id=" + mil2[ii].Compteur);

                            storeMi = mil2[ii];

                            break;
                        }
                    }

                }

                if (storeMi == null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find storeMi");
                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                // An empty child list is an error here, so a store folder with no children at all
                // never reaches the Projet_Specifique creation branch.
                List<MediaItems> miShop2 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, storeMi.compteur, null, "", false, "");
                if (miShop2 == null || miShop2.Count == 0)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find mil2");
                    tvtParams.command1 = "error";
                    return tvtParams;

                }
                MediaItems storeMi2 = null;
                for (int ii = 0; ii < miShop2.Count; ii++)
                {
                    // The match is exact after lowering, so "Projet Specifique" with a space would
                    // not count and a second folder would be created.
                    if (miShop2[ii].name.ToLower()=="projet_specifique")
                    {
                        storeMi2 = miShop2[ii];
                        break;
                    }

                }

                if (storeMi2 == null)
                {
                    // createMediaItemsDirectory returns the new id, with 0 meaning failure. The
                    // item is then read back by that id.
                    int sMmic = v.myTVTHelper.createMediaItemsDirectory(storeMi.compteur, 5, "Projet_Specifique", false);
                    if (sMmic == 0)
                    {
                        AjouteDebug("createNORVANIXTableauDePresence cannot create Projet_Specifique");
                        tvtParams.command1 = "error";
                        return tvtParams;
                    }
                    storeMi2 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, sMmic);
                }
                // This covers a failed read-back of a freshly created Projet_Specifique.
                if (storeMi2 == null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find specificMi");
                    tvtParams.command1 = "error";
                    return tvtParams;

                }

                List<MediaItems> miShop3 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, storeMi2.compteur, null, "", false, "");
                MediaItems storeMi3 = null;
                // Unlike the store listing, a null or empty listing here is allowed; it just means
                // no copy exists yet.
                if (miShop3!=null && miShop3.Count>0)
                {
                    for (int ii = 0; ii < miShop3.Count; ii++)
                    {
                        if (miShop3[ii].name.ToLower() == "tableau_presence_v2")
                        {
                            storeMi3 = miShop3[ii];
                            break;
                        }

                    }
                }

                // An existing Tableau_Presence_V2 database folder ends the method with "error".
                // The template directory is therefore pasted at most once per store, and a rerun
                // after a later failure stops here.
                if (storeMi3 != null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence niveau de database Tableau_Presence_V2 déjà présent");

                    tvtParams.command1 = "error";
                    return tvtParams;
                }
                AjouteDebug("createNORVANIXTableauDePresence P0");

                // The paste result is not used. The new folder is found again by name in a fresh
                // listing of Projet_Specifique, and not finding it is the only sign that the paste
                // failed.
                pasteDirectoryTVT(storeMi2.compteur, 459243, 5, "Tableau_Presence_V2", false, false, false);
                AjouteDebug("createNORVANIXTableauDePresence P0bis");



                List<MediaItems> milV33 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, storeMi2.compteur, null, "", false, "");
                if (milV33 != null && milV33.Count > 0)
                {
                    for (int ii = 0; ii < milV33.Count; ii++)
                    {
                        if (milV33[ii].name.ToLower() == "tableau_presence_v2")
                        {
                            storeMi3 = milV33[ii];

                            break;
                        }
                    }
                }


                if (storeMi3==null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find database Tableau_Presence_V2");

                    tvtParams.command1 = "error";
                    return tvtParams ;
                }

                // jobTmi stays 0 when the copied folder has no child named "job titles" or "job
                // titles.xml"; that 0 is still passed to both table updates.
                int jobTmi = 0;
                List<MediaItems> mil3 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, storeMi3.compteur, null, "", false, "");

                if (mil3!=null && mil3.Count>0)
                {
                    for (int ii = 0; ii < mil3.Count; ii++)
                    {
                        if (mil3[ii].name.ToLower() == "job titles" || mil3[ii].name.ToLower() == "job titles.xml")
                        {
                            jobTmi = mil3[ii].compteur;

                            break;
                        }
                    }
                }



                // The full name of the copied folder has its trailing backslashes removed, so
                // "A\B\" becomes "A\B". That string is the base path both linked-table updates
                // receive together with a file name.
                String databaseNameLocal = getFullMediaItemName1(v, storeMi3.compteur, "");

                 databaseNameLocal = databaseNameLocal.TrimEnd(new char[] { '\\' });
                AjouteDebug("!!!! createNORVANIXTableauDePresence databaseNameLocal=" + databaseNameLocal);

                // Both XML tables in the copy get the same base path and jobTmi. They run before
                // the schedule check, so an "error" from that check leaves these updates in place.
                createNORVANIXTableauDePresenceUpdateTableLiee(v, databaseNameLocal, "DescriptionTableau.xml", jobTmi);
                createNORVANIXTableauDePresenceUpdateTableLiee(v, databaseNameLocal, "TVRDJV2.xml", jobTmi);


                AjouteDebug("createNORVANIXTableauDePresence P1");

                ScheduleLevels resSl = null;

                // Only direct children of the NORVANIX schedule level are searched. An existing
                // Tableau_Presence_V2 schedule stops the method with "error" after the database
                // has already been copied.
                List<ScheduleLevels> myLevelManager1 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, mySlspe.compteur, 1, "");

                if (myLevelManager1!=null && myLevelManager1.Count>0)
                {
                    for (int ss=0; ss < myLevelManager1.Count; ss++)
                    {
                        if (myLevelManager1[ss].name.ToLower()=="tableau_presence_v2")
                        {
                            AjouteDebug("createNORVANIXCheckout trouvé tableau_presence_v2 level");
                            resSl = myLevelManager1[ss];
                            break;
                        }
                    }
                }
                if (resSl!=null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence schedule Tableau_Presence_V2 allready present");

                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                AjouteDebug("createNORVANIXTableauDePresence P3");

                // The full schedule level list is handed to the paste helper with the source id.
                // When this list is null or empty, no schedule level is created, yet the method
                // still ends with "OK".
                List<ScheduleLevels> myLevelManager2 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsList(v.myTVTHelper.TVT.myCompanyID, v.tvtUser);
                if (myLevelManager2 != null && myLevelManager2.Count > 0)
                {
                    AjouteDebug("createNORVANIXTableauDePresence P4 sourceLevel=" + sourceLevel + " destParent=" + destParent + " newName=" + newName);
                    // This copies the template schedule level under the NORVANIX level with the
                    // new name. The returned id is used to read the new level back before it is
                    // published.
                    int resSlMA = pasteScheduleLevel1(v, myLevelManager2, sourceLevel, destParent, newName, true);
                    // The new level is read back by the returned id. An empty result is only
                    // logged, and the method still reports "OK" without publishing.
                    List<ScheduleLevels> myLevelManager3 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, resSlMA, 0, "");
                    if (myLevelManager3 == null || myLevelManager3.Count == 0)
                    {
                        AjouteDebug("createNORVANIXTableauDePresence cannot find scheduleLevel " + resSlMA);

                    }
                    else
                    {


                        // The first returned level is treated as the new copy. putArgument runs on
                        // it first, then its last-modified time is set to now, then the schedule
                        // is published.
                        resSl = myLevelManager3[0];
                        resSl.putArgument();

                        DateTime date1 = System.DateTime.Now;

                        v.myTVTHelper.TVT.tvtEVW.updateScheduleLastModifiedSQL(resSlMA, date1);

                        publishSchedule(v, 0, resSlMA, 0, resSl, 0, 1, "", "", "", "");
                    }

                }

                // On success var2 holds the database store id, not the media one from var3, so a
                // later call skips only the database name search.
                tvtParams.var2 = storeMi.compteur;

                tvtParams.command1 = "OK";
            }


            catch (Exception e)
            {
                // Every step sits inside this catch, so an exception anywhere becomes command1
                // "error" with only its message logged. Levels and files created before it stay.
                AjouteDebug("createNORVANIXTableauDePresence Exception error:" + e.Message);
                tvtParams.command1 = "error";
            }
            return tvtParams;
        }
        /// <summary>
        /// Uses the same store-name resolution and database store lookup as the presence method,
        /// but has no media-side chain. Missing Projet_Specifique, Signboard_Caisses and Caisses-V3
        /// levels are created along the way. An existing CheckoutsV3 schedule level is reused
        /// instead of failing. The Checkout XML database is then pointed at that schedule level.
        /// </summary>
        private TVTAwesomiumParams createNORVANIXCheckout(myViewBag v, TVTAwesomiumParams tvtParams, ScheduleLevels mySlHead, ScheduleLevels mySlspe)
        {
            try
            {
                AjouteDebug("createNORVANIXCheckout name=" + mySlHead.name);

                int sourceLevel = 12570;
                int destParent = mySlspe.compteur; // rubrique NORVANIX
                string newName = "CheckoutsV3";


                String magasin = "";
                if (mySlHead.name.ToLower().StartsWith("norvanix_"))
                {
                    magasin = mySlHead.name.Substring(5);
                }
                if (mySlHead.name.ToLower().StartsWith("ikeadm_"))
                {
                    magasin = mySlHead.name.Substring(7);
                }

                int pos = mySlHead.name.IndexOf(" - ");

                if (pos!=-1)
                {
                    magasin = mySlHead.name.Substring(pos + 3);

                }

                if (magasin=="")
                {
                    AjouteDebug("createNORVANIXCheckout cannot find name");
                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                magasin = magasin.ToLower();
                magasin = magasin.Replace('_', ' ');
                AjouteDebug("createNORVANIXCheckout magasin name=" + magasin);

                // lecture du niveau database NORVANIX pour trouver le magasin

                MediaItems miDatabase = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser.startingLevelDatabase);
                // The root item is only checked for existence; the store search uses its children
                // listing, which must be non-empty even when var2 is set.
                if (miDatabase == null)
                {
                    
                        AjouteDebug("createNORVANIXCheckout cannot find head Database id=" + v.tvtUser.startingLevelDatabase);
                   
                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                List<MediaItems> mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser.startingLevelDatabase, null, "", false, "");

                if (mil == null || mil.Count == 0)
                {
                        AjouteDebug("createNORVANIXCheckout cannot find mil");
                    
                    tvtParams.command1 = "error";
                    return tvtParams;
                }
                MediaItems storeMi = null;

                // si magasin direct
                if (tvtParams.var2 != 0)
                {


                    storeMi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, tvtParams.var2);

                }
                else
                {
                    for (int ii = 0; ii < mil.Count; ii++)
                    {
                        String name2 = mil[ii].name.ToLower();
                        name2 = name2.Replace('_', ' ');


                        // The first child whose normalized name contains magasin wins. No "bs"
                        // substitution is applied here.
                        if (name2.ToLower().Contains(magasin))
                        {
                            AjouteDebug("createNORVANIXCheckout found store:" + mil[ii].name + " id=" + mil[ii].Compteur);

                            storeMi = mil[ii];

                            break;
                        }
                    }

                }


                if (storeMi == null)
                {
                    AjouteDebug("createNORVANIXCheckout cannot find storeMi");
                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                // lecture du niveau media NORVANIX <magasin> pour trouver le niveau Projet_Specifique

                List<MediaItems> miShop2 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, storeMi.compteur, null, "", false, "");
                if (miShop2 == null || miShop2.Count == 0)
                {

                        AjouteDebug("createNORVANIXCheckout cannot find mil2");
                    
                    tvtParams.command1 = "error";
                    return tvtParams;
                }
                MediaItems storeMi2 = null;

                for (int ii = 0; ii < miShop2.Count; ii++)
                {
                    if (miShop2[ii].name.ToLower() == "projet_specifique")
                    {
                        storeMi2 = miShop2[ii];
                        break;
                    }

                }

                if (storeMi2 == null)
                {
                    // Same create-then-read-back pattern as in the presence method. An id of 0
                    // means creation failed.
                    int sMmic = v.myTVTHelper.createMediaItemsDirectory(storeMi.compteur, 5, "Projet_Specifique", false);
                    if (sMmic == 0)
                    {
                        AjouteDebug("createNORVANIXCheckout cannot create Projet_Specifique");
                        tvtParams.command1 = "error";
                        return tvtParams;
                    }
                    storeMi2 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, sMmic);
                }
                if (storeMi2 == null)
                {
                    AjouteDebug("createNORVANIXCheckout cannot find specificMi");
                    tvtParams.command1 = "error";
                    return tvtParams;

                }

                // lecture du niveau media NORVANIX <magasin> pour trouver le niveau signboard_caisses


                List<MediaItems> miShop3 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, storeMi2.compteur, null, "", false, "");
                // Signboard_Caisses is matched in lower case and created with its mixed-case name
                // when absent, so a later run finds it by the same lower-case compare.
                MediaItems signboardMi = null;
                if (miShop3!=null && miShop3.Count>0)
                {
                    for (int ii = 0; ii < miShop3.Count; ii++)
                    {
                        if (miShop3[ii].name.ToLower() == "signboard_caisses")
                        {
                            signboardMi = miShop3[ii];
                            break;
                        }

                    }
                }
                if (signboardMi == null)
                {
                    int sMmic = v.myTVTHelper.createMediaItemsDirectory(storeMi2.compteur, 5, "Signboard_Caisses", false);
                    if (sMmic == 0)
                    {
                        AjouteDebug("createNORVANIXCheckout cannot create Signboard_Caisses");
                        tvtParams.command1 = "error";
                        return tvtParams;
                    }
                    signboardMi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, sMmic);
                }
                if (signboardMi == null)
                {
                    AjouteDebug("createNORVANIXCheckout cannot find signboardMi");
                    tvtParams.command1 = "error";
                    return tvtParams;

                }


                // lecture du niveau media NORVANIX <magasin> pour trouver le niveau Caisses-V3


                List<MediaItems> miShop4 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, signboardMi.compteur, null, "", false, "");
                MediaItems caissesMi = null;
                MediaItems checkoutsMi = null;
                if (miShop4 != null && miShop4.Count > 0)
                {
                    for (int ii = 0; ii < miShop4.Count; ii++)
                    {
                        if (miShop4[ii].name.ToLower() == "caisses-v3")
                        {
                            caissesMi = miShop4[ii];
                            break;
                        }

                    }
                }
                // Caisses-V3 is pasted from the template only when absent. Signboard_Caisses is
                // then listed again because the paste result is not returned. If the name is still
                // missing, the check below fails the method.
                if (caissesMi == null)
                {
                    pasteDirectoryTVT(signboardMi.compteur, 425076, 5, "Caisses-V3", false, false, false);

                    // on relit signboard_caisses pour voir si on a pas crée une arborescence composites
                    miShop4 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, signboardMi.compteur, null, "", false, "");
                    if (miShop4 != null && miShop4.Count > 0)
                    {
                        for (int ii = 0; ii < miShop4.Count; ii++)
                        {
                            if (miShop4[ii].name.ToLower() == "caisses-v3")
                            {
                                caissesMi = miShop4[ii];
                                break;
                            }

                        }
                    }



                }
                if (caissesMi == null)
                {
                    AjouteDebug("createNORVANIXCheckout cannot find caissesMi");
                    tvtParams.command1 = "error";
                    return tvtParams;

                }


                // lecture du niveau media NORVANIX <magasin> pour trouver le fichier Checkout


                List<MediaItems> miShop5 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, caissesMi.compteur, null, "", false, "");
                // checkout.xml is optional at this point. When it is absent, checkoutsMi stays
                // null, the schedule level is still created and published, the database link step
                // is skipped and the method still reports "OK".
                if (miShop5 != null && miShop5.Count > 0)
                {
                    for (int ii = 0; ii < miShop5.Count; ii++)
                    {
                        if (miShop5[ii].name.ToLower() == "checkout.xml")
                        {
                            checkoutsMi = miShop5[ii];
                            break;
                        }

                    }
                }

                ScheduleLevels resSl = null;
                // Unlike the presence method, an existing CheckoutsV3 level directly under mySlspe
                // is reused and not republished. The template is copied, read back and published
                // only when the level is absent.
                List<ScheduleLevels> myLevelManager1 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, mySlspe.compteur, 1, "");
                if (myLevelManager1!=null && myLevelManager1.Count>0)
                {
                    for (int ss = 0; ss < myLevelManager1.Count; ss++)
                    {
                        if (myLevelManager1[ss].name.ToLower() == "checkoutsv3")
                        {
                            AjouteDebug("createNORVANIXCheckout trouvé checkoutsV3 level");
                            resSl = myLevelManager1[ss];
                            break;
                        }
                    }
                }
                if (resSl == null)
                {
                    AjouteDebug("createNORVANIXCheckout CheckoutsV3 not found, creating level");
                    // on copie l'arborescence de gestion (à partir de CheckoutsV3)
                    List<ScheduleLevels> myLevelManager2 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsList(v.myTVTHelper.TVT.myCompanyID, v.tvtUser);
                    if (myLevelManager2 != null && myLevelManager2.Count > 0)
                    {
                        int resSlMA = pasteScheduleLevel1(v, myLevelManager2, sourceLevel, destParent, newName, true);
                        List<ScheduleLevels> myLevelManager3 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, resSlMA, 0, "");
                        if (myLevelManager3 == null || myLevelManager3.Count == 0)
                        {
                            AjouteDebug("createNORVANIXCheckout cannot find scheduleLevel " + resSlMA);

                        }
                        else
                        {

                            resSl = myLevelManager3[0];
                            resSl.putArgument();

                            DateTime date1 = System.DateTime.Now;

                            v.myTVTHelper.TVT.tvtEVW.updateScheduleLastModifiedSQL(resSlMA, date1);

                            publishSchedule(v, 0, resSlMA, 0, resSl, 0, 1, "", "", "", "");


                        }

                    }
                }

                // The link step needs both the schedule level and checkout.xml.
                if (resSl!=null && checkoutsMi!=null)
                {
                    // On peuple la base de données avec le chemin de consultation

                    int caissesMiId = checkoutsMi.compteur;

                    String databaseNameLocal = getFullMediaItemName1(v, caissesMiId, "");
                   
                    databaseNameLocal = databaseNameLocal.TrimEnd(new char[] { '\\' });
                    // The presence method hands the trimmed name to an update helper; here the
                    // name is joined onto mediasDir plus "\misc\Databases\" to get a file path on
                    // disk.
                    String databaseName = mediasDir + "\\misc\\Databases\\" + databaseNameLocal;

                    AjouteDebug("createNORVANIXCheckout databaseNameLocal=" + databaseName);

                    // Only an existing file that loads with at least two fields is rewritten.
                    // Otherwise nothing changes and the method still returns "OK".
                    if (System.IO.File.Exists(databaseName))
                    {
                        AjouteDebug("createNORVANIXCheckout database exist");
                        myXML res = new myXML();
                        res  = res.loadMyXML(databaseName);
                        if (res != null && res.fields != null && res.fields.Count >= 2)
                        {
                            String databaseNameLocal1 = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, resSl.compteur);

                            // specialType 11 is paired with a parameter of the form "5,<schedule
                            // id>,<schedule full name>". With compteur 812 and full name
                            // "Root\CheckoutsV3", it becomes "5,812,Root\CheckoutsV3". The file is
                            // then saved back to the same path.
                            res.specialType = 11;


                             res.specialTypeParameter = "5," + resSl.compteur + "," + databaseNameLocal1;
                            AjouteDebug("createNORVANIXCheckout res.specialTypeParameter=" + res.specialTypeParameter);

                            res.saveMyXML(databaseName, false, false);
                        }



                    }



                }

                tvtParams.var2 = storeMi.compteur;

                tvtParams.command1 = "OK";
            }


            catch (Exception e)
            {
                AjouteDebug("createNORVANIXCheckout Exception error:" + e.Message);
                tvtParams.command1 = "error";
            }
            return tvtParams;
        }
        /// <summary>
        /// Switches one device's relay and reports its state. Only schedule levels with Kasa 2 are
        /// handled, and only when the computer has a Kasa1 device id and the level has a KasaToken.
        /// On success the result is "OK:" followed by the raw status text.
        /// </summary>
        private async Task<String> switchDevice(BraraLinResponseComputersEVW computer, ScheduleLevels sl, int mode)
        {
            try
            {
                AjouteDebug("switchDevice name=" + computer.PCName + " kasa=" + sl.Kasa);

                int kasa = sl.Kasa;
                if (kasa == 2)
                {
                    if (computer.Kasa1 != "" && sl.KasaToken != "")
                    {

                        AjouteDebug("switchDevice deviceId=" + computer.Kasa1);
                        String token = sl.KasaToken;
                        String id = computer.Kasa1;

                        // A new client is built for each call with no request timeout, so the
                        // awaits below wait until the remote service answers or the request fails.
                        HttpClient client = new HttpClient();
                        client.BaseAddress = new Uri("https://shelly-65-eu.shelly.cloud");
                        client.Timeout = TimeSpan.FromMilliseconds(Timeout.Infinite);
                        // mode 1 turns the relay off; 0 and any other value turn it on.
                        String controlOn = "on";
                        if (mode == 1)
                            controlOn = "off";

                        AjouteDebug("switchDevice P1");
                        // The relay command is awaited before the status read, so the status is
                        // requested only after the switch request has completed.
                        await controlRelay(id, token, client, controlOn);
                        AjouteDebug("switchDevice P2");
                        string status = await getStatus(id, token, "/device/status", client);
                        AjouteDebug("switchDevice answer " + status);
                        return "OK:"+status;


                    }






                }
                // Reached for any Kasa value other than 2, or when the device id or token is
                // empty.
                return "Error";
            }


            catch (Exception e)
            {
                // Exceptions from the HTTP calls are logged by message only, and the caller gets
                // the same "Error" as for an unsupported device.
                AjouteDebug("switchDevice Exception error:" + e.Message);
            }
            return "Error";
        }
    }
}
