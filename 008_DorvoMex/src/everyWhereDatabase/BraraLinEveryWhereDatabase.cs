/*
 * Reads and writes SQL Server tables for device state, companies and computers, and each method
 * opens its own SqlConnection from myConnectionString and closes it before returning. DeviceStates
 * rows hold an XML StateData column. The device methods either upsert a whole DeviceState, patch
 * one XML node on the server, or load rows into DeviceState objects, change their Extra part and
 * write the re-serialized XML back. Every method except updateDatabaseDefinitionSQL returns at
 * once unless the shared ok field equals 1. Every method catches its exceptions and reports them
 * through AjouteDebugSQL or an errorT/error parameter instead of throwing, and
 * updateDatabaseDefinitionSQL creates the tables the others query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Web;

namespace everyWhereDatabase
{
    public partial class BraraLinEveryWhereDatabase
    {
        #region microsoftSQL specifics action from server to Database
        /// <summary>
        /// Inserts or updates the single DeviceStates row keyed by state.DeviceId. The passed
        /// object is changed in place: out-of-range dates are replaced, Extra is synced into
        /// StateData, and StartTime may be reset. A mode of 0 stamps StartTime with the current UTC
        /// time. Any other mode keeps the StartTime the caller supplied, after the range check.
        /// Failures are only logged, so the caller cannot tell whether the row was written.
        /// </summary>
        public void UpdateDeviceStateSQL(QuaviZo.sources.DeviceState state , int mode)
        {
            // Declared outside the try so the finally block can close and dispose it even when
            // Open or the command throws.
            SqlConnection conn = null;
            if (ok != 1) return;
            // One UTC timestamp is taken up front, so that both dates, if both are out of range,
            // get the same replacement value.
            DateTime zeroDate = DateTime.UtcNow;
            // Validation des dates
            if (state.LastUpdateTime < new DateTime(1753, 1, 1) ||
                state.LastUpdateTime > new DateTime(9999, 12, 31))
            {
                // SQL Server datetime only accepts 1753-01-01 to 9999-12-31, and a default
                // DateTime (0001-01-01) would make the command fail. Such values become the
                // current UTC time instead. The upper bound is midnight of 9999-12-31, so a time
                // later that day is also replaced.
                state.LastUpdateTime = zeroDate;
            }

            if (state.StartTime < new DateTime(1753, 1, 1) ||
                state.StartTime > new DateTime(9999, 12, 31))
            {
                // Same datetime range rule as LastUpdateTime. When mode is 0, this value is
                // overwritten again below.
                state.StartTime = zeroDate;
            }

            // D'abord s'assurer que Extra est synchronisé avec Data
            state.UpdateExtraState();

            // The date checks and UpdateExtraState run before the try, so an exception thrown by
            // them is not caught here and reaches the caller.
            try
            {
                // The connection is not kept between calls, so each update pays for its own open
                // and close.
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    // Récupérer le StateData APRÈS UpdateExtraState()
                    var dataAccess = state.StateData;

                    // The new StartTime is set after dataAccess was read, and it is passed only
                    // through the @StartTime column parameter.
                    if (mode == 0) // Only update StartTime on first connection
                        state.StartTime = DateTime.UtcNow;

                    using (var cmd = conn.CreateCommand())
                    {
                        // MERGE with HOLDLOCK holds a key-range lock on DeviceId for the
                        // statement. Two concurrent calls for a new device therefore cannot both
                        // take the NOT MATCHED branch and collide on the primary key. The UPDATE
                        // and INSERT branches write the same eight columns.
                        cmd.CommandText = @"
                MERGE DeviceStates WITH (HOLDLOCK) AS target
                USING (VALUES (@DeviceId, @LastUpdateTime, @CompanyId, 
                             @CurrentState, @ErrorState, @DownloadState,
                             @StartTime, @StateData)) 
                AS source (DeviceId, LastUpdateTime, CompanyId, CurrentState,
                          ErrorState, DownloadState, StartTime, StateData)
                ON target.DeviceId = source.DeviceId
                WHEN MATCHED THEN
                    UPDATE SET 
                        -- Champs indexés en premier pour optimisation
                        LastUpdateTime = @LastUpdateTime,
                        CurrentState = @CurrentState,
                        ErrorState = @ErrorState,
                        DownloadState = @DownloadState,
                        -- Autres champs
                        CompanyId = @CompanyId,
                        StartTime = @StartTime,
                        StateData = @StateData
                WHEN NOT MATCHED THEN
                    INSERT 
                        (DeviceId, LastUpdateTime, CompanyId, CurrentState,
                         ErrorState, DownloadState, StartTime, StateData)
                    VALUES 
                        (@DeviceId, @LastUpdateTime, @CompanyId, @CurrentState,
                         @ErrorState, @DownloadState, @StartTime, @StateData);";

                        cmd.Parameters.AddWithValue("@DeviceId", state.DeviceId);
                        cmd.Parameters.AddWithValue("@LastUpdateTime", state.LastUpdateTime);
                        // Null strings are sent as DBNull, because AddWithValue cannot infer a SQL
                        // type from a C# null.
                        cmd.Parameters.AddWithValue("@CurrentState", state.CurrentState ?? (object)DBNull.Value);
                        cmd.Parameters.AddWithValue("@ErrorState", state.ErrorState ?? (object)DBNull.Value);
                        cmd.Parameters.AddWithValue("@DownloadState", state.DownloadState ?? (object)DBNull.Value);
                        cmd.Parameters.AddWithValue("@CompanyId", state.CompanyId);
                        cmd.Parameters.AddWithValue("@StartTime", state.StartTime);
                        // StateData is the XML text produced by UpdateExtraState. Null becomes SQL
                        // NULL, and the XML-based filters in the other methods then skip this row.
                        cmd.Parameters.AddWithValue("@StateData", dataAccess ?? (object)DBNull.Value);

                        // A 5-second limit keeps a blocked MERGE from holding the caller. On
                        // timeout the exception lands in the catch below and is only logged.
                        cmd.CommandTimeout = 5; // 5 secondes timeout
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept, and the method returns normally.
                AjouteDebugSQL("UpdateDeviceStateSQL error=" + ex.Message);
            }
            finally
            {
                // The same close-then-dispose pattern closes every connection in this class that
                // is created outside a using block.
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }
        /// <summary>
        /// Sets the first text node of /ExtraDeviceState/NotificationStatus to status in every row
        /// that has StateData. The change is done in one UPDATE on the server, so no row is read
        /// into C#.
        /// </summary>
        public void UpdateAllDevicesNotificationStatusSQL(int status)
        {
            SqlConnection conn = null;
            if (ok != 1) return;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        // XML DML replace value of only changes an existing text node. A row whose
                        // XML has no NotificationStatus text is left as it is, and the node is not
                        // created. sql:variable pulls the @Status parameter into the XQuery
                        // expression.
                        cmd.CommandText = @"
                       UPDATE DeviceStates
                       SET StateData.modify('
                           replace value of (/ExtraDeviceState/NotificationStatus/text())[1]
                           with sql:variable(""@Status"")
                       ')
                       WHERE StateData is not null";

                        cmd.Parameters.AddWithValue("@Status", status);
                        cmd.CommandTimeout = 5;

                        // The row count is used only for the debug message.
                        int rowsAffected = cmd.ExecuteNonQuery();
                        AjouteDebugSQL($"UpdateAllDevicesNotificationStatus: {rowsAffected} devices updated to status {status}");
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL($"UpdateAllDevicesNotificationStatus error:{ex.Message}");
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets NotificationStatus to 1 in the XML of every device whose scheduleLevel element
        /// equals level. The status value is fixed and cannot be chosen by the caller.
        /// </summary>
        public void UpdateNotificationStatusForLevelSQL(int level)
        {
            SqlConnection conn = null;
            if (ok != 1) return;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        // The element names are case-sensitive in XQuery: scheduleLevel is matched
                        // in lower camel case here and in CountDevicesByScheduleLevelSQL. A row
                        // without that element yields NULL from value(), so it never equals @Level
                        // and is not updated.
                        cmd.CommandText = @"
                       UPDATE DeviceStates
                       SET StateData.modify('
                           replace value of (/ExtraDeviceState/NotificationStatus/text())[1]
                           with sql:variable(""@Status"")
                       ')
                       WHERE StateData.value('(/ExtraDeviceState/scheduleLevel)[1]', 'int') = @Level
                       AND StateData is not null";

                        // The status is fixed at 1, unlike UpdateAllDevicesNotificationStatusSQL,
                        // which takes it as an argument.
                        cmd.Parameters.AddWithValue("@Status", 1);
                        cmd.Parameters.AddWithValue("@Level", level);
                        cmd.CommandTimeout = 5;

                        int rowsAffected = cmd.ExecuteNonQuery();
                        AjouteDebugSQL($"UpdateNotificationStatusForLevel: {rowsAffected} devices updated for level {level}");
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL($"UpdateNotificationStatusForLevel error for level {level}:{ex.Message}");
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Gives command to every device in roomId whose DeviceType is not 1 and which has no
        /// pending command yet. It works in two phases on one connection: first it reads the
        /// matching rows into DeviceState objects, then it writes each row's rebuilt StateData back
        /// with its own UPDATE. Devices that already have a PendingCommand keep it and are not
        /// overwritten.
        /// </summary>
        public void UpdatePendingCommandForRoomSQL(int roomId, string command)
        {
            SqlConnection conn = null;
            if (ok != 1) return;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    // D'abord récupérer les devices concernés
                    List<QuaviZo.sources.DeviceState> devicesToUpdate = new List<QuaviZo.sources.DeviceState>();
                    using (var cmd = conn.CreateCommand())
                    {
                        // A row with no DeviceType element gets NULL from value(), and NULL != 1
                        // is not true in SQL. Such rows are excluded, just like rows with no
                        // RoomId.
                        cmd.CommandText = @"
                    SELECT DeviceId,
                   LastUpdateTime,
                   CompanyId,
                   CurrentState,
                   ErrorState,
                   DownloadState,
                   StartTime,
                   StateData FROM DeviceStates 
                    WHERE StateData IS NOT NULL
                    AND StateData.value('(/ExtraDeviceState/DeviceType)[1]', 'int') != 1
                    AND StateData.value('(/ExtraDeviceState/RoomId)[1]', 'int') = @RoomId";

                        // roomId is matched against the RoomId element inside the XML, not against
                        // a table column.
                        cmd.Parameters.AddWithValue("@RoomId", roomId);

                        // All matches are collected before any update, because this connection
                        // cannot run the UPDATE commands while this reader is still open.
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Ordinals 0 to 7 follow the SELECT column order, so reordering
                                // the SELECT list breaks this mapping. A NULL StartTime is
                                // replaced with the current UTC time in memory only.
                                var state = new QuaviZo.sources.DeviceState
                                {
                                    DeviceId = reader.GetInt32(0),
                                    LastUpdateTime = reader.GetDateTime(1),
                                    CompanyId = reader.GetInt32(2),
                                    CurrentState = reader.IsDBNull(3) ? null : reader.GetString(3),
                                    ErrorState = reader.IsDBNull(4) ? null : reader.GetString(4),
                                    DownloadState = reader.IsDBNull(5) ? null : reader.GetString(5),
                                    StartTime = reader.IsDBNull(6) ? DateTime.UtcNow : reader.GetDateTime(6)
                                };

                                // The loop relies on assigning StateData to make state.Extra
                                // usable for the PendingCommand check below. When the column is
                                // NULL, an empty ExtraDeviceState is set instead.
                                if (!reader.IsDBNull(7))
                                {
                                    state.StateData = reader.GetString(7);
                                }
                                else
                                {
                                    state.Extra = new QuaviZo.sources.ExtraDeviceState();
                                }

                                // Both null and "" count as no pending command, so only idle
                                // devices receive the new command.
                                if (string.IsNullOrEmpty(state.Extra.PendingCommand))
                                {
                                    devicesToUpdate.Add(state);
                                }
                            }
                        }
                    }

                    // Ensuite mettre à jour chaque device individuellement
                    foreach (var state in devicesToUpdate)
                    {
                        // The command time uses the moment of writing, not of reading, so devices
                        // updated later in the loop get slightly later times.
                        state.Extra.PendingCommand = command;
                        state.Extra.CommandTime = DateTime.UtcNow;

                        // Re-serializes Extra into StateData. Without this call, the UPDATE would
                        // write back the XML that was read, and the new command would be lost.
                        state.UpdateExtraState();

                        using (var cmd = conn.CreateCommand())
                        {
                            // The UPDATEs are not in a transaction and have no CommandTimeout, so
                            // the default applies. If one fails, the devices before it stay
                            // updated and the rest are skipped.
                            cmd.CommandText = @"
                        UPDATE DeviceStates 
                        SET StateData = @StateData 
                        WHERE DeviceId = @DeviceId";

                            cmd.Parameters.AddWithValue("@DeviceId", state.DeviceId);
                            // Only StateData is written. Changes made to the other columns by
                            // other writers between the SELECT and this UPDATE are kept, but a
                            // concurrent change to StateData is overwritten.
                            cmd.Parameters.AddWithValue("@StateData", state.StateData);

                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL($"UpdatePendingCommandForRoomSQL error:{ex.Message}");
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }
        /// <summary>
        /// Same two-phase read-then-write as UpdatePendingCommandForRoomSQL, without the RoomId
        /// filter, so every device whose DeviceType is not 1 and that has no pending command
        /// receives command. The using block disposes the connection, which replaces the
        /// close-and-dispose finally used elsewhere.
        /// </summary>
        public void UpdatePendingCommandForAllDevicesSQL(string command)
        {
            if (ok != 1) return;

            try
            {
                using (var conn = new SqlConnection(myConnectionString))
                {
                    conn.Open();

                    List<QuaviZo.sources.DeviceState> devicesToUpdate = new List<QuaviZo.sources.DeviceState>();

                    using (var cmd = conn.CreateCommand())
                    {
                        // As in the room variant, rows without a DeviceType element are left out,
                        // because NULL != 1 is not true.
                        cmd.CommandText = @"
                   SELECT DeviceId,
                   LastUpdateTime,
                   CompanyId,
                   CurrentState,
                   ErrorState,
                   DownloadState,
                   StartTime,
                   StateData FROM DeviceStates 
                   WHERE StateData IS NOT NULL
                   AND StateData.value('(/ExtraDeviceState/DeviceType)[1]', 'int') != 1";

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Column ordinals must match the SELECT list above, and a NULL
                                // StartTime becomes the current UTC time in memory only.
                                var state = new QuaviZo.sources.DeviceState
                                {
                                    DeviceId = reader.GetInt32(0),
                                    LastUpdateTime = reader.GetDateTime(1),
                                    CompanyId = reader.GetInt32(2),
                                    CurrentState = reader.IsDBNull(3) ? null : reader.GetString(3),
                                    ErrorState = reader.IsDBNull(4) ? null : reader.GetString(4),
                                    DownloadState = reader.IsDBNull(5) ? null : reader.GetString(5),
                                    StartTime = reader.IsDBNull(6) ? DateTime.UtcNow : reader.GetDateTime(6)
                                };

                                if (!reader.IsDBNull(7))
                                {
                                    state.StateData = reader.GetString(7);
                                }
                                else
                                {
                                    state.Extra = new QuaviZo.sources.ExtraDeviceState();
                                }

                                // Devices that already hold a command are skipped, so calling this
                                // twice with different commands leaves the first command in place
                                // until something clears it.
                                if (string.IsNullOrEmpty(state.Extra.PendingCommand))
                                {
                                    devicesToUpdate.Add(state);
                                }
                            }
                        }
                    }

                    // Mettre à jour chaque device individuellement
                    foreach (var state in devicesToUpdate)
                    {
                        state.Extra.PendingCommand = command;
                        state.Extra.CommandTime = DateTime.UtcNow;
                        // Rebuilds the XML from Extra before writing. Skipping this call would
                        // write the unchanged text back.
                        state.UpdateExtraState();

                        using (var cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = @"
                       UPDATE DeviceStates 
                       SET StateData = @StateData 
                       WHERE DeviceId = @DeviceId";

                            cmd.Parameters.AddWithValue("@DeviceId", state.DeviceId);
                            cmd.Parameters.AddWithValue("@StateData", state.StateData);

                            cmd.ExecuteNonQuery();
                        }
                    }

                    // The count is the number of devices selected for update. It is reached only
                    // when every UPDATE succeeded, because an exception jumps to the catch first.
                    AjouteDebugSQL($"UpdatePendingCommandForAllDevices: {devicesToUpdate.Count} devices updated with command {command}");
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL($"UpdatePendingCommandForAllDevices error:{ex.Message}");
            }
        }
        /// <summary>
        /// Returns how many DeviceStates rows have a scheduleLevel element equal to level. It
        /// returns 0 both when ok is not 1 and when the query fails, so the caller cannot tell a
        /// real zero from an error.
        /// </summary>
        public int CountDevicesByScheduleLevelSQL(int level)
        {
            SqlConnection conn = null;
            int result = 0;

            if (ok != 1) return result;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        // Rows without the element or with NULL StateData produce no match, so
                        // they are not counted.
                        cmd.CommandText = @"
                       SELECT COUNT(*)
                       FROM DeviceStates
                       WHERE StateData.value('(/ExtraDeviceState/scheduleLevel)[1]', 'int') = @Level
                       AND StateData is not null";

                        cmd.Parameters.AddWithValue("@Level", level);
                        cmd.CommandTimeout = 5;

                        // COUNT(*) returns a SQL int, which arrives as a boxed Int32, so a direct
                        // cast is enough.
                        result = (int)cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL($"CountDevicesByScheduleLevel error for level {level}:{ex.Message}");
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns how many DeviceStates rows have a DeviceType element equal to deviceType. A
        /// result of 0 can also mean that ok is not 1 or that the query failed, in which case the
        /// error only goes to AjouteDebugSQL.
        /// </summary>
        public int CountDevicesOfTypeSQL(int deviceType)
        {
            SqlConnection conn = null;
            int count = 0;

            if (ok != 1) return count;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        // value() reads the first DeviceType element as an int. XML that holds a
                        // non-numeric value there makes the whole query fail, and the method then
                        // returns 0.
                        cmd.CommandText = @"
                        SELECT COUNT(*)
                        FROM DeviceStates
                        WHERE StateData.value('(/ExtraDeviceState/DeviceType)[1]', 'int') = @DeviceType
                        AND StateData is not null";

                        cmd.Parameters.AddWithValue("@DeviceType", deviceType);
                        cmd.CommandTimeout = 5;

                        count = (int)cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL($"CountDevicesOfType error for type {deviceType} : {ex.Message}");
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }

            return count;
        }
        /// <summary>
        /// Removes the DeviceStates row for deviceId. An unknown id is not an error: it is only
        /// logged when no row was affected.
        /// </summary>
        public void DeleteDeviceStateSQL(int deviceId)
        {
            SqlConnection conn = null;
            if (ok != 1) return;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM DeviceStates WHERE DeviceId = @DeviceId";
                        cmd.Parameters.AddWithValue("@DeviceId", deviceId);
                        cmd.CommandTimeout = 5;

                        int rowsAffected = cmd.ExecuteNonQuery();
                        // Zero rows affected means no row had this DeviceId, so nothing was
                        // deleted and nothing was thrown.
                        if (rowsAffected == 0)
                        {
                            AjouteDebugSQL("DeleteDeviceStateSQL: device" + deviceId + " not found");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("DeleteDeviceStateSQL error for device " + deviceId + " error=" + ex.Message);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes every row of DeviceStates and logs how many were deleted.
        /// </summary>
        public void DeleteAllDeviceStatesSQL()
        {
            SqlConnection conn = null;
            if (ok != 1) return;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        // There is no WHERE clause, so the whole table is emptied in one
                        // statement.
                        cmd.CommandText = "DELETE FROM DeviceStates";
                        cmd.CommandTimeout = 5;

                        int rowsAffected = cmd.ExecuteNonQuery();
                        AjouteDebugSQL("DeleteAllDeviceStatesSQL:" + rowsAffected + " devices deleted");

                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("DeleteAllDeviceStatesSQL error:" + ex.Message);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }
        /// <summary>
        /// Creates the DeviceStates, PPCCommands and MasterDBVersions tables when they are absent,
        /// then calls the overload that takes the open connection and errorT. It does not check ok,
        /// so it runs before or regardless of the ok state. The return value is always "0", and
        /// errors reach the caller only through errorT.
        /// </summary>
        public string updateDatabaseDefinitionSQL(ref string errorT)
        {
            string result = "0";
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // This inner try lets a failed CREATE still reach the
                    // updateDatabaseDefinitionSQL overload below. A failure in one block skips the
                    // CREATE blocks after it.
                    try
                    {
                        using (var cmd = conn.CreateCommand())
                        {
                            // Each block is guarded by IF NOT EXISTS on sys.objects, type U
                            // meaning a user table, so running it again on an existing database
                            // changes nothing. Existing tables are not altered even if their
                            // columns differ.
                            cmd.CommandText = @"
                IF NOT EXISTS (SELECT * FROM sys.objects 
                             WHERE object_id = OBJECT_ID(N'[dbo].[DeviceStates]') 
                             AND type in (N'U'))
                BEGIN
                    CREATE TABLE DeviceStates (
                        DeviceId int PRIMARY KEY,
                        LastUpdateTime datetime NOT NULL,
                        CompanyId int NOT NULL,
                        CurrentState nvarchar(max),
                        ErrorState nvarchar(max),
                        DownloadState nvarchar(max),
                        StartTime datetime,
                        StateData xml
                    );
                END";
                            cmd.ExecuteNonQuery();
                        }

                        // Vérifier et créer la table PPCCommands si nécessaire
                        using (var cmd = conn.CreateCommand())
                        {
                            // The index is created inside the same BEGIN block, so it is made only
                            // together with a new table, never added to an existing one.
                            cmd.CommandText = @"
                IF NOT EXISTS (SELECT * FROM sys.objects 
                             WHERE object_id = OBJECT_ID(N'[dbo].[PPCCommands]') 
                             AND type in (N'U'))
                BEGIN
                    CREATE TABLE PPCCommands (
                        PPCID int PRIMARY KEY,
                        EndFlag int NOT NULL DEFAULT 0,
                        CreatedTime datetime NOT NULL,
                        StateData xml
                    );

                    CREATE INDEX IX_PPCCommands_CreatedTime 
                    ON PPCCommands(CreatedTime DESC);
                END";
                            cmd.ExecuteNonQuery();
                        }

                        // Vérifier et créer la table MasterDBVersions si nécessaire
                        using (var cmd = conn.CreateCommand())
                        {
                            // Same create-if-missing pattern. The CreatedTime and LastUpdateTime
                            // indexes are descending, which suits queries for the newest rows.
                            cmd.CommandText = @"
                IF NOT EXISTS (SELECT * FROM sys.objects 
                             WHERE object_id = OBJECT_ID(N'[dbo].[MasterDBVersions]') 
                             AND type in (N'U'))
                BEGIN
                    CREATE TABLE MasterDBVersions (
                        VersionId int PRIMARY KEY,
                        Count int NOT NULL,
                        CurrentValue int NOT NULL,
                        LastUpdateTime datetime NOT NULL
                    );

                    CREATE INDEX IX_MasterDBVersions_LastUpdate 
                    ON MasterDBVersions(LastUpdateTime DESC);
                END";
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the log receives this error. errorT is left unchanged, so the
                        // caller does not see a failed CREATE.
                        AjouteDebugSQL("updateDatabaseDefinitionSQL error1=" + ex.Message);
                        // Continuer avec les autres versions même en cas d'erreur
                    }

                    // Mise à jour pour les autres versions de la base de données
                    updateDatabaseDefinitionSQL(ref conn, ref errorT);
                }
            }
            catch (Exception exTop)
            {
                // Reached when the connection cannot be opened or the overload throws. This is the
                // only path that fills errorT.
                AjouteDebugSQL("updateDatabaseDefinitionSQL error=" + exTop.Message);
                errorT = exTop.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }

            return result;
        }
        
        /// <summary>
        /// Returns the key column of the Companies row whose companyID equals id. It returns "0"
        /// when ok is not 1, when no row matches, or on error, so a stored key of "0" looks the
        /// same as no key. insertPlayerPCSQL relies on the "0" convention.
        /// </summary>
        public string searchKeySQL(int id, ref string errorT)
        {
            string result = "0";
            SqlConnection conn = null;
            if (ok != 1)
            {
                return (result);
            }
            try
            {

                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    // The int id is concatenated into the SQL text. Only the first row read is
                    // used.
                    string tmpSt = "SELECT * FROM Companies WHERE ((Companies.companyID)=" + id + ");";
                    SqlCommand cmdSQL = new SqlCommand(tmpSt);

                    cmdSQL.Connection = conn;
                    // CommandBehavior.CloseConnection closes conn when the reader is closed, so
                    // the finally block usually finds it closed and only disposes it.
                    SqlDataReader myReader = cmdSQL.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                    if (myReader.Read())
                    {
                        // ToString on a DBNull key returns an empty string, so a NULL key gives
                        // "", not "0".
                        result = myReader["key"].ToString();
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("searchKeySQL error=" + ex.Message);
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            return (result);
        }
        /// <summary>
        /// Sets Name and password of the Companies row for id, with null inputs stored as empty
        /// strings. It returns "OK changeCompany" whether or not the update succeeded and whether
        /// or not a row matched. Only a non-changed errorT or an exception message in errorT shows
        /// the result.
        /// </summary>
        public string changeCompanySQL(int id, string company, string password, ref string errorT)
        {
            SqlConnection conn = null;
            if (ok != 1)
            {
                return ("not ok");
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // Name and password are sent as parameters, while id is concatenated as an
                    // integer. The square brackets let the column names be used as written.
                    string tmpSt = "UPDATE Companies SET Companies.[Name]=@Name, Companies.[password]=@password WHERE ((Companies.companyID)=" + id + ");";
                    SqlCommand cmdSQL = new SqlCommand(tmpSt);
                    cmdSQL.Parameters.AddWithValue("@Name", company ?? "");
                    cmdSQL.Parameters.AddWithValue("@password", password ?? "");
                    cmdSQL.Connection = conn;
                    cmdSQL.ExecuteNonQuery();
                    cmdSQL.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Unlike the device methods, this one writes nothing to AjouteDebugSQL, so the
                // caller must check errorT.
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            return ("OK changeCompany");
        }
        /// <summary>
        /// Overwrites Name, password and key on every row of Companies, because the UPDATE has no
        /// WHERE clause. It returns true only when the statement ran without throwing, even if the
        /// table is empty. The error parameter is cleared first, so it is empty on success.
        /// </summary>
        public bool forceCompanySQL(string company, string password, string key, ref string error)
        {
            SqlConnection conn = null;
            bool result = false;
            // Clearing before the ok check means that a false return with an empty error signals
            // that ok was not 1.
            error = "";
            if (ok != 1)
            {
                return (false);
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    // Without a WHERE clause, each company ends up with the same name, password
                    // and key.
                    string tmpSt = "UPDATE Companies SET Companies.[Name]=@Name, Companies.[password]=@password,Companies.[key]=@key;";
                    SqlCommand cmdSQL = new SqlCommand(tmpSt);
                    cmdSQL.Parameters.AddWithValue("@Name", company ?? "");
                    cmdSQL.Parameters.AddWithValue("@password", password ?? "");
                    if (key == null || key == "")
                    {
                        // An empty or null key is stored as "", with a declared size of 50.
                        cmdSQL.Parameters.Add("@key", SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        // The declared NVarChar size is (length + 1) * 2. For example, a
                        // 4-character key gives i = 5 and a size of 10, which is enough to hold
                        // the value.
                        int i = key.Length; i++;
                        cmdSQL.Parameters.Add("@key", SqlDbType.NVarChar, i * 2).Value = key;
                    }
                    cmdSQL.Connection = conn;
                    cmdSQL.ExecuteNonQuery();
                    cmdSQL.Dispose();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            return result;
        }
        /// <summary>
        /// Sets the key column from name, either for one company or for all of them. An id of 0
        /// updates every row of Companies, and any other id updates only that companyID. It returns
        /// "OK changeCompany" in every case after the ok check, with failures reported only through
        /// errorT.
        /// </summary>
        public string changeKeySQL(int id, string name, ref string errorT)
        {
            SqlConnection conn = null;
            if (ok != 1)
            {
                return ("not ok");
            }
            try
            {
                conn = new SqlConnection(myConnectionString);

                if (conn != null)
                {
                    conn.Open();
                    string tmpSt;
                    // Zero is the value that switches the statement to cover the whole table.
                    if (id == 0)
                    {
                        //only use for systemID 0
                        tmpSt = "UPDATE Companies SET Companies.[key]=@key;";
                    }
                    else
                    {
                        tmpSt = "UPDATE Companies SET Companies.[key]=@key";
                        tmpSt += " WHERE ((Companies.companyID)=" + id + ");";
                    }
                    SqlCommand cmdSQL = new SqlCommand(tmpSt);
                    if (name == null || name == "")
                    {
                        cmdSQL.Parameters.Add("@key", SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        // The parameter size follows the same (length + 1) * 2 rule as
                        // forceCompanySQL. For example, a 7-character name gives a size of 16, and
                        // an empty name gets "" with size 50.
                        int i = name.Length; i++;
                        cmdSQL.Parameters.Add("@key", SqlDbType.NVarChar, i * 2).Value = name;
                    }


                    cmdSQL.Connection = conn;
                    cmdSQL.ExecuteNonQuery();
                    cmdSQL.Dispose();

                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            return ("OK changeCompany");
        }

        
        /// <summary>
        /// Returns the passwordforRegister column of the Companies row for myCompanyID. It returns
        /// "0" when ok is not 1, when no row exists, or on error, and the error message goes to
        /// errorT.
        /// </summary>
        public string findCompanyRegisterPasswordSQL(int myCompanyID, ref string errorT)
        {
            string result = "0";
            SqlConnection conn = null;
            if (ok != 1)
            {
                return (result);
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    string tmpSt = "SELECT * FROM Companies WHERE (((Companies.companyID)=" + myCompanyID + "));";
                    SqlCommand cmdSQL = new SqlCommand(tmpSt);

                    cmdSQL.Connection = conn;
                    // CloseConnection ties the connection's lifetime to the reader, so closing
                    // myReader below also closes conn.
                    SqlDataReader myReader = cmdSQL.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                    if (myReader.Read())
                    {
                        // A NULL column gives an empty string, not the "0" default.
                        result = myReader["passwordforRegister"].ToString();
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            return (result);
        }

        /// <summary>
        /// Registers a machine in Computers and returns its counterID as a string, or "0" when it
        /// is rejected or fails. nameComplet holds a base name, optionally followed by further
        /// names separated by the '¤' character. An existing row with the same base name,
        /// machineCode and type is reused without inserting anything. Otherwise the base row is
        /// inserted after a count check, and each extra segment becomes a row named base-segment.
        /// </summary>
        public string insertPlayerPCSQL(string machineCode, string nameComplet, int type, int myCompanyID, ref string errorT)
        {
            int result = 0;
            SqlConnection conn = null;
            if (ok != 1)
            {
                return (result.ToString());
            }
            try
            {
                string name;
                // For example, "Hall¤A¤B" gives the base name "Hall". A null nameComplet throws
                // here, which the outer catch turns into errorT and a "0" result.
                int pos = nameComplet.IndexOf('¤');
                if (pos != -1)
                {
                    name = nameComplet.Substring(0, pos);
                }
                else
                { name = nameComplet; }

                //look to see if the max Device in key is there
                int amountOfDevicesMax = 2;
                // searchKeySQL opens its own connection and may write errorT even if this call
                // later succeeds.
                string keySt = searchKeySQL(myCompanyID, ref errorT);
                if (keySt != "0")
                {
                    string myName = "";
                    string cameraOption = "";
                    string speakerOption = "";
                    string yearD = "";
                    string monthD = "";
                    string dayD = "";
                    string playersAmountD = "";

                    // The result of extraitMatru decides whether the key is used. Only when it
                    // succeeds is its speakerOption output parsed as the maximum number of
                    // devices. A failed parse is caught and keeps the default of 2.
                    bool b = extraitMatru(keySt, ref myName, ref cameraOption, ref speakerOption, ref yearD, ref monthD, ref dayD, ref playersAmountD, ref errorT);
                    if (!b)
                    {

                    }
                    else
                    {
                        try
                        {
                            amountOfDevicesMax = myIntParse(speakerOption);
                        }
                        catch
                        {

                        }
                    }

                }
                // The limit never drops below 2. For example, a parsed value of 0 or 1, or no key
                // at all, still allows 2 devices.
                if (amountOfDevicesMax < 2) amountOfDevicesMax = 2;

                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    //if doesnt exist add it
                    string PCNameSQL = name;

                    // The lookup matches the name, machineCode and type, but not company_ID. A
                    // machine registered again under the same name returns its existing id.
                    string tmpSt = "SELECT * FROM Computers WHERE (((Computers.PCName)=@PCName) AND ((Computers.machineCode)=@machineCode) AND ((Computers.type)=" + type + "));";
                    SqlCommand cmdSQL = new SqlCommand(tmpSt);
                    cmdSQL.Parameters.AddWithValue("@PCName", PCNameSQL ?? "");
                    cmdSQL.Parameters.AddWithValue("@machineCode", machineCode ?? "");

                    cmdSQL.Connection = conn;
                    SqlDataReader myReader = cmdSQL.ExecuteReader();
                    if (myReader.Read())
                    {
                        // PC existe déjà
                        result = myIntParse(myReader["counterID"].ToString());
                        myReader.Close();
                        myReader.Dispose();
                    }
                    else
                    {
                        myReader.Close();
                        myReader.Dispose();
                        //doesnt exist, creates it
                        int amountOfDevices = 0;
                        // The limit counts every Computers row of this type, across all companies.
                        // Rows inserted for the extra segments are included in later counts.
                        tmpSt = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type)=" + type + ");";
                        try
                        {
                            cmdSQL = new SqlCommand(tmpSt);
                            cmdSQL.Connection = conn;
                            amountOfDevices = System.Convert.ToInt32(cmdSQL.ExecuteScalar());
                            cmdSQL.Dispose();
                        }
                        catch (Exception ex)
                        {
                            // If counting fails, amountOfDevices stays 0, so the insert below
                            // still goes ahead.
                            errorT = "insertPlayerPC error getting number of devices in Computers " + ex.Message; ;
                        }
                        // The check is against the count before the insert. With a maximum of 3,
                        // two existing rows allow this insert, and three existing rows reject it
                        // with result 0.
                        if (amountOfDevices >= amountOfDevicesMax)
                        {
                            errorT = "insertPlayerPC error inserting Device: too many devices! (" + amountOfDevices + "/" + amountOfDevicesMax + ")";
                        }
                        else
                        {
                            tmpSt = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (@PCName, @machineCode,'" + type + "','" + myCompanyID + "');";
                            cmdSQL = new SqlCommand(tmpSt);


                            cmdSQL.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name;
                            cmdSQL.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = machineCode;

                            cmdSQL.Connection = conn;
                            cmdSQL.ExecuteNonQuery();
                            // @@Identity is read on the same connection right after the INSERT, so
                            // it returns the counterID generated for the base row. This is the id
                            // the method returns.
                            tmpSt = "Select @@Identity";
                            cmdSQL.CommandText = tmpSt;
                            result = System.Convert.ToInt32(cmdSQL.ExecuteScalar());

                            cmdSQL.Dispose();


                            //add other targets, the amountOfDeviceMax is only managed with the first device
                            pos = nameComplet.IndexOf('¤');
                            if (pos != -1)
                            {
                                //we strip the first part of the name
                                nameComplet = nameComplet.Substring(pos + 1);

                                // Each pass takes the text up to the next '¤' and keeps the rest.
                                // The last piece sets nameComplet to null, which ends the loop.
                                // For example, "Hall¤A¤B" inserts "Hall-A" and then "Hall-B", and
                                // a trailing "Hall¤" inserts "Hall-".
                                while (nameComplet != null)
                                {
                                    pos = nameComplet.IndexOf('¤');
                                    if (pos != -1)
                                    {
                                        PCNameSQL = nameComplet.Substring(0, pos);
                                        nameComplet = nameComplet.Substring(pos + 1);
                                    }
                                    else
                                    {
                                        PCNameSQL = nameComplet;
                                        nameComplet = null;
                                    }


                                    // These inserts share the base row's machineCode, type and
                                    // company, and only the name differs. Their ids are not
                                    // returned.
                                    tmpSt = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (@PCName, @machineCode,'" + type + "','" + myCompanyID + "');";
                                    cmdSQL = new SqlCommand(tmpSt);

                                    cmdSQL.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name + "-" + PCNameSQL;
                                    cmdSQL.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = machineCode;

                                    cmdSQL.Connection = conn;
                                    cmdSQL.ExecuteNonQuery();
                                    cmdSQL.Dispose();

                                }
                            }
                        }
                    }


                }

            }
            catch (Exception ex)
            {
                // Any exception, including one that happens partway through the extra-segment
                // inserts, is reported through errorT. Rows inserted before the failure remain,
                // and result keeps the base id if that row was already inserted.
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }


            // A result of 0 is returned when the limit was reached, when ok is not 1, or when the
            // base insert failed.
            return (result.ToString());
        }
        #endregion
    }
}
