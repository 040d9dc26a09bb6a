using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Data;
using System.Web;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Security.Principal;
using System.Resources;
using System.Windows;
using System.Windows.Forms;
using System.Net.Mail;
using WinProps;
using static System.Resources.ResXFileRef;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Net.Http.Headers;
using System.DirectoryServices;
using Google;
using static QuaviZo.sources.BraraLinLocalDatabase;
using System.Runtime.Caching;


namespace QuaviZo.sources
{
public partial class BraraLinLocalDatabase
{
        
/// <summary>
/// Teste la structure d'un filtre JSON pour identifier son type.
/// Utilisé pour le débogage.
/// </summary>
public string TestFilterStructure(string filterJson)
{
    try
    {
        AjouteDebugSQL("TestFilterStructure - Analyse de: " + filterJson);
        
        // Désérialiser le JSON
        dynamic filterObj = JsonConvert.DeserializeObject(filterJson);
        AjouteDebugSQL("TestFilterStructure - Type: " + (((object)filterObj)?.GetType().FullName ?? "null"));
        
        // Vérifier si c'est un tableau
        if (filterObj is System.Collections.IList)
        {
            var filters = filterObj as System.Collections.IList;
            AjouteDebugSQL("TestFilterStructure - C'est un tableau de " + filters.Count + " éléments");
            
            // Vérifier la structure attendue [filtre1, opérateur, filtre2]
            if (filters.Count == 3)
            {
                // Le premier élément doit être un tableau (filtre1)
                var first = filters[0];
                var second = filters[1];
                var third = filters[2];
                
                string firstType = first?.GetType()?.FullName ?? "null";
                string secondType = second?.GetType()?.FullName ?? "null";
                string thirdType = third?.GetType()?.FullName ?? "null";
                
                AjouteDebugSQL("TestFilterStructure - Élément 1: Type=" + firstType);
                AjouteDebugSQL("TestFilterStructure - Élément 2: Type=" + secondType);
                AjouteDebugSQL("TestFilterStructure - Élément 3: Type=" + thirdType);
                
                // Vérifier les types
                if (first is System.Collections.IList)
                {
                    AjouteDebugSQL("TestFilterStructure - Le premier élément est un tableau");
                    
                    // Le second élément doit être 'and' ou 'or'
                    if (second is string || second is JValue)
                    {
                        var operatorValue = second.ToString();
                        bool isOperator = operatorValue.ToLowerInvariant() == "and" || operatorValue.ToLowerInvariant() == "or";
                        
                        AjouteDebugSQL("TestFilterStructure - Le second élément est: " + operatorValue + 
                                    ", Est opérateur: " + isOperator);
                                    
                        // Only the [[filter], 'and'/'or', filter] shape with exactly three
                        // elements is converted. Every other shape, and any exception, returns
                        // null.
                        if (isOperator)
                        {
                            AjouteDebugSQL("TestFilterStructure - Structure identifiée: [[filtre1], 'and'/'or', filtre2]");
                            AjouteDebugSQL("TestFilterStructure - C'est un filtre complexe imbriqué");
                            
                            // Appeler directement la méthode pour tester
                            var testCommand = new SqlCommand();
                            testCommand.Connection = new SqlConnection(this.myConnectionStringRead);
                            string sqlCondition = ConvertFilterToSql(filterObj, testCommand);
                            
                            AjouteDebugSQL("TestFilterStructure - Résultat SQL: " + (sqlCondition ?? "null"));
                            return sqlCondition;
                        }
                    }
                }
            }
        }
        
        AjouteDebugSQL("TestFilterStructure - Structure non reconnue");
        return null;
    }
    catch (Exception ex)
    {
        AjouteDebugSQL("TestFilterStructure - Exception: " + ex.Message);
        AjouteDebugSQL("TestFilterStructure - StackTrace: " + ex.StackTrace);
        return null;
    }
}
        /// <summary>
/// Traite un filtre simple avec un champ, un opérateur et une valeur.
/// </summary>
private string ProcessSimpleFilter(string field, string op, object value, SqlCommand command)
{
    // Vérifier que le champ est une colonne valide pour éviter les injections SQL
    if (string.IsNullOrWhiteSpace(field) || string.IsNullOrWhiteSpace(op))
    {
        LogSecurityEvent("Champ ou opérateur vide", null);
        // An empty string means "no condition". ProcessPairFilter skips empty results, so an
        // invalid leaf simply drops out of the WHERE clause.
        return "";
    }
    
    // Sécuriser le nom de paramètre SQL pour éviter les injections
    string paramName = $"@param_{Guid.NewGuid().ToString("N").Substring(0, 8)}";
    
    // Valider le champ pour empêcher les injections SQL via des noms de colonnes
    if (!IsValidColumnName(field))
    {
        LogSecurityEvent($"Colonne non autorisée: {field}", null);
        return "";
    }
    
    // Préfixer le nom du champ pour éviter les injections et échapper correctement
    string sanitizedField = EscapeIdentifier(field);
    
    switch (op.ToLowerInvariant())
    {
        case "=":
            // A null value with "=" becomes IS NULL, because a comparison with NULL is never true
            // in SQL.
            if (value == null)
                return $"[Demandes].[{sanitizedField}] IS NULL";
            command.Parameters.Add(new SqlParameter(paramName, GetSqlParameterValue(value)));
            return $"[Demandes].[{sanitizedField}] = {paramName}";
        
        case "<>":
            // Likewise a null value with "<>" becomes IS NOT NULL.
            if (value == null)
                return $"[Demandes].[{sanitizedField}] IS NOT NULL";
            command.Parameters.Add(new SqlParameter(paramName, GetSqlParameterValue(value)));
            return $"[Demandes].[{sanitizedField}] <> {paramName}";
        
        case ">":
        case ">=":
        case "<":
        case "<=":
            // Ordering comparisons against null produce no condition, so the filter is ignored.
            if (value == null)
                return "";
            
            // Convertir en objet SQL natif pour les types de dates au lieu d'utiliser ToInvariantString
            object sqlValue = GetSqlParameterValue(value);
            command.Parameters.Add(new SqlParameter(paramName, sqlValue));
            
            // Log pour débogage
            AjouteDebugSQL($"ProcessSimpleFilter - Paramètre ajouté: {paramName} = {sqlValue} (Type: {sqlValue.GetType().Name})");
            
            // op is inserted verbatim here, which is only acceptable because the case labels
            // restrict it to these four literal strings.
            string condition = $"[Demandes].[{sanitizedField}] {op} {paramName}";
            AjouteDebugSQL($"ProcessSimpleFilter - Filtre comparaison: {condition}");
            return condition;
        
        case "contains":
            if (value == null)
                return "";
            // Sécuriser la valeur pour éviter les caractères spéciaux SQL
            string containsValue = SanitizeLikeParameter(value.ToString());
            command.Parameters.Add(new SqlParameter(paramName, $"%{containsValue}%"));
            LogSecurityEvent($"Filtre CONTAINS: {sanitizedField} LIKE %{containsValue}%", null);
            return $"[Demandes].[{sanitizedField}] LIKE {paramName}";
        
        case "startswith":
            if (value == null)
                return "";
            // Sécuriser la valeur pour éviter les caractères spéciaux SQL
            string startsWithValue = SanitizeLikeParameter(value.ToString());
            command.Parameters.Add(new SqlParameter(paramName, $"{startsWithValue}%"));
            return $"[Demandes].[{sanitizedField}] LIKE {paramName}";
        
        case "endswith":
            if (value == null)
                return "";
            // Sécuriser la valeur pour éviter les caractères spéciaux SQL
            string endsWithValue = SanitizeLikeParameter(value.ToString());
            command.Parameters.Add(new SqlParameter(paramName, $"%{endsWithValue}"));
            return $"[Demandes].[{sanitizedField}] LIKE {paramName}";
        
        case "notcontains":
            if (value == null)
                return "";
            // Sécuriser la valeur pour éviter les caractères spéciaux SQL
            string notContainsValue = SanitizeLikeParameter(value.ToString());
            command.Parameters.Add(new SqlParameter(paramName, $"%{notContainsValue}%"));
            return $"[Demandes].[{sanitizedField}] NOT LIKE {paramName}";
        
        case "isblank":
            // isblank and isnotblank ignore the value and add no parameter. Whitespace-only text
            // counts as blank.
            return $"([Demandes].[{sanitizedField}] IS NULL OR LTRIM(RTRIM([Demandes].[{sanitizedField}])) = '')";
        
        case "isnotblank":
            return $"([Demandes].[{sanitizedField}] IS NOT NULL AND LTRIM(RTRIM([Demandes].[{sanitizedField}])) <> '')";
        
        case "between":
            // between needs exactly two elements, and both must be non-null. SQL BETWEEN includes
            // both bounds.
            if (!(value is System.Collections.IList) || ((System.Collections.IList)value).Count != 2)
                return "";
                
            string fromParam = $"@param_{Guid.NewGuid().ToString("N").Substring(0, 8)}";
            string toParam = $"@param_{Guid.NewGuid().ToString("N").Substring(0, 8)}";
            
            var rangeValues = value as System.Collections.IList;
            var fromValue = rangeValues[0];
            var toValue = rangeValues[1];
            
            if (fromValue == null || toValue == null)
                return "";
                
            command.Parameters.Add(new SqlParameter(fromParam, GetSqlParameterValue(fromValue)));
            command.Parameters.Add(new SqlParameter(toParam, GetSqlParameterValue(toValue)));
            
            return $"[Demandes].[{sanitizedField}] BETWEEN {fromParam} AND {toParam}";
        
        case "in":
            if (!(value is System.Collections.IList) || ((System.Collections.IList)value).Count == 0)
                return "";
                
            var inValues = value as System.Collections.IList;
            var paramList = new List<string>();
            
            // Limiter le nombre de valeurs pour éviter des requêtes trop grandes qui pourraient causer des injections
            int maxInValues = Math.Min(inValues.Count, 1000);
            
            for (int i = 0; i < maxInValues; i++)
            {
                // Null entries are skipped because x IN (NULL) never matches. If every entry is
                // null, no condition is produced.
                if (inValues[i] == null)
                    continue;
                    
                string inParam = $"@param_{Guid.NewGuid().ToString("N").Substring(0, 8)}";
                command.Parameters.Add(new SqlParameter(inParam, GetSqlParameterValue(inValues[i])));
                paramList.Add(inParam);
            }
            
            if (paramList.Count == 0)
                return "";
                
            return $"[Demandes].[{sanitizedField}] IN ({string.Join(", ", paramList)})";
        
        default:
            LogSecurityEvent($"Opérateur non supporté: {op}", null);
            return ""; // Opérateur non supporté - retourner une valeur sûre
    }
}
/// <summary>
/// Traite un filtre composé de deux filtres avec un opérateur logique (AND/OR).
/// </summary>
private object ProcessPairFilter(List<object> filters, string condition, SqlCommand command, int depth)
{
    AjouteDebugSQL("ProcessPairFilter - Début avec condition=" + condition + ", depth=" + depth);
    
    // Déterminer l'opérateur logique
    string logicalOperator = string.Equals(condition, "and", StringComparison.OrdinalIgnoreCase) ? " AND " : " OR ";
    
    // Processer chaque filtre
    List<string> conditions = new List<string>();
    
    // The operands are the elements at positions 1 and 2 of the list; element 0 is not read here.
    // Each operand is converted on its own.
    for (int i = 1; i <= 2; i++)
    {
        // An exception in one operand is logged and swallowed. That side is then dropped, leaving
        // the other side as the whole result.
        try
        {
            AjouteDebugSQL("ProcessPairFilter - Traitement du filtre " + i);
            
            // Traiter récursivement le sous-filtre
            string subCondition = ConvertFilterToSql(filters[i], command, depth + 1);
            
            if (!string.IsNullOrEmpty(subCondition))
            {
                // Each operand is parenthesised so that nested AND/OR groups keep their intended
                // precedence after joining.
                conditions.Add("(" + subCondition + ")");
                AjouteDebugSQL("ProcessPairFilter - Filtre " + i + " ajouté: " + subCondition);
            }
        }
        catch (Exception ex)
        {
            AjouteDebugSQL("ProcessPairFilter - Exception: " + ex.Message);
        }
    }
    
    // Si aucune condition valide, retourner une chaîne vide
    if (conditions.Count == 0)
        return "";
        
    // Joindre les conditions avec l'opérateur logique
    string result = string.Join(logicalOperator, conditions);
    AjouteDebugSQL("ProcessPairFilter - Résultat: " + result);
    return result;
}
        /// <summary>
/// Échappe un identifiant SQL pour prévenir les injections.
/// </summary>
private string EscapeIdentifier(string identifier)
{
    if (string.IsNullOrWhiteSpace(identifier))
        return "";
    
    // Filtrer les caractères dangereux
    Regex validNameRegex = new Regex(@"[^a-zA-Z0-9_]");
    // Every character outside [A-Za-z0-9_] is removed; for example "Title;--" becomes "Title".
    // Names longer than 64 characters are then cut to 64.
    string sanitized = validNameRegex.Replace(identifier, "");
    
    // Limiter la longueur à un maximum raisonnable
    if (sanitized.Length > 64)
        sanitized = sanitized.Substring(0, 64);
    
    return sanitized;
}
        /// <summary>
/// Nettoie un paramètre LIKE pour éviter les injections SQL.
/// </summary>
private string SanitizeLikeParameter(string input)
{
    if (string.IsNullOrEmpty(input))
        return "";
    
    // Échapper les caractères spéciaux dans les patterns LIKE
    string sanitized = input
        .Replace("[", "[[]")
        .Replace("%", "[%]")
        .Replace("_", "[_]")
        .Replace("^", "[^]");
    
    return sanitized;
}
        /// <summary>
/// Convertit une valeur JSON en valeur SQL sécurisée.
/// </summary>
private object GetSqlParameterValue(object value)
{
    if (value == null)
        return DBNull.Value;
    
    // Gérer les types JSON convertis par JavaScriptSerializer/Newtonsoft.Json
    if (value is JValue jValue)
    {
        // Newtonsoft JValue wrappers are unwrapped to their CLR value, and a JSON null becomes
        // DBNull.
        return jValue.Value ?? DBNull.Value;
    }
    
    // Assurer que les types sont sûrs pour SQL
    if (value is string stringValue)
    {
        // Limiter la longueur des chaînes pour éviter les attaques DoS
        if (stringValue.Length > 4000)
            return stringValue.Substring(0, 4000);
        return stringValue;
    }
    
    // Gérer spécifiquement les types de dates
    if (value is DateTime dateValue)
    {
        // Valider que la date est dans une plage raisonnable pour SQL Server
        if (dateValue < new DateTime(1900, 1, 1) || dateValue > new DateTime(2100, 12, 31))
            return DateTime.Now;
        return dateValue;
    }
    
    return value;
}
        /// <summary>
/// Enregistre un événement de sécurité pour audit.
/// </summary>
private void LogSecurityEvent(string message, Exception ex = null)
{
    AjouteDebugSQL($"SÉCURITÉ: {message}");
    if (ex != null)
    {
        AjouteDebugSQL($"Exception: {ex.Message}");
        AjouteDebugSQL($"Stack: {ex.StackTrace}");
    }
}
        /// <summary>
/// Convertit une valeur en texte pour un paramètre SQL (null devient une chaîne vide).
/// </summary>
private static string ToSqlText(object value)
{
    // null becomes "" rather than DBNull, so these columns receive an empty string instead of
    // NULL.
    return value == null ? "" : value.ToString();
}

        public BraraLinDemande BraraLinDemandeUpdateSQL(BraraLinDemande demande)
{

    SqlConnection cn = null;

    try
    {
        cn = new SqlConnection(myConnectionString);

        if (cn != null)
        {
            cn.Open();

            String selection = "UPDATE Demandes SET ";

            selection += "Demandes.[LastUpdated]=@LastUpdated";
            selection += ",Demandes.[LastUpdatedId]=@LastUpdatedId";
            selection += ",Demandes.[LastUpdatedName]=@LastUpdatedName";
            selection += ",Demandes.[Status]=@Status";
            selection += ",Demandes.[AssigneeId]=@AssigneeId";
            selection += ",Demandes.[AssigneeName]=@AssigneeName";
            selection += ",Demandes.[Priority]=@Priority";
            selection += ",Demandes.[AuthorId]=@AuthorId";
            selection += ",Demandes.[AuthorName]=@AuthorName";
            selection += ",Demandes.[Title]=@Title";
            selection += ",Demandes.[ContentForFrontEnd]=@ContentForFrontEnd";
            selection += ",Demandes.[Extra]=@Extra";
            selection += ",Demandes.[StoreName]=@StoreName";
            selection += ",Demandes.[CategoryId]=@CategoryId";
            selection += ",Demandes.[CategoryName]=@CategoryName";
            
            // Mettre à jour TicketID
            if (demande.TicketID > 0)
            {
                selection += ",Demandes.[TicketID]='" + demande.TicketID + "'";
            }
            
            selection += " WHERE ((Demandes.compteur)=" + demande.compteur + ");";

            SqlCommand cmd = new SqlCommand(selection);

            cmd.Parameters.Add("@LastUpdated", SqlDbType.DateTime).Value = demande.LastUpdated;
            cmd.Parameters.AddWithValue("@LastUpdatedId", ToSqlText(demande.LastUpdatedId));
            cmd.Parameters.Add("@LastUpdatedName", SqlDbType.NVarChar, 512).Value = demande.LastUpdatedName;
            cmd.Parameters.AddWithValue("@Status", ToSqlText(demande.Status));
            cmd.Parameters.AddWithValue("@AssigneeId", ToSqlText(demande.AssigneeId));
            cmd.Parameters.Add("@AssigneeName", SqlDbType.NVarChar, 512).Value = demande.AssigneeName;
            cmd.Parameters.AddWithValue("@Priority", ToSqlText(demande.Priority));
            cmd.Parameters.AddWithValue("@AuthorId", ToSqlText(demande.AuthorId));
            cmd.Parameters.Add("@AuthorName", SqlDbType.NVarChar, 512).Value = demande.AuthorName;
            cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 512).Value = demande.Title;
            cmd.Parameters.Add("@ContentForFrontEnd", SqlDbType.Text).Value = demande.ContentForFrontEnd;
            cmd.Parameters.Add("@Extra", SqlDbType.Text).Value = demande.Extra;
            cmd.Parameters.Add("@StoreName", SqlDbType.NVarChar, 512).Value = demande.StoreName;
            cmd.Parameters.AddWithValue("@CategoryId", ToSqlText(demande.CategoryId));
            cmd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 512).Value = demande.CategoryName;

            cmd.Connection = cn;
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            // On success the same object is returned. On any exception the method returns null and
            // leaves the message in error, so callers must check for null.
            return demande;

        }

    }

    catch (Exception ex)
    {
        error = ex.Message;
        AjouteDebugSQL("BraraLinDemandeUpdateSQL: error:" + error);
    }
    finally
    {
        if (cn != null)
        {
            if (cn.State == System.Data.ConnectionState.Open)
                cn.Close();

            cn.Dispose();
        }
    }

    return null;
}

public BraraLinDemande BraraLinDemandeAddSQL(BraraLinDemande demande)
{
    SqlConnection cn = null;

    try
    {
        cn = new SqlConnection(myConnectionString);

        if (cn != null)
        {
            cn.Open();
            
            // Générer TicketID unique
            // Uniquement pour les demandes principales (demandParentId == 0)
            if (demande.demandParentId == 0)
            {
                // The single UPDATE reads CurrentValue into @NextTicketID and increments it in the
                // same statement, so two concurrent inserts cannot receive the same number. The
                // returned value is the one before the increment: with CurrentValue 1005 this
                // request gets 1005 and the row is left at 1006. If no 'TicketID' row exists, no
                // row is updated, @NextTicketID stays NULL, and the else branch runs.
                string sqlIncrement = @"
                    DECLARE @NextTicketID INT;
                    
                    UPDATE Sequences 
                    SET @NextTicketID = CurrentValue, 
                        CurrentValue = CurrentValue + 1,
                        LastUpdated = GETUTCDATE()
                    WHERE SequenceName = 'TicketID';
                    
                    SELECT @NextTicketID;";
                
                SqlCommand cmdIncrement = new SqlCommand(sqlIncrement, cn);
                object result = cmdIncrement.ExecuteScalar();
                
                if (result != null && result != DBNull.Value)
                {
                    demande.TicketID = Convert.ToInt32(result);
                }
                else
                {
                    // Initialiser la séquence si elle n'existe pas
                    string sqlInit = @"
                        INSERT INTO Sequences (SequenceName, CurrentValue, Description)
                        VALUES ('TicketID', 1001, 'Séquence pour les numéros de tickets');
                        
                        SELECT 1000;";
                    
                    SqlCommand cmdInit = new SqlCommand(sqlInit, cn);
                    demande.TicketID = Convert.ToInt32(cmdInit.ExecuteScalar());
                }
            }
            else
            {
                // Demandes enfants/réponses : pas de TicketID propre (0)
                demande.TicketID = 0;
            }

            String selection = "INSERT INTO Demandes(" +
                "[userLevelId],[demandParentId],[Created],[CreatedId],[CreatedName],[LastUpdated],[LastUpdatedId],[LastUpdatedName],[Status],[AssigneeId],[AssigneeName],[Priority],[AuthorId],[AuthorName],[Title],[ContentForFrontEnd],[Extra],[StoreName],[CategoryId],[CategoryName],[TicketID]) VALUES (";
            selection += "@userLevelId,";
            selection += "'" + demande.demandParentId + "',";
            selection += "@Created,";
            selection += "@CreatedId,";
            selection += "@CreatedName,";
            selection += "@LastUpdated,";
            selection += "@LastUpdatedId,";
            selection += "@LastUpdatedName,";
            selection += "@Status,";
            selection += "@AssigneeId,";
            selection += "@AssigneeName,";
            selection += "@Priority,";
            selection += "@AuthorId,";
            selection += "@AuthorName,";
            selection += "@Title,";
            selection += "@ContentForFrontEnd,";
            selection += "@Extra,";
            selection += "@StoreName,";
            selection += "@CategoryId,";
            selection += "@CategoryName,";
            selection += "'" + demande.TicketID + "'";
            selection += ");";

            SqlCommand cmd = new SqlCommand(selection);

            cmd.Parameters.AddWithValue("@userLevelId", ToSqlText(demande.userLevelId));
            cmd.Parameters.Add("@Created", SqlDbType.DateTime).Value = demande.Created;
            cmd.Parameters.AddWithValue("@CreatedId", ToSqlText(demande.CreatedId));
            cmd.Parameters.Add("@CreatedName", SqlDbType.NVarChar, 512).Value = demande.CreatedName;
            cmd.Parameters.Add("@LastUpdated", SqlDbType.DateTime).Value = demande.LastUpdated;
            cmd.Parameters.AddWithValue("@LastUpdatedId", ToSqlText(demande.LastUpdatedId));
            cmd.Parameters.Add("@LastUpdatedName", SqlDbType.NVarChar, 512).Value = demande.LastUpdatedName;
            cmd.Parameters.AddWithValue("@Status", ToSqlText(demande.Status));
            cmd.Parameters.AddWithValue("@AssigneeId", ToSqlText(demande.AssigneeId));
            cmd.Parameters.Add("@AssigneeName", SqlDbType.NVarChar, 512).Value = demande.AssigneeName;
            cmd.Parameters.AddWithValue("@Priority", ToSqlText(demande.Priority));
            cmd.Parameters.AddWithValue("@AuthorId", ToSqlText(demande.AuthorId));
            cmd.Parameters.Add("@AuthorName", SqlDbType.NVarChar, 512).Value = demande.AuthorName;
            cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 512).Value = demande.Title;
            cmd.Parameters.Add("@ContentForFrontEnd", SqlDbType.Text).Value = demande.ContentForFrontEnd;
            cmd.Parameters.Add("@Extra", SqlDbType.Text).Value = demande.Extra;
            cmd.Parameters.Add("@StoreName", SqlDbType.NVarChar, 512).Value = demande.StoreName;
            cmd.Parameters.AddWithValue("@CategoryId", ToSqlText(demande.CategoryId));
            cmd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 512).Value = demande.CategoryName;

            cmd.Connection = cn;
            cmd.ExecuteNonQuery();

            // @@Identity is read on the same open connection right after the INSERT. It has to run
            // before the connection is closed, otherwise compteur cannot be filled in for the
            // caller.
            selection = "Select @@Identity";
            cmd.CommandText = selection;
            demande.compteur = Convert.ToInt32(cmd.ExecuteScalar());

            cmd.Dispose();

            // The returned object carries the new compteur and, for top-level requests, the
            // allocated TicketID.
            return demande;

        }

    }

    catch (Exception ex)
    {
        error = ex.Message;
        AjouteDebugSQL("BraraLinDemandeAddSQL exception: " + error);
    }
    finally
    {
        if (cn != null)
        {
            if (cn.State == System.Data.ConnectionState.Open)
                cn.Close();

            cn.Dispose();
        }
    }

    return null;
}
public void BraraLinDemandeDeleteSQL(int id)
{
    SqlConnection cn = null;

    try
    {
        cn = new SqlConnection(myConnectionString);

        if (cn != null)
        {
            cn.Open();

            // Suppression de la demande

            String selection = "DELETE FROM Demandes WHERE ((Demandes.compteur)=" + id + ");";
            SqlCommand cmd = new SqlCommand(selection);
            cmd.Connection = cn;
            cmd.ExecuteNonQuery();

            cmd.Dispose();

            // Suppression des demandes qui dépendent de la demande

            selection = "DELETE FROM Demandes WHERE ((Demandes.demandParentId)=" + id + ");";
            cmd = new SqlCommand(selection);
            cmd.Connection = cn;
            cmd.ExecuteNonQuery();

            cmd.Dispose();

        }

    }

    catch (Exception ex)
    {
        error = ex.Message;
        AjouteDebugSQL("BraraLinDemandeDeleteSQL: error:" + error);
    }
    finally
    {
        if (cn != null)
        {
            if (cn.State == System.Data.ConnectionState.Open)
                cn.Close();

            cn.Dispose();
        }
    }

}
public BraraLinDemande updateOrCreateBraraLinDemandeSQL(BraraLinDemande demande)
{
    // Si la demande a déjà un ID (existe), c'est une mise à jour - utiliser Update
    if (demande.compteur != 0)
    {
        return BraraLinDemandeUpdateSQL(demande);
    }
    else
    {
        // La demande n'a pas d'ID (nouvelle), utiliser Add
        return BraraLinDemandeAddSQL(demande);
    }
}
public void EnsureStoredProcedureExists()
    {
        SqlConnection cn = null;

        try
        {
            cn = new SqlConnection(myConnectionString);
            cn.Open();

            // Vérification de l'existence des procédures stockées
            bool procFullPathExists = DoesProcedureExist(cn, "GetMediaFullPath");
            bool procIdFromPathExists = DoesProcedureExist(cn, "GetMediaIdFromPath");

            string currentVersionFullPath = string.Empty;
            string currentVersionIdFromPath = string.Empty;

            if (procFullPathExists)
            {
                currentVersionFullPath = GetProcedureVersion(cn, "GetMediaFullPath");
                // The version is compared as an exact string. Any other value, including the empty
                // string returned when no version marker is found, drops the procedure so it is
                // recreated below.
                if (currentVersionFullPath != "1.0.2")
                {
                    DropProcedure(cn, "GetMediaFullPath");
                    procFullPathExists = false;
                }
            }

            if (procIdFromPathExists)
            {
                currentVersionIdFromPath = GetProcedureVersion(cn, "GetMediaIdFromPath");
                if (currentVersionIdFromPath != "1.0.1")
                {
                    DropProcedure(cn, "GetMediaIdFromPath");
                    procIdFromPathExists = false;
                }
            }

            // These flags are also false after a drop above, so a procedure with an outdated
            // version is rebuilt in the same call.
            if (!procFullPathExists)
            {
                CreateGetMediaFullPathProcedure(cn);
                AjouteDebugSQL("Procédure stockée GetMediaFullPath créée avec succès.");
            }

            if (!procIdFromPathExists)
            {
                CreateGetMediaIdFromPathProcedure(cn);
                AjouteDebugSQL("Procédure stockée GetMediaIdFromPath créée avec succès.");
            }
        }
        catch (Exception ex)
        {
            error = "EnsureStoredProcedureExists error=" + ex.Message;
            AjouteDebugSQL(error);
        }
        finally
        {
            if (cn != null)
            {
                if (cn.State == System.Data.ConnectionState.Open)
                    cn.Close();
                cn.Dispose();
            }
        }
    }


    private bool DoesProcedureExist(SqlConnection connection, string procedureName)
    {
        bool exists = false;
        try
        {
            // sys.procedures is matched on name only, in any schema, while DropProcedure targets
            // dbo.
            string query = "SELECT COUNT(1) FROM sys.procedures WHERE name = @ProcedureName";
            SqlCommand cmd = new SqlCommand(query, connection);
            cmd.Parameters.AddWithValue("@ProcedureName", procedureName);
            // COUNT(1) returns an int, so the direct cast holds. If the query fails, exists stays
            // false and the caller will try to create the procedure.
            int count = (int)cmd.ExecuteScalar();
            exists = count > 0;
            cmd.Dispose();
        }
        catch (Exception ex)
        {
            error = "DoesProcedureExist error=" + ex.Message;
            AjouteDebugSQL(error);
        }
        return exists;
    }


    private string GetProcedureVersion(SqlConnection connection, string procedureName)
    {
        string version = string.Empty;
        try
        {
            string query = @"
            SELECT [definition]
            FROM sys.sql_modules m
            INNER JOIN sys.procedures p ON m.object_id = p.object_id
            WHERE p.name = @ProcedureName";
            SqlCommand cmd = new SqlCommand(query, connection);
            cmd.Parameters.AddWithValue("@ProcedureName", procedureName);
            string procedureDefinition = (string)cmd.ExecuteScalar();
            cmd.Dispose();

            if (!string.IsNullOrEmpty(procedureDefinition))
            {
                // The version is the text after "-- Version:" up to the next newline, trimmed. If
                // the marker sits on the last line with no trailing newline, endIndex is -1 and
                // the version stays empty.
                string searchString = "-- Version:";
                int index = procedureDefinition.IndexOf(searchString);
                if (index >= 0)
                {
                    int startIndex = index + searchString.Length;
                    int endIndex = procedureDefinition.IndexOf('\n', startIndex);
                    if (endIndex > startIndex)
                    {
                        version = procedureDefinition.Substring(startIndex, endIndex - startIndex).Trim();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            error = "GetProcedureVersion error=" + ex.Message;
            AjouteDebugSQL(error);
        }
        return version;
    }


    private void DropProcedure(SqlConnection connection, string procedureName)
    {
        try
        {
            // The OBJECT_ID check turns the drop into a no-op when no dbo procedure of that name
            // exists.
            string dropQuery = $"IF OBJECT_ID('dbo.{procedureName}', 'P') IS NOT NULL DROP PROCEDURE dbo.{procedureName}";
            SqlCommand cmd = new SqlCommand(dropQuery, connection);
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }
        catch (Exception ex)
        {
            error = "DropProcedure error=" + ex.Message;
            AjouteDebugSQL(error);
        }
    }
    
    }
}
