/*
 * Writes one row into MediasInfo for each media-information response passed in. It reads the
 * connection string once from the configuration when it is constructed.
 */
using BraraLinCommonFiles.Datas.Common.Medias.Interfaces;
using BraraLinCommonFiles.Datas.Configuration.Implementations;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using QuaviZo.sources;

namespace BraraLinCommonFiles.Datas.Common.Medias.Implementations
{
    /// <summary>
    /// Media information sent by the devices, table MediasInfo (columns named as BraraLinResponseMediasInfoEVW's fields).
    /// </summary>
    public class MediaInfoRepository : IMediaInfoRepository
    {
        private readonly string _connectionString;

        public MediaInfoRepository(IBraraLinConfiguration configuration)
        {
            _connectionString = configuration.ConnectionString;
        }

        public Task InsertMediaInfoAsync(BraraLinResponseMediasInfoEVW m)
        {
            // Values go in as named parameters @id to @p4 rather than being joined into the SQL
            // text. Each column takes the field of the same name, with Title from @t, filename
            // from @f, startD from @s and so on.
            return SqlHelper.ExecuteAsync(_connectionString,
                "INSERT INTO MediasInfo (idTVT, Title, filename, startD, endD, maxCount, param1, param2, param3, param4) " +
                "VALUES (@id, @t, @f, @s, @e, @m, @p1, @p2, @p3, @p4)",
                ("@id", m.idTVT), ("@t", m.Title), ("@f", m.filename), ("@s", m.startD), ("@e", m.endD), ("@m", m.maxCount),
                ("@p1", m.param1), ("@p2", m.param2), ("@p3", m.param3), ("@p4", m.param4));
        }
    }
}
