/*
 * Reads the whole DeviceStates table from SQL Server into PlayerPCState items ordered by DeviceId,
 * turning a NULL id into 0 and a NULL state into "". Any exception is written to the SQL debug log
 * and the method returns null.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using QuaviZo.sources;

namespace everyWhereDatabase
{
    public partial class BraraLinEveryWhereDatabase
    {
        /// <summary>Every player's state (DeviceStates: id and current state), null when the query fails.</summary>
        public List<PlayerPCState> GetAllDeviceStatesSQL()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(myConnectionString))
                using (SqlCommand cmd = new SqlCommand("SELECT DeviceId, CurrentState FROM DeviceStates ORDER BY DeviceId;", conn))
                {
                    conn.Open();
                    List<PlayerPCState> l = new List<PlayerPCState>();
                    using (SqlDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                            l.Add(new PlayerPCState { id = r.IsDBNull(0) ? 0 : r.GetInt32(0), state = r.IsDBNull(1) ? "" : r.GetString(1) });
                    // Returning inside the using blocks still disposes the command and connection.
                    return l;
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("GetAllDeviceStatesSQL error: " + e.Message);
                // An empty table gives an empty list, so callers can tell "no devices" apart from
                // a failed query, which gives null.
                return null;
            }
        }
    }
}
