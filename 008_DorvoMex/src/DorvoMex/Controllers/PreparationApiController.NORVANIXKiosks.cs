/*
 * Sets up a kiosk ("borne") for one store across three trees: schedule levels, the store's
 * database-side media items and the user's media-side items. It first reads the requested kiosk
 * name from the command and finds two template items by that name under two fixed levels. It then
 * finds or creates the Borne_V2 and kiosk schedule levels, and copies the first template under the
 * store's Projet_Specifique/Borne_V2 folder. Next it copies the second template into the matching
 * media-side folder and writes a legal-parameters file for the copy. Last, it builds and publishes
 * the kiosk's schedule. The same params object carries both input and result: every failure sets
 * command1 to text starting with "error" and returns early, and success sets "OK" plus the new
 * ids. testeOuCreeNiveauMediaOuDatabase is the find-or-create helper behind each Projet_Specifique
 * and Borne_V2 folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Inputs are read from telrevexParams: command1 holds "borne: &lt;name&gt;", var2 the
        /// store's database-side item id, var3 an optional media-side store id, var5 = 1 for
        /// portrait, and command3 an optional new name for a blank kiosk. mySlspe is the parent
        /// schedule level and mySlHead gives the store name. On success, var1 holds the kiosk
        /// schedule level id, and var2 and var3 hold the level values of the pasted copy and the
        /// store's Projet_Specifique item.
        /// </summary>
        private TVTAwesomiumParams createNORVANIXBorne(myViewBag v, TVTAwesomiumParams telrevexParams, ScheduleLevels mySlHead, ScheduleLevels mySlspe)
        {
            try
            {
                string nameBorne = telrevexParams.command1;
                // The prefix test is on the lowercased text, so "Borne: Accueil" passes.
                // "borne:Accueil" fails because the space after the colon is required.
                if (!nameBorne.ToLower().StartsWith("borne: "))
                {
                    AjouteDebug("createNORVANIXBorne nameBorne does not start with 'borne ':" + nameBorne);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                // 7 is the length of "borne: ", so "borne: Accueil" yields "Accueil". The
                // remainder keeps its original case, which later becomes the name of the created
                // levels.
                nameBorne = nameBorne.Substring(7);

                AjouteDebug("createNORVANIXBorneTablette scheduleLevelId=" + mySlspe.compteur + " nameBorne=" + nameBorne + " telrevexParams=" + SerializeObject(telrevexParams));

                MediaItems myMediaItem1 = null;

                // The first template list comes from a fixed level. Every name comparison here and
                // below lowercases both sides, and the first match wins.
                List<QuaviZo.sources.MediaItems> mil1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, 496916, null, "", false, "");
                if (mil1 != null && mil1.Count > 0)
                {
                    for (var i = 0; i < mil1.Count; i++)
                    {
                        // For a portrait request (var5 = 1) with the name "borne vierge", only the
                        // item named "borne vierge portrait" is accepted. The plain "borne vierge"
                        // item is skipped in that case, and every other name needs an exact
                        // case-insensitive match.
                        if (telrevexParams.var5 == 1 && nameBorne.ToLower() == "borne vierge")
                        {
                            AjouteDebug("createNORVANIXBorneTablette ici");
                            if (mil1[i].name.ToLower() == "borne vierge portrait")
                            {
                                AjouteDebug("createNORVANIXBorneTablette trouvé borne vierge portrait");
                                myMediaItem1 = mil1[i];
                                break;
                            }
                        }
                        else
                        {
                            if (mil1[i].name.ToLower() == nameBorne.ToLower())
                            {
                                myMediaItem1 = mil1[i];
                                break;
                            }
                        }
                    }
                }

                // This returns before anything is created, so a wrong kiosk name leaves no levels
                // or copies behind.
                if (myMediaItem1 == null)
                {
                    var m1 = "createNORVANIXBorne cannot find " + nameBorne + " dans les playlists niveau MODELES/Borne";
                    AjouteDebug(m1);
                    telrevexParams.command1 = "error: " + m1;
                    return telrevexParams;
                }

                MediaItems myMediaItem2 = null;

                // The second template must carry exactly the kiosk name, even in portrait mode. It
                // is pasted into the media tree later, and its id also names the template
                // legal-parameters file.
                List<QuaviZo.sources.MediaItems> mil2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, 497065, null, "", false, "");
                if (mil2 != null && mil2.Count > 0)
                {
                    for (var i = 0; i < mil2.Count; i++)
                    {
                        if (mil2[i].name.ToLower() == nameBorne.ToLower())
                        {
                            myMediaItem2 = mil2[i];
                            break;
                        }
                    }
                }

                if (myMediaItem2 == null)
                {
                    var m2 = "createNORVANIXBorne cannot find " + nameBorne + " dans les medias niveau MODELES/Bornes/Borne_V2";
                    AjouteDebug(m2);
                    telrevexParams.command1 = "error: " + m2;
                    return telrevexParams;
                }

                ScheduleLevels mySlBorne_V2 = null;

                // The children of mySlspe are searched for a level named Borne_V2, and that level
                // is reused when it exists. This makes repeated kiosk creations under the same
                // parent share one Borne_V2 level.
                List<ScheduleLevels> sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID,
                v.telrevexUser, mySlspe.compteur, 1, "");
                if (sll != null && sll.Count > 0)
                {
                    AjouteDebug("createNORVANIXBorne sll count=" + sll.Count);
                    for (var i = 0; i < sll.Count; i++)
                    {
                        AjouteDebug("createNORVANIXBorne sl name=" + sll[i].name);
                        if (sll[i].name.ToLower() == "Borne_V2".ToLower())
                        {
                            AjouteDebug("createNORVANIXBorne trouvé Borne_V2 level");
                            mySlBorne_V2 = sll[i];
                            break;
                        }
                    }
                }

                if (mySlBorne_V2 == null)
                {
                    AjouteDebug("createNORVANIXBorne mySlBorne_V2 == null");
                    // The new sub-level takes the parent's paramSL and masterLevel. The call
                    // returns the new id, or 0 when nothing was created.
                    var borne_v2Id = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, mySlspe.compteur,
                        "Borne_V2", mySlspe.paramSL, mySlspe.masterLevel);

                    if (borne_v2Id == 0)
                    {
                        AjouteDebug("createNORVANIXBorne cannot create Borne_V2 level");
                        telrevexParams.command1 = "error cannot create sublevel";
                        return telrevexParams;
                    }

                    // The new level is re-read by its id and exactly one row is expected, so the
                    // code works with the stored object rather than only the id.
                    sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID,
                    v.telrevexUser, borne_v2Id, 0, "");
                    if (sll == null || sll.Count != 1)
                    {
                        AjouteDebug("createNORVANIXBorne  cannot create Borne_V2 level1");
                        telrevexParams.command1 = "error cannot create sublevel1";
                        return telrevexParams;
                    }

                    mySlBorne_V2 = sll[0];
                }

                mySlBorne_V2.putArgument();

                // The rename happens after both template lookups, so the templates are still
                // matched as "borne vierge". The schedule level, both pasted copies and every
                // later name search use the command3 name instead. An empty command3 keeps "borne
                // vierge". A null command3 makes the later ToLower calls throw, which ends in the
                // generic catch.
                if (nameBorne.ToLower() == "borne vierge")
                {
                    AjouteDebug("createNORVANIXBorne Borne vierge détecté");
                    if (telrevexParams.command3 != "")
                    {
                        nameBorne = telrevexParams.command3;
                        AjouteDebug("createNORVANIXBorne Borne vierge devient " + nameBorne);
                    }
                }

                ScheduleLevels mySlBorne = null;

                // The kiosk level follows the same find-or-reuse-or-create pattern, one level
                // below Borne_V2.
                sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID,
                v.telrevexUser, mySlBorne_V2.compteur, 1, "");
                if (sll != null && sll.Count > 0)
                {
                    AjouteDebug("createNORVANIXBorne sll count1=" + sll.Count);
                    for (var i = 0; i < sll.Count; i++)
                    {
                        AjouteDebug("createNORVANIXBorne sl name1=" + sll[i].name);
                        if (sll[i].name.ToLower() == nameBorne.ToLower())
                        {
                            AjouteDebug("createNORVANIXBorne trouvé Borne level");
                            mySlBorne = sll[i];
                            break;
                        }
                    }
                }

                if (mySlBorne == null)
                {
                    AjouteDebug("createNORVANIXBorne mySlBorne == null");
                    var boneId = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, mySlBorne_V2.compteur,
                        nameBorne, mySlBorne_V2.paramSL, mySlBorne_V2.masterLevel);

                    if (boneId == 0)
                    {
                        AjouteDebug("createNORVANIXBorne cannot create " + nameBorne + " level");
                        telrevexParams.command1 = "error cannot create sublevel";
                        return telrevexParams;
                    }

                    sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID,
                    v.telrevexUser, boneId, 0, "");
                    if (sll == null || sll.Count != 1)
                    {
                        AjouteDebug("createNORVANIXBorne cannot create Borne_V2 level1");
                        telrevexParams.command1 = "error cannot create sublevel1";
                        return telrevexParams;
                    }

                    mySlBorne = sll[0];
                }

                mySlBorne.putArgument();

                var storeName = "";
                // The store name comes from the head level's name. For example,
                // "norvanix_lyon_centre" gives "lyon_centre". If the name also contains " - ", the
                // text after it overrides that result: "Head - Paris_Nord" gives "Paris_Nord".
                if (mySlHead.name.ToLower().StartsWith("norvanix_"))
                {
                    storeName = mySlHead.name.Substring("norvanix_".Length);
                }

                int xCmdIndex = mySlHead.name.IndexOf(" - ");
                if (xCmdIndex != -1)
                {
                    storeName = mySlHead.name.Substring(xCmdIndex+3);
                }

                if (storeName == "")
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find name");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                // The name is lowercased and underscores become spaces, so "Paris_Nord" becomes
                // "paris nord". Media-side store names are normalized the same way before they are
                // compared.
                storeName = storeName.ToLower();
                storeName = storeName.Replace('_', ' ');
 
                AjouteDebug("createNORVANIXBorneTablette magasin name=" + storeName);

                var xCmdId = 55461;

                // The fixed head item must exist and have at least one child, or the process stops
                // here.
                MediaItems headMediaItem = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, xCmdId);
                if (headMediaItem == null)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find head Database id=" + xCmdId);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                var mediaItemsHeadList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, xCmdId, null, "", false, "");
                if (mediaItemsHeadList == null || mediaItemsHeadList.Count == 0)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find mil");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                MediaItems storeMi = null;

                // var2 must name the store's database-side item; 0 means none was given.
                if (telrevexParams.var2 == 0)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot telrevexParams.var2=0");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                storeMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, telrevexParams.var2);
                if (storeMi == null)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find storeMi");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                var origName = getFullMediaItemName1(v, telrevexParams.var2, "");
                AjouteDebug("createNORVANIXBorneTablette origName=" + origName);

                // A store item with no children stops the process before any database-side folder
                // is created.
                var mediaItemsList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, storeMi.compteur, null, "", false, "");
                if (mediaItemsList == null || mediaItemsList.Count == 0)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find mil2");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                // The database-side folders are made with type 5, and the template paste below
                // also uses type 5. The media-side folders further down use type 1.
                MediaItems specificMi = testeOuCreeNiveauMediaOuDatabase(v, storeMi.compteur, 5, "Projet_Specifique");
                if (specificMi == null)
                {
                    AjouteDebug("createNORVANIXBorne cannot create Projet_Specifique");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                AjouteDebug("createNORVANIXBorneTablette specificMi=" + specificMi.compteur);

                var Borne_V2MiL = testeOuCreeNiveauMediaOuDatabase(v, specificMi.compteur, 5, "Borne_V2");
                if (Borne_V2MiL == null)
                {
                    AjouteDebug("createNORVANIXBorne cannot create Borne_V2");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                AjouteDebug("createNORVANIXBorneTablette specificMi=" + Borne_V2MiL.compteur);

                MediaItems BorneMiL = null;

                // The template is copied under Borne_V2 with the kiosk name as the new name. No id
                // is returned, so the copy is found by listing Borne_V2's children again.
                pasteDirectoryTELREVEX(Borne_V2MiL.compteur, myMediaItem1.compteur, 5, nameBorne, true, false, false);

                mediaItemsList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, Borne_V2MiL.compteur, null, "", false, "");
                if (mediaItemsList != null && mediaItemsList.Count > 0)
                {
                    for (var i = 0; i < mediaItemsList.Count; i++)
                    {
                        if (mediaItemsList[i].name.ToLower() == nameBorne.ToLower())
                        {
                            BorneMiL = mediaItemsList[i];
                            break;
                        }
                    }
                }

                if (BorneMiL == null)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find database " + nameBorne);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }


                MediaItems Borne_V2MiP1L = null;
                MediaItems Borne_V2MiP2L = null;

                // Both Playlist_fond and Playlist_veille must exist in the copy. This loop has no
                // break, so if a name appears twice, the last one wins.
                mediaItemsList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, BorneMiL.compteur, null, "", false, "");
                if (mediaItemsList != null && mediaItemsList.Count > 0)
                {
                    for (var i = 0; i < mediaItemsList.Count; i++)
                    {
                        if (mediaItemsList[i].name.ToLower() == "Playlist_fond".ToLower())
                        {
                            Borne_V2MiP1L = mediaItemsList[i];
                        }

                        if (mediaItemsList[i].name.ToLower() == "Playlist_veille".ToLower())
                        {
                            Borne_V2MiP2L = mediaItemsList[i];
                        }
                    }
                }


                if (Borne_V2MiP1L == null || Borne_V2MiP2L == null)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find database Borne_V2MiP1L or Borne_V2MiP2L");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                MediaItems masterdb1 = null;
                MediaItems masterdb2 = null;

                // Each playlist must contain a masterdb.xml item; those two ids are passed on to
                // the schedule builder.
                mediaItemsList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, Borne_V2MiP1L.compteur, null, "", false, "");
                if (mediaItemsList != null && mediaItemsList.Count > 0)
                {
                    for (var i = 0; i < mediaItemsList.Count; i++)
                    {
                        if (mediaItemsList[i].name.ToLower() == "masterdb.xml".ToLower())
                        {
                            masterdb1 = mediaItemsList[i];
                            break;
                        }
                    }
                }

                mediaItemsList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, Borne_V2MiP2L.compteur, null, "", false, "");
                if (mediaItemsList != null && mediaItemsList.Count > 0)
                {
                    for (var i = 0; i < mediaItemsList.Count; i++)
                    {
                        if (mediaItemsList[i].name.ToLower() == "masterdb.xml".ToLower())
                        {
                            masterdb2 = mediaItemsList[i];
                            break;
                        }
                    }
                }


                if (masterdb1 == null || masterdb2 == null)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find database Borne_V2MiP1LM or Borne_V2MiP2LM");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                AjouteDebug("createNORVANIXBorneTablette A1");

                MediaItems mediaItemMaster;

                // The user's starting video level is the root of the media side; its children are
                // the stores.
                mediaItemMaster = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser.startingLevelVideos);
                if (mediaItemMaster == null)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find head Media id=" + v.telrevexUser.startingLevelVideos);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                var mediaItemsListMaster = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser.startingLevelVideos, null, "", false, "");
                if (mediaItemsListMaster == null || mediaItemsListMaster.Count == 0)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find milM");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                MediaItems storeMiM = null;

                // A non-zero var3 picks the media-side store directly, and an id that is not found
                // leaves storeMiM null. Otherwise the first child whose normalized name contains
                // the store name is used. For example, "Magasin_Paris_Nord" becomes "magasin paris
                // nord", which contains "paris nord". Because this is a substring match, a short
                // store name can match an earlier, different store in list order.
                if (telrevexParams.var3 != 0)
                {
                    storeMiM = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, telrevexParams.var3);
                }
                else
                {
                    for (var i = 0; i < mediaItemsListMaster.Count; i++)
                    {
                        var name = mediaItemsListMaster[i].name.ToLower();
                        name = name.Replace('_', ' ');
                        var name2 = storeName;
                        // A store named "bs" is matched against "bureau de service" instead.
                        if (storeName.ToLower() == "bs")
                            name2 = "bureau de service";
                        AjouteDebug("createNORVANIXBorneTablette compare " + name + " name=" + storeName + " name2="+ name2);
                        if (name.ToLower().Contains(name2))
                        {
                            AjouteDebug("createNORVANIXBorneTablette found storeM:" + mediaItemsListMaster[i].name + " id=" + mediaItemsListMaster[i].Compteur);
                            storeMiM = mediaItemsListMaster[i];
                            break;
                        }
                    }
                }

                if (storeMiM == null)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find storeMiM");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                MediaItems specificMiM = testeOuCreeNiveauMediaOuDatabase(v, storeMiM.compteur, 1, "Projet_Specifique");
                if (specificMiM == null)
                {
                    AjouteDebug("createNORVANIXBorne cannot create Media Projet_Specifique");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                MediaItems Borne_V2MiLM = testeOuCreeNiveauMediaOuDatabase(v, specificMiM.compteur, 1, "Borne_V2");
                if (Borne_V2MiLM == null)
                {
                    AjouteDebug("createNORVANIXBorne cannot create Media Borne_V2");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                MediaItems BorneMiLM = null;

                mediaItemsList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, Borne_V2MiLM.compteur, null, "", false, "");
                if (mediaItemsList != null && mediaItemsList.Count > 0)
                {
                    for (var i = 0; i < mediaItemsList.Count; i++)
                    {
                        if (mediaItemsList[i].name.ToLower() == nameBorne.ToLower())
                        {
                            BorneMiLM = mediaItemsList[i];
                            break;
                        }
                    }
                }

                // Here an existing kiosk copy is refused, while the schedule levels and
                // database-side folders above are reused. By this point the schedule levels and
                // database-side copy have already been made, and this return leaves them in place.
                if (BorneMiLM != null)
                {
                    AjouteDebug("createNORVANIXBorne Media level " + nameBorne + " allready exists");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }


                // The second template is pasted with type 0 under the media-side Borne_V2. As
                // before, the result is found by re-listing the children.
                pasteDirectoryTELREVEX(Borne_V2MiLM.compteur, myMediaItem2.compteur, 0, nameBorne, true, false, false);


                mediaItemsList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, Borne_V2MiLM.compteur, null, "", false, "");
                if (mediaItemsList != null && mediaItemsList.Count > 0)
                {
                    for (var i = 0; i < mediaItemsList.Count; i++)
                    {
                        if (mediaItemsList[i].name.ToLower() == nameBorne.ToLower())
                        {
                            BorneMiLM = mediaItemsList[i];
                            break;
                        }
                    }
                }

                if (BorneMiLM == null)
                {
                    AjouteDebug("createNORVANIXBorne cannot paste " + nameBorne);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                legalParameters lp = new legalParameters();
                // The template's settings are read from config_<template id>.xml under
                // mediasDir\misc\LegalParameters. For example, template 1234 gives
                // ...\config_1234.xml, and the file must already exist.
                var fileName = mediasDir + "\\misc\\LegalParameters\\config_" + myMediaItem2.compteur + ".xml";
                AjouteDebug("getLegalParameters name=" + fileName);

                if (!File.Exists(fileName))
                {
                    AjouteDebug("createNORVANIXBorne cannot get legalParameters:" + fileName);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                lp = lp.load(fileName);
                if (lp == null)
                {
                    AjouteDebug("createNORVANIXBorne  cannot load " + fileName);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                mySlBorne.putArgument();
                // The kiosk level's full path is stored in the legal parameters as
                // scheduleLevelName.
                mySlBorne.fullName = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, mySlBorne.compteur);

                lp.id = BorneMiLM.compteur;
                lp.scheduleLevelId = mySlBorne.compteur;
                lp.scheduleLevelName = mySlBorne.fullName;
                // The legal playlist is the Playlist_veille masterdb.xml. Its full path loses its
                // trailing backslash, matching how full names are trimmed in the helper below.
                lp.playlistId = masterdb2.compteur;
                lp.playlistName = getFullMediaItemName1(v, masterdb2.compteur, "");
                lp.playlistName = lp.playlistName.TrimEnd('\\');

                // The copy's settings are written under the new media-side item's id, so item 5678
                // gets config_5678.xml next to the template's file.
                fileName = mediasDir + "\\misc\\LegalParameters\\config_" + BorneMiLM.compteur + ".xml";

                lp.write(fileName);

                mySlBorne.putArgument();

                // A portrait kiosk gets a device-parameters file named after its schedule level
                // id, with screenOrientation set to 2. creeTousDirectory runs first so the file's
                // folders exist before saveFile writes it.
                if (telrevexParams.var5 == 1)
                {
                    QuaviZo.sources.TELREVEXDeviceParameters dp = null;
                    dp = new QuaviZo.sources.TELREVEXDeviceParameters();
                    dp.levelID = mySlBorne.compteur;
                    dp.setParam = true;
                    dp.androidParams = new TELREVEXDeviceParametersForAndroid();
                    dp.androidParams.screenOrientation = 2;
                    var fileName2 = @"prive\devicesParameters\" + mySlBorne.compteur + ".xml";
                    var dps = new QuaviZo.sources.TELREVEXDevicesParameters();
                    dps.parameters.Add(dp);
                    var content = v.myTELREVEXHelper.TELREVEX.SerializeObject(dps);
                    creeTousDirectory(fileName2);
                    v.myTELREVEXHelper.saveFile(fileName2, 0, content, 1);
                }

                // The schedule builder receives the Playlist_veille masterdb.xml as var1, the
                // Playlist_fond masterdb.xml as var2 and the media-side copy as var3. The portrait
                // flag is passed through, and command2 is set to "Borne".
                var telrevexAToGo = new TELREVEXAwesomiumParams();
                telrevexAToGo.var1 = masterdb2.compteur;
                telrevexAToGo.var2 = masterdb1.compteur;
                telrevexAToGo.var3 = BorneMiLM.compteur;
                telrevexAToGo.var4 = 0;
                telrevexAToGo.var5 = telrevexParams.var5;
                telrevexAToGo.command2 = "Borne";


                // The schedule is built on the kiosk level before it is published.
                creeSchedule2(v, mySlBorne, false, 4, 0, telrevexAToGo);

                publishSchedule(v, 0, mySlBorne.compteur, 0, mySlBorne, 0, 1, "", "", "", "");

                // The input object is reused for the result, overwriting the ids that came in as
                // var2 and var3.
                telrevexParams.var1 = mySlBorne.compteur;
                telrevexParams.var2 = BorneMiLM.level;
                telrevexParams.var3 = specificMi.level;

                telrevexParams.command1 = "OK";

                // This runs after "OK" is set. An exception here is caught below and replaces "OK"
                // with "error".
                legalDocVerifeSiDoitMettreAJourFichier(v, BorneMiLM.compteur);

                return telrevexParams;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. Levels, copies and files made before the
                // failure stay in place.
                AjouteDebug("createNORVANIXBorneTablette  Exception error:" + ex.Message);
                telrevexParams.command1 = "error";

            }
            return telrevexParams;
        }

        /// <summary>
        /// Returns the child of level whose name matches name case-insensitively, creating it with
        /// the given type if there is none. An existing child is returned whatever its type. Any
        /// failure or exception returns null, which callers treat as a stop.
        /// </summary>
        private QuaviZo.sources.MediaItems testeOuCreeNiveauMediaOuDatabase(myViewBag v, int level, int type, string name)
        {
            try
            {

                // The full path is used only in the log line below.
                var fullName = getFullMediaItemName1(v, level, "");
                var fullName2 = fullName.TrimEnd('\\');

                AjouteDebug("testeOuCreeNiveauMediaOuDatabase for level=" + fullName2);
                List<QuaviZo.sources.MediaItems> mediaItemsList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, level, null, "", false, "");
                // A null list counts as failure, while an empty list simply leads to creation.
                if (mediaItemsList == null)
                {
                    AjouteDebug("testeOUCreeNiveauMediaOuDatabase cannot find mil2M");
                    return null;
                }

                MediaItems y = null;

                if (mediaItemsList.Count > 0)
                {
                    for (var i = 0; i < mediaItemsList.Count; i++)
                    {
                        if (mediaItemsList[i].name.ToLower() == name.ToLower())
                        {
                            y = mediaItemsList[i];
                            break;
                        }
                    }
                }

                if (y == null)
                {
                    // The creation call returns the new id, or 0 on failure. The new item is then
                    // re-read by that id so the caller gets the full stored object.
                    var bm = v.myTELREVEXHelper.createMediaItemsDirectory(level, type, name, false);
                    if (bm == 0)
                    {
                        AjouteDebug("testeOUCreeNiveauMediaOuDatabase cannot create");
                        return null;
                    }
                    y = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, bm);

                }
                else
                {
                    AjouteDebug("testeOUCreeNiveauMediaOuDatabase niveau " + name + " trouvé");

                }

                // This catches the case where creation reported an id but the re-read found no
                // item.
                if (y == null)
                {
                    AjouteDebug("testeOUCreeNiveauMediaOuDatabase cannot create2");
                    return null;
                }

                return y;
            }
            catch (Exception ex)
            {
                AjouteDebug("testeOUCreeNiveauMediaOuDatabas  Exception error:" + ex.Message);
            }
            return null;
        }
    }
}
