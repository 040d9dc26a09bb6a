using System;
using System.Data.SqlClient;

// The booking service (QuaviZo.booking.bookingSystem) reads the rooms' calendars for DorvoMex's
// booking handlers (genericCommand com 30 and 69).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DorvoMex")]

namespace QuaviZo.sources
{
    /// <summary>The SQL Server methods of DorvoMex's second set of genericCommand handlers. Values are sent as parameters.</summary>
    public partial class BraraLinLocalDatabase
    {
        /// <summary>
        /// Copies the items of schedule element source (with their values) into element dest,
        /// after its own, or in their place when replace; withoutConditions leaves their conditions
        /// empty. The schedule of dest is dated now. False when it fails (error holds why).
        /// </summary>
        public bool copySEItemsSQL(int source, int dest, bool replace, bool withoutConditions)
        {
            string sql = (replace ? "DELETE FROM ScheduleElementItems WHERE SEID=@dest; " : "")
                + "INSERT INTO ScheduleElementItems ([SEID],[MediaItemID],[typeSEI],[order],[startTime],[duration],[condSEI],[paramSEI],[scheduleLevel]) "
                + "SELECT @dest, [MediaItemID], [typeSEI], [order] + (SELECT ISNULL(MAX([order]), 0) FROM ScheduleElementItems WHERE SEID=@dest), [startTime], [duration], "
                + "CASE WHEN @withoutConditions=1 THEN '' ELSE [condSEI] END, [paramSEI], [scheduleLevel] FROM ScheduleElementItems WHERE SEID=@source ORDER BY [order]; "
                + "UPDATE Schedules SET [lastModifiedDate]=@now WHERE CompteurS=(SELECT ScheduleID FROM ScheduleElements WHERE CompteurSE=@dest);";
            return executeSQL(sql, new SqlParameter("@source", source), new SqlParameter("@dest", dest), new SqlParameter("@withoutConditions", withoutConditions ? 1 : 0), new SqlParameter("@now", DateTime.Now)) >= 0;
        }
    }
}
