/*
 * Declares the contracts for record sets: administration of the rows, lookup or creation by URL
 * and type, processing, cache paths, cached media, cache monitoring and metadata migration. Each
 * contract is async except the path checks and RecordRequest. Record sets are identified by int
 * ids throughout, except in RecordRequest. Media are identified by a hash string. Results come
 * back as model objects rather than through exceptions.
 */
using BraraLinCommonFiles.Models.Recordset;

namespace BraraLinCommonFiles.Datas.Common.Services.Interfaces
{
    public interface IRecordSetAdministrationService
    {
        Task<RecordSetListResult> GetRecordSetsAsync();
        Task<RecordSetOperationResult> CreateRecordSetAsync(string title, string sourceUrl, string sourceType);
        /// <summary>
        /// limitToThreeItems defaults to true here, so callers must pass false explicitly to
        /// refresh without that limit.
        /// </summary>
        Task<RecordSetOperationResult> RefreshRecordSetAsync(int recordSetId, bool limitToThreeItems = true);
        Task<RecordSetOperationResult> DeleteRecordSetAsync(int recordSetId);
        Task<RecordSetPreviewResult> GetPreviewAsync(int recordSetId);
        Task<RecordSetDataResult> GetStructuredPreviewAsync(int recordSetId);
        Task<RecordSetCacheModel?> GetRecordSetByIdAsync(int recordSetId);
        Task<string?> GetRecordSetDataAsync(int recordSetId, string format);
        Task<ExistingRecordSetConfiguration?> GetRecordSetConfigurationAsync(int recordSetId);
        Task<RecordSetOperationResult> UpdateRecordSetConfigurationAsync(int recordSetId, ContainerConfiguration configuration);
        Task<RecordSetOperationResult> ReplaceRecordSetAsync(int recordSetId, int temporaryRecordSetId);
        /// <summary>
        /// Takes the user's media root id together with the record set id.
        /// </summary>
        Task<bool> CanUserAccessRecordSetAsync(int userMediaRootId, int recordSetId);
        Task<List<RecordSetCacheModel>> GetRecordSetsByMediaRootAsync(int mediaRootId);
        Task<RecordSetOperationResult> CreatePrivateRecordSetAsync(string title, string sourceUrl, string sourceType, int mediaRootId, string mediaRootPath, int creatorUserId);
        Task<List<RecordSetCacheModel>> GetFeaturedRecordSetsAsync();
        /// <summary>
        /// displayOrder and userId are optional and default to null.
        /// </summary>
        Task<bool> SetFeaturedAsync(int recordSetId, bool isFeatured, int? displayOrder = null, int? userId = null);
    }

    public interface IRecordSetCacheService
    {
        /// <summary>
        /// Takes both the URL and the source type, so the same URL with another type is a separate
        /// lookup.
        /// </summary>
        Task<RecordSetCacheModel?> GetOrCreateRecordSetAsync(string url, string type);
    }

    public interface IRecordSetProcessorService
    {
        Task<string?> ProcessRssFeedAsync(string url, int recordSetId, bool forceRefresh);
        /// <summary>
        /// Unlike RefreshRecordSetAsync, limitToThreeItems has no default here, so every caller
        /// chooses it.
        /// </summary>
        Task<RecordSetProcessingResult> ProcessAsync(RecordSetCacheModel recordSet, bool limitToThreeItems);
    }

    public interface IRecordSetPathService
    {
        /// <summary>
        /// The medias folder is passed in by the caller instead of being read from configuration.
        /// </summary>
        string GetRecordSetCachePath(RecordSetCacheModel recordSet, string mediasDir);
        /// <summary>
        /// Accepts a null path, so callers may pass a missing media root as is.
        /// </summary>
        bool ValidateMediaRootPath(string? mediaRootPath);
    }

    /// <summary>
    /// Declares no members.
    /// </summary>
    public interface IRssImageExtractor
    {
    }

    public interface IMediaCacheService
    {
        Task<string> DownloadAndCacheMediaAsync(string originalUrl, int recordSetId);
        Task<string?> GetCachedMediaPathAsync(string mediaHash);
        Task<Dictionary<string, string>> ProcessMediaBatchAsync(List<string> mediaUrls, int recordSetId);
        Task<bool> OptimizeMediaAsync(string mediaHash);
        Task<Stream?> GetMediaStreamAsync(string mediaHash);
    }

    public interface ICacheMonitoringService
    {
        Task<CacheStatistics> GetCacheStatisticsAsync();
        Task<Dictionary<string, int>> GetActiveUsersPerRecordSetAsync();
        Task<CacheHitRatio> GetCacheHitRatioAsync();
        Task<StorageMetrics> GetStorageMetricsAsync();
        Task<List<CacheAlert>> AlertOnThresholdAsync();
        /// <summary>
        /// Synchronous and takes the record set id as a string, unlike the int ids used elsewhere.
        /// </summary>
        void RecordRequest(string recordSetId, bool isHit);
    }

    public interface IMetadataMigrationService
    {
        Task<bool> MigrateMetadataFileAsync(string metadataPath);
        Task<int> MigrateAllMetadataFilesAsync(string cacheBasePath);
    }
}
