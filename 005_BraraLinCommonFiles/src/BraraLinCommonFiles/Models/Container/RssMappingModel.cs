namespace BraraLinCommonFiles.Models.Container
{
    /// <summary>
    /// Custom mapping of an RSS feed: for each field, the element (dc:, media:, content: or path) it is read from.
    /// IsValid tells the transform to use it instead of the default extraction.
    /// </summary>
    public class RssMappingModel
    {
        public bool IsValid { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? Link { get; set; }
        public string? Category { get; set; }
        public string? PubDate { get; set; }
        public string? Rights { get; set; }
        public string? Enclosure { get; set; }
    }
}
