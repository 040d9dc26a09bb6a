/*
 * Reads and writes rows of the RecordSetCache SQL Server table, where each row describes one
 * cached source URL: its hash, cache path, fetch and access times, reference count, expiry,
 * privacy, media root and featured state. Every public method opens its own SqlConnection, runs
 * one parameterized statement and disposes everything on return, so calls share no state beyond
 * the connection strings and the logger. All reads go through MapReaderToRecordSetCache, which
 * reads seven core columns strictly and the rest through the GetSafe helpers. RefCount also acts
 * as a marker: -1 tags a temporary row created with a 24-hour expiry, which
 * GetActiveRecordSetsAsync leaves out and GetTemporaryRecordSetsAsync selects. Read and update
 * failures are logged and swallowed, giving null, an empty or partial list, false or nothing,
 * while the two insert methods log and rethrow.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using BraraLinCommonFiles.Datas.Databases.Recordset.Interfaces;
using BraraLinCommonFiles.Models.Recordset;

namespace BraraLinCommonFiles.Datas.Databases.Recordset.Implementations
{
    /// <summary>
    /// Implementazione SQL Server della repository per RecordSetCache
    /// </summary>
    public class RecordsetCacheRepository : IRecordsetCacheRepository
    {
        /// <summary>
        /// Connection string used by every method that changes rows (inserts, updates, deletes).
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Connection string used by every SELECT method; the constructor sets it to the same value
        /// as _connectionString, so reads and writes reach the same database unless the constructor
        /// is changed.
        /// </summary>
        private readonly string _connectionStringRead;
        /// <summary>
        /// Receives both the structured error entry and the prefixed message that
        /// AjouteDebugSQLAsync writes from each catch block.
        /// </summary>
        private readonly ILogger<RecordsetCacheRepository> _logger;
        private const string fromWho = "RecordsetCacheRepository";
        private const string ALL_COLUMNS = @"Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId";
        /// <summary>
        /// Needs a configuration whose ConnectionString is not null and a non-null logger; either
        /// missing value stops construction with ArgumentNullException before any connection is
        /// attempted.
        /// </summary>
        public RecordsetCacheRepository(IBraraLinConfiguration braraLinConfiguration, ILogger<RecordsetCacheRepository> logger)
        {
            // nameof on the property yields "ConnectionString" as the exception's parameter name,
            // not the constructor argument's name.
            _connectionString = braraLinConfiguration.ConnectionString ??
                throw new ArgumentNullException(nameof(braraLinConfiguration.ConnectionString));
            // Reads share the write connection string, so both fields always hold the same text
            // after construction.
            _connectionStringRead = _connectionString; 
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }
        /// <summary>
        /// Writes the message as an error-level log entry prefixed with
        /// "RecordsetCacheRepository:"; every catch block calls it right after its own LogError, so
        /// each failure shows up as two error entries.
        /// </summary>
        private async Task AjouteDebugSQLAsync( string message)
        {
            _logger.LogError($"RecordsetCacheRepository:{message}");
        }

        /// <summary>
        /// Looks up one row by its UrlHash; returns the mapped row, or null when no row matches or
        /// when opening, querying or mapping fails, so callers cannot tell "not cached" from
        /// "database error" by the result alone.
        /// </summary>
        public async Task<RecordSetCacheModel> GetRecordSetByUrlHashAsync(string urlHash)
        {
            // The using declarations dispose in reverse order when the method exits: reader, then
            // command, then connection, so the reader is closed before its connection.
            using var connection = new SqlConnection(_connectionStringRead);
            // Declared outside the try so the catch path can fall through to the final return with
            // null.
            RecordSetCacheModel result = null;
            try
            {
                await connection.OpenAsync();

                string sql = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId 
                                FROM RecordSetCache 
                                WHERE UrlHash = @UrlHash";

                using var command = new SqlCommand(sql, connection);

                // Typed explicitly as VarChar(64) instead of being inferred from the .NET string,
                // which would send an nvarchar value.
                command.Parameters.Add("@UrlHash", SqlDbType.VarChar, 64).Value = urlHash;

                using var reader = await command.ExecuteReaderAsync();

                // Only the first row read is mapped; any further rows with the same hash are
                // ignored.
                if (await reader.ReadAsync())
                {
                    result = MapReaderToRecordSetCache(reader);
                }

                return result;
            }
            catch (Exception ex)
            {
                // The exception object goes to the structured log with its stack trace, while the
                // helper call below adds a plain-text copy of the message.
                _logger.LogError(ex, "Error in GetRecordSetByUrlHashAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync( $"RecordsetCacheRepository GetRecordSetByUrlHashAsync error: {ex.Message}");
            }
            // Reached only after an exception was caught, so the value returned here is whatever
            // result held at that point, normally null.
            return result;
        }

        /// <summary>
        /// Same flow as the hash lookup but keyed on the Id column: one row or null, with failures
        /// logged and turned into null.
        /// </summary>
        public async Task<RecordSetCacheModel> GetRecordSetByIdAsync(int id)
        {
            using var connection = new SqlConnection(_connectionStringRead );
            RecordSetCacheModel result = null;
            try
            {
                await connection.OpenAsync();

                string sql = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId 
                                FROM RecordSetCache 
                                WHERE Id = @Id";

                using var command = new SqlCommand(sql, connection);
              
                // The int id is sent as SQL int; an id with no row simply yields no read and a
                // null result.
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                using var reader = await command.ExecuteReaderAsync();

                if (await reader.ReadAsync())
                {
                    result = MapReaderToRecordSetCache(reader);
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetRecordSetByIdAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetRecordSetByIdAsync error: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Inserts a normal row with RefCount 0, LastFetch and LastAccess set to now, and
        /// ExpiresAt, Title and the other unlisted columns left to whatever the table supplies;
        /// returns the new identity. Unlike the read methods, a failure is rethrown after logging,
        /// so no id is returned for a failed insert.
        /// </summary>
        public async Task<int> CreateRecordSetAsync(
            string sourceUrl,
            string urlHash,
            string cachePath,
            string sourceType,
            int? updateFrequency)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                int newId = 0;

                await connection.OpenAsync();

                // Both statements run in one batch; SCOPE_IDENTITY gives the identity created by
                // this INSERT in the current scope, and ExecuteScalar returns that first column of
                // the first result.
                string sql = @"INSERT INTO RecordSetCache 
                                (SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, RefCount, SourceType, UpdateFrequency) 
                                VALUES 
                                (@SourceUrl, @UrlHash, @CachePath, @LastFetch, @LastAccess, 0, @SourceType, @UpdateFrequency);
                                SELECT SCOPE_IDENTITY();";

                using var command = new SqlCommand(sql, connection);

                command.Parameters.Add("@SourceUrl", SqlDbType.NVarChar, 2000).Value = sourceUrl;
                command.Parameters.Add("@UrlHash", SqlDbType.VarChar, 64).Value = urlHash;
                command.Parameters.Add("@CachePath", SqlDbType.NVarChar, 500).Value = cachePath;
                // Timestamps come from DateTime.Now, the local time of the machine running this
                // code, not from the database clock; UpdateLastDeviceAccessAsync is the one writer
                // that uses the server's UTC time instead.
                command.Parameters.Add("@LastFetch", SqlDbType.DateTime2).Value = DateTime.Now;
                command.Parameters.Add("@LastAccess", SqlDbType.DateTime2).Value = DateTime.Now;
                // A C# null must become DBNull.Value for the parameter to carry SQL NULL; the
                // object cast lets both sides of ?? share one type.
                command.Parameters.Add("@SourceType", SqlDbType.VarChar, 50).Value = sourceType ?? (object)DBNull.Value;
                command.Parameters.Add("@UpdateFrequency", SqlDbType.Int).Value = updateFrequency ?? (object)DBNull.Value;

                // SCOPE_IDENTITY returns a numeric value, which arrives here as a boxed decimal
                // rather than an int.
                object result = await command.ExecuteScalarAsync();

                // Convert.ToInt32 turns the boxed decimal, for example 42, into the int 42.
                newId = Convert.ToInt32(result);

                return newId;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in CreateRecordSetAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository CreateRecordSetAsync error: {ex.Message}");
                // Bare throw keeps the original exception and stack trace for the caller after
                // both log entries are written.
                throw;
            }
        }

        /// <summary>
        /// Stamps LastAccess with the current local time. LastAccess drives the order of
        /// GetActiveRecordSetsAsync and the thresholds in GetExpiredRecordSetsAsync and
        /// GetUnusedRecordSetsAsync, so touching a row keeps it out of those cleanup lists.
        /// </summary>
        public async Task UpdateLastAccessAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                string sql = @"UPDATE RecordSetCache 
                                SET LastAccess = @LastAccess 
                                WHERE Id = @Id";

                using var command = new SqlCommand(sql, connection);

                command.Parameters.Add("@LastAccess", SqlDbType.DateTime2).Value = DateTime.Now;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                // An id with no row updates nothing and raises no error; the affected-row count is
                // not checked.
                await command.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a caller awaiting this method sees success
                // either way.
                _logger.LogError(ex, "Error in UpdateLastAccessAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository UpdateLastAccessAsync error: {ex.Message}");
            }
        }

        /// <summary>
        /// Stamps LastFetch with the current local time. GetRecordSetsToUpdateAsync compares
        /// LastFetch plus UpdateFrequency minutes with now, so calling this after a refresh keeps
        /// the row off that list for another full interval.
        /// </summary>
        public async Task UpdateLastFetchAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                string sql = @"UPDATE RecordSetCache 
                                SET LastFetch = @LastFetch 
                                WHERE Id = @Id";

                using var command = new SqlCommand(sql, connection);
              
                command.Parameters.Add("@LastFetch", SqlDbType.DateTime2).Value = DateTime.Now;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                await command.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UpdateLastFetchAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository UpdateLastFetchAsync error: {ex.Message}");
            }
        }

        /// <summary>
        /// Replaces only the CachePath of the row; other columns, including LastFetch, stay as they
        /// are.
        /// </summary>
        public async Task UpdateCachePathAsync(int id, string cachePath)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                string sql = @"UPDATE RecordSetCache 
                                SET CachePath = @CachePath 
                                WHERE Id = @Id";

                using var command = new SqlCommand(sql, connection);

                // Sent as NVarChar(500), the same type used for CachePath by both insert methods.
                command.Parameters.Add("@CachePath", SqlDbType.NVarChar, 500).Value = cachePath;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                await command.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UpdateCachePathAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository UpdateCachePathAsync error: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes the row whatever its RefCount, IsActive or featured state; no reference check
        /// happens here, so callers decide when a row may go.
        /// </summary>
        public async Task DeleteRecordSetAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();


                // An unknown id deletes nothing and is not reported.
                string sql = "DELETE FROM RecordSetCache WHERE Id = @Id";

                using var command = new SqlCommand(sql, connection);

                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                await command.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in DeleteRecordSetAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository DeleteRecordSetAsync error: {ex.Message}");
            }
        }

        /// <summary>
        /// Adds one to RefCount inside a single UPDATE, so the new value is computed by the
        /// database from the stored one rather than read and written back by this code.
        /// </summary>
        public async Task IncrementRefCountAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                // A temporary row holding -1 becomes 0 after one increment (-1 + 1 = 0), which
                // turns it into an ordinary row that GetActiveRecordSetsAsync returns and
                // GetTemporaryRecordSetsAsync no longer does.
                string sql = @"UPDATE RecordSetCache 
                                SET RefCount = RefCount + 1 
                                WHERE Id = @Id";

                using var command = new SqlCommand(sql, connection);

                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                await command.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncrementRefCountAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository IncrementRefCountAsync error: {ex.Message}");
            }
        }

        /// <summary>
        /// Lowers RefCount by one but never below zero, computed inside the UPDATE from the stored
        /// value.
        /// </summary>
        public async Task DecrementRefCountAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();


                // Traced: 2 becomes 1, 1 becomes 0, 0 stays 0, and -1 also becomes 0 because -1 >
                // 0 is false, so decrementing a temporary row clears its marker.
                string sql = @"UPDATE RecordSetCache 
                                SET RefCount = CASE 
                                    WHEN RefCount > 0 THEN RefCount - 1 
                                    ELSE 0 
                                END 
                                WHERE Id = @Id";

                using var command = new SqlCommand(sql, connection);

                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                await command.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in DecrementRefCountAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository DecrementRefCountAsync error: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns active rows, newest access first. Inactive rows and temporary rows (RefCount
        /// -1) are left out.
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetActiveRecordSetsAsync()
        {
            using var connection = new SqlConnection(_connectionStringRead);
            // Created before the try so a failure returns an empty list, never null; a caller
            // cannot tell "no active rows" from an error.
            var result = new List<RecordSetCacheModel>();
            try
            {
                await connection.OpenAsync();

                // IsActive = 1 also drops rows whose IsActive is NULL, even though the mapper
                // would report such a row as active through its default of true.
                string sql = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId 
                                FROM RecordSetCache 
                                WHERE IsActive = 1 
                                AND RefCount <> -1
                                ORDER BY LastAccess DESC";

                using var command = new SqlCommand(sql, connection);

                using var reader = await command.ExecuteReaderAsync();

                // Rows are mapped one by one into result; if mapping a row throws, the catch
                // leaves the rows already added in the list, so the caller gets a partial list.
                while (await reader.ReadAsync())
                {
                    result.Add(MapReaderToRecordSetCache(reader));
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetActiveRecordSetsAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetActiveRecordSetsAsync error: {ex.Message}");
            }
            return result;
        }
        /// <summary>
        /// Lists rows due for cleanup. A row with an ExpiresAt qualifies once that moment has
        /// passed, whatever its LastAccess; a row without one qualifies when LastAccess is older
        /// than daysThreshold days. Temporary rows, which get ExpiresAt set 24 hours after
        /// creation, appear here after a day.
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetExpiredRecordSetsAsync(int daysThreshold)
        {
            using var connection = new SqlConnection(_connectionStringRead );
            var result = new List<RecordSetCacheModel>();
            try
            {
                await connection.OpenAsync();

                // Example: with daysThreshold 30, the cutoff is now minus 30 days, so a row
                // without ExpiresAt last accessed 31 days ago is listed and one accessed 29 days
                // ago is not. A negative value puts the cutoff in the future, so every row without
                // ExpiresAt qualifies.
                var thresholdDate = DateTime.Now.AddDays(-daysThreshold);

                // A row with ExpiresAt set to tomorrow is skipped even if it was last accessed a
                // year ago, because the LastAccess test applies only when ExpiresAt is NULL.
                // IsActive and RefCount are not checked.
                string sql = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId 
                                FROM RecordSetCache 
                                WHERE (ExpiresAt IS NOT NULL AND ExpiresAt < @Now) 
                                   OR (ExpiresAt IS NULL AND LastAccess < @Threshold)
                                ORDER BY LastAccess";

                using var command = new SqlCommand(sql, connection);

                // @Now comes from its own DateTime.Now call, taken a moment after the threshold
                // was computed.
                command.Parameters.Add("@Now", SqlDbType.DateTime2).Value = DateTime.Now;
                command.Parameters.Add("@Threshold", SqlDbType.DateTime2).Value = thresholdDate;

                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    result.Add(MapReaderToRecordSetCache(reader));
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetExpiredRecordSetsAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetExpiredRecordSetsAsync error: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// The caller supplies an absolute cutoff instead of a day count; a row qualifies only with
        /// LastAccess before it and RefCount exactly 0.
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetUnusedRecordSetsAsync(DateTime lastAccessThreshold)
        {
            using var connection = new SqlConnection(_connectionStringRead );
            var result = new List<RecordSetCacheModel>();
            try
            {
                await connection.OpenAsync();

                // RefCount = 0 excludes both referenced rows (1 or more) and temporary rows (-1);
                // IsActive and ExpiresAt are ignored, and the oldest access comes first.
                string sql = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId 
                                FROM RecordSetCache 
                                WHERE LastAccess < @Threshold AND RefCount = 0
                                ORDER BY LastAccess";

                using var command = new SqlCommand(sql, connection);

                // Compared as DateTime2 against LastAccess values that the other methods wrote in
                // local time, so the cutoff should be given in local time as well.
                command.Parameters.Add("@Threshold", SqlDbType.DateTime2).Value = lastAccessThreshold;

                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    result.Add(MapReaderToRecordSetCache(reader));
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetUnusedRecordSetsAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetUnusedRecordSetsAsync error: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Lists rows whose refresh interval has elapsed; rows with a NULL UpdateFrequency never
        /// appear, and IsActive and RefCount are not filtered.
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetRecordSetsToUpdateAsync()
        {
            using var connection = new SqlConnection(_connectionStringRead);
            var result = new List<RecordSetCacheModel>();
            try
            {
                await connection.OpenAsync();

                // UpdateFrequency counts minutes: with LastFetch at 10:00 and a frequency of 60,
                // the row is due after 11:00, so a query run at 11:05 returns it; ordering by
                // LastFetch puts the longest-unfetched rows first.
                string sql = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId 
                                FROM RecordSetCache 
                                WHERE UpdateFrequency IS NOT NULL 
                                  AND DATEADD(MINUTE, UpdateFrequency, LastFetch) < @Now
                                ORDER BY LastFetch";

                using var command = new SqlCommand(sql, connection);

                // Local time, matching the DateTime.Now values written to LastFetch by the inserts
                // and UpdateLastFetchAsync.
                command.Parameters.Add("@Now", SqlDbType.DateTime2).Value = DateTime.Now;

                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    result.Add(MapReaderToRecordSetCache(reader));
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetRecordSetsToUpdateAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetRecordSetsToUpdateAsync error: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Sets or clears the row's ExpiresAt. Passing null stores NULL, after which
        /// GetExpiredRecordSetsAsync judges the row by its LastAccess age instead of a fixed
        /// moment.
        /// </summary>
        public async Task SetExpirationDateAsync(int id, DateTime? expiresAt)
        {
            using var connection = new SqlConnection(_connectionString );
            try
            {
                await connection.OpenAsync();

                string sql = @"UPDATE RecordSetCache 
                                SET ExpiresAt = @ExpiresAt 
                                WHERE Id = @Id";

                using var command = new SqlCommand(sql, connection);

                // The nullable DateTime maps to DBNull when it has no value, so a null clears the
                // column instead of leaving it as it was.
                command.Parameters.Add("@ExpiresAt", SqlDbType.DateTime2).Value = expiresAt ?? (object)DBNull.Value;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                await command.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in SetExpirationDateAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository SetExpirationDateAsync error: {ex.Message}");
            }
        }

        #region Méthodes pour les RecordSets temporaires

        /// <summary>
        /// Inserts a temporary row: same columns as CreateRecordSetAsync plus an expiry, with
        /// RefCount set to the -1 marker. Returns the new identity and rethrows on failure after
        /// logging.
        /// </summary>
        public async Task<int> CreateTemporaryRecordSetAsync(
            string sourceUrl,
            string urlHash,
            string cachePath,
            string sourceType,
            int? updateFrequency)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                int newId = 0;

                await connection.OpenAsync();

                // The literal -1 is what GetTemporaryRecordSetsAsync selects and
                // GetActiveRecordSetsAsync excludes; any later increment, decrement or
                // UpdateRefCountAsync call on the row overwrites it.
                string sql = @"INSERT INTO RecordSetCache 
                                (SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, RefCount, ExpiresAt, SourceType, UpdateFrequency) 
                                VALUES 
                                (@SourceUrl, @UrlHash, @CachePath, @LastFetch, @LastAccess, -1, @ExpiresAt, @SourceType, @UpdateFrequency);
                                SELECT SCOPE_IDENTITY();";

                using var command = new SqlCommand(sql, connection);

                command.Parameters.Add("@SourceUrl", SqlDbType.NVarChar, 2000).Value = sourceUrl;
                command.Parameters.Add("@UrlHash", SqlDbType.VarChar, 64).Value = urlHash;
                command.Parameters.Add("@CachePath", SqlDbType.NVarChar, 500).Value = cachePath;
                command.Parameters.Add("@LastFetch", SqlDbType.DateTime2).Value = DateTime.Now;
                command.Parameters.Add("@LastAccess", SqlDbType.DateTime2).Value = DateTime.Now;
                // Expiry is 24 hours after the local creation time, so GetExpiredRecordSetsAsync,
                // which compares ExpiresAt with its own local now, starts listing the row a day
                // later.
                command.Parameters.Add("@ExpiresAt", SqlDbType.DateTime2).Value = DateTime.Now.AddHours(24);
                command.Parameters.Add("@SourceType", SqlDbType.VarChar, 50).Value = sourceType ?? (object)DBNull.Value;
                command.Parameters.Add("@UpdateFrequency", SqlDbType.Int).Value = updateFrequency ?? (object)DBNull.Value;

                object result = await command.ExecuteScalarAsync();

                newId = Convert.ToInt32(result);

                return newId;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in CreateTemporaryRecordSetAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository CreateTemporaryRecordSetAsync error: {ex.Message}");
                // Rethrown as in the normal insert, so a failed temporary insert never returns an
                // id.
                throw;
            }
        }

        /// <summary>
        /// Returns every row still holding the -1 marker, newest access first, whatever its
        /// IsActive flag or expiry; an empty list means either none exist or the query failed.
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetTemporaryRecordSetsAsync()
        {
            using var connection = new SqlConnection(_connectionStringRead);
            var result = new List<RecordSetCacheModel>();
            try
            {
                await connection.OpenAsync();

                // RefCount = -1 is the only filter, so expired temporary rows stay in this list
                // until something deletes them or changes their RefCount.
                string sql = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId 
                                FROM RecordSetCache 
                                WHERE RefCount = -1
                                ORDER BY LastAccess DESC";

                using var command = new SqlCommand(sql, connection);

                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    result.Add(MapReaderToRecordSetCache(reader));
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetTemporaryRecordSetsAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetTemporaryRecordSetsAsync error: {ex.Message}");
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Met à jour le compteur de références (méthode unifiée)
        /// </summary>
        public async Task UpdateRefCountAsync(int id, int refCount)
        {
            // Writes the caller's value directly, with no clamping like that in
            // DecrementRefCountAsync; passing -1 makes the row temporary for
            // GetTemporaryRecordSetsAsync and hides it from GetActiveRecordSetsAsync.
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                // The new value replaces the stored one outright instead of being derived from it
                // in SQL, as the increment and decrement methods do.
                string sql = @"UPDATE RecordSetCache 
                                SET RefCount = @RefCount 
                                WHERE Id = @Id";

                using var command = new SqlCommand(sql, connection);

                // An id with no row changes nothing; the affected-row count is not read, and
                // failures are only logged.
                command.Parameters.Add("@RefCount", SqlDbType.Int).Value = refCount;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                await command.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UpdateRefCountAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository UpdateRefCountAsync error: {ex.Message}");
            }
        }

        /// <summary>
        /// Récupère un RecordSet par son URL
        /// </summary>
        public async Task<RecordSetCacheModel> GetByUrlAsync(string sourceUrl)
        {
            // Exact match on the full SourceUrl text; returns the first matching row, or null when
            // nothing matches or the query fails.
            using var connection = new SqlConnection(_connectionStringRead);
            RecordSetCacheModel result = null;
            try
            {
                await connection.OpenAsync();

                // There is no ORDER BY, so if several rows shared a SourceUrl, which one is read
                // first is not fixed by this query.
                string sql = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId 
                                FROM RecordSetCache 
                                WHERE SourceUrl = @SourceUrl";

                using var command = new SqlCommand(sql, connection);

                command.Parameters.Add("@SourceUrl", SqlDbType.NVarChar, 2000).Value = sourceUrl;

                using var reader = await command.ExecuteReaderAsync();

                // Only the first row read is mapped, as in the hash and id lookups.
                if (await reader.ReadAsync())
                {
                    result = MapReaderToRecordSetCache(reader);
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetByUrlAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetByUrlAsync error: {ex.Message}");
            }
            return result;
        }


        /// <summary>
        /// Sets or clears the row's Title; returns true only when a row with that id was changed,
        /// false for an unknown id or any failure, which is logged.
        /// </summary>
        public async Task<bool> UpdateRecordSetTitleAsync(int recordSetId, string title)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                string sql = @"UPDATE RecordSetCache 
                                SET Title = @Title 
                                WHERE Id = @Id";

                using var command = new SqlCommand(sql, connection);

                // A null title stores SQL NULL, which GetByMediaRootIdAsync then sorts ahead of
                // all named rows.
                command.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = title ?? (object)DBNull.Value;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = recordSetId;

                int rowsAffected = await command.ExecuteNonQueryAsync();

                // ExecuteNonQueryAsync reports the number of rows the UPDATE touched; 0 means the
                // id matched nothing.
                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating RecordSet title: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"UpdateRecordSetTitleAsync error: {ex.Message}");
                // Failures are turned into false instead of rethrown, the same result as an
                // unknown id.
                return false;
            }
        }

        /// <summary>
        /// Makes the row a private, active RecordSet of one MediaRoot, with its title and creator.
        /// Returns true only if a row with that id was updated; false for an unknown id or a
        /// failure, which is logged.
        /// </summary>
        public async Task<bool> UpdatePrivateRecordSetAsync(int recordSetId, string title, int mediaRootId, string mediaRootPath, int creatorUserId)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                // IsActive is forced to 1, so a deactivated row becomes active again;
                // DeactivatedDate, DeactivationReason and ScheduledDeletionDate are not cleared.
                // After this call GetFeaturedAsync skips the row, since it requires IsPrivate = 0,
                // while GetByMediaRootIdAsync returns it for that MediaRootId.
                string sql = @"UPDATE RecordSetCache 
                                SET Title = @Title, IsPrivate = 1, MediaRootId = @MediaRootId, 
                                MediaRootPath = @MediaRootPath, CreatorUserId = @CreatorUserId, IsActive = 1 
                                WHERE Id = @Id";

                using var command = new SqlCommand(sql, connection);

                command.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = title ?? (object)DBNull.Value;
                command.Parameters.Add("@MediaRootId", SqlDbType.Int).Value = mediaRootId;
                command.Parameters.Add("@MediaRootPath", SqlDbType.NVarChar, 500).Value = mediaRootPath ?? (object)DBNull.Value;
                command.Parameters.Add("@CreatorUserId", SqlDbType.Int).Value = creatorUserId;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = recordSetId;

                // True only when at least one row was touched.
                return await command.ExecuteNonQueryAsync() > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UpdatePrivateRecordSetAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository UpdatePrivateRecordSetAsync error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Writes the featured state of a row. Returns true only if a row with that id was
        /// updated; false for an unknown id or a failure, which is logged.
        /// </summary>
        public async Task<bool> UpdateFeaturedAsync(int recordSetId, bool isFeatured, int? featuredOrder, DateTime? featuredDate, int? featuredByUserId)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                // All four featured columns are overwritten on every call, so unfeaturing with
                // null order, date and user clears them rather than keeping the old values.
                string sql = @"UPDATE RecordSetCache 
                                SET IsFeatured = @IsFeatured, FeaturedOrder = @FeaturedOrder, 
                                FeaturedDate = @FeaturedDate, FeaturedByUserId = @FeaturedByUserId 
                                WHERE Id = @Id";

                using var command = new SqlCommand(sql, connection);

                command.Parameters.Add("@IsFeatured", SqlDbType.Bit).Value = isFeatured;
                command.Parameters.Add("@FeaturedOrder", SqlDbType.Int).Value = featuredOrder ?? (object)DBNull.Value;
                command.Parameters.Add("@FeaturedDate", SqlDbType.DateTime2).Value = featuredDate ?? (object)DBNull.Value;
                command.Parameters.Add("@FeaturedByUserId", SqlDbType.Int).Value = featuredByUserId ?? (object)DBNull.Value;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = recordSetId;

                return await command.ExecuteNonQueryAsync() > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UpdateFeaturedAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository UpdateFeaturedAsync error: {ex.Message}");
                return false;
            }
        }


        /// <summary>
        /// Stamps LastDeviceAccess from the database server's clock in UTC, unlike every other
        /// timestamp in this class, which is written from this process's local DateTime.Now;
        /// comparing it with LastAccess or LastFetch needs the time-zone offset.
        /// </summary>
        public async Task UpdateLastDeviceAccessAsync(int recordSetId)
        {
            using var connection = new SqlConnection(_connectionString );
            try
            {
                await connection.OpenAsync();

                // GETUTCDATE is evaluated by SQL Server, so no time parameter is sent.
                string sql = @"UPDATE RecordSetCache 
                               SET LastDeviceAccess = GETUTCDATE() 
                               WHERE Id = @Id";

                using var command = new SqlCommand(sql, connection);

                command.Parameters.Add("@Id", SqlDbType.Int).Value = recordSetId;

                await command.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UpdateLastDeviceAccessAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository UpdateLastDeviceAccessAsync error: {ex.Message}");
            }
        }

       
        /// <summary>
        /// Returns public, active, featured rows; an empty list covers both "none featured" and a
        /// failed query.
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetFeaturedAsync()
        {
            using var connection = new SqlConnection(_connectionStringRead);
            var result = new List<RecordSetCacheModel>();
            try
            {
                await connection.OpenAsync();

                // In SQL Server, NULLs sort lowest in ascending order, so rows featured without a
                // FeaturedOrder come before order 1; rows sharing an order are listed most
                // recently featured first.
                string sql = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId 
                                FROM RecordSetCache 
                                WHERE IsPrivate = 0 
                                AND IsActive = 1 
                                AND IsFeatured = 1
                                ORDER BY FeaturedOrder, FeaturedDate DESC";

                using var command = new SqlCommand(sql, connection);

                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    result.Add(MapReaderToRecordSetCache(reader));
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetFeaturedAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetFeaturedAsync error: {ex.Message}");
            }
            return result;
        }

      
        /// <summary>
        /// Lists the active rows attached to one MediaRootId, private or not, sorted by Title with
        /// NULL titles first.
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetByMediaRootIdAsync(int mediaRootId)
        {
            using var connection = new SqlConnection(_connectionStringRead);
            var result = new List<RecordSetCacheModel>();
            try
            {
                await connection.OpenAsync();

                // Inactive rows of the media root are left out; there is no filter on RefCount, so
                // temporary rows attached to it are included.
                string sql = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId 
                                FROM RecordSetCache 
                                WHERE MediaRootId = @MediaRootId 
                                AND IsActive = 1
                                ORDER BY Title";

                using var command = new SqlCommand(sql, connection);

                command.Parameters.Add("@MediaRootId", SqlDbType.Int).Value = mediaRootId;

                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    result.Add(MapReaderToRecordSetCache(reader));
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetByMediaRootIdAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetByMediaRootIdAsync error: {ex.Message}");
            }
            return result;
        }

        #region Méthodes utilitaires pour éviter les erreurs quand colonnes manquantes

       
        /// <summary>
        /// Returns the column's bit value, or defaultValue when the column is NULL or absent from
        /// the result set. Other exceptions, such as InvalidCastException for a non-bit column,
        /// propagate to the calling method's catch.
        /// </summary>
        private bool GetSafeBoolean(SqlDataReader reader, string columnName, bool defaultValue = false)
        {
            try
            {
                // GetOrdinal throws IndexOutOfRangeException when the result set has no column
                // with that name, which the catch below turns into defaultValue.
                int ordinal = reader.GetOrdinal(columnName);
                return !reader.IsDBNull(ordinal) ? reader.GetBoolean(ordinal) : defaultValue;
            }
            catch (IndexOutOfRangeException)
            {
                // Every SELECT in this class names all 24 columns, so this branch is taken only
                // for a query that leaves some of them out.
                return defaultValue; 
            }
        }

        /// <summary>
        /// Returns the int column's value, or null when it is NULL or absent. GetInt32 needs a SQL
        /// int column; another integer type throws InvalidCastException, which is not caught here.
        /// </summary>
        private int? GetSafeNullableInt(SqlDataReader reader, string columnName)
        {
            try
            {
                int ordinal = reader.GetOrdinal(columnName);
                // Checking IsDBNull first matters: GetInt32 on a NULL value throws instead of
                // returning null.
                return reader.IsDBNull(ordinal) ? null : reader.GetInt32(ordinal);
            }
            catch (IndexOutOfRangeException)
            {
                return null; 
            }
        }

        /// <summary>
        /// Returns the text of the column, or null when it is NULL or absent; an empty string is
        /// returned as an empty string, not as null.
        /// </summary>
        private string GetSafeNullableString(SqlDataReader reader, string columnName)
        {
            try
            {
                int ordinal = reader.GetOrdinal(columnName);
                return !reader.IsDBNull(ordinal) ? reader.GetString(ordinal) : null;
            }
            catch (IndexOutOfRangeException)
            {
                return null; 
            }
        }

        /// <summary>
        /// Returns the column's date and time, or null when it is NULL or absent; the value comes
        /// back without time-zone information, so callers must know whether it was written as local
        /// time or UTC.
        /// </summary>
        private DateTime? GetSafeNullableDateTime(SqlDataReader reader, string columnName)
        {
            try
            {
                int ordinal = reader.GetOrdinal(columnName);
                // IsDBNull is tested before GetDateTime, which would throw on a NULL value.
                return reader.IsDBNull(ordinal) ? null : reader.GetDateTime(ordinal);
            }
            catch (IndexOutOfRangeException)
            {
                return null; 
            }
        }

        /// <summary>
        /// Builds one model from the reader's current row. Any exception here reaches the caller's
        /// catch, where single-row lookups return null and list methods keep the rows mapped so
        /// far.
        /// </summary>
        private RecordSetCacheModel MapReaderToRecordSetCache(SqlDataReader reader)
        {
            // Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess and RefCount are read
            // strictly: a NULL value or a missing column throws. The remaining fields use the
            // helpers, so NULL or absence yields null, false for IsPrivate and IsFeatured, and
            // true for IsActive.
            return new RecordSetCacheModel
            {
                Id = reader.GetInt32(reader.GetOrdinal("Id")),
                SourceUrl = reader.GetString(reader.GetOrdinal("SourceUrl")),
                UrlHash = reader.GetString(reader.GetOrdinal("UrlHash")),
                CachePath = reader.GetString(reader.GetOrdinal("CachePath")),
                LastFetch = reader.GetDateTime(reader.GetOrdinal("LastFetch")),
                LastAccess = reader.GetDateTime(reader.GetOrdinal("LastAccess")),
                RefCount = reader.GetInt32(reader.GetOrdinal("RefCount")),

                // Colonnes existantes
                ExpiresAt = GetSafeNullableDateTime(reader, "ExpiresAt"),
                SourceType = GetSafeNullableString(reader, "SourceType"),
                UpdateFrequency = GetSafeNullableInt(reader, "UpdateFrequency"),
                Title = GetSafeNullableString(reader, "Title"),

                IsPrivate = GetSafeBoolean(reader, "IsPrivate", false),
                MediaRootId = GetSafeNullableInt(reader, "MediaRootId"),
                MediaRootPath = GetSafeNullableString(reader, "MediaRootPath"),
                CreatorUserId = GetSafeNullableInt(reader, "CreatorUserId"),
                IsActive = GetSafeBoolean(reader, "IsActive", true),
                LastDeviceAccess = GetSafeNullableDateTime(reader, "LastDeviceAccess"),
                DeactivatedDate = GetSafeNullableDateTime(reader, "DeactivatedDate"),
                DeactivationReason = GetSafeNullableString(reader, "DeactivationReason"),
                ScheduledDeletionDate = GetSafeNullableDateTime(reader, "ScheduledDeletionDate"),
                IsFeatured = GetSafeBoolean(reader, "IsFeatured", false),
                FeaturedOrder = GetSafeNullableInt(reader, "FeaturedOrder"),
                FeaturedDate = GetSafeNullableDateTime(reader, "FeaturedDate"),
                FeaturedByUserId = GetSafeNullableInt(reader, "FeaturedByUserId")
            };
        }

        #endregion
    }
}
