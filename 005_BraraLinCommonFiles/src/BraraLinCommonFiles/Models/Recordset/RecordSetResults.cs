/*
 * Result envelopes of record-set operations. Each carries Success and an error text, plus the
 * payload of its call: a list of record sets with counts, an operation's message and RecordSetId,
 * preview HTML, or data items with their cache directory.
 */
namespace BraraLinCommonFiles.Models.Recordset
{
    public class RecordSetListResult
    {
        public bool Success { get; set; }
        public string? ErrorMessage { get; set; }
        public List<RecordSetCacheModel> RecordSets { get; set; } = new List<RecordSetCacheModel>();
        public int TotalCount { get; set; }
        public int ActiveCount { get; set; }
        /// <summary>
        /// TotalSize is carried as text, not as a byte count.
        /// </summary>
        public string TotalSize { get; set; } = "";
    }

    public class RecordSetOperationResult
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
        public string? ErrorMessage { get; set; }
        public int RecordSetId { get; set; }
    }

    public class RecordSetPreviewResult
    {
        public bool Success { get; set; }
        public string? ErrorMessage { get; set; }
        public string PreviewHtml { get; set; } = "";
    }

    public class RecordSetDataResult
    {
        public bool Success { get; set; }
        public string? ErrorMessage { get; set; }
        public List<RecordSetDataItem> Items { get; set; } = new List<RecordSetDataItem>();
        public string CacheDirectory { get; set; } = "";
    }

    public class RecordSetDataItem
    {
        /// <summary>
        /// Fields holds values of any type, including null, while MediaFields holds strings only.
        /// </summary>
        public Dictionary<string, object?> Fields { get; set; } = new Dictionary<string, object?>();
        public Dictionary<string, string> MediaFields { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Nothing here keeps HasThumbnail in step with ThumbnailPath and ThumbnailUrl; the code
        /// that fills the item sets all three.
        /// </summary>
        public bool HasThumbnail { get; set; }
        public string? ThumbnailPath { get; set; }
        public string? ThumbnailUrl { get; set; }
    }

    public class ExistingRecordSetConfiguration
    {
        public string? SourceType { get; set; }
        public string? RepeatElement { get; set; }
    }

    /// <summary>
    /// Configuration of a record set's container, saved in its config.json by the caller before a refresh.
    /// </summary>
    public class ContainerConfiguration
    {
    }

    /// <summary>
    /// Outcome of processing one record set's source.
    /// </summary>
    public class RecordSetProcessingResult
    {
        public bool Success { get; set; }
        public int ItemsProcessed { get; set; }
        /// <summary>
        /// Error is the only failure text of this result, unlike the ErrorMessage of the other
        /// results.
        /// </summary>
        public string? Error { get; set; }
    }
}
