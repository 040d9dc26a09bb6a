using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// The SQL Server methods the web programs call on the local database object (tvtEVW /
    /// telrevexEVW): users, media items and schedule levels. A row is read into the object's public
    /// field of the same name as each column; the values written are sent as parameters.
    /// </summary>
    public partial class BraraLinLocalDatabase
    {
        private const string userColumns = "[Name],[email],[password],[flag],[Admin],[startingLevel],[startingLevelGroups],[startingLevelVideos],[startingLevelDatabase],[startingLevelDesigns],[startingLevelMessage],[startingLevelDashboard],[bookingConfigurationNum],[param1],[param2],[param3],[param4],[param5],[info],[phone],[rightString],[lastModified]";

        /// <summary>Reads every row of the query into a new T each, or null when the query fails (error holds why).</summary>
        private List<T> readListSQL<T>(string sql, params SqlParameter[] parameters) where T : new()
        {
            return readListSQL(myConnectionStringRead, sql, readRowSQL<T>, parameters);
        }

        /// <summary>The same on the database of connectionString.</summary>
        private List<T> readListSQL<T>(string connectionString, string sql, params SqlParameter[] parameters) where T : new()
        {
            return readListSQL(connectionString, sql, readRowSQL<T>, parameters);
        }

        /// <summary>Reads every row of the query through row, or null when the query fails (error holds why).</summary>
        private List<T> readListSQL<T>(string sql, Func<IDataRecord, T> row, params SqlParameter[] parameters)
        {
            return readListSQL(myConnectionStringRead, sql, row, parameters);
        }

        /// <summary>The same on the database of connectionString.</summary>
        private List<T> readListSQL<T>(string connectionString, string sql, Func<IDataRecord, T> row, params SqlParameter[] parameters)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    command.Parameters.AddRange(parameters);
                    connection.Open();
                    List<T> list = new List<T>();
                    using (SqlDataReader reader = command.ExecuteReader())
                        while (reader.Read())
                            list.Add(row(reader));
                    return list;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL(sql + " error: " + error);
                return null;
            }
        }

        /// <summary>A new T whose public fields take the values of the columns of the same name.</summary>
        public static T readRowSQL<T>(IDataRecord reader) where T : new()
        {
            T o = new T();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                FieldInfo f = typeof(T).GetField(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (f == null || reader.IsDBNull(i)) continue;
                try
                {
                    f.SetValue(o, Convert.ChangeType(reader.GetValue(i), Nullable.GetUnderlyingType(f.FieldType) ?? f.FieldType));
                }
                catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
                {
                }
            }
            return o;
        }

        /// <summary>Runs one statement; returns the rows it touched, or -1 when it fails (error holds why).</summary>
        private int executeSQL(string sql, params SqlParameter[] parameters)
        {
            return executeSQL(myConnectionString, sql, parameters);
        }

        /// <summary>The same on the database of connectionString.</summary>
        private int executeSQL(string connectionString, string sql, params SqlParameter[] parameters)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    command.Parameters.AddRange(parameters);
                    connection.Open();
                    return command.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL(sql + " error: " + error);
                return -1;
            }
        }

        private static SqlParameter[] userParameters(TVTUser u)
        {
            u.faitArgument();
            return new SqlParameter[]
            {
                new SqlParameter("@Name", u.Name ?? ""), new SqlParameter("@email", u.email ?? ""), new SqlParameter("@password", u.password ?? ""),
                new SqlParameter("@flag", u.flag), new SqlParameter("@Admin", u.Admin), new SqlParameter("@startingLevel", u.startingLevel),
                new SqlParameter("@startingLevelGroups", u.startingLevelGroups), new SqlParameter("@startingLevelVideos", u.startingLevelVideos),
                new SqlParameter("@startingLevelDatabase", u.startingLevelDatabase), new SqlParameter("@startingLevelDesigns", u.startingLevelDesigns),
                new SqlParameter("@startingLevelMessage", u.startingLevelMessage), new SqlParameter("@startingLevelDashboard", u.startingLevelDashboard),
                new SqlParameter("@bookingConfigurationNum", u.bookingConfigurationNum), new SqlParameter("@param1", u.param1 ?? ""),
                new SqlParameter("@param2", u.param2 ?? ""), new SqlParameter("@param3", u.param3 ?? ""), new SqlParameter("@param4", u.param4 ?? ""),
                new SqlParameter("@param5", u.param5 ?? ""), new SqlParameter("@info", u.info ?? ""), new SqlParameter("@phone", u.phone ?? ""),
                new SqlParameter("@rightString", u.rightString ?? ""), new SqlParameter("@lastModified", u.lastModified)
            };
        }

        private List<TELREVEXUser> readUsersSQL(string where, params SqlParameter[] parameters)
        {
            List<TELREVEXUser> l = readListSQL<TELREVEXUser>("SELECT * FROM users" + where + " ORDER BY compteur;", parameters);
            if (l != null)
                foreach (TELREVEXUser u in l)
                {
                    u.putArgument();
                    u.R.chargeRights(u.rightString);
                }
            return l;
        }

        /// <summary>The user of this email, null when there is none or the query fails.</summary>
        public TELREVEXUser getTELREVEXUserSQL(string email, int companyID, int mode)
        {
            return readUsersSQL(" WHERE email=@email", new SqlParameter("@email", email ?? ""))?.FirstOrDefault();
        }

        public TVTUser getTVTUserSQL(string email, int companyID, int mode)
        {
            return getTELREVEXUserSQL(email, companyID, mode);
        }

        public TELREVEXUser getTELREVEXUserFromIdSQL(int id)
        {
            return readUsersSQL(" WHERE compteur=@id", new SqlParameter("@id", id))?.FirstOrDefault();
        }

        public TVTUser getTVTUserFromIdSQL(int id)
        {
            return getTELREVEXUserFromIdSQL(id);
        }

        /// <summary>
        /// Mode 0: every user; mode 1: the users whose Admin (the user above them) is adminID. A
        /// filter keeps the names that contain it.
        /// </summary>
        public List<TELREVEXUser> getTELREVEXUserListSQL(int companyID, bool all, int adminID, int mode, string filter = "")
        {
            string where = mode == 1 ? " WHERE Admin=@admin" : " WHERE 1=1";
            if (!string.IsNullOrEmpty(filter)) where += " AND Name LIKE @filter";
            return readUsersSQL(where, new SqlParameter("@admin", adminID), new SqlParameter("@filter", "%" + filter + "%"));
        }

        public List<TVTUser> getTVTUserListSQL(int companyID, bool all, int adminID, int mode, string filter = "")
        {
            return getTELREVEXUserListSQL(companyID, all, adminID, mode, filter)?.Cast<TVTUser>().ToList();
        }

        /// <summary>Inserts the user and sets its Compteur to the new row's; returns it, 0 when the insert fails.</summary>
        public int TVTUserAdd(TVTUser u, int companyID)
        {
            List<IdRow> id = readListSQL<IdRow>("INSERT INTO users(" + userColumns + ") VALUES (" + userColumns.Replace("[", "@").Replace("]", "") + "); SELECT CAST(SCOPE_IDENTITY() AS INT) AS id;", userParameters(u));
            u.Compteur = id != null && id.Count > 0 ? id[0].id : 0;
            return u.Compteur;
        }

        public void TVTUserUpdate(TVTUser u)
        {
            string set = string.Join(",", userColumns.Split(',').Select(c => c + "=" + c.Replace("[", "@").Replace("]", "")));
            executeSQL("UPDATE users SET " + set + " WHERE compteur=@compteur;", userParameters(u).Append(new SqlParameter("@compteur", u.Compteur)).ToArray());
        }

        public void TELREVEXUserUpdate(TVTUser u)
        {
            TVTUserUpdate(u);
        }

        public void TELREVEXUserDelete(int id)
        {
            executeSQL("DELETE FROM users WHERE compteur=@id;", new SqlParameter("@id", id));
        }

        /// <summary>The media item of this id, null when there is none or the query fails.</summary>
        public MediaItems getMediaItemFromIdSQL(int companyID, int id)
        {
            return readListSQL<MediaItems>("SELECT * FROM MediaItems WHERE compteur=@id;", new SqlParameter("@id", id))?.FirstOrDefault();
        }

        /// <summary>The child of parent named name (the first one created), null when there is none.</summary>
        public MediaItems getMediaItemFromNameSQL(int parent, string name)
        {
            return readListSQL<MediaItems>("SELECT TOP 1 * FROM MediaItems WHERE level=@level AND LOWER(name)=LOWER(@name) ORDER BY compteur;", new SqlParameter("@level", parent), new SqlParameter("@name", name ?? ""))?.FirstOrDefault();
        }

        /// <summary>The id of the root directory of a type (0 Designs, 1 Medias, 3 Commands, 5 Databases), 0 when there is none.</summary>
        public int getRootMediaItemIDSQL(int companyID, int type)
        {
            List<MediaItems> l = readListSQL<MediaItems>("SELECT TOP 1 * FROM MediaItems WHERE level=0 AND type=@type AND dirType=1 ORDER BY compteur;", new SqlParameter("@type", type));
            return l != null && l.Count > 0 ? l[0].compteur : 0;
        }

        /// <summary>Writes the item's stored values back to its row and dates it now.</summary>
        public void updateModifsMediaItems(MediaItems mi, int userID)
        {
            mi.lastModified = DateTime.Now;
            executeSQL("UPDATE MediaItems SET name=@name,title=@title,description=@description,level=@level,dirType=@dirType,type=@type,var1=@var1,var2=@var2,var4=@var4,var5=@var5,condSEI=@condSEI,paramSEI=@paramSEI,lastModified=@lastModified WHERE compteur=@compteur;",
                new SqlParameter("@name", mi.name ?? ""), new SqlParameter("@title", mi.title ?? ""), new SqlParameter("@description", mi.description ?? ""),
                new SqlParameter("@level", mi.level), new SqlParameter("@dirType", mi.dirType), new SqlParameter("@type", mi.type),
                new SqlParameter("@var1", mi.var1), new SqlParameter("@var2", mi.var2), new SqlParameter("@var4", mi.var4), new SqlParameter("@var5", mi.var5),
                new SqlParameter("@condSEI", mi.condSEI ?? ""), new SqlParameter("@paramSEI", mi.paramSEI ?? ""),
                new SqlParameter("@lastModified", mi.lastModified), new SqlParameter("@compteur", mi.compteur));
        }

        /// <summary>
        /// Mode 0: the level id itself; mode 1: the levels right under it. A filter keeps the names
        /// that contain it. Null when the query fails.
        /// </summary>
        public List<ScheduleLevels> getScheduleLevelsListSQL(int companyID, TVTUser user, int id, int mode, string filter = "")
        {
            string where = mode == 1 ? "level=@id" : "compteur=@id";
            if (!string.IsNullOrEmpty(filter)) where += " AND name LIKE @filter";
            List<ScheduleLevels> l = readListSQL<ScheduleLevels>("SELECT * FROM ScheduleLevels WHERE " + where + " ORDER BY compteur;", new SqlParameter("@id", id), new SqlParameter("@filter", "%" + filter + "%"));
            l?.ForEach(sl => sl.putArgument());
            return l;
        }

        /// <summary>Every schedule level, null when the query fails.</summary>
        public List<ScheduleLevels> getScheduleLevelsList(int companyID, TVTUser user)
        {
            List<ScheduleLevels> l = readListSQL<ScheduleLevels>("SELECT * FROM ScheduleLevels ORDER BY compteur;");
            l?.ForEach(sl => sl.putArgument());
            return l;
        }

        public int ScheduleLevelsAddSubLevel(int companyID, int parent, string name, string paramSL, int masterLevel)
        {
            return ScheduleLevelsAddSubLevelSQL(companyID, parent, name, paramSL, masterLevel);
        }

        /// <summary>Writes the level's name, options and master level, and its parent.</summary>
        public void ScheduleLevelsUpdate(ScheduleLevels sl, int idUser)
        {
            sl.faitArgument();
            ScheduleLevelsUpdateSQL(sl, idUser);
            ScheduleLevelsUpdateLevelSQL(sl, idUser);
        }

        /// <summary>The media items right under level (a filter keeps the names that contain it), by name; null when the query fails.</summary>
        public List<MediaItems> getMediaItemFromLevelSQL(int companyID, int level, TVTUser user, string filter, bool all, string order = "")
        {
            string where = "level=@level";
            if (!string.IsNullOrEmpty(filter)) where += " AND name LIKE @filter";
            return readListSQL<MediaItems>("SELECT * FROM MediaItems WHERE " + where + " ORDER BY name;", new SqlParameter("@level", level), new SqlParameter("@filter", "%" + filter + "%"));
        }

        /// <summary>Adds a directory (dirType 1) of this type under parent, dated now; returns its id, 0 when the insert fails.</summary>
        public int MediaItemsAddDirectorySQL(int parent, int type, string name)
        {
            List<IdRow> id = readListSQL<IdRow>("INSERT INTO MediaItems([name],[title],[level],[dirType],[type],[created],[lastModified]) VALUES (@name,@name,@level,1,@type,@now,@now); SELECT CAST(SCOPE_IDENTITY() AS INT) AS id;",
                new SqlParameter("@name", name ?? ""), new SqlParameter("@level", parent), new SqlParameter("@type", type), new SqlParameter("@now", DateTime.Now));
            return id != null && id.Count > 0 ? id[0].id : 0;
        }

        /// <summary>
        /// Deletes the media item; mode 1 deletes the items under it too, level by level. False when
        /// a deletion fails (error holds why).
        /// </summary>
        public bool MediaItemsDelete(int id, int mode, int userID, string source)
        {
            if (mode == 1)
            {
                List<MediaItems> children = getMediaItemFromLevelSQL(0, id, null, "", false);
                if (children == null) return false;
                foreach (MediaItems child in children)
                    if (!MediaItemsDelete(child.compteur, 1, userID, source)) return false;
            }
            AjouteDebugSQL("MediaItemsDelete " + id + " by " + userID + " (" + source + ")");
            return executeSQL("DELETE FROM MediaItems WHERE compteur=@id;", new SqlParameter("@id", id)) >= 0;
        }

        private class IdRow
        {
            public int id;
        }
    }
}
