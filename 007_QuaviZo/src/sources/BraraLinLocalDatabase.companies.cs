using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    /// <summary>
    /// The companies of the database (table Companies), the demo schedule, the links between a
    /// media and the databases or playlists that name it (table MediasDatabases). Values are sent as SQL parameters.
    /// </summary>
    public partial class BraraLinLocalDatabase
    {
        /// <summary>The companies (id 0: all of them), in the order of their ids; empty when the database cannot be read.</summary>
        public List<CompaniesLevels> getCompaniesLevelsList(int id)
        {
            string sql = "SELECT companyID AS compteur, [Name] AS name, [password] FROM Companies" + (id != 0 ? " WHERE companyID=@companyID" : "") + " ORDER BY companyID;";
            return readListSQL<CompaniesLevels>(sql, new SqlParameter("@companyID", id)) ?? new List<CompaniesLevels>();
        }

        /// <summary>Adds a company with its name and password; true when it was written.</summary>
        public bool CompaniesAddNewCompany(string name, string password)
        {
            return executeSQL("INSERT INTO Companies ([Name],[password]) VALUES (@Name,@password);",
                new SqlParameter("@Name", name ?? ""), new SqlParameter("@password", password ?? "")) == 1;
        }

        /// <summary>The demo's schedule id (the language file's message 998) is moved to today, so the demo plays it now.</summary>
        public bool modifieScheduleDemo(int id)
        {
            return executeSQL("UPDATE Schedules SET [SDay]=@SDay, [lastModifiedDate]=@now WHERE CompteurS=@CompteurS;",
                new SqlParameter("@SDay", DateTime.Today), new SqlParameter("@now", DateTime.Now), new SqlParameter("@CompteurS", id)) == 1;
        }

        /// <summary>
        /// Links the media mediaId to the database (or playlist) dataBaseId; with onlyOnce an existing
        /// link is not written twice. True when a link was written.
        /// </summary>
        public bool createTVTMediasDatabasesSQL(int mediaId, int dataBaseId, bool onlyOnce)
        {
            string insert = "INSERT INTO MediasDatabases (mediaId, dataBaseId, recordId) VALUES (@mediaId,@dataBaseId,0);";
            if (onlyOnce) insert = "IF NOT EXISTS (SELECT 1 FROM MediasDatabases WHERE mediaId=@mediaId AND dataBaseId=@dataBaseId) " + insert;
            return executeSQL(insert, new SqlParameter("@mediaId", mediaId), new SqlParameter("@dataBaseId", dataBaseId)) == 1;
        }

    }
}
