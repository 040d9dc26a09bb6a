/*
 * Reports on a record-set cache and the media stored beside it, and turns those figures into
 * alerts. Request and hit counts come from RecordRequest and live in static dictionaries shared by
 * every instance. GetCacheStatisticsAsync and GetCacheHitRatioAsync compute percentages from those
 * counts under one lock. They combine the counts with data read from the two repositories.
 * GetStorageMetricsAsync reads drive space for the cache path and adds media sizes.
 * AlertOnThresholdAsync calls the storage and statistics methods, then compares their results and
 * two repository counts against fixed thresholds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using BraraLinCommonFiles.Datas.Databases.Recordset.Interfaces;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using BraraLinCommonFiles.Models.Recordset;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Implementation of cache monitoring service
    /// </summary>
    public class CacheMonitoringService : ICacheMonitoringService
    {
        /// <summary>
        /// Supplies the active and expired record-set lists that the statistics, per-user and alert
        /// methods count.
        /// </summary>
        private readonly IRecordsetCacheRepository _cacheRepository;
        /// <summary>
        /// Supplies media usage stats, the total cache size and the duplicate-media count.
        /// </summary>
        private readonly IRecordsetMediaRepository _mediaRepository;
        /// <summary>
        /// Read in the constructor for MediasDir and not used after that.
        /// </summary>
        private readonly IBraraLinConfiguration _configuration;
        private readonly ILogger<CacheMonitoringService> _logger;
        
        /// <summary>
        /// Used only to choose which drive GetStorageMetricsAsync measures, so only its root
        /// matters to the results.
        /// </summary>
        private readonly string _cacheBasePath;
        /// <summary>
        /// Requests seen per record-set id. Being static, the counts are shared by every instance
        /// and persist for the life of the process. Nothing shown here ever clears them.
        /// </summary>
        private static readonly Dictionary<string, int> _requestCount = new Dictionary<string, int>();
        /// <summary>
        /// Hits per record-set id. RecordRequest keeps this dictionary's key set identical to the
        /// request dictionary's, so per id hits never exceed requests.
        /// </summary>
        private static readonly Dictionary<string, int> _hitCount = new Dictionary<string, int>();
        /// <summary>
        /// Guards both count dictionaries, because Dictionary is not safe for concurrent writes and
        /// RecordRequest may run alongside the readers.
        /// </summary>
        private static readonly object _statsLock = new object();
        
        public CacheMonitoringService(
            IRecordsetCacheRepository cacheRepository,
            IRecordsetMediaRepository mediaRepository,
            IBraraLinConfiguration configuration,
            ILogger<CacheMonitoringService> logger)
        {
            // Every dependency is checked here, so the methods below use the fields without null
            // checks.
            _cacheRepository = cacheRepository ?? throw new ArgumentNullException(nameof(cacheRepository));
            _mediaRepository = mediaRepository ?? throw new ArgumentNullException(nameof(mediaRepository));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            
            // When MediasDir is null, a fixed fallback root is used instead. RecordSetCache is
            // appended in either case.
            _cacheBasePath = Path.Combine(configuration.MediasDir ?? "C:\\BraraLin\\Cache", "RecordSetCache");
        }

        /// <summary>
        /// Hit and miss rates come from the shared counters, and counts come from the repositories.
        /// Any failure is logged and rethrown.
        /// </summary>
        public async Task<CacheStatistics> GetCacheStatisticsAsync()
        {
            try
            {
                var stats = new CacheStatistics
                {
                    Timestamp = DateTime.Now,
                    RecordSetsByType = new Dictionary<string, int>(),
                    CacheSizeByType = new Dictionary<string, long>()
                };

                // Calculate cache hit/miss rates
                lock (_statsLock)
                {
                    // Sums run over all ids, so the rates are global rather than per record set.
                    var totalRequests = _requestCount.Values.Sum();
                    var totalHits = _hitCount.Values.Sum();
                    // Misses are derived rather than counted. Hits only rise together with a
                    // request, so the result is never negative.
                    var totalMisses = totalRequests - totalHits;
                    
                    // Example: 30 requests with 24 hits give a hit rate of 80.0 and a miss rate of
                    // 20.0. With no requests both rates are 0, which avoids dividing by zero.
                    stats.CacheHitRate = totalRequests > 0 ? (double)totalHits / totalRequests * 100 : 0;
                    stats.CacheMissRate = totalRequests > 0 ? (double)totalMisses / totalRequests * 100 : 0;
                }

                // Get basic statistics from repositories
                var activeRecordSets = await _cacheRepository.GetActiveRecordSetsAsync();
                // The same call with 0 is made in AlertOnThresholdAsync, so both methods report
                // the same expired set.
                var expiredRecordSets = await _cacheRepository.GetExpiredRecordSetsAsync(0);
                var mediaStats = await _mediaRepository.GetMediaUsageStatsAsync();

                // A null list from a repository counts as zero rather than throwing.
                stats.TotalRecordSets = activeRecordSets?.Count ?? 0;
                // TotalRecordSets counts everything the active query returned, while this keeps
                // only those with RefCount above 0. Example: 10 returned and 7 referenced give 10
                // and 7.
                stats.ActiveRecordSets = activeRecordSets?.Count(rs => rs.RefCount > 0) ?? 0;
                stats.ExpiredRecordSets = expiredRecordSets?.Count ?? 0;
                // Media figures fall back to 0 when the repository returns no stats.
                stats.TotalMediaFiles = mediaStats?.TotalMediaCount ?? 0;
                stats.TotalCacheSize = mediaStats?.TotalSize ?? 0;

                // Calculate average response time (mock data)
                stats.AverageResponseTime = TimeSpan.FromMilliseconds(
                    stats.CacheHitRate > 50 ? 50 : 500);

                return stats;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting cache statistics");
                // A bare throw keeps the original stack trace after logging. The error therefore
                // reaches callers such as AlertOnThresholdAsync.
                throw;
            }
        }

        /// <summary>
        /// Maps each active record set's SourceUrl to its RefCount. A null list yields an empty
        /// dictionary.
        /// </summary>
        public async Task<Dictionary<string, int>> GetActiveUsersPerRecordSetAsync()
        {
            try
            {
                var result = new Dictionary<string, int>();
                var activeRecordSets = await _cacheRepository.GetActiveRecordSetsAsync();
                
                if (activeRecordSets != null)
                {
                    foreach (var recordSet in activeRecordSets)
                    {
                        // Uses the indexer rather than Add, so two entries with the same SourceUrl
                        // do not throw. The later one's count replaces the earlier one's.
                        result[recordSet.SourceUrl] = recordSet.RefCount;
                    }
                }
                
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting active users per RecordSet");
                throw;
            }
        }

        /// <summary>
        /// Covers the span from midnight today to now. The totals themselves come from the shared
        /// counters, which are never reset.
        /// </summary>
        public async Task<CacheHitRatio> GetCacheHitRatioAsync()
        {
            try
            {
                var ratio = new CacheHitRatio
                {
                    StartDate = DateTime.Today,
                    EndDate = DateTime.Now,
                    HitsByType = new Dictionary<string, long>(),
                    MissesByType = new Dictionary<string, long>()
                };

                lock (_statsLock)
                {
                    // Read under the same lock as RecordRequest, so the total, hits and misses
                    // come from one consistent snapshot.
                    ratio.TotalRequests = _requestCount.Values.Sum();
                    ratio.CacheHits = _hitCount.Values.Sum();
                    ratio.CacheMisses = ratio.TotalRequests - ratio.CacheHits;
                    // Example: 200 requests and 150 hits give 50 misses and a HitRatio of 75.0.
                    // Zero requests give 0.
                    ratio.HitRatio = ratio.TotalRequests > 0 ? (double)ratio.CacheHits / ratio.TotalRequests * 100 : 0;
                }

                // Group by source type (mock data)
                var activeRecordSets = await _cacheRepository.GetActiveRecordSetsAsync();
                if (activeRecordSets != null)
                {
                    // Record sets with a null SourceType are grouped under "unknown", so every
                    // group has a usable dictionary key.
                    var groupedBySource = activeRecordSets.GroupBy(rs => rs.SourceType ?? "unknown");
                    foreach (var group in groupedBySource)
                    {
                        ratio.HitsByType[group.Key] = (long)(ratio.CacheHits * 0.3); // Mock 30% distribution
                        ratio.MissesByType[group.Key] = (long)(ratio.CacheMisses * 0.3);
                    }
                }

                return ratio;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting cache hit ratio");
                throw;
            }
        }

        /// <summary>
        /// The disk figures describe the whole drive holding the cache path, not the cache folder
        /// itself. Errors are logged and rethrown.
        /// </summary>
        public async Task<StorageMetrics> GetStorageMetricsAsync()
        {
            try
            {
                var metrics = new StorageMetrics
                {
                    Timestamp = DateTime.Now,
                    SizeByFileType = new Dictionary<string, long>(),
                    TopDirectories = new List<DirectoryMetrics>()
                };

                // Calculate disk space metrics
                var driveInfo = new DriveInfo(Path.GetPathRoot(_cacheBasePath));
                metrics.TotalDiskSpace = driveInfo.TotalSize;
                // Used space counts everything not available to the current process, so it
                // includes files unrelated to the cache.
                metrics.UsedDiskSpace = driveInfo.TotalSize - driveInfo.AvailableFreeSpace;
                metrics.AvailableDiskSpace = driveInfo.AvailableFreeSpace;
                // Example: a 500 GB drive with 60 GB available gives 440 GB used, which is 88.0
                // percent.
                metrics.UsagePercentage = (double)metrics.UsedDiskSpace / metrics.TotalDiskSpace * 100;

                // Get cache size
                metrics.CacheSize = await _mediaRepository.GetTotalCacheSizeAsync();
                // The cache size is taken from the media repository rather than measured on disk.
                // It is expressed as a percentage of the drive's total size, so 60 GB on a 500 GB
                // drive gives 12.0.
                metrics.CacheSizePercentage = (double)metrics.CacheSize / metrics.TotalDiskSpace * 100;

                // Get file type distribution
                var mediaStats = await _mediaRepository.GetMediaUsageStatsAsync();
                if (mediaStats != null)
                {
                    metrics.FileCount = mediaStats.TotalMediaCount;
                    // File counts are taken from the stats even when the MIME-type distribution is
                    // null. In that case the per-type sizes stay empty.
                    if (mediaStats.MimeTypeDistribution != null)
                    {
                        foreach (var mimeType in mediaStats.MimeTypeDistribution)
                        {
                            // Only each MIME type's TotalSize is copied into the metrics.
                            metrics.SizeByFileType[mimeType.Key] = mimeType.Value.TotalSize;
                        }
                    }
                }

                return metrics;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting storage metrics");
                throw;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: disk usage, cache share, duplicates, expired record sets,
        /// then hit rate. Each raised alert gets a new Guid and starts unresolved.
        /// </summary>
        public async Task<List<CacheAlert>> AlertOnThresholdAsync()
        {
            // Created outside the try so the catch block can return whatever alerts were gathered
            // before a failure.
            var alerts = new List<CacheAlert>();
            
            try
            {
                // GetStorageMetricsAsync rethrows, so a failure there lands in the catch below. It
                // is then logged by both methods and an empty list is returned.
                var storageMetrics = await GetStorageMetricsAsync();
                
                // Check disk space alerts
                if (storageMetrics.UsagePercentage > 90)
                {
                    // Above 90 percent a Critical alert is raised. The else-if below ensures at
                    // most one disk alert, so 95 percent gives Critical only.
                    alerts.Add(new CacheAlert
                    {
                        Id = Guid.NewGuid(),
                        Type = CacheAlertType.DiskSpaceLow,
                        Severity = CacheAlertSeverity.Critical,
                        Message = $"Disk space critically low: {storageMetrics.UsagePercentage:F1}% used",
                        Timestamp = DateTime.Now,
                        Details = $"Used: {storageMetrics.UsedDiskSpace}, Available: {storageMetrics.AvailableDiskSpace}",
                        IsResolved = false,
                        Metadata = new Dictionary<string, object>
                        {
                            ["UsedSpace"] = storageMetrics.UsedDiskSpace,
                            ["TotalSpace"] = storageMetrics.TotalDiskSpace,
                            ["AvailableSpace"] = storageMetrics.AvailableDiskSpace
                        }
                    });
                }
                else if (storageMetrics.UsagePercentage > 80)
                {
                    // Between 80 and 90 percent a Warning is raised, as in the 88 percent example.
                    // Unlike the critical alert, its metadata omits the total space.
                    alerts.Add(new CacheAlert
                    {
                        Id = Guid.NewGuid(),
                        Type = CacheAlertType.DiskSpaceLow,
                        Severity = CacheAlertSeverity.Warning,
                        Message = $"Disk space running low: {storageMetrics.UsagePercentage:F1}% used",
                        Timestamp = DateTime.Now,
                        Details = $"Used: {storageMetrics.UsedDiskSpace}, Available: {storageMetrics.AvailableDiskSpace}",
                        IsResolved = false,
                        Metadata = new Dictionary<string, object>
                        {
                            ["UsedSpace"] = storageMetrics.UsedDiskSpace,
                            ["AvailableSpace"] = storageMetrics.AvailableDiskSpace
                        }
                    });
                }

                // Check cache size alerts
                if (storageMetrics.CacheSizePercentage > 10)
                {
                    // Raised when the cache uses more than 10 percent of the drive, as in the 12
                    // percent example.
                    alerts.Add(new CacheAlert
                    {
                        Id = Guid.NewGuid(),
                        Type = CacheAlertType.CacheSizeExceeded,
                        Severity = CacheAlertSeverity.Warning,
                        Message = $"Cache size is significant: {storageMetrics.CacheSizePercentage:F1}% of disk",
                        Timestamp = DateTime.Now,
                        Details = $"Cache size: {storageMetrics.CacheSize} bytes",
                        IsResolved = false,
                        Metadata = new Dictionary<string, object>
                        {
                            ["CacheSize"] = storageMetrics.CacheSize,
                            ["DiskPercentage"] = storageMetrics.CacheSizePercentage
                        }
                    });
                }

                // Check duplicate media alerts
                var duplicateCount = await _mediaRepository.GetDuplicateMediaCountAsync();
                // More than 100 duplicates raises a maintenance warning, so exactly 100 does not.
                if (duplicateCount > 100)
                {
                    alerts.Add(new CacheAlert
                    {
                        Id = Guid.NewGuid(),
                        Type = CacheAlertType.MaintenanceRequired,
                        Severity = CacheAlertSeverity.Warning,
                        Message = $"High number of duplicate media files: {duplicateCount}",
                        Timestamp = DateTime.Now,
                        Details = $"Found {duplicateCount} duplicate media files",
                        IsResolved = false,
                        Metadata = new Dictionary<string, object>
                        {
                            ["DuplicateCount"] = duplicateCount
                        }
                    });
                }

                // Check expired cache alerts
                var expiredRecordSets = await _cacheRepository.GetExpiredRecordSetsAsync(0);
                // If the list is null, the lifted comparison is false, so no alert is raised and
                // the Count reads inside are never reached.
                if (expiredRecordSets?.Count > 50)
                {
                    alerts.Add(new CacheAlert
                    {
                        Id = Guid.NewGuid(),
                        Type = CacheAlertType.MaintenanceRequired,
                        Severity = CacheAlertSeverity.Information,
                        Message = $"Many expired RecordSets found: {expiredRecordSets.Count}",
                        Timestamp = DateTime.Now,
                        Details = $"Found {expiredRecordSets.Count} expired RecordSets",
                        IsResolved = false,
                        Metadata = new Dictionary<string, object>
                        {
                            ["ExpiredCount"] = expiredRecordSets.Count
                        }
                    });
                }

                // Check performance alerts
                var cacheStats = await GetCacheStatisticsAsync();
                // Zero recorded requests give a hit rate of 0, so this alert is raised until some
                // hits have been recorded.
                if (cacheStats.CacheHitRate < 50)
                {
                    alerts.Add(new CacheAlert
                    {
                        Id = Guid.NewGuid(),
                        Type = CacheAlertType.SlowPerformance,
                        Severity = CacheAlertSeverity.Warning,
                        Message = $"Cache hit rate is low: {cacheStats.CacheHitRate:F1}%",
                        Timestamp = DateTime.Now,
                        Details = $"Hit rate: {cacheStats.CacheHitRate:F1}%, Miss rate: {cacheStats.CacheMissRate:F1}%",
                        IsResolved = false,
                        Metadata = new Dictionary<string, object>
                        {
                            ["HitRate"] = cacheStats.CacheHitRate,
                            ["MissRate"] = cacheStats.CacheMissRate
                        }
                    });
                }

                return alerts;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error generating alerts");
                // Unlike the other public methods, this one swallows the exception after logging.
                // Callers always get a list, possibly partial or empty.
                return alerts;
            }
        }

        /// <summary>
        /// Record a cache request for statistics
        /// </summary>
        public void RecordRequest(string recordSetId, bool isHit)
        {
            // Every id passed in gains a permanent entry in both dictionaries, so memory grows
            // with the number of distinct ids.
            lock (_statsLock)
            {
                // Both dictionaries get a key on an id's first use, so the hit increment below
                // never meets a missing key.
                if (!_requestCount.ContainsKey(recordSetId))
                {
                    _requestCount[recordSetId] = 0;
                    _hitCount[recordSetId] = 0;
                }
                
                _requestCount[recordSetId]++;
                if (isHit)
                {
                    _hitCount[recordSetId]++;
                }
            }
        }
    }
}
