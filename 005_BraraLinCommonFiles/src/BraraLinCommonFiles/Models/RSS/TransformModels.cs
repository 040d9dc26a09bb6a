/*
 * Input and output of turning feed XML into a normalized item list. TransformRequest carries the
 * source XML, an optional source type, a custom RssMappingModel and options. TransformResult
 * returns RssItem entries, each with its own MediaItem list, plus a separate MediaItems list. It
 * also holds the output as XML and optionally JSON, and TransformMetadata gives the source format,
 * encoding and item and media counts.
 */
using BraraLinCommonFiles.Models.Container;

namespace BraraLinCommonFiles.Models.RSS
{
    public class TransformRequest
    {
        public string SourceXml { get; set; } = "";
        public string? SourceType { get; set; }
        public RssMappingModel? Mapping { get; set; }
        public TransformOptions? Options { get; set; }
    }

    public class TransformOptions
    {
        public int? MaxItems { get; set; }
        /// <summary>
        /// Both switches default to true when a TransformOptions is created without setting them.
        /// </summary>
        public bool IncludeJson { get; set; } = true;
        public bool ValidateOutput { get; set; } = true;
    }

    public class TransformMetadata
    {
        public string SourceFormat { get; set; } = "";
        public string SourceEncoding { get; set; } = "";
        public int ItemCount { get; set; }
        public int MediaCount { get; set; }
    }

    public class TransformResult
    {
        public bool Success { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        public TransformMetadata Metadata { get; set; } = new TransformMetadata();
        public List<RssItem> Items { get; set; } = new List<RssItem>();
        public string TransformedXml { get; set; } = "";
        public string? TransformedJson { get; set; }
        public List<MediaItem> MediaItems { get; set; } = new List<MediaItem>();
    }

    public class RssItem
    {
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? Link { get; set; }
        public string? Category { get; set; }
        public string? Author { get; set; }
        public string? Rights { get; set; }
        public DateTime? PublishDate { get; set; }
        public List<MediaItem> Media { get; set; } = new List<MediaItem>();
    }

    public class MediaItem
    {
        public string? Url { get; set; }
        public string? Type { get; set; }
        /// <summary>
        /// Size, Width and Height are nullable, so a missing value stays distinguishable from 0.
        /// </summary>
        public long? Size { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
    }
}
