/*
 * Implements part of a Web API controller: private helpers that push a head schedule level's hour
 * settings down a tree of schedule levels, one that realigns a single level with a master level,
 * one that sends a command to the computers attached to a level, and authorized actions for media,
 * models, parent chains and validation lists. Every action first builds a myViewBag with
 * getViewBag, which carries the user, the company id and the data helper that all later calls go
 * through. Most actions then check access with verifyIfUserCanAccessMedia before forwarding to a
 * helper. Schedule levels are read after putArgument, and faitArgument runs before each
 * ScheduleLevelsUpdate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using System.IO;
using System.Security.Claims;
using System.Xml.Serialization;
using ImageProcessor;
using DevExpress.Pdf;
using Microsoft.SharePoint.Client;
using System.Security.Principal;
using System.Security.Cryptography;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Services;
using Microsoft.Identity.Client;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Calendar.v3;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Drive.v2;
using Google.Apis.Upload;
using Microsoft.SharePoint.Client.Taxonomy;
using Microsoft.Graph;
using System.Runtime.Remoting;
using System.Security.Policy;
using DevExpress.XtraPrinting;



namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Copies the head level's hours to scheduleLevelId and then to each level below it. Where
        /// timeSlot differs, it is overwritten with the head's value instead of refusing. Returns
        /// "" when everything went through, or the first refusal message met anywhere in the
        /// subtree.
        /// </summary>
        private string pasteScheduleStartAndEndHoursOne2(DorvoMex.Models.myViewBag v, List<QuaviZo.sources.ScheduleLevels> sll2, QuaviZo.sources.ScheduleLevels headSl, int scheduleLevelId, bool testMode)
        {
            string res = "";
            try
            {
                AjouteDebug("pasteScheduleStartAndEndHoursOne scheduleLevelId=" + scheduleLevelId);
                // The head level itself is neither checked nor written. Only its children are
                // handled, through the recursion further down.
                if (scheduleLevelId != headSl.compteur)
                {
                    List<QuaviZo.sources.ScheduleLevels> sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, scheduleLevelId, 0, "");
                    // An unknown id ends the whole paste. The message travels up through every
                    // recursive caller.
                    if (sll == null || sll.Count == 0)
                    {
                        res = "cannot find scheduleLevel " + scheduleLevelId;
                        return res;
                    }
                    QuaviZo.sources.ScheduleLevels sl = sll[0];
                    sl.putArgument();
                    // A set 4096 bit returns the still-empty res, so the caller treats this level
                    // as done and its children are never visited.
                    if ((sl.publishMode & 4096) == 4096)   //bloquage des horaires
                    {
                        AjouteDebug("pasteScheduleStartAndEndHoursOne  ce n'est pas une erreur, ne traite pas car option mise pour bloquer les horaires");
                        return res;
                    }
                    // A difference in any of these four fields produces the message tagged
                    // "(tvtcond)", whichever field actually differs.
                    if (headSl.tvtcond != sl.tvtcond || headSl.tvtcond2 != sl.tvtcond2 || headSl.masterMode != sl.masterMode || headSl.advancedMode != sl.advancedMode)
                    {
                        res = "configuration différente avec " + v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleLevelId) + ": ne peut pas mettre à jour les horaires (tvtcond)";
                        return res;
                    }
                    if (headSl.tvtcond2 != sl.tvtcond2)
                    {
                        res = "configuration différente avec " + v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleLevelId) + ": ne peut pas mettre à jour les horaires (tvtcond2)";
                        return res;
                    }
                    if (headSl.masterMode != sl.masterMode)
                    {
                        res = "configuration différente avec " + v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleLevelId) + ": ne peut pas mettre à jour les horaires (mastermode)";
                        return res;
                    }
                    if (headSl.advancedMode != sl.advancedMode)
                    {
                        res = "configuration différente avec " + v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleLevelId) + ": ne peut pas mettre à jour les horaires (advanced mode)";
                        return res;
                    }
                    if (headSl.timeSlot != sl.timeSlot)
                    {
                        // Writes happen only when testMode is true. With false the walk just
                        // validates the tree and reports the first mismatch.
                        if (testMode)
                        {
                            sl.timeSlot = headSl.timeSlot;
                            sl.faitArgument();
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdate(sl, v.telrevexUser.Compteur);
                        }
                    }

                    if (testMode)
                    {
                        // The SE copy runs after any timeSlot update above, so it sees the level
                        // already carrying the head's slot.
                        pasteScheduleStartAndEndHoursOneSE(v, headSl.compteur, scheduleLevelId);

                    }
                }
                List<QuaviZo.sources.ScheduleLevels> sllRes = new List<QuaviZo.sources.ScheduleLevels>();

                // sll2 is the full level list from which getAllScheduleLevelChilds picks the
                // entries under scheduleLevelId. A null or empty sll2 stops the descent at this
                // level.
                if (sll2 != null && sll2.Count > 0)
                {
                    AjouteDebug("saveTelrevexScheduleParameters sll2.Count=" + sll2.Count);
                    sllRes = getAllScheduleLevelChilds(v, sll2, scheduleLevelId, sllRes, 2);
                    if (sllRes.Count > 0)
                    {
                        AjouteDebug("saveTelrevexScheduleParameters sllRes.Count=" + sllRes.Count);
                        for (int i1 = 0; i1 < sllRes.Count; i1++)
                        {
                            // Depth-first recursion with the same head and list. If child 12
                            // returns "cannot find scheduleLevel 12", siblings after it are
                            // skipped and that text is returned from every level above.
                            res = pasteScheduleStartAndEndHoursOne2(v, sll2, headSl, sllRes[i1].compteur, testMode);
                            if (res != "") return res;
                        }

                    }
                }


            }
            catch (Exception e)
            {
                // A thrown exception is only logged. The method then returns "", the same value as
                // a clean run, so callers cannot tell the two apart.
                AjouteDebug("pasteScheduleStartAndEndHoursOne Exception error:" + e.Message);
            }
            return "";
        }
         /// <summary>
         /// Same walk and checks as pasteScheduleStartAndEndHoursOne2, including overwriting a
         /// differing timeSlot. The only difference is that each level is filled through
         /// pasteScheduleStartAndEndHoursOneSEScheduleSimple instead of the SE copy.
         /// </summary>
         private string pasteScheduleStartAndEndHoursOne1(DorvoMex.Models.myViewBag v, List<QuaviZo.sources.ScheduleLevels> sll2, QuaviZo.sources.ScheduleLevels headSl, int scheduleLevelId, bool testMode)
        {
            string res = "";
            try
            {
                AjouteDebug("pasteScheduleStartAndEndHoursOne scheduleLevelId=" + scheduleLevelId);
                if (scheduleLevelId != headSl.compteur)
                {
                    List<QuaviZo.sources.ScheduleLevels> sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, scheduleLevelId, 0, "");
                    if (sll == null || sll.Count == 0)
                    {
                        res = "cannot find scheduleLevel " + scheduleLevelId;
                        return res;
                    }
                    QuaviZo.sources.ScheduleLevels sl = sll[0];
                    sl.putArgument();
                    if ((sl.publishMode & 4096) == 4096)   //bloquage des horaires
                    {
                        AjouteDebug("pasteScheduleStartAndEndHoursOne  ce n'est pas une erreur, ne traite pas car option mise pour bloquer les horaires");
                        return res;
                    }
                    if (headSl.tvtcond != sl.tvtcond || headSl.tvtcond2 != sl.tvtcond2 || headSl.masterMode != sl.masterMode || headSl.advancedMode != sl.advancedMode)
                    {
                        res = "configuration différente avec " + v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleLevelId) + ": ne peut pas mettre à jour les horaires (tvtcond)";
                        return res;
                    }
                    if (headSl.tvtcond2 != sl.tvtcond2)
                    {
                        res = "configuration différente avec " + v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleLevelId) + ": ne peut pas mettre à jour les horaires (tvtcond2)";
                        return res;
                    }
                    if (headSl.masterMode != sl.masterMode)
                    {
                        res = "configuration différente avec " + v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleLevelId) + ": ne peut pas mettre à jour les horaires (mastermode)";
                        return res;
                    }
                    if (headSl.advancedMode != sl.advancedMode)
                    {
                        res = "configuration différente avec " + v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleLevelId) + ": ne peut pas mettre à jour les horaires (advanced mode)";
                        return res;
                    }
                    if (headSl.timeSlot != sl.timeSlot)
                    {
                        if (testMode)
                        {
                            sl.timeSlot = headSl.timeSlot;
                            sl.faitArgument();
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdate(sl, v.telrevexUser.Compteur);
                        }
                    }

                    if (testMode)
                    {
                        pasteScheduleStartAndEndHoursOneSEScheduleSimple(v, headSl.compteur, scheduleLevelId);

                    }
                }
                List<QuaviZo.sources.ScheduleLevels> sllRes = new List<QuaviZo.sources.ScheduleLevels>();

                if (sll2 != null && sll2.Count > 0)
                {
                    AjouteDebug("saveTelrevexScheduleParameters sll2.Count=" + sll2.Count);
                    sllRes = getAllScheduleLevelChilds(v, sll2, scheduleLevelId, sllRes, 2);
                    if (sllRes.Count > 0)
                    {
                        AjouteDebug("saveTelrevexScheduleParameters sllRes.Count=" + sllRes.Count);
                        for (int i1 = 0; i1 < sllRes.Count; i1++)
                        {
                            // Recurses into this same variant, so the whole subtree uses the
                            // simple-schedule copy.
                            res = pasteScheduleStartAndEndHoursOne1(v, sll2, headSl, sllRes[i1].compteur, testMode);
                            if (res != "") return res;
                        }

                    }
                }


            }
            catch (Exception e)
            {
                AjouteDebug("pasteScheduleStartAndEndHoursOne Exception error:" + e.Message);
            }
            return "";
        }

        /// <summary>
        /// Strict variant: a child whose timeSlot differs from the head is refused instead of
        /// adjusted. In testMode it copies the SE data and then a per-day copy for every day
        /// enabled in the head's tvtcond.
        /// </summary>
        private string pasteScheduleStartAndEndHoursOne(DorvoMex.Models.myViewBag v, List<QuaviZo.sources.ScheduleLevels> sll2, QuaviZo.sources.ScheduleLevels headSl, int scheduleLevelId, bool testMode)
        {
            string res = "";
            try
            {
                AjouteDebug("pasteScheduleStartAndEndHoursOne scheduleLevelId=" + scheduleLevelId);
                if (scheduleLevelId != headSl.compteur)
                {
                    List<QuaviZo.sources.ScheduleLevels> sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, scheduleLevelId, 0, "");
                    if (sll == null || sll.Count == 0)
                    {
                        res = "cannot find scheduleLevel " + scheduleLevelId;
                        return res;
                    }
                    QuaviZo.sources.ScheduleLevels sl = sll[0];
                    sl.putArgument();
                    if ((sl.publishMode & 4096) == 4096)   //bloquage des horaires
                    {
                        AjouteDebug("pasteScheduleStartAndEndHoursOne  ce n'est pas une erreur, ne traite pas car option mise pour bloquer les horaires");
                        return res;
                    }
                    // timeSlot is part of this combined test, so any slot mismatch is reported
                    // here under the "(tvtcond)" label.
                    if (headSl.tvtcond != sl.tvtcond || headSl.tvtcond2 != sl.tvtcond2 || headSl.masterMode != sl.masterMode || headSl.timeSlot != sl.timeSlot || headSl.advancedMode != sl.advancedMode)
                    {
                        res = "configuration différente avec " + v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleLevelId) + ": ne peut pas mettre à jour les horaires (tvtcond)";
                        return res;
                    }
                    if (headSl.tvtcond2 != sl.tvtcond2)
                    {
                        res = "configuration différente avec " + v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleLevelId) + ": ne peut pas mettre à jour les horaires (tvtcond2)";
                        return res;
                    }
                    if (headSl.masterMode != sl.masterMode)
                    {
                        res = "configuration différente avec " + v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleLevelId) + ": ne peut pas mettre à jour les horaires (mastermode)";
                        return res;
                    }
                    if (headSl.advancedMode != sl.advancedMode)
                    {
                        res = "configuration différente avec " + v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleLevelId) + ": ne peut pas mettre à jour les horaires (advanced mode)";
                        return res;
                    }
                    if (headSl.timeSlot != sl.timeSlot)
                    {
                        res = "configuration différente avec " + v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleLevelId) + ": ne peut pas mettre à jour les horaires (timeslot)";
                        return res;
                    }

                    if (testMode)
                    {
                        pasteScheduleStartAndEndHoursOneSE(v, headSl.compteur, scheduleLevelId);
                        // Maps the loop index to the day bits used in tvtcond. For example, with
                        // tvtcond = 62 (2+4+8+16+32), indexes 0 to 4 match, so
                        // pasteScheduleStartAndEndHoursOneSEP is called for days 1 to 5. The
                        // Sunday bit 1 sits at index 6 and is therefore passed as day 7.
                        for (int i = 0; i < 7; i++)
                        {
                            int jj;
                            switch (i)
                            {
                                case 0: jj = 2;break; //lundi
                                case 1: jj = 4;break; //mardi
                                case 2: jj = 8;break; //mercredi
                                case 3: jj = 16; break; //jeudi
                                case 4: jj = 32; break; //vendredi
                                case 5: jj = 64; break; //samedi
                                case 6: jj = 1; break; //dimanche
                                default: jj = 0; break;
                            }
                            // Only the head's tvtcond is tested. The child's tvtcond equals it
                            // here, because any difference was refused above.
                            if ((headSl.tvtcond & jj) != 0)
                            {
                                pasteScheduleStartAndEndHoursOneSEP(v, i + 1, headSl.compteur, scheduleLevelId);

                            }
                        }
                    }
                }
                    List<QuaviZo.sources.ScheduleLevels> sllRes = new List<QuaviZo.sources.ScheduleLevels>();
                if (sll2 != null && sll2.Count>0)
                {
                    AjouteDebug("saveTelrevexScheduleParameters sll2.Count=" + sll2.Count);
                    // Children come from sll2 in the same way as in the other two variants.
                    // Recursion stops at the first non-empty message.
                    sllRes = getAllScheduleLevelChilds(v,sll2, scheduleLevelId, sllRes,2);
                    if (sllRes.Count > 0)
                    {
                        AjouteDebug("saveTelrevexScheduleParameters sllRes.Count=" + sllRes.Count);
                        for (int i1 = 0; i1 < sllRes.Count; i1++)
                        {
                                res = pasteScheduleStartAndEndHoursOne(v, sll2, headSl, sllRes[i1].compteur, testMode);
                                if (res != "") return res;
                        }

                    }
                }
 

            }
            catch (Exception e)
            {
                AjouteDebug("pasteScheduleStartAndEndHoursOne Exception error:" + e.Message);
            }
            return "";
        }

        /// <summary>
        /// Makes one level sl follow masterSL: it copies the day and mode settings and the
        /// timeSlot, saves sl, and recreates its schedule when required. Returns "" or a note such
        /// as "must create schedule". A rejection string is returned before any write when sl
        /// cannot follow.
        /// </summary>
        private string updateStartAndEndHourForScheduleLevel(DorvoMex.Models.myViewBag v, QuaviZo.sources.ScheduleLevels sl, QuaviZo.sources.ScheduleLevels masterSL, int doitRecreer)
        {
            string res = "";
            // Despite its name, oldHour holds the master's timeSlot. This is the value sl receives
            // below.
            int oldHour = masterSL.timeSlot;
            bool shouldBeRecreated = false;
            sl.putArgument();
            // A level with masterMode 0 is refused before putArgument results are used for
            // anything else and before any write.
            if (sl.masterMode == 0)
            {
                return "cannot handle change for this level (mastermode=0)";
            }
            // Any set 4096 bit stops the update. This mirrors the skip in the paste methods, but
            // here it is reported with a message.
            if ((sl.publishMode & 4096) != 0)    //bloquage des horaires
            {
                return "start and end hour cannot be changed by upper level";                
            }
            // Master in simple mode and child in advanced mode: the child's schedule is reset
            // right away with resetSchedule, and the recreate flag is set.
            if (masterSL.advancedMode == 0 && sl.advancedMode == 1) { resetSchedule(v, sl.compteur, 0); shouldBeRecreated = true; res = "must reset schedule"; }
            if (masterSL.advancedMode == 1 && sl.advancedMode == 0) { AjouteDebug("saveTelrevexScheduleParameters Aie1");sl.tvtcond = 127;}
            // Both levels in simple mode: a recreate is needed only when masterMode, tvtcond2 or
            // tvtcond differ. For example, master tvtcond 62 against child 127 sets res to "must
            // create schedule".
            if (masterSL.advancedMode==0 && sl.advancedMode==0)
            {
                if(masterSL.masterMode != sl.masterMode || masterSL.tvtcond2 != sl.tvtcond2 || masterSL.tvtcond != sl.tvtcond)
                {
                    shouldBeRecreated = true;
                    res = "must create schedule";
                }
            }
            // These copies must stay after the comparisons above, which read the child's previous
            // values. Moved earlier, the comparisons would always find equality.
            sl.tvtcond2 = masterSL.tvtcond2;
            sl.tvtcond = masterSL.tvtcond;
            sl.masterMode = masterSL.masterMode;


            // doitRecreer equal to 2 forces a recreate and replaces any earlier message. Any other
            // value leaves the decision to the mode comparisons.
            if (doitRecreer == 2)
            {
                shouldBeRecreated = true;
                res = "must create schedule(1)";
            }
            // Example: child timeSlot 5 and master timeSlot 7. oldTimeSlot keeps 5, sl gets 7 and
            // is saved, the schedule may be recreated, and then verifieStartHourSchedule receives
            // the previous value 5.
            if(sl.timeSlot != oldHour) //heures de début et fin
            {
                int oldTimeSlot = sl.timeSlot;
                sl.timeSlot = oldHour;

                sl.faitArgument();
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdate(sl, v.telrevexUser.Compteur);
                // creeSchedule2 runs only after ScheduleLevelsUpdate, so it works from the level
                // as already saved with the master's settings.
                if (shouldBeRecreated)                  
                {
                    creeSchedule2(v, sl, false, 0,0,null);
                }
                verifieStartHourSchedule(v,sl,oldTimeSlot);
            }
            else
            {
                // Same save-then-recreate sequence without the start-hour check, because the slot
                // did not change.
                sl.faitArgument();
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdate(sl, v.telrevexUser.Compteur);
                if (shouldBeRecreated)                  
                {
                    creeSchedule2(v, sl, false, 0,0,null);
                }
            }
            return res;
        }
       
        /// <summary>
        /// Finds every connected computer whose level equals scheduleLevelId exactly, with no
        /// descent into child levels. It sends them a single command in one session and closes that
        /// session. Errors are only logged.
        /// </summary>
        private void rebooteDiffuseurs(DorvoMex.Models.myViewBag v, int scheduleLevelId)
        {
            try
            {
                AjouteDebug("rebooteDiffuseurs scheduleLevelId=" + scheduleLevelId);
                List<int> ids = new List<int>();
                // connectToEveryWhere may return null. That case, like an empty list or no match,
                // leaves ids empty, and only the count=0 line is logged.
                List<QuaviZo.sources.BraraLinResponseComputersEVW> tvtr = v.myTELREVEXHelper.connectToEveryWhere();
                if (tvtr != null)
                {
                    for (int i = 0; i < tvtr.Count; i++) if(tvtr[i].level == scheduleLevelId)
                        {
                            ids.Add(tvtr[i].counterID);
                        }
                }
                if (ids.Count > 0)
                {
                    AjouteDebug("rebooteDiffuseurs count=" + ids.Count);
                    everyWhereConnection conn = configureEVW(v,true);
                    // When the connection status is false, nothing is sent and nothing further is
                    // logged.
                    if (conn.status)
                    {
                        AjouteDebug("rebooteDiffuseurs status=true");
                        // The argument string embeds the connection's myNumID, which is also
                        // passed separately. The command goes to all collected counter IDs in one
                        // call, then StopSession1 closes the session with that id.
                        string arguments = "1!" + conn.myNumID.ToString() + "!" + "039"+"¤"+"RAZ";
                        conn.oserviceEVW.sendCommandPPCDebut1(ids.ToArray(), arguments, conn.myNumID);
                        conn.oserviceEVW.StopSession1(conn.myNumID);

                    }

                }
                else
                {
                    AjouteDebug("rebooteDiffuseurs count=0");
                }
            }
            catch (Exception e)
            {
                AjouteDebug("rebooteDiffuseurs Exception error:" + e.Message);
             }
        }
        /// <summary>
        /// Ajoute un model
        /// </summary>
        [System.Web.Http.Authorize]

        [System.Web.Http.HttpPost]
        public string addModel(string name, int level)
        {
            // A missing viewbag or an empty userEmail returns null, not an error string.
            DorvoMex.Models.myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") { return null; }
            // The full media item name of level is trimmed of trailing backslashes. It serves both
            // as the name for the access check and as the folder under the databases directory.
            string itemName= getFullMediaItemName1(v, level,"");
            itemName = itemName.TrimEnd(new char[] { '\\' });

            System.Web.Http.Controllers.HttpActionContext ac1;

            // A null result from verifyIfUserCanAccessMedia means refusal, and the model is not
            // written.
            if (verifyIfUserCanAccessMedia(v, itemName, 5, true, out ac1, true) == null)
            {
                AjouteDebug("addModel not authorized for ID="+level+" name="+itemName);
                return ("error: not authorized");
            }

            return addModelTELREVEX(v, name, level, itemName);
        }
        /// <summary>
        /// Exceptions are turned into "error:" followed by the exception message, so callers
        /// receive a string in every case.
        /// </summary>
        public string addModelTELREVEX(DorvoMex.Models.myViewBag v, string name, int level, string dirName)
        {
            try
            {
                // a model of the database of folder dirName: its columns with one empty record (com 36 makes records of it)
                return saveModel(mediasDir + "\\misc\\Databases\\" + dirName + "\\", name, null);

            }
            catch (Exception e)
            {
                AjouteDebug("addModelTELREVEX Exception error:" + e.Message.ToString());
            return ("error:"+e.Message.ToString());
            }
        }




        /// <summary>
        /// saveTelrevexAngTable
        /// </summary>
        [System.Web.Http.Authorize]

        [System.Web.Http.HttpPost]
        public string saveTelrevexAngTable(string name, DorvoMex.Models.TelrevexAngTable def)
        {
            // name is rewritten by transString before logging and before the access check. The
            // check is made on that name plus ".xml", and a refusal returns null rather than an
            // error string.
            DorvoMex.Models.myViewBag v = getViewBag(true);
            if (v == null) return null;
            name = transString(name, false);

            AjouteDebug("saveDefinitionsTable " + name);


            System.Web.Http.Controllers.HttpActionContext ac1;

            if (verifyIfUserCanAccessMedia(v, name + ".xml", 5, true, out ac1, true) == null)
            {
                AjouteDebug("saveDefinitionsTable not authorized");
                return null;
            }

            
               return  saveDefinitionsTable(v, name, def);
        }


        /// <summary>
        /// Retourne le Logo de l'entreprise
        /// </summary>
        /// <returns></returns>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]


        public  string getLogoForDesign( string databaseName, string designName)
        {
            // Forwarded without building a viewbag or making an access check in this method.
            return (getLogoForDesignTELREVEX(databaseName, designName));
        }
        /// <summary>
        /// Retourne les paramètres d'un media (pour un DB et un media précis)
        /// </summary>
        [System.Web.Http.Authorize]

        [System.Web.Http.HttpGet]
        public IEnumerable<DorvoMex.Models.TelrevexMediaProperties> getMediaPropertiesFromId(int id, bool access=false)
        {

            // access defaults to false and is passed through unchanged.
            return getMediaPropertiesFromId1(id, access);
        }


        [System.Web.Http.Authorize]

        [System.Web.Http.HttpPost]
        public string saveMediaPropertiesFromId(DorvoMex.Models.TelrevexMediaPropertiesSave prop)

        {

            return saveMediaPropertiesFromId1(prop);
        }
        /// <summary>
        /// Retourne les paramètres du dossier playlist ,(pour un DB et un id précis)
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]
        public IEnumerable<DorvoMex.Models.TelrevexMediaProperties> getPlaylistDirectoryPropertiesFromId(int id, bool access = false)
        {

            return getPlayListDirectoryPropertiesFromId1(id, access);
        }


        [System.Web.Http.Authorize]

        [System.Web.Http.HttpPost]
        public string savePlaylistDirectoryPropertiesFromId(DorvoMex.Models.TelrevexMediaPropertiesSave prop)
        {
            return savePlaylistDirectoryPropertiesFromId1(prop);
        }

        /// <summary>
        /// Retourne le nom d'un id
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public string getMediaNameFromId(int id)
        {
            return getMediaNameFromId1(id);

        }
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]
        public string getModifiedDateFromId(int dirID, int type)
        {

            try
            {
                AjouteDebug("getModifiedDateFromId for dirID=" + dirID);
                // The order of checks is viewbag, then a positive dirID, then access, then lookup.
                // Each failure returns a string starting with "error:".
                DorvoMex.Models.myViewBag v = getViewBag(true);
                if (v == null) { return "error: no viewbag"; }

                if (dirID <= 0) { return "error: invalid parameter"; }

                string itemName = getFullMediaItemName1(v, dirID, "");
                itemName = itemName.TrimEnd(new char[] { '\\' });

                System.Web.Http.Controllers.HttpActionContext ac1;

                // This check passes 0 and false and uses the overload without the last argument,
                // unlike addModel's write-level check.
                if (verifyIfUserCanAccessMedia(v, itemName, 0, false, out ac1) == null)
                {
                    AjouteDebug("getModifiedDateFromId not authorized for ID=" + dirID + " name=" + itemName);
                    return ("error: not authorized");

                }
                QuaviZo.sources.MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, dirID);
                if (mi == null) { return "error: cannot find MediaItems";  }
                
                // No culture is given here, so the "/" and ":" separators in this custom format
                // come from the current thread culture.
                string dt = mi.lastModified.ToString("dd/MM/yyyy HH:mm:ss");
                AjouteDebug("getModifiedDateFromId for " + mi.name+" id="+ dirID + " date=" + dt);
                return dt;


            }
            catch (Exception e)
            {
                AjouteDebug("getModifiedDateFromId Exception error:" + e.Message.ToString());
                return ("error:" + e.Message.ToString());
            }


        }
        [System.Web.Http.Authorize]

        [System.Web.Http.HttpPost]
        public string getParents(int id)
        {
            try
            {
                AjouteDebug("getParents:" + id);
                DorvoMex.Models.myViewBag v = getViewBag(true);
                if (v == null) { return "error: no viewbag"; }

                // Ids of zero or below are refused before any name lookup.
                if (id <= 0) { return "error: invalid parameter"; }

                string itemName = getFullMediaItemName1(v, id, "");
                itemName = itemName.TrimEnd(new char[] { '\\' });
                int levelMode=0;

                QuaviZo.sources.MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id);
                if (mi == null)
                {
                    return "error: MediaItem=null";

                }
                if (mi.type == 0)
                {
                    return getParents1(v, id, "");
                }
                // Items of type 5 are checked with level 5. All other types reaching the check use
                // 0.
                if (mi.type == 5) levelMode = 5;
                

                System.Web.Http.Controllers.HttpActionContext ac1;
              

                // A refusal returns a plain message without the "error:" prefix used elsewhere in
                // this method.
                if (verifyIfUserCanAccessMedia(v, itemName, levelMode, false, out ac1, false) == null)
                {

                    return "cannot access this id (3)";

                }
                return getParents1(v, id,"");
            }
            catch (Exception e)
            {
                AjouteDebug("getParents Exception error:" + e.Message.ToString());
                return ("error:" + e.Message.ToString());
            }
        }

        [System.Web.Http.Authorize]

        [System.Web.Http.HttpPost]
        public string getUserParents(int id)
        {
            try
            {
                AjouteDebug("getUserParents:" + id);
                DorvoMex.Models.myViewBag v = getViewBag(true);
                if (v == null) { return "error: no viewbag"; }

                QuaviZo.sources.TELREVEXUser tu = null;

                // id 0 means the calling user, with no rights test. Any other id needs a nonzero
                // rights entry 41 on the caller.
                if (id == 0) { tu = v.telrevexUser; }
                else
                {

                    if(v.telrevexUser.R.rights[41] == 0 ) return "error: security problem";
                    tu = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(id);
                    if (tu == null)
                    {
                        AjouteDebug("getUserParents cannot get BraraLin user id=" + id);
                        return "error: security problem";
                    }


                }
                tu.putArgument();
                // putArgument runs first, then the accessibility check applies to both the caller
                // and a looked-up user.
                if(!verifieSiUserEstAccessible(v, tu)) return "error: security problem";


                string res = "";
                int id1 = tu.Admin;
                int ctr = 0;
                // Walks up the Admin links and collects ids, not names. Example: tu.Admin = 12,
                // user 12 has Admin 5, user 5 has Admin 0, giving "12,5". The counter caps the
                // result at 20 ids even if the chain loops.
                while (id1 != 0 && ctr < 20)
                {
                    ctr += 1;
                    if (res != "") res += ",";
                    res += id1.ToString();
                    QuaviZo.sources.TELREVEXUser tu1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(id1);
                    // An Admin id that no longer resolves to a user ends the chain, keeping the id
                    // already appended.
                    if (tu1 != null)
                    {
                        id1 = tu1.Admin;


                    }
                    else
                    {
                        id1 = 0;
                    }

                }
                return res;


            }
            catch (Exception e)
            {
                AjouteDebug("getUserParents Exception error:" + e.Message.ToString());
                return ("error:" + e.Message.ToString());
            }
        }
        /// <summary>
        /// Builds a comma list from dirID upward by following each level's level field until it is
        /// 0. Example: level 30 with parent 10, and 10 with parent 0, gives "30,10". Any level not
        /// found makes the whole result null.
        /// </summary>
        private string getScheduleParents1(DorvoMex.Models.myViewBag v, int dirID, string res)
        {
            List<QuaviZo.sources.ScheduleLevels> sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, dirID, 0, "");
            if (sll == null || sll.Count == 0)
            {
                AjouteDebug("getScheduleParents1 cannot find scheduleLevel " + dirID);
                return null;

            }
            if (res != "") res += ",";
            res += sll[0].compteur.ToString();
            if (sll[0].level != 0)
            {
                res = getScheduleParents1(v, sll[0].level, res);

            }
            return res;

        }
        [System.Web.Http.Authorize]

        [System.Web.Http.HttpPost]
        public string getScheduleParents(int id)
        {
            try
            {
                AjouteDebug("getScheduleParents:" + id);
                DorvoMex.Models.myViewBag v = getViewBag(true);
                if (v == null) { return "error: no viewbag"; }

                if (id <= 0) { return "error: invalid parameter"; }
                int n = id;


                AjouteDebug("getScheduleParents level=" + n );

                // Access is checked for the requested level only. Its ancestors are listed without
                // their own check.
                if (!verifieSiScheduleLevelEstAccessible(v, n, 0))
                {
                    AjouteDebug("getScheduleParents id="+n+ " not accessible for user "+v.userEmail);
                    return null;
                }
                // This lookup only proves the level exists. getScheduleParents1 then reads it
                // again from the database.
                List<QuaviZo.sources.ScheduleLevels> sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, n, 0, "");
                if (sll == null || sll.Count == 0)
                {
                    AjouteDebug("getScheduleParents cannot find scheduleLevel " + n);
                    return null;

                }



                return getScheduleParents1(v, id, "");
            }
            catch (Exception e)
            {
                AjouteDebug("getScheduleParents Exception error:" + e.Message.ToString());
                return ("error:" + e.Message.ToString());
            }
        }
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]


        public IEnumerable<DorvoMex.Models.TelrevexAngMediaItem> getMediasFromId(int id, int type = 0, int notBase64 = 0, int specialParameter = 0)
        {

            // type 1, 8 and 20 are routed to group, schedule-level and user listings. Any other
            // type is a media listing through getMediasFromUserId.
            if (type == 1)
            {
                return getGroupsFromId(id);

            }
            if (type == 8)
            {
                return getSLFromId(id);

            }
            if (type == 20)
            {
                return getUsersFromId(id, false);

            }




            return getMediasFromUserId(id, type, notBase64,specialParameter);
        }
        /// <summary>
        /// Retourne les informations d'un media donné par son ID
        /// </summary>
        /// 

        [System.Web.Http.Authorize]

        [System.Web.Http.HttpGet]
        public DorvoMex.Models.TelrevexAngMediaItem getMediasFromOneId(int id, int type = 0, int notBase64 = 0)
        {

            return TELREVEXGetMediasFromOneId(id, type, notBase64);

        }

        /// <summary>
        /// Search des medias donné par son ID
        /// </summary>

        [System.Web.Http.Authorize]

        [System.Web.Http.HttpGet]
        public IEnumerable<DorvoMex.Models.TelrevexAngMediaItem> searchMedias(int type, int level, string search, bool includeSubdir = false, int notBase64 = 0, int createDateMode = 0)
        {
            // Search is not offered for the group, schedule-level or user types. They return null
            // instead of an empty list.
            if (type == 1)
            {
                return null;
            }
            if (type == 8)
            {
                return null;
            }
            if (type == 20)
            {
                return null;
            }



            return searchMedias1(type, level, search, includeSubdir, notBase64, createDateMode);


        }

        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]
        public string getMediaItemDirectoriesFromName(string name)
        {
            return telrevexGetMediaItemDirectoriesFromName(name);
        }
        [System.Web.Http.Authorize]

        [System.Web.Http.HttpGet]
        public string getMediaItemDirectories(int id)
        {
            return telrevexGetMediaItemDirectories(id);
        }
        [System.Web.Http.Authorize]

        [System.Web.Http.HttpGet]
        public string createEDesign(string name,string eDesignName)
        {
            return createEDesign1(name, eDesignName);
        }
        [System.Web.Http.Authorize]

        [System.Web.Http.HttpGet]
        public IEnumerable<DorvoMex.Models.databaseValidationAng> getDatabaseValidationList()
        {
            DorvoMex.Models.myViewBag v = getViewBag(true);
            if (v == null) { return null; }
            try
            {
                // Only the low four bits count. For example, wav 18 gives 18 & 15 = 2, which is
                // accepted, while wav 3 is refused and returns null.
                int wav = v.telrevexUser.webAccessval1;
                if( ((wav & 15) == 1) || ((wav & 15) == 2))
                {
                    AjouteDebug("getDatabaseValidationList P1");
                    List<QuaviZo.sources.databaseValidation> sll = getDatabaseValidationsAccessibleByModerator(v);
                    AjouteDebug("getDatabaseValidationList P2");
                    if (sll != null && sll.Count > 0)
                    {
                        AjouteDebug("getDatabaseValidationList P3=" + sll.Count);
                        CultureInfo culture = new CultureInfo("fr-FR");
                        List<DorvoMex.Models.databaseValidationAng> li = new List<DorvoMex.Models.databaseValidationAng>();
                        for (int i=0;i<sll.Count;i++)
                        {
                            AjouteDebug("getDatabaseValidationList P4");
                            DorvoMex.Models.databaseValidationAng l = new DorvoMex.Models.databaseValidationAng();
                            l.id = sll[i].id;
                            l.recordId= sll[i].recordId;
                            l.databaseId = sll[i].databaseId;
                            l.databaseLevelId = sll[i].databaseLevelId;
                            l.type = sll[i].type;
                            // GetDirectoryName drops the file part, keeping only the database
                            // folder.
                            l.databaseName = System.IO.Path.GetDirectoryName(sll[i].databaseName);
                            AjouteDebug("getDatabaseValidationList P5");
                            l.databaseNameForAngular = l.databaseName;
                            l.databaseNameForAngular= l.databaseNameForAngular.TrimEnd(new char[] { '\\' });

                            // Example: "Shop\\Menu Items\\data.xml" becomes "Shop\\Menu Items",
                            // then "Shop/Menu%20Items", and then gets the cloud prefix. Only
                            // spaces are escaped this way.
                            l.databaseNameForAngular = l.databaseNameForAngular.Replace("\\", "/");
                            l.databaseNameForAngular = l.databaseNameForAngular.Replace(" ", "%20");
                            l.databaseNameForAngular = "TELREVEXCloud:/medias/misc/databases/" + l.databaseNameForAngular;
                            AjouteDebug("getDatabaseValidationList P6");
                            // The date uses a fixed fr-FR culture, so the output does not depend
                            // on the server culture.
                            l.dt = sll[i].dt.ToString("dd/MM/yyyy HH:mm:ss", culture);
                            if (sll[i].Param1 != "")
                            {
                                AjouteDebug("getDatabaseValidationList P7");
                                // Param1 holds Base64 of UTF-8 text. Malformed Base64 throws, and
                                // the catch below then makes the whole method return null.
                                byte[] b1 = System.Convert.FromBase64String(sll[i].Param1);
                                string s1 = System.Text.Encoding.UTF8.GetString(b1);
                                AjouteDebug("getDatabaseValidationList P8");
                                DorvoMex.Models.recordValidation r1 = new DorvoMex.Models.recordValidation();
                                // loadFromString returns the parsed object, which replaces r1. A
                                // null result leaves contributorName unset for this entry.
                                r1= r1.loadFromString(s1);
                                if(r1!= null)
                                {
                                    AjouteDebug("getDatabaseValidationList P9");
                                    l.contributorName = r1.tvtby;
                                }
                            }
                            AjouteDebug("getDatabaseValidationList P10");

                            li.Add(l);

                        }
                        return li;

                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getDatabaseValidationList Exception :" + e.Message.ToString());
            }
            // Reached on a refused access value, on an empty or null validation list, or after an
            // exception.
            return null;
        }
        [System.Web.Http.Authorize]

        [System.Web.Http.HttpPost]
        public IEnumerable<int> getEmergencyTimes(int databaseId)
        {
            // Forwarded as-is. databaseId is not checked in this method.
            return getEmergencyTimes1(databaseId);
        }



    }
}
