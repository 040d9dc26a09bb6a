/*
 * Row shapes for the record-set cache tables, plus a media usage summary. RecordSetCacheModel
 * carries a source's URL, hash and cache folder, its fetch and access times, a reference count and
 * expiry. It also holds active and deactivation state, featured ordering and creator.
 * RecordSetMediaModel ties each downloaded file to a record set through RecordSetId.
 * MediaUsageStats totals media count and size overall and per MIME type in MimeTypeStats.
 */
namespace BraraLinCommonFiles.Models.Recordset
{
    /// <summary>
    /// One row of table RecordSetCache: a cached external source (RSS feed ...) and its cache folder.
    /// Mode and AccessLevel come from the record set's config.json, not from the table.
    /// </summary>
    public class RecordSetCacheModel
    {
        public int Id { get; set; }
        public string SourceUrl { get; set; } = "";
        public string UrlHash { get; set; } = "";
        public string CachePath { get; set; } = "";
        public DateTime LastFetch { get; set; }
        public DateTime LastAccess { get; set; }
        public int RefCount { get; set; }
        public DateTime? ExpiresAt { get; set; }
        public string? SourceType { get; set; }
        public int? UpdateFrequency { get; set; }
        public string? Title { get; set; }
        public bool IsPrivate { get; set; }
        public int? MediaRootId { get; set; }
        public string? MediaRootPath { get; set; }
        public int? CreatorUserId { get; set; }
        /// <summary>
        /// A new model counts as active until IsActive is set to false.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public DateTime? LastDeviceAccess { get; set; }
        public DateTime? DeactivatedDate { get; set; }
        public string? DeactivationReason { get; set; }
        public DateTime? ScheduledDeletionDate { get; set; }
        public bool IsFeatured { get; set; }
        public int? FeaturedOrder { get; set; }
        public DateTime? FeaturedDate { get; set; }
        public int? FeaturedByUserId { get; set; }
        /// <summary>
        /// These defaults remain whenever nothing is assigned from config.json.
        /// </summary>
        public string Mode { get; set; } = "simple";
        public string AccessLevel { get; set; } = "public";
    }

    /// <summary>
    /// One row of table RecordSetMedia: a media file downloaded for a record set.
    /// </summary>
    public class RecordSetMediaModel
    {
        public int Id { get; set; }
        public int RecordSetId { get; set; }
        public string OriginalUrl { get; set; } = "";
        public string LocalFileName { get; set; } = "";
        /// <summary>
        /// Alongside MediaHash the model keeps an optional MD5 checksum, both as strings.
        /// </summary>
        public string MediaHash { get; set; } = "";
        public long FileSize { get; set; }
        public string? MimeType { get; set; }
        public string? MediaUrl { get; set; }
        public string? MediaType { get; set; }
        public DateTime DownloadDate { get; set; }
        public string? ChecksumMD5 { get; set; }
    }

    public class MediaUsageStats
    {
        public int TotalMediaCount { get; set; }
        public long TotalSize { get; set; }
        /// <summary>
        /// Each key maps to the count and total bytes of the files of one MIME type.
        /// </summary>
        public Dictionary<string, MimeTypeStats> MimeTypeDistribution { get; set; } = new Dictionary<string, MimeTypeStats>();
    }

    public class MimeTypeStats
    {
        public int Count { get; set; }
        public long TotalSize { get; set; }
    }
}
