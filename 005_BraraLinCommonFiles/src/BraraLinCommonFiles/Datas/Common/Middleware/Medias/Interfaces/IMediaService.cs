using BraraLinCommonFiles.Models.Medias.DTOs;
using BraraLinCommonFiles.Models.Users;
using QuaviZo.sources;

namespace BraraLinCommonFiles.Datas.Common.Middleware.Medias.Interfaces
{
    /// <summary>
    /// The media tree (table MediaItems): roots are level 0 of a library type, children point at their parent by level.
    /// </summary>
    public interface IMediaService
    {
        Task<List<MediaTreeItemDto>> getMediasFromUserId(TvtUser user, int directoryId, int type, int notBase64, int specialParameter);
        Task<List<MediaTreeItemDto>> searchMediasByNameAsync(TvtUser user, string term, int type);
        Task<List<MediaTreeItemDto>> searchMedias(TvtUser user, int type, int level, string term, bool includeSubdir, int notBase64, int createDateMode);
        Task<MediaItems?> GetMediaItemFromId(TvtUser user, int id);
        Task<string> GetFullPath(TvtUser user, int id);
    }

    public interface IMediaUploadService
    {
    }
}
