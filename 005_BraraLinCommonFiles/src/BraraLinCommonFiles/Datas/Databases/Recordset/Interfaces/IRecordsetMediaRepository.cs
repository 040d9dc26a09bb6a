/*
 * Contract for the RecordSetMedia table store. It covers lookups by hash or record set, inserts
 * that return the new id, deletion per record set, and size, type and duplicate statistics.
 */
using BraraLinCommonFiles.Models.Recordset;

namespace BraraLinCommonFiles.Datas.Databases.Recordset.Interfaces
{
    public interface IRecordsetMediaRepository
    {
        Task<RecordSetMediaModel?> GetMediaByHashAsync(string mediaHash);
        Task<int> CreateMediaAsync(int recordSetId, string originalUrl, string localFileName, string mediaHash, long fileSize, string? mimeType);
        Task<MediaUsageStats> GetMediaUsageStatsAsync();
        Task<long> GetTotalCacheSizeAsync();
        Task<int> GetDuplicateMediaCountAsync();
        Task DeleteMediaByRecordSetIdAsync(int recordSetId);
        Task<List<RecordSetMediaModel>> GetMediaByRecordSetIdAsync(int recordSetId);
    }
}
