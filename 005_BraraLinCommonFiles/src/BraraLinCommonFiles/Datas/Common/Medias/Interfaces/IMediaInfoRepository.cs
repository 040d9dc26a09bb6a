/*
 * Contract for storing one media-information response as a table row.
 */
using QuaviZo.sources;

namespace BraraLinCommonFiles.Datas.Common.Medias.Interfaces
{
    public interface IMediaInfoRepository
    {
        Task InsertMediaInfoAsync(BraraLinResponseMediasInfoEVW mediaInfo);
    }
}
