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
    /// <summary>The members the pieces .2, .3, .10, .11 and .12 call and no piece held.</summary>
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
                int zz = v.tvtUser.R.rights[460 + i];
                if (zz != 0 && v.myTVTHelper.verifieSiLevelDansStartingLevel(lists, v.tvtUser, level, zz)) return true;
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
    }
}
