using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    /// <summary>
    /// The SQL Server methods the handlers of DorvoMex's genericCommand call: schedule levels
    /// deleted with what hangs under them, their schedules cleared or copied, the players of a level, and the levels whose schedules
    /// use a media item. Values are sent as parameters.
    /// </summary>
    public partial class BraraLinLocalDatabase
    {
        /// <summary>
        /// Deletes the level, the levels under it and the schedules of each (with their elements
        /// and items). False when a step fails (error holds why); what was deleted before stays deleted.
        /// </summary>
        public bool ScheduleLevelsDeleteSQL(int id, int idUser)
        {
            List<ScheduleLevels> children = getScheduleLevelsListSQL(0, null, id, 1);
            if (children == null) return false;
            foreach (ScheduleLevels child in children)
                if (!ScheduleLevelsDeleteSQL(child.compteur, idUser)) return false;
            if (!SchedulesOfLevelDeleteSQL(id, idUser)) return false;
            return executeSQL("DELETE FROM ScheduleLevels WHERE compteur=@compteur;", new SqlParameter("@compteur", id)) >= 0;
        }

        /// <summary>The ids of the schedules of a level; null when the query fails.</summary>
        private List<int> getScheduleIdsOfLevelSQL(int level)
        {
            return readListSQL<ScheduleId>("SELECT CompteurS FROM Schedules WHERE SLevel=@SLevel ORDER BY CompteurS;", new SqlParameter("@SLevel", level))?.ConvertAll(s => s.CompteurS);
        }

        private class ScheduleId
        {
            public int CompteurS;
        }

        /// <summary>Deletes the schedules of a level with their elements and items. False when a step fails (error holds why).</summary>
        public bool SchedulesOfLevelDeleteSQL(int level, int idUser)
        {
            List<int> schedules = getScheduleIdsOfLevelSQL(level);
            if (schedules == null) return false;
            try
            {
                using (SqlConnection connection = new SqlConnection(myConnectionString))
                {
                    SqlConnection myConnection = connection;
                    myConnection.Open();
                    foreach (int s in schedules)
                        detruitScheduleSQL(ref myConnection, s, idUser, 0);
                }
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("SchedulesOfLevelDeleteSQL error:" + error);
                return false;
            }
        }

        /// <summary>
        /// Copies the schedules of level source (their elements and items with all their values)
        /// to level dest. False when a step fails (error holds why).
        /// </summary>
        public bool copySchedulesOfLevelSQL(int source, int dest, int idUser)
        {
            List<int> schedules = getScheduleIdsOfLevelSQL(source);
            if (schedules == null) return false;
            try
            {
                using (SqlConnection connection = new SqlConnection(myConnectionString))
                {
                    SqlConnection myConnection = connection;
                    myConnection.Open();
                    foreach (int id in schedules)
                    {
                        Schedule s = getScheduleSQL(id, 1);
                        if (s == null) return false;
                        s.SLevel = dest;
                        creeScheduleSQL(ref myConnection, ref s, idUser);
                        foreach (SElement se0 in s.sel)
                        {
                            SElement se = se0;
                            se.ScheduleID = s.CompteurS;
                            creeSElementSQL(ref myConnection, ref se);
                            foreach (SEItem sei0 in se._seil)
                            {
                                SEItem sei = sei0;
                                sei.SEID = se.CompteurSE;
                                creeSEItemSQL(ref myConnection, ref sei);
                                updateSEItemSQL(ref myConnection, ref sei);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("copySchedulesOfLevelSQL error:" + error);
                return false;
            }
        }

        /// <summary>The players (Computers rows) placed at this schedule level; null when the query fails.</summary>
        public List<BraraLinResponseComputersEVW> getComputersFromLevelSQL(int level)
        {
            return readListSQL<BraraLinResponseComputersEVW>(myConnectionStringEVW, "SELECT * FROM Computers WHERE level=@level ORDER BY counterID;", new SqlParameter("@level", level));
        }

        /// <summary>The schedule levels whose schedules hold an item playing this media item (or playlist); null when the query fails.</summary>
        public List<ScheduleLevels> getScheduleLevelsUsingMediaSQL(int mediaItemID)
        {
            return readListSQL<ScheduleLevels>("SELECT ScheduleLevels.* FROM ScheduleLevels WHERE compteur IN (SELECT Schedules.SLevel FROM Schedules JOIN ScheduleElements ON ScheduleElements.ScheduleID=Schedules.CompteurS JOIN ScheduleElementItems ON ScheduleElementItems.SEID=ScheduleElements.CompteurSE WHERE ScheduleElementItems.MediaItemID=@MediaItemID) ORDER BY compteur;",
                new SqlParameter("@MediaItemID", mediaItemID));
        }

        /// <summary>
        /// A copy of media item id under newLevel named newName (all its other values kept, dated
        /// now); the copy's id, 0 when it fails (error holds why).
        /// </summary>
        public int copyMediaItemSQL(int id, int newLevel, string newName)
        {
            List<IdRow> l = readListSQL<IdRow>("SELECT * INTO #copy FROM MediaItems WHERE compteur=@id; ALTER TABLE #copy DROP COLUMN compteur; UPDATE #copy SET level=@level, name=@name, lastModified=@now; INSERT INTO MediaItems SELECT * FROM #copy; SELECT CAST(SCOPE_IDENTITY() AS INT) AS id; DROP TABLE #copy;",
                new SqlParameter("@id", id), new SqlParameter("@level", newLevel), new SqlParameter("@name", newName ?? ""), new SqlParameter("@now", DateTime.Now));
            return l != null && l.Count > 0 ? l[0].id : 0;
        }

        /// <summary>Adds a file (dirType 0) of this type under parent, dated now; returns its id, 0 when the insert fails.</summary>
        public int MediaItemsAddFileSQL(int parent, int type, string name)
        {
            List<IdRow> id = readListSQL<IdRow>("INSERT INTO MediaItems([name],[title],[level],[dirType],[type],[created],[lastModified]) VALUES (@name,@name,@level,0,@type,@now,@now); SELECT CAST(SCOPE_IDENTITY() AS INT) AS id;",
                new SqlParameter("@name", name ?? ""), new SqlParameter("@level", parent), new SqlParameter("@type", type), new SqlParameter("@now", DateTime.Now));
            return id != null && id.Count > 0 ? id[0].id : 0;
        }

        /// <summary>Deletes the player (its Computers row); false when it fails (error holds why).</summary>
        public bool ComputersDeleteSQL(int counterID)
        {
            return executeSQL(myConnectionStringEVW, "DELETE FROM Computers WHERE counterID=@counterID;", new SqlParameter("@counterID", counterID)) >= 0;
        }

        /// <summary>Creates a playlist (dirType 0) or a folder of playlists (dirType 1) under level; its id, 0 when the insert fails.</summary>
        public int ScheduleGroupsAddSQL(string name, int level, int dirType, int companyID)
        {
            List<IdRow> id = readListSQL<IdRow>("INSERT INTO ScheduleGroups (name, title, level, dirType, company_ID, lastModified) VALUES (@name, @name, @level, @dirType, @company, @now); SELECT CAST(SCOPE_IDENTITY() AS INT) AS id;",
                new SqlParameter("@name", name ?? ""), new SqlParameter("@level", level), new SqlParameter("@dirType", dirType), new SqlParameter("@company", companyID.ToString()), new SqlParameter("@now", DateTime.Now));
            return id != null && id.Count > 0 ? id[0].id : 0;
        }

        /// <summary>Appends media item mediaItemID at the end of playlist sgid and dates the playlist now; false when it fails.</summary>
        public bool ScheduleGroupItemsAddSQL(int sgid, int mediaItemID)
        {
            return executeSQL("INSERT INTO ScheduleGroupItems (SGID, MediaItemID, typeSEI, [order], startTime, duration, condSEI, paramSEI) SELECT @SGID, @MediaItemID, 0, ISNULL(MAX([order]), 0) + 1, 0, 0, '', '' FROM ScheduleGroupItems WHERE SGID=@SGID; UPDATE ScheduleGroups SET lastModified=@now WHERE compteur=@SGID;",
                new SqlParameter("@SGID", sgid), new SqlParameter("@MediaItemID", mediaItemID), new SqlParameter("@now", DateTime.Now)) >= 0;
        }
    }
}
