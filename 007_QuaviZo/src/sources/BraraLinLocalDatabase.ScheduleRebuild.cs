using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    /// <summary>
    /// The SQL Server methods of DorvoMex's customer projects (the handlers of PreparationApiController
    /// for them): a media item's change recorded, and a level's schedule built anew. Values are sent as
    /// parameters.
    /// </summary>
    public partial class BraraLinLocalDatabase
    {
        /// <summary>
        /// The end of a change (statut) of media item id, a list of kind type, made on machine
        /// idMachine by email: the item and the folders above it are dated now and by email, so
        /// the clients that watch a folder's date (getModifiedDateFromId) load it again. An item
        /// already deleted leaves nothing to date. mode is only logged.
        /// </summary>
        public void finChangementPourMediaItem(int mode, int statut, int idMachine, int id, int type, string email)
        {
            AjouteDebugSQL("finChangementPourMediaItem id=" + id + " type=" + type + " statut=" + statut + " mode=" + mode + " machine=" + idMachine + " by " + email);
            DateTime now = DateTime.Now;
            for (int n = 0; id != 0 && n < 100; n++)
            {
                MediaItems mi = getMediaItemFromIdSQL(0, id);
                if (mi == null) return;
                executeSQL("UPDATE MediaItems SET lastModified=@now,lastModifiedBy=@by WHERE compteur=@id;",
                    new SqlParameter("@now", now), new SqlParameter("@by", email ?? ""), new SqlParameter("@id", id));
                id = mi.level;
            }
        }

        /// <summary>
        /// The schedules of level are replaced by one schedule named name whose one element spans
        /// the day and plays the media items mediaItemIds (typeSEI 1, in that order); null keeps the
        /// media items the level's schedules play now. Returns the new schedule's id, 0 when a step
        /// fails (error holds why).
        /// </summary>
        public int creeScheduleDuNiveauSQL(int level, string name, List<int> mediaItemIds, int idUser)
        {
            if (mediaItemIds == null)
            {
                List<int> schedules = getScheduleIdsOfLevelSQL(level);
                if (schedules == null) return 0;
                mediaItemIds = new List<int>();
                foreach (int id in schedules)
                    foreach (SElement old in getScheduleSQL(id, 1)?.sel ?? new List<SElement>())
                        foreach (SEItem item in old.seil)
                            if (item.typeSEI == 1 && !mediaItemIds.Contains(item.MediaItemID)) mediaItemIds.Add(item.MediaItemID);
            }
            if (!SchedulesOfLevelDeleteSQL(level, idUser)) return 0;
            try
            {
                using (SqlConnection connection = new SqlConnection(myConnectionString))
                {
                    SqlConnection myConnection = connection;
                    myConnection.Open();
                    Schedule s = new Schedule();
                    s.SLevel = level;
                    s.SName = name ?? "";
                    creeScheduleSQL(ref myConnection, ref s, idUser);
                    SElement se = new SElement();
                    se.ScheduleID = s.CompteurS;
                    se._StartTime = new DateTime(1900, 1, 1, 0, 0, 0);
                    se._EndTime = new DateTime(1900, 1, 1, 23, 59, 59);
                    creeSElementSQL(ref myConnection, ref se);
                    for (int i = 0; i < mediaItemIds.Count; i++)
                    {
                        SEItem sei = new SEItem();
                        sei.SEID = se.CompteurSE;
                        sei.MediaItemID = mediaItemIds[i];
                        sei.typeSEI = 1;
                        sei.order = i;
                        creeSEItemSQL(ref myConnection, ref sei);
                    }
                    return s.CompteurS;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("creeScheduleDuNiveauSQL error:" + error);
                return 0;
            }
        }
    }
}
