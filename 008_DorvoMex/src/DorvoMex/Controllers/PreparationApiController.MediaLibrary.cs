using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Http;
using DorvoMex.Models;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    /// <summary>The members the MediaActions, Devices, Fentavan* and RedmineTickets pieces call and no piece held.</summary>
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// The link to the players of one request: status false when it cannot be used; commands
        /// go through oserviceEVW under the session number myNumID.
        /// </summary>
        public class everyWhereConnection
        {
            public bool status;
            public int myNumID;
            public everyWhereCommands oserviceEVW;
        }

        /// <summary>
        /// Sends commands to players: each command is left in the players' DeviceStates rows
        /// (PendingCommand), where the players take it.
        /// </summary>
        public class everyWhereCommands
        {
            private readonly BraraLinLocalDatabase db;
            private readonly HashSet<int> sessions = new HashSet<int>();

            public everyWhereCommands(BraraLinLocalDatabase db)
            {
                this.db = db;
            }

            /// <summary>Starts session numID; false when it is already open.</summary>
            public bool StartSession1(int numID)
            {
                lock (sessions) return sessions.Add(numID);
            }

            /// <summary>
            /// Sends the command of arguments ("1!{session}!{command}") to the players ids; the
            /// number of players it was left for, -1 when the session is not open.
            /// </summary>
            public int sendCommandPPCDebut1(int[] ids, string arguments, int numID)
            {
                lock (sessions) if (!sessions.Contains(numID)) return -1;
                string[] parts = arguments.Split(new char[] { '!' }, 3);
                return db.setPendingCommandSQL(ids, parts.Length == 3 ? parts[2] : arguments);
            }

            public void StopSession1(int numID)
            {
                lock (sessions) sessions.Remove(numID);
            }
        }

        private static int lastSessionID;

        /// <summary>A connection to the players for this user, its session open.</summary>
        private everyWhereConnection configureEVW(myViewBag v, bool mustConnect)
        {
            everyWhereConnection c = new everyWhereConnection();
            c.myNumID = Interlocked.Increment(ref lastSessionID);
            c.oserviceEVW = new everyWhereCommands(v.myTVTHelper.TVT.tvtEVW);
            c.status = !mustConnect || c.oserviceEVW.StartSession1(c.myNumID);
            return c;
        }

        /// <summary>
        /// A name the web client sends (slashes, %20) as the server writes it (backslashes,
        /// spaces); toClient does the reverse.
        /// </summary>
        private string transString(string name, bool toClient)
        {
            if (name == null) return null;
            if (toClient) return name.Replace("\\", "/").Replace(" ", "%20");
            return name.Replace("%20", " ").Replace("/", "\\");
        }

        /// <summary>True when the player's level lies under the user's starting level or one of its extra levels (rights 460 to 468).</summary>
        private bool verifieSiDeviceEstAccessible(myViewBag v, Dictionary<int, ScheduleLevels> lists, int level)
        {
            if (v.myTVTHelper.verifieSiLevelDansStartingLevel(lists, v.tvtUser, level, v.tvtUser.startingLevel)) return true;
            for (int i = 0; i < 10; i += 2)
            {
                int extraLevel = v.tvtUser.R.rights[460 + i];
                if (extraLevel != 0 && v.myTVTHelper.verifieSiLevelDansStartingLevel(lists, v.tvtUser, level, extraLevel)) return true;
            }
            return false;
        }

        /// <summary>The players the user may reach, those under level only when it is not 0; null without a user or database.</summary>
        private IEnumerable<BraraLinResponseComputersEVW> getPlayerPCList2(string guid, int level)
        {
            myViewBag v = getViewBag(false);
            if (v == null) return null;
            List<BraraLinResponseComputersEVW> l = v.myTVTHelper.connectToEveryWhere();
            if (l == null) return null;
            Dictionary<int, ScheduleLevels> lists = v.myTVTHelper.getScheduleLevels(v.tvtUser, false);
            return l.Where(c => verifieSiDeviceEstAccessible(v, lists, c.level) && (level == 0 || v.myTVTHelper.verifieSiLevelDansStartingLevel(lists, v.tvtUser, c.level, level))).ToList();
        }

        /// <summary>The states of the players the user may reach.</summary>
        private IEnumerable<PlayerPCState> getPlayerPCState(string guid)
        {
            IEnumerable<BraraLinResponseComputersEVW> players = getPlayerPCList2(guid, 0);
            if (players == null) return null;
            myViewBag v = getViewBag(false);
            HashSet<int> ids = new HashSet<int>(players.Select(c => c.counterID));
            return v.myTVTHelper.TVT.tvtEVW.getPlayerPCStatesSQL()?.Where(s => ids.Contains(s.id)).ToList();
        }

        /// <summary>Sends the command to those of its players the user may reach.</summary>
        private everyWhereResult sendCommandEveryWhere(everyWhereCommand com, string guid)
        {
            everyWhereResult r = new everyWhereResult();
            IEnumerable<BraraLinResponseComputersEVW> players = getPlayerPCList2(guid, 0);
            if (players == null) { r.result = "error: no user"; return r; }
            int[] ids = players.Select(c => c.counterID).Where(id => com.ids.Contains(id)).ToArray();
            if (ids.Length == 0) { r.result = "error: no device"; return r; }
            everyWhereConnection conn = configureEVW(getViewBag(false), true);
            if (!conn.status) { r.result = "error: no connection"; return r; }
            r.count = conn.oserviceEVW.sendCommandPPCDebut1(ids, "1!" + conn.myNumID + "!" + com.command, conn.myNumID);
            conn.oserviceEVW.StopSession1(conn.myNumID);
            r.result = r.count < 0 ? "error" : "OK";
            return r;
        }

        /// <summary>
        /// Adds the town to the towns whose weather the scanner fetches
        /// (prive\dotNET\QuaviZoScanner\wantedMeteo.xml), once.
        /// </summary>
        private void addNewTownInWantedMeteo(myViewBag v, string town)
        {
            if (string.IsNullOrWhiteSpace(town)) return;
            string f = BraraLinDir + "\\prive\\dotNET\\QuaviZoScanner\\wantedMeteo.xml";
            List<string> towns = xmlSerial.load<List<string>>(f) ?? new List<string>();
            if (towns.Any(t => string.Equals(t, town.Trim(), StringComparison.OrdinalIgnoreCase))) return;
            towns.Add(town.Trim());
            creeTousDirectory(f);
            if (!xmlSerial.save(towns, f)) AjouteDebug("addNewTownInWantedMeteo cannot write " + f);
        }

        /// <summary>The children of id found in sll2 added to res; mode 2 takes the direct children only, any other mode their whole tree.</summary>
        private List<ScheduleLevels> getAllScheduleLevelChilds(myViewBag v, List<ScheduleLevels> sll2, int id, List<ScheduleLevels> res, int mode)
        {
            foreach (ScheduleLevels sl in sll2)
                if (sl.level == id && sl.compteur != id)
                {
                    res.Add(sl);
                    if (mode != 2) getAllScheduleLevelChilds(v, sll2, sl.compteur, res, mode);
                }
            return res;
        }

        /// <summary>The media item id and the directories above it, up to its root: "12,5,1"; null when one is missing.</summary>
        private string getParents1(myViewBag v, int id, string res)
        {
            for (int n = 0; id != 0 && n < 100; n++)
            {
                MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id);
                if (mi == null)
                {
                    AjouteDebug("getParents1 cannot find MediaItem " + id);
                    return null;
                }
                if (res != "") res += ",";
                res += mi.compteur.ToString();
                id = mi.level;
            }
            return res;
        }

        /// <summary>The media item id when the user may reach it in the library of its own type (isInReach), else null.</summary>
        private MediaItems getAccessibleMediaItem(myViewBag v, int id)
        {
            MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id);
            return mi != null && isInReach(v, mi, mi.type) ? mi : null;
        }

        /// <summary>The path of the media item below its root, "" for a root.</summary>
        private string mediaPath(myViewBag v, MediaItems mi)
        {
            return mi.level == 0 ? "" : getFullMediaItemName1(v, mi.compteur, "");
        }

        /// <summary>The path of media item id below its root ("demo\\clip.mp4"), null when the user may not reach it.</summary>
        private string getMediaNameFromId1(int id)
        {
            myViewBag v = getViewBag(true);
            MediaItems mi = v == null ? null : getAccessibleMediaItem(v, id);
            return mi == null ? null : mediaPath(v, mi).TrimEnd('\\');
        }

        /// <summary>The ids of the directories above media item id, the root first ("1,5"); null when the user may not reach it.</summary>
        private string telrevexGetMediaItemDirectories(int id)
        {
            myViewBag v = getViewBag(true);
            MediaItems mi = v == null ? null : getAccessibleMediaItem(v, id);
            if (mi == null) return null;
            string up = getParents1(v, mi.level, "");
            return up == null ? null : string.Join(",", up.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Reverse());
        }

        /// <summary>The same for the media item at path name below the medias' root.</summary>
        private string telrevexGetMediaItemDirectoriesFromName(string name)
        {
            myViewBag v = getViewBag(true);
            MediaItems mi = v == null ? null : verifyIfUserCanAccessMedia(v, transString(name, false), 0, true, null);
            return mi == null ? null : telrevexGetMediaItemDirectories(mi.compteur);
        }

        /// <summary>The properties of a media item, or of a playlist directory (its uploaders too); with access, its users' rights.</summary>
        private IEnumerable<TelrevexMediaProperties> getProperties(int id, bool access, bool directory)
        {
            myViewBag v = getViewBag(true);
            MediaItems mi = v == null ? null : getAccessibleMediaItem(v, id);
            if (mi == null || (directory && mi.dirType != 1)) return null;
            mi.putArgument();
            List<TelrevexMediaProperties> l = new List<TelrevexMediaProperties>();
            Action<string, object> add = (n, o) => l.Add(new TelrevexMediaProperties { name = n, value = Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture) });
            add("name", mi.name); add("title", mi.title); add("description", mi.description); add("type", mi.type);
            add("condSEI", mi.condSEI); add("lastModified", mi.lastModified.ToString("dd/MM/yyyy HH:mm:ss"));
            if (directory) add("uploaders", mi.descriptionRTF);
            else
            {
                add("duration", mi.duration); add("sizex", mi.sizex); add("sizey", mi.sizey);
                add("var1", mi.var1); add("var2", mi.var2); add("var4", mi.var4); add("var5", mi.var5);
            }
            if (access) add("rights", packedArguments.joinRights(mi._slRightL));
            return l;
        }

        private IEnumerable<TelrevexMediaProperties> getMediaPropertiesFromId1(int id, bool access)
        {
            return getProperties(id, access, false);
        }

        private IEnumerable<TelrevexMediaProperties> getPlayListDirectoryPropertiesFromId1(int id, bool access)
        {
            return getProperties(id, access, true);
        }

        /// <summary>Writes the properties sent (those getProperties lists, name, type and dates aside); "OK" or the error.</summary>
        private string saveProperties(TelrevexMediaPropertiesSave prop, bool directory)
        {
            myViewBag v = getViewBag(true);
            if (v == null || prop == null) return "error: no viewbag";
            MediaItems mi = getAccessibleMediaItem(v, prop.id);
            if (mi == null || (directory && mi.dirType != 1)) return "error: not authorized";
            mi.putArgument();
            string uploaders = null;
            foreach (TelrevexMediaProperties p in prop.properties)
            {
                int.TryParse(p.value, out int i);
                switch (p.name)
                {
                    case "title": mi.title = p.value; break;
                    case "description": mi.description = p.value; break;
                    case "condSEI": mi.condSEI = p.value; break;
                    case "rights": mi._slRightL = packedArguments.splitRights(p.value); break;
                    case "uploaders": if (directory) uploaders = p.value; break;
                    case "var1": if (!directory) mi.var1 = i; break;
                    case "var2": if (!directory) mi.var2 = i; break;
                    case "var4": if (!directory) mi.var4 = i; break;
                    case "var5": if (!directory) mi.var5 = i; break;
                }
            }
            mi.faitArgument();
            v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(mi, v.telrevexUser.Compteur);
            if (uploaders != null && !v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateMediaItemDescriptionRTFSQL(mi.compteur, uploaders)) return "error: database";
            return "OK";
        }

        private string saveMediaPropertiesFromId1(TelrevexMediaPropertiesSave prop)
        {
            return saveProperties(prop, false);
        }

        private string savePlaylistDirectoryPropertiesFromId1(TelrevexMediaPropertiesSave prop)
        {
            return saveProperties(prop, true);
        }

        /// <summary>
        /// A media item as the web client lists it; its thumbnail (temp folder beside the file, see
        /// WindowsThumbnailProvider) as a base64 PNG, or by its TELREVEXCloud: name when notBase64 is set.
        /// </summary>
        private TelrevexAngMediaItem toAngMediaItem(myViewBag v, MediaItems mi, string fullName, int notBase64)
        {
            TelrevexAngMediaItem a = new TelrevexAngMediaItem
            {
                id = mi.compteur, level = mi.level, type = mi.type, dirType = mi.dirType, name = mi.name, title = mi.title, fullName = fullName,
                duration = mi.duration, created = mi.created.ToString("dd/MM/yyyy HH:mm:ss"), lastModified = mi.lastModified.ToString("dd/MM/yyyy HH:mm:ss")
            };
            string sub = mi.type == 5 ? "misc\\Databases\\" : "videos\\";
            string local = mediasDir.TrimEnd('\\') + "\\" + sub + fullName;
            string thumb = mi.dirType == 1 ? WindowsThumbnailProvider.getVignetteVideoDirTempName(local) : WindowsThumbnailProvider.getVignetteVideoTempName(local);
            if (notBase64 != 0) a.thumbnail = "TELREVEXCloud:/Medias/" + thumb.Substring(mediasDir.TrimEnd('\\').Length + 1).Replace("\\", "/").Replace(" ", "%20");
            else if (File.Exists(thumb)) a.thumbnail = Convert.ToBase64String(File.ReadAllBytes(thumb));
            return a;
        }

        /// <summary>
        /// The items right under media directory id (0: the user's starting directory of that type,
        /// or its root), when the user may reach it.
        /// </summary>
        private IEnumerable<TelrevexAngMediaItem> getMediasFromUserId(int id, int type, int notBase64, int specialParameter)
        {
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            BraraLinLocalDatabase db = v.myTELREVEXHelper.TELREVEX.telrevexEVW;
            if (id == 0)
            {
                id = type == 5 ? v.telrevexUser.startingLevelDatabase : type == 0 ? v.telrevexUser.startingLevelDesigns : v.telrevexUser.startingLevelVideos;
                if (id == 0) id = db.getRootMediaItemIDSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, type);
            }
            MediaItems head = getAccessibleMediaItem(v, id);
            if (head == null) return null;
            string dir = mediaPath(v, head);
            return db.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id, v.telrevexUser, "", false)?.Select(mi => toAngMediaItem(v, mi, dir + mi.name + (mi.dirType == 1 ? "\\" : ""), notBase64)).ToList();
        }

        /// <summary>One item: a playlist (type 1), schedule level (8), user (20) or media item.</summary>
        private TelrevexAngMediaItem TELREVEXGetMediasFromOneId(int id, int type, int notBase64)
        {
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (type == 1 || type == 8 || type == 20)
            {
                BraraLinLocalDatabase db = v.myTELREVEXHelper.TELREVEX.telrevexEVW;
                int parent = type == 1 ? db.getScheduleGroupsSQL(id)?.level ?? -1 : type == 8 ? getScheduleLevel(v, id)?.level ?? -1 : db.getTELREVEXUserFromIdSQL(id)?.Admin ?? -1;
                if (parent < 0) return null;
                IEnumerable<TelrevexAngMediaItem> l = type == 1 ? getGroupsFromId(parent) : type == 8 ? getSLFromId(parent) : getUsersFromId(parent, false);
                return l?.FirstOrDefault(a => a.id == id);
            }
            MediaItems mi = getAccessibleMediaItem(v, id);
            return mi == null ? null : toAngMediaItem(v, mi, mediaPath(v, mi), notBase64);
        }

        /// <summary>
        /// The media items under directory level (its whole tree with includeSubdir) whose name holds
        /// search; createDateMode 1 lists the newest created first, otherwise by name.
        /// </summary>
        private IEnumerable<TelrevexAngMediaItem> searchMedias1(int type, int level, string search, bool includeSubdir, int notBase64, int createDateMode)
        {
            myViewBag v = getViewBag(true);
            MediaItems head = v == null ? null : getAccessibleMediaItem(v, level);
            if (head == null) return null;
            BraraLinLocalDatabase db = v.myTELREVEXHelper.TELREVEX.telrevexEVW;
            List<TelrevexAngMediaItem> res = new List<TelrevexAngMediaItem>();
            List<MediaItems> found = new List<MediaItems>();
            Queue<KeyValuePair<int, string>> dirs = new Queue<KeyValuePair<int, string>>();
            dirs.Enqueue(new KeyValuePair<int, string>(level, mediaPath(v, head)));
            while (dirs.Count > 0)
            {
                KeyValuePair<int, string> d = dirs.Dequeue();
                List<MediaItems> l = db.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, d.Key, v.telrevexUser, "", false);
                if (l == null) return null;
                foreach (MediaItems mi in l)
                {
                    string full = d.Value + mi.name + (mi.dirType == 1 ? "\\" : "");
                    if (mi.dirType == 1 && includeSubdir) dirs.Enqueue(new KeyValuePair<int, string>(mi.compteur, full));
                    if (mi.name.IndexOf(search ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        found.Add(mi);
                        res.Add(toAngMediaItem(v, mi, full, notBase64));
                    }
                }
            }
            if (createDateMode == 1) return res.Zip(found, (a, mi) => new { a, mi.created }).OrderByDescending(x => x.created).Select(x => x.a).ToList();
            return res.OrderBy(a => a.name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>True when playlist directory id is the user's starting playlist directory (0: all) or lies under it.</summary>
        private bool verifieSiGroupEstAccessible(myViewBag v, int id)
        {
            int start = v.telrevexUser.startingLevelGroups;
            for (int n = 0; n < 100; n++)
            {
                if (start == 0 || id == start) return true;
                ScheduleGroups sg = id == 0 ? null : v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleGroupsSQL(id);
                if (sg == null) return false;
                id = sg.level;
            }
            return false;
        }

        /// <summary>The playlists and directories right under playlist directory id.</summary>
        private IEnumerable<TelrevexAngMediaItem> getGroupsFromId(int id)
        {
            myViewBag v = getViewBag(true);
            if (v == null || !verifieSiGroupEstAccessible(v, id)) return null;
            return v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleGroupsFromLevelSQL(id)?.Select(sg => new TelrevexAngMediaItem
            {
                id = sg.compteur, level = sg.level, type = 1, dirType = sg.dirType, name = sg.name, title = sg.title, lastModified = sg.lastModified.ToString("dd/MM/yyyy HH:mm:ss")
            }).ToList();
        }

        /// <summary>The schedule levels right under level id, with their full names.</summary>
        private IEnumerable<TelrevexAngMediaItem> getSLFromId(int id)
        {
            myViewBag v = getViewBag(true);
            if (v == null || !verifieSiScheduleLevelEstAccessible(v, id, 0)) return null;
            return v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, id, 1, "")?.Select(sl => new TelrevexAngMediaItem
            {
                id = sl.compteur, level = sl.level, type = 8, name = sl.name, fullName = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, sl.compteur)
            }).ToList();
        }

        /// <summary>The users whose admin is user id (name, and email as title).</summary>
        private IEnumerable<TelrevexAngMediaItem> getUsersFromId(int id, bool all)
        {
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            BraraLinLocalDatabase db = v.myTELREVEXHelper.TELREVEX.telrevexEVW;
            TVTUser head = id == 0 ? v.tvtUser : db.getTVTUserFromIdSQL(id);
            if (head == null || !verifieSiUserEstAccessible(v, head)) return null;
            return db.getTELREVEXUserListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, all, head.Compteur, 1)?.Where(u => u.Compteur != head.Compteur).Select(u => new TelrevexAngMediaItem
            {
                id = u.Compteur, level = u.Admin, type = 20, name = u.Name, title = u.email
            }).ToList();
        }

        /// <summary>Writes the fields of data table name (misc\Databases\{name}.xml), its other settings kept and the old file as .bak.</summary>
        private string saveDefinitionsTable(myViewBag v, string name, TelrevexAngTable def)
        {
            try
            {
                string f = mediasDir + "\\misc\\Databases\\" + name + ".xml";
                myXML x = new myXML().loadMyXML(f) ?? new myXML();
                x.fields = def.fields;
                creeTousDirectory(f);
                x.saveMyXML(f, true, false);
                return "OK";
            }
            catch (Exception e)
            {
                AjouteDebug("saveDefinitionsTable Exception error:" + e.Message);
                return "error:" + e.Message;
            }
        }

        /// <summary>The records waiting for validation whose data table lies in the moderator's databases tree.</summary>
        private List<databaseValidation> getDatabaseValidationsAccessibleByModerator(myViewBag v)
        {
            BraraLinLocalDatabase db = v.myTELREVEXHelper.TELREVEX.telrevexEVW;
            int start = v.telrevexUser.startingLevelDatabase;
            return db.getDatabaseValidationsSQL()?.Where(d => start == 0 || (getParents1(v, d.databaseId, "") ?? "").Split(',').Contains(start.ToString())).ToList();
        }
    }
}
