/*
 * Declares the contracts for RSS feeds. They cover downloading feeds and their media, transforming
 * source XML, validating feeds, mappings and output, orchestrating full processing, refresh and
 * preview, and persisting metadata and results per record set. Every member is async except
 * ValidateSize and ValidateEncoding. Results are returned as result objects.
 */
using BraraLinCommonFiles.Models.Container;
using BraraLinCommonFiles.Models.RSS;

namespace BraraLinCommonFiles.Datas.Common.Services.Interfaces.RSS
{
    public interface IRssDownloadService
    {
        /// <summary>
        /// encoding defaults to null and useCache to true.
        /// </summary>
        Task<RssDownloadResult> DownloadFeedAsync(string url, string encoding = null, bool useCache = true);
        Task<bool> SaveSourceAsync(int recordSetId, string content);
        Task<string?> GetCachedSourceAsync(int recordSetId);
        Task<RssMediaDownloadResult> DownloadMediaAsync(string mediaUrl, int recordSetId, string fileName = null);
        Task<bool> ValidateUrlAsync(string url);
        Task<DateTime?> GetCacheLastModifiedAsync(int recordSetId);
        /// <summary>
        /// Same as the overload below without the preserveRecentFiles argument.
        /// </summary>
        Task<int> CleanOrphanedMediaAsync(int recordSetId, string finalXml);
        Task<int> CleanOrphanedMediaAsync(int recordSetId, string finalXml, bool preserveRecentFiles);
    }

    public interface IRssTransformService
    {
        Task<TransformResult> TransformAsync(TransformRequest request);
        Task<string> DetectFeedTypeAsync(string sourceXml);
        Task<bool> ValidateTransformedXmlAsync(string transformedXml);
        Task<string[]> ExtractMediaUrlsAsync(string transformedXml);
    }

    public interface IRssValidationService
    {
        Task<RssValidationResult> ValidateFeedAsync(string sourceXml);
        Task<RssValidationResult> ValidateMappingAsync(RssMappingModel mapping, string sourceXml);
        Task<RssValidationResult> ValidateTransformationAsync(string transformedXml);
        Task<RssValidationResult> ValidateUrlAsync(string url);
        /// <summary>
        /// Synchronous; the limit is given in kilobytes and defaults to 5000.
        /// </summary>
        RssValidationResult ValidateSize(string content, int maxSizeKb = 5000);
        RssValidationResult ValidateEncoding(string content, string declaredEncoding);
    }

    public interface IRssOrchestrator
    {
        /// <summary>
        /// Overloaded below by a form that takes the URL, record set id and optional options
        /// separately instead of one request object.
        /// </summary>
        Task<RssProcessingResult> ProcessRssFeedAsync(RssProcessingRequest request);
        /// <summary>
        /// options is optional and defaults to null.
        /// </summary>
        Task<RssProcessingResult> RefreshRssFeedAsync(int recordSetId, RefreshOptions options = null);
        Task<RssValidationResult> ValidateFeedAsync(string url, string encoding = null);
        /// <summary>
        /// maxItems defaults to 10.
        /// </summary>
        Task<RssPreviewResult> GeneratePreviewAsync(int recordSetId, int maxItems = 10);
        Task<RssProcessingResult> ProcessRssFeedAsync(string url, int recordSetId, RssProcessingOptions options = null);
    }

    /// <summary>
    /// Record set rows and cache files of the processed feeds.
    /// </summary>
    public interface IRssPersistenceService
    {
        Task<RssMetadata?> LoadMetadataAsync(int recordSetId);
        Task<int> CreateRecordSetAsync(string url);
        /// <summary>
        /// encoding and mapping are nullable, so a save can omit either.
        /// </summary>
        Task SaveAsync(int recordSetId, TransformResult transform, string? encoding, RssMappingModel? mapping);
    }
}
