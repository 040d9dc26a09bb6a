using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace QuaviZo.sources
{
    public partial class BraraLinLocalDatabase
    {
        public List<BraraLinDemande> getBraraLinDemandeSQL(int id, out int totalCount, string filter = "", int mode = 0, bool closed = true, int pageSize = 0, int pageNumber = 0, bool skipContent = false, string sortField = "", string sortDirection = "", string filterExpression = "")
        {
            // totalCount stays 0 and the list stays empty if anything throws; the exception is
            // only logged, so callers cannot tell an error from no rows.
            totalCount = 0;
            List<BraraLinDemande> ldemandes = new List<BraraLinDemande>();
            SqlConnection myConnectionRead = null;

            // Debug ajouté pour tracer les paramètres d'entrée
            AjouteDebugSQL($"getBraraLinDemandeSQL id={id} filter={filter} mode={mode} closed={closed} sortField={sortField} sortDirection={sortDirection} filterExpression={filterExpression}");

            try
            {
                myConnectionRead = new SqlConnection(this.myConnectionStringRead);
                if (myConnectionRead != null)
                {
                    myConnectionRead.Open();

                    string whereClause = "";
                    // Mode 2 hides closed tickets (Status 3) when closed is true; the flag means
                    // "exclude closed", not "include".
                    switch (mode)
                    {
                        case 1:
                            whereClause = string.Format("WHERE Demandes.compteur={0}", id);
                            break;

                        case 2:
                            if (!closed)
                                whereClause = string.Format("WHERE Demandes.CreatedId={0} AND Demandes.demandParentId=0", id);
                            else
                                whereClause = string.Format("WHERE Demandes.CreatedId={0} AND Demandes.Status<>3 AND Demandes.demandParentId=0", id);
                            break;
                        case 3:
                            whereClause = string.Format("WHERE Demandes.compteur={0}", id);
                            break;
                        case 4:
                            whereClause = string.Format("WHERE Demandes.demandId={0}", id);
                            break;

                        // Any unknown mode, including 0, lists top-level tickets only
                        // (demandParentId 0).
                        default:
                            whereClause = "WHERE Demandes.demandParentId = 0";
                            break;
                    }

                    // Initialisation du paramètre SqlCommand pour la requête de filtre
                    SqlCommand filterParams = new SqlCommand();
                    filterParams.Connection = myConnectionRead;

                    // Détection si un filtre sur Status existe déjà
                    bool statusFilterExists = false;

                    // Parsing du filterExpression pour ajouter des filtres à la requête
                    if (!string.IsNullOrEmpty(filterExpression) && mode != 1 && mode != 3 && mode != 4)
                    {
                        try
                        {
                            AjouteDebugSQL($"Filtrage activé - Expression: {filterExpression}");
                            // Deserializing to dynamic yields JArray/JObject trees, which
                            // DetectStatusFilter walks as IList.
                            dynamic filterObj = JsonConvert.DeserializeObject<dynamic>(filterExpression);

                            // Debug des filtres désérialisés
                            AjouteDebugSQL($"Type d'objet désérialisé: {filterObj?.GetType()?.FullName ?? "null"}");

                            // Détection du filtre Status - Appel à la méthode de la classe
                            statusFilterExists = DetectStatusFilter(filterObj);

                            AjouteDebugSQL($"Filtre Status détecté: {statusFilterExists}");

                            // ConvertFilterToSql both returns the SQL fragment and adds its values
                            // to filterParams, so the count query and the data query share the
                            // same bound values.
                            string filterSql = ConvertFilterToSql(filterObj, filterParams);
                            if (!string.IsNullOrEmpty(filterSql))
                            {
                                whereClause += " AND " + filterSql;
                                AjouteDebugSQL($"Filtre SQL généré: {filterSql}");
                            }
                            else
                            {
                                AjouteDebugSQL("Aucun filtre SQL généré");
                            }
                        }
                        catch (Exception ex)
                        {
                            // A malformed filter is logged and dropped, so the query still runs
                            // with only the mode's own WHERE clause rather than failing.
                            AjouteDebugSQL($"Erreur lors du parsing des filtres: {ex.Message}");
                            AjouteDebugSQL($"StackTrace: {ex.StackTrace}");
                        }
                    }

                    // Ajout du filtre Status<>3 seulement si aucun filtre sur Status n'existe déjà
                    if (mode == 0 && !statusFilterExists && closed)
                    {
                        whereClause += " AND Demandes.Status<>3";
                        AjouteDebugSQL($"Condition Status<>3 ajoutée. Clause WHERE finale: {whereClause}");
                    }

                    // Both branches run the same count against the final WHERE clause, so
                    // totalCount ignores paging and counts all matches.
                    if (mode == 1 || mode == 3 || mode == 4 || mode == 5)
                    {
                        string countQuery = $"SELECT COUNT(*) FROM Demandes {whereClause}";
                        filterParams.CommandText = countQuery;
                        // The count runs before the data query on the same connection; a
                        // SqlDataReader left open would make this call fail.
                        totalCount = (int)filterParams.ExecuteScalar();
                    }
                    else
                    {
                        string countQuery = string.Format("SELECT COUNT(*) FROM Demandes {0}", whereClause);
                        filterParams.CommandText = countQuery;
                        totalCount = (int)filterParams.ExecuteScalar();
                    }

                    // Construction de la requête avec pagination
                    string columnsToSelect = skipContent ?
                        "compteur, userLevelId, demandParentId, Created, CreatedId, CreatedName, LastUpdated, LastUpdatedId, LastUpdatedName, Status, AssigneeId, AssigneeName, Priority, AuthorId, AuthorName, Title, Extra, StoreName, CategoryId, CategoryName, TicketID" :
                        "*";

                    // Construction de la clause de tri
                    string orderByClause = "";
                    if (mode == 4)
                    {
                        orderByClause = "ORDER BY Demandes.Created DESC";
                    }
                    else
                    {
                        orderByClause = "ORDER BY Demandes.Created DESC";

                        // Modes 1 and 3 select by a single compteur, so a caller sort is ignored
                        // there and the default Created DESC stays.
                        if (!string.IsNullOrEmpty(sortField) && mode != 1 && mode != 3) // Pas de tri pour modes 1 et 3 car WHERE spécifique
                        {
                            // Validation du champ de tri pour éviter l'injection SQL
                            if (IsValidColumnName(sortField))
                            {
                                // Any direction other than "desc", in any case, becomes ASC. A
                                // null sortDirection would throw here once sortField is valid.
                                string direction = sortDirection.ToLower() == "desc" ? "DESC" : "ASC";
                                orderByClause = $"ORDER BY Demandes.{sortField} {direction}";
                            }
                        }
                    }

                    // Construction de la clause de pagination
                    string paginationClause = "";
                    // Paging applies only when both pageSize and pageNumber are positive; zero in
                    // either returns every matching row.
                    if (pageSize > 0 && pageNumber > 0 && mode != 1 && mode != 3 && mode != 5) // Pas de pagination pour modes spéciaux
                    {
                        // Pages are 1-based: pageNumber 3 with pageSize 20 gives offset 40, rows
                        // 41 to 60. OFFSET/FETCH needs the ORDER BY built just above.
                        int offset = (pageNumber - 1) * pageSize;
                        paginationClause = $" OFFSET {offset} ROWS FETCH NEXT {pageSize} ROWS ONLY";
                    }

                    string dataQuery = $"SELECT {columnsToSelect} FROM Demandes {whereClause} {orderByClause} {paginationClause}";
                    AjouteDebugSQL("Requête complète dataQuery =" + dataQuery);
                    // Exécution de la vraie requête avec les paramètres
                    SqlCommand myCommand = new SqlCommand(dataQuery, myConnectionRead);
                    // Ajout des paramètres de filtre s'il y en a
                    foreach (SqlParameter param in filterParams.Parameters)
                    {
                        // Filter values were bound to filterParams while the filter SQL was built,
                        // so they are copied here under the same names; without them the
                        // @-placeholders in whereClause would fail to resolve.
                        myCommand.Parameters.AddWithValue(param.ParameterName, param.Value);
                    }

                    using (SqlDataReader reader = myCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {

                            BraraLinDemande demande = new BraraLinDemande();

                            // Gestion des index dynamiquement selon les colonnes sélectionnées
                            if (!reader.IsDBNull(0)) demande.compteur = reader.GetInt32(0);
                            if (!reader.IsDBNull(1)) demande.userLevelId = reader.GetInt32(1);
                            if (!reader.IsDBNull(2)) demande.demandParentId = reader.GetInt32(2);
                            if (!reader.IsDBNull(3)) demande.Created = reader.GetDateTime(3);
                            if (!reader.IsDBNull(4)) demande.CreatedId = reader.GetInt32(4);
                            if (!reader.IsDBNull(5)) demande.CreatedName = reader.GetString(5);
                            if (!reader.IsDBNull(6)) demande.LastUpdated = reader.GetDateTime(6);
                            if (!reader.IsDBNull(7)) demande.LastUpdatedId = reader.GetInt32(7);
                            if (!reader.IsDBNull(8)) demande.LastUpdatedName = reader.GetString(8);
                            if (!reader.IsDBNull(9)) demande.Status = reader.GetInt32(9);
                            if (!reader.IsDBNull(10)) demande.AssigneeId = reader.GetInt32(10);
                            if (!reader.IsDBNull(11)) demande.AssigneeName = reader.GetString(11);
                            if (!reader.IsDBNull(12)) demande.Priority = reader.GetInt32(12);
                            if (!reader.IsDBNull(13)) demande.AuthorId = reader.GetInt32(13);
                            if (!reader.IsDBNull(14)) demande.AuthorName = reader.GetString(14);
                            if (!reader.IsDBNull(15)) demande.Title = reader.GetString(15);

                            // Traitement conditionnel de la colonne Content
                            int nb = 0;
                            // The FieldCount check keeps a narrower "*" result from throwing; with
                            // skipContent the list has 21 columns, so Extra at 16 is read and
                            // Content stays null.
                            if (!skipContent && reader.FieldCount > 16)
                            {
                                if (!reader.IsDBNull(16)) demande.ContentForFrontEnd = reader.GetString(16);
                            }
                            else
                            {
                                demande.ContentForFrontEnd = null;
                                // With Content skipped, the explicit column list has no Content,
                                // so every later column sits one index lower; Extra moves from 17
                                // to 16.
                                nb = -1; // Décalage pour les colonnes suivantes quand Content est exclu
                            }

                            // Mise à jour des index selon la présence ou non du Content
                            if (reader.FieldCount > 17 + nb && !reader.IsDBNull(17 + nb)) demande.Extra = reader.GetString(17 + nb);
                            if (reader.FieldCount > 18 + nb && !reader.IsDBNull(18 + nb)) demande.StoreName = reader.GetString(18 + nb);
                            if (reader.FieldCount > 19 + nb && !reader.IsDBNull(19 + nb)) demande.CategoryId = reader.GetInt32(19 + nb);
                            if (reader.FieldCount > 20 + nb && !reader.IsDBNull(20 + nb)) demande.CategoryName = reader.GetString(20 + nb);
                            if (reader.FieldCount > 21 + nb && !reader.IsDBNull(21 + nb)) demande.TicketID = reader.GetInt32(21 + nb);

                            ldemandes.Add(demande);
                        }
                    }
                    // For a single ticket found by compteur, its direct children follow it in the
                    // same list, newest first; the parent is always first.
                    if (mode == 1 && ldemandes.Count > 0)
                    {
                        // The child read fills fields only up to Extra; StoreName, Category and
                        // TicketID stay at their defaults for sub-tickets.
                        string subTicketsQuery = $"SELECT {columnsToSelect} FROM Demandes WHERE Demandes.demandParentId={id} ORDER BY Demandes.Created DESC";
                        SqlCommand subTicketsCommand = new SqlCommand(subTicketsQuery, myConnectionRead);

                        using (SqlDataReader subReader = subTicketsCommand.ExecuteReader())
                        {
                            while (subReader.Read())
                            {
                                BraraLinDemande subDemande = new BraraLinDemande();

                                if (!subReader.IsDBNull(0)) subDemande.compteur = subReader.GetInt32(0);
                                if (!subReader.IsDBNull(1)) subDemande.userLevelId = subReader.GetInt32(1);
                                if (!subReader.IsDBNull(2)) subDemande.demandParentId = subReader.GetInt32(2);
                                if (!subReader.IsDBNull(3)) subDemande.Created = subReader.GetDateTime(3);
                                if (!subReader.IsDBNull(4)) subDemande.CreatedId = subReader.GetInt32(4);
                                if (!subReader.IsDBNull(5)) subDemande.CreatedName = subReader.GetString(5);
                                if (!subReader.IsDBNull(6)) subDemande.LastUpdated = subReader.GetDateTime(6);
                                if (!subReader.IsDBNull(7)) subDemande.LastUpdatedId = subReader.GetInt32(7);
                                if (!subReader.IsDBNull(8)) subDemande.LastUpdatedName = subReader.GetString(8);
                                if (!subReader.IsDBNull(9)) subDemande.Status = subReader.GetInt32(9);
                                if (!subReader.IsDBNull(10)) subDemande.AssigneeId = subReader.GetInt32(10);
                                if (!subReader.IsDBNull(11)) subDemande.AssigneeName = subReader.GetString(11);
                                if (!subReader.IsDBNull(12)) subDemande.Priority = subReader.GetInt32(12);
                                if (!subReader.IsDBNull(13)) subDemande.AuthorId = subReader.GetInt32(13);
                                if (!subReader.IsDBNull(14)) subDemande.AuthorName = subReader.GetString(14);
                                if (!subReader.IsDBNull(15)) subDemande.Title = subReader.GetString(15);

                                int nb = 0;
                                if (!skipContent && subReader.FieldCount > 16)
                                {
                                    if (!subReader.IsDBNull(16)) subDemande.ContentForFrontEnd = subReader.GetString(16);
                                }
                                else
                                {
                                    subDemande.ContentForFrontEnd = null;
                                    nb = -1;
                                }

                                if (subReader.FieldCount > 17 + nb && !subReader.IsDBNull(17 + nb)) subDemande.Extra = subReader.GetString(17 + nb);

                                ldemandes.Add(subDemande);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("getBraraLinDemandeSQL exception:" + ex.Message);
            }
            finally
            {
                // Closing only when Open avoids a redundant call after a failed Open; Dispose
                // always runs.
                if (myConnectionRead != null)
                {
                    if (myConnectionRead.State == ConnectionState.Open) myConnectionRead.Close();
                    myConnectionRead.Dispose();
                }
            }

            return ldemandes;
        }

        /// <summary>
        /// Returns true when a Status condition appears anywhere in the filter tree, either as
        /// ["Status", op, value] or nested under "and"/"or". Any error is logged and counts as no
        /// Status filter.
        /// </summary>
        private bool DetectStatusFilter(dynamic filterObj)
        {
            try
            {
                // Vérification si l'objet filtré est null
                if (filterObj == null) return false;

                // Vérification pour detecter un filtre direct sur Status
                if (filterObj is System.Collections.IList filterList)
                {
                    // Cas d'un filtre simple comme ["Status", "=",3]
                    if (filterList.Count == 3 && filterList[0] != null &&
                        string.Equals(filterList[0].ToString(), "Status", StringComparison.OrdinalIgnoreCase))
                    {
                        AjouteDebugSQL($"Filtre simple sur Status détecté: {JsonConvert.SerializeObject(filterObj)}");
                        return true;
                    }

                    // Cas d'un filtre complexe avec "and"
                    if (filterList.Count >= 2)
                    {
                        // Récupération de l'opérateur du filtre
                        string op = filterList[0]?.ToString()?.ToLowerInvariant();

                        // Si l'opérateur est "and" ou "or", vérifier les sous-filtres
                        if (op == "and" || op == "or")
                        {
                            // Prefix form ["and", f1, f2, ...]: every element after the operator
                            // is checked.
                            for (int i = 1; i < filterList.Count; i++)
                            {
                                if (DetectStatusFilter(filterList[i]))
                                    return true;
                            }
                        }

                        // Cas où le deuxième élément du filtre est un opérateur logique
                        if (filterList.Count == 3 &&
                            (filterList[1]?.ToString()?.ToLowerInvariant() == "and" ||
                             filterList[1]?.ToString()?.ToLowerInvariant() == "or"))
                        {
                            // Infix form [f1, "and", f2]: both operands are checked.
                            return DetectStatusFilter(filterList[0]) || DetectStatusFilter(filterList[2]);
                        }
                    }
                }

                // Aucun filtre sur Status détecté
                return false;
            }
            catch (Exception ex)
            {
                AjouteDebugSQL($"Erreur dans DetectStatusFilter: {ex.Message}");
                return false;
            }
        }

        // Méthode helper pour valider les noms de colonnes (sécurité)
        private bool IsValidColumnName(string columnName)
        {
            // Lookup is case-sensitive, so "status" is rejected while "Status" is accepted.
            string[] validColumns = { "compteur", "userLevelId", "demandParentId", "Created", "CreatedId", "CreatedName",
                                "LastUpdated", "LastUpdatedId", "LastUpdatedName", "Status", "AssigneeId", "AssigneeName",
                                         "Priority", "AuthorId", "AuthorName", "Title", "Extra", "StoreName", "CategoryId", "CategoryName","TicketID" };
            return Array.Exists(validColumns, col => col.Equals(columnName));
        }
    }
}
