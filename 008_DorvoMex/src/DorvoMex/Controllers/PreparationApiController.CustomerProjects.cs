using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using DorvoMex.Models;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    /// <summary>
    /// Indexes in TVTUserRights.rights the web actions test (0: refused). canEditSchedule, to paste
    /// a schedule level and to delete a Zenbetec store or read its customer data (com 58, 60, 61),
    /// is at 55, an index no other right uses; QuaviZo's rights window grants it.
    /// </summary>
    public enum UserRight { canEditSchedule = 55 }

    /// <summary>The mode of verifieSiScheduleLevelEstAccessible: 1, the levels under the user's own level only.</summary>
    public enum canEditScheduleLevel { cannot_edit_own_group_and_lower_levels_only = 1 }

    /// <summary>The statut of a change given to finChangementPourMediaItem (App.finChangementPourMediaItem's 2).</summary>
    public enum ChangementStatutOperation { change = 2 }

    /// <summary>The kind of list of a change given to finChangementPourMediaItem: 4, the media items.</summary>
    public enum ChangementTypeOperation { MediaItems_Modif = 4 }

    /// <summary>
    /// The members the customer-project pieces (ZenbetecStores, IKEATablets, NORVANIX*) call: the users under a user, the
    /// schedule of a level built anew, a legal-documents folder brought to its players, the HFB05
    /// tablets' levels, the presence board's linked tables and com 74, a display switched on or off.
    /// </summary>
    public partial class PreparationApiController : ApiController
    {
        /// <summary>The user u then, depth first, every user under it (Admin the user above) found in all; res is added to (null: a new list).</summary>
        private List<TELREVEXUser> getAllChildUsers(TELREVEXUser u, List<TELREVEXUser> res, List<TELREVEXUser> all)
        {
            if (res == null) res = new List<TELREVEXUser>();
            if (u == null) return res;
            res.Add(u);
            foreach (TELREVEXUser child in all)
            {
                if (child.Admin != u.Compteur) continue;
                if (res.Contains(child)) AjouteDebug("getAllChildUsers loop for user:" + child.Name);
                else getAllChildUsers(child, res, all);
            }
            return res;
        }

        /// <summary>
        /// Builds the schedule of level sl anew, one element over the day: mode 4 (p.command2
        /// "Borne") plays the background playlist p.var2 then the standby playlist p.var1; mode 6
        /// plays the playlist p.var1; mode 0 keeps what the level plays now (after its hours or days
        /// changed). The callers give false and 0 for the third and
        /// fifth arguments and nothing tells what else they would ask: they are only logged.
        /// Returns the new schedule's id, 0 when it cannot be built.
        /// </summary>
        private int creeSchedule2(myViewBag v, ScheduleLevels sl, bool option, int mode, int option2, TVTAwesomiumParams p)
        {
            List<int> items = null;
            if (mode == 4) items = new List<int> { p.var2, p.var1 };
            else if (mode == 6) items = new List<int> { p.var1 };
            else if (mode != 0)
            {
                AjouteDebug("creeSchedule2 unknown mode " + mode);
                return 0;
            }
            if (items != null && items.Contains(0))
            {
                AjouteDebug("creeSchedule2 level " + sl.compteur + ": no playlist");
                return 0;
            }
            BraraLinLocalDatabase db = v.myTELREVEXHelper.TELREVEX.telrevexEVW;
            int id = db.creeScheduleDuNiveauSQL(sl.compteur, sl.name, items, v.telrevexUser.Compteur);
            AjouteDebug("creeSchedule2 level=" + sl.compteur + " mode=" + mode + " (" + option + "," + option2 + ") schedule=" + id);
            return id;
        }

        /// <summary>
        /// A legal-documents folder (id, its settings in misc\LegalParameters\config_{id}.xml) whose
        /// documents changed after its playlist file was written: its schedule level is
        /// published again so that the players take the documents. A folder with no settings is no
        /// legal solution and is left alone, and so is one whose level is out of the caller's reach.
        /// </summary>
        private void legalDocVerifeSiDoitMettreAJourFichier(myViewBag v, int id)
        {
            string config = mediasDir + "\\misc\\LegalParameters\\config_" + id + ".xml";
            legalParameters lp = File.Exists(config) ? new legalParameters().load(config) : null;
            if (lp == null || !verifieSiScheduleLevelEstAccessible(v, lp.scheduleLevelId, 0)) return;
            BraraLinLocalDatabase db = v.myTELREVEXHelper.TELREVEX.telrevexEVW;
            List<MediaItems> docs = db.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id, null, "", false, "");
            string playlist = mediasDir + "\\misc\\Databases\\" + lp.playlistName;
            DateTime written = File.Exists(playlist) ? File.GetLastWriteTime(playlist) : DateTime.MinValue;
            if (docs == null || !docs.Any(d => d.lastModified > written)) return;
            ScheduleLevels sl = getScheduleLevel(v, lp.scheduleLevelId);
            if (sl == null)
            {
                AjouteDebug("legalDocVerifeSiDoitMettreAJourFichier no level " + lp.scheduleLevelId + " for " + id);
                return;
            }
            publishSchedule(v, 0, sl.compteur, 0, sl, 0, 1, "", "", "", "");
        }

        /// <summary>
        /// One pasted tablet folder (name, id) of HFB05 gets its level of that name under sl (made
        /// with sl's settings when missing) and a schedule that plays the folder's playlist
        /// (its masterdb.xml). False when the level or the playlist cannot be found or made.
        /// </summary>
        private bool createIKEAHFB5Tablette2(myViewBag v, ScheduleLevels sl, string name, int id)
        {
            BraraLinLocalDatabase db = v.myTELREVEXHelper.TELREVEX.telrevexEVW;
            int companyID = v.myTELREVEXHelper.TELREVEX.myCompanyID;
            MediaItems masterDb = db.getMediaItemFromNameSQL(id, "masterdb.xml");
            if (masterDb == null)
            {
                AjouteDebug("createIKEAHFB5Tablette2 no masterdb.xml in " + name);
                return false;
            }
            ScheduleLevels level = db.getScheduleLevelsListSQL(companyID, v.telrevexUser, sl.compteur, 1, "")?.Find(l => string.Equals(l.name, name, StringComparison.OrdinalIgnoreCase));
            if (level == null)
            {
                int n = db.ScheduleLevelsAddSubLevel(companyID, sl.compteur, name, sl.paramSL, sl.masterLevel);
                level = n == 0 ? null : getScheduleLevel(v, n);
            }
            if (level == null)
            {
                AjouteDebug("createIKEAHFB5Tablette2 cannot create level " + name);
                return false;
            }
            TVTAwesomiumParams p = new TVTAwesomiumParams();
            p.var1 = masterDb.compteur;
            return creeSchedule2(v, level, false, 6, 0, p) != 0;
        }

        /// <summary>
        /// The table fileName of the copied presence board (misc\Databases\{databaseName}) is linked
        /// to the store's job titles table jobTitlesId: every value that names a table called as
        /// that one takes its id and its cloud path.
        /// </summary>
        private void createNORVANIXTableauDePresenceUpdateTableLiee(myViewBag v, string databaseName, string fileName, int jobTitlesId)
        {
            string path = mediasDir + "\\misc\\Databases\\" + databaseName + "\\" + fileName;
            myXML table = new myXML().loadMyXML(path);
            MediaItems job = jobTitlesId == 0 ? null : v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, jobTitlesId);
            if (table == null || job == null)
            {
                AjouteDebug("createNORVANIXTableauDePresenceUpdateTableLiee cannot link " + path + " to " + jobTitlesId);
                return;
            }
            string jobName = Path.GetFileNameWithoutExtension(job.name).ToLower();
            string jobPath = ("TVTCloud:/medias/misc/databases/" + getFullMediaItemName1(v, jobTitlesId, "")).Replace("\\", "/").Replace(" ", "%20");
            int n = 0;
            foreach (myXMLRecord r in table.fields.SelectMany(f => f.records))
            {
                string val = (r.val ?? "").Replace("%20", " ").Replace("\\", "/");
                if (!val.Contains("/") || Path.GetFileNameWithoutExtension(val.Substring(val.LastIndexOf('/') + 1)).ToLower() != jobName) continue;
                r.id = jobTitlesId;
                r.val = jobPath;
                n++;
            }
            table.saveMyXML(path, false, false);
            AjouteDebug("createNORVANIXTableauDePresenceUpdateTableLiee " + path + ": " + n + " links");
        }

        /// <summary>
        /// com 74: the display var1 (a player) is switched off (var2 1) or on (another var2) through
        /// the relay its level holds (switchDevice); command1 carries the answer.
        /// </summary>
        private async Task<TVTAwesomiumParams> sendSwitchONOff(myViewBag v, TVTAwesomiumParams p)
        {
            BraraLinResponseComputersEVW c = v.myTVTHelper.getComputer(p.var1);
            if (c == null || !verifieSiScheduleLevelEstAccessible(v, c.level, 0)) return answer(p, "Error: not authorized");
            ScheduleLevels sl = getScheduleLevel(v, c.level);
            if (sl == null) return answer(p, "Error: no level");
            return answer(p, await switchDevice(c, sl, p.var2));
        }
    }
}
