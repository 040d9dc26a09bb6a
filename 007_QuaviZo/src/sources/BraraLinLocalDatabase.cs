/*
 * Stores schedules, their elements (ScheduleElements rows), the items of each element
 * (ScheduleElementItems rows), schedule levels and log rows in SQL Server through ADO.NET, and
 * moves whole subtrees between levels by copy, export and import. Most public methods come in two
 * forms: one opens its own connection, calls the overload that takes an already open SqlConnection
 * by ref, stores any exception message in the shared error field and closes the connection in
 * finally; the ref overloads leave errors and the connection's lifetime to their caller. New rows
 * are usually written in two steps, an INSERT followed by reading back the generated key, then an
 * UPDATE that writes every column. Import and copy rebuild a tree top-down, levels then schedules
 * then elements then items, because each child row needs the newly generated key of its parent,
 * and tempId fields carry the old keys so those parents can be found.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Security.Principal;


using QuaviZo.sources;

namespace QuaviZo.sources {
    public partial class BraraLinLocalDatabase {


        //*******************************************************************
        public Schedule readScheduleSQL(SqlDataReader myReader)
        {
            // Columns are read by position 0 to 7, so this needs a reader over SELECT Schedules.*
            // with the table's columns in that order; only column 7 is checked for NULL, and a
            // NULL in any of the others makes the typed getter throw. The two "Trouve" fields are
            // reset to 0 on every row read.
            Schedule s = new Schedule();
            s.CompteurS = myReader.GetInt32(0);
            s.SName = myReader.GetString(1);
            s.SDay = myReader.GetDateTime(2);
            s.SDefaultSchedule = myReader.GetInt32(3);
            s.SType = myReader.GetInt32(4);
            s.SDValid = myReader.GetDateTime(5);
            s.SLevel = myReader.GetInt32(6);
            if (!myReader.IsDBNull(7)) s.lastModified = myReader.GetDateTime(7);
            s.STypeTrouve = 0;
            s.TrouveCompteurS = 0;
            return s;
        }

        /// <summary>
        /// Inserts s on the caller's open connection and writes the generated key back into
        /// s.CompteurS through ref. A non-zero idUser also adds a log row; a failure while logging
        /// is swallowed so that it never undoes or hides the insert, while a failure of the insert
        /// itself reaches the caller.
        /// </summary>
        public void creeScheduleSQL(ref SqlConnection myConnection, ref Schedule s, int idUser)
        {

            // Parameters are bound by name, so the order of the Add calls below does not have to
            // match this column list.
            string sql = "INSERT INTO Schedules([SName],[SDay],[SDefaultSchedule],[SType],[SDValid],[lastModifiedDate],[SLevel]) VALUES (";
            sql = sql + "@SName,";
            sql = sql + "@maDate1,";
            sql = sql + "@SDefaultSchedule,";
            sql = sql + "@SType,";
            sql = sql + "@maDate2,";
            sql = sql + "@maDate3,";          
            sql = sql + "@SLevel);";

            // The null name is replaced in s itself, so after the call the caller's object also
            // holds an empty string rather than null.
            if (s.SName == null) s.SName = "";

            SqlCommand myCommand = new SqlCommand(sql);
            myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = s.SDay;
            myCommand.Parameters.Add("@maDate2", System.Data.SqlDbType.DateTime).Value = s.SDValid;
            // lastModifiedDate is always stamped with the local clock at write time, whatever
            // s.lastModified holds.
            myCommand.Parameters.Add("@maDate3", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            // With an explicit size of 50, a longer name is cut to its first 50 characters when
            // the value is sent.
            myCommand.Parameters.Add("@SName",SqlDbType.NVarChar,50).Value = s.SName;
            myCommand.Parameters.Add("@SDefaultSchedule", SqlDbType.Int).Value = s.SDefaultSchedule;
            myCommand.Parameters.Add("@SType", SqlDbType.Int).Value = s.SType;
            myCommand.Parameters.Add("@SLevel", SqlDbType.Int).Value = s.SLevel;

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            // The same command is reused for the key query, on the same connection and session as
            // the INSERT; the parameters still attached are ignored by this text.
            sql = "Select @@Identity";
            myCommand.CommandText = sql;

            // @@Identity comes back as a decimal, hence Convert.ToInt32 rather than a cast.
            s.CompteurS = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();

            // An idUser of 0 is how internal callers such as the import ask for no log row.
            if (idUser != 0)
            {
                try
                {
                    logs myLogs = new logs();
                    myLogs.dt = DateTime.Now;
                    myLogs.idElt = s.CompteurS;
                    myLogs.idUser = idUser;
                    myLogs.type = (int)(logType.ADDSCHEDULE);
                    // The French culture with the dd/MM/yyyy pattern gives day and month as two
                    // digits and a four-digit year, separated by slashes, whatever the machine's
                    // own culture is.
                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                    myLogs.Param1 = "create schedule name=" + s.SName + " date=" + s.SDay.ToString("dd/MM/yyyy", culture) + ",level="+s.SLevel.ToString();
                    logsInsertSQL(myConnection, myLogs);
                }
                catch 
                {
                }
            }
        }

        /// <summary>
        /// Opens a connection on the read connection string only to touch one schedule's
        /// lastModifiedDate; an id of 0 or less returns before any connection is opened.
        /// </summary>
        public void updateScheduleLastModifiedSQL(int id, DateTime dt)
        {
            if (id <= 0) return;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    updateScheduleLastModifiedSQL(ref myConnection, id, dt);
                }
            }
            catch (Exception e)
            {
                // The inner overload catches its own SQL errors, so this catch mostly sees
                // failures to open the connection.
                error = e.Message;
                AjouteDebugSQL("updateScheduleLastModifiedSQL error1:" + e.Message);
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
        /// Sets lastModifiedDate of schedule id to dt on the caller's connection. Errors are only
        /// written to the debug output and are not stored in error, so callers cannot tell a failed
        /// touch from a successful one.
        /// </summary>
        public void updateScheduleLastModifiedSQL(ref SqlConnection myConnection, int id, DateTime dt)
        {
            if (id <= 0) return;
            AjouteDebugSQL("updateScheduleLastModifiedSQL id=" + id.ToString());
            try
            {
                string sql = "UPDATE Schedules SET Schedules.[lastModifiedDate]=@maDate";
                sql = sql + " WHERE ((Schedules.CompteurS)=@CompteurS);";

                SqlCommand myCommand = new SqlCommand(sql);
                myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;
                myCommand.Parameters.Add("@CompteurS", SqlDbType.Int).Value = id;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                AjouteDebugSQL("updateScheduleLastModifiedSQL error:" + e.Message);
            }
        }

        /// <summary>
        /// Rewrites every column of the row whose key is s.CompteurS, including a fresh
        /// lastModifiedDate. If no row has that key the UPDATE changes nothing and no error is
        /// raised. SQL errors propagate to the caller; only the logging step swallows its own
        /// failure.
        /// </summary>
        public void updateScheduleSQL(ref SqlConnection myConnection, ref Schedule s, int idUser)
        {
            string sql = "UPDATE Schedules SET Schedules.[SName]=@SName,";
            sql = sql + " Schedules.[SDay]=@maDate1,";
            sql = sql + " Schedules.[SDefaultSchedule]=@SDefaultSchedule,";
            sql = sql + " Schedules.[SType]=@SType,";
            sql = sql + " Schedules.[SDValid]=@maDate2,";
            sql = sql + " Schedules.[lastModifiedDate]=@maDate3,";         
            sql = sql + " Schedules.[SLevel]=@SLevel";
            sql = sql + " WHERE ((Schedules.CompteurS)=@CompteurS);";

            if (s.SName == null) s.SName = "";


            SqlCommand myCommand = new SqlCommand(sql);
            myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = s.SDay;
            myCommand.Parameters.Add("@maDate2", System.Data.SqlDbType.DateTime).Value = s.SDValid;
            myCommand.Parameters.Add("@maDate3", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            myCommand.Parameters.Add("@SName", System.Data.SqlDbType.NVarChar,50).Value = s.SName;
            myCommand.Parameters.Add("@SDefaultSchedule", SqlDbType.Int).Value = s.SDefaultSchedule;
            myCommand.Parameters.Add("@SType", SqlDbType.Int).Value = s.SType;
            myCommand.Parameters.Add("@SLevel", SqlDbType.Int).Value = s.SLevel;
            // The key is the only WHERE condition, so CompteurS must already hold the row's real
            // key, as set by creeScheduleSQL or read by readScheduleSQL.
            myCommand.Parameters.Add("@CompteurS", SqlDbType.Int).Value = s.CompteurS;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            if (idUser != 0)
            {
                try
                {
                    logs myLogs = new logs();
                    myLogs.dt = DateTime.Now;
                    myLogs.idElt = s.CompteurS;
                    myLogs.idUser = idUser;
                    myLogs.type = (int)(logType.ADDSCHEDULE);
                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                    myLogs.Param1 = "update schedule " + s.SName + " date=" + s.SDay.ToString("dd/MM/yyyy", culture) + ",level=" + s.SLevel.ToString();
                    logsInsertSQL(myConnection, myLogs);
                }
                catch { }
            }
        }

        /// <summary>
        /// Chooses insert or update from the key: CompteurS 0 means the schedule has never been
        /// stored. Any exception is kept in error only, with no debug line, and the key assigned by
        /// an insert is returned through ref s.
        /// </summary>
        public void updateScheduleOuCreeSQL(ref Schedule s, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    if (s.CompteurS == 0)
                    {
                        creeScheduleSQL(ref myConnection, ref s, idUser);
                    }
                    else
                    {
                        updateScheduleSQL(ref myConnection, ref s, idUser);
                    }
                }
            }
            catch (Exception e)
            {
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
        /// The same choice as the overload above but on the caller's connection and without any
        /// catch, so that a batch such as effectueModifs can run many writes on one connection.
        /// </summary>
        public void updateScheduleOuCreeSQL(ref SqlConnection myConnection, ref Schedule s, int idUser)
        {
            if (s.CompteurS == 0)
            {
                creeScheduleSQL(ref myConnection, ref s, idUser);
            }
            else
            {
                updateScheduleSQL(ref myConnection, ref s, idUser);
            }
        }



        // detruit le schedule mais aussi tous les elements du schedule et les items du schedule
        //except permet de conserver les schedule element qui renvoie vers un publicite
        public void detruitScheduleSQL(ref SqlConnection myConnection, int compteurS, int idUser, int except)
        {
            // A key of 0 names no schedule, so nothing is deleted.
            if (compteurS == 0) return;
                AjouteDebugSQL("doit detruire Schedule Compteur:" + compteurS.ToString());
            // All element keys are gathered first and the reader closed before any DELETE runs,
            // because a connection accepts no other command while a reader on it is still open.
            string sql = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=@ScheduleID));";

            SqlCommand myCommand = new SqlCommand(sql);
            myCommand.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = compteurS;
            myCommand.Connection = myConnection;
            SqlDataReader myReader = myCommand.ExecuteReader();
            List<int> tabSE = new List<int>();
            bool keepSchedule = false;
            while (myReader.Read())
            {
                SElement se = readSElementSQL(myReader);
                // For example, with elements 10, 12 and 15 and except 12, elements 10 and 15 lose
                // their items and rows, 12 stays, and the schedule row stays too. If except
                // matches none of the elements, everything is deleted as when except is 0.
                if (except != 0)
                {
                    // When except is not 0, the slot with that key is neither deleted nor has its
                    // items deleted, and the schedule row that holds it is kept.
                    if (se.CompteurSE != except)
                    {
                        // on ne peux pas détruire le schedule contenant le schedule element qui renvoie sur la publicite
                        tabSE.Add(se.CompteurSE);
                    }
                    else keepSchedule = true;
                }
                else
                {
                    tabSE.Add(se.CompteurSE);
                }
            }
            // The reader has to be closed here so that the DELETE commands below can use the same
            // connection.
            myReader.Close();
            myReader.Dispose();

            if (tabSE.Count > 0)
            {
                for (int i = 0; i < tabSE.Count; i++)
                {
                    // Items are deleted before the element row they point to, so no item is left
                    // referring to a deleted element.
                    sql = "DELETE FROM ScheduleElementItems WHERE SEID=@SEID;";

                    myCommand = new SqlCommand(sql);
                    myCommand.Parameters.Add("@SEID", SqlDbType.Int).Value = tabSE[i];
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    sql = "DELETE FROM ScheduleElements WHERE (((ScheduleElements.CompteurSE)=@CompteurSE));";

                    myCommand = new SqlCommand(sql);
                    myCommand.Parameters.Add("@CompteurSE", SqlDbType.Int).Value = tabSE[i];
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }

            // A kept schedule returns here, so no DELETESCHEDULE log row is written for it.
            if (keepSchedule) return;
            sql = "DELETE FROM Schedules WHERE ((CompteurS)=@CompteurS);";
            myCommand = new SqlCommand(sql);
            myCommand.Parameters.Add("@CompteurS", SqlDbType.Int).Value = compteurS;

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            // This log write is not wrapped in a catch, so a failure here reaches the caller after
            // the deletions are already done.
            if (idUser != 0)
            {
                logs myLogs = new logs();
                myLogs.dt = DateTime.Now;
                myLogs.idElt = compteurS;
                myLogs.idUser = idUser;
                myLogs.type = (int)(logType.DELETESCHEDULE);
                logsInsertSQL(myConnection, myLogs);
            }
        }

        /// <summary>
        /// Opens its own connection, this time on myConnectionString, runs the copy and then logs
        /// one DUPLICATE row against the destination key CompteurS. Errors are kept in error and
        /// the debug output; anything copied before the error stays in the database because no
        /// transaction is used.
        /// </summary>
        public void copyScheduleElementsSQL(int copyCompteurS, int CompteurS, int idUser, int mode = 0, int scheduleLevelDest=0)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    copyScheduleElementsSQL(ref myConnection, copyCompteurS, CompteurS, idUser, mode, scheduleLevelDest);
                    if (idUser != 0)
                    {
                        logs myLogs = new logs();
                        myLogs.dt = DateTime.Now;
                        myLogs.idElt = CompteurS;
                        myLogs.idUser = idUser;
                        myLogs.type = (int)(logType.DUPLICATE);
                        logsInsertSQL(myConnection, myLogs);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("copyScheduleElementsSQL error:" + error);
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
        /// Opens a connection on myConnectionString and imports the subtree described by myParams
        /// under myCompanyID; errors end up in error and the debug output.
        /// </summary>
        public void importerDatabasePartieSQL(exportDatabaseParameters myParams, int myCompanyID)
        {
            AjouteDebugSQL("importerDatabasePartieSQL P1");
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    importerDatabasePartieSQL(ref myConnection, myParams, myCompanyID);
                }
                else
                {
                    AjouteDebugSQL("importerDatabasePartieSQL P2");
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("importerDatabasePartieSQL error:" + error);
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
        /// Opens a connection on myConnectionString and fills myParams with the subtree of
        /// compteurS; errors end up in error and the debug output.
        /// </summary>
        public void exportScheduleElementsSQL(exportDatabaseParameters myParams, int compteurS)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    exportScheduleElementsSQL(ref myConnection, myParams, compteurS);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("exportScheduleElementsSQL error:" + error);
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
        /// Recreates an exported subtree under myParams.destScheduleLevel, mapping every old key to
        /// its newly generated key. Levels are processed first, then schedules, then elements, then
        /// items, because each step looks up the new keys that the previous step stored. The level
        /// calls open their own connections, while schedules, elements and items use myConnection;
        /// nothing runs inside a transaction, so rows written before a failure remain.
        /// </summary>
        public void importerDatabasePartieSQL(ref SqlConnection myConnection, exportDatabaseParameters myParams, int myCompanyID)
        {
            AjouteDebugSQL("importerDatabasePartieSQL");
            if (myParams != null)
            {
                if (myParams.scheduleLevels != null && myParams.scheduleLevels.Count > 0)
                {
                    for (int i = 0; i < myParams.scheduleLevels.Count; i++)
                    {
                        // First pass: each level is created under destScheduleLevel. Its old key
                        // is saved in tempId, its old parent in tempLevelId, and compteur is
                        // replaced by the new key.
                        ScheduleLevels s = myParams.scheduleLevels[i];
                        myParams.scheduleLevels[i].tempId = s.compteur;
                        myParams.scheduleLevels[i].tempLevelId = s.level;

                        myParams.scheduleLevels[i].compteur = ScheduleLevelsAddSubLevelSQL(myCompanyID,myParams.destScheduleLevel,s.name,s.paramSL,myParams.destScheduleLevel);
                    }
                    // The parents are set only in a second pass, because a level may come before
                    // its parent in the list and the parent's new key is not known until every
                    // level exists.
                    AjouteDebugSQL("importerDatabasePartieSQL have created " + myParams.scheduleLevels.Count.ToString() + " schedule levels");
                    for (int i = 0; i < myParams.scheduleLevels.Count; i++)
                    {
                        int idLevel = 0;
                        ScheduleLevels s = myParams.scheduleLevels[i];
                        // The parent is resolved in order: an old parent of 0, or an old key
                        // listed in scheduleLevelIDs, puts the level directly under
                        // destScheduleLevel; otherwise the level whose old key equals the old
                        // parent supplies its new key. For example, levels A (old key 5, parent 2)
                        // and B (old key 7, parent 5), with 5 in scheduleLevelIDs and new keys 101
                        // and 102, give A the parent destScheduleLevel and B the parent 101.
                        if (s.level == 0)
                        {
                            idLevel = myParams.destScheduleLevel;
                            AjouteDebugSQL("!!! not normal importerDatabasePartieSQL head level found for " + s.name);
                        }
                        else
                        {
                            if (myParams.scheduleLevelIDs != null && myParams.scheduleLevelIDs.Count > 0)
                            {
                                for (int j = 0; j < myParams.scheduleLevelIDs.Count; j++)
                                {
                                    if (myParams.scheduleLevelIDs[j] == s.tempId)
                                    {
                                        idLevel = myParams.destScheduleLevel;
                                        break;
                                    }
                                }
                            }
                        }
                        if (idLevel == 0)
                        {
                            for (int j = 0; j < myParams.scheduleLevels.Count; j++)
                            {
                                if (myParams.scheduleLevels[j].tempId == s.tempLevelId)
                                {
                                    idLevel = myParams.scheduleLevels[j].compteur;
                                    break;
                                }
                            }
                        }

                        // An unresolved level is only logged and keeps the parent it was created
                        // with, which is destScheduleLevel.
                        if (idLevel == 0)
                        {
                            AjouteDebugSQL("!!! not normal1 importerDatabasePartieSQL for " + s.name);
                        }
                        else
                        {
                            // s refers to the list entry itself, so the new parent is also what
                            // later lookups in this method see.
                            s.level = idLevel;
                            s.masterLevel = myParams.destScheduleLevel;
                            ScheduleLevelsUpdateSQL(s, 0);
                            ScheduleLevelsUpdateLevelSQL(s, 0);                           
                        }
                    }
                }

                if (myParams.schedules != null && myParams.schedules.Count > 0)
                {
                    AjouteDebugSQL("myParams.schedules.Count=" + myParams.schedules.Count.ToString());

                    for (int i = 0; i < myParams.schedules.Count; i++)
                    {
                        int id = 0;
                        Schedule s = myParams.schedules[i];
                        // The schedule's old SLevel is matched against the old level keys. There
                        // is no break, so if two entries match, the last one wins.
                        for (int j = 0; j < myParams.scheduleLevels.Count; j++)
                        {
                            if (myParams.scheduleLevels[j].tempId == s.SLevel)
                            {
                                id = myParams.scheduleLevels[j].compteur;
                            }
                        }
                     
                        if (id == 0)
                        {
                            AjouteDebugSQL("!!! not normal2 importerDatabasePartieSQL SLevel=0 for "+ s.CompteurS.ToString()+" level=" + s.SLevel.ToString() + " last Modified="+ s.lastModified.ToShortDateString());
                        }
                        else
                        {
                            // tempId keeps the schedule's old key, which the element step matches
                            // against; creeScheduleSQL then replaces CompteurS with the new key.
                            // Passing 0 as idUser writes no log rows.
                            s.tempId = s.CompteurS;
                            s.tempLevelId = s.SLevel;

                            s.SLevel = id;
                            creeScheduleSQL(ref myConnection, ref s,0);
                            updateScheduleSQL(ref myConnection, ref s,0);
                        }
                    }
                }

                if (myParams.selements != null && myParams.selements.Count > 0)
                {
                    AjouteDebugSQL("myParams.selements.Count=" + myParams.selements.Count.ToString());
                    for (int i = 0; i < myParams.selements.Count; i++)
                    {
                        int idLevel = 0;
                        int id = 0;
                        SElement se = myParams.selements[i];
                        // Each element is linked through its old ScheduleID to the new schedule
                        // key, and takes that schedule's new level as its scheduleLevel.
                        for (int j = 0; j < myParams.schedules.Count; j++)
                        {
                            if (myParams.schedules[j].tempId == se.ScheduleID)
                            {
                                id = myParams.schedules[j].CompteurS;
                                idLevel = myParams.schedules[j].SLevel;
                            }
                        }
                        if (id == 0 || idLevel == 0)
                        {
                            AjouteDebugSQL("!!! not normal3 importerDatabasePartieSQL SLevel=0 for " + se.CompteurSE.ToString());
                        }
                        else
                        {
                            // The old element key goes into tempId before creeSElementSQL replaces
                            // CompteurSE, so the item step can still find it.
                            se.tempId = se.CompteurSE;
                            se.scheduleLevel = idLevel;
                            se.ScheduleID = id;
                            creeSElementSQL(ref myConnection, ref se);
                            updateSElementSQL(ref myConnection, ref se);
                        }
                    }
                }

                // Here, unlike the other lists, compteur holds the media item's old key and tempId
                // its key in the destination; a tempId of 0 means no destination media item was
                // found, and this loop only reports those.
                for (int i = 0; i < myParams.mediaItems.Count; i++)
                {
                    if (myParams.mediaItems[i].tempId == 0)
                    {
                        AjouteDebugSQL("!!! pas trouvé tempID for=" + myParams.mediaItems[i].compteur.ToString() + " name=" + myParams.mediaItems[i].name);
                    }
                }

                if (myParams.seitems != null && myParams.seitems.Count > 0)
                {
                    for (int i = 0; i < myParams.seitems.Count; i++)
                    {
                        int idSE = 0;
                        int idSchedule = 0;
                        int idLevel = 0;
                        int id = 0;

                        SEItem se = myParams.seitems[i];
                        // The element is found by its old key, and from it the item takes the new
                        // element key, schedule key and level; as above, the last match wins.
                        for (int j = 0; j < myParams.selements.Count; j++)
                        {
                            if (myParams.selements[j].tempId == se.SEID)
                            {
                                idSE = myParams.selements[j].CompteurSE;
                                idSchedule = myParams.selements[j].ScheduleID;
                                idLevel = myParams.selements[j].scheduleLevel;
                            }
                        }

                        for (int j = 0; j < myParams.mediaItems.Count; j++)
                        {
                            if (myParams.mediaItems[j].compteur == se.MediaItemID)
                            {
                                id = myParams.mediaItems[j].tempId;
                                break;
                            }
                        }

                        // Items whose element was not imported, or whose media item has no
                        // destination key, are skipped with a debug line rather than stored with a
                        // wrong reference.
                        if (idSchedule == 0 || idLevel == 0 || idSE == 0)
                        {                           
                            AjouteDebugSQL("!!! not normal4 importerDatabasePartieSQL for " + se.CompteurSEI.ToString());
                        }
                        else
                        {
                            if (id==0)
                            {                               
                                AjouteDebugSQL("!!! not normal5 importerDatabasePartieSQL MediaItemID=0 for " + se.CompteurSEI.ToString());
                            }
                            else
                            {                               
                                se.scheduleLevel = idLevel;
                                se.SEID = idSE;
                                se.MediaItemID = id;
                                creeSEItemSQL(ref myConnection, ref se);
                                updateSEItemSQL(ref myConnection, ref se);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Despite the parameter name, compteurS is used as a level key: every schedule whose
        /// SLevel equals it is added to myParams.schedules, then every element of those schedules
        /// to myParams.selements, then every item of those elements to myParams.seitems. Keys are
        /// kept as in this database, which is what the import matches on. All three lists in
        /// myParams must already exist, and a 0 key exports nothing.
        /// </summary>
        public void exportScheduleElementsSQL(ref SqlConnection myConnection, exportDatabaseParameters myParams,int compteurS)
        {
            if (compteurS == 0) return;
            AjouteDebugSQL("exportScheduleElementsSQL Compteur:" + compteurS.ToString());

            string sql;
            SqlCommand myCommand;
            SqlDataReader myReader;
            // recherche si ce schedule a des schedules referes
            List<Schedule> tabSchedule = new List<Schedule>();
            sql = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=@SLevel);";

            myCommand = new SqlCommand(sql);
            myCommand.Parameters.Add("@SLevel", SqlDbType.Int).Value = compteurS;
            myCommand.Connection = myConnection;
            // Each reader is closed before the next query because the connection allows only one
            // open reader at a time.
            myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                Schedule s = readScheduleSQL(myReader);
                myParams.schedules.Add(s);
                tabSchedule.Add(s);
            }
            myReader.Close();
            myReader.Dispose();
            if (tabSchedule.Count > 0)
            {
                for (int i = 0; i < tabSchedule.Count; i++)
                {
                    Schedule s = tabSchedule[i];
                    int idSchedule = s.CompteurS;
                    sql = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=@ScheduleID));";

                    myCommand = new SqlCommand(sql);
                    myCommand.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = s.CompteurS;
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();
                    List<SElement> tabselements = new List<SElement>();
                    while (myReader.Read())
                    {
                        SElement se = readSElementSQL(myReader);
                        tabselements.Add(se);
                        myParams.selements.Add(se);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    if (tabselements.Count > 0)
                    {
                        for (int j = 0; j < tabselements.Count; j++)
                        {
                            SElement se = tabselements[j];
                            int idSE = se.CompteurSE;

                            sql = "SELECT * FROM ScheduleElementItems WHERE SEID=@SEID;";

                            myCommand = new SqlCommand(sql);
                            myCommand.Parameters.Add("@SEID", SqlDbType.Int).Value = se.CompteurSE;
                            myCommand.Connection = myConnection;
                            myReader = myCommand.ExecuteReader();
                            List<SEItem> tabseItems = new List<SEItem>();
                            while (myReader.Read())
                            {
                                SEItem itm = readSEItemSQL(myReader);
                                myParams.seitems.Add(itm);
                            }
                            myReader.Close();
                            myReader.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies on the caller's connection in one of two modes. With COPYITEM, both keys are
        /// element keys and the items of element copyCompteurS are appended to element CompteurS.
        /// In any other mode, both keys are level keys and every schedule of level copyCompteurS is
        /// recreated in level CompteurS together with its elements and items. A copyCompteurS of 0
        /// copies nothing.
        /// </summary>
        public void copyScheduleElementsSQL(ref SqlConnection myConnection,int copyCompteurS, int CompteurS, int idUser, int mode, int scheduleLevelDest)
        {
            if (copyCompteurS == 0) return;
            AjouteDebugSQL("copyScheduleElementsSQL Compteur:" + copyCompteurS.ToString() + " mode=" + mode.ToString());

            string sql;
            SqlCommand myCommand;
            SqlDataReader myReader;

            if (mode == (int)(copyOrMoveOrCutMode.COPYITEM))  // copyItem
            {
                // Finds the highest order among the destination's items so that the copies come
                // after them. For example, existing orders 1, 2 and 5 give a starting order of 6,
                // and three copied items get 6, 7 and 8; an empty destination starts at 1.
                sql = "SELECT * FROM ScheduleElementItems WHERE SEID=@SEID;";

                myCommand = new SqlCommand(sql);
                myCommand.Parameters.Add("@SEID", SqlDbType.Int).Value = CompteurS;
                myCommand.Connection = myConnection;
                myReader = myCommand.ExecuteReader();
                int order = 0;
                while (myReader.Read())
                {
                    SEItem item = readSEItemSQL(myReader);
                    if (item.order > order) order = item.order;
                }
                myReader.Close();
                myReader.Dispose();
                order++;

                sql = "SELECT * FROM ScheduleElementItems WHERE SEID=@SEID;";

                myCommand = new SqlCommand(sql);
                myCommand.Parameters.Add("@SEID", SqlDbType.Int).Value = copyCompteurS;
                myCommand.Connection = myConnection;
                myReader = myCommand.ExecuteReader();
                List<SEItem> tabItem = new List<SEItem>();
                while (myReader.Read())
                {
                    SEItem item = readSEItemSQL(myReader);
                    tabItem.Add(item);
                }
                myReader.Close();
                myReader.Dispose();

                if (tabItem.Count > 0)
                {
                    for (int i = 0; i < tabItem.Count; i++)
                    {
                        SEItem item = tabItem[i];
                        item.order = order++;
                        item.SEID = CompteurS;
                        // In this mode the items take scheduleLevelDest, and idUser is not used,
                        // so no log rows are written.
                        item.scheduleLevel = scheduleLevelDest;
                        creeSEItemSQL(ref myConnection, ref item);
                        updateSEItemSQL(ref myConnection, ref item);
                    }
                }
            }
            else
            {
                List<Schedule> tabSchedule = new List<Schedule>();
                sql = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=@SLevel);";

                myCommand = new SqlCommand(sql);
                myCommand.Parameters.Add("@SLevel", SqlDbType.Int).Value = copyCompteurS;
                myCommand.Connection = myConnection;
                myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    Schedule se = readScheduleSQL(myReader);
                    tabSchedule.Add(se);
                }
                myReader.Close();
                myReader.Dispose();
                if (tabSchedule.Count > 0)
                {
                    for (int i = 0; i < tabSchedule.Count; i++)
                    {
                        Schedule s = tabSchedule[i];
                        // The old key is kept before creeScheduleSQL overwrites CompteurS, since
                        // the elements to copy are still read by the source schedule's key.
                        int idSchedule = s.CompteurS;
                        s.SLevel = CompteurS;
                        // With a non-zero idUser, both of these calls write a log row, so each
                        // copied schedule produces two.
                        creeScheduleSQL(ref myConnection, ref s, idUser);
                        updateScheduleSQL(ref myConnection, ref s, idUser);
                        sql = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=@ScheduleID));";

                        myCommand = new SqlCommand(sql);
                        myCommand.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = idSchedule;
                        myCommand.Connection = myConnection;
                        myReader = myCommand.ExecuteReader();
                        List<SElement> tabselements = new List<SElement>();
                        while (myReader.Read())
                        {
                            SElement se = readSElementSQL(myReader);
                            tabselements.Add(se);
                        }
                        myReader.Close();
                        myReader.Dispose();
                        if (tabselements.Count > 0)
                        {
                            for (int j = 0; j < tabselements.Count; j++)
                            {
                                SElement se = tabselements[j];
                                // The same holds for elements: idSE keeps the source element's key
                                // so its items can still be read after creeSElementSQL assigns the
                                // new key.
                                int idSE = se.CompteurSE;
                                se.ScheduleID = s.CompteurS;
                                creeSElementSQL(ref myConnection, ref se);
                                updateSElementSQL(ref myConnection, ref se);

                                sql = "SELECT * FROM ScheduleElementItems WHERE SEID=@SEID;";

                                myCommand = new SqlCommand(sql);
                                myCommand.Parameters.Add("@SEID", SqlDbType.Int).Value = idSE;
                                myCommand.Connection = myConnection;
                                myReader = myCommand.ExecuteReader();
                                List<SEItem> tabseItems = new List<SEItem>();
                                while (myReader.Read())
                                {
                                    SEItem itm = readSEItemSQL(myReader);
                                    tabseItems.Add(itm);
                                }
                                myReader.Close();
                                myReader.Dispose();
                                if (tabseItems.Count > 0)
                                {
                                    for (int k = 0; k < tabseItems.Count; k++)
                                    {
                                        SEItem itm = tabseItems[k];
                                        itm.SEID = se.CompteurSE;
                                        // s.SLevel was set to the destination level above, so
                                        // every copied item records the destination level.
                                        itm.scheduleLevel = s.SLevel;
                                        creeSEItemSQL(ref myConnection, ref itm);
                                        updateSEItemSQL(ref myConnection, ref itm);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        //*******************************************************************
        public SElement readSElementSQL(SqlDataReader myReader)
        {
            // Reads by position like readScheduleSQL, but every column is checked, so a NULL
            // leaves that field at its default instead of throwing. scheduleLevel is not filled
            // here.
            SElement s = new SElement();
            if (!myReader.IsDBNull(0)) s.CompteurSE = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1)) s.SEName = myReader.GetString(1);
            if (!myReader.IsDBNull(2)) s._StartTime = myReader.GetDateTime(2);
            if (!myReader.IsDBNull(3)) s._EndTime = myReader.GetDateTime(3);
            if (!myReader.IsDBNull(4)) s.ScheduleID = myReader.GetInt32(4);
            if (!myReader.IsDBNull(5)) s.paramSE = myReader.GetString(5);
            return s;
        }
        //*******************************************************************
        public List<SElement> getScheduleElementsSQL(int ScheduleID)
        {
            // Returns the elements of ScheduleID ordered by StartTime, each with its items loaded.
            // On an error the list holds whatever was read before the failure, possibly nothing,
            // and error says why; the method never returns null.
            List<SElement> tabSE = new List<SElement>();

            SElement se = null;

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=@ScheduleID)) ORDER BY ScheduleElements.StartTime;";

                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = ScheduleID;
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        se = readSElementSQL(myReader);
                        tabSE.Add(se);
                    }
                    myReader.Close();
                    myReader.Dispose();

                    // charger tout les items de chaque
                    if (tabSE.Count > 0)
                    {
                        for (int j = 0; j < tabSE.Count; j++)
                        {
                            readAllSEItemOfSElementSQL(ref myConnection, tabSE[j]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            // On est oblige de fermer les connections soit meme car il semblerait que le Using ne permet pas de le faire quand il y a une erreur
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return tabSE;
        }

        /// <summary>
        /// Appends the schedule's elements, ordered by StartTime, to s.sel and then loads each
        /// element's items. The list is not cleared first, so calling this twice on the same
        /// Schedule adds the elements twice, and s.sel must already exist.
        /// </summary>
        public void readAllSElementOfScheduleSQL(ref SqlConnection myConnection, Schedule s)
        {
            string sql = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=@ScheduleID)) ORDER BY ScheduleElements.StartTime;";

            SqlCommand myCommand = new SqlCommand(sql);
            myCommand.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = s.CompteurS;
            myCommand.Connection = myConnection;
            SqlDataReader myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                SElement se = readSElementSQL(myReader);
                s.sel.Add(se);               
            }
            myReader.Close();
            myReader.Dispose();
            
            if (s.sel.Count > 0)
            {                
                for (int j = 0; j < s.sel.Count; j++)
                {
                    readAllSEItemOfSElementSQL(ref myConnection, s.sel[j]);
                }
            }
        }


        /// <summary>
        /// Loads the items of se on a new connection opened on the read connection string; on
        /// failure se keeps whatever it held before and error is set.
        /// </summary>
        public void readAllSEItemOfSElementSQL(ref SElement se)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    readAllSEItemOfSElementSQL(ref myConnection, se);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("readAllSEItemOfSElementSQL error:" + error);
            }
            // On est oblige de fermer les connections soit meme car il semblerait que le Using ne permet pas de le faire quand il y a une erreur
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
        /// Inserts se on a connection of its own and writes its new key into se.CompteurSE; on
        /// failure the key stays unchanged and error is set.
        /// </summary>
        public void creeSElementSQL(ref SElement se)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    creeSElementSQL(ref myConnection, ref se);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("creeSElementSQL error:" + error);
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


        ///  Mets a jour les informations d'un SElement dans la base en mode local
        public void updateSElementSQL(ref SElement se, DateTime dt)
        {
            // Writes se and then stamps its schedule's lastModifiedDate with dt, both on one
            // connection. The stamp step logs its own errors and never throws, so a failed stamp
            // does not set error.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    updateSElementSQL(ref myConnection, ref se);
                    updateScheduleLastModifiedSQL(ref myConnection, se.ScheduleID, dt);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("updateSElement error:" + error);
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
        /// Inserts the element and reads its new key back into se.CompteurSE. Unlike
        /// updateSElementSQL it does not call faitArgument first, which is why the copy and import
        /// paths follow it with an update.
        /// </summary>
        public void creeSElementSQL(ref SqlConnection myConnection, ref SElement se)
        {
            string sql = "INSERT INTO ScheduleElements([SEName],[StartTime],[EndTime],[ScheduleID],[paramSE]) VALUES (";
            sql = sql + "@SEName,";
            sql = sql + "@maDate1,";
            sql = sql + "@maDate2,";
            sql = sql + "@ScheduleID,";
            sql = sql + "@paramSE);";

            if (se.SEName == null) se.SEName = "";
            if (se.paramSE == null) se.paramSE = "";
            SqlCommand myCommand = new SqlCommand(sql);
            myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = se._StartTime;
            myCommand.Parameters.Add("@maDate2", System.Data.SqlDbType.DateTime).Value = se._EndTime;
            myCommand.Parameters.Add("@SEName", SqlDbType.NVarChar,50).Value = se.SEName;
            myCommand.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = se.ScheduleID;
            // Null was already replaced by an empty string above, so in practice this branch is
            // taken for an empty paramSE.
            if (se.paramSE == null || se.paramSE == "") myCommand.Parameters.Add("@paramSE", SqlDbType.NVarChar,255).Value = "";
            else
            {
                // The declared size is twice the length plus one: a 10-character value gives (10 +
                // 1) * 2 = 22, which is more than enough for NVarChar, whose size counts
                // characters.
                int l = se.paramSE.Length;
                l++;
                myCommand.Parameters.Add("@paramSE", SqlDbType.NVarChar, l * 2).Value = se.paramSE;
            }

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            sql = "Select @@Identity";
            myCommand.CommandText = sql;

            se.CompteurSE = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
        }

        /// Mets a jour les informations d'un SElement (nom, horaires, schedule, parametres) sur une connexion ouverte
        public void updateSElementSQL(ref SqlConnection myConnection, ref SElement se)
        {
            // faitArgument runs before any parameter is read, so whatever it changes on se is part
            // of the values written.
            se.faitArgument();
            SqlCommand myCommand = new SqlCommand("UPDATE ScheduleElements SET [SEName]=@SEName,[StartTime]=@maDate1,[EndTime]=@maDate2,[ScheduleID]=@ScheduleID,[paramSE]=@paramSE WHERE [CompteurSE]=@CompteurSE;", myConnection);
            myCommand.Parameters.Add("@SEName", SqlDbType.NVarChar, 50).Value = se.SEName ?? "";
            myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = se._StartTime;
            myCommand.Parameters.Add("@maDate2", SqlDbType.DateTime).Value = se._EndTime;
            myCommand.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = se.ScheduleID;
            // Without an explicit size, the parameter's size is taken from the value, so paramSE
            // is not cut here the way SEName is cut to 50.
            myCommand.Parameters.Add("@paramSE", SqlDbType.NVarChar).Value = se.paramSE ?? "";
            myCommand.Parameters.Add("@CompteurSE", SqlDbType.Int).Value = se.CompteurSE;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// Lit les items d'un SElement, dans leur ordre
        public void readAllSEItemOfSElementSQL(ref SqlConnection myConnection, SElement se)
        {
            // The brackets are needed because order is a reserved word in SQL.
            SqlCommand myCommand = new SqlCommand("SELECT * FROM ScheduleElementItems WHERE SEID=@SEID ORDER BY [order];", myConnection);
            myCommand.Parameters.Add("@SEID", SqlDbType.Int).Value = se.CompteurSE;
            SqlDataReader myReader = myCommand.ExecuteReader();
            // A new list replaces se._seil, so repeated calls do not duplicate items, unlike
            // readAllSElementOfScheduleSQL with s.sel.
            se._seil = new List<SEItem>();
            while (myReader.Read())
            {
                SEItem sei = readSEItemSQL(myReader);
                // Each item takes the element's scheduleLevel, overriding any value read from its
                // own scheduleLevel column.
                sei.scheduleLevel = se.scheduleLevel;
                se._seil.Add(sei);
            }
            myReader.Close();
            myReader.Dispose();
            myCommand.Dispose();
        }

        /// Un item de la table ScheduleElementItems, par le nom des colonnes; ses arguments sont remis dans ses champs
        public SEItem readSEItemSQL(SqlDataReader myReader)
        {
            // Columns are matched by name without regard to case, so their order and extra columns
            // do not matter; unknown names are ignored and NULL values leave the field at its
            // default.
            SEItem sei = new SEItem();
            for (int i = 0; i < myReader.FieldCount; i++)
            {
                if (myReader.IsDBNull(i)) continue;
                object v = myReader.GetValue(i);
                switch (myReader.GetName(i).ToLowerInvariant())
                {
                    case "compteursei": sei.CompteurSEI = Convert.ToInt32(v); break;
                    case "seid": sei.SEID = Convert.ToInt32(v); break;
                    case "mediaitemid": sei.MediaItemID = Convert.ToInt32(v); break;
                    case "typesei": sei.typeSEI = Convert.ToInt32(v); break;
                    case "order": sei.order = Convert.ToInt32(v); break;
                    case "starttime": sei.startTime = Convert.ToInt32(v); break;
                    case "duration": sei._duration = Convert.ToInt32(v); break;
                    case "condsei": sei._condSEI = Convert.ToString(v); break;
                    case "paramsei": sei._paramSEI = Convert.ToString(v); break;
                    case "schedulelevel": sei.scheduleLevel = Convert.ToInt32(v); break;
                }
            }
            // metArgument runs only after all columns are copied, so it sees the complete row.
            sei.metArgument();
            return sei;
        }

        /// Cree la ligne d'un item; sa cle (CompteurSEI) est relue, ses valeurs sont ecrites par updateSEItemSQL
        public void creeSEItemSQL(ref SqlConnection myConnection, ref SEItem sei)
        {
            // Only the four columns needed to place the item are inserted; the remaining columns
            // keep their database defaults until updateSEItemSQL writes them.
            SqlCommand myCommand = new SqlCommand("INSERT INTO ScheduleElementItems([SEID],[MediaItemID],[typeSEI],[order]) VALUES (@SEID,@MediaItemID,@typeSEI,@order);", myConnection);
            myCommand.Parameters.Add("@SEID", SqlDbType.Int).Value = sei.SEID;
            myCommand.Parameters.Add("@MediaItemID", SqlDbType.Int).Value = sei.MediaItemID;
            myCommand.Parameters.Add("@typeSEI", SqlDbType.Int).Value = sei.typeSEI;
            myCommand.Parameters.Add("@order", SqlDbType.Int).Value = sei.order;
            myCommand.ExecuteNonQuery();
            myCommand.CommandText = "Select @@Identity";
            sei.CompteurSEI = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
        }

        /// Mets a jour toutes les valeurs d'un item, arguments compris
        public void updateSEItemSQL(ref SqlConnection myConnection, ref SEItem sei)
        {
            // As with elements, faitArgument runs first so that its changes are included in the
            // written values. A CompteurSEI that matches no row updates nothing and raises no
            // error.
            sei.faitArgument();
            SqlCommand myCommand = new SqlCommand("UPDATE ScheduleElementItems SET [SEID]=@SEID,[MediaItemID]=@MediaItemID,[typeSEI]=@typeSEI,[order]=@order,[startTime]=@startTime,[duration]=@duration,[condSEI]=@condSEI,[paramSEI]=@paramSEI,[scheduleLevel]=@scheduleLevel WHERE [CompteurSEI]=@CompteurSEI;", myConnection);
            myCommand.Parameters.Add("@SEID", SqlDbType.Int).Value = sei.SEID;
            myCommand.Parameters.Add("@MediaItemID", SqlDbType.Int).Value = sei.MediaItemID;
            myCommand.Parameters.Add("@typeSEI", SqlDbType.Int).Value = sei.typeSEI;
            myCommand.Parameters.Add("@order", SqlDbType.Int).Value = sei.order;
            myCommand.Parameters.Add("@startTime", SqlDbType.Int).Value = sei.startTime;
            myCommand.Parameters.Add("@duration", SqlDbType.Int).Value = sei._duration;
            myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar).Value = sei._condSEI ?? "";
            myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar).Value = sei._paramSEI ?? "";
            myCommand.Parameters.Add("@scheduleLevel", SqlDbType.Int).Value = sei.scheduleLevel;
            myCommand.Parameters.Add("@CompteurSEI", SqlDbType.Int).Value = sei.CompteurSEI;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// Mets a jour un item sur sa propre connexion (error dit pourquoi en cas d'echec)
        public void updateSEItemSQL(ref SEItem sei, int idUser)
        {
            // Uses the write connection string and, since new never returns null, opens without a
            // null check; idUser plays no part.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                myConnection.Open();
                updateSEItemSQL(ref myConnection, ref sei);
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("updateSEItemSQL error:" + error);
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

        /// Ecrit un lot de modifications (valiseAModif) : efface les items et les elements listes, puis
        /// cree ou mets a jour les schedules avec leurs elements et items, et les items de groupes
        public void effectueModifs(valiseAModif vm, int idUser)
        {
            // All work runs on one connection without a transaction, in a fixed order: listed
            // items are deleted, then listed elements with their items, then each schedule is
            // inserted or updated, its elements get its key and are written, and their items get
            // the element key; finally the items in vm.sei are written with the SEID they already
            // carry. If a step throws, the writes already done remain and error holds the message.
            // All five collections in vm must exist.
            if (vm == null) return;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                myConnection.Open();
                foreach (int id in vm.SEItemAVirer)
                    executeScheduleSQL(myConnection, "DELETE FROM ScheduleElementItems WHERE CompteurSEI=@id;", id);
                foreach (int id in vm.SElementAVirer)
                {
                    executeScheduleSQL(myConnection, "DELETE FROM ScheduleElementItems WHERE SEID=@id;", id);
                    executeScheduleSQL(myConnection, "DELETE FROM ScheduleElements WHERE CompteurSE=@id;", id);
                }
                for (int i = 0; i < vm.sl.Count; i++)
                {
                    Schedule sc = vm.sl[i];
                    // A schedule is written before its elements so that sc.CompteurS holds a real
                    // key when it is copied into se.ScheduleID; Schedule is a class, so the new
                    // key is also visible in vm.sl.
                    updateScheduleOuCreeSQL(ref myConnection, ref sc, idUser);
                    foreach (SElement se0 in sc.sel)
                    {
                        // A foreach variable cannot be passed by ref, hence the local copy before
                        // creeSElementSQL and updateSElementSQL.
                        SElement se = se0;
                        se.ScheduleID = sc.CompteurS;
                        // An element is inserted only when its key is 0, but it is always updated
                        // afterwards, which is the step that writes its rebuilt arguments.
                        if (se.CompteurSE == 0) creeSElementSQL(ref myConnection, ref se);
                        updateSElementSQL(ref myConnection, ref se);
                        foreach (SEItem sei0 in se._seil)
                        {
                            SEItem sei = sei0;
                            sei.SEID = se.CompteurSE;
                            ecritSEItemSQL(ref myConnection, ref sei);
                        }
                    }
                }
                for (int i = 0; i < vm.sei.Count; i++)
                {
                    SEItem sei = vm.sei[i];
                    ecritSEItemSQL(ref myConnection, ref sei);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("effectueModifs error:" + error);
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
        /// An item with key 0 is inserted first to get its key; every item is then fully written by
        /// updateSEItemSQL.
        /// </summary>
        private void ecritSEItemSQL(ref SqlConnection myConnection, ref SEItem sei)
        {
            if (sei.CompteurSEI == 0) creeSEItemSQL(ref myConnection, ref sei);
            updateSEItemSQL(ref myConnection, ref sei);
        }

        private void executeScheduleSQL(SqlConnection myConnection, string sql, int id)
        {
            SqlCommand myCommand = new SqlCommand(sql, myConnection);
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// La cle du schedule de ce type (et de ce nom s'il est donne) au niveau level, 0 s'il n'y en a pas;
        /// trace ecrit la recherche dans le debug
        public int trouveSiScheduleExiste(int type, string name, int level, bool trace)
        {
            // A null or empty name matches any name, since @SName='' then makes the name condition
            // true. TOP 1 with ORDER BY CompteurS returns the lowest matching key. A 0 result can
            // mean either no match or an error, in which case error is set.
            int res = 0;
            try
            {
                using (SqlConnection myConnection = new SqlConnection(myConnectionStringRead))
                using (SqlCommand myCommand = new SqlCommand("SELECT TOP 1 CompteurS FROM Schedules WHERE SType=@SType AND SLevel=@SLevel AND (@SName='' OR SName=@SName) ORDER BY CompteurS;", myConnection))
                {
                    myCommand.Parameters.Add("@SType", SqlDbType.Int).Value = type;
                    myCommand.Parameters.Add("@SLevel", SqlDbType.Int).Value = level;
                    myCommand.Parameters.Add("@SName", SqlDbType.NVarChar, 255).Value = name ?? "";
                    myConnection.Open();
                    object o = myCommand.ExecuteScalar();
                    if (o != null && !(o is DBNull)) res = Convert.ToInt32(o);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("trouveSiScheduleExiste error:" + error);
            }
            // The trace is written even after an error, and then shows res=0.
            if (trace) AjouteDebugSQL("trouveSiScheduleExiste type=" + type.ToString() + " level=" + level.ToString() + " res=" + res.ToString());
            return res;
        }

        /// Un schedule par sa cle, null s'il n'existe pas; mode 1 lit aussi ses elements et leurs items
        public Schedule getScheduleSQL(int id, int mode)
        {
            // With mode 1, the elements and their items are added to s.sel, which
            // readScheduleSQL's Schedule must already provide; any other mode returns the bare
            // row. On an error the return value is null or a partly filled schedule, with error
            // set.
            Schedule s = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                myConnection.Open();
                SqlCommand myCommand = new SqlCommand("SELECT Schedules.* FROM Schedules WHERE CompteurS=@CompteurS;", myConnection);
                myCommand.Parameters.Add("@CompteurS", SqlDbType.Int).Value = id;
                SqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.Read()) s = readScheduleSQL(myReader);
                myReader.Close();
                myCommand.Dispose();
                // The reader is closed just before this, so the element queries can run on the
                // same connection.
                if (s != null && mode == 1) readAllSElementOfScheduleSQL(ref myConnection, s);
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getScheduleSQL error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return s;
        }

        /// Un groupe (playlist) par sa cle, sans ses items; null s'il n'existe pas
        public ScheduleGroups getScheduleGroupsSQL(int id)
        {
            // The using blocks close the reader and the connection even on an exception; on an
            // error the result is null and error is set.
            ScheduleGroups sg = null;
            try
            {
                using (SqlConnection myConnection = new SqlConnection(myConnectionStringRead))
                using (SqlCommand myCommand = new SqlCommand("SELECT * FROM ScheduleGroups WHERE compteur=@compteur;", myConnection))
                {
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = id;
                    myConnection.Open();
                    using (SqlDataReader myReader = myCommand.ExecuteReader())
                    {
                        if (myReader.Read()) sg = readScheduleGroupsSQL(myReader);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getScheduleGroupsSQL error:" + error);
            }
            return sg;
        }

        /// Un groupe depuis une ligne de la table ScheduleGroups
        public static ScheduleGroups readScheduleGroupsSQL(IDataRecord myReader)
        {
            // Takes IDataRecord, so it can read a row from any data reader. Columns are matched by
            // lowercase name; missing or NULL columns leave their fields at the defaults.
            ScheduleGroups sg = new ScheduleGroups();
            for (int i = 0; i < myReader.FieldCount; i++)
            {
                if (myReader.IsDBNull(i)) continue;
                object v = myReader.GetValue(i);
                switch (myReader.GetName(i).ToLowerInvariant())
                {
                    case "compteur": sg.compteur = Convert.ToInt32(v); break;
                    case "name": sg._name = Convert.ToString(v); break;
                    case "title": sg.title = Convert.ToString(v); break;
                    case "level": sg.level = Convert.ToInt32(v); break;
                    case "dirtype": sg.dirType = Convert.ToInt32(v); break;
                    case "duration": sg.duration = Convert.ToInt32(v); break;
                    case "condsei": sg.condSEI = Convert.ToString(v); break;
                    case "statsconfig": sg.statsConfig = Convert.ToString(v); break;
                    case "paramsei": sg.paramSEI = Convert.ToString(v); break;
                    case "lastmodified": sg.lastModified = Convert.ToDateTime(v); break;
                }
            }
            return sg;
        }

        /// Un element de schedule par sa cle, avec ses items; null s'il n'existe pas
        public SElement getSElementSQL(int id)
        {
            // The element's items are loaded on the same connection once its reader is closed; the
            // result is null when no row matches or when an error occurs before the read.
            SElement se = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                myConnection.Open();
                SqlCommand myCommand = new SqlCommand("SELECT ScheduleElements.* FROM ScheduleElements WHERE CompteurSE=@CompteurSE;", myConnection);
                myCommand.Parameters.Add("@CompteurSE", SqlDbType.Int).Value = id;
                SqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.Read()) se = readSElementSQL(myReader);
                myReader.Close();
                myCommand.Dispose();
                if (se != null) readAllSEItemOfSElementSQL(ref myConnection, se);
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getSElementSQL error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return se;
        }

        /// Ajoute une ligne a la table logs
        public void logsInsertSQL(SqlConnection myConnection, logs myLogs)
        {
            // Runs on the caller's open connection and raises any error to the caller; null
            // parameter texts are stored as empty strings.
            SqlCommand myCommand = new SqlCommand("INSERT INTO logs([type],[idElt],[idUser],[dt],[Param1],[Param2]) VALUES (@type,@idElt,@idUser,@dt,@Param1,@Param2);", myConnection);
            myCommand.Parameters.Add("@type", SqlDbType.Int).Value = myLogs.type;
            myCommand.Parameters.Add("@idElt", SqlDbType.Int).Value = myLogs.idElt;
            myCommand.Parameters.Add("@idUser", SqlDbType.Int).Value = myLogs.idUser;
            myCommand.Parameters.Add("@dt", SqlDbType.DateTime).Value = myLogs.dt;
            myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 512).Value = myLogs.Param1 ?? "";
            myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 512).Value = myLogs.Param2 ?? "";
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// Cree un niveau sous parent et rend sa cle (0 en cas d'erreur, error dit pourquoi)
        public int ScheduleLevelsAddSubLevelSQL(int companyID, int parent, string name, string paramSL, int masterLevel)
        {
            // The INSERT and the key query run in one batch, so SCOPE_IDENTITY returns the key
            // generated by this very INSERT, and ExecuteScalar returns it as the batch's only
            // result. The row is written on a connection of its own, not one the caller may hold.
            return scheduleLevelsSQL("INSERT INTO ScheduleLevels([company_ID],[level],[name],[paramSL],[masterLevel]) VALUES (@company_ID,@level,@name,@paramSL,@masterLevel); SELECT CAST(SCOPE_IDENTITY() AS INT);",
                new SqlParameter("@company_ID", companyID), new SqlParameter("@level", parent), new SqlParameter("@name", name ?? ""),
                new SqlParameter("@paramSL", paramSL ?? ""), new SqlParameter("@masterLevel", masterLevel));
        }

        /// Ecrit le nom, les parametres et le niveau maitre d'un niveau
        public void ScheduleLevelsUpdateSQL(ScheduleLevels sl, int idUser)
        {
            // An UPDATE returns no rows, so the helper's result is 0 and is discarded; idUser
            // plays no part here.
            scheduleLevelsSQL("UPDATE ScheduleLevels SET [name]=@name,[paramSL]=@paramSL,[masterLevel]=@masterLevel WHERE [compteur]=@compteur;",
                new SqlParameter("@name", sl.name ?? ""), new SqlParameter("@paramSL", sl.paramSL ?? ""),
                new SqlParameter("@masterLevel", sl.masterLevel), new SqlParameter("@compteur", sl.compteur));
        }

        /// Ecrit le parent d'un niveau
        public void ScheduleLevelsUpdateLevelSQL(ScheduleLevels sl, int idUser)
        {
            // Only the parent column is written, which the import does after every level exists.
            scheduleLevelsSQL("UPDATE ScheduleLevels SET [level]=@level WHERE [compteur]=@compteur;",
                new SqlParameter("@level", sl.level), new SqlParameter("@compteur", sl.compteur));
        }

        /// <summary>
        /// Runs sql on a new connection opened on the write connection string and returns the first
        /// column of the first row as an int. It returns 0 when there is no row, when the value is
        /// NULL, or when an exception occurs, and in that last case also sets error. Each
        /// SqlParameter is created fresh by the callers, since a parameter object can belong to
        /// only one command's collection.
        /// </summary>
        private int scheduleLevelsSQL(string sql, params SqlParameter[] parameters)
        {
            try
            {
                using (SqlConnection myConnection = new SqlConnection(myConnectionString))
                using (SqlCommand myCommand = new SqlCommand(sql, myConnection))
                {
                    myCommand.Parameters.AddRange(parameters);
                    myConnection.Open();
                    object o = myCommand.ExecuteScalar();
                    return o == null || o is DBNull ? 0 : Convert.ToInt32(o);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("scheduleLevelsSQL error:" + error);
                return 0;
            }
        }

    }
}
