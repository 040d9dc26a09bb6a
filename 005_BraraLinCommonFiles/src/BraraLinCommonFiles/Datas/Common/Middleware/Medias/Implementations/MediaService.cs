using BraraLinCommonFiles.Datas.Common.Middleware.Medias.Interfaces;
using BraraLinCommonFiles.Datas.Configuration.Implementations;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using BraraLinCommonFiles.Models.Medias.DTOs;
using BraraLinCommonFiles.Models.Users;
using Microsoft.Data.SqlClient;
using QuaviZo.sources;

namespace BraraLinCommonFiles.Datas.Common.Middleware.Medias.Implementations
{
    /// <summary>
    /// The media tree of table MediaItems: a library's roots are its level-0 folders of that type, every other item
    /// names its parent's compteur in level. Full paths come from the GetMediaFullPath procedure.
    /// </summary>
    public class MediaService : IMediaService
    {
        private const string Columns = "m.compteur, m.name, m.dirType, m.type, (SELECT COUNT(*) FROM MediaItems c WHERE c.level = m.compteur) AS children";

        // Every item under the roots of library @type.
        private const string Tree = "WITH tree AS (SELECT compteur FROM MediaItems WHERE level = 0 AND type = @type AND dirType = 1 " +
                                    "UNION ALL SELECT c.compteur FROM MediaItems c INNER JOIN tree t ON c.level = t.compteur) ";

        private readonly string _connectionString;

        public MediaService(IBraraLinConfiguration configuration)
        {
            _connectionString = configuration.ConnectionString;
        }

        private static MediaTreeItemDto Map(SqlDataReader r) => new MediaTreeItemDto
        {
            id = SqlHelper.Get<int>(r, "compteur"),
            text = SqlHelper.Get<string>(r, "name") ?? "",
            dirType = SqlHelper.Get<int>(r, "dirType"),
            type = SqlHelper.Get<int>(r, "type"),
            hasItems = SqlHelper.Get<int>(r, "children") > 0
        };

        public Task<List<MediaTreeItemDto>> getMediasFromUserId(TvtUser user, int directoryId, int type, int notBase64, int specialParameter)
        {
            return SqlHelper.QueryAsync(_connectionString,
                $"SELECT {Columns} FROM MediaItems m WHERE (@dir = 0 AND m.level = 0 AND m.type = @type AND m.dirType = 1) OR (@dir <> 0 AND m.level = @dir) " +
                "ORDER BY m.dirType DESC, m.name", Map, ("@dir", directoryId), ("@type", type));
        }

        public Task<List<MediaTreeItemDto>> searchMediasByNameAsync(TvtUser user, string term, int type)
        {
            return SqlHelper.QueryAsync(_connectionString,
                Tree + $"SELECT {Columns} FROM MediaItems m WHERE m.compteur IN (SELECT compteur FROM tree) AND m.name LIKE @term ORDER BY m.name",
                Map, ("@type", type), ("@term", "%" + (term ?? "") + "%"));
        }

        /// <summary>
        /// Items named like term in folder level (0: the library's roots), or anywhere below it with includeSubdir;
        /// createDateMode other than 0 lists the newest first.
        /// </summary>
        public Task<List<MediaTreeItemDto>> searchMedias(TvtUser user, int type, int level, string term, bool includeSubdir, int notBase64, int createDateMode)
        {
            string scope = includeSubdir
                ? "WITH tree AS (SELECT compteur FROM MediaItems WHERE (@level = 0 AND level = 0 AND type = @type AND dirType = 1) OR compteur = @level " +
                  "UNION ALL SELECT c.compteur FROM MediaItems c INNER JOIN tree t ON c.level = t.compteur) "
                : "";
            string where = includeSubdir
                ? "m.compteur IN (SELECT compteur FROM tree) AND m.compteur <> @level"
                : "((@level = 0 AND m.level = 0 AND m.type = @type AND m.dirType = 1) OR (@level <> 0 AND m.level = @level))";
            return SqlHelper.QueryAsync(_connectionString,
                scope + $"SELECT {Columns} FROM MediaItems m WHERE {where} AND m.name LIKE @term ORDER BY " + (createDateMode != 0 ? "m.created DESC" : "m.name"),
                Map, ("@type", type), ("@level", level), ("@term", "%" + (term ?? "") + "%"));
        }

        public async Task<MediaItems?> GetMediaItemFromId(TvtUser user, int id)
        {
            var list = await SqlHelper.QueryAsync(_connectionString,
                "SELECT compteur, name, title, description, level, dirType, type, subtype, duration, sizex, sizey, created, lastModified FROM MediaItems WHERE compteur = @id",
                r => new MediaItems
                {
                    compteur = SqlHelper.Get<int>(r, "compteur"),
                    name = SqlHelper.Get<string>(r, "name") ?? "",
                    title = SqlHelper.Get<string>(r, "title") ?? "",
                    description = SqlHelper.Get<string>(r, "description") ?? "",
                    level = SqlHelper.Get<int>(r, "level"),
                    dirType = SqlHelper.Get<int>(r, "dirType"),
                    type = SqlHelper.Get<int>(r, "type"),
                    subtype = SqlHelper.Get<string>(r, "subtype") ?? "",
                    duration = SqlHelper.Get<int>(r, "duration"),
                    sizex = SqlHelper.Get<int>(r, "sizex"),
                    sizey = SqlHelper.Get<int>(r, "sizey"),
                    created = SqlHelper.Get<DateTime>(r, "created"),
                    lastModified = SqlHelper.Get<DateTime>(r, "lastModified")
                }, ("@id", id));
            return list.FirstOrDefault();
        }

        public async Task<string> GetFullPath(TvtUser user, int id)
        {
            return Convert.ToString(await SqlHelper.ScalarAsync(_connectionString, "EXEC GetMediaFullPath @mediaCompteur = @id", ("@id", id))) ?? "";
        }
    }

    /// <summary>
    /// Injected into MediaDownloadController, which calls none of its members.
    /// </summary>
    public class MediaUploadService : IMediaUploadService
    {
    }
}
