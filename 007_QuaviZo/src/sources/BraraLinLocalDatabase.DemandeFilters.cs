/*
 * Turns JSON-style filter arrays into SQL conditions on the Demandes table, writes and deletes
 * Demandes rows, and keeps two stored procedures at a required version. For filters,
 * TestFilterStructure parses the JSON, checks for a three-element [list, "and"/"or", value] shape
 * and passes it to ConvertFilterToSql. ProcessSimpleFilter and ProcessPairFilter each return a SQL
 * fragment and add its parameter values to the SqlCommand they are given, so a fragment can only
 * run on that same command. The insert, update and delete methods each open their own connection
 * from myConnectionString. On failure they store the message in the shared error field and log it
 * through AjouteDebugSQL. EnsureStoredProcedureExists opens one connection and passes it to its
 * helpers, which check whether a procedure exists, read its version, drop it and create it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Net.Mail;
using System.Windows.Controls;
using System.Net.Http;
using System.Web;
using System.Security.Policy;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using System.Security.Cryptography;
using Microsoft.SqlServer.Management.Smo;
using QuaviZo.sources;
using System.Windows.Resources;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Management;
using System.Management.Automation;
using WebSocket4Net;
using System.ServiceProcess;

namespace QuaviZo.sources
{
    public partial class BraraLinLocalDatabase
    {
        /// <summary>
        /// Teste la structure d'un filtre et retourne SQL généré sans exécuter
        /// </summary>
        /// <param name="filterJson">JSON du filtre</param>
        /// <returns>SQL généré ou null</returns>
        public string TestFilterStructure(string filterJson)
        {
            // All parsing and checks sit inside this try, so malformed JSON or an unexpected
            // element type ends in the catch below, which logs the error and returns null.
            try
            {
                AjouteDebugSQL("TestFilterStructure - Analyse de: " + filterJson);

                // Désérialiser
                var filter = JsonConvert.DeserializeObject<dynamic>(filterJson);

                // Log information détaillée sur la structure
                string tp = filter?.GetType()?.FullName ?? "null";
                // The runtime type name is logged because the structure checks below depend on the
                // concrete types Newtonsoft produces, and a mismatch is otherwise silent.
                AjouteDebugSQL("TestFilterStructure - Type: " + tp);

                // Only a deserialized value that implements IList goes on to the checks below;
                // anything else falls through to the "not recognised" log and a null result.
                if (filter is IList)
                {
                    // C'est un tableau, analyser les éléments
                    var filterArray = filter as IList;
                    AjouteDebugSQL($"TestFilterStructure - C'est un tableau de {filterArray.Count} éléments");

                    // Only an exact [left, operator, right] triple is tested, for example
                    // [["Status","=","Open"],"and",["Priority",">",2]]; a list of any other length
                    // returns null.
                    if (filterArray.Count == 3)
                    {
                        // The three elements are read by fixed position, which the Count check
                        // just above makes valid.
                        var item1 = filterArray[0];
                        var item2 = filterArray[1];
                        var item3 = filterArray[2];

                        // Each element's type is logged so a filter that fails to match can be
                        // diagnosed from the debug output.
                        string type1 = item1?.GetType()?.FullName ?? "null";
                        string type2 = item2?.GetType()?.FullName ?? "null";
                        string type3 = item3?.GetType()?.FullName ?? "null";

                        AjouteDebugSQL("TestFilterStructure - Élément 1: Type=" + type1);
                        AjouteDebugSQL("TestFilterStructure - Élément 2: Type=" + type2);
                        AjouteDebugSQL("TestFilterStructure - Élément 3: Type=" + type3);

                        // Vérifier si c'est [[Filter], Operator, [Filter]]
                        if (item1 is IList)
                        {
                            // The left side must itself be a list for the triple to count as a
                            // combined filter rather than a simple [field, op, value] triple.
                            AjouteDebugSQL("TestFilterStructure - Le premier élément est un tableau");

                            // The operator may come back as a plain string or as a JValue, which
                            // is how Newtonsoft represents a JSON string inside an array.
                            if (item2 is string || item2 is JValue)
                            {
                                // ToString on either form yields the raw text, such as "and".
                                string op = item2.ToString();
                                // The operator is compared without regard to case, so "AND" and
                                // "Or" are accepted; any other word, such as "not", leads to the
                                // null result.
                                bool isOperator = op.ToLowerInvariant() == "and" || op.ToLowerInvariant() == "or";
                                AjouteDebugSQL($"TestFilterStructure - Le second élément est: {op}, Est opérateur: {isOperator}");

                                // Only a recognised "and" or "or" reaches SQL generation;
                                // otherwise control drops through the nested ifs to the "not
                                // recognised" path.
                                if (isOperator)
                                {
                                    // Il s'agit bien de notre structure spéciale [[Filter], Operator, [Filter]]
                                    AjouteDebugSQL("TestFilterStructure - Structure identifiée: [[filtre1], 'and'/'or', filtre2]");

                                    // Générer le SQL sans l'exécuter
                                    AjouteDebugSQL("TestFilterStructure - C'est un filtre complexe imbriqué");

                                    // Créer un SqlCommand fictif pour tester
                                    SqlCommand command = new SqlCommand();
                                    // This command is only a container for the parameters
                                    // ConvertFilterToSql adds. Its connection is built from the
                                    // read connection string but is not opened here.
                                    command.Connection = new SqlConnection(myConnectionStringRead);

                                    // Générer SQL via ConvertFilterToSql
                                    string sqlResult = ConvertFilterToSql(filter, command);
                                    // The generated text may include @param_ placeholders whose
                                    // values exist only on the local command. The returned string
                                    // is therefore for inspection and cannot be executed on its
                                    // own.
                                    AjouteDebugSQL("TestFilterStructure - Résultat SQL: " + (sqlResult ?? "null"));

                                    // A nested filter returns here; every other path returns null.
                                    return sqlResult;
                                }
                            }
                        }
                    }
                }

                // Reached for a non-list value, a list that is not three elements long, a left
                // side that is not a list, or an operator other than and/or.
                AjouteDebugSQL("TestFilterStructure - Structure non reconnue");
                return null;
            }
            catch (Exception ex)
            {
                // Both the message and the stack trace are logged, and null is returned, so
                // callers see an exception the same way as an unrecognised structure.
                AjouteDebugSQL("TestFilterStructure - Exception: " + ex.Message);
                AjouteDebugSQL("TestFilterStructure - StackTrace: " + ex.StackTrace);
                return null;
            }
        }


        #region SÉCURITÉ : MÉTHODES DE VALIDATION ET SANITIZATION

        /// <summary>
        /// Traite un filtre simple [champ, opérateur, valeur]
        /// </summary>
        private string ProcessSimpleFilter(string field, string op, object value, SqlCommand command)
        {
            // Vérification de sécurité renforcée
            if (string.IsNullOrWhiteSpace(field) || string.IsNullOrWhiteSpace(op))
            {
                // An empty string means "no condition"; ProcessPairFilter skips empty fragments,
                // so the filter is dropped instead of producing invalid SQL.
                LogSecurityEvent($"Champ ou opérateur vide");
                return "";
            }

            // Valider le champ avec liste blanche stricte
            if (!IsValidColumnName(field))
            {
                // A field rejected by IsValidColumnName is logged and turned into an empty
                // fragment, just like an empty field.
                LogSecurityEvent($"Colonne non autorisée: {field}");
                return "";
            }

            // Générer un nom de paramètre sécurisé
            string paramName = "@param_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // EscapeIdentifier removes every character outside A-Z, a-z, 0-9 and underscore after
            // the name has been checked, so "Status]" would end up as "Status".
            string escapedField = EscapeIdentifier(field);

            // Matching is done on the lower-cased operator, so "Contains" and "CONTAINS" behave
            // the same. The paramName built above is the first 8 hex digits of a new Guid, for
            // example "@param_3f2a9c1b", so fragments that share one command get distinct names
            // unless the random prefixes happen to match.
            switch (op.ToLowerInvariant())
            {
                // Equality with a null value becomes IS NULL, because "= NULL" never matches in
                // SQL.
                case "=":
                    if (value == null) return $"[Demandes].[{escapedField}] IS NULL";
                    command.Parameters.Add(new SqlParameter(paramName, GetSqlParameterValue(value)));
                    return $"[Demandes].[{escapedField}] = {paramName}";

                // A null with "<>" becomes IS NOT NULL, mirroring the equality case.
                case "<>":
                    if (value == null) return $"[Demandes].[{escapedField}] IS NOT NULL";
                    command.Parameters.Add(new SqlParameter(paramName, GetSqlParameterValue(value)));
                    return $"[Demandes].[{escapedField}] <> {paramName}";

                // The four ordering operators share one branch. The operator text is copied
                // verbatim into the SQL, which these case labels limit to exactly four literals.
                case ">":
                case ">=":
                case "<":
                case "<=":
                    // An ordering comparison with a null value has no meaning, so the whole
                    // condition is dropped.
                    if (value == null) return "";
                    object convertedValue = GetSqlParameterValue(value);
                    command.Parameters.Add(new SqlParameter(paramName, convertedValue));
                    // For example, a JSON number 5 arrives as a JValue and is unwrapped to a long,
                    // which shows here as Type: Int64.
                    AjouteDebugSQL($"ProcessSimpleFilter - Paramètre ajouté: {paramName} = {convertedValue} (Type: {convertedValue.GetType().Name})");
                    // This gives, for example, "[Demandes].[Priority] >= @param_3f2a9c1b".
                    string filterSql = $"[Demandes].[{escapedField}] {op} {paramName}";
                    AjouteDebugSQL($"ProcessSimpleFilter - Filtre comparaison: {filterSql}");
                    return filterSql;

                case "contains":
                    if (value == null) return "";
                    // Wildcard characters in the user's text are escaped first, so "50%" becomes
                    // "50[%]" and the parameter becomes "%50[%]%", which matches a literal "50%"
                    // anywhere in the column.
                    string safeContainsValue = SanitizeLikeParameter(value.ToString());
                    command.Parameters.Add(new SqlParameter(paramName, $"%{safeContainsValue}%"));
                    // Only this LIKE variant writes its pattern to the security log.
                    LogSecurityEvent($"Filtre CONTAINS: {escapedField} LIKE %{safeContainsValue}%");
                    return $"[Demandes].[{escapedField}] LIKE {paramName}";

                // The pattern gets a trailing % only, so "AB" matches values that begin with "AB".
                case "startswith":
                    if (value == null) return "";
                    string safeStartsValue = SanitizeLikeParameter(value.ToString());
                    command.Parameters.Add(new SqlParameter(paramName, $"{safeStartsValue}%"));
                    return $"[Demandes].[{escapedField}] LIKE {paramName}";

                // The pattern gets a leading % only, so "AB" matches values that end with "AB".
                case "endswith":
                    if (value == null) return "";
                    string safeEndsValue = SanitizeLikeParameter(value.ToString());
                    command.Parameters.Add(new SqlParameter(paramName, $"%{safeEndsValue}"));
                    return $"[Demandes].[{escapedField}] LIKE {paramName}";

                // The same %value% pattern as contains, negated with NOT LIKE.
                case "notcontains":
                    if (value == null) return "";
                    string safeNotContainsValue = SanitizeLikeParameter(value.ToString());
                    command.Parameters.Add(new SqlParameter(paramName, $"%{safeNotContainsValue}%"));
                    return $"[Demandes].[{escapedField}] NOT LIKE {paramName}";

                // The value is ignored and no parameter is added. A NULL column, or one made only
                // of spaces, counts as blank because LTRIM(RTRIM(...)) reduces spaces to ''.
                case "isblank":
                    return $"([Demandes].[{escapedField}] IS NULL OR LTRIM(RTRIM([Demandes].[{escapedField}])) = '')";

                // This is the exact negation of isblank: the column must be non-NULL and must
                // contain something besides spaces.
                case "isnotblank":
                    return $"([Demandes].[{escapedField}] IS NOT NULL AND LTRIM(RTRIM([Demandes].[{escapedField}])) <> '')";

                case "between":
                    // Between needs a two-element list such as [10, 20]; a scalar or a list of any
                    // other length drops the condition.
                    if (!(value is IList) || ((IList)value).Count != 2) return "";

                    // Each bound gets its own freshly generated parameter name.
                    string paramMin = "@param_" + Guid.NewGuid().ToString("N").Substring(0, 8);
                    string paramMax = "@param_" + Guid.NewGuid().ToString("N").Substring(0, 8);

                    IList rangeValues = value as IList;
                    var minVal = rangeValues[0];
                    var maxVal = rangeValues[1];

                    // If either bound is a C# null, the whole condition is dropped rather than
                    // left open-ended.
                    if (minVal == null || maxVal == null) return "";

                    command.Parameters.Add(new SqlParameter(paramMin, GetSqlParameterValue(minVal)));
                    command.Parameters.Add(new SqlParameter(paramMax, GetSqlParameterValue(maxVal)));

                    // SQL BETWEEN includes both ends, so [10, 20] matches 10 and 20 as well.
                    return $"[Demandes].[{escapedField}] BETWEEN {paramMin} AND {paramMax}";

                case "in":
                    // An empty or non-list value yields no condition, because an empty IN () list
                    // would not parse.
                    if (!(value is IList) || ((IList)value).Count == 0) return "";

                    IList listValues = value as IList;
                    var paramList = new List<string>();
                    
                    // ✅ SÉCURITÉ : Limite raisonnable pour éviter les abus
                    int maxParams = Math.Min(listValues.Count, 1000);
                    // The loop stops at 1000 elements, so a 1500-item list yields an IN list built
                    // from its first 1000 items only.
                    for (int i = 0; i < maxParams; i++)
                    {
                        // C# null items are skipped rather than bound, so they do not add a
                        // placeholder.
                        if (listValues[i] != null)
                        {
                            string inParam = "@param_" + Guid.NewGuid().ToString("N").Substring(0, 8);
                            command.Parameters.Add(new SqlParameter(inParam, GetSqlParameterValue(listValues[i])));
                            paramList.Add(inParam);
                        }
                    }

                    // If every item was null, no placeholders exist, and the condition is dropped.
                    if (paramList.Count == 0) return "";

                    // For example, ["A","B"] gives "[Demandes].[Status] IN (@param_1a2b3c4d,
                    // @param_5e6f7a8b)".
                    return $"[Demandes].[{escapedField}] IN ({string.Join(", ", paramList)})";

                default:
                    // An unknown operator is logged and turned into an empty fragment, so the rest
                    // of the filter still builds.
                    LogSecurityEvent($"Opérateur non supporté: {op}");
                    return "";
            }
        }
        
        /// <summary>
        /// Traite un filtre complexe [filtre1, condition, filtre2]
        /// </summary>
        private object ProcessPairFilter(List<object> filters, string condition, SqlCommand command, int depth)
        {
            // The depth value is only logged here and passed on, one higher, to
            // ConvertFilterToSql.
            AjouteDebugSQL($"ProcessPairFilter - Début avec condition={condition}, depth={depth}");
            
            // Only a case-insensitive "and" gives AND; any other text, including null, gives OR.
            string sqlCondition = string.Equals(condition, "and", StringComparison.OrdinalIgnoreCase) ? " AND " : " OR ";
            
            // Pour stocker les sous-requêtes SQL
            List<string> subqueries = new List<string>();
            
            // Traiter les filtres par paires
            for (int i = 1; i <= 2; i++)
            {
                // The loop converts filters[1] and filters[2] one at a time. An exception on one
                // side, including an index past the end of a short list, is logged and drops only
                // that side.
                try {
                    AjouteDebugSQL($"ProcessPairFilter - Traitement du filtre {i}");
                    // The shared command is passed down, so parameters from both sides accumulate
                    // on it.
                    string subSql = ConvertFilterToSql(filters[i], command, depth + 1);
                    
                    // Empty or null sub-results are dropped, so they add no empty pair of
                    // parentheses.
                    if (!string.IsNullOrEmpty(subSql))
                    {
                        // Each side is wrapped in parentheses so an OR inside it cannot bind
                        // across the joining operator, for example "(A OR B) AND (C)".
                        subqueries.Add("(" + subSql + ")");
                        AjouteDebugSQL($"ProcessPairFilter - Filtre {i} ajouté: {subSql}");
                    }
                }
                catch(Exception ex) {
                    AjouteDebugSQL($"ProcessPairFilter - Exception: {ex.Message}");
                }
            }
            
            // If both sides came out empty, the pair produces no condition.
            if (subqueries.Count == 0)
                return "";
                
            // With one surviving side the result is just "(X)", and no operator is added.
            string result = string.Join(sqlCondition, subqueries);
            AjouteDebugSQL($"ProcessPairFilter - Résultat: {result}");
            // The declared return type is object, but every path shown returns a string.
            return result;
        }

        /// <summary>
        /// Échappe un identifiant SQL pour éviter l'injection
        /// </summary>
        private string EscapeIdentifier(string identifier)
        {
            // A null or blank name gives an empty identifier.
            if (string.IsNullOrWhiteSpace(identifier))
                return "";

            // Supprimer tout caractère potentiellement dangereux
            var regex = new System.Text.RegularExpressions.Regex(@"[^a-zA-Z0-9_]");
            // Every character outside ASCII letters, digits and underscore is deleted, so an
            // accented letter is removed rather than transliterated; "Créée" becomes "Cre".
            string cleaned = regex.Replace(identifier, "");
            
            // Limiter la longueur
            if (cleaned.Length > 64)
                cleaned = cleaned.Substring(0, 64);
                
            // The cleaned name is at most 64 characters.
            return cleaned;
        }

        /// <summary>
        /// Échappe les caractères spéciaux dans les paramètres LIKE
        /// </summary>
        private string SanitizeLikeParameter(string input)
        {
            // Null or empty input gives "", which the LIKE branches turn into a pattern of
            // wildcards only.
            if (string.IsNullOrEmpty(input))
                return "";

            // Échapper les caractères spéciaux LIKE
            string sanitized = input
                .Replace("[", "[[]")
                .Replace("%", "[%]")
                .Replace("_", "[_]")
                .Replace("^", "[^]");

            // "[" is replaced first; if it were done later, it would re-escape the brackets added
            // around %, _ and ^. For example, "a_b%" becomes "a[_]b[%]".
            return sanitized;
        }

        /// <summary>
        /// Convertit une valeur en type SQL sécurisé
        /// </summary>
        private object GetSqlParameterValue(object value)
        {
            // A C# null is sent to SQL Server as DBNull.
            if (value == null)
                return DBNull.Value;

            // Nettoyer les valeurs JToken
            if (value is JValue jValue)
            {
                // A JValue is unwrapped to its inner CLR value, and a JSON null inside it becomes
                // DBNull. This branch returns before the string and date checks below, so those
                // checks apply only to raw string and DateTime arguments.
                return jValue.Value ?? DBNull.Value;
            }

            // Protection contre les chaînes trop longues
            if (value is string stringValue)
            {
                // Strings longer than 4000 characters are cut to their first 4000, so a
                // 5000-character value is compared using only its first 4000.
                if (stringValue.Length > 4000) // Limite raisonnable
                    return stringValue.Substring(0, 4000);
                return stringValue;
            }

            // Valider les dates
            if (value is DateTime dateValue)
            {
                // A date before 1900-01-01 or after 2100-12-31 is replaced by the current local
                // time instead of being rejected.
                if (dateValue < new DateTime(1900, 1, 1) || dateValue > new DateTime(2100, 12, 31))
                    return DateTime.Now; // Valeur par défaut sécurisée
                return dateValue;
            }

            // Every other type, such as numbers, booleans or lists, is passed through unchanged.
            return value;
        }

        /// <summary>
        /// Log des événements de sécurité pour audit
        /// </summary>
        private void LogSecurityEvent(string message, Exception ex = null)
        {
            // Security events go to the same debug log as everything else, marked only by the
            // "SÉCURITÉ: " prefix.
            AjouteDebugSQL("SÉCURITÉ: " + message);
            // The exception details are optional; every call shown passes only a message.
            if (ex != null)
            {
                AjouteDebugSQL("Exception: " + ex.Message);
                AjouteDebugSQL("Stack: " + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Convertit une valeur en texte pour un paramètre SQL (null devient une chaîne vide).
        /// </summary>
        private static string ToSqlText(object value)
        {
            // Null becomes an empty string, not DBNull, so the id-style columns written through
            // this helper receive '' rather than NULL.
            return value == null ? "" : value.ToString();
        }

        #region SQL Construction/Update methods
        /// <summary>
        /// Overwrites the listed columns of the Demandes row whose compteur equals
        /// demande.compteur. It returns the same object on success and null on any exception, with
        /// the message left in the error field. Created, CreatedId, CreatedName, userLevelId and
        /// demandParentId are not in the SET list, so an update leaves them unchanged.
        /// </summary>
        public BraraLinDemande BraraLinDemandeUpdateSQL(BraraLinDemande demande)
        {
            SqlConnection connection = null;
            try
            {
                // Each call opens its own connection, which the finally block closes and disposes.
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    // The SET clause is built from fixed text. The @name placeholders are matched
                    // to the parameters below by name, so their order does not have to match.
                    String sql = "UPDATE Demandes SET ";
                    sql += "Demandes.[LastUpdated]=@LastUpdated";
                    sql += ",Demandes.[LastUpdatedId]=@LastUpdatedId";
                    sql += ",Demandes.[LastUpdatedName]=@LastUpdatedName";
                    sql += ",Demandes.[Status]=@Status";
                    sql += ",Demandes.[AssigneeId]=@AssigneeId";
                    sql += ",Demandes.[AssigneeName]=@AssigneeName";
                    sql += ",Demandes.[Priority]=@Priority";
                    sql += ",Demandes.[AuthorId]=@AuthorId";
                    sql += ",Demandes.[AuthorName]=@AuthorName";
                    sql += ",Demandes.[Title]=@Title";
                    sql += ",Demandes.[ContentForFrontEnd]=@ContentForFrontEnd";
                    sql += ",Demandes.[Extra]=@Extra";
                    sql += ",Demandes.[StoreName]=@StoreName";
                    sql += ",Demandes.[CategoryId]=@CategoryId";
                    sql += ",Demandes.[CategoryName]=@CategoryName";
                    sql += ",Demandes.[StartDate]=@StartDate";
                    sql += ",Demandes.[EndDate]=@EndDate";
                    
                    // ⭐ Mise à jour du TicketID si fourni
                    if (demande.TicketID > 0)
                    {
                        // TicketID is written only when it is positive, so a value of 0 leaves the
                        // stored ticket number unchanged.
                        sql += ",Demandes.[TicketID]='" + demande.TicketID.ToString() + "'";
                    }
                    
                    // The row is selected by compteur alone. If no row matches, zero rows change,
                    // yet the method still returns demande, because the affected-row count is not
                    // checked.
                    sql += " WHERE ((Demandes.compteur)=" + demande.compteur.ToString() + ");";

                    SqlCommand command = new SqlCommand(sql);
                    // Id-like fields go through AddWithValue and ToSqlText and are sent as text,
                    // name fields are typed NVarChar(512), the two content fields are Text, and
                    // the date fields are DateTime.
                    command.Parameters.Add("@LastUpdated", SqlDbType.DateTime).Value = demande.LastUpdated;
                    command.Parameters.AddWithValue("@LastUpdatedId", ToSqlText(demande.LastUpdatedId));
                    command.Parameters.Add("@LastUpdatedName", SqlDbType.NVarChar, 512).Value = demande.LastUpdatedName;
                    command.Parameters.AddWithValue("@Status", ToSqlText(demande.Status));
                    command.Parameters.AddWithValue("@AssigneeId", ToSqlText(demande.AssigneeId));
                    command.Parameters.Add("@AssigneeName", SqlDbType.NVarChar, 512).Value = demande.AssigneeName;
                    command.Parameters.AddWithValue("@Priority", ToSqlText(demande.Priority));
                    command.Parameters.AddWithValue("@AuthorId", ToSqlText(demande.AuthorId));
                    command.Parameters.Add("@AuthorName", SqlDbType.NVarChar, 512).Value = demande.AuthorName;
                    command.Parameters.Add("@Title", SqlDbType.NVarChar, 512).Value = demande.Title;
                    // The two long-content fields use the Text type, so they are not held to the
                    // 512-character size of the name fields.
                    command.Parameters.Add("@ContentForFrontEnd", SqlDbType.Text).Value = demande.ContentForFrontEnd;
                    command.Parameters.Add("@Extra", SqlDbType.Text).Value = demande.Extra;
                    command.Parameters.Add("@StoreName", SqlDbType.NVarChar, 512).Value = demande.StoreName;
                    command.Parameters.AddWithValue("@CategoryId", ToSqlText(demande.CategoryId));
                    command.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 512).Value = demande.CategoryName;
                    command.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = demande.StartDate;
                    command.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = demande.EndDate;

                    // The command is attached to the open connection only after all parameters are
                    // set, just before it runs.
                    command.Connection = connection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                    return demande;
                }
            }
            catch (Exception ex)
            {
                // The failure message goes into the shared error field and control falls through
                // to return null.
                error = ex.Message;
                AjouteDebugSQL("BraraLinDemandeUpdateSQL: error:" + error);
            }
            finally
            {
                // Whether the update succeeded or failed, the connection is closed if open and
                // then disposed.
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            // Reached only after an exception.
            return null;
        }
        /// <summary>
        /// Inserts a new Demandes row and fills in demande.TicketID and demande.compteur on the
        /// same object before returning it. It returns null if any step throws. A top-level demand
        /// (demandParentId 0) draws the next ticket number from the Sequences table; a child demand
        /// gets ticket 0.
        /// </summary>
        public BraraLinDemande BraraLinDemandeAddSQL(BraraLinDemande demande)
        {
            SqlConnection connection = null;
            try
            {
                // The ticket lookup, the insert and the identity read all share this one
                // connection.
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    
                    // ⭐ Génération du numéro de ticket séquentiel (seulement pour les demandes parentes)
                    if (demande.demandParentId == 0)
                    {
                        // ⭐ Utiliser une séquence SQL pour obtenir le prochain TicketID
                        string getNextTicketSql = @"
                    DECLARE @NextTicketID INT;
                    
                    UPDATE Sequences 
                    SET @NextTicketID = CurrentValue, 
                        CurrentValue = CurrentValue + 1,
                        LastUpdated = GETUTCDATE()
                    WHERE SequenceName = 'TicketID';
                    
                    SELECT @NextTicketID;";
                        
                        // The batch reads CurrentValue into @NextTicketID and increments the
                        // stored value in one UPDATE, then returns the variable.
                        SqlCommand getTicketCommand = new SqlCommand(getNextTicketSql, connection);
                        // If no 'TicketID' row exists, the UPDATE touches nothing, @NextTicketID
                        // stays NULL, and the scalar comes back as DBNull.
                        object result = getTicketCommand.ExecuteScalar();
                        
                        if (result != null && result != DBNull.Value)
                        {
                            // A non-null result becomes this demand's ticket number.
                            demande.TicketID = Convert.ToInt32(result);
                        }
                        else
                        {
                            // Si la séquence n'existe pas, l'initialiser
                            string createSequenceTable = @"
                        INSERT INTO Sequences (SequenceName, CurrentValue, Description)
                        VALUES ('TicketID', 1001, 'Séquence pour les numéros de tickets');
                        
                        SELECT 1000;";
                            
                            // On first use the sequence row is created with CurrentValue 1001 and
                            // the literal 1000 is returned, so the first ticket is 1000.
                            SqlCommand createCommand = new SqlCommand(createSequenceTable, connection);
                            demande.TicketID = Convert.ToInt32(createCommand.ExecuteScalar());
                        }
                    }
                    else
                    {
                        // Pour les demandes enfants, pas de numéro de ticket (0)
                        demande.TicketID = 0;
                    }

                    // Unlike the update, the INSERT matches values to columns by position, so the
                    // column list and the VALUES list must stay in the same order.
                    String sql = "INSERT INTO ";
                    sql += "Demandes([userLevelId],[demandParentId],[Created],[CreatedId],[CreatedName],[LastUpdated],[LastUpdatedId],[LastUpdatedName],[Status],[AssigneeId],[AssigneeName],[Priority],[AuthorId],[AuthorName],[Title],[ContentForFrontEnd],[Extra],[StoreName],[CategoryId],[CategoryName],[TicketID],[StartDate],[EndDate]) VALUES (";
                    sql += "@userLevelId,";
                    // demandParentId is written into the statement text from its integer value, so
                    // it has no matching parameter below.
                    sql += "'" + demande.demandParentId.ToString() + "',";
                    sql += "@Created,";
                    sql += "@CreatedId,";
                    sql += "@CreatedName,";
                    sql += "@LastUpdated,";
                    sql += "@LastUpdatedId,";
                    sql += "@LastUpdatedName,";
                    sql += "@Status,";
                    sql += "@AssigneeId,";
                    sql += "@AssigneeName,";
                    sql += "@Priority,";
                    sql += "@AuthorId,";
                    sql += "@AuthorName,";
                    sql += "@Title,";
                    sql += "@ContentForFrontEnd,";
                    sql += "@Extra,";
                    sql += "@StoreName,";
                    sql += "@CategoryId,";
                    sql += "@CategoryName,";
                    // TicketID, set above, is likewise written into the statement text.
                    sql += "'" + demande.TicketID.ToString() + "',";
                    sql += "@StartDate,";
                    sql += "@EndDate);";

                    // The parameters follow the same typing as in the update: ids as text through
                    // ToSqlText, names as NVarChar(512), content as Text, dates as DateTime.
                    SqlCommand command = new SqlCommand(sql);
                    command.Parameters.AddWithValue("@userLevelId", ToSqlText(demande.userLevelId));
                    command.Parameters.Add("@Created", SqlDbType.DateTime).Value = demande.Created;
                    command.Parameters.AddWithValue("@CreatedId", ToSqlText(demande.CreatedId));
                    command.Parameters.Add("@CreatedName", SqlDbType.NVarChar, 512).Value = demande.CreatedName;
                    command.Parameters.Add("@LastUpdated", SqlDbType.DateTime).Value = demande.LastUpdated;
                    command.Parameters.AddWithValue("@LastUpdatedId", ToSqlText(demande.LastUpdatedId));
                    command.Parameters.Add("@LastUpdatedName", SqlDbType.NVarChar, 512).Value = demande.LastUpdatedName;
                    command.Parameters.AddWithValue("@Status", ToSqlText(demande.Status));
                    command.Parameters.AddWithValue("@AssigneeId", ToSqlText(demande.AssigneeId));
                    command.Parameters.Add("@AssigneeName", SqlDbType.NVarChar, 512).Value = demande.AssigneeName;
                    command.Parameters.AddWithValue("@Priority", ToSqlText(demande.Priority));
                    command.Parameters.AddWithValue("@AuthorId", ToSqlText(demande.AuthorId));
                    command.Parameters.Add("@AuthorName", SqlDbType.NVarChar, 512).Value = demande.AuthorName;
                    command.Parameters.Add("@Title", SqlDbType.NVarChar, 512).Value = demande.Title;
                    command.Parameters.Add("@ContentForFrontEnd", SqlDbType.Text).Value = demande.ContentForFrontEnd;
                    command.Parameters.Add("@Extra", SqlDbType.Text).Value = demande.Extra;
                    command.Parameters.Add("@StoreName", SqlDbType.NVarChar, 512).Value = demande.StoreName;
                    command.Parameters.AddWithValue("@CategoryId", ToSqlText(demande.CategoryId));
                    command.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 512).Value = demande.CategoryName;
                    command.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = demande.StartDate;
                    command.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = demande.EndDate;

                    // The command is attached to the connection that already ran the ticket
                    // lookup, so the insert runs in the same session.
                    command.Connection = connection;
                    command.ExecuteNonQuery();

                    // @@Identity returns the last identity value created in this session, so it
                    // must run on the same connection and right after the insert.
                    sql = "Select @@Identity";
                    command.CommandText = sql;
                    // Storing the new key in compteur makes a later
                    // updateOrCreateBraraLinDemandeSQL call take the update path.
                    demande.compteur = Convert.ToInt32(command.ExecuteScalar());
                    command.Dispose();
                    return demande;

                }

            }
            catch (Exception ex)
            {
                // The failure message is stored and logged, and the method then returns null.
                error = ex.Message;
                AjouteDebugSQL("BraraLinDemandeAddSQL exception: " + error);
            }
            finally
            {
                // The connection is closed and disposed whether or not the insert succeeded.
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            // Reached only after an exception.
            return null;
        }
        /// <summary>
        /// Deletes the demand whose compteur equals id, then every row whose demandParentId equals
        /// id. Only direct children are removed, and the two deletes do not share a transaction, so
        /// if the second fails the first stays done.
        /// </summary>
        public void BraraLinDemandeDeleteSQL(int id)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    // The parent row is deleted first; the id is an int, so only digits end up in
                    // the statement.
                    String sql = "DELETE FROM Demandes WHERE ((Demandes.compteur)=" + id.ToString() + ");";
                    SqlCommand command = new SqlCommand(sql);
                    command.Connection = connection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                    
                    // Then every row pointing to that parent through demandParentId is deleted.
                    sql = "DELETE FROM Demandes WHERE ((Demandes.demandParentId)=" + id.ToString() + ");";
                    command = new SqlCommand(sql);
                    command.Connection = connection;
                    command.ExecuteNonQuery();
                    command.Dispose();

                }

            }
            catch (Exception ex)
            {
                // Errors are not rethrown; the caller can only learn of a failure through the
                // error field.
                error = ex.Message;
                AjouteDebugSQL("BraraLinDemandeDeleteSQL: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
        }
        /// <summary>
        /// compteur 0 means the demand has not been saved yet, so it is inserted; any other value
        /// updates the existing row. Either way the result is the demand, or null after a failure.
        /// </summary>
        public BraraLinDemande updateOrCreateBraraLinDemandeSQL(BraraLinDemande demande)
        {
            if (demande.compteur != 0)
            {
                return BraraLinDemandeUpdateSQL(demande);
            }
            else
            {
                return BraraLinDemandeAddSQL(demande);
            }
        }
        #endregion
        
        #region Stored Procedure Management
        /// <summary>
        /// The one connection opened here is passed to every helper, each of which needs it to be
        /// open.
        /// </summary>
        public void EnsureStoredProcedureExists()
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                // The helpers below assume this connection is already open.
                connection.Open();
                
                // Vérifier si les procédures existent déjà
                bool existsGetMediaFullPath = DoesProcedureExist(connection, "GetMediaFullPath");
                // Each procedure's existence is checked on the same open connection.
                bool existsGetMediaIdFromPath = DoesProcedureExist(connection, "GetMediaIdFromPath");
                
                // Each version stays empty unless its procedure exists.
                string getMediaFullPathVersion = string.Empty;
                string getMediaIdFromPathVersion = string.Empty;
                
                // Vérifier les versions si elles existent
                if (existsGetMediaFullPath)
                {
                    // An existing procedure's version is read from the "-- Version:" comment in
                    // its stored definition.
                    getMediaFullPathVersion = GetProcedureVersion(connection, "GetMediaFullPath");
                    // Any version other than exactly "1.0.2", including "" when the marker is
                    // missing, causes the procedure to be dropped and recreated below.
                    if (getMediaFullPathVersion != "1.0.2") // Version attendue
                    {
                        // The flag is reset so the creation step below runs for the dropped
                        // procedure.
                        DropProcedure(connection, "GetMediaFullPath");
                        existsGetMediaFullPath = false;
                    }
                }
                
                if (existsGetMediaIdFromPath)
                {
                    getMediaIdFromPathVersion = GetProcedureVersion(connection, "GetMediaIdFromPath");
                    if (getMediaIdFromPathVersion != "1.0.2") // Version attendue
                    {
                        // Same rule as above for the second procedure.
                        DropProcedure(connection, "GetMediaIdFromPath");
                        existsGetMediaIdFromPath = false;
                    }
                }
                
                // Créer ou mettre à jour les procédures si nécessaire
                if (!existsGetMediaFullPath)
                {
                    // Creation happens only when the procedure was absent or has just been dropped
                    // for a version mismatch.
                    CreateGetMediaFullPathProcedure(connection);
                    AjouteDebugSQL("Procédure stockée GetMediaFullPath créée avec succès.");
                }
                
                if (!existsGetMediaIdFromPath)
                {
                    // Same rule for GetMediaIdFromPath.
                    CreateGetMediaIdFromPathProcedure(connection);
                    AjouteDebugSQL("Procédure stockée GetMediaIdFromPath créée avec succès.");
                }
            }
            catch (Exception ex)
            {
                // Any failure is recorded with a method-name prefix and not rethrown.
                error = "EnsureStoredProcedureExists error=" + ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Matches on the name only in sys.procedures, whatever the schema. On any error it logs
        /// and returns false, which leads EnsureStoredProcedureExists to try creating the
        /// procedure.
        /// </summary>
        private bool DoesProcedureExist(SqlConnection connection, string procedureName)
        {
            bool exists = false;
            try
            {
                // COUNT(1) always returns one int row, so the cast below does not see null.
                string sql = "SELECT COUNT(1) FROM sys.procedures WHERE name = @ProcedureName";
                SqlCommand command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@ProcedureName", procedureName);
                int count = (int)command.ExecuteScalar();
                exists = count > 0;
                command.Dispose();
            }
            catch (Exception ex)
            {
                error = "DoesProcedureExist error=" + ex.Message;
                AjouteDebugSQL(error);
            }
            
            return exists;
        }
        
        /// <summary>
        /// Returns the text after "-- Version:" up to the end of that line in the procedure's
        /// stored definition, or "" if the procedure, the marker or the line end is missing, or if
        /// a query fails.
        /// </summary>
        private string GetProcedureVersion(SqlConnection connection, string procedureName)
        {
            string version = string.Empty;
            try
            {
                // sys.sql_modules holds the full CREATE text, which is joined to sys.procedures to
                // look it up by name.
                string sql = @"
            SELECT [definition]
            FROM sys.sql_modules m
            INNER JOIN sys.procedures p ON m.object_id = p.object_id
            WHERE p.name = @ProcedureName";
                
                SqlCommand command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@ProcedureName", procedureName);
                string definition = (string)command.ExecuteScalar();
                command.Dispose();
                
                // Extraire la version du commentaire dans la procédure
                if (!string.IsNullOrEmpty(definition))
                {
                    // Chercher un commentaire comme '-- Version: 1.0.0'
                    string versionMarker = "-- Version:";
                    // Only the first occurrence of the marker is used.
                    int versionIndex = definition.IndexOf(versionMarker);
                    
                    if (versionIndex >= 0)
                    {
                        int startVersionIndex = versionIndex + versionMarker.Length;
                        // The version runs up to the next newline. Trim removes the spaces and any
                        // '\r', so "-- Version: 1.0.2\r\n" gives "1.0.2".
                        int endVersionIndex = definition.IndexOf('\n', startVersionIndex);
                        
                        // If the marker sits on the last line with no newline after it, IndexOf
                        // returns -1, the version stays "", and the caller drops and recreates the
                        // procedure.
                        if (endVersionIndex > startVersionIndex)
                        {
                            version = definition.Substring(startVersionIndex, endVersionIndex - startVersionIndex).Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors leave version empty, which the caller treats as a mismatch.
                error = "GetProcedureVersion error=" + ex.Message;
                AjouteDebugSQL(error);
            }
            
            return version;
        }
        
        /// <summary>
        /// The name is placed into the statement text under the dbo schema; the only calls shown
        /// pass the two fixed procedure names.
        /// </summary>
        private void DropProcedure(SqlConnection connection, string procedureName)
        {
            try
            {
                // The OBJECT_ID guard makes the drop do nothing if the procedure is already gone.
                string sql = $"IF OBJECT_ID('dbo.{procedureName}', 'P') IS NOT NULL DROP PROCEDURE dbo.{procedureName}";
                SqlCommand command = new SqlCommand(sql, connection);
                command.ExecuteNonQuery();
                command.Dispose();
            }
            catch (Exception ex)
            {
                // A failed drop is logged and not rethrown, so EnsureStoredProcedureExists still
                // goes on to its create step.
                error = "DropProcedure error=" + ex.Message;
                AjouteDebugSQL(error);
            }
        }
        #endregion
    }
}
