using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    /// <summary>
    /// The SQL Server methods the handlers of DorvoMex's genericCommand call: schedule levels
    /// deleted with what hangs under them, the players of a level, and the levels whose schedules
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
            try
            {
                using (SqlConnection myConnection = new SqlConnection(myConnectionString))
                {
                    myConnection.Open();
                    List<int> schedules = new List<int>();
                    using (SqlCommand myCommand = new SqlCommand("SELECT CompteurS FROM Schedules WHERE SLevel=@SLevel;", myConnection))
                    {
                        myCommand.Parameters.AddWithValue("@SLevel", id);
                        using (SqlDataReader myReader = myCommand.ExecuteReader())
                            while (myReader.Read())
                                schedules.Add(Convert.ToInt32(myReader.GetValue(0)));
                    }
                    SqlConnection connection = myConnection;
                    foreach (int s in schedules)
                        detruitScheduleSQL(ref connection, s, idUser, 0);
                    using (SqlCommand myCommand = new SqlCommand("DELETE FROM ScheduleLevels WHERE compteur=@compteur;", myConnection))
                    {
                        myCommand.Parameters.AddWithValue("@compteur", id);
                        myCommand.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("ScheduleLevelsDeleteSQL error:" + error);
                return false;
            }
        }

        /// <summary>The players (Computers rows) placed at this schedule level; null when the query fails.</summary>
        public List<BraraLinResponseComputersEVW> getComputersFromLevelSQL(int level)
        {
            return readListSQL<BraraLinResponseComputersEVW>("SELECT * FROM Computers WHERE level=@level ORDER BY counterID;", new SqlParameter("@level", level));
        }

        /// <summary>The schedule levels whose schedules hold an item playing this media item (or playlist); null when the query fails.</summary>
        public List<ScheduleLevels> getScheduleLevelsUsingMediaSQL(int mediaItemID)
        {
            return readListSQL<ScheduleLevels>("SELECT ScheduleLevels.* FROM ScheduleLevels WHERE compteur IN (SELECT Schedules.SLevel FROM Schedules JOIN ScheduleElements ON ScheduleElements.ScheduleID=Schedules.CompteurS JOIN ScheduleElementItems ON ScheduleElementItems.SEID=ScheduleElements.CompteurSE WHERE ScheduleElementItems.MediaItemID=@MediaItemID) ORDER BY compteur;",
                new SqlParameter("@MediaItemID", mediaItemID));
        }
    }
}
