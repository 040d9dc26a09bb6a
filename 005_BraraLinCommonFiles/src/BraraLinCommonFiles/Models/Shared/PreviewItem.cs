/*
 * One feed item reduced to title, description, link, date and image URL for previews.
 */
namespace BraraLinCommonFiles.Models.Shared
{
    public class PreviewItem
    {
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? Link { get; set; }
        public DateTime? PublishDate { get; set; }
        public string? ImageUrl { get; set; }
    }
}
