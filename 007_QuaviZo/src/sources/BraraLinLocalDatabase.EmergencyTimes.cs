using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace QuaviZo.sources
{
    public partial class BraraLinLocalDatabase
    {
        /// <summary>The records of database databaseID that have an emergency time (EmergencyTimes), once each; null when the query fails.</summary>
        public List<int> getEmergencyTimesSQL(int databaseID)
        {
            return readListSQL<EmergencyRecordRow>("SELECT DISTINCT recordID FROM EmergencyTimes WHERE databaseID=@databaseID ORDER BY recordID;", new SqlParameter("@databaseID", databaseID))?.Select(r => r.recordID).ToList();
        }

        private class EmergencyRecordRow
        {
            public int recordID;
        }
    }
}
