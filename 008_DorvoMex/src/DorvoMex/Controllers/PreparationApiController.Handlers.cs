using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Http;
using DorvoMex.Models;
using Newtonsoft.Json;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    /// <summary>
    /// The handlers genericCommand dispatches to (by com code) and the helpers they share. Each
    /// answers with the parameters it was given: command1 "OK" or an error text, ids in var1/var2,
    /// lists as Base64 of their JSON in command2 (the form the pie chart of piece .9 answers in).
    /// </summary>
    public partial class PreparationApiController : ApiController
    {
        /// <summary>The object as indented JSON, for the debug log.</summary>
        private string SerializeObject(object o)
        {
            return JsonConvert.SerializeObject(o, Formatting.Indented);
        }

        /// <summary>Base64 of the UTF-8 JSON of the object, the form lists travel back in.</summary>
        private static string toBase64Json(object o)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o)));
        }

        private static TVTAwesomiumParams answer(TVTAwesomiumParams p, string command1)
        {
            p.command1 = command1;
            return p;
        }

        /// <summary>The schedule level of this id, null when there is none.</summary>
        private ScheduleLevels getScheduleLevel(myViewBag v, int id)
        {
            List<ScheduleLevels> l = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, id, 0, "");
            return l == null || l.Count == 0 ? null : l[0];
        }

        /// <summary>
        /// True when the level lies in the user's tree: the user's starting level (0: all) is the
        /// level or one above it. A mode other than 0 leaves the starting level itself out, so only
        /// the levels below it may be changed.
        /// </summary>
        private bool verifieSiScheduleLevelEstAccessible(myViewBag v, int id, int mode)
        {
            int start = v.tvtUser.startingLevel;
            if (id == 0) return start == 0 && mode == 0;
            if (mode != 0 && id == start) return false;
            return v.myTVTHelper.verifieSiLevelDansStartingLevel(v.myTVTHelper.getScheduleLevels(v.tvtUser, false), v.tvtUser, id, start);
        }

        /// <summary>com 5: the levels right under var1 (id, name, full name).</summary>
        private TVTAwesomiumParams getLevelsFromId(myViewBag v, TVTAwesomiumParams p)
        {
            if (!verifieSiScheduleLevelEstAccessible(v, p.var1, 0)) return answer(p, "Error: not authorized");
            List<ScheduleLevels> l = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, p.var1, 1, "");
            if (l == null) return answer(p, "Error: database");
            p.command2 = toBase64Json(l.Select(sl => new { id = sl.compteur, sl.name, fullName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, sl.compteur) }));
            return answer(p, "OK");
        }

        /// <summary>com 7: a new level named command1 under var1; its id comes back in var1.</summary>
        private TVTAwesomiumParams scheduleLevelsAddSubLevel(myViewBag v, TVTAwesomiumParams p)
        {
            if (string.IsNullOrEmpty(p.command1)) return answer(p, "Error: missing parameters");
            if (!verifieSiScheduleLevelEstAccessible(v, p.var1, 0)) return answer(p, "Error: not authorized");
            int id = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, p.var1, p.command1, "", 0);
            if (id == 0) return answer(p, "Error: cannot create level");
            p.var1 = id;
            return answer(p, "OK");
        }

        /// <summary>com 8: level var1 takes the name command1.</summary>
        private TVTAwesomiumParams scheduleLevelsRenameLevel(myViewBag v, TVTAwesomiumParams p)
        {
            if (string.IsNullOrEmpty(p.command1)) return answer(p, "Error: missing parameters");
            if (!verifieSiScheduleLevelEstAccessible(v, p.var1, 1)) return answer(p, "Error: not authorized");
            ScheduleLevels sl = getScheduleLevel(v, p.var1);
            if (sl == null) return answer(p, "Error: level not found");
            sl.name = p.command1;
            v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(sl, v.tvtUser.Compteur);
            return answer(p, "OK");
        }

        /// <summary>com 9: deletes level var1, the levels under it and their schedules; the user's own starting level stays.</summary>
        private TVTAwesomiumParams scheduleLevelsDeleteLevel(myViewBag v, TVTAwesomiumParams p)
        {
            if (!verifieSiScheduleLevelEstAccessible(v, p.var1, 1)) return answer(p, "Error: not authorized");
            if (getScheduleLevel(v, p.var1) == null) return answer(p, "Error: level not found");
            if (!v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsDeleteSQL(p.var1, v.tvtUser.Compteur)) return answer(p, "Error: cannot delete level");
            return answer(p, "OK");
        }

        /// <summary>com 50: level var1 moves under level var2, never under itself or a level of its own tree.</summary>
        private TVTAwesomiumParams moveScheduleLevel(myViewBag v, TVTAwesomiumParams p)
        {
            if (!verifieSiScheduleLevelEstAccessible(v, p.var1, 1) || !verifieSiScheduleLevelEstAccessible(v, p.var2, 0)) return answer(p, "Error: not authorized");
            ScheduleLevels sl = getScheduleLevel(v, p.var1);
            if (sl == null || getScheduleLevel(v, p.var2) == null) return answer(p, "Error: level not found");
            if (v.myTVTHelper.verifieSiLevelDansStartingLevel(v.myTVTHelper.getScheduleLevels(v.tvtUser, false), v.tvtUser, p.var2, p.var1)) return answer(p, "Error: cannot move a level under itself");
            sl.level = p.var2;
            v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdateLevelSQL(sl, v.tvtUser.Compteur);
            return answer(p, "OK");
        }

        /// <summary>com 77: the levels of the user's tree whose name holds command1 (id, name, full name).</summary>
        private TVTAwesomiumParams searchLevel(myViewBag v, TVTAwesomiumParams p)
        {
            if (string.IsNullOrEmpty(p.command1)) return answer(p, "Error: missing parameters");
            Dictionary<int, ScheduleLevels> all = v.myTVTHelper.getScheduleLevels(v.tvtUser, false);
            var found = all.Values
                .Where(sl => sl.name.IndexOf(p.command1, StringComparison.OrdinalIgnoreCase) >= 0 && v.myTVTHelper.verifieSiLevelDansStartingLevel(all, v.tvtUser, sl.compteur, v.tvtUser.startingLevel))
                .Select(sl => new { id = sl.compteur, sl.name, fullName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, sl.compteur) }).ToList();
            p.var1 = found.Count;
            p.command2 = toBase64Json(found);
            return answer(p, "OK");
        }

        /// <summary>com 43: the players placed at level var1: their count in var2, their names in command2.</summary>
        private TVTAwesomiumParams findIfScheduleLevelIsUsedByPlayer(myViewBag v, TVTAwesomiumParams p)
        {
            if (!verifieSiScheduleLevelEstAccessible(v, p.var1, 0)) return answer(p, "Error: not authorized");
            List<BraraLinResponseComputersEVW> l = v.myTVTHelper.TVT.tvtEVW.getComputersFromLevelSQL(p.var1);
            if (l == null) return answer(p, "Error: database");
            p.var2 = l.Count;
            p.command2 = toBase64Json(l.Select(c => new { id = c.counterID, name = c.PCName }));
            return answer(p, "OK");
        }

        /// <summary>com 95: the levels of the user's tree whose schedules play media item (or playlist) var1.</summary>
        private TVTAwesomiumParams playlistUsedBy(myViewBag v, TVTAwesomiumParams p)
        {
            List<ScheduleLevels> l = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsUsingMediaSQL(p.var1);
            if (l == null) return answer(p, "Error: database");
            Dictionary<int, ScheduleLevels> all = v.myTVTHelper.getScheduleLevels(v.tvtUser, false);
            var used = l.Where(sl => v.myTVTHelper.verifieSiLevelDansStartingLevel(all, v.tvtUser, sl.compteur, v.tvtUser.startingLevel))
                .Select(sl => new { id = sl.compteur, sl.name, fullName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, sl.compteur) }).ToList();
            p.var2 = used.Count;
            p.command2 = toBase64Json(used);
            return answer(p, "OK");
        }

        /// <summary>com 46: user var1 gets user var2 as the user above it (Admin); both must be the caller's or under it.</summary>
        private TVTAwesomiumParams changeUserParents(myViewBag v, TVTAwesomiumParams p)
        {
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            TVTUser user = db.getTVTUserFromIdSQL(p.var1);
            TVTUser parent = db.getTVTUserFromIdSQL(p.var2);
            if (user == null || parent == null) return answer(p, "Error: user not found");
            if (user.Compteur == v.tvtUser.Compteur || !verifieSiUserEstAccessible(v, user) || !verifieSiUserEstAccessible(v, parent)) return answer(p, "Error: not authorized");
            // The new parent may not be the user itself or one of the users under it.
            TVTUser up = parent;
            for (int n = 0; up != null && n < 100; n++, up = up.Admin == 0 || up.Admin == up.Compteur ? null : db.getTVTUserFromIdSQL(up.Admin))
                if (up.Compteur == user.Compteur) return answer(p, "Error: not authorized");
            user.Admin = parent.Compteur;
            db.TVTUserUpdate(user);
            return answer(p, "OK");
        }
    }
}
