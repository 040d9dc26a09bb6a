/*
 * Builds one ready-made solution: it finds or creates a chain of three schedule levels below a
 * given level, and builds a matching chain of folders under the store folder. It then pastes a
 * template folder into that chain, hands each pasted item on for content creation and finally
 * publishes the new leaf level. It also tries to build the same folder chain in the user's media
 * tree. telrevexParams carries the store ids in through var2 and var3, and carries the outcome
 * back through command1, var1, var2 and var3. The steps must run in order, because each lookup or
 * creation needs the id produced by the step before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using QuaviZo.sources;
using DorvoMex.Models;
namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Finds or creates the schedule levels Shopping Experience &gt; HFB05 &gt; Tablettes
        /// Matelas under mySlspe. It then builds the matching database folders under the store
        /// folder, pastes a template into them, creates content for each pasted item and publishes
        /// the Tablettes Matelas level. The result is returned in telrevexParams: command1 is "OK"
        /// on success, otherwise an error text. Any exception is turned into "error", so the caller
        /// only ever sees a status text.
        /// </summary>
        private TVTAwesomiumParams createIKEAHFB5Tablette(myViewBag v, TVTAwesomiumParams telrevexParams, ScheduleLevels mySlHead, ScheduleLevels mySlspe)
        {
            // Every early return below leaves command1 holding an error text and skips the publish
            // step. Any work already done stays in place: levels or folders created before the
            // failure are not removed.
            try
            {
                AjouteDebug("createIKEAHFB5Tablette scheduleLevelId=" + mySlspe.compteur);

                ScheduleLevels mySlShoppingExperience = null;
                ScheduleLevels mySlTabletteMatelas = null;
                ScheduleLevels mySlHFB5 = null;
                // With the flag 1, the list is used as the children of mySlspe. A child whose name
                // matches "Shopping Experience" in any letter case is reused, and only the first
                // match is taken.
                List<ScheduleLevels> scheduleLevelsList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, mySlspe.compteur, 1, "");
                if (scheduleLevelsList != null)
                {
                    if (scheduleLevelsList.Count > 0)
                    {
                        AjouteDebug("createIKEAHFB5Tablette sll count=" + scheduleLevelsList.Count);
                        for (int sllNb = 0; sllNb < scheduleLevelsList.Count; sllNb++)
                        {
                            AjouteDebug("createIKEAHFB5Tablette sl name=" + scheduleLevelsList[sllNb].name);
                            // Both sides are lowercased, so "shopping experience" or "SHOPPING
                            // EXPERIENCE" also match. A child with a null name would throw here,
                            // and the catch at the end turns that into "error".
                            if (scheduleLevelsList[sllNb].name.ToLower() == "Shopping Experience".ToLower())
                            {
                                AjouteDebug("createIKEAHFB5Tablette trouvé Shopping Experience level");
                                mySlShoppingExperience = scheduleLevelsList[sllNb];

                                break;
                            }
                        }
                    }
                }
                // The sub level is created only when no child matched. It inherits paramSL and
                // masterLevel from mySlspe, as do the two deeper levels created further down.
                if (mySlShoppingExperience == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette mySlshoppingExperience == null");
                    // create level
                    int slId = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, mySlspe.compteur, "Shopping Experience", mySlspe.paramSL, mySlspe.masterLevel);
                    // The add call signals failure by returning 0, so 0 is the only value checked.
                    if (slId == 0)
                    {
                        AjouteDebug("createIKEAHFB5Tablette cannot create Shopping Experience level");
                        telrevexParams.command1 = "error cannot create sublevel";
                        return telrevexParams;
                    }
                    // The new level is read back by its own id with the flag 0. The result must
                    // hold exactly one entry, which becomes the working level object. Any other
                    // count aborts with "error cannot create sublevel1".
                    scheduleLevelsList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, slId, 0, "");
                    if (scheduleLevelsList == null || scheduleLevelsList.Count != 1)
                    {
                        AjouteDebug("createIKEAHFB5Tablette  cannot create Shopping Experience level1");
                        telrevexParams.command1 = "error cannot create sublevel1";
                        return telrevexParams;
                    }
                    mySlShoppingExperience = scheduleLevelsList[0];
                }
                // putArgument is called on each level as soon as it is settled, whether it was
                // found or created, before its children are looked up.
                mySlShoppingExperience.putArgument();

                if (mySlShoppingExperience != null)
                {
                    // The search for HFB05 runs among the children of the Shopping Experience
                    // level just settled. It cannot run earlier, because it needs that level's
                    // compteur.
                    scheduleLevelsList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, mySlShoppingExperience.compteur, 1, "");
                    if (scheduleLevelsList != null)
                    {
                        if (scheduleLevelsList.Count > 0)
                        {
                            for (int sllNb = 0; sllNb < scheduleLevelsList.Count; sllNb++)
                            {
                                if (scheduleLevelsList[sllNb].name.ToLower() == "HFB05".ToLower())
                                {
                                    AjouteDebug("createIKEAHFB5Tablette trouvé Shopping Experience level");
                                    mySlHFB5 = scheduleLevelsList[sllNb];
                                    break;
                                }
                            }
                        }
                    }

                }
                if (mySlHFB5 == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette mySlHFB5 == null");
                    // create level
                    int slId = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, mySlShoppingExperience.compteur, "HFB05", mySlspe.paramSL, mySlspe.masterLevel);
                    if (slId == 0)
                    {
                        AjouteDebug("createIKEAHFB5Tablette cannot create mySlHFB5 level");
                        telrevexParams.command1 = "error cannot create sublevel";
                        return telrevexParams;
                    }
                    scheduleLevelsList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, slId, 0, "");
                    if (scheduleLevelsList == null || scheduleLevelsList.Count != 1)
                    {
                        AjouteDebug("createIKEAHFB5Tablette  cannot create mySlHFB5 level1");
                        telrevexParams.command1 = "error cannot create sublevel1";
                        return telrevexParams;
                    }
                    mySlHFB5 = scheduleLevelsList[0];

                }
                mySlHFB5.putArgument();


                if (mySlHFB5 != null)
                {
                    // Finding an existing Tablettes Matelas level ends the run at once with "error
                    // solution déjà créée". The solution is therefore built at most once per HFB05
                    // level, and a repeated request creates nothing new.
                    scheduleLevelsList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, mySlHFB5.compteur, 1, "");
                    if (scheduleLevelsList != null)
                    {
                        if (scheduleLevelsList.Count > 0)
                        {
                            for (int sllNb = 0; sllNb < scheduleLevelsList.Count; sllNb++)
                            {
                                if (scheduleLevelsList[sllNb].name.ToLower() == "Tablettes Matelas".ToLower())
                                {
                                    AjouteDebug("createIKEAHFB5Tablette trouvé Tablettes Matelas level");
                                    mySlTabletteMatelas = scheduleLevelsList[sllNb];
                                    telrevexParams.command1 = "error solution déjà créée";
                                    return telrevexParams;
                                }
                            }
                        }
                    }

                }
                if (mySlTabletteMatelas == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette mySlTabletteMatelas  == null");
                    // create level
                    int slId = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, mySlHFB5.compteur, "Tablettes Matelas", mySlspe.paramSL, mySlspe.masterLevel);
                    if (slId == 0)
                    {
                        AjouteDebug("createIKEAHFB5Tablette cannot create mySlTabletteMatelas  level");
                        telrevexParams.command1 = "error cannot create sublevel";
                        return telrevexParams;
                    }
                    scheduleLevelsList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, slId, 0, "");
                    if (scheduleLevelsList == null || scheduleLevelsList.Count != 1)
                    {
                        AjouteDebug("createIKEAHFB5Tablette  cannot create mySlTabletteMatelas  level1");
                        telrevexParams.command1 = "error cannot create sublevel1";
                        return telrevexParams;
                    }
                    mySlTabletteMatelas = scheduleLevelsList[0];
                }
                mySlTabletteMatelas.putArgument();


                // Level names seen so far: "NORVANIX_ST-BRUNO" and "norvanix_hvl02 - ST-BRUNO".
                int scheduleLevelId = mySlspe.compteur;
                // définir le magasin

                // extraire du nom du headLevel
                // nom du head norvanix_st-bruno

                string origLevelStoreName = "";

                // depuis le nom du scheduleLevel du head id=51758 name="NORVANIX_ST-BRUNO"
                if (mySlHead.name.ToLower().StartsWith("norvanix_"))
                {
                    // The prefix test is done on the lowercased name, but the substring is cut
                    // from the original name by the prefix length. The original casing of the
                    // store part is kept until the lowercasing further down.
                    origLevelStoreName = mySlHead.name.Substring("norvanix_".Length);
                }

                // depuis le nom du scheduleLevel du head id=51758 name="norvanix_hvl02 - ST-BRUNO"
                int p2 = mySlHead.name.IndexOf(" - ");
                if (p2 != -1)
                {
                    // A name containing " - " overrides the prefix form: everything after the
                    // separator is taken, so "norvanix_hvl02 - ST-BRUNO" gives "ST-BRUNO".
                    origLevelStoreName = mySlHead.name.Substring(p2 + 3);
                }

                // The name is empty when the head level name neither starts with the prefix nor
                // contains " - ". In that case no store can be matched and the run stops.
                if (origLevelStoreName == "")
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find name");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                // The name is normalised to lowercase with underscores turned into spaces. This
                // matches how media folder names are normalised in the loop further down. For
                // example, a head name made of the prefix followed by ST_BRUNO gives "st bruno".
                origLevelStoreName = origLevelStoreName.ToLower();
                origLevelStoreName = origLevelStoreName.Replace('_', ' ');

                AjouteDebug("createIKEAHFB5Tablette magasin name=" + origLevelStoreName);

                // The item with this fixed id must exist and must have at least one child,
                // otherwise the run stops with "error". Neither databaseMi nor mil is used after
                // these checks.
                int databaseHeadRootId = 55461; // le nom est maintenant défini
                MediaItems databaseMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, databaseHeadRootId);
                if (databaseMi == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find head Database id=" + databaseHeadRootId);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                List<MediaItems> mil = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, databaseHeadRootId, null, "", false, "");
                if (mil == null || mil.Count == 0)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find mil");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }


                MediaItems storeMi = null;
                // var2 must carry the id of the caller's store folder in the database tree. Zero
                // is rejected before any lookup is made.
                if (telrevexParams.var2 == 0)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot telrevexParams.var2=0");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                storeMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, telrevexParams.var2);
                if (storeMi == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find storeMi");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                // The full name of the store folder is only written to the debug log.
                string origName = getFullMediaItemName1(v, telrevexParams.var2, "");
                AjouteDebug("createIKEAHFB5Tablette origName=" + origName);


                List<MediaItems> mil2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, storeMi.compteur, null, "", false, "");
                if (mil2 == null || mil2.Count == 0)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find mil2");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                MediaItems specificMi = null;

                // The comparison is made against the lowercase literal, so a folder created below
                // as "Projet_Specifique" is found again on a later run.
                for (int mi2Nb = 0; mi2Nb < mil2.Count; mi2Nb++)
                {
                    if (mil2[mi2Nb].name.ToLower() == "projet_specifique")
                    {
                        specificMi = mil2[mi2Nb];
                        break;
                    }
                }

                if (specificMi == null)
                {
                    // create
                    AjouteDebug("createIKEAHFB5Tablette create specificMi");
                    // createMediaItemsDirectory returns the new item id, or 0 on failure. The
                    // folder is read back by that id so the code has a full MediaItems object with
                    // its compteur.
                    int mediaId = v.myTELREVEXHelper.createMediaItemsDirectory(storeMi.compteur, 5, "Projet_Specifique", false);
                    if (mediaId == 0)
                    {
                        AjouteDebug("createIKEAHFB5Tablette cannot create Projet_Specifique");
                        telrevexParams.command1 = "error";
                        return telrevexParams;
                    }
                    specificMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mediaId);
                }

                // This check also covers the case where the folder was created but could not be
                // read back by its new id.
                if (specificMi == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find specificMi");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                // A null or empty child list is not an error here: it only means that Shopping
                // Experience must be created. The same applies to the HFB05 and Tablettes Matelas
                // lookups that follow.
                List<MediaItems> mil3 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, specificMi.compteur, null, "", false, "");
                MediaItems shoppingExperienceMi = null;
                if (mil3 != null && mil3.Count > 0)
                {
                    for (int mi3Nb = 0; mi3Nb < mil3.Count; mi3Nb++)
                    {
                        if (mil3[mi3Nb].name.ToLower() == "Shopping Experience".ToLower())
                        {
                            shoppingExperienceMi = mil3[mi3Nb];
                            break;
                        }
                    }
                }

                // The database folders mirror the schedule level chain: Projet_Specifique, then
                // Shopping Experience, then HFB05, each created inside the one before.
                if (shoppingExperienceMi == null)
                {
                    // create
                    int mediaId = v.myTELREVEXHelper.createMediaItemsDirectory(specificMi.compteur, 5, "Shopping Experience", false);
                    if (mediaId == 0)
                    {
                        AjouteDebug("createIKEAHFB5Tablette cannot create Shopping Experience");
                        telrevexParams.command1 = "error";
                        return telrevexParams;
                    }
                    shoppingExperienceMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mediaId);
                }


                if (shoppingExperienceMi == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find shoppingExperienceMi");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                List<MediaItems> mil4 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, shoppingExperienceMi.compteur, null, "", false, "");
                MediaItems HFB05Mi = null;
                if (mil4 != null && mil4.Count > 0)
                {
                    for (int mi4Nb = 0; mi4Nb < mil4.Count; mi4Nb++)
                    {
                        if (mil4[mi4Nb].name.ToLower() == "HFB05".ToLower())
                        {
                            HFB05Mi = mil4[mi4Nb];
                            break;
                        }
                    }
                }

                // HFB05 is created inside the Shopping Experience folder. Its compteur is both the
                // paste target and the parent searched afterwards.
                if (HFB05Mi == null)
                {
                    // create   
                    int mediaId = v.myTELREVEXHelper.createMediaItemsDirectory(shoppingExperienceMi.compteur, 5, "HFB05", false);
                    if (mediaId == 0)
                    {
                        AjouteDebug("createIKEAHFB5Tablette cannot create HFB05");
                        telrevexParams.command1 = "error";
                        return telrevexParams;
                    }
                    HFB05Mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mediaId);
                }

                if (HFB05Mi == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find HFB05");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }


                List<MediaItems> mil5 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, HFB05Mi.compteur, null, "", false, "");
                MediaItems TabletteMatelasMi = null;
                if (mil5 != null && mil5.Count > 0)
                {
                    for (int mi5Nb = 0; mi5Nb < mil5.Count; mi5Nb++)
                    {
                        if (mil5[mi5Nb].name.ToLower() == "Tablettes Matelas".ToLower())
                        {
                            TabletteMatelasMi = mil5[mi5Nb];
                            break;
                        }
                    }
                }

                // An existing Tablettes Matelas folder under HFB05 stops the run before the paste,
                // so a repeated run does not add a second copy of the template.
                if (TabletteMatelasMi != null)
                {
                    AjouteDebug("createIKEAHFB5Tablette Tablettes Matelas allready exists");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }


                // duppliquer le dossier avec le substitute name

                pasteDirectoryTELREVEX(HFB05Mi.compteur, 480113, 5, "Multizone Tablette HFB05", true, false, false);
                // The pasted copy is expected under HFB05 with the name "Multizone Tablette
                // HFB05". The paste call's result is not read, so the copy is found by listing
                // HFB05 again by name.
                AjouteDebug("createIKEAHFB5Tablette P0bis");




                // TabletteMatelasMi is null at this point, because a non-null value returned
                // above. It is reused to hold the pasted folder, whose children drive the content
                // loop near the end.
                List<MediaItems> mil6 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, HFB05Mi.compteur, null, "", false, "");
                if (mil6 != null && mil6.Count > 0)
                {
                    for (int mi5Nb = 0; mi5Nb < mil6.Count; mi5Nb++)
                    {
                        if (mil6[mi5Nb].name.ToLower() == "Multizone Tablette HFB05".ToLower())
                        {
                            TabletteMatelasMi = mil6[mi5Nb];
                            break;
                        }
                    }
                }

                // If the pasted folder cannot be found, the run stops before any media work or
                // content creation.
                if (TabletteMatelasMi == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find database Multizone Tablette HFB05");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                // dupliquer media
                AjouteDebug("createIKEAHFB5Tablette A1");

                // The media tree is entered from the user's startingLevelVideos item, which must
                // exist and have at least one child.
                MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser.startingLevelVideos);
                if (mi == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find head Media id=" + v.telrevexUser.startingLevelVideos);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                List<MediaItems> milM = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser.startingLevelVideos, null, "", false, "");
                if (milM == null || milM.Count == 0)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find milM");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }


                MediaItems storeMiM = null;

                // When var3 holds a non-zero id, that media item is used directly and no name
                // matching is done.
                if (telrevexParams.var3 != 0)
                {
                    storeMiM = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, telrevexParams.var3);
                }
                else
                {
                    // remplace _ par des blancs
                    for (int miMNb = 0; miMNb < milM.Count; miMNb++)
                    {
                        // Media folder names are lowercased and have underscores turned into
                        // spaces, so they compare on the same footing as the store name.
                        string mName = milM[miMNb].name.ToLower();
                        mName = mName.Replace('_', ' ');

                        string origLevelStoreName2 = origLevelStoreName;

                        // The short store name "bs" is searched for under a longer name. Every
                        // other store name is searched as it is.
                        if (origLevelStoreName.ToLower() == "bs")
                            origLevelStoreName2 = "bureau de service";

                        AjouteDebug("createIKEAHFB5Tablette compare " + mName + " name=" + origLevelStoreName + " name2=" + origLevelStoreName2);


                        // Matching is by substring, and the first folder in list order wins. For
                        // example, a folder named "Magasin_ST-BRUNO" becomes "magasin st-bruno",
                        // which contains "st-bruno" and is chosen.
                        if (mName.ToLower().Contains(origLevelStoreName2))
                        {
                            AjouteDebug("createIKEAHFB5Tablette found storeM:" + milM[miMNb].name + " id=" + milM[miMNb].Compteur);
                            storeMiM = milM[miMNb];
                            break;
                        }
                    }
                }

                // A missing media store folder is only logged. The media chain is best effort, and
                // the database content and publish steps below still run.
                if (storeMiM == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find storeMiM");
                }
                else
                {


                    // Each call gets the parent id and the folder name, with 1 as the third
                    // argument. A null result only logs and stops going deeper into the chain.
                    MediaItems specificMiM = testeOuCreeNiveauMediaOuDatabase(v, storeMiM.compteur, 1, "Projet_Specifique");
                    if (specificMiM == null)
                    {
                        AjouteDebug("createIKEAHFB5Tablette cannot find specificMiM");
                    }
                    else
                    {

                        MediaItems shoppingExperienceMiM = testeOuCreeNiveauMediaOuDatabase(v, specificMiM.compteur, 1, "Shopping Experience");
                        if (shoppingExperienceMiM == null)
                        {
                            AjouteDebug("createIKEAHFB5Tablette cannot find specificMiM1");
                        }
                        else
                        {

                            MediaItems HFB05MiM = testeOuCreeNiveauMediaOuDatabase(v, shoppingExperienceMiM.compteur, 1, "HFB05");
                            if (HFB05MiM == null)
                            {
                                AjouteDebug("createIKEAHFB5Tablette cannot find specificMiM2");
                            }
                            else
                            {

                                // The Tablettes Matelas media folder is the last step of the chain
                                // and is not used further in this method.
                                MediaItems TabletteMatelasMiM = testeOuCreeNiveauMediaOuDatabase(v, HFB05MiM.compteur, 1, "Tablettes Matelas");
                                if (TabletteMatelasMiM == null)
                                {
                                    AjouteDebug("createNORVANIXTableauDePresence cannot find specificMiM3");
                                }
                            }
                        }
                    }

                }
                // The children of the pasted template folder are each passed to
                // createIKEAHFB5Tablette2 together with the Tablettes Matelas level, the child's
                // name and the child's id. This must happen after the level exists and before it
                // is published.
                List<MediaItems> mil7 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, TabletteMatelasMi.compteur, null, "", false, "");
                if (mil7 != null && mil7.Count > 0)
                {
                    for (int mi6Nb = 0; mi6Nb < mil7.Count; mi6Nb++)
                    {
                        // dupliquer toutes les shopping experiences + les contenus
                        createIKEAHFB5Tablette2(v, mySlTabletteMatelas, mil7[mi6Nb].name, mil7[mi6Nb].compteur);
                    }
                }
                // publie le sl
                publishSchedule(v, 0, mySlTabletteMatelas.compteur, 0, mySlTabletteMatelas, 0, 1, "", "", "", "");
                // On success, var1 returns the Shopping Experience level id and var2 is reset to
                // 0. var3 returns the level value of the Projet_Specifique database folder.
                telrevexParams.var1 = mySlShoppingExperience.compteur;
                telrevexParams.var2 = 0;
                telrevexParams.var3 = specificMi.level;
                telrevexParams.command1 = "OK";
                return telrevexParams;
            }
            catch (Exception ex)
            {
                // Only the exception message goes to the debug log. The caller receives the plain
                // status text "error", the same as for the early failures above.
                AjouteDebug("createIKEAHFB5Tablette  Exception error:" + ex.Message);
                telrevexParams.command1 = "error";
                return telrevexParams;
            }
        }
    }
}
