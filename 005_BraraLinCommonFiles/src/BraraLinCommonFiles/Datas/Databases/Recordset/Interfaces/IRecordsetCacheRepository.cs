/*
 * Declares the asynchronous contract for a store of cached recordset entries, keyed by an int id
 * and also findable by URL hash or source URL. Callers can create normal or temporary entries,
 * update access times, cache path, reference count, title, featured and private fields, and query
 * lists by activity, expiry, age, media root or featured flag.
 */
using BraraLinCommonFiles.Models.Recordset;

namespace BraraLinCommonFiles.Datas.Databases.Recordset.Interfaces
{
    public interface IRecordsetCacheRepository
    {
        Task<RecordSetCacheModel> GetRecordSetByUrlHashAsync(string urlHash);
        Task<RecordSetCacheModel> GetRecordSetByIdAsync(int id);
        Task<int> CreateRecordSetAsync(string sourceUrl, string urlHash, string cachePath, string sourceType, int? updateFrequency);
        Task UpdateLastAccessAsync(int id);
        Task UpdateLastFetchAsync(int id);
        Task UpdateCachePathAsync(int id, string cachePath);
        Task DeleteRecordSetAsync(int id);
        Task IncrementRefCountAsync(int id);
        Task DecrementRefCountAsync(int id);
        Task<List<RecordSetCacheModel>> GetActiveRecordSetsAsync();
        /// <summary>
        /// Takes a relative threshold in whole days, while GetUnusedRecordSetsAsync takes an
        /// absolute DateTime.
        /// </summary>
        Task<List<RecordSetCacheModel>> GetExpiredRecordSetsAsync(int daysThreshold);
        Task<List<RecordSetCacheModel>> GetUnusedRecordSetsAsync(DateTime lastAccessThreshold);
        Task<List<RecordSetCacheModel>> GetRecordSetsToUpdateAsync();
        /// <summary>
        /// expiresAt is nullable, so callers may pass null.
        /// </summary>
        Task SetExpirationDateAsync(int id, DateTime? expiresAt);
        /// <summary>
        /// Takes the same parameters as CreateRecordSetAsync.
        /// </summary>
        Task<int> CreateTemporaryRecordSetAsync(string sourceUrl, string urlHash, string cachePath, string sourceType, int? updateFrequency);
        Task<List<RecordSetCacheModel>> GetTemporaryRecordSetsAsync();
        Task UpdateRefCountAsync(int id, int refCount);
        Task<RecordSetCacheModel> GetByUrlAsync(string sourceUrl);
        /// <summary>
        /// Returns a bool, unlike the id-based updates above, which return only a Task.
        /// </summary>
        Task<bool> UpdateRecordSetTitleAsync(int recordSetId, string title);
        Task<bool> UpdatePrivateRecordSetAsync(int recordSetId, string title, int mediaRootId, string mediaRootPath, int creatorUserId);
        Task<bool> UpdateFeaturedAsync(int recordSetId, bool isFeatured, int? featuredOrder, DateTime? featuredDate, int? featuredByUserId);
        Task UpdateLastDeviceAccessAsync(int recordSetId);
        Task<List<RecordSetCacheModel>> GetFeaturedAsync();
        Task<List<RecordSetCacheModel>> GetByMediaRootIdAsync(int mediaRootId);
    }
}
