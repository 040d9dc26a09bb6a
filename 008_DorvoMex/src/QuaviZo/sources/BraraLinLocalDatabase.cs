/*
 * Maintains dated copies of a database file and reads and writes rows in several SQL Server
 * tables. backupDatabaseSQL copies the live file into a backups folder, with at most one copy per
 * calendar day, and cleanBackupDatabaseSQL prunes older copies. The remaining methods each open
 * their own connection from the shared connection strings, run one command, and close the
 * connection in finally. On failure they store the exception message in the shared error field and
 * log it through AjouteDebugSQL. The EveryWhereTechniciens methods form a read, add, update and
 * delete set, and updateOrCreateEveryWhereTechnicienSQL chooses between add and update.
 */
using LinqToTwitter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using static QuaviZo.sources.masterTVTClass;

namespace QuaviZo.sources
{
    public partial class BraraLinLocalDatabase
    {


        /// <summary>
        /// Looks for dated backups from 3 to 30 days old and deletes all of them except the oldest
        /// one it finds. The three most recent days are never examined, so recent copies survive.
        /// For example, if copies dated 3, 10 and 20 days back exist, the list is [3, 10, 20], and
        /// the copies from 3 and 10 days back are deleted.
        /// </summary>
        public void cleanBackupDatabaseSQL(string databasePath, string databaseName)
        {
            try
            {
                List<string> allLists = new List<string>();
                DateTime mDateTime = DateTime.Now;

                // The base name is the text before the last dot. If databaseName has no dot, ind
                // is -1 and Substring(0, -1) throws, which the catch block logs.
                int ind = databaseName.LastIndexOf(".");
                string mext = databaseName.Substring(ind + 1);
                string nameOf = databaseName.Substring(0, ind);


                // The start point is moved back two days here, and the loop subtracts one more day
                // before its first check, so the first date examined is three days back.
                TimeSpan daysToSubstract = new TimeSpan(2, 0, 0, 0);
                mDateTime = mDateTime.Subtract(daysToSubstract);

                // There are 28 iterations, covering days 3 through 30 before today, newest first.
                // Because the list fills in that order, its last entry is the oldest backup found.
                for (int i = 0; i < 28; i++)
                {
                    daysToSubstract = new TimeSpan(1, 0, 0, 0);
                    mDateTime = mDateTime.Subtract(daysToSubstract);
                    // The extension comes from TVT.extDB, not from the extension of databaseName,
                    // so this pattern must match the names that backupDatabaseSQL writes.
                    string newDBFileName = nameOf + "-" + mDateTime.ToString("yyyy-MM-dd") + "." + TVT.extDB;
                    string backupDatabaseFile = databasePath + "\\backups\\" + newDBFileName;

                    if (File.Exists(backupDatabaseFile))
                    {
                        allLists.Add(backupDatabaseFile);
                    }
                }

                // With zero or one backup in the window, nothing is deleted. Otherwise the loop
                // stops before the last index, which keeps the oldest copy.
                if (allLists.Count > 1)
                {
                    for (int i = 0; i < allLists.Count - 1; i++)
                    {
                        File.Delete(allLists[i]);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any file or name error is only logged, so a failed cleanup never stops the
                // caller.
                AjouteDebugSQL("backupDatabase error:" + e.Message);
            }

        }


        /// <summary>
        /// Copies the database file to backups\name-yyyy-MM-dd.ext under databasePath.
        /// cleanBackupDatabase runs first with the same arguments. Because the date is part of the
        /// name, calling this several times on one day produces a single copy.
        /// </summary>
        public void backupDatabaseSQL(string databasePath, string databaseName)
        {
            cleanBackupDatabase(databasePath, databaseName);

            try
            {
                DateTime mDateTime = DateTime.Now;

                int ind = databaseName.LastIndexOf(".");
                string mext = databaseName.Substring(ind + 1);
                string nameOf = databaseName.Substring(0, ind);

                // This naming must stay in step with cleanBackupDatabaseSQL, which finds old
                // copies by rebuilding the same name for each past date.
                string newDBFileName = nameOf + "-" + mDateTime.ToString("yyyy-MM-dd") + "." + TVT.extDB;
                string backupDatabaseFile = databasePath + "\\backups\\" + newDBFileName;
                string lastDatabaseFile = databasePath + "\\" + databaseName;

                // If today's copy already exists, the method does nothing, so the first call of
                // the day decides the backup's content.
                if (!File.Exists(backupDatabaseFile))
                {
                    // TVT.creeTousDirectory receives the full target file path before the copy.
                    // The copy overwrites if a file appears in between.
                    TVT.creeTousDirectory(backupDatabaseFile);
                    File.Copy(lastDatabaseFile, backupDatabaseFile, true);
                }
            }
            catch (System.Exception e)
            {
                AjouteDebugSQL("backupDatabase error:" + e.Message);
            }
        }




        /// <summary>
        /// Sets masterLevel on the ScheduleLevels row whose compteur matches. The level is written
        /// as a quoted literal, and the key is concatenated directly into the SQL text. It affects
        /// zero rows if compteur matches nothing, which raises no error.
        /// </summary>
        public void updateSLLEltSQL(int compteur, int level)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql = "UPDATE ScheduleLevels SET ";
                    sql = sql + "ScheduleLevels.[masterLevel]='" + level + "'";
                    sql = sql + " WHERE ((ScheduleLevels.[compteur])=" + compteur + ");";

                    System.Data.SqlClient.SqlCommand mycommand = new System.Data.SqlClient.SqlCommand(sql);
                    mycommand.Connection = myConnection;
                    mycommand.ExecuteNonQuery();
                    mycommand.Dispose();
                }
            }
            catch (System.Exception e)
            {
                // Errors are not rethrown. Callers must check the shared error field to learn of a
                // failure, and that field is not cleared on success.
                if (e.Message != null) AjouteDebugSQL("updateSLLEltSQL error:" + e.Message);
                error = e.Message;
            }
            finally
            {
                // Closing and disposing in finally releases the connection both after success and
                // after an exception thrown by Open or ExecuteNonQuery.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }


        /// <summary>
        /// Same pattern as updateSLLEltSQL, but it targets the MediaItems table's masterLevel
        /// column for the row with the given compteur.
        /// </summary>
        public void updateMILEltSQL(int compteur, int level)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql = "UPDATE MediaItems SET ";
                    sql = sql + "MediaItems.[masterLevel]='" + level + "'";
                    sql = sql + " WHERE ((MediaItems.[compteur])=" + compteur + ");";

                    System.Data.SqlClient.SqlCommand mycommand = new System.Data.SqlClient.SqlCommand(sql);
                    mycommand.Connection = myConnection;
                    mycommand.ExecuteNonQuery();
                    mycommand.Dispose();
                }
            }
            catch (System.Exception e)
            {
                if (e.Message != null) AjouteDebugSQL("updateMILEltSQL error:" + e.Message);
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }



        /// <summary>
        /// Returns EveryWhereTechniciens rows chosen by mode. Mode 1 matches TechnicienId, mode 2
        /// matches userLevelId, mode 3 matches compteur, mode 4 matches TechnicienId with a period
        /// that covers today, and any other mode returns every row. The id argument is ignored by
        /// the default case, and filter is not read. It uses the read connection string.
        /// </summary>
        public List<EveryWhereTechnicien> getEveryWhereTechnicienSQL(int id, string filter = "", int mode = 0)
        {
            List<EveryWhereTechnicien> alldata = new List<EveryWhereTechnicien>();
            SqlConnection myConnection = null;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql = "";

                    switch (mode)
                    {
                        case 1:
                            sql = "SELECT * FROM EveryWhereTechniciens WHERE TechnicienId=" + id + " ORDER BY StartDate DESC;";
                            break;

                        case 2:
                            sql = "SELECT * FROM EveryWhereTechniciens WHERE userLevelId=" + id + " ORDER BY TechnicienId DESC;";
                            break;

                        case 3:
                            sql = "SELECT * FROM EveryWhereTechniciens WHERE compteur=" + id + " ORDER BY TechnicienId DESC;";
                            break;

                        case 4:
                            // Today must fall on or after StartDate and before one day past
                            // EndDate, so the EndDate day itself counts as active. A row whose
                            // EndDate is yesterday at midnight is excluded, while one ending today
                            // is included.
                            sql = "SELECT * FROM EveryWhereTechniciens WHERE TechnicienId=" + id + " AND StartDate <= @CurrentDate AND @CurrentDate < DATEADD(day, 1, EndDate) ORDER BY StartDate DESC;";
                            break;

                        default:
                            sql = "SELECT * FROM EveryWhereTechniciens ORDER BY TechnicienId, StartDate DESC;";
                            break;
                    }


                    System.Data.SqlClient.SqlCommand mycommand = new System.Data.SqlClient.SqlCommand(sql);
                    mycommand.Connection = myConnection;

                    // Only mode 4's SQL contains @CurrentDate, so the parameter is added only
                    // then. It carries today's date with a midnight time.
                    if (mode == 4)
                    {
                        mycommand.Parameters.AddWithValue("@CurrentDate", DateTime.Now.Date);
                    }

                    System.Data.SqlClient.SqlDataReader myreader1 = mycommand.ExecuteReader();

                    // Columns are read by ordinal position from SELECT *, so the table's column
                    // order must match indices 0 to 13. A NULL column leaves the property at its
                    // default value.
                    while (myreader1.Read())
                    {
                        EveryWhereTechnicien item = new EveryWhereTechnicien();
                        if (!myreader1.IsDBNull(0)) item.compteur = myreader1.GetInt32(0);
                        if (!myreader1.IsDBNull(1)) item.TechnicienId = myreader1.GetInt32(1);
                        if (!myreader1.IsDBNull(2)) item.TechnicienFullName = myreader1.GetString(2);
                        if (!myreader1.IsDBNull(3)) item.userLevelId = myreader1.GetInt32(3);
                        if (!myreader1.IsDBNull(4)) item.userLevelName = myreader1.GetString(4);
                        if (!myreader1.IsDBNull(5)) item.Created = myreader1.GetDateTime(5);
                        if (!myreader1.IsDBNull(6)) item.CreatedId = myreader1.GetInt32(6);
                        if (!myreader1.IsDBNull(7)) item.CreatedName = myreader1.GetString(7);
                        if (!myreader1.IsDBNull(8)) item.LastUpdated = myreader1.GetDateTime(8);
                        if (!myreader1.IsDBNull(9)) item.LastUpdatedId = myreader1.GetInt32(9);
                        if (!myreader1.IsDBNull(10)) item.LastUpdatedName = myreader1.GetString(10);
                        if (!myreader1.IsDBNull(11)) item.StartDate= myreader1.GetDateTime(11);
                        if (!myreader1.IsDBNull(12)) item.EndDate = myreader1.GetDateTime(12);
                        if (!myreader1.IsDBNull(13)) item.Extra = myreader1.GetString(13);

                        alldata.Add(item);
                    }

                    myreader1.Close();
                    myreader1.Dispose();

                }
            }
            catch (System.Exception e)
            {
                // On an exception, the rows read so far are still returned, so an empty or partial
                // list does not by itself mean there are no matching rows.
                error = e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return alldata;
        }

        /// <summary>
        /// Overwrites every editable column of the row identified by technicien.compteur. Created,
        /// CreatedId and CreatedName are left untouched. It returns the same object on success and
        /// null on any exception.
        /// </summary>
        public EveryWhereTechnicien EveryWhereTechnicienUpdateSQL(EveryWhereTechnicien technicien)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql = "UPDATE EveryWhereTechniciens SET ";

                    // Numeric fields are inlined as quoted literals, while text and dates go
                    // through typed parameters. The parameter names below must match the
                    // placeholders in this SQL.
                    sql = sql + "TechnicienId='" + technicien.TechnicienId + "',";

                    sql = sql + "TechnicienFullName=@TechnicienFullName,";

                    sql = sql + "userLevelId='" + technicien.userLevelId + "',";

                    sql = sql + "userLevelName=@userLevelName,";
                    sql = sql + "LastUpdated=@LastUpdated,";

                    sql = sql + "LastUpdatedId='" + technicien.LastUpdatedId + "',";

                    sql = sql + "LastUpdatedName=@LastUpdatedName,";
                    sql = sql + "StartDate=@StartDate,";
                    sql = sql + "EndDate=@EndDate,";
                    sql = sql + "Extra=@Extra";

                    sql = sql + " WHERE (compteur=" + technicien.compteur + ");";

                    System.Data.SqlClient.SqlCommand mycommand = new System.Data.SqlClient.SqlCommand(sql);

                    // A null string or date property assigned as a parameter value is not
                    // converted to DBNull here.
                    mycommand.Parameters.Add("@TechnicienFullName", System.Data.SqlDbType.NVarChar, 512).Value = technicien.TechnicienFullName;
                    mycommand.Parameters.Add("@userLevelName", System.Data.SqlDbType.NVarChar, 512).Value = technicien.userLevelName;

                    mycommand.Parameters.Add("@LastUpdated", System.Data.SqlDbType.DateTime).Value = technicien.LastUpdated;
                    mycommand.Parameters.Add("@LastUpdatedName", System.Data.SqlDbType.NVarChar, 512).Value = technicien.LastUpdatedName;
                    mycommand.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value = technicien.StartDate;
                    mycommand.Parameters.Add("@EndDate", System.Data.SqlDbType.DateTime).Value = technicien.EndDate;
                    mycommand.Parameters.Add("@Extra", System.Data.SqlDbType.Text).Value = technicien.Extra;
                    mycommand.Connection = myConnection;
                    mycommand.ExecuteNonQuery();
                    mycommand.Dispose();

                    // The object is returned unchanged, and the number of affected rows is not
                    // checked, so an unknown compteur still counts as success.
                    return technicien;                  
                }
            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("EveryWhereTechnicienUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // This line is reached only after an exception, because the connection object is never
            // null once constructed.
            return null;
        }


        /// <summary>
        /// Deletes the EveryWhereTechniciens row whose compteur equals id. A missing id affects
        /// nothing and raises no error, and failures are reported only through error and the log.
        /// </summary>
        public void EveryWhereTechnicienDeleteSQL(int id)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql = "DELETE FROM EveryWhereTechniciens WHERE (compteur=" + id + ");";

                    System.Data.SqlClient.SqlCommand mycommand = new System.Data.SqlClient.SqlCommand(sql);
                    mycommand.Connection = myConnection;
                    mycommand.ExecuteNonQuery();
                    mycommand.Dispose();
                }
            }

            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("EveryWhereTechnicienDeleteSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts a new EveryWhereTechniciens row from the object, then sets technicien.compteur
        /// to the key the database generated. It returns the updated object, or null if anything
        /// fails.
        /// </summary>
        public EveryWhereTechnicien EveryWhereTechnicienAddSQL(EveryWhereTechnicien technicien)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "INSERT INTO EveryWhereTechniciens(";
                    sql = sql + "TechnicienId, ";
                    sql = sql + "TechnicienFullName, ";
                    sql = sql + "userLevelId, ";
                    sql = sql + "userLevelName, ";
                    sql = sql + "Created, ";
                    sql = sql + "CreatedId, ";
                    sql = sql + "CreatedName, ";
                    sql = sql + "LastUpdated, ";
                    sql = sql + "LastUpdatedId, ";
                    sql = sql + "LastUpdatedName, ";
                    sql = sql + "StartDate, ";
                    sql = sql + "EndDate, ";
                    sql = sql + "Extra";

                    sql = sql + ") VALUES (";
                    sql = sql + "'" + technicien.TechnicienId + "',";

                    sql = sql + "@TechnicienFullName,";

                    sql = sql + "'" + technicien.userLevelId + "',";

                    sql = sql + "@userLevelName,";
                    sql = sql + "@Created,";

                    sql = sql + "'" + technicien.CreatedId  + "',";

                    sql = sql + "@CreatedName,";
                    sql = sql + "@LastUpdated,";

                    sql = sql + "'" + technicien.LastUpdatedId + "',";

                    sql = sql + "@LastUpdatedName,";



                    sql = sql + "@StartDate,";
                    sql = sql + "@EndDate,";
                    sql = sql + "@Extra";
                    sql = sql + ");";

                    System.Data.SqlClient.SqlCommand mycommand = new System.Data.SqlClient.SqlCommand(sql);

                    mycommand.Parameters.Add("@TechnicienFullName", System.Data.SqlDbType.NVarChar, 512).Value = technicien.TechnicienFullName;
                    mycommand.Parameters.Add("@userLevelName", System.Data.SqlDbType.NVarChar, 512).Value = technicien.userLevelName;

                    mycommand.Parameters.Add("@Created", System.Data.SqlDbType.DateTime).Value = technicien.Created;
                    mycommand.Parameters.Add("@CreatedName", System.Data.SqlDbType.NVarChar, 512).Value = technicien.CreatedName;
                    mycommand.Parameters.Add("@LastUpdated", System.Data.SqlDbType.DateTime).Value = technicien.LastUpdated;
                    mycommand.Parameters.Add("@LastUpdatedName", System.Data.SqlDbType.NVarChar, 512).Value = technicien.LastUpdatedName;

                    mycommand.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value = technicien.StartDate;
                    mycommand.Parameters.Add("@EndDate", System.Data.SqlDbType.DateTime).Value = technicien.EndDate;
                    mycommand.Parameters.Add("@Extra", System.Data.SqlDbType.Text).Value = technicien.Extra;

                    mycommand.Connection = myConnection;
                    mycommand.ExecuteNonQuery();

                    // Select @@Identity runs on the same open connection right after the insert,
                    // which is what lets it return this insert's identity value. It reuses the
                    // command object, whose parameters are still attached but are not referenced
                    // by the new text.
                    sql = "Select @@Identity";
                    mycommand.CommandText = sql; 
                    technicien.compteur = Convert.ToInt32(mycommand.ExecuteScalar());
                    mycommand.Dispose();

                    return technicien;
                }
            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("EveryWhereTechnicienAddSQL exception: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return null;
        }


        /// <summary>
        /// A compteur of 0 marks an object not yet stored, so it is inserted and receives its new
        /// key. Any other value is treated as an existing row and updated. Both paths return null
        /// on failure.
        /// </summary>
        public EveryWhereTechnicien updateOrCreateEveryWhereTechnicienSQL(EveryWhereTechnicien technicien)
        {
            if (technicien.compteur != 0)
            {
                return EveryWhereTechnicienUpdateSQL(technicien);
            }
            else
            {
                return EveryWhereTechnicienAddSQL(technicien);
            }
        }



    }
}
