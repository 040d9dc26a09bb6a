using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using DorvoMex.Models;
using Newtonsoft.Json;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    /// <summary>
    /// The handlers genericCommand dispatches to (by com code) and the helpers they share. Each
    /// answers with the parameters it was given: command1 "OK" or an error text, ids in var1/var2,
    /// lists as Base64 of their JSON in command2 (the form the pie chart of the Visioscreen piece answers in).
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
            List<int> ids = idList(p.command1);
            if (p.var4 != 0) ids.Insert(0, p.var4);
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

        /// <summary>The booking configuration's file: prive\dotnet\TELREVEXBooking\config.xml under BraraLinDir.</summary>
        private string bookingConfigFile { get { return BraraLinDir + "\\prive\\dotnet\\TELREVEXBooking\\config.xml"; } }

        /// <summary>
        /// The booking configuration and its source idBElt when the caller may change it (its own
        /// booking configuration, or all of them when it has none); null otherwise.
        /// </summary>
        private TELREVEXBookingElt getBookingElt(myViewBag v, int idBElt, out TELREVEXBookingParam param)
        {
            string error = "";
            param = braraLinXml.load<TELREVEXBookingParam>(bookingConfigFile, ref error) ?? new TELREVEXBookingParam();
            if (v.tvtUser.bookingConfigurationNum != 0 && v.tvtUser.bookingConfigurationNum != idBElt) return null;
            return param.TELREVEXBookingElts.FirstOrDefault(e => e.idBElt == idBElt);
        }

        private TVTAwesomiumParams saveBookingParam(TELREVEXBookingParam param, TVTAwesomiumParams p)
        {
            string error = "";
            creeTousDirectory(bookingConfigFile);
            braraLinXml.save(param, bookingConfigFile, ref error);
            return answer(p, error == "" ? "OK" : "Error: " + error);
        }

        /// <summary>The next free id among the configuration's buildings and rooms.</summary>
        private static int newBookingId(TELREVEXBookingParam param)
        {
            IEnumerable<Batiment> sites = param.TELREVEXBookingElts.SelectMany(e => e.Batiments);
            return sites.Select(b => b.id).Concat(sites.SelectMany(b => b.Rooms).Select(r => r.id)).DefaultIfEmpty(0).Max() + 1;
        }

        private TVTAwesomiumParams bookingAnswer(int idBElt, Func<TELREVEXBookingElt, TELREVEXBookingParam, TVTAwesomiumParams, string> change, myViewBag v)
        {
            TVTAwesomiumParams p = new TVTAwesomiumParams();
            TELREVEXBookingElt elt = getBookingElt(v, idBElt, out TELREVEXBookingParam param);
            if (elt == null) return answer(p, "Error: not authorized");
            string res = change(elt, param, p);
            return res == "OK" ? saveBookingParam(param, p) : answer(p, res);
        }

        /// <summary>com 20: a new building named name in booking source idBElt; its id in var1.</summary>
        private TVTAwesomiumParams addNewBookingSite(myViewBag v, int idBElt, string name)
        {
            return bookingAnswer(idBElt, (elt, param, p) =>
            {
                if (string.IsNullOrEmpty(name)) return "Error: missing parameters";
                Batiment b = new Batiment { id = newBookingId(param), name = name };
                elt.Batiments.Add(b);
                p.var1 = b.id;
                return "OK";
            }, v);
        }

        /// <summary>com 21: a copy named name of building siteId, with copies of its rooms; its id in var1.</summary>
        private TVTAwesomiumParams pasteBookingSite(myViewBag v, int idBElt, int siteId, string name)
        {
            return bookingAnswer(idBElt, (elt, param, p) =>
            {
                Batiment source = elt.Batiments.FirstOrDefault(b => b.id == siteId);
                if (source == null) return "Error: site not found";
                Batiment copy = braraLinXml.fromString<Batiment>(braraLinXml.toString(source));
                copy.id = newBookingId(param);
                copy.name = string.IsNullOrEmpty(name) ? source.name : name;
                elt.Batiments.Add(copy);
                foreach (Room r in copy.Rooms)
                {
                    r.id = newBookingId(param);
                    r.site = copy.id;
                }
                p.var1 = copy.id;
                return "OK";
            }, v);
        }

        /// <summary>com 22: deletes building siteId and its rooms.</summary>
        private TVTAwesomiumParams deleteBookingSite(myViewBag v, int idBElt, int siteId)
        {
            return bookingAnswer(idBElt, (elt, param, p) => elt.Batiments.RemoveAll(b => b.id == siteId) > 0 ? "OK" : "Error: site not found", v);
        }

        /// <summary>com 23: a new room named command1 in building var2 of source var1; its id in var1.</summary>
        private TVTAwesomiumParams addBookingRoom(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            return bookingAnswer(tvtParams.var1, (elt, param, p) =>
            {
                Batiment site = elt.Batiments.FirstOrDefault(b => b.id == tvtParams.var2);
                if (site == null) return "Error: site not found";
                if (string.IsNullOrEmpty(tvtParams.command1)) return "Error: missing parameters";
                Room r = new Room { id = newBookingId(param), site = site.id, name = tvtParams.command1 };
                site.Rooms.Add(r);
                p.var1 = r.id;
                return "OK";
            }, v);
        }

        /// <summary>com 24: a copy named name of room roomId of building siteId; its id in var1.</summary>
        private TVTAwesomiumParams pasteBookingRoom(myViewBag v, int idBElt, int siteId, int roomId, string name)
        {
            return bookingAnswer(idBElt, (elt, param, p) =>
            {
                Batiment site = elt.Batiments.FirstOrDefault(b => b.id == siteId);
                Room source = site?.Rooms.FirstOrDefault(r => r.id == roomId);
                if (source == null) return "Error: room not found";
                Room copy = braraLinXml.fromString<Room>(braraLinXml.toString(source));
                copy.id = newBookingId(param);
                copy.name = string.IsNullOrEmpty(name) ? source.name : name;
                site.Rooms.Add(copy);
                p.var1 = copy.id;
                return "OK";
            }, v);
        }

        /// <summary>com 25: deletes room roomId of building siteId.</summary>
        private TVTAwesomiumParams deleteBookingRoom(myViewBag v, int idBElt, int siteId, int roomId)
        {
            return bookingAnswer(idBElt, (elt, param, p) =>
            {
                Batiment site = elt.Batiments.FirstOrDefault(b => b.id == siteId);
                return site != null && site.Rooms.RemoveAll(r => r.id == roomId) > 0 ? "OK" : "Error: room not found";
            }, v);
        }

        /// <summary>The source as JSON in Base64, its passwords and tokens left out.</summary>
        private static string bookingEltWithoutSecrets(object o)
        {
            Newtonsoft.Json.Linq.JToken t = Newtonsoft.Json.Linq.JToken.FromObject(o);
            foreach (Newtonsoft.Json.Linq.JProperty secret in t.SelectTokens("$..*").OfType<Newtonsoft.Json.Linq.JObject>()
                .SelectMany(x => x.Properties()).Where(x => x.Name == "password" || x.Name == "cryptedPassword" || x.Name == "Param6").ToList())
                secret.Value = "";
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(t.ToString(Formatting.None)));
        }

        /// <summary>What pick finds in booking source idBElt, in command2 without its secrets.</summary>
        private TVTAwesomiumParams bookingRead(myViewBag v, int idBElt, Func<TELREVEXBookingElt, object> pick)
        {
            TVTAwesomiumParams p = new TVTAwesomiumParams();
            TELREVEXBookingElt elt = getBookingElt(v, idBElt, out TELREVEXBookingParam param);
            if (elt == null) return answer(p, "Error: not authorized");
            object o = pick(elt);
            if (o == null) return answer(p, "Error: not found");
            p.var1 = idBElt;
            p.command2 = bookingEltWithoutSecrets(o);
            return answer(p, "OK");
        }

        /// <summary>com 26: booking source idBElt (its buildings and rooms) in command2, without its secrets.</summary>
        private TVTAwesomiumParams getBookingParameters1(myViewBag v, int idBElt)
        {
            return bookingRead(v, idBElt, elt => elt);
        }

        /// <summary>
        /// com 27: booking source var1 takes the values of command2 (as getBookingParameters1 gives
        /// it); the passwords and the token it was sent without stay as they were.
        /// </summary>
        private TVTAwesomiumParams saveBookingParameters1(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            TELREVEXBookingElt sent;
            try
            {
                sent = JsonConvert.DeserializeObject<TELREVEXBookingElt>(Encoding.UTF8.GetString(Convert.FromBase64String(tvtParams.command2 ?? "")));
            }
            catch (Exception e) when (e is FormatException || e is JsonException)
            {
                return answer(tvtParams, "Error: bad parameters");
            }
            if (sent == null) return answer(tvtParams, "Error: bad parameters");
            TELREVEXBookingElt elt = getBookingElt(v, tvtParams.var1, out TELREVEXBookingParam param);
            if (elt == null) return answer(tvtParams, "Error: not authorized");
            sent.idBElt = elt.idBElt;
            if (sent.password == "") sent.password = elt.password;
            if (sent.cryptedPassword == "") sent.cryptedPassword = elt.cryptedPassword;
            if (sent.Param6 == "") sent.Param6 = elt.Param6;
            Dictionary<int, Room> rooms = elt.Batiments.SelectMany(b => b.Rooms).GroupBy(r => r.id).ToDictionary(g => g.Key, g => g.First());
            foreach (Room r in sent.Batiments.SelectMany(b => b.Rooms))
                if (rooms.TryGetValue(r.id, out Room old))
                {
                    if (r.password == "") r.password = old.password;
                    if (r.cryptedPassword == "") r.cryptedPassword = old.cryptedPassword;
                }
            param.TELREVEXBookingElts[param.TELREVEXBookingElts.IndexOf(elt)] = sent;
            return saveBookingParam(param, tvtParams);
        }

        /// <summary>com 28: booking source var1 takes the password command1.</summary>
        private TVTAwesomiumParams changeBookingPassword(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            TELREVEXBookingElt elt = getBookingElt(v, tvtParams.var1, out TELREVEXBookingParam param);
            if (elt == null) return answer(tvtParams, "Error: not authorized");
            if (string.IsNullOrEmpty(tvtParams.command1)) return answer(tvtParams, "Error: missing parameters");
            elt.password = tvtParams.command1;
            elt.cryptedPassword = "";
            tvtParams.command1 = "";
            return saveBookingParam(param, tvtParams);
        }

        /// <summary>com 29: booking source var1 keeps the access token command1, dated now.</summary>
        private TVTAwesomiumParams saveBookingToken(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            TELREVEXBookingElt elt = getBookingElt(v, tvtParams.var1, out TELREVEXBookingParam param);
            if (elt == null) return answer(tvtParams, "Error: not authorized");
            if (string.IsNullOrEmpty(tvtParams.command1)) return answer(tvtParams, "Error: missing parameters");
            elt.Param6 = tvtParams.command1;
            elt.tokenOriginalDate = DateTime.UtcNow.ToString("o");
            elt.faitArgument();
            tvtParams.command1 = "";
            return saveBookingParam(param, tvtParams);
        }

        /// <summary>com 31: room roomId of building siteId of source idBElt in command2, without its secrets.</summary>
        private TVTAwesomiumParams getBookingDatasRoom(myViewBag v, int idBElt, int siteId, int roomId)
        {
            return bookingRead(v, idBElt, elt => elt.Batiments.FirstOrDefault(b => b.id == siteId)?.Rooms.FirstOrDefault(x => x.id == roomId));
        }

        /// <summary>com 10 and 12: clears the schedules of level var1 (the level stays).</summary>
        private TVTAwesomiumParams scheduleRaz(myViewBag v, TVTAwesomiumParams p)
        {
            if (!verifieSiScheduleLevelEstAccessible(v, p.var1, 0)) return answer(p, "Error: not authorized");
            return answer(p, v.myTVTHelper.TVT.tvtEVW.SchedulesOfLevelDeleteSQL(p.var1, v.tvtUser.Compteur) ? "OK" : "Error: database");
        }

        /// <summary>com 62: the schedules of level var2 are replaced by copies of those of level var1.</summary>
        private TVTAwesomiumParams pasteSchedule(myViewBag v, TVTAwesomiumParams p)
        {
            if (p.var1 == p.var2 || !verifieSiScheduleLevelEstAccessible(v, p.var1, 0) || !verifieSiScheduleLevelEstAccessible(v, p.var2, 0)) return answer(p, "Error: not authorized");
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            if (!db.SchedulesOfLevelDeleteSQL(p.var2, v.tvtUser.Compteur) || !db.copySchedulesOfLevelSQL(p.var1, p.var2, v.tvtUser.Compteur)) return answer(p, "Error: database");
            return answer(p, "OK");
        }

        /// <summary>
        /// A copy of level source (its options and schedules) under destParent, named newName (the
        /// source's name when empty); withSubLevels copies the levels under it too, each under its
        /// own name. levels is the list of levels to find them in. The copy's id, 0 when it fails.
        /// </summary>
        private int pasteScheduleLevel1(myViewBag v, List<ScheduleLevels> levels, int source, int destParent, string newName, bool withSubLevels)
        {
            ScheduleLevels sl = levels.FirstOrDefault(x => x.compteur == source);
            if (sl == null) return 0;
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            int id = db.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, destParent, string.IsNullOrEmpty(newName) ? sl.name : newName, sl.paramSL, sl.masterLevel);
            if (id == 0) return 0;
            if (!db.copySchedulesOfLevelSQL(source, id, v.tvtUser.Compteur)) AjouteDebug("pasteScheduleLevel1 cannot copy the schedules of " + source + ": " + db.error);
            if (withSubLevels)
                foreach (ScheduleLevels child in levels.Where(x => x.level == source && x.compteur != id).ToList())
                    pasteScheduleLevel1(v, levels, child.compteur, id, child.name, true);
            return id;
        }

        /// <summary>
        /// Hands the publication of level scheduleLevel to the scanner, which holds the publishing
        /// engine: a job in BraraLinDir\prive\dotNET\QuaviZoScanner\jobs\publishSchedule_n.xml (the
        /// folder com 91 writes the other clouds' jobs to) with the arguments as given; mode 1
        /// publishes a master level, masterString giving its "device,level" pairs. "OK", or "error"
        /// when the job cannot be written.
        /// </summary>
        private string publishSchedule(myViewBag v, int mode, int scheduleLevel, int subLevel, ScheduleLevels sl, int addDays, int publishPourDiffusion, string command2, string command3, string command4, string masterString)
        {
            GeneralParams gp = new GeneralParams();
            gp.com = mode;
            gp.var1 = scheduleLevel;
            gp.var2 = subLevel;
            gp.var3 = addDays;
            gp.var4 = publishPourDiffusion;
            gp.var5 = v.tvtUser.Compteur;
            gp.command1 = "publishSchedule";
            gp.command2 = command2;
            gp.command3 = command3;
            gp.command4 = command4;
            gp.command5 = masterString;
            gp.command6 = sl == null ? "" : sl.name;
            string jobs = BraraLinDir + "\\prive\\dotNET\\QuaviZoScanner\\jobs\\";
            int n = 1;
            while (System.IO.File.Exists(jobs + "publishSchedule_" + n + ".xml")) n++;
            try
            {
                creeTousDirectory(jobs + "publishSchedule_" + n + ".xml");
                gp.write(jobs + "publishSchedule_" + n + ".xml");
                return "OK";
            }
            catch (Exception e)
            {
                AjouteDebug("publishSchedule " + scheduleLevel + " error: " + e.Message);
                return "error";
            }
        }

        /// <summary>Switches a relay of the Shelly cloud on or off ("on"/"off"): POST /device/relay/control.</summary>
        private async Task controlRelay(string id, string token, HttpClient client, string onOff)
        {
            FormUrlEncodedContent content = new FormUrlEncodedContent(new Dictionary<string, string> { { "id", id }, { "auth_key", token }, { "channel", "0" }, { "turn", onOff } });
            HttpResponseMessage response = await client.PostAsync("/device/relay/control", content);
            response.EnsureSuccessStatusCode();
        }

        /// <summary>The answer of the Shelly cloud at path (such as /device/status) for the device.</summary>
        private async Task<string> getStatus(string id, string token, string path, HttpClient client)
        {
            FormUrlEncodedContent content = new FormUrlEncodedContent(new Dictionary<string, string> { { "id", id }, { "auth_key", token } });
            HttpResponseMessage response = await client.PostAsync(path, content);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>The folder under mediasDir of the media items of a type: 5 the databases, 0 the designs, else the videos.</summary>
        private static string mediaTypeDir(int type)
        {
            return type == 5 ? "misc\\Databases" : type == 0 ? "designs" : "videos";
        }

        /// <summary>
        /// Copies media directory sourceId (the rows of it and of everything under it, and its
        /// folder under mediasDir) into destParent under newName. substituteName also gives the
        /// new name to the items right under the copy that bear the source's name. The callers pass
        /// false for option2 and option3, and none tells what they change: they change nothing.
        /// </summary>
        private void pasteDirectoryTVT(int destParent, int sourceId, int type, string newName, bool substituteName, bool option2, bool option3)
        {
            myViewBag v = new myViewBag { myTELREVEXHelper = Program.createHelper(DorvoMexSettings.current) };
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            MediaItems source = db.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, sourceId);
            if (source == null) return;
            int id = copyMediaItemTree(db, source, destParent, newName);
            if (id == 0) return;
            if (substituteName)
                foreach (MediaItems mi in db.getMediaItemFromLevelSQL(0, id, null, "", false) ?? new List<MediaItems>())
                    if (mi.name.Contains(source.name) && source.name != "")
                    {
                        mi.name = mi.name.Replace(source.name, newName);
                        db.updateModifsMediaItems(mi, 0);
                    }
            string from = mediasDir + "\\" + mediaTypeDir(type) + "\\" + getFullMediaItemName1(v, sourceId);
            string to = mediasDir + "\\" + mediaTypeDir(type) + "\\" + getFullMediaItemName1(v, id);
            if (System.IO.Directory.Exists(from))
                v.myTVTHelper.TVT.DirectoryCopy(from, to, true);
            if (substituteName && System.IO.Directory.Exists(to))
                foreach (string f in System.IO.Directory.GetFileSystemEntries(to))
                {
                    string name = System.IO.Path.GetFileName(f);
                    if (!name.Contains(source.name) || source.name == "") continue;
                    string dest = System.IO.Path.Combine(to, name.Replace(source.name, newName));
                    if (System.IO.Directory.Exists(f)) System.IO.Directory.Move(f, dest);
                    else System.IO.File.Move(f, dest);
                }
        }

        /// <summary>The same copy under the second name of the engine.</summary>
        private void pasteDirectoryTELREVEX(int destParent, int sourceId, int type, string newName, bool substituteName, bool option2, bool option3)
        {
            pasteDirectoryTVT(destParent, sourceId, type, newName, substituteName, option2, option3);
        }

        /// <summary>Copies item mi and everything under it into parent (named name); the copy's id, 0 when it fails.</summary>
        private int copyMediaItemTree(BraraLinLocalDatabase db, MediaItems mi, int parent, string name)
        {
            int id = db.copyMediaItemSQL(mi.compteur, parent, name);
            if (id == 0)
            {
                AjouteDebug("copyMediaItemTree " + mi.compteur + " error: " + db.error);
                return 0;
            }
            if (mi.dirType == TVTConst.mediaItemDirType.directory)
                foreach (MediaItems child in db.getMediaItemFromLevelSQL(0, mi.compteur, null, "", false) ?? new List<MediaItems>())
                    copyMediaItemTree(db, child, id, child.name);
            return id;
        }

        /// <summary>
        /// Sends a mail to the addresses of to (joined by ';') and cc through the SMTP server of
        /// optionsDir\mail.xml (host, port, ssl, user, password, from); attachments are file names
        /// joined by ';'; the body is HTML unless plainText. Logged and dropped when it fails.
        /// </summary>
        private async Task mySendMail(string optionsDir, string to, string subject, string body, string cc, string attachments, bool plainText, int priority)
        {
            try
            {
                string file = System.IO.Path.Combine(optionsDir ?? "", "mail.xml");
                System.Xml.Linq.XElement ms = System.IO.File.Exists(file) ? System.Xml.Linq.XElement.Load(file) : null;
                string host = (string)ms?.Element("host") ?? "";
                if (host == "" || string.IsNullOrWhiteSpace(to))
                {
                    AjouteDebug("mySendMail: no mail server (" + file + ") or no address");
                    return;
                }
                char[] sep = new char[] { ';', ',' };
                using (System.Net.Mail.MailMessage m = new System.Net.Mail.MailMessage())
                using (System.Net.Mail.SmtpClient c = new System.Net.Mail.SmtpClient(host, (int?)ms.Element("port") ?? 25))
                {
                    m.From = new System.Net.Mail.MailAddress((string)ms.Element("from"));
                    foreach (string a in to.Split(sep, StringSplitOptions.RemoveEmptyEntries)) m.To.Add(a.Trim());
                    foreach (string a in (cc ?? "").Split(sep, StringSplitOptions.RemoveEmptyEntries)) m.CC.Add(a.Trim());
                    foreach (string f in (attachments ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) m.Attachments.Add(new System.Net.Mail.Attachment(f));
                    m.Subject = subject;
                    m.Body = body;
                    m.IsBodyHtml = !plainText;
                    m.Priority = (System.Net.Mail.MailPriority)priority;
                    c.EnableSsl = (bool?)ms.Element("ssl") ?? false;
                    string user = (string)ms.Element("user") ?? "";
                    if (user != "") c.Credentials = new System.Net.NetworkCredential(user, (string)ms.Element("password") ?? "");
                    await c.SendMailAsync(m);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("mySendMail error: " + e.Message);
            }
        }

        /// <summary>com 67: deletes the players var1 and those listed in command1 (ids joined by commas), each when its level is in the caller's tree.</summary>
        private TVTAwesomiumParams deleteDevices(myViewBag v, TVTAwesomiumParams p)
        {
            List<int> ids = idList(p.command1);
            if (p.var1 != 0) ids.Insert(0, p.var1);
            if (ids.Count == 0) return answer(p, "Error: missing parameters");
            int deleted = 0;
            foreach (int id in ids)
            {
                BraraLinResponseComputersEVW c = v.myTVTHelper.getComputer(id);
                if (c == null || !verifieSiScheduleLevelEstAccessible(v, c.level, 0)) continue;
                if (v.myTVTHelper.TVT.tvtEVW.ComputersDeleteSQL(id)) deleted++;
            }
            p.var2 = deleted;
            return answer(p, deleted == ids.Count ? "OK" : "Error: not all deleted");
        }

        /// <summary>com 51: media item (or playlist folder) var1 moves, with its folder, into directory var2 of the same tree.</summary>
        private TVTAwesomiumParams movePlaylist(myViewBag v, TVTAwesomiumParams p)
        {
            MediaItems mi = getAccessibleMediaItem(v, p.var1);
            MediaItems dest = getAccessibleMediaItem(v, p.var2);
            if (mi == null || dest == null || dest.dirType != TVTConst.mediaItemDirType.directory || dest.type != mi.type) return answer(p, "Error: not authorized");
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            for (MediaItems up = dest; up != null; up = up.level == 0 ? null : db.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, up.level))
                if (up.compteur == mi.compteur) return answer(p, "Error: cannot move a folder into itself");
            string from = mediasDir + "\\" + mediaTypeDir(mi.type) + "\\" + getFullMediaItemName1(v, mi.compteur).TrimEnd('\\');
            mi.level = dest.compteur;
            db.updateModifsMediaItems(mi, v.tvtUser.Compteur);
            string to = mediasDir + "\\" + mediaTypeDir(mi.type) + "\\" + getFullMediaItemName1(v, mi.compteur).TrimEnd('\\');
            creeTousDirectory(to);
            if (System.IO.Directory.Exists(from)) System.IO.Directory.Move(from, to);
            else if (System.IO.File.Exists(from)) System.IO.File.Move(from, to);
            return answer(p, "OK");
        }

        /// <summary>The uploaded file of this name (mediasDir\Uploads), null when there is none.</summary>
        private string uploadedFile(string name)
        {
            string f = mediasDir + "\\Uploads\\" + System.IO.Path.GetFileName(name ?? "");
            return System.IO.File.Exists(f) ? f : null;
        }

        /// <summary>
        /// com 116: the zip mediasDir\Uploads\command1 is unpacked into media directory var1: each
        /// file goes to the directory's folder and gets its media item (folders of the zip become
        /// directories). The number of files in var2.
        /// </summary>
        private TVTAwesomiumParams importZipFile(myViewBag v, TVTAwesomiumParams p)
        {
            MediaItems dir = getAccessibleMediaItem(v, p.var1);
            if (dir == null || dir.dirType != TVTConst.mediaItemDirType.directory) return answer(p, "Error: not authorized");
            string zip = uploadedFile(p.command1);
            if (zip == null) return answer(p, "Error: file not found");
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            string baseDir = System.IO.Path.GetFullPath(mediasDir + "\\" + mediaTypeDir(dir.type) + "\\" + getFullMediaItemName1(v, dir.compteur).TrimEnd('\\'));
            int files = 0;
            using (System.IO.Compression.ZipArchive a = System.IO.Compression.ZipFile.OpenRead(zip))
                foreach (System.IO.Compression.ZipArchiveEntry e in a.Entries.Where(x => x.Name != ""))
                {
                    string[] parts = e.FullName.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Any(x => x == "..") || !System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, string.Join("\\", parts))).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) continue;
                    int parent = dir.compteur;
                    for (int i = 0; i < parts.Length - 1; i++)
                    {
                        MediaItems sub = db.getMediaItemFromNameSQL(parent, parts[i]);
                        parent = sub != null ? sub.compteur : v.myTVTHelper.createMediaItemsDirectory(parent, dir.type, parts[i], false);
                    }
                    string dest = System.IO.Path.Combine(baseDir, string.Join("\\", parts));
                    creeTousDirectory(dest);
                    e.ExtractToFile(dest, true);
                    if (db.getMediaItemFromNameSQL(parent, e.Name) == null) db.MediaItemsAddFileSQL(parent, dir.type, e.Name);
                    files++;
                }
            p.var2 = files;
            return answer(p, "OK");
        }

        /// <summary>
        /// com 80: the users of command1, one a line "name;email", are added under the caller, each
        /// with a new password; the number added in var2. A line whose email is already used is skipped.
        /// </summary>
        private TVTAwesomiumParams importeUtilisateurs(myViewBag v, TVTAwesomiumParams p)
        {
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            int added = 0;
            foreach (string line in (p.command1 ?? "").Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = line.Split(';');
                if (f.Length < 2 || f[1].Trim() == "" || db.getTVTUserSQL(f[1].Trim(), v.myTVTHelper.TVT.myCompanyID, 0) != null) continue;
                TVTUser u = new TVTUser();
                u.Name = f[0].Trim();
                u.email = f[1].Trim();
                u.password = v.myTVTHelper.passwordHash(v.myTVTHelper.generatePassword());
                u.Admin = v.tvtUser.Compteur;
                u.startingLevel = v.tvtUser.startingLevel;
                u.startingLevelVideos = v.tvtUser.startingLevelVideos;
                u.startingLevelDatabase = v.tvtUser.startingLevelDatabase;
                if (db.TVTUserAdd(u, v.myTVTHelper.TVT.myCompanyID) != 0) added++;
            }
            p.var2 = added;
            return answer(p, "OK");
        }

        /// <summary>com 78: the names of the files at FTP address command1 (user command2, password command3), one a line in command2.</summary>
        private TVTAwesomiumParams getFTPFileList(myViewBag v, TVTAwesomiumParams p)
        {
            try
            {
#pragma warning disable SYSLIB0014
                System.Net.FtpWebRequest r = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(p.command1);
#pragma warning restore SYSLIB0014
                r.Method = System.Net.WebRequestMethods.Ftp.ListDirectory;
                r.Credentials = new System.Net.NetworkCredential(p.command2 ?? "", p.command3 ?? "");
                using (System.Net.WebResponse response = r.GetResponse())
                using (System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream()))
                    p.command2 = sr.ReadToEnd();
                p.command3 = "";
                return answer(p, "OK");
            }
            catch (Exception e) when (e is System.Net.WebException || e is NotSupportedException || e is UriFormatException || e is InvalidCastException)
            {
                p.command2 = p.command3 = "";
                return answer(p, "Error: " + e.Message);
            }
        }

        /// <summary>
        /// True when playlist (or playlist folder) id lies in the caller's tree of playlists: its
        /// starting level of playlists (0: all) is the item or a folder above it.
        /// </summary>
        private bool verifieSiPlaylistEstAccessible(myViewBag v, int id)
        {
            int start = v.tvtUser.startingLevelGroups;
            for (int n = 0; n < 100; n++)
            {
                if (start == 0 || id == start) return true;
                ScheduleGroups sg = id == 0 ? null : v.myTVTHelper.TVT.tvtEVW.getScheduleGroupsSQL(id);
                if (sg == null) return false;
                id = sg.level;
            }
            return false;
        }

        private static List<int> idList(string s)
        {
            List<int> ids = new List<int>();
            foreach (string x in (s ?? "").Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                if (int.TryParse(x, out int id) && id > 0) ids.Add(id);
            return ids;
        }

        /// <summary>com 1: the media items of command1 (ids joined by commas) are appended to playlist var1; the number added in var2.</summary>
        private TVTAwesomiumParams AddMediasToPlayList(myViewBag v, TVTAwesomiumParams p)
        {
            ScheduleGroups sg = v.myTVTHelper.TVT.tvtEVW.getScheduleGroupsSQL(p.var1);
            if (sg == null || sg.dirType != 0 || !verifieSiPlaylistEstAccessible(v, sg.compteur)) return answer(p, "Error: not authorized");
            int added = 0;
            foreach (int id in idList(p.command1))
                if (getAccessibleMediaItem(v, id) != null && v.myTVTHelper.TVT.tvtEVW.ScheduleGroupItemsAddSQL(sg.compteur, id)) added++;
            p.var2 = added;
            return answer(p, "OK");
        }

        /// <summary>
        /// com 4: a new playlist named command1 in playlist folder var1, holding the files of the
        /// media folder of user var2 (videos\_users\id, which getUserMediaDirectoryID creates); its id in var1.
        /// </summary>
        private TVTAwesomiumParams createPlaylistFromUser(myViewBag v, TVTAwesomiumParams p)
        {
            if (string.IsNullOrEmpty(p.command1)) return answer(p, "Error: missing parameters");
            if (!verifieSiPlaylistEstAccessible(v, p.var1)) return answer(p, "Error: not authorized");
            TVTUser user = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(p.var2);
            if (user == null || !verifieSiUserEstAccessible(v, user)) return answer(p, "Error: not authorized");
            int dir = getIDFromName(v, "videos\\_users\\" + user.Compteur);
            if (dir == 0) return answer(p, "Error: no media folder");
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            int id = db.ScheduleGroupsAddSQL(p.command1, p.var1, 0, v.myTVTHelper.TVT.myCompanyID);
            if (id == 0) return answer(p, "Error: cannot create playlist");
            foreach (MediaItems mi in db.getMediaItemFromLevelSQL(0, dir, null, "", false) ?? new List<MediaItems>())
                if (mi.dirType == TVTConst.mediaItemDirType.file) db.ScheduleGroupItemsAddSQL(id, mi.compteur);
            p.var1 = id;
            return answer(p, "OK");
        }

        /// <summary>com 35: the id of the database (media item of the databases' tree) at path command1, in var1; 0 when there is none or it is out of reach.</summary>
        private TVTAwesomiumParams findDatabaseID(myViewBag v, TVTAwesomiumParams p)
        {
            MediaItems mi = verifyIfUserCanAccessMedia(v, p.command1, 5, true, (System.Web.Http.Controllers.HttpActionContext)null);
            p.var1 = mi == null ? 0 : mi.compteur;
            return answer(p, mi == null ? "Error: not found" : "OK");
        }

        /// <summary>
        /// com 42: the caller's own profile: its name becomes command1 (when given); its password
        /// becomes command3 when command2 is the current one.
        /// </summary>
        private TVTAwesomiumParams saveUserProfile(myViewBag v, TVTAwesomiumParams p)
        {
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            TVTUser u = db.getTVTUserFromIdSQL(v.tvtUser.Compteur);
            if (u == null) return answer(p, "Error: user not found");
            if (!string.IsNullOrEmpty(p.command3))
            {
                if (u.password != v.myTVTHelper.passwordHash(p.command2)) return answer(p, "Error: bad password");
                u.password = v.myTVTHelper.passwordHash(p.command3);
            }
            if (!string.IsNullOrEmpty(p.command1)) u.Name = p.command1;
            db.TVTUserUpdate(u);
            v.tvtUser.Name = u.Name;
            p.command2 = p.command3 = "";
            return answer(p, "OK");
        }

        /// <summary>com 52: "OK" when schedule level var1 (in the caller's tree) holds a licence, else an error; no licence is made here.</summary>
        private TVTAwesomiumParams verifyLicence(myViewBag v, TVTAwesomiumParams p)
        {
            if (!verifieSiScheduleLevelEstAccessible(v, p.var1, 0)) return answer(p, "Error: not authorized");
            ScheduleLevels sl = getScheduleLevel(v, p.var1);
            if (sl == null) return answer(p, "Error: level not found");
            p.var2 = sl.licence;
            return answer(p, sl.licence != 0 ? "OK" : "Error: no licence");
        }

        /// <summary>
        /// com 68: media item var1 takes the time conditions of command1 as its conditions, in the
        /// text form of condSEI ("st:870,et:1020,sd:01/02/2024,ed:..,jj:bits"; "" for none).
        /// </summary>
        private TVTAwesomiumParams saveDateConditionsForMediaInLegalDir(myViewBag v, TVTAwesomiumParams p)
        {
            MediaItems mi = getAccessibleMediaItem(v, p.var1);
            if (mi == null) return answer(p, "Error: not authorized");
            if ((p.command1 ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Any(c => c.Length < 4 || c[2] != ':')) return answer(p, "Error: bad conditions");
            mi.condSEI = p.command1 ?? "";
            v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(mi, v.tvtUser.Compteur);
            return answer(p, "OK");
        }

        /// <summary>com 89: the media folders of the caller's medias whose name holds command1 (id, path).</summary>
        private TVTAwesomiumParams searchLevel2(myViewBag v, TVTAwesomiumParams p)
        {
            if (string.IsNullOrEmpty(p.command1)) return answer(p, "Error: missing parameters");
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            int start = v.tvtUser.startingLevelVideos != 0 ? v.tvtUser.startingLevelVideos : db.getRootMediaItemIDSQL(v.myTVTHelper.TVT.myCompanyID, 1);
            List<object> found = new List<object>();
            Queue<int> dirs = new Queue<int>(new int[] { start });
            while (dirs.Count > 0 && found.Count < 500)
                foreach (MediaItems mi in db.getMediaItemFromLevelSQL(0, dirs.Dequeue(), null, "", false) ?? new List<MediaItems>())
                {
                    if (mi.dirType != TVTConst.mediaItemDirType.directory) continue;
                    dirs.Enqueue(mi.compteur);
                    if (mi.name.IndexOf(p.command1, StringComparison.OrdinalIgnoreCase) >= 0) found.Add(new { id = mi.compteur, mi.name, fullName = getFullMediaItemName1(v, mi.compteur).TrimEnd('\\') });
                }
            p.var1 = found.Count;
            p.command2 = toBase64Json(found);
            return answer(p, "OK");
        }

        /// <summary>com 90: the file of media item var1 is replaced by the upload mediasDir\Uploads\command1 (the item keeps its name), and the item is dated now.</summary>
        private TVTAwesomiumParams replaceMedia(myViewBag v, TVTAwesomiumParams p)
        {
            MediaItems mi = getAccessibleMediaItem(v, p.var1);
            if (mi == null || mi.dirType != TVTConst.mediaItemDirType.file) return answer(p, "Error: not authorized");
            string upload = uploadedFile(p.command1);
            if (upload == null) return answer(p, "Error: file not found");
            string dest = mediasDir + "\\" + mediaTypeDir(mi.type) + "\\" + getFullMediaItemName1(v, mi.compteur);
            creeTousDirectory(dest);
            System.IO.File.Copy(upload, dest, true);
            System.IO.File.Delete(upload);
            v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(mi, v.tvtUser.Compteur);
            return answer(p, "OK");
        }

        /// <summary>The caller's two-factor secret: BraraLinDir\prive\googleAuthenticator\{user id}.xml (active or still to be confirmed).</summary>
        private string googleAuthenticatorFile(myViewBag v)
        {
            return BraraLinDir + "\\prive\\googleAuthenticator\\" + v.tvtUser.Compteur + ".xml";
        }

        private GeneralParams loadGoogleAuthenticator(myViewBag v)
        {
            return xmlSerial.load<GeneralParams>(googleAuthenticatorFile(v));
        }

        /// <summary>True when code is the secret's code of now (one step either side is allowed for the clocks).</summary>
        private static bool googleAuthenticatorCode(string secret, string code)
        {
            return !string.IsNullOrEmpty(code) && new OtpNet.Totp(OtpNet.Base32Encoding.ToBytes(secret)).VerifyTotp(code.Trim(), out long step, new OtpNet.VerificationWindow(1, 1));
        }

        /// <summary>
        /// com 38: a new secret for the caller, to be confirmed by com 39 (an active one stays in
        /// force until then): command2 the otpauth address for the phone's application, command3 the secret.
        /// </summary>
        private TVTAwesomiumParams googleAuthenticator(myViewBag v, TVTAwesomiumParams p)
        {
            GeneralParams gp = loadGoogleAuthenticator(v) ?? new GeneralParams();
            gp.command2 = OtpNet.Base32Encoding.ToString(OtpNet.KeyGeneration.GenerateRandomKey(20));
            creeTousDirectory(googleAuthenticatorFile(v));
            gp.write(googleAuthenticatorFile(v));
            string issuer = Uri.EscapeDataString(helper.QuaviZoName);
            p.command2 = "otpauth://totp/" + issuer + ":" + Uri.EscapeDataString(v.tvtUser.email) + "?secret=" + gp.command2 + "&issuer=" + issuer;
            p.command3 = gp.command2;
            return answer(p, "OK");
        }

        /// <summary>com 39: the new secret becomes the active one when command1 is its code of now.</summary>
        private TVTAwesomiumParams googleAuthenticator2(myViewBag v, TVTAwesomiumParams p)
        {
            GeneralParams gp = loadGoogleAuthenticator(v);
            if (gp == null || string.IsNullOrEmpty(gp.command2)) return answer(p, "Error: no new secret");
            if (!googleAuthenticatorCode(gp.command2, p.command1)) return answer(p, "Error: bad code");
            gp.command1 = gp.command2;
            gp.command2 = "";
            gp.write(googleAuthenticatorFile(v));
            return answer(p, "OK");
        }

        /// <summary>com 40: "OK" when command1 is the code of now of the caller's active secret (the sign-in's second step).</summary>
        private TVTAwesomiumParams googleAuthenticator3(myViewBag v, TVTAwesomiumParams p)
        {
            GeneralParams gp = loadGoogleAuthenticator(v);
            if (gp == null || string.IsNullOrEmpty(gp.command1)) return answer(p, "Error: not active");
            return answer(p, googleAuthenticatorCode(gp.command1, p.command1) ? "OK" : "Error: bad code");
        }

        /// <summary>com 41: the caller's two-factor sign-in is turned off when command1 is the code of now of its active secret.</summary>
        private TVTAwesomiumParams googleAuthenticator4(myViewBag v, TVTAwesomiumParams p)
        {
            GeneralParams gp = loadGoogleAuthenticator(v);
            if (gp == null || string.IsNullOrEmpty(gp.command1)) return answer(p, "Error: not active");
            if (!googleAuthenticatorCode(gp.command1, p.command1)) return answer(p, "Error: bad code");
            System.IO.File.Delete(googleAuthenticatorFile(v));
            return answer(p, "OK");
        }

        /// <summary>com 45: var1 1 when the caller's two-factor sign-in is active, else 0.</summary>
        private TVTAwesomiumParams googleAuthenticator5(myViewBag v, TVTAwesomiumParams p)
        {
            GeneralParams gp = loadGoogleAuthenticator(v);
            p.var1 = gp != null && !string.IsNullOrEmpty(gp.command1) ? 1 : 0;
            return answer(p, "OK");
        }

        /// <summary>com 11: a full publication of level var1 (publishSchedule's job, marked "clean"); its answer in command1.</summary>
        private TVTAwesomiumParams scheduleCleanPublish(myViewBag v, TVTAwesomiumParams p)
        {
            if (!verifieSiScheduleLevelEstAccessible(v, p.var1, 0)) return answer(p, "Error: not authorized");
            ScheduleLevels sl = getScheduleLevel(v, p.var1);
            if (sl == null) return answer(p, "Error: level not found");
            sl.putArgument();
            return answer(p, publishSchedule(v, 0, sl.compteur, 0, sl, 0, 1, "clean", "", "", ""));
        }

        /// <summary>
        /// The conditions of a record or media from their text ("st:870,et:1020,sd:01/02/2024,
        /// ed:..,jj:bits,in:1": minutes of the day, fr-FR dates, the days as bits from Sunday, in 1
        /// when set by the automatic distribution); the parts it does not know are passed over.
        /// </summary>
        private timeConditions prendConditions(myViewBag v, string cond)
        {
            timeConditions tc = new timeConditions();
            System.Globalization.CultureInfo fr = new System.Globalization.CultureInfo("fr-FR");
            foreach (string part in (cond ?? "").Split(','))
            {
                if (part.Length < 4 || part[2] != ':') continue;
                string value = part.Substring(3);
                string key = part.Substring(0, 2);
                if (key == "st") int.TryParse(value, out tc.st);
                else if (key == "et") int.TryParse(value, out tc.et);
                else if (key == "sd") DateTime.TryParseExact(value, "d/M/yyyy", fr, System.Globalization.DateTimeStyles.None, out tc.sd);
                else if (key == "ed") DateTime.TryParseExact(value, "d/M/yyyy", fr, System.Globalization.DateTimeStyles.None, out tc.ed);
                else if (key == "in") int.TryParse(value, out tc.setIN);
                else if (key == "jj" && int.TryParse(value, out tc.jj))
                    for (int d = 0; d < 7; d++) tc.days[d] = v.myTVTHelper.getBitFromValue(tc.jj, d);
            }
            return tc;
        }

        /// <summary>
        /// com 66: the licences held for schedule level var1 (BraraLinDir\prive\licences\ID{level}.xml,
        /// where the licences window keeps them): their number in var2, in command2 each one's name,
        /// dates and number of players. Read only: no licence is made here.
        /// </summary>
        private TVTAwesomiumParams getLicenceTypes(myViewBag v, TVTAwesomiumParams p)
        {
            if (!verifieSiScheduleLevelEstAccessible(v, p.var1, 0)) return answer(p, "Error: not authorized");
            List<TVTLicenceItem> l = xmlSerial.load<List<TVTLicenceItem>>(BraraLinDir + "\\prive\\licences\\ID" + p.var1 + ".xml") ?? new List<TVTLicenceItem>();
            p.var2 = l.Count;
            p.command2 = toBase64Json(l.Select(x => new { x.name, x.dtStart, x.dtEnd, x.nbreDiffs }));
            return answer(p, "OK");
        }
    }
}
