/*
 * Shapes for media listings and details. MediaTreeItemDto is one entry of a folder listing.
 * MediaMetadataDto inherits MediaBasicDto's identity, parent and modification time and adds
 * description, type, duration, dimensions and creation time, so any metadata object can also be
 * passed where a basic one is expected.
 */
namespace BraraLinCommonFiles.Models.Medias.DTOs
{
    /// <summary>
    /// One entry of a media folder listing: dirType 1 is a folder, 0 a file.
    /// </summary>
    public class MediaTreeItemDto
    {
        /// <summary>
        /// Program.cs sets a null naming policy, so these lower-case names reach JSON with their
        /// casing unchanged.
        /// </summary>
        public int id { get; set; }
        public string text { get; set; } = "";
        public int dirType { get; set; }
        public int type { get; set; }
        public bool hasItems { get; set; }
    }

    public class MediaBasicDto
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string Title { get; set; } = "";
        public bool IsFolder { get; set; }
        public int ParentId { get; set; }
        public DateTime LastModified { get; set; }
    }

    public class MediaMetadataDto : MediaBasicDto
    {
        public string Description { get; set; } = "";
        public int Type { get; set; }
        public string SubType { get; set; } = "";
        public int Duration { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public DateTime Created { get; set; }
    }
}
