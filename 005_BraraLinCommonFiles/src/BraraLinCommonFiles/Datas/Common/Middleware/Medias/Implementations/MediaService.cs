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
    /// The media tree of table MediaItems: every item names its parent's compteur in level, a library's roots are its
    /// level-0 folders of that type. A user sees only what lies under its starting folder of the library (its users row,
    /// found by e-mail), or under the library's first root when that is 0. Full paths come from the GetMediaFullPath procedure.
    /// </summary>
    public class MediaService : IMediaService
    {
        private const string Columns = "m.compteur, m.name, m.dirType, m.type, (SELECT COUNT(*) FROM MediaItems c WHERE c.level = m.compteur) AS children";

        /// <summary>
        /// The user's starting folder of library type t, the users column QuaviZo's getStartingLevel picks (1 videos,
        /// 5 databases, 0, 2 and 4 designs), or the library's first root when it is 0 or the type has none.
        /// </summary>
        private static string Start(string t) =>
            $"(SELECT TOP 1 COALESCE(NULLIF(CASE WHEN {t} = 1 THEN u.startingLevelVideos WHEN {t} = 5 THEN u.startingLevelDatabase " +
            $"WHEN {t} IN (0, 2, 4) THEN u.startingLevelDesigns END, 0), " +
            $"(SELECT TOP 1 r.compteur FROM MediaItems r WHERE r.level = 0 AND r.type = {t} AND r.dirType = 1 ORDER BY r.compteur)) " +
            "FROM users u WHERE u.email = @email ORDER BY u.compteur)";

        // head: the user's starting folder of library @type; tree: it and every item below it.
        private static readonly string Tree = $"WITH head AS (SELECT {Start("@type")} AS compteur), " +
                                              "tree AS (SELECT compteur FROM head UNION ALL SELECT c.compteur FROM MediaItems c INNER JOIN tree t ON c.level = t.compteur) ";

        // The library folder of each type below MediasDir, as QuaviZo's getFullName names them.
        private static readonly Dictionary<int, string> LibraryFolders = new Dictionary<int, string>
        {
            [0] = "designs", [1] = "videos", [3] = "commands", [4] = "Templates", [5] = "misc\\Databases", [6] = "TVTSTemplate"
        };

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

        /// <summary>
        /// The items right under folder directoryId (0: the user's starting folder) when it lies in the user's tree.
        /// </summary>
        public Task<List<MediaTreeItemDto>> getMediasFromUserId(TvtUser user, int directoryId, int type, int notBase64, int specialParameter)
        {
            return SqlHelper.QueryAsync(_connectionString,
                Tree + $"SELECT {Columns} FROM MediaItems m WHERE m.level IN (SELECT compteur FROM tree) " +
                "AND m.level = CASE WHEN @dir = 0 THEN (SELECT compteur FROM head) ELSE @dir END ORDER BY m.dirType DESC, m.name",
                Map, ("@dir", directoryId), ("@type", type), ("@email", user?.Email ?? ""));
        }

        public Task<List<MediaTreeItemDto>> searchMediasByNameAsync(TvtUser user, string term, int type)
        {
            return SqlHelper.QueryAsync(_connectionString,
                Tree + $"SELECT {Columns} FROM MediaItems m WHERE m.level IN (SELECT compteur FROM tree) AND m.name LIKE @term ORDER BY m.name",
                Map, ("@type", type), ("@term", "%" + (term ?? "") + "%"), ("@email", user?.Email ?? ""));
        }

        /// <summary>
        /// Items named like term in folder level (0: the user's starting folder), or anywhere below it with includeSubdir,
        /// when that folder lies in the user's tree; createDateMode other than 0 lists the newest first.
        /// </summary>
        public Task<List<MediaTreeItemDto>> searchMedias(TvtUser user, int type, int level, string term, bool includeSubdir, int notBase64, int createDateMode)
        {
            string scope = ", scope AS (SELECT compteur FROM tree WHERE compteur = CASE WHEN @level = 0 THEN (SELECT compteur FROM head) ELSE @level END" +
                           (includeSubdir ? " UNION ALL SELECT c.compteur FROM MediaItems c INNER JOIN scope s ON c.level = s.compteur) " : ") ");
            return SqlHelper.QueryAsync(_connectionString,
                Tree + scope + $"SELECT {Columns} FROM MediaItems m WHERE m.level IN (SELECT compteur FROM scope) AND m.name LIKE @term ORDER BY " +
                (createDateMode != 0 ? "m.created DESC" : "m.name"),
                Map, ("@type", type), ("@level", level), ("@term", "%" + (term ?? "") + "%"), ("@email", user?.Email ?? ""));
        }

        /// <summary>
        /// The item, when the user's starting folder of its library is the item or one of the folders above it.
        /// </summary>
        public async Task<MediaItems?> GetMediaItemFromId(TvtUser user, int id)
        {
            var list = await SqlHelper.QueryAsync(_connectionString,
                "WITH up AS (SELECT compteur, level FROM MediaItems WHERE compteur = @id " +
                "UNION ALL SELECT p.compteur, p.level FROM MediaItems p INNER JOIN up ON p.compteur = up.level) " +
                "SELECT compteur, name, title, description, level, dirType, type, subtype, duration, sizex, sizey, created, lastModified FROM MediaItems m " +
                $"WHERE compteur = @id AND {Start("m.type")} IN (SELECT compteur FROM up)",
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
                }, ("@id", id), ("@email", user?.Email ?? ""));
            return list.FirstOrDefault();
        }

        /// <summary>
        /// The item's path below MediasDir: the library's folder, as QuaviZo's getFullName names it, before the path the
        /// procedure gives below the library root (whose name the structure update empties): "videos\clips\a.mp4".
        /// "" for an item the user may not reach.
        /// </summary>
        public async Task<string> GetFullPath(TvtUser user, int id)
        {
            MediaItems? item = await GetMediaItemFromId(user, id);
            if (item == null)
                return "";
            string path = Convert.ToString(await SqlHelper.ScalarAsync(_connectionString, "EXEC GetMediaFullPath @mediaCompteur = @id", ("@id", id))) ?? "";
            return path != "" && LibraryFolders.TryGetValue(item.type, out string? folder) ? folder + "\\" + path : path;
        }
    }

    /// <summary>
    /// Injected into MediaDownloadController, which calls none of its members.
    /// </summary>
    public class MediaUploadService : IMediaUploadService
    {
    }
}
