using System.Security.Cryptography;
using System.Text;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces.RSS;
using BraraLinCommonFiles.Datas.Databases.Recordset.Interfaces;
using BraraLinCommonFiles.Models.Recordset;
using BraraLinCommonFiles.Models.RSS;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations.RecordSet
{
    /// <summary>
    /// Cache-first access to record sets: one row per source URL (SHA-256 of the URL).
    /// </summary>
    public class RecordSetCacheService : IRecordSetCacheService
    {
        private readonly IRecordsetCacheRepository _repository;

        public RecordSetCacheService(IRecordsetCacheRepository repository)
        {
            _repository = repository;
        }

        public async Task<RecordSetCacheModel?> GetOrCreateRecordSetAsync(string url, string type)
        {
            string hash = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(url)));
            var existing = await _repository.GetRecordSetByUrlHashAsync(hash);
            if (existing != null)
                return existing;
            int id = await _repository.CreateRecordSetAsync(url, hash, "", type, 15);
            return await _repository.GetRecordSetByIdAsync(id);
        }
    }

    /// <summary>
    /// Processes a record set's source through the RSS pipeline.
    /// </summary>
    public class RecordSetProcessorService : IRecordSetProcessorService
    {
        private readonly IRssOrchestrator _orchestrator;

        public RecordSetProcessorService(IRssOrchestrator orchestrator)
        {
            _orchestrator = orchestrator;
        }

        public async Task<string?> ProcessRssFeedAsync(string url, int recordSetId, bool forceRefresh)
        {
            var result = await _orchestrator.ProcessRssFeedAsync(url, recordSetId);
            return result.Success ? result.Message : null;
        }

        public async Task<RecordSetProcessingResult> ProcessAsync(RecordSetCacheModel recordSet, bool limitToThreeItems)
        {
            var result = await _orchestrator.ProcessRssFeedAsync(new RssProcessingRequest
            {
                Url = recordSet.SourceUrl,
                ExistingRecordSetId = recordSet.Id,
                MaxItems = limitToThreeItems ? 3 : null
            });
            return new RecordSetProcessingResult
            {
                Success = result.Success,
                ItemsProcessed = result.Statistics.ItemsProcessed,
                Error = result.Success ? null : result.Message
            };
        }
    }

    /// <summary>
    /// A record set's cache folder: MediasDir/misc/cache/rss/{id}, or {MediaRootPath}/misc/cache/rss/{id} under
    /// MediasDir for a private record set.
    /// </summary>
    public class RecordSetPathService : IRecordSetPathService
    {
        public string GetRecordSetCachePath(RecordSetCacheModel recordSet, string mediasDir)
        {
            string root = recordSet.IsPrivate && ValidateMediaRootPath(recordSet.MediaRootPath) ? Path.Combine(mediasDir, recordSet.MediaRootPath!) : mediasDir;
            return Path.Combine(root, "misc", "cache", "rss", recordSet.Id.ToString());
        }

        /// <summary>
        /// A media root is a relative path inside MediasDir: not rooted, no "..", no invalid character.
        /// </summary>
        public bool ValidateMediaRootPath(string? mediaRootPath)
        {
            return !string.IsNullOrWhiteSpace(mediaRootPath) && !Path.IsPathRooted(mediaRootPath)
                && !mediaRootPath.Split('/', '\\').Contains("..") && mediaRootPath.IndexOfAny(Path.GetInvalidPathChars()) < 0
                && mediaRootPath.IndexOf(':') < 0;
        }
    }

    /// <summary>
    /// Image extraction from feed items: the transform already reads enclosures and media:content, so it holds no state.
    /// </summary>
    public class RssImageExtractor : IRssImageExtractor
    {
    }
}
