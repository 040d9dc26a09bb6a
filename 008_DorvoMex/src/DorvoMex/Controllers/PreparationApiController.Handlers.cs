using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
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

        /// <summary>
        /// The names of the user and the users above it (Admin chain within users, the top one left
        /// out when it is the root), from the top down, joined by backslashes.
        /// </summary>
        private string getFullUserName2(myViewBag v, TVTUser user, List<TVTUser> users)
        {
            List<string> names = new List<string>();
            for (int n = 0; user != null && n < 100; n++)
            {
                names.Insert(0, user.Name);
                if (user.Admin == 0 || user.Admin == user.Compteur) break;
                int admin = user.Admin;
                user = users.FirstOrDefault(u => u.Compteur == admin);
            }
            return string.Join("\\", names);
        }

        /// <summary>
        /// The id of the media item at this path ("videos\\_users\\12": below the medias' root,
        /// "videos" naming that root), 0 when a part of it does not exist.
        /// </summary>
        private int getIDFromName(myViewBag v, string name)
        {
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            List<string> parts = (name ?? "").Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (parts.Count > 0 && parts[0].Equals("videos", StringComparison.OrdinalIgnoreCase)) parts.RemoveAt(0);
            int id = db.getRootMediaItemIDSQL(v.myTVTHelper.TVT.myCompanyID, 1);
            foreach (string part in parts)
            {
                if (id == 0) return 0;
                MediaItems mi = db.getMediaItemFromNameSQL(id, part);
                id = mi == null ? 0 : mi.compteur;
            }
            return id;
        }

        /// <summary>The ticket of this id when the caller wrote it or may reach its level's user, else null.</summary>
        private BraraLinDemande getDemandeAccessible(myViewBag v, int id)
        {
            List<BraraLinDemande> l = v.myTVTHelper.TVT.tvtEVW.getBraraLinDemandeSQL(id, out int total, "", 1);
            if (l == null || l.Count != 1) return null;
            BraraLinDemande d = l[0];
            if (d.CreatedId == v.tvtUser.Compteur) return d;
            return verifieSiUserEstAccessible(v, v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(d.userLevelId)) ? d : null;
        }

        /// <summary>A new ticket written now by the caller.</summary>
        private BraraLinDemande newDemande(myViewBag v)
        {
            BraraLinDemande d = new BraraLinDemande();
            d.Created = d.LastUpdated = DateTime.UtcNow;
            d.CreatedId = d.AuthorId = d.LastUpdatedId = v.tvtUser.Compteur;
            d.CreatedName = d.AuthorName = d.LastUpdatedName = v.tvtUser.Name;
            return d;
        }

        /// <summary>
        /// visioscreen ticket 1: a new ticket for the user var3 (its store level): command2 title,
        /// command3 text, command4 store, command5 extra, var4 category, var5 priority. Its id comes back in var1.
        /// </summary>
        private Task<TVTAwesomiumParams> visioscreenDemandNew(myViewBag v, TVTAwesomiumParams p)
        {
            TVTUser level = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(p.var3);
            if (level == null || !verifieSiUserEstAccessible(v, level)) return Task.FromResult(answer(p, "Error: not authorized"));
            if (string.IsNullOrEmpty(p.command2)) return Task.FromResult(answer(p, "Error: missing parameters"));
            BraraLinDemande d = newDemande(v);
            d.userLevelId = level.Compteur;
            d.Title = p.command2;
            d.ContentForFrontEnd = p.command3 ?? "";
            d.StoreName = p.command4 ?? "";
            d.Extra = p.command5 ?? "";
            d.CategoryId = p.var4;
            d.Priority = p.var5;
            d = v.myTVTHelper.TVT.tvtEVW.BraraLinDemandeAddSQL(d);
            if (d == null) return Task.FromResult(answer(p, "Error: cannot create demand"));
            p.var1 = d.compteur;
            return Task.FromResult(answer(p, "OK"));
        }

        /// <summary>visioscreen ticket 2: deletes ticket var4 and those listed in command1 (ids joined by commas).</summary>
        private TVTAwesomiumParams visioscreenDemandDelete(myViewBag v, TVTAwesomiumParams p)
        {
            List<int> ids = new List<int>();
            if (p.var4 != 0) ids.Add(p.var4);
            foreach (string s in (p.command1 ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                if (int.TryParse(s, out int x) && x > 0) ids.Add(x);
            if (ids.Count == 0) return answer(p, "Error: missing parameters");
            foreach (int id in ids)
            {
                if (getDemandeAccessible(v, id) == null) return answer(p, "Error: not authorized");
                v.myTVTHelper.TVT.tvtEVW.BraraLinDemandeDeleteSQL(id);
            }
            return answer(p, "OK");
        }

        /// <summary>visioscreen ticket 3: an answer (command3) to ticket var4; its id comes back in var1.</summary>
        private Task<TVTAwesomiumParams> visioscreenDemandAddAnswer(myViewBag v, TVTAwesomiumParams p)
        {
            BraraLinDemande parent = getDemandeAccessible(v, p.var4);
            if (parent == null) return Task.FromResult(answer(p, "Error: not authorized"));
            BraraLinDemande d = newDemande(v);
            d.demandParentId = parent.compteur;
            d.userLevelId = parent.userLevelId;
            d.Title = parent.Title;
            d.StoreName = parent.StoreName;
            d.CategoryId = parent.CategoryId;
            d.ContentForFrontEnd = p.command3 ?? "";
            d = v.myTVTHelper.TVT.tvtEVW.BraraLinDemandeAddSQL(d);
            if (d == null) return Task.FromResult(answer(p, "Error: cannot create answer"));
            p.var1 = d.compteur;
            return Task.FromResult(answer(p, "OK"));
        }

        /// <summary>
        /// visioscreen ticket 4: ticket var4 takes state var2, priority var5, category var3, title
        /// command2 and text command3 (the empty ones are left as they are).
        /// </summary>
        private Task<TVTAwesomiumParams> visioscreenDemandUpdate(myViewBag v, TVTAwesomiumParams p)
        {
            BraraLinDemande d = getDemandeAccessible(v, p.var4);
            if (d == null) return Task.FromResult(answer(p, "Error: not authorized"));
            d.Status = p.var2;
            d.Priority = p.var5;
            if (p.var3 != 0) d.CategoryId = p.var3;
            if (!string.IsNullOrEmpty(p.command2)) d.Title = p.command2;
            if (!string.IsNullOrEmpty(p.command3)) d.ContentForFrontEnd = p.command3;
            return Task.FromResult(updateDemande(v, p, d, "Error: cannot update demand"));
        }

        /// <summary>visioscreen ticket 5: answer var4 takes the text command3; only its writer may change it.</summary>
        private Task<TVTAwesomiumParams> visioscreenDemandAnswerUpdate(myViewBag v, TVTAwesomiumParams p)
        {
            BraraLinDemande d = getDemandeAccessible(v, p.var4);
            if (d == null || d.demandParentId == 0 || d.CreatedId != v.tvtUser.Compteur) return Task.FromResult(answer(p, "Error: not authorized"));
            d.ContentForFrontEnd = p.command3 ?? "";
            return Task.FromResult(updateDemande(v, p, d, "Error: cannot update answer"));
        }

        /// <summary>Writes the ticket, dated now by the caller; its id in var1.</summary>
        private TVTAwesomiumParams updateDemande(myViewBag v, TVTAwesomiumParams p, BraraLinDemande d, string error)
        {
            d.LastUpdated = DateTime.UtcNow;
            d.LastUpdatedId = v.tvtUser.Compteur;
            d.LastUpdatedName = v.tvtUser.Name;
            if (v.myTVTHelper.TVT.tvtEVW.BraraLinDemandeUpdateSQL(d) == null) return answer(p, error);
            p.var1 = d.compteur;
            return answer(p, "OK");
        }

        /// <summary>com 76: adds the town to the towns whose trains the scanner fetches (prive\dotNET\QuaviZoScanner\wantedTrain.xml), once.</summary>
        private void addNewTownInWantedTrain(myViewBag v, string town)
        {
            if (string.IsNullOrWhiteSpace(town)) return;
            string f = BraraLinDir + "\\prive\\dotNET\\QuaviZoScanner\\wantedTrain.xml";
            List<string> towns = xmlSerial.load<List<string>>(f) ?? new List<string>();
            if (towns.Any(t => string.Equals(t, town.Trim(), StringComparison.OrdinalIgnoreCase))) return;
            towns.Add(town.Trim());
            creeTousDirectory(f);
            if (!xmlSerial.save(towns, f)) AjouteDebug("addNewTownInWantedTrain cannot write " + f);
        }
    }
}
