/*
 * Maintains the application's SQL Server data. It adds and deletes IPTV channel rows, empties most
 * tables while keeping one company, reads the logical file names inside a backup, and keeps dated
 * file copies of the database in a backups folder. It also sets masterLevel on schedule levels and
 * media items, and reads and writes EveryWhereTechniciens rows. Most database methods open their
 * own connection, close it in finally, and on failure store the exception message in the shared
 * error field instead of throwing, so callers must check error or a null or empty result.
 * backupDatabaseSQL always runs the backup cleanup before making the day's copy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Management;
using System.Management.Automation;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Windows;


using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32.TaskScheduler;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using System.Net.Http;
using System.Windows.Documents;
using System.Windows.Controls;
using Microsoft.PowerShell.Commands;
using System.Security.Cryptography;



namespace QuaviZo.sources
{
    public partial class BraraLinLocalDatabase
    {
        /// <summary>
        /// Deletes the IPTVChannels row whose compteur equals id, on a connection the caller has
        /// already opened and still owns. It neither opens, closes nor catches, so any SQL error
        /// reaches the caller. An id with no matching row deletes nothing and raises no error.
        /// </summary>
        public void TVTIPTVChannelDelete1SQL(ref SqlConnection myConnection, int id)
        {
            string TVTCommandText;

            TVTCommandText = "DELETE FROM IPTVChannels WHERE (((IPTVChannels.compteur)=" + id.ToString() + "));";
            SqlCommand myCommand = new SqlCommand(TVTCommandText);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            myCommand.Dispose();

        }
        /// <summary>
        /// Opens a fresh connection and runs TVTIPTVChannelDelete1SQL on it. A failure in the open
        /// or the delete is not thrown but leaves its message in error, and the finally block
        /// closes and disposes the connection whether or not the delete ran.
        /// </summary>
        public void TVTIPTVChannelDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    TVTIPTVChannelDelete1SQL(ref myConnection, id);

                }
            }
            catch (Exception err)
            {
                error = err.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    // Close is called only when the connection reached Open, because Open() itself
                    // may have thrown and left it closed; Dispose runs in both cases.
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }
        }
        /// <summary>
        /// Inserts one channel and writes the generated key back into user.compteur, so the
        /// caller's object changes on success. On failure compteur keeps its old value and error
        /// holds the message.
        /// </summary>
        public void TVTIPTVChannelAddSQL(IPTVChannel user)
        {
            SqlConnection myConnection = null;

            try
            {
                string TVTCommandText;

                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    TVTCommandText = "INSERT INTO IPTVChannels([name],[logo],[number]) VALUES (";

                    TVTCommandText += "@name,";
                    TVTCommandText += "@logo,";
                    TVTCommandText += "@number);";
                    
                    // The log line is written before the null check below, so a null name logs as
                    // the bare prefix.
                    AjouteDebugSQL("TVTIPTVChannelAdd:" + user.name);
                    // A null name or logo is replaced with an empty string on the caller's object
                    // itself. The NVarChar(50) parameters therefore never carry null, and the
                    // stored columns get "" rather than NULL.
                    if (user.name == null) user.name = "";
                    if (user.logo == null) user.logo = "";
                    SqlCommand myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = user.name;
                    myCommand.Parameters.Add("@logo", SqlDbType.NVarChar, 50).Value = user.logo;
                    // number is sent as its string form through AddWithValue, which infers an
                    // NVarChar parameter from a string value.
                    myCommand.Parameters.AddWithValue("@number", user.number.ToString());
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // on récupére le compteur automatique
                    TVTCommandText = "Select @@Identity";
                    // The same command and the same still-open connection are reused for the
                    // identity query, because @@Identity is scoped to the session. It must run
                    // after the INSERT and before the connection is closed in finally.
                    myCommand.CommandText = TVTCommandText;
                    // The scalar is converted to int. For example, if the inserted row received
                    // key 42, user.compteur becomes 42.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();

                }
            }
            catch (Exception err)
            {
                error = err.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }

        }


        /// <summary>
        /// Databases part
        /// </summary>

        private DatabaseFileList GetDatabaseFileList(string connectionString, string localDatabasePath)
        {
            // Runs RESTORE FILELISTONLY against the backup at localDatabasePath, which lists the
            // files stored in that backup without restoring anything. The LogicalName of the data
            // row goes into DataName and that of the log row into LogName. Returns null, with
            // error set and logged, when the connection, query or read fails.
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    // The backup path goes in as a parameter, so it is passed to the server as a
                    // value rather than as part of the statement text.
                    string fileListQuery = "RESTORE FILELISTONLY FROM DISK = @localDatabasePath";

                    connection.Open();

                    using (SqlCommand command = new SqlCommand(fileListQuery, connection))
                    {
                        command.CommandType = CommandType.Text;
                        command.Parameters.AddWithValue("@localDatabasePath", localDatabasePath);

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            DatabaseFileList fileList = new DatabaseFileList();

                            while (reader.Read())
                            {
                                string type = reader["Type"].ToString();
                                // Rows with any other Type are ignored. If a backup holds several
                                // data or log files, each later row of that type overwrites the
                                // earlier name, so only the last one read is kept.
                                switch (type)
                                {
                                    case "D": // Database
                                        fileList.DataName = reader["LogicalName"].ToString();
                                        break;
                                    case "L": // Log
                                        fileList.LogName = reader["LogicalName"].ToString();
                                        break;
                                }
                            }

                            // The list is returned only after every row has been read. If there
                            // was no D or no L row, that property keeps whatever default
                            // DatabaseFileList gives it.
                            return fileList;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("GetDatabaseFileList error:" + error);
            }
            // Reached only through the catch, so null always means the file list could not be
            // read.
            return null;
            }

        /// <summary>
        /// Empties almost every application table on a single connection, keeping only the
        /// Companies row and the mainOptions rows whose company id equals myCompanyID. The
        /// statements run one at a time outside any transaction. If one fails, the tables already
        /// cleared stay empty, the remaining deletes are skipped, and the message is stored in
        /// error and logged.
        /// </summary>
        public void resetDatabaseSQL(int myCompanyID)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string TVTCommandText;

                    // on supprime tous les elements

                    TVTCommandText = "DELETE FROM EmergencyTimes;";
                    SqlCommand myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    TVTCommandText = "DELETE FROM MediaItems;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // on supprime tous les Renseignements
                    TVTCommandText = "DELETE FROM RensDate;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    TVTCommandText = "DELETE FROM RensNum;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    TVTCommandText = "DELETE FROM RensString;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    TVTCommandText = "DELETE FROM RensMemo;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    TVTCommandText = "DELETE FROM Schedules;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // on supprime toutes les groupes
                    TVTCommandText = "DELETE FROM ScheduleLevels;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    TVTCommandText = "DELETE FROM ScheduleGroups;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    TVTCommandText = "DELETE FROM ScheduleElements;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    TVTCommandText = "DELETE FROM ScheduleElementItems;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // on supprime tous les utilisateurs
                    TVTCommandText = "DELETE FROM Companies WHERE ((Companies.companyID)<>" + myCompanyID.ToString() + ");";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // users is cleared entirely, with no company filter, unlike Companies and
                    // mainOptions.
                    TVTCommandText = "DELETE FROM users;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    TVTCommandText = "DELETE FROM logs;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    TVTCommandText = "DELETE FROM logsStats;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    TVTCommandText = "DELETE  FROM usersLog;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    TVTCommandText = "DELETE FROM usersOptions;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // les Options
                    TVTCommandText = "DELETE FROM mainOptions WHERE ((mainOptions.company_ID)<>" + myCompanyID.ToString() + ");";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // le journal
                    TVTCommandText = "DELETE FROM Journal;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // le journal
                    TVTCommandText = "DELETE FROM JournalModif;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();


                    TVTCommandText = "DELETE FROM Jobs;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    TVTCommandText = "DELETE FROM masterDBKeywords;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    TVTCommandText = "DELETE FROM Computers;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    TVTCommandText = "DELETE FROM ComputersStates;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    TVTCommandText = "DELETE FROM ComputersProblems;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    TVTCommandText = "DELETE FROM databaseValidation;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // This is the last delete, so reaching the end of the block means every
                    // statement above succeeded.
                    TVTCommandText = "DELETE FROM MediasDatabases;";
                    myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (Exception err)
            {
                error = err.Message;
                AjouteDebugSQL("resetDatabaseCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }
        }

        /// <summary>
        /// Short alias that forwards unchanged to cleanBackupDatabaseSQL; backupDatabaseSQL calls
        /// this form.
        /// </summary>
        public void cleanBackupDatabase(string databasePath, string databaseName) => cleanBackupDatabaseSQL(databasePath, databaseName);

        /// <summary>
        /// Prunes dated copies in databasePath\backups that are named from the database name, a
        /// date and TVT.extDB. It checks the days from three to thirty days ago and deletes all but
        /// the most recent copy found. Copies from today and the two previous days are never looked
        /// at. Any failure, including one from a name without a dot, is only logged, and error is
        /// not set.
        /// </summary>
        public void cleanBackupDatabaseSQL(string databasePath, string databaseName)
        {
            try
            {
                List<string> backupList = new List<string>() ;

                DateTime DateBegin = System.DateTime.Now;

                // The name is split at its last dot: for "main.mdf", id is 4 and baseName is
                // "main". With no dot, LastIndexOf returns -1, Substring(0, -1) throws, and the
                // catch logs it. The backup file's extension comes from TVT.extDB, not from the
                // part after the dot.
                int id = databaseName.LastIndexOf(".");
                string ext = databaseName.Substring(id + 1);
                string baseName = databaseName.Substring(0, id);
                // on  recherche les fichier 2 jours avant
                TimeSpan dayDuration = new TimeSpan(2, 0, 0, 0);

                // The cursor starts two days back. Because the loop subtracts another day before
                // its first check, the first date tested is three days ago.
                DateBegin = DateBegin.Subtract(dayDuration);

                // Steps back one day on each of 28 passes. With today as day D, the files checked
                // are for D-3, D-4, and so on down to D-30, so backupList is in newest-first
                // order. Copies older than D-30 are never checked or deleted.
                for (int i = 0; i < 28; i++)
                {
                    dayDuration = new TimeSpan(1, 0, 0, 0);
                    DateBegin = DateBegin.Subtract(dayDuration);

                    string file = "";
                    file = baseName + "-" + DateBegin.ToString("yyyy-MM-dd") + "."+ TVT.extDB;
                    string source = databasePath + "\\backups\\" + file;
                    if (File.Exists(source))
                    {
                        backupList.Add(source);

                    }
                }
                // With zero or one file found nothing is deleted. Otherwise index 0, the newest,
                // is kept: files found for D-3, D-5 and D-9 leave only D-3.
                if (backupList.Count > 1)
                {
                    // on supprime tous sauf le plus récent
                    for (int i = 1; i < backupList.Count; i++)
                    {
                        // If one File.Delete throws, the catch ends the loop and the remaining
                        // older files stay on disk.
                        File.Delete(backupList[i]);

                    }
                }

            }
            catch (Exception err)
            {
                AjouteDebugSQL("backupDatabase error:" + err.Message);

            }


        }
        
        
        /// <summary>
        /// Makes at most one copy of the database file per day in databasePath\backups, after first
        /// pruning older copies. The cleanup call is outside this try but catches its own errors.
        /// Failures here are only logged, and error is not set.
        /// </summary>
        public void backupDatabaseSQL(string databasePath, string databaseName)
        {
            cleanBackupDatabase(databasePath, databaseName);
            try
            {
                DateTime DateBegin = System.DateTime.Now;

                int id = databaseName.LastIndexOf(".");
                string ext = databaseName.Substring(id + 1);
                string baseName = databaseName.Substring(0, id);

                // Uses the same naming scheme as the cleanup, so a copy made today is among the
                // candidates the cleanup checks from three days later onward. For "main.mdf", the
                // copy is backups\main-yyyy-MM-dd with today's date, followed by a dot and
                // TVT.extDB.
                string file = baseName + "-" + DateBegin.ToString("yyyy-MM-dd") + "."+ TVT.extDB;
                string target = databasePath + "\\backups\\" + file;
                string source = databasePath + "\\" + databaseName;

                // If today's copy already exists, nothing is copied, so later calls on the same
                // day keep the first copy rather than refreshing it.
                if (!File.Exists(target))
                {
                    // TVT.creeTousDirectory is called with the target file path before the copy.
                    // If File.Copy throws, for example because the source file is in use, the copy
                    // is skipped and the catch only logs it.
                    TVT.creeTousDirectory(target);
                    File.Copy(source, target, true);

                }

            }
            catch (Exception err)
            {
                AjouteDebugSQL("backupDatabase error:" + err.Message);

            }
        }


        /// <summary>
        /// Sets masterLevel on the ScheduleLevels row whose compteur matches. The level is written
        /// into the statement as a quoted literal such as '3'. A compteur with no matching row
        /// changes zero rows and raises no error.
        /// </summary>
        public void updateSLLEltSQL(int compteur, int level)
        {

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string TVTCommandText;
                    TVTCommandText = "UPDATE ScheduleLevels SET ScheduleLevels.[masterLevel]='" + level.ToString() + "' WHERE ((ScheduleLevels.[compteur])=" + compteur.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (Exception err)
            {
                // The message is logged and also stored in error, so callers can see the failure
                // without reading the log.
                if (err.Message != null) AjouteDebugSQL("updateSLLEltSQL error:" + err.Message);
                    error = err.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }
        }

        /// <summary>
        /// Same update as updateSLLEltSQL, applied to the MediaItems row with the given compteur.
        /// </summary>
        public void updateMILEltSQL(int compteur, int level)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string TVTCommandText;
                    TVTCommandText = "UPDATE MediaItems SET MediaItems.[masterLevel]='" + level.ToString() + "' WHERE ((MediaItems.[compteur])=" + compteur.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception err)
            {
                if (err.Message != null) AjouteDebugSQL("updateMILEltSQL error:" + err.Message);
                error = err.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }
        }

        /// <summary>
        /// Reads EveryWhereTechniciens rows over myConnectionStringRead, with mode choosing which
        /// column id is matched against. Returns an empty list when nothing matches or the
        /// connection fails. If reading fails part way, the rows read so far are still returned,
        /// with error set and logged.
        /// </summary>
        public List<EveryWhereTechnicien> getEveryWhereTechnicienSQL(int id, string filter = "", int mode = 0)
        {
            List<EveryWhereTechnicien> listeTechnicien = new List<EveryWhereTechnicien>();

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string TVTCommandText;
                    // Mode 1 matches TechnicienId with the latest start first, mode 2 matches
                    // userLevelId, mode 3 matches the row key compteur, and mode 4 keeps one
                    // technician's entries active today. Any other value, including the default 0,
                    // returns every row.
                    switch (mode)
                    {
                        case 1:
                            TVTCommandText = "SELECT * FROM EveryWhereTechniciens WHERE TechnicienId=" + id.ToString() + " ORDER BY StartDate DESC;";
                            break;
                        case 2:
                            TVTCommandText = "SELECT * FROM EveryWhereTechniciens WHERE userLevelId=" + id.ToString() + " ORDER BY TechnicienId DESC;";
                            break;
                        case 3:
                            TVTCommandText = "SELECT * FROM EveryWhereTechniciens WHERE compteur=" + id.ToString() + " ORDER BY TechnicienId DESC;";
                            break;
                        case 4:
                            DateTime currentDate = DateTime.Now.Date;
                            // Compares against midnight today, and DATEADD makes EndDate inclusive
                            // for its whole day. An EndDate of midnight on day X still matches on
                            // day X, since midnight X is before X+1. A StartDate later today, such
                            // as 09:00, is not yet matched, because midnight today is before
                            // 09:00.
                            TVTCommandText = "SELECT * FROM EveryWhereTechniciens WHERE TechnicienId=" + id.ToString() + " AND StartDate <= @CurrentDate AND @CurrentDate < DATEADD(day, 1, EndDate) ORDER BY StartDate DESC;";
                            break;
                        default:
                            TVTCommandText = "SELECT * FROM EveryWhereTechniciens ORDER BY TechnicienId, StartDate DESC;";
                            break;
                    }

                    SqlCommand myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    // The parameter is added only for mode 4, since only that statement text
                    // references @CurrentDate.
                    if (mode == 4)
                    {
                        myCommand.Parameters.AddWithValue("@CurrentDate", DateTime.Now.Date);
                    }
                    SqlDataReader dr = myCommand.ExecuteReader();

                    // Columns are read by ordinal 0 to 13, so the mapping relies on SELECT *
                    // returning them in the order compteur, TechnicienId, and so on through Extra.
                    // NULL columns leave that field at the object's default.
                    while (dr.Read())
                    {
                        EveryWhereTechnicien technicien = new EveryWhereTechnicien();
                        if (!dr.IsDBNull(0)) technicien.compteur = dr.GetInt32(0);
                        if (!dr.IsDBNull(1)) technicien.TechnicienId = dr.GetInt32(1);
                        if (!dr.IsDBNull(2)) technicien.TechnicienFullName = dr.GetString(2);
                        if (!dr.IsDBNull(3)) technicien.userLevelId = dr.GetInt32(3);
                        if (!dr.IsDBNull(4)) technicien.userLevelName = dr.GetString(4);
                        if (!dr.IsDBNull(5)) technicien.Created = dr.GetDateTime(5);
                        if (!dr.IsDBNull(6)) technicien.CreatedId = dr.GetInt32(6);
                        if (!dr.IsDBNull(7)) technicien.CreatedName = dr.GetString(7);
                        if (!dr.IsDBNull(8)) technicien.LastUpdated = dr.GetDateTime(8);
                        if (!dr.IsDBNull(9)) technicien.LastUpdatedId = dr.GetInt32(9);
                        if (!dr.IsDBNull(10)) technicien.LastUpdatedName = dr.GetString(10);
                        if (!dr.IsDBNull(11)) technicien.StartDate = dr.GetDateTime(11);
                        if (!dr.IsDBNull(12)) technicien.EndDate = dr.GetDateTime(12);
                        if (!dr.IsDBNull(13)) technicien.Extra = dr.GetString(13);


                        listeTechnicien.Add(technicien);
                    }


                    // The reader is closed before the finally block closes its connection.
                    dr.Close();
                    dr.Dispose();
                }
            }
            catch (Exception err)
            {
                error = err.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }
            return listeTechnicien;
        }

        /// <summary>
        /// Rewrites the editable columns of the row whose compteur matches, leaving Created,
        /// CreatedId and CreatedName untouched. Returns the same object on success, even when no
        /// row matched, or null on failure with error set and logged.
        /// </summary>
        public EveryWhereTechnicien EveryWhereTechnicienUpdateSQL(EveryWhereTechnicien technicien)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string TVTCommandText;
                    TVTCommandText = "UPDATE EveryWhereTechniciens SET ";
                    // Integer fields are placed in the statement text as quoted literals, while
                    // strings and dates go through parameters.
                    TVTCommandText += "TechnicienId='" + technicien.TechnicienId.ToString() + "',";
                    TVTCommandText += "TechnicienFullName=@TechnicienFullName,";
                    TVTCommandText += "userLevelId='" + technicien.userLevelId.ToString() + "',";
                    TVTCommandText += "userLevelName=@userLevelName,";
                    TVTCommandText += "LastUpdated=@LastUpdated,";
                    TVTCommandText += "LastUpdatedId='" + technicien.LastUpdatedId.ToString() + "',";
                    TVTCommandText += "LastUpdatedName=@LastUpdatedName,";
                    TVTCommandText += "StartDate=@StartDate,";
                    TVTCommandText += "EndDate=@EndDate,";
                    TVTCommandText += "Extra=@Extra";
                    TVTCommandText += " WHERE (compteur=" + technicien.compteur.ToString() + ");";

                    SqlCommand myCommand = new SqlCommand(TVTCommandText);
                    // A null string is bound as DBNull, so the column is set to NULL rather than
                    // the bind failing; Extra is bound as SqlDbType.Text.
                    myCommand.Parameters.Add("@TechnicienFullName", SqlDbType.NVarChar, 512).Value = (object)technicien.TechnicienFullName ?? DBNull.Value;
                    myCommand.Parameters.Add("@userLevelName", SqlDbType.NVarChar, 512).Value = (object)technicien.userLevelName ?? DBNull.Value;
                    // SqlDbType.DateTime cannot hold dates before 1753. An unset DateTime (year 1)
                    // therefore makes ExecuteNonQuery throw, and the method returns null with the
                    // overflow message in error.
                    myCommand.Parameters.Add("@LastUpdated", SqlDbType.DateTime).Value = technicien.LastUpdated;
                    myCommand.Parameters.Add("@LastUpdatedName", SqlDbType.NVarChar, 512).Value = (object)technicien.LastUpdatedName ?? DBNull.Value;
                    myCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = technicien.StartDate;
                    myCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = technicien.EndDate;
                    myCommand.Parameters.Add("@Extra", SqlDbType.Text).Value = (object)technicien.Extra ?? DBNull.Value;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                    return technicien;
                }
            }
            catch (Exception err)
            {
                error = err.Message;
                AjouteDebugSQL("EveryWhereTechnicienUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }
            return null;
        }

        /// <summary>
        /// Deletes the row whose compteur equals id. No match deletes nothing and raises no error;
        /// failures are stored in error and logged.
        /// </summary>
        public void EveryWhereTechnicienDeleteSQL(int id)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string TVTCommandText;
                    TVTCommandText = "DELETE FROM EveryWhereTechniciens WHERE (compteur=" + id.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception err)
            {
                error = err.Message;
                AjouteDebugSQL("EveryWhereTechnicienDeleteSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }
        }

        public EveryWhereTechnicien EveryWhereTechnicienAddSQL(EveryWhereTechnicien technicien)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string TVTCommandText;

                    TVTCommandText = "INSERT INTO EveryWhereTechniciens(TechnicienId, TechnicienFullName, userLevelId, userLevelName, Created, CreatedId, CreatedName, LastUpdated, LastUpdatedId, LastUpdatedName, StartDate, EndDate, Extra) VALUES (";
                    TVTCommandText += "'" + technicien.TechnicienId.ToString() + "',";
                    TVTCommandText += "@TechnicienFullName,";
                    TVTCommandText += "'" + technicien.userLevelId.ToString() + "',";
                    TVTCommandText += "@userLevelName,";
                    TVTCommandText += "@Created,";
                    TVTCommandText += "'" + technicien.CreatedId.ToString() + "',";
                    TVTCommandText += "@CreatedName,";
                    TVTCommandText += "@LastUpdated,";
                    TVTCommandText += "'" + technicien.LastUpdatedId.ToString() + "',";
                    TVTCommandText += "@LastUpdatedName,";
                    TVTCommandText += "@StartDate,";
                    TVTCommandText += "@EndDate,";
                    TVTCommandText += "@Extra);";
                    
                    SqlCommand myCommand = new SqlCommand(TVTCommandText);
                    myCommand.Parameters.Add("@TechnicienFullName", SqlDbType.NVarChar, 512).Value = (object)technicien.TechnicienFullName ?? DBNull.Value;
                    myCommand.Parameters.Add("@userLevelName", SqlDbType.NVarChar, 512).Value = (object)technicien.userLevelName ?? DBNull.Value;
                    myCommand.Parameters.Add("@Created", SqlDbType.DateTime).Value = technicien.Created;
                    myCommand.Parameters.Add("@CreatedName", SqlDbType.NVarChar, 512).Value = (object)technicien.CreatedName ?? DBNull.Value;
                    myCommand.Parameters.Add("@LastUpdated", SqlDbType.DateTime).Value = technicien.LastUpdated;
                    myCommand.Parameters.Add("@LastUpdatedName", SqlDbType.NVarChar, 512).Value = (object)technicien.LastUpdatedName ?? DBNull.Value;
                    myCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = technicien.StartDate;
                    myCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = technicien.EndDate;
                    myCommand.Parameters.Add("@Extra", SqlDbType.Text).Value = (object)technicien.Extra ?? DBNull.Value;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // Must follow the INSERT on this same connection, as in TVTIPTVChannelAddSQL,
                    // for @@Identity to refer to this session.
                    TVTCommandText = "Select @@Identity";
                    myCommand.CommandText = TVTCommandText;
                    technicien.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                    return technicien;
                }
            }
            catch (Exception err)
            {
                error = err.Message;
                AjouteDebugSQL("EveryWhereTechnicienAddSQL exception: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }
            return null;
        }

        /// <summary>
        /// A compteur of zero marks a technician not yet stored: zero goes to the insert, which
        /// fills compteur, and any other value, negative included, goes to the update. Both return
        /// null on failure.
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
