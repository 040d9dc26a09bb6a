/*
 * Requests, options and results for processing an RSS feed into a record set. RssProcessingRequest
 * carries the URL and a Mode that defaults to Update, with media download and recent-file
 * preservation on unless turned off. RefreshOptions and RssProcessingOptions repeat subsets of
 * those switches for other calls. RssProcessingResult and RssPreviewResult return PreviewItem
 * lists, and RssMetadata keeps a feed's URL, encoding and custom mapping.
 */
using BraraLinCommonFiles.Models.Shared;

namespace BraraLinCommonFiles.Models.RSS
{
    public enum ProcessingMode { Update, Preview, ValidateOnly }

    public class RssProcessingRequest
    {
        public string Url { get; set; } = "";
        public string? Encoding { get; set; }
        public ProcessingMode Mode { get; set; } = ProcessingMode.Update;
        public int? ExistingRecordSetId { get; set; }
        public bool DownloadMedia { get; set; } = true;
        public int? MaxItems { get; set; }
        public bool PreserveRecentFiles { get; set; } = true;
    }

    public class ProcessingStatistics
    {
        public long ProcessingTimeMs { get; set; }
        public int ItemsProcessed { get; set; }
        public int MediaDownloaded { get; set; }
    }

    public class RssProcessingResult
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        public List<string> Warnings { get; set; } = new List<string>();
        public ProcessingStatistics Statistics { get; set; } = new ProcessingStatistics();
        public int? RecordSetId { get; set; }
        public List<PreviewItem> Items { get; set; } = new List<PreviewItem>();
    }

    public class RssValidationResult
    {
        public bool IsValid { get; set; }
        /// <summary>
        /// Errors, Warnings and Details have getters only: the collections cannot be replaced, only
        /// filled.
        /// </summary>
        public List<string> Errors { get; } = new List<string>();
        public List<string> Warnings { get; } = new List<string>();
        public Dictionary<string, object> Details { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Stores "code: message", e.g. AddError("E1", "bad") adds "E1: bad". Neither helper
        /// changes IsValid, so callers set it themselves.
        /// </summary>
        public void AddError(string code, string message) => Errors.Add($"{code}: {message}");

        public void AddWarning(string code, string message) => Warnings.Add($"{code}: {message}");
    }

    public class RssPreviewResult
    {
        public bool Success { get; set; }
        public List<PreviewItem> Items { get; set; } = new List<PreviewItem>();
        public string? ErrorMessage { get; set; }
        public int TotalItems { get; set; }
        public int RecordSetId { get; set; }
    }

    public class RefreshOptions
    {
        public bool DownloadMedia { get; set; } = true;
        public int? MaxItems { get; set; }
        public bool PreserveRecentFiles { get; set; } = true;
    }

    public class RssProcessingOptions
    {
        public bool DownloadMedia { get; set; } = true;
        public int? MaxItems { get; set; }
        public string? Encoding { get; set; }
    }

    /// <summary>
    /// What is kept of a record set's feed between two refreshes.
    /// </summary>
    public class RssMetadata
    {
        public string SourceUrl { get; set; } = "";
        public string? Encoding { get; set; }
        public BraraLinCommonFiles.Models.Container.RssMappingModel? Mapping { get; set; }
    }
}
