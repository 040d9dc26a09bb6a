/*
 * Results of downloading an RSS feed and one of its media files. RssDownloadResult holds the feed
 * text, the encoding detected, the response status, headers, length, Last-Modified and ETag, and
 * whether it came from cache. RssMediaDownloadResult reports success or an error message, together
 * with the stored file's path, name, size and content type.
 */
namespace BraraLinCommonFiles.Models.RSS
{
    public class RssDownloadResult
    {
        public string Content { get; set; } = "";
        public string DetectedEncoding { get; set; } = "";
        public DateTime DownloadTime { get; set; }
        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();
        public long ContentLength { get; set; }
        public bool FromCache { get; set; }
        public int StatusCode { get; set; }
        public DateTime? LastModified { get; set; }
        public string? ETag { get; set; }
    }

    public class RssMediaDownloadResult
    {
        public bool Success { get; set; }
        public string? ErrorMessage { get; set; }
        public string? LocalPath { get; set; }
        public string? FileName { get; set; }
        public long FileSize { get; set; }
        public string? ContentType { get; set; }
        public bool FromCache { get; set; }
    }
}
