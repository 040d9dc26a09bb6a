/*
 * Stores and reads the rows of the RecordSetMedia table, one row per downloaded media file of a
 * record set. Each method runs one query through SqlHelper with the configured connection string.
 * Map turns every row read with SELECT * into a RecordSetMediaModel. The statistics methods
 * aggregate in SQL and return only sums and counts. Deleting touches only the table rows; no file
 * is removed here.
 */
using BraraLinCommonFiles.Datas.Configuration.Implementations;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using BraraLinCommonFiles.Datas.Databases.Recordset.Interfaces;
using BraraLinCommonFiles.Models.Recordset;
using Microsoft.Data.SqlClient;

namespace BraraLinCommonFiles.Datas.Databases.Recordset.Implementations
{
    /// <summary>
    /// Table RecordSetMedia (created by UpdateDatabaseStructure): the media files of the record sets.
    /// </summary>
    public class RecordsetMediaRepository : IRecordsetMediaRepository
    {
        private readonly string _connectionString;

        public RecordsetMediaRepository(IBraraLinConfiguration configuration)
        {
            _connectionString = configuration.ConnectionString;
        }

        /// <summary>
        /// OriginalUrl, LocalFileName and MediaHash become "" when NULL, while MimeType, MediaUrl,
        /// MediaType and ChecksumMD5 stay null. A NULL FileSize gives 0 and a NULL DownloadDate
        /// gives DateTime.MinValue. Every named column must be present in the query result, which
        /// SELECT * provides.
        /// </summary>
        private static RecordSetMediaModel Map(SqlDataReader r) => new RecordSetMediaModel
        {
            Id = SqlHelper.Get<int>(r, "Id"),
            RecordSetId = SqlHelper.Get<int>(r, "RecordSetId"),
            OriginalUrl = SqlHelper.Get<string>(r, "OriginalUrl") ?? "",
            LocalFileName = SqlHelper.Get<string>(r, "LocalFileName") ?? "",
            MediaHash = SqlHelper.Get<string>(r, "MediaHash") ?? "",
            FileSize = SqlHelper.Get<long>(r, "FileSize"),
            MimeType = SqlHelper.Get<string>(r, "MimeType"),
            MediaUrl = SqlHelper.Get<string>(r, "MediaUrl"),
            MediaType = SqlHelper.Get<string>(r, "MediaType"),
            DownloadDate = SqlHelper.Get<DateTime>(r, "DownloadDate"),
            ChecksumMD5 = SqlHelper.Get<string>(r, "ChecksumMD5")
        };

        public async Task<RecordSetMediaModel?> GetMediaByHashAsync(string mediaHash)
        {
            // Several rows may share a hash; ORDER BY Id returns the earliest inserted, and null
            // when none matches.
            var list = await SqlHelper.QueryAsync(_connectionString, "SELECT TOP 1 * FROM RecordSetMedia WHERE MediaHash=@h ORDER BY Id", Map, ("@h", mediaHash));
            return list.FirstOrDefault();
        }

        public async Task<int> CreateMediaAsync(int recordSetId, string originalUrl, string localFileName, string mediaHash, long fileSize, string? mimeType)
        {
            // The INSERT and SCOPE_IDENTITY run in one batch on one connection, so the id returned
            // is the row just inserted. DownloadDate is set by the server in UTC, and a null
            // mimeType is stored as NULL.
            return Convert.ToInt32(await SqlHelper.ScalarAsync(_connectionString,
                "INSERT INTO RecordSetMedia (RecordSetId, OriginalUrl, LocalFileName, MediaHash, FileSize, MimeType, DownloadDate) " +
                "VALUES (@r, @u, @f, @h, @s, @m, GETUTCDATE()); SELECT CAST(SCOPE_IDENTITY() AS INT);",
                ("@r", recordSetId), ("@u", originalUrl), ("@f", localFileName), ("@h", mediaHash), ("@s", fileSize), ("@m", mimeType)));
        }

        public async Task<MediaUsageStats> GetMediaUsageStatsAsync()
        {
            var stats = new MediaUsageStats();
            // Grouping by ISNULL counts NULL MIME types under 'unknown' together with any rows
            // literally holding 'unknown'.
            var rows = await SqlHelper.QueryAsync(_connectionString,
                "SELECT ISNULL(MimeType, 'unknown') AS MimeType, COUNT(*) AS Cnt, ISNULL(SUM(FileSize), 0) AS Size FROM RecordSetMedia GROUP BY ISNULL(MimeType, 'unknown')",
                r => (mime: SqlHelper.Get<string>(r, "MimeType") ?? "", count: SqlHelper.Get<int>(r, "Cnt"), size: SqlHelper.Get<long>(r, "Size")));
            foreach (var (mime, count, size) in rows)
            {
                // Each group appears once in the result, so assigning by key stores every group
                // without overwriting another.
                stats.MimeTypeDistribution[mime] = new MimeTypeStats { Count = count, TotalSize = size };
                // Totals are the sums of the groups. For example, image/png with 3 rows and 300
                // bytes plus unknown with 1 row and 50 bytes gives 4 media and 350 bytes.
                stats.TotalMediaCount += count;
                stats.TotalSize += size;
            }
            return stats;
        }

        public async Task<long> GetTotalCacheSizeAsync()
        {
            // ISNULL turns the NULL sum of an empty table into 0.
            return Convert.ToInt64(await SqlHelper.ScalarAsync(_connectionString, "SELECT ISNULL(SUM(FileSize), 0) FROM RecordSetMedia"));
        }

        public async Task<int> GetDuplicateMediaCountAsync()
        {
            // Counts extra copies per hash. For example, hash A in 3 rows and B in 2 rows gives
            // (3-1)+(2-1)=2+1=3, and a hash in only 1 row is dropped by HAVING. An empty result
            // gives 0 through ISNULL.
            return Convert.ToInt32(await SqlHelper.ScalarAsync(_connectionString,
                "SELECT ISNULL(SUM(c - 1), 0) FROM (SELECT COUNT(*) AS c FROM RecordSetMedia GROUP BY MediaHash HAVING COUNT(*) > 1) d"));
        }

        public Task DeleteMediaByRecordSetIdAsync(int recordSetId)
        {
            // Deletes only the table rows of that record set; the files stay on disk.
            return SqlHelper.ExecuteAsync(_connectionString, "DELETE FROM RecordSetMedia WHERE RecordSetId=@r", ("@r", recordSetId));
        }

        public Task<List<RecordSetMediaModel>> GetMediaByRecordSetIdAsync(int recordSetId)
        {
            // Returns the rows in insertion order, or an empty list when the record set has none.
            return SqlHelper.QueryAsync(_connectionString, "SELECT * FROM RecordSetMedia WHERE RecordSetId=@r ORDER BY Id", Map, ("@r", recordSetId));
        }
    }
}
