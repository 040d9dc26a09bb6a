using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Http;
using System.Xml.Linq;
using DorvoMex.Models;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    /// <summary>The members the MediaActions, Fentavan* and RedmineTickets pieces call and no piece held.</summary>
    public partial class PreparationApiController : ApiController
    {
        /// <summary>The value stored under num in a packed "num,value¤num,value" string, "" when absent.</summary>
        private string getArgument(string source, int num)
        {
            return packedArguments.get(source, num);
        }

        /// <summary>
        /// The ticket server of BraraLinDir\prive\redmine.xml (url, key: an administrator's API key,
        /// project and tracker of new tickets), with its users; null when the file or the server
        /// cannot be read.
        /// </summary>
        private redmineDatas getRedmineDatas()
        {
            try
            {
                string f = Path.Combine(BraraLinDir, "prive", "redmine.xml");
                if (!File.Exists(f))
                {
                    AjouteDebug("getRedmineDatas: no " + f);
                    return null;
                }
                XElement x = XElement.Load(f);
                redmineDatas rd = new redmineDatas();
                rd.r = new Redmine.RedmineClient((string)x.Element("url") ?? "", (string)x.Element("key") ?? "");
                rd.proj = (int?)x.Element("project") ?? 0;
                rd.tracker = (int?)x.Element("tracker") ?? 0;
                rd.rus = rd.r.getUsers();
                if (rd.rus == null)
                {
                    AjouteDebug("getRedmineDatas: " + rd.r.error);
                    return null;
                }
                return rd;
            }
            catch (Exception e)
            {
                AjouteDebug("getRedmineDatas Exception error:" + e.Message);
                return null;
            }
        }

        /// <summary>The players with their state (DeviceStates; 0 when it has none); null when they cannot be read.</summary>
        private List<everyWhereDatas> getEtatDiffuseurs(myViewBag v)
        {
            List<BraraLinResponseComputersEVW> l = v.myTVTHelper.connectToEveryWhere();
            if (l == null) return null;
            Dictionary<int, string> states = (v.myTVTHelper.TVT.tvtEVW.getPlayerPCStatesSQL() ?? new List<PlayerPCState>()).GroupBy(s => s.id).ToDictionary(g => g.Key, g => g.First().state);
            return l.Select(c =>
            {
                int.TryParse(states.TryGetValue(c.counterID, out string s) ? s : "", out int state);
                return new everyWhereDatas { id = c.counterID, state = state, computer = c };
            }).ToList();
        }

        /// <summary>Deletes user id; withUsersUnder deletes the users under it (Admin) first, down their whole tree.</summary>
        private void deleteUser(int id, bool withUsersUnder)
        {
            BraraLinLocalDatabase db = Program.createHelper(DorvoMexSettings.current).TELREVEX.telrevexEVW;
            if (withUsersUnder)
                foreach (TELREVEXUser u in db.getTELREVEXUserListSQL(0, false, id, 1) ?? new List<TELREVEXUser>())
                    if (u.Compteur != id && u.Compteur != 0) deleteUser(u.Compteur, true);
            AjouteDebug("deleteUser " + id);
            db.TELREVEXUserDelete(id);
        }

        /// <summary>
        /// Deletes media directory id, the rows of everything under it and its folder under mediasDir
        /// (type 5: misc\Databases, otherwise the folder of the item's own type).
        /// </summary>
        private void deleteDirectoryTVT(int id, int type)
        {
            myViewBag v = new myViewBag { myTELREVEXHelper = Program.createHelper(DorvoMexSettings.current) };
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            MediaItems mi = db.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
            if (mi == null) return;
            string dir = mediasDir + "\\" + mediaTypeDir(type == 5 ? 5 : mi.type) + "\\" + getFullMediaItemName1(v, id).TrimEnd('\\');
            if (!db.MediaItemsDelete(id, 1, 0, "deleteDirectoryTVT"))
            {
                AjouteDebug("deleteDirectoryTVT " + id + " error: " + db.error);
                return;
            }
            try
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
            catch (Exception e)
            {
                AjouteDebug("deleteDirectoryTVT " + dir + " error: " + e.Message);
            }
        }

        /// <summary>
        /// The content of schedule level id: the first element of its daily schedule (type 1), with
        /// its items, its scheduleLevel set; null when the level has none.
        /// </summary>
        private SElement getScheduleContent(myViewBag v, int id)
        {
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            int sid = db.trouveSiScheduleExiste(1, "", id, false);
            Schedule sc = sid == 0 ? null : db.getScheduleSQL(sid, 1);
            SElement se = sc?.sel?.FirstOrDefault();
            if (se != null) se.scheduleLevel = id;
            return se;
        }

        /// <summary>The records of database databaseId that have an emergency time (EmergencyTimes), when the user may reach the database.</summary>
        private IEnumerable<int> getEmergencyTimes1(int databaseId)
        {
            myViewBag v = getViewBag(true);
            if (v == null || getAccessibleMediaItem(v, databaseId) == null) return null;
            return v.myTELREVEXHelper.TELREVEX.telrevexEVW.getEmergencyTimesSQL(databaseId);
        }

        /// <summary>
        /// Copies the start and end hours of the elements of headId's schedule of this type (1: the
        /// daily one, 10 to 16: Monday to Sunday) onto the elements of levelId's, element by element
        /// in start order, as many as both hold. False when either schedule is missing.
        /// </summary>
        private bool copyScheduleHours(myViewBag v, int type, int headId, int levelId)
        {
            BraraLinLocalDatabase db = v.myTELREVEXHelper.TELREVEX.telrevexEVW;
            int hs = db.trouveSiScheduleExiste(type, "", headId, false);
            int ls = db.trouveSiScheduleExiste(type, "", levelId, false);
            Schedule head = hs == 0 ? null : db.getScheduleSQL(hs, 1);
            Schedule sc = ls == 0 ? null : db.getScheduleSQL(ls, 1);
            if (head == null || sc == null)
            {
                AjouteDebug("copyScheduleHours type=" + type + " no schedule for " + (head == null ? headId : levelId));
                return false;
            }
            DateTime now = DateTime.Now;
            for (int i = 0; i < Math.Min(head.sel.Count, sc.sel.Count); i++)
            {
                SElement se = sc.sel[i];
                se._StartTime = head.sel[i]._StartTime;
                se._EndTime = head.sel[i]._EndTime;
                db.updateSElementSQL(ref se, now);
            }
            return true;
        }

        /// <summary>The start and end hours of headId's daily schedule copied onto scheduleLevelId's.</summary>
        private void pasteScheduleStartAndEndHoursOneSE(myViewBag v, int headId, int scheduleLevelId)
        {
            copyScheduleHours(v, 1, headId, scheduleLevelId);
        }

        /// <summary>The same for the schedule of one weekday, day 1 (Monday) to 7 (Sunday): types 10 to 16.</summary>
        private void pasteScheduleStartAndEndHoursOneSEP(myViewBag v, int day, int headId, int scheduleLevelId)
        {
            copyScheduleHours(v, 9 + day, headId, scheduleLevelId);
        }

        /// <summary>Clears the schedules of level scheduleLevelId (their elements and items), so that they are made again.</summary>
        private void resetSchedule(myViewBag v, int scheduleLevelId, int mode)
        {
            if (!v.myTELREVEXHelper.TELREVEX.telrevexEVW.SchedulesOfLevelDeleteSQL(scheduleLevelId, v.telrevexUser.Compteur))
                AjouteDebug("resetSchedule " + scheduleLevelId + " error: " + v.myTELREVEXHelper.TELREVEX.telrevexEVW.error);
        }
    }
}
