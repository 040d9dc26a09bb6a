/*
 * Builds and runs the SQL Server queries that load demand rows from the Demandes table, and
 * returns them as BraraLinDemande objects together with a total row count. The mode argument picks
 * the base WHERE condition. An optional JSON filter expression, a whitelisted sort column and
 * OFFSET/FETCH paging are then layered on top. The filter text is first scanned by
 * DetectStatusFilter, which decides whether closed demands are hidden automatically.
 * IsValidColumnName guards the column name that is concatenated into ORDER BY. The same open
 * connection serves the count query, the data query and, in detail mode, a follow-up query for
 * child demands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Windows;
using System.Security.Cryptography.X509Certificates;

using System.Runtime.Serialization.Json;
using System.Net.Http;
using System.Security.Principal;


namespace QuaviZo.sources
{
    public partial class BraraLinLocalDatabase
    {
        /// <summary>
        /// Returns the matching demands, with totalCount set to the number of rows matching the
        /// WHERE clause before paging, so a page of 20 can report 340. Any exception is logged and
        /// swallowed, so the caller gets whatever rows were read before the failure, possibly an
        /// empty list, and totalCount may still be 0.
        /// </summary>
        public List<BraraLinDemande> getBraraLinDemandeSQL(int id, out int totalCount, string filter = "", int mode = 0, bool closed = true, int pageSize = 0, int pageNumber = 0, bool skipContent = false, string sortField = "", string sortDirection = "", string filterExpression = "")
        {
            // An out parameter must be assigned on every path, including the one where opening the
            // connection throws.
            totalCount = 0;
            List<BraraLinDemande> Result = new List<BraraLinDemande>();
            SqlConnection myConnection = null;

            // Debug log des paramètres reçus
            AjouteDebugSQL("getBraraLinDemandeSQL id=" + id + " filter=" + filter + " mode=" + mode + " closed=" + closed + " sortField=" + sortField + " sortDirection=" + sortDirection + " filterExpression=" + filterExpression);

            try
            {
                // This uses the read connection string, and the finally block closes and disposes
                // the connection whether or not a query fails.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string whereClause = "";
                    // Modes 1 and 3 select one demand by compteur, and mode 4 selects by demandId.
                    // Mode 2 selects the top-level demands created by id, and hides Status 3 only
                    // when closed is true. Any other mode, including 0 and 5, selects all
                    // top-level demands (demandParentId = 0). The id is an int, so formatting it
                    // into the text cannot add SQL syntax.
                    if (mode == 1)
                        whereClause = string.Format("WHERE Demandes.compteur={0}", id);
                    else if (mode == 2)
                        if (!closed)
                            whereClause = string.Format("WHERE Demandes.CreatedId={0} AND Demandes.demandParentId=0", id);
                        else
                            whereClause = string.Format("WHERE Demandes.CreatedId={0} AND Demandes.Status<>3 AND Demandes.demandParentId=0", id);
                    else if (mode == 3)
                        whereClause = string.Format("WHERE Demandes.compteur={0}", id);
                    else if (mode == 4)
                        whereClause = string.Format("WHERE Demandes.demandId={0}", id);
                    else
                        whereClause = "WHERE Demandes.demandParentId = 0";
                    // This command is built before the filter is parsed because ConvertFilterToSql
                    // adds its SQL parameters to it, and the same command then runs the count
                    // query.
                    SqlCommand command = new SqlCommand();
                    command.Connection = myConnection;

                    // Parser les filtres depuis filterExpression
                    bool containsStatusFilter = false;
                    // The JSON filter is ignored for the single-record modes 1, 3 and 4, so it
                    // only narrows list queries in modes 0, 2, 5 and others.
                    if (!string.IsNullOrEmpty(filterExpression) && mode != 1 && mode != 3 && mode != 4)
                    {
                        try
                        {
                            AjouteDebugSQL("Filtrage activé - Expression: " + filterExpression);

                            // Deserializing without a target type yields Json.NET tokens, such as
                            // a JArray for an expression like ["Status","=",3], which
                            // DetectStatusFilter and ConvertFilterToSql then walk.
                            dynamic filterObj = JsonConvert.DeserializeObject(filterExpression);
                            AjouteDebugSQL("Type d'objet désérialisé: " + (filterObj?.GetType()?.FullName ?? "null"));

                            // Recherche de filtres sur Status dans l'expression (vérification récursive)
                            containsStatusFilter = DetectStatusFilter(filterObj);
                            AjouteDebugSQL(string.Format("Filtre Status détecté: {0}", containsStatusFilter));

                            // Convertir l'expression JSON en paramètres SQL
                            string filterQuery = ConvertFilterToSql(filterObj, command);

                            // The generated condition is appended with AND, so it can only narrow
                            // the mode's base condition, never widen it.
                            if (!string.IsNullOrEmpty(filterQuery))
                            {
                                whereClause += " AND " + filterQuery;
                                AjouteDebugSQL("Filtre SQL généré: " + filterQuery);
                            }
                            else
                            {
                                AjouteDebugSQL("Aucun filtre SQL généré");
                            }
                        }
                        catch (Exception ex)
                        {
                           
                            // A malformed filter is logged and skipped. The query still runs with
                            // the base condition alone, and containsStatusFilter keeps whatever
                            // value it had before the failure.
                            AjouteDebugSQL("Erreur lors du parsing des filtres: " + ex.Message);
                            AjouteDebugSQL("StackTrace: " + ex.StackTrace);
                        }
                    }

                    // Ajouter la condition pour exclure les demandes avec status=3 seulement si :
                    // 1. Mode par défaut (0)
                    // 2. closed=true (par défaut)
                    // 3. Il n'y a pas de filtre spécifique sur Status
                    if (mode == 0 && !containsStatusFilter && closed)
                    {
                        // Only in mode 0 with closed true are Status 3 demands hidden. If the
                        // filter already mentions Status, this condition is left out so that an
                        // explicit request such as Status = 3 can still return rows.
                        whereClause += " AND Demandes.Status<>3";
                        AjouteDebugSQL("Condition Status<>3 ajoutée. Clause WHERE finale: " + whereClause);
                    }

                    // Préparation de la requête de comptage
                    if (mode == 1 || mode == 3 || mode == 4 || mode == 5)
                    {
                        // Both branches run the same COUNT(*) with the full WHERE clause and the
                        // filter parameters already on the command. Paging is not applied here, so
                        // the count covers every matching row.
                        string countQuery = "SELECT COUNT(*) FROM Demandes " + whereClause;
                        command.CommandText = countQuery;
                        totalCount = (int)command.ExecuteScalar();
                    }
                    else
                    {
                        // Même requête pour les autres modes
                        string countQuery = "SELECT COUNT(*) FROM Demandes " + whereClause;
                        command.CommandText = countQuery;
                        totalCount = (int)command.ExecuteScalar();
                    }

                    // Préparation de la requête de données

                    string selectFields = skipContent
                        ? "compteur, userLevelId, demandParentId, Created, CreatedId, CreatedName, LastUpdated, LastUpdatedId, LastUpdatedName, Status, AssigneeId, AssigneeName, Priority, AuthorId, AuthorName, Title, Extra, StoreName, CategoryId, CategoryName,TicketID,StartDate,EndDate"
                        : "*";

                    // Construction de la clause ORDER BY
                    string orderByClause = "";
                    // Mode 4 always sorts newest first. Modes 1 and 3 also keep Created DESC
                    // because the sort field is ignored for them. Every path leaves a non-empty
                    // ORDER BY, which the OFFSET/FETCH clause below requires.
                    if (mode == 4)
                    {
                        orderByClause = "ORDER BY Demandes.Created DESC";
                    }
                    else
                    {
                        orderByClause = "ORDER BY Demandes.Created DESC";
                        // A sort field that fails the whitelist is silently dropped, and the
                        // default Created DESC stays in effect.
                        if (!string.IsNullOrEmpty(sortField) && mode != 1 && mode != 3)
                        {
                            // Validation simple du champ de tri pour éviter l'injection SQL
                            if (IsValidColumnName(sortField))
                            {
                                // Only "desc" in any letter case gives DESC. Any other value,
                                // including the empty default, gives ASC.
                                string sortOrder = sortDirection.ToLower() == "desc" ? "DESC" : "ASC";
                                orderByClause = "ORDER BY Demandes." + sortField + " " + sortOrder;
                            }
                        }
                    }

                    // Construction de la clause de pagination
                    string paginationClause = "";
                    // Paging applies only when both pageSize and pageNumber are positive, and
                    // never in modes 1, 3 or 5, which return every matching row.
                    if (pageSize > 0 && pageNumber > 0 && mode != 1 && mode != 3 && mode != 5)
                    {
                        // Page numbers start at 1. For example, pageNumber 3 with pageSize 20
                        // gives OFFSET 40 ROWS FETCH NEXT 20 ROWS ONLY, which returns rows 41 to
                        // 60.
                        int offset = (pageNumber - 1) * pageSize;
                        paginationClause = string.Format(" OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY", offset, pageSize);
                    }

                    // With skipContent, the explicit column list leaves out the content column, so
                    // the reader sees 23 columns with Extra at index 16. Otherwise SELECT * relies
                    // on the table order putting content at index 16 and Extra at 17.
                    string dataQuery = "SELECT " + selectFields + " FROM Demandes " + whereClause + " " + orderByClause + " " + paginationClause;
                    AjouteDebugSQL("Requête complète dataQuery =" + dataQuery);

                    // A SqlParameter cannot sit in two parameter collections, so each filter
                    // parameter is re-added by name and value instead of being moved from the
                    // count command.
                    SqlCommand dataCommand = new SqlCommand(dataQuery, myConnection);
                    // Ajouter les paramètres du WHERE à la commande de données
                    foreach (SqlParameter param in command.Parameters)
                    {
                        dataCommand.Parameters.AddWithValue(param.ParameterName, param.Value);
                    }
                    // Columns are read by position, not by name, so this mapping depends on the
                    // column order of the table or of selectFields.
                    using (SqlDataReader myReader = dataCommand.ExecuteReader())
                    {
                        while (myReader.Read())
                        {
                            BraraLinDemande Item = new BraraLinDemande();

                            // Indexes 0 to 15 are the same in both column layouts. Each read is
                            // skipped on NULL, so the item keeps its default value for that field.
                            if (!myReader.IsDBNull(0)) Item.compteur = myReader.GetInt32(0);
                            if (!myReader.IsDBNull(1)) Item.userLevelId = myReader.GetInt32(1);
                            if (!myReader.IsDBNull(2)) Item.demandParentId = myReader.GetInt32(2);
                            if (!myReader.IsDBNull(3)) Item.Created = myReader.GetDateTime(3);
                            if (!myReader.IsDBNull(4)) Item.CreatedId = myReader.GetInt32(4);
                            if (!myReader.IsDBNull(5)) Item.CreatedName = myReader.GetString(5);
                            if (!myReader.IsDBNull(6)) Item.LastUpdated = myReader.GetDateTime(6);
                            if (!myReader.IsDBNull(7)) Item.LastUpdatedId = myReader.GetInt32(7);
                            if (!myReader.IsDBNull(8)) Item.LastUpdatedName = myReader.GetString(8);
                            if (!myReader.IsDBNull(9)) Item.Status = myReader.GetInt32(9);
                            if (!myReader.IsDBNull(10)) Item.AssigneeId = myReader.GetInt32(10);
                            if (!myReader.IsDBNull(11)) Item.AssigneeName = myReader.GetString(11);
                            if (!myReader.IsDBNull(12)) Item.Priority = myReader.GetInt32(12);
                            if (!myReader.IsDBNull(13)) Item.AuthorId = myReader.GetInt32(13);
                            if (!myReader.IsDBNull(14)) Item.AuthorName = myReader.GetString(14);
                            if (!myReader.IsDBNull(15)) Item.Title = myReader.GetString(15);

                            // offsetIndex becomes -1 when the content column is absent, shifting
                            // the later reads down by one. For example, Extra is read at 17 + (-1)
                            // = 16 in the 23-column skipContent layout.
                            int offsetIndex = 0;
                            // Si skipContent est false, le contenu est à l'index 16
                            if (!skipContent && myReader.FieldCount > 16)
                            {
                                if (!myReader.IsDBNull(16)) Item.ContentForFrontEnd = myReader.GetString(16);
                            }
                            else
                            {
                                Item.ContentForFrontEnd = null;
                                offsetIndex = -1;
                            }
                            // Each trailing column is read only if the reader has that many
                            // columns, so a table with fewer columns leaves the remaining
                            // properties at their defaults.
                            if (myReader.FieldCount > (17 + offsetIndex) && !myReader.IsDBNull(17 + offsetIndex)) Item.Extra = myReader.GetString(17 + offsetIndex);
                            if (myReader.FieldCount > (18 + offsetIndex) && !myReader.IsDBNull(18 + offsetIndex)) Item.StoreName = myReader.GetString(18 + offsetIndex);
                            if (myReader.FieldCount > (19 + offsetIndex) && !myReader.IsDBNull(19 + offsetIndex)) Item.CategoryId = myReader.GetInt32(19 + offsetIndex);
                            if (myReader.FieldCount > (20 + offsetIndex) && !myReader.IsDBNull(20 + offsetIndex)) Item.CategoryName = myReader.GetString(20 + offsetIndex);
                            if (myReader.FieldCount > (21 + offsetIndex) && !myReader.IsDBNull(21 + offsetIndex)) Item.TicketID = myReader.GetInt32(21 + offsetIndex);
                            if (myReader.FieldCount > (22 + offsetIndex) && !myReader.IsDBNull(22 + offsetIndex)) Item.StartDate = myReader.GetDateTime(22 + offsetIndex);
                            if (myReader.FieldCount > (23 + offsetIndex) && !myReader.IsDBNull(23 + offsetIndex)) Item.EndDate = myReader.GetDateTime(23 + offsetIndex);
                            // In mode 1 this main row is added first, so any linked child rows
                            // appended below follow it in the same list.
                            Result.Add(Item);
                        }
                    }


                    // En mode détail, récupérer aussi les demandes liées
                    if (mode == 1 && Result.Count > 0)
                    {
                        // Detail mode also loads the children whose demandParentId equals the
                        // requested id, newest first. This runs only when the parent row itself
                        // was found.
                        string linkedQuery = string.Format("SELECT {0} FROM Demandes WHERE Demandes.demandParentId={1} ORDER BY Demandes.Created DESC",
                            selectFields, id);
                        // This query has no filter parameters, and its rows are not added to
                        // totalCount, which still counts only the main query.
                        SqlCommand linkedCommand = new SqlCommand(linkedQuery, myConnection);

                        using (SqlDataReader myReader = linkedCommand.ExecuteReader())
                        {
                            while (myReader.Read())
                            {
                                BraraLinDemande Item = new BraraLinDemande();

                                if (!myReader.IsDBNull(0)) Item.compteur = myReader.GetInt32(0);
                                if (!myReader.IsDBNull(1)) Item.userLevelId = myReader.GetInt32(1);
                                if (!myReader.IsDBNull(2)) Item.demandParentId = myReader.GetInt32(2);
                                if (!myReader.IsDBNull(3)) Item.Created = myReader.GetDateTime(3);
                                if (!myReader.IsDBNull(4)) Item.CreatedId = myReader.GetInt32(4);
                                if (!myReader.IsDBNull(5)) Item.CreatedName = myReader.GetString(5);
                                if (!myReader.IsDBNull(6)) Item.LastUpdated = myReader.GetDateTime(6);
                                if (!myReader.IsDBNull(7)) Item.LastUpdatedId = myReader.GetInt32(7);
                                if (!myReader.IsDBNull(8)) Item.LastUpdatedName = myReader.GetString(8);
                                if (!myReader.IsDBNull(9)) Item.Status = myReader.GetInt32(9);
                                if (!myReader.IsDBNull(10)) Item.AssigneeId = myReader.GetInt32(10);
                                if (!myReader.IsDBNull(11)) Item.AssigneeName = myReader.GetString(11);
                                if (!myReader.IsDBNull(12)) Item.Priority = myReader.GetInt32(12);
                                if (!myReader.IsDBNull(13)) Item.AuthorId = myReader.GetInt32(13);
                                if (!myReader.IsDBNull(14)) Item.AuthorName = myReader.GetString(14);
                                if (!myReader.IsDBNull(15)) Item.Title = myReader.GetString(15);

                                int offsetIndex = 0;
                                // Si skipContent est false, le contenu est à l'index 16
                                if (!skipContent && myReader.FieldCount > 16)
                                {
                                    if (!myReader.IsDBNull(16)) Item.ContentForFrontEnd = myReader.GetString(16);
                                }
                                else
                                {
                                    Item.ContentForFrontEnd = null;
                                    offsetIndex = -1;
                                }
                                // For child rows, only the columns up to Extra are mapped.
                                // StoreName, category, TicketID and the dates keep their defaults.
                                if (myReader.FieldCount > (17 + offsetIndex) && !myReader.IsDBNull(17 + offsetIndex)) Item.Extra = myReader.GetString(17 + offsetIndex);

                                Result.Add(Item);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is logged here, with no stack trace, and the method then falls
                // through to return the partial result.
                AjouteDebugSQL("getBraraLinDemandeSQL exception:" + e.Message);
            }
            finally
            {
                // The state check avoids closing a connection that never opened, for example when
                // Open itself threw.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return Result;
        }

        /// <summary>
        /// Returns true if the deserialized filter contains a condition whose field is Status,
        /// compared in any letter case. Any exception, or input that is not a list, gives false.
        /// </summary>
        private bool DetectStatusFilter(dynamic filterObj)
        {
            try
            {
                // Si l'objet est null, on retourne false
                if (filterObj == null) return false;

                // Si c'est un tableau, vérifier s'il représente un seul filtre avec "Status" comme champ
                if (filterObj is System.Collections.IList)
                {
                    // A JArray passes this test because Json.NET containers implement the
                    // non-generic IList. Nested arrays reach this method again through the
                    // recursive calls.
                    System.Collections.IList filterArray = filterObj as System.Collections.IList;

                    // Cas de base: filtre simple [ "Status", "op", valeur ]
                    if (filterArray.Count == 3 &&
                        filterArray[0] != null &&
                        string.Equals(filterArray[0].ToString(), "Status", StringComparison.OrdinalIgnoreCase))
                    {
                        // Any three-item list whose first item is Status counts, whatever the
                        // operator or value. For example, ["status", ">", 1] is a match.
                        AjouteDebugSQL(string.Format("Filtre simple sur Status détecté: {0}", JsonConvert.SerializeObject(filterObj)));
                        return true;
                    }

                    // Filtre composé avec séquence [filtre1, "and", filtre2, ...]
                    if (filterArray.Count >= 2)
                    {
                        // Si le premier élément est "and" ou "or", parcourir les conditions
                        string firstElement = filterArray[0]?.ToString()?.ToLowerInvariant();
                        // A prefix-operator group such as ["or", [...], [...]] is searched item by
                        // item. Calling ToString on a nested JArray gives its JSON text, which
                        // never equals "and" or "or".
                        if (firstElement == "and" || firstElement == "or")
                        {
                            // The loop returns on the first match. When nothing matches, control
                            // falls through to the infix check below instead of returning.
                            for (int i = 1; i < filterArray.Count; i++)
                            {
                                if (DetectStatusFilter(filterArray[i]))
                                    return true;
                            }
                        }

                        // Parcourir les conditions qui peuvent être séparées par and/or
                        // comme [filtre1, "and", filtre2] ou [filtre1, "or", filtre2]
                        if (filterArray.Count == 3 &&
                            (filterArray[1]?.ToString()?.ToLowerInvariant() == "and" ||
                             filterArray[1]?.ToString()?.ToLowerInvariant() == "or"))
                        {
                            // The infix form is recognized only with exactly three items. For
                            // example, [["Status","=",3],"and",["Title","contains","x"]] finds
                            // Status on the left, but a five-item chain that does not start with
                            // "and" or "or" is not searched and yields false.
                            return DetectStatusFilter(filterArray[0]) || DetectStatusFilter(filterArray[2]);
                        }
                    }
                }

                // Scalars, objects and lists that match none of the shapes above are treated as
                // having no Status filter.
                return false;
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as false, so the caller then applies its default
                // Status exclusion.
                AjouteDebugSQL("Erreur dans DetectStatusFilter: " + ex.Message);
                return false;
            }
        }

        // Fonction de validation simple des noms de colonnes pour prévenir les injections SQL
        private bool IsValidColumnName(string columnName)
        {
            // These are the column names listed in the skipContent field list. The array is
            // rebuilt on each call.
            string[] allowedColumns = new string[]
            {
                "compteur", "userLevelId", "demandParentId", "Created", "CreatedId", "CreatedName",
                "LastUpdated", "LastUpdatedId", "LastUpdatedName", "Status", "AssigneeId", "AssigneeName",
                "Priority", "AuthorId", "AuthorName", "Title", "Extra", "StoreName", "CategoryId", "CategoryName",
                "TicketID", "StartDate", "EndDate"
            };
            // Array Contains uses default string equality, so the match is case-sensitive. For
            // example, "status" is rejected and the sort falls back to Created DESC.
            return allowedColumns.Contains(columnName);
        }
    }
}
