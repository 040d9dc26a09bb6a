/*
 * Stores and queries rows of the RecordSetCache SQL Server table, where each row describes a
 * cached copy of a source URL: its hash, cache path, fetch and access times, a reference count, an
 * optional expiry and refresh interval, and a title. Each public method opens its own
 * SqlConnection, runs one parameterized statement and disposes the connection on return, so calls
 * share nothing but the two connection strings and the logger. All row reads go through
 * MapReaderToRecordSetCache. A RefCount of -1 marks a temporary entry with a 24-hour expiry, which
 * the ref-count, unused and temporary queries treat differently. Most methods log and swallow
 * failures; the two insert methods rethrow.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System.Data;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using BraraLinCommonFiles.Datas.Databases.Recordset.Interfaces;
using BraraLinCommonFiles.Models.Recordset;

namespace BraraLinCommonFiles.Datas.Databases.Recordset.Implementations
{
    /// <summary>
    /// Holds only readonly fields set in the constructor; every method creates and disposes its own
    /// connection, command and reader, so calls never share ADO.NET objects.
    /// </summary>
    public class RecordsetCacheRepository : IRecordsetCacheRepository
    {
        /// <summary>
        /// Connection string used by the insert, update and delete methods.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Connection string used by the select methods; the constructor assigns it the same value
        /// as _connectionString, so reads and writes reach the same database.
        /// </summary>
        private readonly string _connectionStringRead;
        private readonly ILogger<RecordsetCacheRepository> _logger;
        /// <summary>
        /// Prefix placed before every message passed to AjouteDebugSQLAsync.
        /// </summary>
        private const string fromWho = "RecordsetCacheRepository";

        /// <summary>
        /// Throws ArgumentNullException when the configuration's ConnectionString or the logger is
        /// null, so no method ever builds a SqlConnection from a null string; a null
        /// braraLinConfiguration itself raises NullReferenceException on the property access
        /// instead.
        /// </summary>
        public RecordsetCacheRepository(IBraraLinConfiguration braraLinConfiguration, ILogger<RecordsetCacheRepository> logger)
        {
            _connectionString = braraLinConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(braraLinConfiguration.ConnectionString));
            _connectionStringRead = _connectionString;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Writes the message at error level prefixed with fromWho, giving
        /// "RecordsetCacheRepository:" followed by the text; each catch block calls it after its
        /// own structured LogError, so one failure yields two error entries.
        /// </summary>
        private async Task AjouteDebugSQLAsync(string message)
        {
            // Logging is already done via _logger
            _logger.LogError($"{fromWho}:{message}");
        }

        /// <summary>
        /// Returns the entry whose UrlHash matches, or null both when no row matches and when any
        /// database error occurs, so the result alone does not tell the two apart.
        /// </summary>
        public async Task<RecordSetCacheModel?> GetRecordSetByUrlHashAsync(string urlHash)
        {
            using var connection = new SqlConnection(_connectionStringRead);
            RecordSetCacheModel? recordSet = null;

            try
            {
                await connection.OpenAsync();

                const string selectQuery = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title 
                                FROM RecordSetCache 
                                WHERE UrlHash = @UrlHash";

                using var command = new SqlCommand(selectQuery, connection);
                // Declared explicitly as varchar(64) instead of letting SqlClient infer nvarchar
                // from the .NET string.
                command.Parameters.Add("@UrlHash", SqlDbType.VarChar, 64).Value = urlHash;

                // Declared after the command and connection, so at method end the reader is
                // disposed first, then the command, then the connection.
                using var reader = await command.ExecuteReaderAsync();
                // Only the first row is mapped; if several rows share the hash, the rest are
                // ignored.
                if (await reader.ReadAsync())
                {
                    recordSet = MapReaderToRecordSetCache(reader);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetRecordSetByUrlHashAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetRecordSetByUrlHashAsync error: {ex.Message}");
            }

            return recordSet;
        }

        /// <summary>
        /// Same lookup as GetRecordSetByUrlHashAsync but keyed on Id; an unknown id and a database
        /// error both yield null.
        /// </summary>
        public async Task<RecordSetCacheModel?> GetRecordSetByIdAsync(int id)
        {
            using var connection = new SqlConnection(_connectionStringRead);
            RecordSetCacheModel? recordSet = null;

            try
            {
                await connection.OpenAsync();

                const string selectQuery = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title 
                                FROM RecordSetCache 
                                WHERE Id = @Id";

                using var command = new SqlCommand(selectQuery, connection);
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                using var reader = await command.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    recordSet = MapReaderToRecordSetCache(reader);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetRecordSetByIdAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetRecordSetByIdAsync error: {ex.Message}");
            }

            return recordSet;
        }

        /// <summary>
        /// Inserts a permanent entry and returns its generated Id. LastFetch and LastAccess both
        /// get the local time of the call, RefCount starts at 0, and ExpiresAt is not in the column
        /// list so this insert does not set it. Failures are logged and then rethrown, so the
        /// caller sees the exception rather than an Id of 0.
        /// </summary>
        public async Task<int> CreateRecordSetAsync(string sourceUrl, string urlHash, string cachePath, string? sourceType, int? updateFrequency)
        {
            using var connection = new SqlConnection(_connectionString);
            int newId = 0;

            try
            {
                await connection.OpenAsync();

                // The batch runs the INSERT and then SELECT SCOPE_IDENTITY() in the same command,
                // so the value returned is the identity produced by this insert in this scope, not
                // one from a concurrent insert or a trigger.
                const string insertQuery = @"INSERT INTO RecordSetCache 
                                (SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, RefCount, SourceType, UpdateFrequency) 
                                VALUES 
                                (@SourceUrl, @UrlHash, @CachePath, @LastFetch, @LastAccess, 0, @SourceType, @UpdateFrequency);
                                SELECT SCOPE_IDENTITY();";

                using var command = new SqlCommand(insertQuery, connection);
                command.Parameters.Add("@SourceUrl", SqlDbType.NVarChar, 2000).Value = sourceUrl;
                command.Parameters.Add("@UrlHash", SqlDbType.VarChar, 64).Value = urlHash;
                command.Parameters.Add("@CachePath", SqlDbType.NVarChar, 500).Value = cachePath;
                // DateTime.Now is read separately for each parameter, so LastFetch and LastAccess
                // can differ by a few ticks; every timestamp in this class is local time, matching
                // the @Now values the queries compare against.
                command.Parameters.Add("@LastFetch", SqlDbType.DateTime2).Value = DateTime.Now;
                command.Parameters.Add("@LastAccess", SqlDbType.DateTime2).Value = DateTime.Now;
                // A null sourceType or updateFrequency is sent as DBNull so the column stores
                // NULL; the casts to object are needed because both operands of ?? must share a
                // type.
                command.Parameters.Add("@SourceType", SqlDbType.VarChar, 50).Value = sourceType ?? (object)DBNull.Value;
                command.Parameters.Add("@UpdateFrequency", SqlDbType.Int).Value = (object?)updateFrequency ?? DBNull.Value;

                // SCOPE_IDENTITY() yields a numeric value that arrives as a decimal, hence
                // Convert.ToInt32 rather than a cast; a result of 42m becomes 42.
                var result = await command.ExecuteScalarAsync();
                newId = Convert.ToInt32(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in CreateRecordSetAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository CreateRecordSetAsync error: {ex.Message}");
                throw;
            }

            return newId;
        }

        /// <summary>
        /// Stamps LastAccess with the current local time. An unknown id updates no row and raises
        /// nothing, and database errors are logged and swallowed, so the caller gets no signal
        /// either way. This timestamp orders the list queries and drives the age tests in
        /// GetExpiredRecordSetsAsync and GetUnusedRecordSetsAsync.
        /// </summary>
        public async Task UpdateLastAccessAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                const string updateQuery = @"UPDATE RecordSetCache 
                                SET LastAccess = @LastAccess 
                                WHERE Id = @Id";

                using var command = new SqlCommand(updateQuery, connection);
                command.Parameters.Add("@LastAccess", SqlDbType.DateTime2).Value = DateTime.Now;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                await command.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UpdateLastAccessAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository UpdateLastAccessAsync error: {ex.Message}");
            }
        }

        /// <summary>
        /// Stamps LastFetch with the current local time, restarting the interval
        /// GetRecordSetsToUpdateAsync measures; with UpdateFrequency 30, a call at 10:00 keeps the
        /// entry out of that list until after 10:30. Errors are logged and swallowed.
        /// </summary>
        public async Task UpdateLastFetchAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                const string updateQuery = @"UPDATE RecordSetCache 
                                SET LastFetch = @LastFetch 
                                WHERE Id = @Id";

                using var command = new SqlCommand(updateQuery, connection);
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
        /// Replaces the stored cache path of one entry; unknown ids and database errors pass
        /// silently apart from the log entries.
        /// </summary>
        public async Task UpdateCachePathAsync(int id, string cachePath)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                const string updateQuery = @"UPDATE RecordSetCache 
                                SET CachePath = @CachePath 
                                WHERE Id = @Id";

                using var command = new SqlCommand(updateQuery, connection);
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
        /// Removes the row whatever its RefCount; no file at CachePath is touched here, and
        /// failures are only logged.
        /// </summary>
        public async Task DeleteRecordSetAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                const string deleteQuery = @"DELETE FROM RecordSetCache WHERE Id = @Id";

                using var command = new SqlCommand(deleteQuery, connection);
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                await command.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in DeleteRecordSetAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository DeleteRecordSetAsync error: {ex.Message}");
            }
        }

        public async Task IncrementRefCountAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                // The increment happens inside one UPDATE, so concurrent callers do not lose
                // counts as a read-then-write would. On a temporary entry it turns -1 into 0,
                // after which the row no longer matches GetTemporaryRecordSetsAsync but can match
                // GetUnusedRecordSetsAsync.
                const string updateQuery = @"UPDATE RecordSetCache 
                                SET RefCount = RefCount + 1 
                                WHERE Id = @Id";

                using var command = new SqlCommand(updateQuery, connection);
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                await command.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncrementRefCountAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository IncrementRefCountAsync error: {ex.Message}");
            }
        }

        public async Task DecrementRefCountAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                // The CASE keeps the count from going below zero: 3 becomes 2, 1 becomes 0 and 0
                // stays 0. Any value at or below zero, including the -1 of a temporary entry, is
                // set to 0, so decrementing a temporary entry also removes its temporary marker.
                const string updateQuery = @"UPDATE RecordSetCache 
                                SET RefCount = CASE 
                                    WHEN RefCount > 0 THEN RefCount - 1 
                                    ELSE 0 
                                END 
                                WHERE Id = @Id";

                using var command = new SqlCommand(updateQuery, connection);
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
        /// Returns every row in the table with no filter, most recently accessed first. If an error
        /// occurs partway, the list holds the rows mapped before the failure, possibly none; null
        /// is never returned even though the return type allows it.
        /// </summary>
        public async Task<List<RecordSetCacheModel>?> GetActiveRecordSetsAsync()
        {
            using var connection = new SqlConnection(_connectionStringRead);
            var recordSets = new List<RecordSetCacheModel>();

            try
            {
                await connection.OpenAsync();

                const string selectQuery = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title 
                                FROM RecordSetCache 
                                ORDER BY LastAccess DESC";

                using var command = new SqlCommand(selectQuery, connection);
                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    recordSets.Add(MapReaderToRecordSetCache(reader));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetActiveRecordSetsAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetActiveRecordSetsAsync error: {ex.Message}");
            }

            return recordSets;
        }

        /// <summary>
        /// Returns rows whose ExpiresAt is earlier than now, plus rows with no ExpiresAt whose
        /// LastAccess is older than daysThreshold days. With daysThreshold 30, a row without
        /// ExpiresAt last accessed 31 days ago is included and one accessed 29 days ago is not.
        /// RefCount plays no part, so referenced and temporary entries are both included.
        /// </summary>
        public async Task<List<RecordSetCacheModel>?> GetExpiredRecordSetsAsync(int daysThreshold)
        {
            using var connection = new SqlConnection(_connectionStringRead);
            var recordSets = new List<RecordSetCacheModel>();

            try
            {
                await connection.OpenAsync();

                // Computed once before the query; a zero threshold means any access before now,
                // and a negative value moves the cutoff into the future, so every row without
                // ExpiresAt whose LastAccess precedes that future time qualifies.
                var thresholdDate = DateTime.Now.AddDays(-daysThreshold);

                // Ordered by LastAccess ascending, so the longest-idle entries come first.
                const string selectQuery = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title 
                                FROM RecordSetCache 
                                WHERE (ExpiresAt IS NOT NULL AND ExpiresAt < @Now) 
                                   OR (ExpiresAt IS NULL AND LastAccess < @Threshold)
                                ORDER BY LastAccess";

                using var command = new SqlCommand(selectQuery, connection);
                command.Parameters.Add("@Now", SqlDbType.DateTime2).Value = DateTime.Now;
                command.Parameters.Add("@Threshold", SqlDbType.DateTime2).Value = thresholdDate;

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    recordSets.Add(MapReaderToRecordSetCache(reader));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetExpiredRecordSetsAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetExpiredRecordSetsAsync error: {ex.Message}");
            }

            return recordSets;
        }

        /// <summary>
        /// Returns entries with a RefCount of exactly 0 last accessed before the given cutoff,
        /// oldest first. The RefCount test excludes both referenced entries and temporary ones at
        /// -1, and ExpiresAt is not consulted. The cutoff is an absolute time, unlike the day count
        /// GetExpiredRecordSetsAsync takes.
        /// </summary>
        public async Task<List<RecordSetCacheModel>?> GetUnusedRecordSetsAsync(DateTime lastAccessThreshold)
        {
            using var connection = new SqlConnection(_connectionStringRead);
            var recordSets = new List<RecordSetCacheModel>();

            try
            {
                await connection.OpenAsync();

                const string selectQuery = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title 
                                FROM RecordSetCache 
                                WHERE LastAccess < @Threshold AND RefCount = 0
                                ORDER BY LastAccess";

                using var command = new SqlCommand(selectQuery, connection);
                command.Parameters.Add("@Threshold", SqlDbType.DateTime2).Value = lastAccessThreshold;

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    recordSets.Add(MapReaderToRecordSetCache(reader));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetUnusedRecordSetsAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetUnusedRecordSetsAsync error: {ex.Message}");
            }

            return recordSets;
        }

        /// <summary>
        /// Lists entries whose refresh interval has elapsed; a row keeps appearing here until
        /// UpdateLastFetchAsync moves its LastFetch forward.
        /// </summary>
        public async Task<List<RecordSetCacheModel>?> GetRecordSetsToUpdateAsync()
        {
            using var connection = new SqlConnection(_connectionStringRead);
            var recordSets = new List<RecordSetCacheModel>();

            try
            {
                await connection.OpenAsync();

                // DATEADD adds UpdateFrequency minutes to LastFetch on the server, and a row is
                // due once that moment is before @Now; with UpdateFrequency 60 and LastFetch 09:15
                // the row is due after 10:15. Rows with a NULL UpdateFrequency are never due, and
                // the oldest fetches come first.
                const string selectQuery = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title 
                                FROM RecordSetCache 
                                WHERE UpdateFrequency IS NOT NULL 
                                  AND DATEADD(MINUTE, UpdateFrequency, LastFetch) < @Now
                                ORDER BY LastFetch";

                using var command = new SqlCommand(selectQuery, connection);
                command.Parameters.Add("@Now", SqlDbType.DateTime2).Value = DateTime.Now;

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    recordSets.Add(MapReaderToRecordSetCache(reader));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetRecordSetsToUpdateAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetRecordSetsToUpdateAsync error: {ex.Message}");
            }

            return recordSets;
        }

        /// <summary>
        /// Sets or clears the expiry of one entry; passing null stores NULL, which moves the row in
        /// GetExpiredRecordSetsAsync from the ExpiresAt test to the LastAccess-age test.
        /// </summary>
        public async Task SetExpirationDateAsync(int id, DateTime? expiresAt)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                const string updateQuery = @"UPDATE RecordSetCache 
                                SET ExpiresAt = @ExpiresAt 
                                WHERE Id = @Id";

                using var command = new SqlCommand(updateQuery, connection);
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

        /// <summary>
        /// Inserts an entry marked temporary by a RefCount of -1 and expiring 24 hours after
        /// creation, and returns its Id. Apart from those two columns it matches
        /// CreateRecordSetAsync, including the SCOPE_IDENTITY conversion and rethrowing after
        /// logging.
        /// </summary>
        public async Task<int> CreateTemporaryRecordSetAsync(string sourceUrl, string urlHash, string cachePath, string? sourceType, int? updateFrequency)
        {
            using var connection = new SqlConnection(_connectionString);
            int newId = 0;

            try
            {
                await connection.OpenAsync();

                const string insertQuery = @"INSERT INTO RecordSetCache 
                                (SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, RefCount, ExpiresAt, SourceType, UpdateFrequency) 
                                VALUES 
                                (@SourceUrl, @UrlHash, @CachePath, @LastFetch, @LastAccess, -1, @ExpiresAt, @SourceType, @UpdateFrequency);
                                SELECT SCOPE_IDENTITY();";

                using var command = new SqlCommand(insertQuery, connection);
                command.Parameters.Add("@SourceUrl", SqlDbType.NVarChar, 2000).Value = sourceUrl;
                command.Parameters.Add("@UrlHash", SqlDbType.VarChar, 64).Value = urlHash;
                command.Parameters.Add("@CachePath", SqlDbType.NVarChar, 500).Value = cachePath;
                command.Parameters.Add("@LastFetch", SqlDbType.DateTime2).Value = DateTime.Now;
                command.Parameters.Add("@LastAccess", SqlDbType.DateTime2).Value = DateTime.Now;
                // Once this moment passes, the row matches the ExpiresAt branch of
                // GetExpiredRecordSetsAsync; an entry created at 14:00 is listed there from 14:00
                // the next day.
                command.Parameters.Add("@ExpiresAt", SqlDbType.DateTime2).Value = DateTime.Now.AddHours(24);
                command.Parameters.Add("@SourceType", SqlDbType.VarChar, 50).Value = sourceType ?? (object)DBNull.Value;
                command.Parameters.Add("@UpdateFrequency", SqlDbType.Int).Value = (object?)updateFrequency ?? DBNull.Value;

                var result = await command.ExecuteScalarAsync();
                newId = Convert.ToInt32(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in CreateTemporaryRecordSetAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository CreateTemporaryRecordSetAsync error: {ex.Message}");
                throw;
            }

            return newId;
        }

        /// <summary>
        /// Lists every row still carrying the -1 marker, most recently accessed first; an entry
        /// whose count has been changed by IncrementRefCountAsync, DecrementRefCountAsync or
        /// UpdateRefCountAsync no longer appears.
        /// </summary>
        public async Task<List<RecordSetCacheModel>?> GetTemporaryRecordSetsAsync()
        {
            using var connection = new SqlConnection(_connectionStringRead);
            var recordSets = new List<RecordSetCacheModel>();

            try
            {
                await connection.OpenAsync();

                const string selectQuery = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title 
                                FROM RecordSetCache 
                                WHERE RefCount = -1
                                ORDER BY LastAccess DESC";

                using var command = new SqlCommand(selectQuery, connection);
                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    recordSets.Add(MapReaderToRecordSetCache(reader));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetTemporaryRecordSetsAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetTemporaryRecordSetsAsync error: {ex.Message}");
            }

            return recordSets;
        }

        /// <summary>
        /// Overwrites RefCount with the given value without any range check, so it can set or clear
        /// the -1 temporary marker or store any other number.
        /// </summary>
        public async Task UpdateRefCountAsync(int id, int refCount)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                const string updateQuery = @"UPDATE RecordSetCache 
                                SET RefCount = @RefCount 
                                WHERE Id = @Id";

                using var command = new SqlCommand(updateQuery, connection);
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
        /// Looks up by the full source URL rather than its hash; the equality test follows the
        /// column's collation on the server, and only the first matching row is mapped. A miss and
        /// a database error both yield null.
        /// </summary>
        public async Task<RecordSetCacheModel?> GetByUrlAsync(string sourceUrl)
        {
            using var connection = new SqlConnection(_connectionStringRead);
            RecordSetCacheModel? recordSet = null;

            try
            {
                await connection.OpenAsync();

                const string selectQuery = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title 
                                FROM RecordSetCache 
                                WHERE SourceUrl = @SourceUrl";

                using var command = new SqlCommand(selectQuery, connection);
                command.Parameters.Add("@SourceUrl", SqlDbType.NVarChar, 2000).Value = sourceUrl;

                using var reader = await command.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    recordSet = MapReaderToRecordSetCache(reader);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetByUrlAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"RecordsetCacheRepository GetByUrlAsync error: {ex.Message}");
            }

            return recordSet;
        }

        /// <summary>
        /// Reports its outcome, unlike the other updates here: true when at least one row took the
        /// new title, false when no row has that Id or when the update failed. A null title clears
        /// the column.
        /// </summary>
        public async Task<bool> UpdateRecordSetTitleAsync(int recordSetId, string? title)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                const string updateQuery = @"UPDATE RecordSetCache 
                                SET Title = @Title 
                                WHERE Id = @Id";

                using var command = new SqlCommand(updateQuery, connection);
                command.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = title ?? (object)DBNull.Value;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = recordSetId;

                int rowsAffected = await command.ExecuteNonQueryAsync();
                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating RecordSet title: {Message}", ex.Message);
                await AjouteDebugSQLAsync($"UpdateRecordSetTitleAsync error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Builds a model from the reader's current row, finding each column by name so the SELECT
        /// column order does not matter. The seven required columns are read directly and throw on
        /// a NULL value; ExpiresAt, SourceType, UpdateFrequency and Title are checked with IsDBNull
        /// and become null. Each SELECT must return all eleven columns, or GetOrdinal throws
        /// IndexOutOfRangeException, which the calling method's catch block logs.
        /// </summary>
        private RecordSetCacheModel MapReaderToRecordSetCache(SqlDataReader reader)
        {
            return new RecordSetCacheModel
            {
                Id = reader.GetInt32(reader.GetOrdinal("Id")),
                SourceUrl = reader.GetString(reader.GetOrdinal("SourceUrl")),
                UrlHash = reader.GetString(reader.GetOrdinal("UrlHash")),
                CachePath = reader.GetString(reader.GetOrdinal("CachePath")),
                LastFetch = reader.GetDateTime(reader.GetOrdinal("LastFetch")),
                LastAccess = reader.GetDateTime(reader.GetOrdinal("LastAccess")),
                RefCount = reader.GetInt32(reader.GetOrdinal("RefCount")),
                ExpiresAt = reader.IsDBNull(reader.GetOrdinal("ExpiresAt")) ? null : reader.GetDateTime(reader.GetOrdinal("ExpiresAt")),
                SourceType = reader.IsDBNull(reader.GetOrdinal("SourceType")) ? null : reader.GetString(reader.GetOrdinal("SourceType")),
                UpdateFrequency = reader.IsDBNull(reader.GetOrdinal("UpdateFrequency")) ? null : reader.GetInt32(reader.GetOrdinal("UpdateFrequency")),
                Title = reader.IsDBNull(reader.GetOrdinal("Title")) ? null : reader.GetString(reader.GetOrdinal("Title"))
            };
        }
    }
}
