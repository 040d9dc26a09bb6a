using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace QuaviZo.sources
{
    /// <summary>The SQL Server methods DorvoMex's device, media and schedule pieces call: the players (tables Computers and DeviceStates of the EveryWhere database).</summary>
    public partial class BraraLinLocalDatabase
    {
        private static readonly string[] computerColumns =
        {
            "level", "type", "company_ID", "PCName", "Description", "machineCode", "MAC", "IP", "ipLocal", "MaintenanceType", "MaintenanceName",
            "MaintenanceLogin", "MaintenancePassword", "RDPWidth", "RDPHeight", "doNotSendAlarm", "picture", "freeSpace",
            "Kasa1", "Kasa2", "Kasa3", "var0", "var1", "var2", "S1", "infos"
        };

        /// <summary>The players, all or the one of this id (id 0: all), by name; null when the query fails.</summary>
        public List<BraraLinResponseComputersEVW> getComputersSQL(int id)
        {
            return readListSQL<BraraLinResponseComputersEVW>(myConnectionStringEVW, "SELECT * FROM Computers" + (id != 0 ? " WHERE counterID=@id" : "") + " ORDER BY PCName;", new SqlParameter("@id", id));
        }

        /// <summary>Writes every stored field of the player back to its row; false when the update fails.</summary>
        public bool saveComputerSQL(BraraLinResponseComputersEVW c)
        {
            List<SqlParameter> p = computerColumns.Select(n => new SqlParameter("@" + n, typeof(BraraLinResponseComputersEVW).GetField(n).GetValue(c) ?? "")).ToList();
            p.Add(new SqlParameter("@id", c.counterID));
            return executeSQL(myConnectionStringEVW, "UPDATE Computers SET " + string.Join(",", computerColumns.Select(n => "[" + n + "]=@" + n)) + " WHERE counterID=@id;", p.ToArray()) > 0;
        }

        /// <summary>The players' states (DeviceStates: id and current state), null when the query fails.</summary>
        public List<PlayerPCState> getPlayerPCStatesSQL()
        {
            return readListSQL<PlayerPCState>(myConnectionStringEVW, "SELECT DeviceId AS id, CurrentState AS state FROM DeviceStates ORDER BY DeviceId;");
        }

        /// <summary>
        /// Leaves the command for each of these players in its DeviceStates row (ExtraDeviceState's
        /// PendingCommand and CommandTime), where the player takes it; the number of rows written.
        /// </summary>
        public int setPendingCommandSQL(IEnumerable<int> ids, string command)
        {
            int n = 0;
            foreach (int id in ids)
            {
                List<StateDataRow> l = readListSQL<StateDataRow>(myConnectionStringEVW, "SELECT StateData FROM DeviceStates WHERE DeviceId=@id;", new SqlParameter("@id", id));
                if (l == null || l.Count == 0) continue;
                DeviceState st = new DeviceState { StateData = l[0].StateData };
                st.Extra.PendingCommand = command;
                st.Extra.CommandTime = System.DateTime.UtcNow;
                st.UpdateExtraState();
                if (executeSQL(myConnectionStringEVW, "UPDATE DeviceStates SET StateData=@data WHERE DeviceId=@id;", new SqlParameter("@data", st.StateData), new SqlParameter("@id", id)) > 0) n++;
            }
            return n;
        }

        /// <summary>The records waiting for validation, oldest first; null when the query fails.</summary>
        public List<databaseValidation> getDatabaseValidationsSQL()
        {
            return readListSQL<databaseValidation>("SELECT compteur AS id, databaseId, databaseLevelId, type, databaseName, dt, Param1, Param2, recordId FROM databaseValidation ORDER BY dt;");
        }

        /// <summary>The playlists and playlist directories right under level, by name; null when the query fails.</summary>
        public List<ScheduleGroups> getScheduleGroupsFromLevelSQL(int level)
        {
            return readListSQL<ScheduleGroups>("SELECT compteur, name AS _name, title, level, dirType, condSEI, lastModified FROM ScheduleGroups WHERE level=@level ORDER BY name;", new SqlParameter("@level", level));
        }

        /// <summary>Writes a media directory's uploaders (descriptionRTF) and dates it now.</summary>
        public bool updateMediaItemDescriptionRTFSQL(int id, string descriptionRTF)
        {
            return executeSQL("UPDATE MediaItems SET descriptionRTF=@d, lastModified=@now WHERE compteur=@id;", new SqlParameter("@d", descriptionRTF ?? ""), new SqlParameter("@now", System.DateTime.Now), new SqlParameter("@id", id)) > 0;
        }

        private class StateDataRow
        {
            public string StateData;
        }
    }
}
