/*
 * Brings a SQL Server database up to the schema the application expects, adding only what is
 * missing. UpdateDatabaseDefinitionSQLAsync opens a connection and passes it to its overload. That
 * overload clears some MediaItems names and compares a stored schema number in databaseVersion
 * with a built-in one. When the stored number is lower, or force is set, it records the new number
 * and runs every step: stored procedures whose embedded version comment differs are dropped and
 * recreated, then tables, columns, defaults, indexes and a foreign key are added after existence
 * checks. Helpers catch and log their own errors into the shared _error field, so a run continues
 * past a failed step.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using BraraLinCommonFiles.Datas.Databases.Users.Interfaces;

namespace BraraLinCommonFiles.Datas.Configuration.Implementations
{
    /// <summary>
    /// Holds one connection string and a logger; all schema work happens on connections that the
    /// caller opens, or that UpdateDatabaseDefinitionSQLAsync() and
    /// EnsureScheduleLevelIndexExistsAsync open and dispose themselves. The methods are not
    /// independent: the versioned procedure helpers follow a check, read version, drop, create
    /// sequence, and the Create*SQLAsync helpers each run their own existence probe first, so
    /// calling them again is harmless when the object is already there.
    /// </summary>
    public class UpdateDatabaseStructure : IUpdateDatabaseStructure
    {
        /// <summary>
        /// Taken from the configuration in the constructor. It is used to open the connection for
        /// the full update run and for the ScheduleLevels index check.
        /// </summary>
        private readonly string _connectionString;
        private readonly string _connectionStringRead;
        private readonly ILogger<UpdateDatabaseStructure> _logger;
        private readonly ILogsRepository _logsRepository;
        /// <summary>
        /// Last error message recorded by any method of this instance. The parameterless update
        /// resets it to null at the start and returns it at the end, and each catch block
        /// overwrites it. The caller therefore sees only the most recent failure of the run, not
        /// the first one or a list.
        /// </summary>
        private string _error;

        /// <summary>
        /// Rejects a null connection string, logger or logs repository with ArgumentNullException
        /// at construction time. Later methods can then use these fields without null checks.
        /// </summary>
        public UpdateDatabaseStructure(IBraraLinConfiguration braraLinConfiguration, ILogger<UpdateDatabaseStructure> logger, ILogsRepository logsRepository)
        {
            _connectionString = braraLinConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(braraLinConfiguration.ConnectionString));
            _connectionStringRead = _connectionString; // Using the same connection string for read operations
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _logsRepository = logsRepository ?? throw new ArgumentNullException(nameof(logsRepository));
        }


        /// <summary>
        /// Every debug trace in this class goes through this one place. With the "SQL: {Message}"
        /// template the text is a structured log property, and it appears only when the Debug level
        /// is enabled for this logger category.
        /// </summary>
        private void AjouteDebugSQL(string message)
        {
            // Log the SQL debug message using the ILogger
            _logger.LogDebug("SQL: {Message}", message);
        }

        /// <summary>
        /// Wraps a name in square brackets and doubles any closing bracket inside it, so "a]b"
        /// becomes "[a]]b]". Names with spaces such as "Last Connexion", and reserved words such as
        /// user, order or Default, can then appear in DDL that is built by concatenation, because
        /// identifiers cannot be passed as SQL parameters.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }


        /// <summary>
        /// Counts rows in sys.procedures with the given name. The match is on the name alone, in
        /// any schema, and the result is true when the count is above zero. Every
        /// versioned-procedure step calls this first, before reading a version or creating
        /// anything.
        /// </summary>
        private async Task<bool> DoesProcedureExistAsync(SqlConnection connection, string procedureName)
        {
            bool exists = false;
            try
            {
                string checkQuery = @"SELECT COUNT(1) FROM sys.procedures WHERE name = @ProcedureName";
                using (SqlCommand command = new SqlCommand(checkQuery, connection))
                {
                    command.Parameters.AddWithValue("@ProcedureName", procedureName);
                    // ExecuteScalarAsync returns the single COUNT(1) value as an object.
                    // Convert.ToInt32 turns that boxed integer into an int for the comparison
                    // below.
                    int count = Convert.ToInt32(await command.ExecuteScalarAsync());
                    exists = count > 0;
                }
            }
            catch (Exception exc)
            {
                // On any failure the method records and logs the error and returns false. A caller
                // then treats the procedure as missing and tries to create it, and that create
                // attempt logs its own error if the procedure really exists.
                _error = "DoesProcedureExist error=" + exc.Message;
                _logger.LogError(exc, "Error checking if procedure {ProcedureName} exists", procedureName);
                AjouteDebugSQL(_error);
            }
            return exists;
        }

        /// <summary>
        /// Gets the version from a SQL procedure's definition by looking for version comment pattern
        /// </summary>
        /// <param name="connection">The SQL connection</param>
        /// <param name="procedureName">The name of the procedure to check</param>
        /// <returns>The version string or empty if not found</returns>
        private async Task<string> GetProcedureVersionAsync(SqlConnection connection, string procedureName)
        {
            // Stays empty unless a version marker is found. An empty result never equals the
            // expected version strings, so callers then drop and recreate the procedure.
            string version = string.Empty;
            try
            {
                // Joins the module text with sys.procedures so only procedures are searched. The
                // name is passed as a parameter. The stored definition includes the comment lines
                // placed before CREATE PROCEDURE, which is where the generated procedures carry
                // their "-- Version:" marker.
                string getDefinitionQuery = @"
            SELECT [definition]
            FROM sys.sql_modules m
            INNER JOIN sys.procedures p ON m.object_id = p.object_id
            WHERE p.name = @ProcedureName";

                using (SqlCommand command = new SqlCommand(getDefinitionQuery, connection))
                {
                    command.Parameters.AddWithValue("@ProcedureName", procedureName);
                    
                    // When no row matches, ExecuteScalarAsync yields null. The cast then gives a
                    // null string, and the IsNullOrEmpty test below handles that case.
                    var procedureDefinition = (string)await command.ExecuteScalarAsync();
                    
                    // Extract version using the pattern: -- Version: x.y.z
                    if (!string.IsNullOrEmpty(procedureDefinition))
                    {
                        string versionPattern = "-- Version:";
                        // Only the first occurrence of the marker is used. A later "-- Version:"
                        // line in the procedure body is ignored.
                        int pos = procedureDefinition.IndexOf(versionPattern);
                        if (pos >= 0)
                        {
                            int startPos = pos + versionPattern.Length;
                            // The version runs from just after the marker to the next line feed.
                            // For "-- Version: 1.0.3\r\nCREATE..." the slice is " 1.0.3\r", which
                            // Trim reduces to "1.0.3". If no line feed follows the marker, IndexOf
                            // returns -1, the test fails and the version stays empty.
                            int endPos = procedureDefinition.IndexOf('\n', startPos);
                            if (endPos > startPos)
                            {
                                version = procedureDefinition.Substring(startPos, endPos - startPos).Trim();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                _error = "GetProcedureVersion error=" + exc.Message;
                _logger.LogError(exc, "Error getting version for procedure {ProcedureName}", procedureName);
                AjouteDebugSQL(_error);
            }
            return version;
        }
        /// <summary>
        /// Drops a stored procedure
        /// </summary>
        /// <param name="connection">The SQL connection</param>
        /// <param name="procedureName">The name of the procedure to drop</param>
        private async Task DropProcedureAsync(SqlConnection connection, string procedureName)
        {
            try
            {
                // The existence guard uses OBJECT_ID with type 'P', so dropping a procedure that
                // is already gone is not an error. The procedure name cannot be a parameter in
                // DROP PROCEDURE, so it is quoted with QuoteIdentifier and pinned to the dbo
                // schema.
                string dropProcedureQuery = "IF OBJECT_ID(@ObjectName, 'P') IS NOT NULL DROP PROCEDURE dbo." + QuoteIdentifier(procedureName);
                using (SqlCommand command = new SqlCommand(dropProcedureQuery, connection))
                {
                    // OBJECT_ID takes the schema-qualified name as an ordinary string value, so
                    // here the name can travel as a parameter. It is prefixed with "dbo." to match
                    // the quoted name in the DROP statement.
                    command.Parameters.AddWithValue("@ObjectName", "dbo." + procedureName);
                    await command.ExecuteNonQueryAsync();
                }
            }
            catch (Exception exc)
            {
                _error = "DropProcedure error=" + exc.Message;
                _logger.LogError(exc, "Error dropping procedure {ProcedureName}", procedureName);
                // A failed drop is only logged. The caller still marks the procedure as missing
                // and goes on to the create step.
                AjouteDebugSQL(_error);
            }
        }

        /// <summary>
        /// Finds an index by its own name and the name of its table, through sys.indexes joined to
        /// sys.objects. The match ignores the schema. Errors give false, so the caller attempts the
        /// CREATE INDEX, which then fails and is logged if the index is in fact there.
        /// </summary>
        private async Task<bool> DoesIndexExistAsync(SqlConnection connection, string tableName, string indexName)
        {
            bool exists = false;
            try
            {
                string checkQuery = @"
            SELECT COUNT(1)
            FROM sys.indexes i
            INNER JOIN sys.objects o ON i.object_id = o.object_id
            WHERE o.name = @TableName
            AND i.name = @IndexName";

                using (SqlCommand command = new SqlCommand(checkQuery, connection))
                {
                    command.Parameters.AddWithValue("@TableName", tableName);
                    command.Parameters.AddWithValue("@IndexName", indexName);

                    int count = Convert.ToInt32(await command.ExecuteScalarAsync());
                    exists = count > 0;
                }
            }
            catch (Exception exc)
            {
                _error = "DoesIndexExist error=" + exc.Message;
                _logger.LogError(exc, "Error checking if index {IndexName} exists on table {TableName}", indexName, tableName);
                AjouteDebugSQL(_error);
            }

            return exists;
        }

        /// <summary>
        /// Handles GetMediaFullPath and GetMediaIdFromPath together. Each is checked,
        /// version-compared and dropped independently, and the creations happen only after both
        /// checks. For each name the flag ends as true only if the procedure existed with exactly
        /// version "1.0.2"; otherwise it is (re)created from the shared procedure text.
        /// </summary>
        public async Task EnsureStoredProcedureExistsAsync(SqlConnection myConnection)
        {
            try
            {
                // Check if both procedures exist
                bool getPathProcedureExists = await DoesProcedureExistAsync(myConnection, "GetMediaFullPath");
                bool getIdProcedureExists = await DoesProcedureExistAsync(myConnection, "GetMediaIdFromPath");


                string getPathProcedureExistsVersion = string.Empty;
                string getIdProcedureExistsVersion = string.Empty;
                
                // The version is read only for a procedure that exists. Both version strings start
                // empty, and that empty value is never compared against "1.0.2".
                if (getPathProcedureExists)
                {
                    // Check version for GetMediaFullPath
                    var version = await GetProcedureVersionAsync(myConnection, "GetMediaFullPath");

                    getPathProcedureExistsVersion = version;

                    // The comparison is an exact, case-sensitive string match. "1.0.2 " cannot
                    // occur because of the Trim, but "1.0.20" or an empty version triggers a drop
                    // and recreate.
                    if (getPathProcedureExistsVersion != "1.0.2")
                    {
                        await DropProcedureAsync(myConnection, "GetMediaFullPath");
                        getPathProcedureExists = false;
                    }
                }

                if (getIdProcedureExists)
                {
                   
                    var version = await GetProcedureVersionAsync(myConnection, "GetMediaIdFromPath");
                    getIdProcedureExistsVersion = version;

                    if (getIdProcedureExistsVersion != "1.0.2")
                    {
                        await DropProcedureAsync(myConnection, "GetMediaIdFromPath");
                        getIdProcedureExists = false;
                    }
                }

                // Create GetMediaFullPath if it doesn't exist
                if (!getPathProcedureExists)
                {
                    // The information and debug lines after this call are written whatever the
                    // outcome. The create helper swallows its own failure and logs an error of its
                    // own instead.
                    await CreateGetMediaFullPathProcedureAsync(myConnection);
                    _logger.LogInformation("Procédure stockée GetMediaFullPath créée avec succès");
                    AjouteDebugSQL("Procédure stockée GetMediaFullPath créée avec succès.");
                }

                // Create GetMediaIdFromPath if it doesn't exist
                if (!getIdProcedureExists)
                {
                    await CreateGetMediaIdFromPathProcedureAsync(myConnection);
                    _logger.LogInformation("Procédure stockée GetMediaIdFromPath créée avec succès");
                    AjouteDebugSQL("Procédure stockée GetMediaIdFromPath créée avec succès.");
                }
            }
            catch (Exception exc)
            {
                // Catches anything the per-procedure helpers did not already handle. A failure
                // here stops the remaining steps for these two procedures, but the caller's run
                // continues.
                _error = "EnsureStoredProcedureExists error=" + exc.Message;
                _logger.LogError(exc, "Error ensuring stored procedures exist");
                AjouteDebugSQL(_error);
            }
        }

        /// <summary>
        /// Executes a CREATE PROCEDURE text held outside this class. It must be run only after
        /// DropProcedureAsync or when the procedure is absent, because CREATE fails on an existing
        /// name.
        /// </summary>
        private async Task CreateGetMediaFullPathProcedureAsync(SqlConnection connection)
        {
            try
            {
                // The creation text comes from a shared static member. Its embedded version marker
                // is what GetProcedureVersionAsync later compares against "1.0.2", so the text and
                // the constant in EnsureStoredProcedureExistsAsync have to change together.
                string procedureQuery = QuaviZo.sources.mediaPathProcedures.GetMediaFullPath;

                using (SqlCommand command = new SqlCommand(procedureQuery, connection))
                {
                    await command.ExecuteNonQueryAsync();
                    _logger.LogInformation("GetMediaFullPath procedure created successfully");
                }
            }
            catch (Exception exc)
            {
                _error = "CreateGetMediaFullPathProcedure error=" + exc.Message;
                _logger.LogError(exc, "Error creating GetMediaFullPath procedure");
                AjouteDebugSQL(_error);
            }
        }


        /// <summary>
        /// Adds a nonclustered index on MediaItems(level) when no index with that name exists on
        /// that table. The name check means an index on the same column under another name does not
        /// prevent a second one from being created.
        /// </summary>
        public async Task EnsureLevelIndexExistsAsync(SqlConnection myConnection)
        {
            try
            {
                // DoesIndexExistAsync returns false on error as well as on absence. A failed
                // lookup therefore leads straight to a CREATE attempt, whose error is caught
                // below.
                if (!await DoesIndexExistAsync(myConnection, "MediaItems", "IX_MediaItems_Level"))
                {
                    string sqlIndex = @"
            CREATE NONCLUSTERED INDEX IX_MediaItems_Level
            ON [MediaItems] ([level])";

                    using (SqlCommand command = new SqlCommand(sqlIndex, myConnection))
                    {
                        await command.ExecuteNonQueryAsync();
                        _logger.LogInformation("Index {IndexName} créé avec succès sur la table {TableName}", 
                            "IX_MediaItems_Level", "MediaItems");
                        AjouteDebugSQL("Index IX_MediaItems_Level créé avec succès sur la table MediaItems.");
                    }
                }
            }
            catch (Exception exc)
            {
                _error = "EnsureLevelIndexExists error=" + exc.Message;
                _logger.LogError(exc, "Error ensuring level index exists");
                AjouteDebugSQL(_error);
            }
        }

        /// <summary>
        /// Creates the GetMediaIdFromPath stored procedure
        /// </summary>
        private async Task CreateGetMediaIdFromPathProcedureAsync(SqlConnection connection)
        {
            try
            {
                // Same pattern as GetMediaFullPath. The text is taken from the shared source, and
                // its version marker must match the "1.0.2" expected by
                // EnsureStoredProcedureExistsAsync.
                string procedureQuery = QuaviZo.sources.mediaPathProcedures.GetMediaIdFromPath;

                using (SqlCommand command = new SqlCommand(procedureQuery, connection))
                {
                    await command.ExecuteNonQueryAsync();
                    _logger.LogInformation("GetMediaIdFromPath procedure created successfully");
                }
            }
            catch (Exception exc)
            {
                _error = "CreateGetMediaIdFromPathProcedure error=" + exc.Message;
                _logger.LogError(exc, "Error creating GetMediaIdFromPath procedure");
                AjouteDebugSQL(_error);
            }
        }

        /// <summary>
        /// Check, read version, drop if it differs from "1.0.3", create if absent. The expected
        /// version here must equal the marker written at the top of the text in
        /// CreateFindDuplicateMediaItemsProcedureAsync, or the procedure is dropped and rebuilt on
        /// every versioned run.
        /// </summary>
        public async Task EnsureFindDuplicateMediaItemsProcedureExistsAsync(SqlConnection myConnection)
        {
            try
            {
                bool procedureExists = await DoesProcedureExistAsync(myConnection, "FindDuplicateMediaItems");
                string currentVersion = string.Empty;
                
                if (procedureExists)
                {
                    // Check version
                    var version = await GetProcedureVersionAsync(myConnection, "FindDuplicateMediaItems");
                    currentVersion = version;

                    // An empty version, from a missing marker or a failed read, also differs from
                    // "1.0.3" and so leads to a drop and recreate.
                    if (currentVersion != "1.0.3")
                    {
                        await DropProcedureAsync(myConnection, "FindDuplicateMediaItems");
                        procedureExists = false;
                    }
                }

                if (!procedureExists)
                {
                    await CreateFindDuplicateMediaItemsProcedureAsync(myConnection);
                    _logger.LogInformation("Procédure stockée FindDuplicateMediaItems créée avec succès");
                    AjouteDebugSQL("Procédure stockée FindDuplicateMediaItems créée avec succès.");
                }
            }
            catch (Exception exc)
            {
                _error = "EnsureFindDuplicateMediaItemsProcedureExists error=" + exc.Message;
                _logger.LogError(exc, "Error ensuring FindDuplicateMediaItems procedure exists");
                AjouteDebugSQL(_error);
            }
        }

        private async Task CreateFindDuplicateMediaItemsProcedureAsync(SqlConnection connection)
        {
            // With three MediaItems rows at level 5 named "a.jpg" and compteur 10, 12 and 15,
            // @FirstItems holds (10, 5, a.jpg). GroupsWithDuplicates is 1 and
            // TotalDuplicateRecords is 2 (rows 12 and 15). In the detailed top-10 set the same
            // group shows DuplicateCount 3, because that join counts every row of the group,
            // including row 10.
            try
            {
                // The "-- Version: 1.0.3" line sits before CREATE PROCEDURE, so it is kept in the
                // stored definition and read back by GetProcedureVersionAsync. Raising the number
                // here requires the same change in
                // EnsureFindDuplicateMediaItemsProcedureExistsAsync. The procedure body is plain
                // T-SQL run as a single batch; STRING_AGG in it needs a SQL Server version that
                // supports that function.
                string procedureQuery = @"
-- Version: 1.0.3
CREATE PROCEDURE FindDuplicateMediaItems
    @DetailedResults BIT = 0  -- 0 = résumé simple, 1 = résultats détaillés
AS
BEGIN
    SET NOCOUNT ON;
    
    -- Table temporaire pour stocker les premiers enregistrements (à exclure des résultats)
    DECLARE @FirstItems TABLE (
        Compteur INT, 
        Level INT,
        Name NVARCHAR(255)
    );
    
    -- Insérer dans la table temporaire le premier enregistrement (compteur le plus petit) pour chaque groupe
    -- Exclure les éléments avec level=0 (racines)
    INSERT INTO @FirstItems (Compteur, Level, Name)
    SELECT MIN(compteur) AS Compteur, level, name
    FROM MediaItems
    WHERE level <> 0  -- Exclure les éléments racines
    GROUP BY level, name
    HAVING COUNT(*) > 1;
    
    -- Calculer le nombre total de doublons (sans compter le premier de chaque groupe)
    DECLARE @DuplicateCount INT;
    SELECT @DuplicateCount = COUNT(*)
    FROM MediaItems m
    INNER JOIN @FirstItems f ON m.level = f.Level AND m.name = f.Name
    WHERE m.compteur > f.Compteur;
    
    -- Calculer le nombre de groupes avec des doublons
    DECLARE @GroupCount INT;
    SELECT @GroupCount = COUNT(*)
    FROM @FirstItems;
    
    -- Retourner simplement le résumé
    SELECT 
        @GroupCount AS GroupsWithDuplicates,
        @DuplicateCount AS TotalDuplicateRecords;
    
    -- Si les résultats détaillés sont demandés, les fournir également
    IF @DetailedResults = 1
    BEGIN
        -- Top groupes avec le plus de doublons
        SELECT TOP 10
            m.level AS ParentId,
            m.name AS FileName,
            COUNT(*) AS DuplicateCount,
            MIN(m.compteur) AS FirstItemId,
            STRING_AGG(m.compteur, ', ') AS DuplicateIds,
            MAX(m.lastModified) AS LastChangeDate
        FROM MediaItems m
        INNER JOIN @FirstItems f ON m.level = f.Level AND m.name = f.Name
        GROUP BY m.level, m.name
        ORDER BY COUNT(*) DESC, m.level, m.name;
        
        -- Tous les doublons (la liste complète)
        SELECT m.*
        FROM MediaItems m
        INNER JOIN @FirstItems f ON m.level = f.Level AND m.name = f.Name
        WHERE m.compteur > f.Compteur
        ORDER BY m.level, m.name, m.compteur;
    END
END";

                // CREATE PROCEDURE only stores the definition, so ExecuteNonQueryAsync is enough.
                // A syntax error in the text surfaces here as an exception, which is caught and
                // logged below.
                using (SqlCommand command = new SqlCommand(procedureQuery, connection))
                {
                    await command.ExecuteNonQueryAsync();
                    _logger.LogInformation("FindDuplicateMediaItems procedure created successfully");
                }
            }
            catch (Exception exc)
            {
                _error = "CreateFindDuplicateMediaItemsProcedure error=" + exc.Message;
                _logger.LogError(exc, "Error creating FindDuplicateMediaItems procedure");
                AjouteDebugSQL(_error);
            }
        }

        /// <summary>
        /// Check, read version, drop if it is not "1.0.0", create if absent, following the same
        /// sequence as the other versioned procedures. The constant here and the marker in
        /// CreateGetFullScheduleLevelNameProcedureAsync must stay equal.
        /// </summary>
        public async Task EnsureGetFullScheduleLevelNameProcedureExistsAsync(SqlConnection myConnection)
        {
            try
            {
                bool procedureExists = await DoesProcedureExistAsync(myConnection, "GetFullScheduleLevelName");
                string currentVersion = string.Empty;
                
                if (procedureExists)
                {
                    // Check version
                    var version = await GetProcedureVersionAsync(myConnection, "GetFullScheduleLevelName");
                    currentVersion = version;

                    // Changing only the procedure text without raising this constant and its
                    // marker leaves an existing database on the old definition, because a matching
                    // version skips the drop.
                    if (currentVersion != "1.0.0")
                    {
                        await DropProcedureAsync(myConnection, "GetFullScheduleLevelName");
                        procedureExists = false;
                    }
                }

                if (!procedureExists)
                {
                    await CreateGetFullScheduleLevelNameProcedureAsync(myConnection);
                    _logger.LogInformation("Procédure stockée GetFullScheduleLevelName créée avec succès");
                    AjouteDebugSQL("Procédure stockée GetFullScheduleLevelName créée avec succès.");
                }
            }
            catch (Exception exc)
            {
                _error = "EnsureGetFullScheduleLevelNameProcedureExists error=" + exc.Message;
                _logger.LogError(exc, "Error ensuring GetFullScheduleLevelName procedure exists");
                AjouteDebugSQL(_error);
            }
        }

        /// <summary>
        /// Creates GetFullScheduleLevelName, which builds a backslash-separated name for a
        /// ScheduleLevels row by following the level column upward, from a row to the row whose
        /// compteur equals that level. It returns a single FullName column. When the id is unknown,
        /// or the row's own level is 0, it returns an empty string at once.
        /// </summary>
        private async Task CreateGetFullScheduleLevelNameProcedureAsync(SqlConnection connection)
        {
            // Given rows 1 (name R, level 0), 5 (North, level 1) and 9 (Lyon, level 5), calling
            // with @LevelId = 9 inserts Lyon, then North, then R into @Path with identity Level 1,
            // 2 and 3. The walk stops when row 1 reports level 0. Ordering by Level descending
            // then yields "R\North\Lyon".
            try
            {
                // @CompanyId is accepted but not used in the body. When @UserHeadLevel is
                // non-zero, an ancestor whose masterLevel differs is left out of the path, but the
                // walk still climbs through it. A NULL masterLevel makes the <> test unknown, so
                // that ancestor is kept.
                string procedureQuery = @"
-- Version: 1.0.0
CREATE PROCEDURE GetFullScheduleLevelName
    @LevelId INT,
    @CompanyId INT = NULL,
    @UserHeadLevel INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    
    -- Table temporaire pour stocker le chemin
    DECLARE @Path TABLE (Level INT IDENTITY(1,1), Compteur INT, Name NVARCHAR(255));
    
    -- Variables pour parcourir la hiérarchie
    DECLARE @CurrentId INT = @LevelId;
    DECLARE @CurrentLevel INT;
    DECLARE @CurrentName NVARCHAR(255);
    DECLARE @IsRootLevel BIT = 0;
    
    -- Vérifier si le niveau existe
    IF NOT EXISTS (SELECT 1 FROM ScheduleLevels WHERE compteur = @LevelId)
    BEGIN
        SELECT '' AS FullName;
        RETURN;
    END
    
    -- Vérifier si c'est un niveau racine (master level)
    SELECT @IsRootLevel = CASE WHEN level = 0 THEN 1 ELSE 0 END
    FROM ScheduleLevels 
    WHERE compteur = @LevelId;
    
    -- Si c'est un niveau racine, retourner une chaîne vide comme dans le code original
    IF @IsRootLevel = 1
    BEGIN
        SELECT '' AS FullName;
        RETURN;
    END
    
    -- Récupérer les informations du niveau initial
    SELECT TOP 1 @CurrentName = name
    FROM ScheduleLevels
    WHERE compteur = @LevelId
    ORDER BY compteur ASC;
    
    -- Insérer le niveau initial dans le chemin
    INSERT INTO @Path (Compteur, Name)
    VALUES (@LevelId, @CurrentName);
    
    -- Monter dans la hiérarchie jusqu'à atteindre la racine (level = 0)
    WHILE (1=1)
    BEGIN
        -- Obtenir le parent (level) du niveau courant
        SELECT TOP 1 @CurrentLevel = level
        FROM ScheduleLevels
        WHERE compteur = @CurrentId
        ORDER BY compteur ASC;
        
        -- Si level = 0, nous avons atteint la racine ou si le level n'existe pas, sortir
        IF @CurrentLevel = 0 OR @CurrentLevel IS NULL
        BEGIN
            BREAK;
        END
        
        -- Mettre à jour l'ID courant pour le parent
        SET @CurrentId = @CurrentLevel;
        
        -- Vérifier si ce niveau est accessible pour l'utilisateur
        -- Appliquer la logique de filtrage par masterLevel si @UserHeadLevel est spécifié
        IF @UserHeadLevel IS NOT NULL AND @UserHeadLevel <> 0
        BEGIN
            DECLARE @MasterLevel INT;
            SELECT @MasterLevel = masterLevel FROM ScheduleLevels WHERE compteur = @CurrentId;
            
            IF @MasterLevel <> @UserHeadLevel
            BEGIN
                -- Si le masterLevel ne correspond pas, on ignore ce niveau
                CONTINUE;
            END
        END
        
        -- Récupérer le nom du parent
        SELECT TOP 1 @CurrentName = name
        FROM ScheduleLevels
        WHERE compteur = @CurrentId
        ORDER BY compteur ASC;
        
        -- Ajouter le parent au chemin
        INSERT INTO @Path (Compteur, Name)
        VALUES (@CurrentId, @CurrentName);
    END
    
    -- Construire le chemin complet en partant du plus haut niveau (sauf racine)
    DECLARE @FullPath NVARCHAR(MAX) = '';
    
    -- Parcourir le chemin en ordre inverse
    SELECT @FullPath = @FullPath + 
        CASE 
            WHEN Id = MAX(Id) OVER() THEN Name 
            ELSE Name + '\' 
        END
    FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY Level DESC) AS Id, Name
        FROM @Path
    ) AS SortedPath
    ORDER BY Id;
    
    -- Retourner le chemin complet
    SELECT @FullPath AS FullName;
END";

                // Only the definition is stored at this point. The loop in the procedure ends when
                // a level is 0 or when a lookup finds no row, which leaves the previous value in
                // place; a chain of levels that loops back on itself has no other stop.
                using (SqlCommand command = new SqlCommand(procedureQuery, connection))
                {
                    await command.ExecuteNonQueryAsync();
                    _logger.LogInformation("GetFullScheduleLevelName procedure created successfully");
                }
            }
            catch (Exception exc)
            {
                _error = "CreateGetFullScheduleLevelNameProcedure error=" + exc.Message;
                _logger.LogError(exc, "Error creating GetFullScheduleLevelName procedure");
                AjouteDebugSQL(_error);
            }
        }

        /// <summary>
        /// Unlike the other Ensure methods this one opens its own connection, and the using
        /// declaration disposes it when the method ends. It creates a nonclustered index on
        /// ScheduleLevels(level) when no index of that name exists on that table.
        /// </summary>
        public async Task EnsureScheduleLevelIndexExistsAsync()
        {
            try
            {
                // The connection lives only for this method. Any failure to open it is caught
                // below, logged and stored in _error.
                using var myConnection = new SqlConnection(_connectionString);
                await myConnection.OpenAsync();

                if (!await DoesIndexExistAsync(myConnection, "ScheduleLevels", "IX_ScheduleLevels_Level"))
                {
                    string sqlIndex = @"
        CREATE NONCLUSTERED INDEX IX_ScheduleLevels_Level
        ON [ScheduleLevels] ([level])";

                    using (SqlCommand command = new SqlCommand(sqlIndex, myConnection))
                    {
                        await command.ExecuteNonQueryAsync();
                        _logger.LogInformation("Index {IndexName} créé avec succès sur la table {TableName}", 
                            "IX_ScheduleLevels_Level", "ScheduleLevels");
                        AjouteDebugSQL("Index IX_ScheduleLevels_Level créé avec succès sur la table ScheduleLevels.");
                    }
                }
            }
            catch (Exception exc)
            {
                _error = "EnsureScheduleLevelIndexExists error=" + exc.Message;
                _logger.LogError(exc, "Error ensuring level index exists on ScheduleLevels table");
                AjouteDebugSQL(_error);
            }
        }

        /// <summary>
        /// Creates the GetScheduleLevelIdFromPath stored procedure
        /// </summary>
        private async Task CreateGetScheduleLevelIdFromPathProcedureAsync(SqlConnection connection)
        {
            // Creates GetScheduleLevelIdFromPath, the reverse of GetFullScheduleLevelName: it
            // takes a backslash path and a company and returns the compteur of the row it names.
            // Before splitting, one pair of surrounding single quotes is stripped and doubled
            // backslashes become single ones, so "'North\\Lyon'" is read as "North\Lyon".
            try
            {
                // The marker "1.0.1" must match the constant in
                // EnsureGetScheduleLevelIdFromPathProcedureExistsAsync. In the split loop,
                // "\North\Lyon\" produces the parts '', North and Lyon; the empty part is then
                // deleted. A path that is empty, or only spaces (LEN ignores trailing spaces), or
                // only separators returns the company's level-0 row instead of walking.
                string procedureQuery = @"
-- Version: 1.0.1
CREATE PROCEDURE GetScheduleLevelIdFromPath
    @fullPath NVARCHAR(MAX),
    @companyId INT,
    @userHeadLevel INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    
    -- Nettoyer le chemin d'entrée
    DECLARE @CleanPath NVARCHAR(MAX) = @fullPath;
    
    -- Supprimer les guillemets simples au début et à la fin si présents
    IF LEFT(@CleanPath, 1) = '''' AND RIGHT(@CleanPath, 1) = ''''
    BEGIN
        SET @CleanPath = SUBSTRING(@CleanPath, 2, LEN(@CleanPath) - 2);
    END
    
    -- Remplacer les doubles backslashes par des simples
    SET @CleanPath = REPLACE(@CleanPath, '\\', '\');
    
    -- Traiter le chemin vide
    IF LEN(@CleanPath) = 0
    BEGIN
        -- Retourner le niveau maître (level=0) pour le companyId spécifié
        SELECT TOP 1 compteur
        FROM ScheduleLevels
        WHERE company_ID = @companyId AND level = 0
        ORDER BY compteur ASC;
        RETURN;
    END
    
    -- Diviser le chemin en parties
    DECLARE @PathParts TABLE (Id INT IDENTITY(1, 1), Name NVARCHAR(255));
    DECLARE @Delimiter CHAR(1) = '\';
    DECLARE @Start INT = 1;
    DECLARE @End INT;
    DECLARE @TotalParts INT;
    
    -- Diviser le chemin en parties
    WHILE @Start <= LEN(@CleanPath)
    BEGIN
        SET @End = CHARINDEX(@Delimiter, @CleanPath, @Start);
        IF @End = 0 SET @End = LEN(@CleanPath) + 1;
        
        INSERT INTO @PathParts (Name)
        VALUES (SUBSTRING(@CleanPath, @Start, @End - @Start));
        
        SET @Start = @End + 1;
    END
    
    -- Supprimer les entrées vides
    DELETE FROM @PathParts WHERE Name = '';
    
    -- Compter le nombre de parties dans le chemin
    SELECT @TotalParts = COUNT(*) FROM @PathParts;
    
    -- Si le chemin est vide après nettoyage, retourner le niveau maître
    IF @TotalParts = 0
    BEGIN
        SELECT TOP 1 compteur
        FROM ScheduleLevels
        WHERE company_ID = @companyId AND level = 0
        ORDER BY compteur ASC;
        RETURN;
    END
    
    -- Trouver le niveau racine (master level) pour la compagnie spécifiée
    DECLARE @MasterId INT;
    SELECT TOP 1 @MasterId = compteur 
    FROM ScheduleLevels 
    WHERE company_ID = @companyId
      AND level = 0
    ORDER BY compteur ASC;
    
    IF @MasterId IS NULL
    BEGIN
        RAISERROR('Niveau racine introuvable pour la compagnie %d', 16, 1, @companyId);
        RETURN;
    END
    
    -- Commencer la navigation à partir du niveau racine
    DECLARE @CurrentId INT = @MasterId;
    DECLARE @NextName NVARCHAR(255);
    DECLARE @PartIndex INT = 1;
    
    -- Parcourir chaque segment du chemin
    WHILE @PartIndex <= @TotalParts
    BEGIN
        SELECT @NextName = Name FROM (SELECT Name, ROW_NUMBER() OVER (ORDER BY Id) AS Position FROM @PathParts) AS Parts WHERE Position = @PartIndex;
        
        -- Vérifier si le nom n'est pas vide
        IF LEN(ISNULL(@NextName, '')) > 0
        BEGIN
            -- Chercher le niveau avec le plus petit compteur dont le level correspond au compteur actuel
            DECLARE @NextId INT = NULL;
            
            -- Si un userHeadLevel est spécifié, ajouter la contrainte de masterLevel
            IF @userHeadLevel IS NOT NULL AND @userHeadLevel <> 0
            BEGIN
                SELECT TOP 1 @NextId = compteur
                FROM ScheduleLevels
                WHERE LOWER(name) = LOWER(@NextName)
                  AND level = @CurrentId
                  AND company_ID = @companyId
                  AND masterLevel = @userHeadLevel
                ORDER BY compteur ASC;
            END
            ELSE
            BEGIN
                SELECT TOP 1 @NextId = compteur
                FROM ScheduleLevels
                WHERE LOWER(name) = LOWER(@NextName)
                  AND level = @CurrentId
                  AND company_ID = @companyId
                ORDER BY compteur ASC;
            END
            
            IF @NextId IS NULL
            BEGIN
                -- Aucune correspondance trouvée, afficher les options disponibles
                DECLARE @AvailableOptions NVARCHAR(MAX) = '';
                SELECT TOP 10 @AvailableOptions = @AvailableOptions + name + ', '
                FROM ScheduleLevels
                WHERE level = @CurrentId
                  AND company_ID = @companyId;
                
                RAISERROR('Segment ''%s'' introuvable sous parent ID=%d. Options disponibles: %s', 
                          16, 1, @NextName, @CurrentId, @AvailableOptions);
                RETURN;
            END
            
            -- Passer au niveau suivant
            SET @CurrentId = @NextId;
        END
        
        SET @PartIndex = @PartIndex + 1;
    END
    
    -- Retourner l'ID final
    SELECT @CurrentId AS ScheduleLevelId;
END";

                // The walk starts at the company's level-0 row, the one with the smallest
                // compteur, and for each segment picks the child whose level equals the current
                // id, matching the name case-insensitively through LOWER. With a non-zero
                // @userHeadLevel the child's masterLevel must equal it as well. A missing root or
                // segment raises a severity 16 error, listing up to ten child names, which reaches
                // the .NET caller as a SqlException.
                using (SqlCommand command = new SqlCommand(procedureQuery, connection))
                {
                    await command.ExecuteNonQueryAsync();
                    _logger.LogInformation("GetScheduleLevelIdFromPath procedure created successfully");
                }
            }
            catch (Exception exc)
            {
                // A failed creation is recorded in _error and logged. Unlike the sibling create
                // helpers, this one writes no debug trace.
                _error = "CreateGetScheduleLevelIdFromPathProcedure error=" + exc.Message;
                _logger.LogError(exc, "Error creating GetScheduleLevelIdFromPath procedure");
            }
        }

        /// <summary>
        /// Ensures that the GetScheduleLevelIdFromPath stored procedure exists and creates it if not found.
        /// </summary>
        /// <param name="myConnection">An existing SQL connection</param>
        public async Task EnsureGetScheduleLevelIdFromPathProcedureExistsAsync(SqlConnection myConnection)
        {
            try
            {
                // Same check, read version, drop, create sequence as the other versioned
                // procedures, with "1.0.1" as the expected marker.
                bool procedureExists = await DoesProcedureExistAsync(myConnection, "GetScheduleLevelIdFromPath");
                string currentVersion = string.Empty;
                
                if (procedureExists)
                {
                    // Check version
                    var version = await GetProcedureVersionAsync(myConnection, "GetScheduleLevelIdFromPath");
                    currentVersion = version;

                    // An exact string comparison. Any other value, including an empty one when the
                    // marker could not be read, leads to a drop and a fresh CREATE.
                    if (currentVersion != "1.0.1")
                    {
                        await DropProcedureAsync(myConnection, "GetScheduleLevelIdFromPath");
                        procedureExists = false;
                    }
                }

                if (!procedureExists)
                {
                    await CreateGetScheduleLevelIdFromPathProcedureAsync(myConnection);
                    _logger.LogInformation("Procédure stockée GetScheduleLevelIdFromPath créée avec succès");
                }
            }
            catch (Exception exc)
            {
                _error = "EnsureGetScheduleLevelIdFromPathProcedureExists error=" + exc.Message;
                _logger.LogError(exc, "Error ensuring GetScheduleLevelIdFromPath procedure exists");
            }
        }

        /// <summary>
        /// Entry point for a full update run. It clears _error, opens a new connection, runs the
        /// overload with force fixed to false, and always closes and disposes the connection. The
        /// returned string is null when nothing failed; otherwise it is the message of the last
        /// failure recorded by any step, since each catch overwrites _error.
        /// </summary>
        public async Task<string> UpdateDatabaseDefinitionSQLAsync()
        {
            SqlConnection myConnection = null;
            // The reset is needed because _error lives on the instance. Without it, a message from
            // an earlier run or call would be returned even when this run succeeds.
            _error = null;
            // With force false, the overload runs its schema steps only when the stored version is
            // below its built-in number, or when databaseVersion has no row.
            bool force = false;
            try
            {
                myConnection = new SqlConnection(_connectionString);
                if (myConnection != null)
                {
                    await myConnection.OpenAsync();
                    // The overload catches its own exceptions. This catch therefore mostly sees
                    // connection or open failures, whose message then becomes the return value.
                    await UpdateDatabaseDefinitionSQLAsync(myConnection, force);
                }
               
            }
            catch (Exception exc)
            {
                if (exc.Message is not null) AjouteDebugSQL("Connect SQL error:" + exc.Message);
                _error = exc.Message;
                _logger.LogError(exc, "Error updating database definition");
            }
            
            finally
            {
                // Closing before disposing is done only when the connection actually opened. If
                // the constructor or OpenAsync threw, the object may still exist, and disposing it
                // is still required.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) await myConnection.CloseAsync();

                    await myConnection.DisposeAsync();
                }
            }

            // Returns null only when no helper during the run wrote to _error. The failure
            // messages from helpers that continued past an error are included in this return as
            // well.
            return _error;
        }

        /// <summary>
        /// Asks the provider's schema collection "Tables" for the given name. Any match returns
        /// true. This method has no try block, so an exception reaches the caller, and
        /// CreateTableSQLAsync catches and logs it.
        /// </summary>
        public async Task<bool> DoesTableExistSQLAsync(SqlConnection connection, string tableName)
        {
            bool result = false;
            // For the Tables collection the restriction slots are catalog, owner and table name.
            // Only the name is set, so a table of that name in any schema counts as existing.
            String[] restrictions = { null, null, tableName };
            // GetSchema is synchronous. Task.Run moves the call to a pool thread, so the awaiting
            // caller is not blocked while it runs.
            var dbTbl = await Task.Run(() => connection.GetSchema("Tables", restrictions));

            if (dbTbl.Rows.Count == 0)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            dbTbl.Dispose();

            return result;
        }


        /// <summary>
        /// Finds a column by reading the result schema of "SELECT TOP 1 *". Fill builds the
        /// DataTable columns even when the table has no rows, so an empty table still reports its
        /// columns. Any error, such as a missing table, is logged and returns false.
        /// </summary>
        public async Task<bool> DoesFieldExistSQLAsync(SqlConnection connection, string tableName, string fieldName)
        {
            bool result = false;
            try
            {
                DataTable dbTbl = new();
                // The table name is concatenated after QuoteIdentifier, because a table name
                // cannot be a parameter. A name containing ']' is still safe to place in brackets
                // since the bracket is doubled.
                string myquery = "SELECT TOP 1 * FROM " + QuoteIdentifier(tableName);
                using (SqlDataAdapter dbAdapter = new SqlDataAdapter(myquery, connection))
                {
                    await Task.Run(() => dbAdapter.Fill(dbTbl));
                    // Columns.IndexOf returns -1 when the table lacks the column. That value is
                    // the only signal that decides whether CreateFieldSQLAsync issues its ALTER
                    // TABLE.
                    int search = dbTbl.Columns.IndexOf(fieldName);
                    if (search == -1)
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                    dbTbl.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Returning false on an error makes CreateFieldSQLAsync attempt the ALTER anyway.
                // That attempt fails again and is logged and stored in _error there, because this
                // method does not write _error itself.
                _logger.LogError(ex, "Error checking if field {FieldName} exists in table {TableName}", fieldName, tableName);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Creates a table holding a single INTEGER IDENTITY(1,1) primary key column, named by
        /// indexName, only when DoesTableExistSQLAsync finds no table of that name. Every other
        /// column is added afterwards by CreateFieldSQLAsync. That is why each group in the update
        /// run calls this method before its field calls.
        /// </summary>
        public async Task CreateTableSQLAsync(SqlConnection connection, string tableName, string indexName)
        {
            try
            {
                if (await DoesTableExistSQLAsync(connection, tableName) != true)
                {

                    // For ("Serveurs", "compteur") the statement is CREATE TABLE [Serveurs]
                    // ([compteur] INTEGER IDENTITY(1,1) PRIMARY KEY). The primary key constraint
                    // name is chosen by SQL Server.
                    String myquery = $"CREATE TABLE {QuoteIdentifier(tableName)} ({QuoteIdentifier(indexName)} INTEGER IDENTITY(1,1) PRIMARY KEY);";

                    using (SqlCommand command = new SqlCommand(myquery, connection))
                    {
                        await command.ExecuteNonQueryAsync();
                        _logger.LogInformation("Created table {TableName} with index {IndexName}", tableName, indexName);
                    }
                }
            }
            catch (Exception exc)
            {
                _error = exc.Message;
                _logger.LogError(exc, "Error creating table {TableName}", tableName);
                AjouteDebugSQL(_error);
            }
        }

        /// <summary>
        /// Adds a column when DoesFieldExistSQLAsync reports it missing. fieldType is copied
        /// verbatim into the statement, so it can carry extra clauses such as NOT NULL, but it must
        /// come from this code, not from outside input. A column that already exists is never
        /// changed, even when its type differs.
        /// </summary>
        public async Task CreateFieldSQLAsync(SqlConnection connection, string tableName, string fieldName, string fieldType)
        {
            try
            {
                // The check runs a full SELECT TOP 1 round trip for every column. Running the same
                // list again on an up-to-date database therefore costs one query per column and
                // issues no DDL.
                if (await DoesFieldExistSQLAsync(connection, tableName, fieldName) != true)
                {
                    // For ("Serveurs", "Last Connexion", "NVARCHAR(255)") this builds ALTER TABLE
                    // [Serveurs] ADD [Last Connexion] NVARCHAR(255). The brackets make the
                    // space-containing name valid.
                    String myquery = $"ALTER TABLE {QuoteIdentifier(tableName)} ADD {QuoteIdentifier(fieldName)} {fieldType};";

                    using (SqlCommand command = new SqlCommand(myquery, connection))
                    {
                        command.Connection = connection;
                        await command.ExecuteNonQueryAsync();
                        _logger.LogInformation("Created field {FieldName} in table {TableName} with type {FieldType}", fieldName, tableName, fieldType);
                    }
                }
            }
            catch (Exception exc)
            {
                _error = exc.Message;
                _logger.LogError(exc, "Error creating field {FieldName} in table {TableName}", fieldName, tableName);
                AjouteDebugSQL(_error);
            }
        }

        /// <summary>
        /// Same lookup as DoesIndexExistAsync, matching by index name and table name in any schema.
        /// Its error text carries a different prefix, so log entries show which path ran.
        /// </summary>
        private async Task<bool> DoesIndexExistSQLAsync(SqlConnection connection, string tableName, string indexName)
        {
            bool exists = false;
            try
            {
                string checkQuery = @"
            SELECT COUNT(1)
            FROM sys.indexes i
            INNER JOIN sys.objects o ON i.object_id = o.object_id
            WHERE o.name = @TableName
            AND i.name = @IndexName";

                using (SqlCommand command = new SqlCommand(checkQuery, connection))
                {
                    command.Parameters.AddWithValue("@TableName", tableName);
                    command.Parameters.AddWithValue("@IndexName", indexName);

                    int count = Convert.ToInt32(await command.ExecuteScalarAsync());
                    exists = count > 0;
                }
            }
            catch (Exception exc)
            {
                _error = "DoesIndexExistSQL error=" + exc.Message;
                _logger.LogError(exc, "Error checking if index {IndexName} exists on table {TableName}", indexName, tableName);
                AjouteDebugSQL(_error);
            }

            return exists;
        }

        /// <summary>
        /// Creates a nonclustered single-column index with the given name, unless an index of that
        /// name already exists on that table. All three names are bracket-quoted. A failure is
        /// logged and traced with the index name and stored in _error, and the run continues.
        /// </summary>
        public async Task CreateIndexSQLAsync(SqlConnection connection, string tableName, string indexName, string columnName)
        {
            try
            {
                if (await DoesIndexExistSQLAsync(connection, tableName, indexName) != true)
                {
                    // For ("RecordSetCache", "IX_RecordSetCache_UrlHash", "UrlHash") this builds
                    // CREATE INDEX [IX_RecordSetCache_UrlHash] ON [RecordSetCache] ([UrlHash]).
                    // The column must already exist, so this is called after the field steps.
                    String myquery = $"CREATE INDEX {QuoteIdentifier(indexName)} ON {QuoteIdentifier(tableName)} ({QuoteIdentifier(columnName)});";

                    using (SqlCommand command = new SqlCommand(myquery, connection))
                    {
                        await command.ExecuteNonQueryAsync();
                        _logger.LogInformation("Created index {IndexName} on table {TableName}", indexName, tableName);
                        AjouteDebugSQL("Created index " + indexName + " on table " + tableName);
                    }
                }
            }
            catch (Exception exc)
            {
                _error = exc.Message;
                _logger.LogError(exc, "Error creating index {IndexName} on table {TableName}", indexName, tableName);
                AjouteDebugSQL("Error creating index " + indexName + ": " + _error);
            }
        }

        /// <summary>
        /// Adds a foreign key from tableName.columnName to referencedTable.referencedColumn when no
        /// foreign key with the derived name exists. The existence check looks only at that
        /// constraint name in sys.foreign_keys. An equivalent key under another name is not
        /// detected.
        /// </summary>
        public async Task CreateForeignKeySQLAsync(SqlConnection connection, string tableName, string columnName, string referencedTable, string referencedColumn)
        {
            try
            {
                // For ("RecordSetMedia", "RecordSetId", "RecordSetCache", "Id") the name is
                // FK_RecordSetMedia_RecordSetCache_RecordSetId. Renaming any argument produces a
                // new name, so a second constraint would be added.
                string constraintName = $"FK_{tableName}_{referencedTable}_{columnName}";

                // Check if constraint exists
                string checkQuery = @"
            SELECT COUNT(*)
            FROM sys.foreign_keys
            WHERE name = @ConstraintName";

                using (SqlCommand checkCommand = new SqlCommand(checkQuery, connection))
                {
                    checkCommand.Parameters.AddWithValue("@ConstraintName", constraintName);
                    int count = Convert.ToInt32(await checkCommand.ExecuteScalarAsync());

                    // A count of zero means no constraint with that name exists. The ALTER then
                    // runs on the same connection, reusing the bracket-quoted names.
                    if (count == 0)
                    {
                        // Create the foreign key if it doesn't exist
                        string query = $@"ALTER TABLE {QuoteIdentifier(tableName)} 
                           ADD CONSTRAINT {QuoteIdentifier(constraintName)} 
                           FOREIGN KEY ({QuoteIdentifier(columnName)}) REFERENCES {QuoteIdentifier(referencedTable)}({QuoteIdentifier(referencedColumn)});";

                        using (SqlCommand command = new SqlCommand(query, connection))
                        {
                            await command.ExecuteNonQueryAsync();
                            _logger.LogInformation("Created foreign key {ConstraintName} on table {TableName}", constraintName, tableName);
                            AjouteDebugSQL("Created foreign key " + constraintName + " on table " + tableName);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                _error = exc.Message;
                _logger.LogError(exc, "Error creating foreign key on table {TableName}", tableName);
                AjouteDebugSQL("Error creating foreign key on table " + tableName + ": " + _error);
            }
        }

        /// <summary>
        /// Adds a default constraint named DF_&lt;table&gt;_&lt;column&gt; when the column has no
        /// default of any name yet. defaultValue is inserted as a raw SQL expression, such as "0"
        /// or "GETUTCDATE()". A default only applies to rows inserted later, not to rows that
        /// already hold values.
        /// </summary>
        public async Task AddDefaultConstraintSQLAsync(SqlConnection connection, string tableName, string columnName, string defaultValue)
        {
            try
            {
                // The name is built without quoting and is used only in the DDL. The existence
                // check below looks at the column, not at this name.
                string constraintName = "DF_" + tableName + "_" + columnName;

                // Check if constraint exists
                string checkQuery = @"
            SELECT COUNT(*)
            FROM sys.default_constraints
            WHERE parent_object_id = OBJECT_ID(@TableName)
            AND COL_NAME(parent_object_id, parent_column_id) = @ColumnName";

                using (SqlCommand checkCommand = new SqlCommand(checkQuery, connection))
                {
                    checkCommand.Parameters.AddWithValue("@TableName", tableName);
                    checkCommand.Parameters.AddWithValue("@ColumnName", columnName);
                    // OBJECT_ID resolves the plain table name through the connection's default
                    // schema. COL_NAME maps the constraint's column id back to a name for
                    // comparison with @ColumnName.
                    int count = Convert.ToInt32(await checkCommand.ExecuteScalarAsync());

                    if (count == 0)
                    {
                        // Add the default constraint if it doesn't exist
                        string query = $"ALTER TABLE {QuoteIdentifier(tableName)} ADD CONSTRAINT {QuoteIdentifier(constraintName)} DEFAULT {defaultValue} FOR {QuoteIdentifier(columnName)};";

                        // Reached only when the column has no default, so running the method again
                        // never tries to add a second default. SQL Server allows only one per
                        // column.
                        using (SqlCommand command = new SqlCommand(query, connection))
                        {
                            await command.ExecuteNonQueryAsync();
                            _logger.LogInformation("Added default constraint for {ColumnName} in table {TableName}", columnName, tableName);
                            AjouteDebugSQL("Added default constraint for " + columnName + " in table " + tableName);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                _error = exc.Message;
                _logger.LogError(exc, "Error adding default constraint for {ColumnName} in table {TableName}", columnName, tableName);
                AjouteDebugSQL("Error adding default constraint for " + columnName + ": " + _error);
            }
        }
        /// <summary>
        /// Runs the whole update on an already opened connection that the caller owns and closes.
        /// Two cleanup UPDATEs run on every call. The schema work runs only when the stored version
        /// number is below the built-in one, when force is true, or when databaseVersion is empty.
        /// An exception that escapes a step lands in the single catch at the end and skips every
        /// later step.
        /// </summary>
        public async Task UpdateDatabaseDefinitionSQLAsync(SqlConnection connection, bool force)
        {
            try
            {
                // The two cleanup statements below run before the version check, on every call,
                // whatever the stored version. They empty the name of MediaItems rows at level 0
                // with dirType 1 and type 1 or type 0.
                String myquery;

                //clean erreurs
                myquery = $"UPDATE MediaItems SET MediaItems.[name]='' WHERE (MediaItems.[type]=1 AND MediaItems.[dirType]=1 AND MediaItems.[level]=0);";
                using (SqlCommand cmd = new SqlCommand(myquery, connection))
                {
                    await cmd.ExecuteNonQueryAsync();
                }
                myquery = $"UPDATE MediaItems SET MediaItems.[name]='' WHERE (MediaItems.[type]=0 AND MediaItems.[dirType]=1 AND MediaItems.[level]=0);";
                using (SqlCommand cmd = new SqlCommand(myquery, connection))
                {
                    await cmd.ExecuteNonQueryAsync();
                }

                // Check Version
                myquery = "SELECT * FROM databaseVersion;";
                // Only the first row returned from databaseVersion is read. The reader is closed
                // by its using block before any further command is sent, which a single connection
                // without multiple active result sets requires.
                using (SqlCommand versionCommand = new SqlCommand(myquery, connection))
                {
                    // Raising this number is what makes existing databases run the schema steps
                    // again. Each step is idempotent, so re-running the full list against a
                    // database that already has everything is harmless.
                    int masterVersion = 245;
                    int numVersion = 0;
                    int doit = 0;
                    using (var reader = await versionCommand.ExecuteReaderAsync())
                    {
                        if (await reader.ReadAsync())
                        {
                            var bufVersion = reader["version"].ToString();
                            // The stored number is read from the second column by ordinal, not by
                            // name, and must be an int. A NULL there leaves numVersion at 0.
                            if (!reader.IsDBNull(1)) numVersion = reader.GetInt32(1);
                            // With a stored 244, the condition is 244 < 245 and the steps run.
                            // With a stored 245 they run only when force is true. The
                            // non-short-circuit | evaluates both sides, which gives the same truth
                            // value here.
                            if (numVersion < masterVersion | force) doit = 1;
                        }
                        else doit = 1;
                    }

                    // doit is also 1 when databaseVersion has no row, so a new database gets the
                    // full step list on its first run.
                    if (doit == 1)
                    {
                        // Only a positive number read from the table is updated in place, and the
                        // UPDATE has no WHERE, so it changes every row. When no row was read, or
                        // the value was NULL or 0, a row is inserted instead.
                        if (numVersion > 0)
                        {
                            myquery = $"UPDATE databaseVersion SET databaseVersion.[version]={masterVersion};";
                            using (SqlCommand cmd = new SqlCommand(myquery, connection)) await cmd.ExecuteNonQueryAsync();
                        }
                        else
                        {
                            myquery = $"INSERT INTO databaseVersion([version]) VALUES ('{masterVersion}');";
                            using (SqlCommand cmd = new SqlCommand(myquery, connection)) await cmd.ExecuteNonQueryAsync();
                        }

                        // The new number is stored before the steps below run. A later run with
                        // force false skips them even if some failed this time.
                        AjouteDebugSQL($"updateDatabaseDefinitionSQL QuaviZoVersion={masterVersion} databaseVersion = {numVersion}");

                        // Ensure all stored procedures exist
                        await EnsureStoredProcedureExistsAsync(connection);

                        // Ensure index on MediaItems(level) exists
                        await EnsureLevelIndexExistsAsync(connection);

                        // Ensure FindDuplicateMediaItems procedure exists
                        await EnsureFindDuplicateMediaItemsProcedureExistsAsync(connection);

                        // Ensure GetFullScheduleLevelName and GetScheduleLevelIdFromPath procedures exist
                        await EnsureGetFullScheduleLevelNameProcedureExistsAsync(connection);
                        // The procedure and index steps run before the table and column steps.
                        // Each of these calls catches its own failure, so one procedure that
                        // cannot be created does not stop the tables below.
                        await EnsureGetScheduleLevelIdFromPathProcedureExistsAsync(connection);

                        // Clears bufMemo1 on every row of mainOptions, and then on every row of
                        // usersOptions. The value is passed as an empty NVarChar(255) parameter
                        // rather than as a literal.
                        using (SqlCommand command = new SqlCommand("UPDATE mainOptions SET mainOptions.[bufMemo1]=@bufMemo1;", connection))
                        {
                            command.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, 255).Value = "";
                            await command.ExecuteNonQueryAsync();
                        }

                        using (SqlCommand command = new SqlCommand("UPDATE usersOptions SET usersOptions.[bufMemo1]=@bufMemo1;", connection))
                        {
                            command.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, 255).Value = "";
                            await command.ExecuteNonQueryAsync();
                        }

                        // mainOptions: the company's options row of QuaviZo, one column a field of TVTBufOptions
                        foreach (System.Reflection.FieldInfo f in typeof(QuaviZo.sources.TVTBufOptions).GetFields())
                            await CreateFieldSQLAsync(connection, "mainOptions", f.Name, "NVARCHAR(4000)");

                        // userProfiles
                        await CreateTableSQLAsync(connection, "userProfiles", "compteur");
                        // The table must exist before any column is added, so each group that owns
                        // its table starts with CreateTableSQLAsync. Groups without that call,
                        // such as Companies, users, MediaItems, jobs and ScheduleLevels, only add
                        // columns to tables the database must already have.
                        await CreateFieldSQLAsync(connection, "userProfiles", "profile", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "userProfiles", "profileName", "NVARCHAR(255)");

                        // Serveurs
                        await CreateTableSQLAsync(connection, "Serveurs", "compteur");
                        await CreateFieldSQLAsync(connection, "Serveurs", "Company", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Serveurs", "key1", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Serveurs", "key2", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Serveurs", "URL", "NVARCHAR(255)");
                        // The space in this column name works only because CreateFieldSQLAsync
                        // bracket-quotes names. Readers of this column must quote it the same way.
                        await CreateFieldSQLAsync(connection, "Serveurs", "Last Connexion", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Serveurs", "Problem", "INT");

                        // Companies
                        await CreateFieldSQLAsync(connection, "Companies", "key1", "INT");

                        // Applications
                        await CreateTableSQLAsync(connection, "Applications", "compteur");
                        // Applications, MMessages and their item tables share one layout of owner,
                        // name and level columns plus the generic Param1 to Param5 NVARCHAR(4000)
                        // slots. Keeping the lists parallel lets the same code paths read both
                        // families.
                        await CreateFieldSQLAsync(connection, "Applications", "company_ID", "INT");
                        await CreateFieldSQLAsync(connection, "Applications", "name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Applications", "Bdds", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Applications", "Level", "INT");
                        await CreateFieldSQLAsync(connection, "Applications", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Applications", "Param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Applications", "Param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Applications", "Param4", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Applications", "Param5", "NVARCHAR(4000)");

                        // Columns appended to the end of a group are added to existing databases
                        // on the next versioned run. An existing column is never altered, so a
                        // type change here has no effect on databases that already have the
                        // column.
                        await CreateFieldSQLAsync(connection, "Applications", "dirType", "INT");

                        // ApplicationItems
                        await CreateTableSQLAsync(connection, "ApplicationItems", "compteur");
                        await CreateFieldSQLAsync(connection, "ApplicationItems", "dashboard", "INT");
                        await CreateFieldSQLAsync(connection, "ApplicationItems", "type1", "INT");
                        await CreateFieldSQLAsync(connection, "ApplicationItems", "mid", "INT");
                        await CreateFieldSQLAsync(connection, "ApplicationItems", "order1", "INT");
                        await CreateFieldSQLAsync(connection, "ApplicationItems", "name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "ApplicationItems", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "ApplicationItems", "Param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "ApplicationItems", "Param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "ApplicationItems", "Param4", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "ApplicationItems", "Param5", "NVARCHAR(4000)");

                        // MMessages
                        await CreateTableSQLAsync(connection, "MMessages", "compteur");
                        // The field calls for a table run one by one. A failure on one column is
                        // logged and stored in _error, and the following columns are still
                        // attempted.
                        await CreateFieldSQLAsync(connection, "MMessages", "company_ID", "INT");
                        await CreateFieldSQLAsync(connection, "MMessages", "name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "MMessages", "Bdds", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "MMessages", "Level", "INT");
                        await CreateFieldSQLAsync(connection, "MMessages", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MMessages", "Param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MMessages", "Param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MMessages", "Param4", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MMessages", "Param5", "NVARCHAR(4000)");

                        await CreateFieldSQLAsync(connection, "MMessages", "dirType", "INT");

                        // MMessageItems
                        await CreateTableSQLAsync(connection, "MMessageItems", "compteur");
                        await CreateFieldSQLAsync(connection, "MMessageItems", "dashboard", "INT");
                        await CreateFieldSQLAsync(connection, "MMessageItems", "type1", "INT");
                        await CreateFieldSQLAsync(connection, "MMessageItems", "mid", "INT");
                        await CreateFieldSQLAsync(connection, "MMessageItems", "order1", "INT");
                        await CreateFieldSQLAsync(connection, "MMessageItems", "name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "MMessageItems", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MMessageItems", "Param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MMessageItems", "Param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MMessageItems", "Param4", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MMessageItems", "Param5", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MMessageItems", "dt", "DATETIME");

                        // Languages
                        await CreateTableSQLAsync(connection, "Languages", "compteur");
                        await CreateFieldSQLAsync(connection, "Languages", "name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Languages", "extension", "NVARCHAR(255)");
                        // "Default" is a reserved word in T-SQL. It is usable as a column name
                        // only through the bracket quoting applied by CreateFieldSQLAsync.
                        await CreateFieldSQLAsync(connection, "Languages", "Default", "INT");
                        await CreateFieldSQLAsync(connection, "Languages", "filename", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Languages", "order1", "INT");

                        // users
                        await CreateFieldSQLAsync(connection, "users", "flag", "INT");
                        // users is not created here. If that table is absent, each of these calls
                        // logs a failed lookup followed by a failed ALTER, and the run continues.
                        await CreateFieldSQLAsync(connection, "users", "startingLevelTemplates1", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "users", "Admin", "INT");
                        await CreateFieldSQLAsync(connection, "users", "referencedUser", "INT");
                        await CreateFieldSQLAsync(connection, "users", "startingLevelDatabase", "INT");
                        await CreateFieldSQLAsync(connection, "users", "startingLevelTemplates1b", "INT");
                        await CreateFieldSQLAsync(connection, "users", "dashboardNum", "INT");
                        await CreateFieldSQLAsync(connection, "users", "startingLevelDashboard", "INT");
                        await CreateFieldSQLAsync(connection, "users", "startingLevelMessage", "INT");
                        await CreateFieldSQLAsync(connection, "users", "param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "users", "param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "users", "param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "users", "param4", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "users", "param5", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "users", "headLevelDesigns", "INT");
                        await CreateFieldSQLAsync(connection, "users", "headLevelVideos", "INT");
                        await CreateFieldSQLAsync(connection, "users", "headLevelTemplates", "INT");
                        await CreateFieldSQLAsync(connection, "users", "headLevelDatabase", "INT");
                        await CreateFieldSQLAsync(connection, "users", "headLevelTemplates1b", "INT");
                        await CreateFieldSQLAsync(connection, "users", "headLevel", "INT");
                        await CreateFieldSQLAsync(connection, "users", "bookingConfigurationNum", "INT");
                        await CreateFieldSQLAsync(connection, "users", "startingLevelCommands", "INT");
                        await CreateFieldSQLAsync(connection, "users", "startingLevelMD", "INT");
                        await CreateFieldSQLAsync(connection, "users", "param6", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "users", "param7", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "users", "param8", "NVARCHAR(4000)");
                        // These users columns are added without defaults, so existing rows get
                        // NULL in each new column. Code reading them must allow for that.
                        await CreateFieldSQLAsync(connection, "users", "userType", "INT");
                        await CreateFieldSQLAsync(connection, "users", "var1", "INT");
                        await CreateFieldSQLAsync(connection, "users", "var2", "INT");
                        await CreateFieldSQLAsync(connection, "users", "NameForSearch", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "users", "fullName", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "users", "AIApiKey", "NVARCHAR(255)");

                        // scheduledJobs
                        await CreateTableSQLAsync(connection, "scheduledJobs", "compteur");
                        await CreateFieldSQLAsync(connection, "scheduledJobs", "company_ID", "INT");
                        await CreateFieldSQLAsync(connection, "scheduledJobs", "level", "INT");
                        await CreateFieldSQLAsync(connection, "scheduledJobs", "name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "scheduledJobs", "type", "INT");
                        await CreateFieldSQLAsync(connection, "scheduledJobs", "recurType", "INT");
                        await CreateFieldSQLAsync(connection, "scheduledJobs", "recurInterval", "INT");
                        await CreateFieldSQLAsync(connection, "scheduledJobs", "beginDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "scheduledJobs", "endDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "scheduledJobs", "jobDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "scheduledJobs", "lastExecuted", "DATETIME");
                        await CreateFieldSQLAsync(connection, "scheduledJobs", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "scheduledJobs", "Param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "scheduledJobs", "Param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "scheduledJobs", "Param4", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "scheduledJobs", "Param5", "NVARCHAR(4000)");

                        // MediaItems
                        await CreateFieldSQLAsync(connection, "MediaItems", "encoded", "INT");
                        // MediaItems columns typed "text" use the legacy large-text type, which
                        // SQL Server cannot compare or sort directly. Queries that filter on
                        // Param6 or canvaId need to convert them first.
                        await CreateFieldSQLAsync(connection, "MediaItems", "masterLevel", "INT");
                        await CreateFieldSQLAsync(connection, "MediaItems", "Param6", "text");
                        await CreateFieldSQLAsync(connection, "MediaItems", "canvaId", "text");
                        await CreateFieldSQLAsync(connection, "MediaItems", "createdBy", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "MediaItems", "lastModifiedBy", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "MediaItems", "nameForSearch", "NVARCHAR(255)");

                        // jobs
                        await CreateFieldSQLAsync(connection, "jobs", "user", "NVARCHAR(255)");

                        // Licences
                        await CreateTableSQLAsync(connection, "Licences", "compteur");
                        // Licences is created with its compteur key first, then the columns are
                        // added. The order within a group only changes column order in the table.
                        await CreateFieldSQLAsync(connection, "Licences", "Level", "INT");
                        await CreateFieldSQLAsync(connection, "Licences", "name", "NVARCHAR(255)");      
                        await CreateFieldSQLAsync(connection, "Licences", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Licences", "Param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Licences", "Param3", "NVARCHAR(4000)");

                        // ScheduleLevels
                        await CreateFieldSQLAsync(connection, "ScheduleLevels", "ParamSL1", "NVARCHAR(4000)");
                        // ScheduleLevels.masterLevel is the column that GetFullScheduleLevelName
                        // and GetScheduleLevelIdFromPath filter on when a user head level is
                        // given. Those procedures can be created before this column exists, but
                        // they need it at run time.
                        await CreateFieldSQLAsync(connection, "ScheduleLevels", "masterLevel", "INT");
                        await CreateFieldSQLAsync(connection, "ScheduleLevels", "FlagsWA", "INT");

                        // bookingElt
                        await CreateTableSQLAsync(connection, "bookingElt", "compteur");
                        // bookingElt is referenced by Site through the Site.bookingElt INT column
                        // added below. No foreign key is declared between the two tables, so
                        // deleting a bookingElt row leaves Site rows pointing at nothing.
                        await CreateFieldSQLAsync(connection, "bookingElt", "company_ID", "INT");
                        await CreateFieldSQLAsync(connection, "bookingElt", "filename", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "bookingElt", "mode", "INT");
                        await CreateFieldSQLAsync(connection, "bookingElt", "mode1", "INT");
                        await CreateFieldSQLAsync(connection, "bookingElt", "Description", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "bookingElt", "nbreJours", "INT");
                        await CreateFieldSQLAsync(connection, "bookingElt", "nbreJours1", "INT");
                        await CreateFieldSQLAsync(connection, "bookingElt", "url", "NVARCHAR(255)");
                        // "user" is a reserved word. It is accepted here only thanks to the
                        // quoting in CreateFieldSQLAsync, and any hand-written query on this
                        // column must bracket it too.
                        await CreateFieldSQLAsync(connection, "bookingElt", "user", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "bookingElt", "password", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "bookingElt", "logoID", "INT");
                        await CreateFieldSQLAsync(connection, "bookingElt", "logo", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "bookingElt", "calendarNum", "INT");
                        await CreateFieldSQLAsync(connection, "bookingElt", "TVTKeyID", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "bookingElt", "TVTKeyRoomListG", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "bookingElt", "Flags1", "INT");
                        await CreateFieldSQLAsync(connection, "bookingElt", "Flags2", "INT");
                        await CreateFieldSQLAsync(connection, "bookingElt", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "bookingElt", "Param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "bookingElt", "Param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "bookingElt", "Param4", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "bookingElt", "Param5", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "bookingElt", "Param6", "text");

                        // Site
                        await CreateTableSQLAsync(connection, "Site", "compteur");
                        // Site, IPX800, Room, capteurs and Floors link to each other only through
                        // plain INT columns such as site, batimentId, roomID and idBat. No foreign
                        // keys are declared for them in this method.
                        await CreateFieldSQLAsync(connection, "Site", "bookingElt", "INT");
                        await CreateFieldSQLAsync(connection, "Site", "name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Site", "Description", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Site", "Flags1", "INT");
                        await CreateFieldSQLAsync(connection, "Site", "Flags2", "INT");
                        await CreateFieldSQLAsync(connection, "Site", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Site", "Param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Site", "Param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Site", "Param4", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Site", "Param5", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Site", "capteurLastModified", "DATETIME");
                        await CreateFieldSQLAsync(connection, "Site", "ubeeState", "INT");
                        await CreateFieldSQLAsync(connection, "Site", "ubeeStateLastModified", "DATETIME");
                        await CreateFieldSQLAsync(connection, "Site", "lastModifiedEvent", "DATETIME");

                        // IPX800
                        await CreateTableSQLAsync(connection, "IPX800", "compteur");
                        // The column list is kept exactly as named here, including spellings such
                        // as intput1 and intput2. Code that reads these columns must use the same
                        // names.
                        await CreateFieldSQLAsync(connection, "IPX800", "batimentId", "INT");
                        await CreateFieldSQLAsync(connection, "IPX800", "name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "IPX800", "Description", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "IPX800", "Flags1", "INT");
                        await CreateFieldSQLAsync(connection, "IPX800", "Flags2", "INT");
                        await CreateFieldSQLAsync(connection, "IPX800", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "IPX800", "Param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "IPX800", "Param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "IPX800", "Param4", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "IPX800", "Param5", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "IPX800", "state", "INT");
                        await CreateFieldSQLAsync(connection, "IPX800", "stateLastModified", "DATETIME");
                        await CreateFieldSQLAsync(connection, "IPX800", "output1", "INT");
                        await CreateFieldSQLAsync(connection, "IPX800", "output2", "INT");
                        await CreateFieldSQLAsync(connection, "IPX800", "intput1", "INT");
                        await CreateFieldSQLAsync(connection, "IPX800", "intput2", "INT");
                        await CreateFieldSQLAsync(connection, "IPX800", "valslastModified", "DATETIME");

                        // Room
                        await CreateTableSQLAsync(connection, "Room", "compteur");
                        // Room has a large column list that mixes booking, display and sensor
                        // state. Existing Room tables gain only the columns that are missing.
                        await CreateFieldSQLAsync(connection, "Room", "site", "INT");
                        await CreateFieldSQLAsync(connection, "Room", "name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Room", "Description", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Room", "calendarName", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Room", "calendarID", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Room", "user", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Room", "password", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Room", "type", "INT");
                        await CreateFieldSQLAsync(connection, "Room", "capacity", "INT");          
                        await CreateFieldSQLAsync(connection, "Room", "Flags1", "INT");
                        await CreateFieldSQLAsync(connection, "Room", "Flags2", "INT");
                        await CreateFieldSQLAsync(connection, "Room", "logoID", "INT");
                        await CreateFieldSQLAsync(connection, "Room", "logo", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Room", "mid", "INT");
                        // "order" is a reserved word. It works as a column name only through
                        // bracket quoting, both here and in queries that read it.
                        await CreateFieldSQLAsync(connection, "Room", "order", "INT");
                        await CreateFieldSQLAsync(connection, "Room", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Room", "Param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Room", "Param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Room", "Param4", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Room", "Param5", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Room", "lastStat", "DATETIME");
                        await CreateFieldSQLAsync(connection, "Room", "lastError", "DATETIME");
                        await CreateFieldSQLAsync(connection, "Room", "signageName", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Room", "Param6", "text");
                        await CreateFieldSQLAsync(connection, "Room", "occupied", "INT");
                        await CreateFieldSQLAsync(connection, "Room", "lastModifiedEvent", "DATETIME");
                        await CreateFieldSQLAsync(connection, "Room", "clign", "INT");
                        await CreateFieldSQLAsync(connection, "Room", "clign1", "INT");

                        // roomStats
                        await CreateTableSQLAsync(connection, "roomStats", "compteur");
                        // roomStats records use plain INT links (roomID, authorId, batId, solId)
                        // and DATETIME columns, all nullable because no NOT NULL clause is passed.
                        await CreateFieldSQLAsync(connection, "roomStats", "roomID", "INT");
                        await CreateFieldSQLAsync(connection, "roomStats", "startDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "roomStats", "endDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "roomStats", "hdeb", "INT");
                        await CreateFieldSQLAsync(connection, "roomStats", "hfin", "INT");
                        await CreateFieldSQLAsync(connection, "roomStats", "jour", "INT");
                        await CreateFieldSQLAsync(connection, "roomStats", "jourM", "INT");
                        await CreateFieldSQLAsync(connection, "roomStats", "title", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "roomStats", "author", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "roomStats", "authorId", "INT");
                        await CreateFieldSQLAsync(connection, "roomStats", "batId", "INT");
                        await CreateFieldSQLAsync(connection, "roomStats", "solId", "INT");
                        await CreateFieldSQLAsync(connection, "roomStats", "evId", "NVARCHAR(4000)");

                        // capteurs
                        await CreateTableSQLAsync(connection, "capteurs", "compteur");
                        // capteurs rows link to rooms and to IPX800 boards only through the
                        // roomID, ipx800ID and ipx800Port integer columns. No constraint ties them
                        // to those tables.
                        await CreateFieldSQLAsync(connection, "capteurs", "IEEE", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "capteurs", "name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "capteurs", "batID", "INT");
                        await CreateFieldSQLAsync(connection, "capteurs", "roomID", "INT");
                        await CreateFieldSQLAsync(connection, "capteurs", "bat", "INT");
                        await CreateFieldSQLAsync(connection, "capteurs", "batDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "capteurs", "occupancy", "INT");
                        await CreateFieldSQLAsync(connection, "capteurs", "occupancyDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "capteurs", "lastMessage", "DATETIME");
                        await CreateFieldSQLAsync(connection, "capteurs", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "capteurs", "Param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "capteurs", "Param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "capteurs", "Param4", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "capteurs", "Param5", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "capteurs", "flags", "INT");
                        await CreateFieldSQLAsync(connection, "capteurs", "ctype", "INT");
                        await CreateFieldSQLAsync(connection, "capteurs", "ipx800ID", "INT");
                        await CreateFieldSQLAsync(connection, "capteurs", "ipx800Port", "INT");

                        // Floors
                        await CreateTableSQLAsync(connection, "Floors", "compteur");
                        // Floors stores up to three plan references (planID, planID2, planID3)
                        // along with their names. Each is a nullable column added independently.
                        await CreateFieldSQLAsync(connection, "Floors", "idBat", "INT");
                        await CreateFieldSQLAsync(connection, "Floors", "name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Floors", "description", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Floors", "order", "INT");
                        await CreateFieldSQLAsync(connection, "Floors", "planID", "INT");
                        await CreateFieldSQLAsync(connection, "Floors", "planName", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "Floors", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Floors", "Param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Floors", "Param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Floors", "Param4", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Floors", "Param5", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "Floors", "planName2", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "Floors", "planID2", "INT");
                        await CreateFieldSQLAsync(connection, "Floors", "planMask", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "Floors", "planID3", "INT");
                        await CreateFieldSQLAsync(connection, "Floors", "lastModified", "DATETIME");

                        // CCFUniteNotables
                        await CreateTableSQLAsync(connection, "CCFUniteNotables", "compteur");
                        // The four CCFUniteNotables tables are built with the same columns, and
                        // the third and fourth add myorder. They are separate tables rather than
                        // one table with a discriminator.
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables", "Name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables", "dt", "DATETIME");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables", "unite", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables", "Objet", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables", "Color", "INT");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables", "styleText", "INT");
                        // Each numbered variant needs its own CreateTableSQLAsync call before its
                        // fields. Adding a fifth variant means copying the whole block.
                        await CreateTableSQLAsync(connection, "CCFUniteNotables2", "compteur");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables2", "Name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables2", "dt", "DATETIME");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables2", "unite", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables2", "Objet", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables2", "Color", "INT");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables2", "styleText", "INT");
                        await CreateTableSQLAsync(connection, "CCFUniteNotables3", "compteur");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables3", "Name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables3", "dt", "DATETIME");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables3", "unite", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables3", "Objet", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables3", "Color", "INT");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables3", "styleText", "INT");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables3", "myorder", "INT");
                        await CreateTableSQLAsync(connection, "CCFUniteNotables4", "compteur");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables4", "Name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables4", "dt", "DATETIME");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables4", "unite", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables4", "Objet", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables4", "Color", "INT");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables4", "styleText", "INT");
                        await CreateFieldSQLAsync(connection, "CCFUniteNotables4", "myorder", "INT");


                        // CCF
                        await CreateTableSQLAsync(connection, "CCF", "compteur");
                        // CCF gets only a key and a dt column from this method. Any other columns
                        // must come from elsewhere.
                        await CreateFieldSQLAsync(connection, "CCF", "dt", "DATETIME");

                        // GCMSites
                        await CreateTableSQLAsync(connection, "GCMSites", "compteur");
                        // GCMSites keeps its schedule-like data (fermetures, jour, horaire) as
                        // free text columns. No structure is enforced by the schema.
                        await CreateFieldSQLAsync(connection, "GCMSites", "Name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "GCMSites", "Centre", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "GCMSites", "Designation", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "GCMSites", "Centre1", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "GCMSites", "fermetures", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "GCMSites", "jour", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "GCMSites", "specialite", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "GCMSites", "horaire", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "GCMSites", "telephone", "NVARCHAR(255)");

                        // GCMSiteUsers
                        await CreateTableSQLAsync(connection, "GCMSiteUsers", "compteur");
                        // GCMSiteUsers is a link table holding two plain INT columns. No unique
                        // index is declared, so the same site and user pair can be stored twice.
                        await CreateFieldSQLAsync(connection, "GCMSiteUsers", "idSite", "INT");
                        await CreateFieldSQLAsync(connection, "GCMSiteUsers", "idUser", "INT");

                        // ressourcesTVT
                        await CreateTableSQLAsync(connection, "ressourcesTVT", "compteur");
                        // ressourcesTVT uses ownerId together with ownerType to point at different
                        // owner kinds. The column pair carries no constraint.
                        await CreateFieldSQLAsync(connection, "ressourcesTVT", "ownerId", "INT");
                        await CreateFieldSQLAsync(connection, "ressourcesTVT", "ownerType", "INT");
                        await CreateFieldSQLAsync(connection, "ressourcesTVT", "Type", "INT");
                        await CreateFieldSQLAsync(connection, "ressourcesTVT", "Name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "ressourcesTVT", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "ressourcesTVT", "Param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "ressourcesTVT", "Param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "ressourcesTVT", "Param4", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "ressourcesTVT", "Param5", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "ressourcesTVT", "Flags", "INT");

                        // ressourcesMess
                        await CreateTableSQLAsync(connection, "ressourcesMess", "compteur");
                        // ressourcesMess carries separate idRoom, idBat and idBElt columns instead
                        // of one owner pair. Each is a nullable INT.
                        await CreateFieldSQLAsync(connection, "ressourcesMess", "idRoom", "INT");
                        await CreateFieldSQLAsync(connection, "ressourcesMess", "idBat", "INT");
                        await CreateFieldSQLAsync(connection, "ressourcesMess", "idBElt", "INT");
                        await CreateFieldSQLAsync(connection, "ressourcesMess", "categorie", "INT");
                        await CreateFieldSQLAsync(connection, "ressourcesMess", "Type", "INT");
                        await CreateFieldSQLAsync(connection, "ressourcesMess", "Name", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "ressourcesMess", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "ressourcesMess", "Param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "ressourcesMess", "Param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "ressourcesMess", "Param4", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "ressourcesMess", "Param5", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "ressourcesMess", "dt", "DATETIME");

                        // logs
                        await CreateTableSQLAsync(connection, "logs", "compteur");
                        // Two Param columns use NVARCHAR(512), shorter than the 4000 used
                        // elsewhere. Longer values inserted later are rejected by SQL Server with
                        // a truncation error.
                        await CreateFieldSQLAsync(connection, "logs", "type", "INT");
                        await CreateFieldSQLAsync(connection, "logs", "idElt", "INT");
                        await CreateFieldSQLAsync(connection, "logs", "idUser", "INT");
                        await CreateFieldSQLAsync(connection, "logs", "dt", "DATETIME");
                        await CreateFieldSQLAsync(connection, "logs", "Param1", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "logs", "Param2", "NVARCHAR(512)");

                        // These three tables are only extended with columns here, never created.
                        // Their existence is a precondition for these steps to do anything.
                        await CreateFieldSQLAsync(connection, "ScheduleGroups", "lastModified", "DATETIME");
                        await CreateFieldSQLAsync(connection, "Schedules", "lastModifiedDate", "DATETIME");

                        // FlagsWA is also added to ScheduleLevels above. Both columns are plain
                        // nullable INTs.
                        await CreateFieldSQLAsync(connection, "ScheduleElementItems", "FlagsWA", "INT");

                        // databaseValidation
                        await CreateTableSQLAsync(connection, "databaseValidation", "compteur");
                        // databaseValidation links records through databaseId, databaseLevelId and
                        // recordId as plain integers.
                        await CreateFieldSQLAsync(connection, "databaseValidation", "databaseId", "INT");
                        await CreateFieldSQLAsync(connection, "databaseValidation", "databaseLevelId", "INT");
                        await CreateFieldSQLAsync(connection, "databaseValidation", "type", "INT");
                        await CreateFieldSQLAsync(connection, "databaseValidation", "databaseName", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "databaseValidation", "dt", "DATETIME");
                        await CreateFieldSQLAsync(connection, "databaseValidation", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "databaseValidation", "Param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "databaseValidation", "recordId", "INT");

                        // masterDBKeywords
                        await CreateTableSQLAsync(connection, "masterDBKeywords", "compteur");
                        // masterDBKeywords stores one keyword per row for a databaseID. No index
                        // is created on either column.
                        await CreateFieldSQLAsync(connection, "masterDBKeywords", "databaseID", "INT");
                        await CreateFieldSQLAsync(connection, "masterDBKeywords", "dbKeyword", "NVARCHAR(255)");

                        // EmergencyTimes
                        await CreateTableSQLAsync(connection, "EmergencyTimes", "compteur");
                        // EmergencyTimes holds a dtStart and dtEnd pair per database record, with
                        // four free parameter columns.
                        await CreateFieldSQLAsync(connection, "EmergencyTimes", "databaseID", "INT");
                        await CreateFieldSQLAsync(connection, "EmergencyTimes", "recordID", "INT");
                        await CreateFieldSQLAsync(connection, "EmergencyTimes", "dtStart", "DATETIME");
                        await CreateFieldSQLAsync(connection, "EmergencyTimes", "dtEnd", "DATETIME");
                        await CreateFieldSQLAsync(connection, "EmergencyTimes", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "EmergencyTimes", "Param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "EmergencyTimes", "Param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "EmergencyTimes", "Param4", "NVARCHAR(4000)");

                        // Computers
                        await CreateTableSQLAsync(connection, "Computers", "compteur");
                        // Computers adds its columns in bulk, and Param1 to Param5 use the "text"
                        // type here, unlike the NVARCHAR(4000) used by most other tables.
                        await CreateFieldSQLAsync(connection, "Computers", "company_ID", "INT");
                        await CreateFieldSQLAsync(connection, "Computers", "PCName", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Computers", "type", "INT");
                        await CreateFieldSQLAsync(connection, "Computers", "machineCode", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Computers", "MAC", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Computers", "Level", "INT");
                        // "text" columns in this table cannot be used in equality comparisons
                        // without conversion. Changing the declared type here will not convert
                        // columns that already exist.
                        await CreateFieldSQLAsync(connection, "Computers", "Param1", "text");
                        await CreateFieldSQLAsync(connection, "Computers", "Param2", "text");
                        await CreateFieldSQLAsync(connection, "Computers", "Param3", "text");
                        await CreateFieldSQLAsync(connection, "Computers", "Param4", "text");
                        await CreateFieldSQLAsync(connection, "Computers", "Param5", "text");
                        await CreateFieldSQLAsync(connection, "Computers", "lastModified", "DATETIME");
                        await CreateFieldSQLAsync(connection, "Computers", "compteurEVW", "INT");
                        await CreateFieldSQLAsync(connection, "Computers", "dateCommande", "DATETIME");
                        await CreateFieldSQLAsync(connection, "Computers", "dateFinGarantie", "DATETIME");
                        await CreateFieldSQLAsync(connection, "Computers", "numeroSerie", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Computers", "numeroCommande", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Computers", "site", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Computers", "state", "INT");

                        // ComputersStates
                        await CreateTableSQLAsync(connection, "ComputersStates", "compteur");
                        // ComputersStates, logsStats and ComputersProblems reference Computers
                        // rows through compteurC and compteurEVW style integers. There are no
                        // declared keys between them.
                        await CreateFieldSQLAsync(connection, "ComputersStates", "compteurC", "INT");
                        await CreateFieldSQLAsync(connection, "ComputersStates", "compteurEVW", "INT");
                        await CreateFieldSQLAsync(connection, "ComputersStates", "state", "INT");
                        await CreateFieldSQLAsync(connection, "ComputersStates", "stateDate", "DATETIME");

                        // logsStats
                        await CreateTableSQLAsync(connection, "logsStats", "compteur");
                        // logsStats has four generic integer counters plus two NVARCHAR(512)
                        // parameters per user and date.
                        await CreateFieldSQLAsync(connection, "logsStats", "idUser", "INT");
                        await CreateFieldSQLAsync(connection, "logsStats", "dt", "DATETIME");
                        await CreateFieldSQLAsync(connection, "logsStats", "compteur1", "INT");
                        await CreateFieldSQLAsync(connection, "logsStats", "compteur2", "INT");
                        await CreateFieldSQLAsync(connection, "logsStats", "compteur3", "INT");
                        await CreateFieldSQLAsync(connection, "logsStats", "compteur4", "INT");
                        await CreateFieldSQLAsync(connection, "logsStats", "Param1", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "logsStats", "Param2", "NVARCHAR(512)");

                        // ComputersProblems
                        await CreateTableSQLAsync(connection, "ComputersProblems", "compteur");
                        // ComputersProblems stores mails as NVARCHAR(512), so a list of addresses
                        // longer than 512 characters is rejected on insert or update.
                        await CreateFieldSQLAsync(connection, "ComputersProblems", "compteurEVW", "INT");
                        await CreateFieldSQLAsync(connection, "ComputersProblems", "dt", "DATETIME");
                        await CreateFieldSQLAsync(connection, "ComputersProblems", "type", "INT");
                        await CreateFieldSQLAsync(connection, "ComputersProblems", "state", "INT");
                        await CreateFieldSQLAsync(connection, "ComputersProblems", "stateDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "ComputersProblems", "infos", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "ComputersProblems", "mails", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "ComputersProblems", "Param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "ComputersProblems", "Param2", "NVARCHAR(4000)");

                        // mapBoxItem and mapBoxMTItem (MapBoxRepository), MediasInfo (MediaInfoRepository)
                        await CreateTableSQLAsync(connection, "mapBoxItem", "counter");
                        // These two tables take "counter" as their key column instead of
                        // "compteur". Queries against them must use that name.
                        await CreateFieldSQLAsync(connection, "mapBoxItem", "type", "INT");
                        await CreateFieldSQLAsync(connection, "mapBoxItem", "param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "mapBoxItem", "param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "mapBoxItem", "asked", "DATETIME");
                        await CreateFieldSQLAsync(connection, "mapBoxItem", "last", "DATETIME");
                        // mapBoxMTItem receives only its key and the asked and last timestamps. It
                        // is kept as a separate table from mapBoxItem.
                        await CreateTableSQLAsync(connection, "mapBoxMTItem", "counter");
                        await CreateFieldSQLAsync(connection, "mapBoxMTItem", "asked", "DATETIME");
                        await CreateFieldSQLAsync(connection, "mapBoxMTItem", "last", "DATETIME");
                        // MediasInfo goes back to the "compteur" key. startD and endD bound a
                        // validity period, and maxCount is a plain INT.
                        await CreateTableSQLAsync(connection, "MediasInfo", "compteur");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "idTVT", "INT");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "Title", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "filename", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "startD", "DATETIME");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "endD", "DATETIME");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "maxCount", "INT");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "param4", "NVARCHAR(4000)");

                        // MediasDatabases
                        await CreateTableSQLAsync(connection, "MediasDatabases", "compteur");
                        // MediasDatabases and MediasDatabases2 are created with identical columns
                        // (mediaId, dataBaseId, recordId). Neither has an index beyond the primary
                        // key.
                        await CreateFieldSQLAsync(connection, "MediasDatabases", "mediaId", "INT");
                        await CreateFieldSQLAsync(connection, "MediasDatabases", "dataBaseId", "INT");
                        await CreateFieldSQLAsync(connection, "MediasDatabases", "recordId", "INT");

                        // The second table repeats the exact layout of the first. A column change
                        // meant for both has to be made in both lists.
                        await CreateTableSQLAsync(connection, "MediasDatabases2", "compteur");
                        await CreateFieldSQLAsync(connection, "MediasDatabases2", "mediaId", "INT");
                        await CreateFieldSQLAsync(connection, "MediasDatabases2", "dataBaseId", "INT");
                        await CreateFieldSQLAsync(connection, "MediasDatabases2", "recordId", "INT");

                        // uniqueIDs
                        await CreateTableSQLAsync(connection, "uniqueIDs", "compteur");
                        // uniqueIDs pairs a uniqueId with a userId. Uniqueness is not enforced by
                        // any index created here.
                        await CreateFieldSQLAsync(connection, "uniqueIDs", "uniqueId", "INT");
                        await CreateFieldSQLAsync(connection, "uniqueIDs", "userId", "INT");

                        // RoomEvents
                        await CreateTableSQLAsync(connection, "RoomEvents", "compteur");
                        // RoomEvents stores eventId as NVARCHAR(4000), since it holds an external
                        // textual identifier. Its long payload columns use the legacy "text" type.
                        await CreateFieldSQLAsync(connection, "RoomEvents", "roomId", "INT");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "eventId", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "status", "INT");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "author", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "authorId", "INT");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "StartDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "EndDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "CreatedDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "lastModifiedDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "lastModifiedBy", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "lastModifiedId", "INT");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "Param1", "text");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "Param2", "text");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "Param3", "text");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "Param4", "text");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "Param5", "text");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "bookingId", "INT");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "siteId", "INT");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "siteName", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomEvents", "roomName", "NVARCHAR(512)");

                        // RoomBraraLinEvents
                        await CreateTableSQLAsync(connection, "RoomBraraLinEvents", "compteur");
                        // RoomBraraLinEvents extends the RoomEvents layout with organiser,
                        // recurrence, attendance and visibility columns. Recurrence is stored as
                        // text in recurrence and exception, with recurringEventId as an INT link.
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "roomId", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "eventId", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "status", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "author", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "authorMail", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "authorId", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "StartDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "EndDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "CreatedDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "lastModifiedDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "lastModifiedBy", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "lastModifiedId", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "Param1", "text");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "Param2", "text");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "Param3", "text");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "Param4", "text");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "Param5", "text");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "title", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "description", "text");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "participants", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "attachment1", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "attachment2", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "attachment3", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "colorID", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "categories", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "location", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "alterName", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "recurrenceType", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "recurrence", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "exception", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "recurringEventId", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "placeN", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "placeT", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "linked", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "synchro", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "confCode", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "confirmed", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "batId", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "solId", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "doNotShow", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEvents", "anonymous", "INT");

                        // RoomBraraLinEventsRecur
                        await CreateTableSQLAsync(connection, "RoomBraraLinEventsRecur", "compteur");
                        // RoomBraraLinEventsRecur stores each occurrence as its own row with
                        // StartDate and EndDate. Its eventId is an INT here, while it is NVARCHAR
                        // in the event tables above.
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEventsRecur", "solId", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEventsRecur", "batId", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEventsRecur", "roomId", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEventsRecur", "eventId", "INT");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEventsRecur", "StartDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "RoomBraraLinEventsRecur", "EndDate", "DATETIME");

                        // Demandes
                        await CreateTableSQLAsync(connection, "Demandes", "compteur");
                        // Demandes.TicketID is a plain INT. The TicketID row seeded in Sequences
                        // further down starts that counter, and nothing in this method draws
                        // numbers from it.
                        await CreateFieldSQLAsync(connection, "Demandes", "userLevelId", "INT");
                        await CreateFieldSQLAsync(connection, "Demandes", "demandParentId", "INT");
                        await CreateFieldSQLAsync(connection, "Demandes", "Created", "DATETIME");
                        await CreateFieldSQLAsync(connection, "Demandes", "CreatedId", "INT");
                        await CreateFieldSQLAsync(connection, "Demandes", "CreatedName", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "Demandes", "LastUpdated", "DATETIME");
                        await CreateFieldSQLAsync(connection, "Demandes", "LastUpdatedId", "INT");
                        await CreateFieldSQLAsync(connection, "Demandes", "LastUpdatedName", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "Demandes", "Status", "INT");
                        await CreateFieldSQLAsync(connection, "Demandes", "AssigneeId", "INT");
                        await CreateFieldSQLAsync(connection, "Demandes", "AssigneeName", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "Demandes", "Priority", "INT");
                        await CreateFieldSQLAsync(connection, "Demandes", "AuthorId", "INT");
                        await CreateFieldSQLAsync(connection, "Demandes", "AuthorName", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "Demandes", "Title", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "Demandes", "ContentForFrontEnd", "text");
                        await CreateFieldSQLAsync(connection, "Demandes", "Extra", "text");
                        await CreateFieldSQLAsync(connection, "Demandes", "StoreName", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "Demandes", "CategoryId", "INT");
                        await CreateFieldSQLAsync(connection, "Demandes", "CategoryName", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "Demandes", "TicketID", "INT");
                        await CreateFieldSQLAsync(connection, "Demandes", "StartDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "Demandes", "EndDate", "DATETIME");

                        // EveryWhereTechniciens
                        await CreateTableSQLAsync(connection, "EveryWhereTechniciens", "compteur");
                        // EveryWhereTechniciens repeats the Created and LastUpdated audit trio
                        // (date, id, name) used by Demandes.
                        await CreateFieldSQLAsync(connection, "EveryWhereTechniciens", "TechnicienId", "INT");
                        await CreateFieldSQLAsync(connection, "EveryWhereTechniciens", "TechnicienFullName", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "EveryWhereTechniciens", "userLevelId", "INT");
                        await CreateFieldSQLAsync(connection, "EveryWhereTechniciens", "userLevelName", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "EveryWhereTechniciens", "Created", "DATETIME");
                        await CreateFieldSQLAsync(connection, "EveryWhereTechniciens", "CreatedId", "INT");
                        await CreateFieldSQLAsync(connection, "EveryWhereTechniciens", "CreatedName", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "EveryWhereTechniciens", "LastUpdated", "DATETIME");
                        await CreateFieldSQLAsync(connection, "EveryWhereTechniciens", "LastUpdatedId", "INT");
                        await CreateFieldSQLAsync(connection, "EveryWhereTechniciens", "LastUpdatedName", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "EveryWhereTechniciens", "StartDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "EveryWhereTechniciens", "EndDate", "DATETIME");
                        await CreateFieldSQLAsync(connection, "EveryWhereTechniciens", "Extra", "text");

                        // UserSessionCache
                        await CreateTableSQLAsync(connection, "UserSessionCache", "compteur");
                        // These columns are declared NOT NULL without a default. SQL Server
                        // accepts that on an empty table, such as one just created, but rejects it
                        // on a table that already has rows; that failure is logged and the run
                        // continues with the next column.
                        await CreateFieldSQLAsync(connection, "UserSessionCache", "GuidId", "NVARCHAR(50) NOT NULL");
                        await CreateFieldSQLAsync(connection, "UserSessionCache", "UserEmail", "NVARCHAR(255) NOT NULL");
                        await CreateFieldSQLAsync(connection, "UserSessionCache", "UserId", "INT NOT NULL");
                        await CreateFieldSQLAsync(connection, "UserSessionCache", "UserData", "NVARCHAR(MAX) NOT NULL");
                        await CreateFieldSQLAsync(connection, "UserSessionCache", "LastAccess", "DATETIME NOT NULL");
                        await CreateFieldSQLAsync(connection, "UserSessionCache", "ExpiresAt", "DATETIME NOT NULL");

                        // RefreshTokens table for JWT refresh token
                        await CreateTableSQLAsync(connection, "RefreshTokens", "id");
                        // RefreshTokens uses "id" as its key column. The unique index on token and
                        // the other lookup indexes are added at the end of the run, after all
                        // columns exist.
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "token", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "user_id", "INT");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "username", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "issued_at", "DATETIME");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "expires_at", "DATETIME");
                        // BIT columns added here are nullable and have no default, so code reading
                        // is_revoked or is_trustedDevice must treat NULL as a distinct case.
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "is_revoked", "BIT");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "device_info", "NVARCHAR(1000)");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "ip_address", "NVARCHAR(50)");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "jwt_id", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "is_trustedDevice", "BIT");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "logasEmail", "NVARCHAR(255)");

                        // Sequences
                        await CreateTableSQLAsync(connection, "Sequences", "compteur");
                        // SequenceName is kept at NVARCHAR(100), which lets the unique index
                        // created later cover it. The TicketID row is inserted only after that
                        // index exists.
                        await CreateFieldSQLAsync(connection, "Sequences", "SequenceName", "NVARCHAR(100)");
                        await CreateFieldSQLAsync(connection, "Sequences", "CurrentValue", "INT");
                        await CreateFieldSQLAsync(connection, "Sequences", "Description", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Sequences", "Created", "DATETIME");
                        await CreateFieldSQLAsync(connection, "Sequences", "LastUpdated", "DATETIME");

                        // Parent table for RecordSet metadata
                        await CreateTableSQLAsync(connection, "RecordSetCache", "Id");
                        // RecordSetCache is the parent of RecordSetMedia. Its key is named "Id",
                        // which the foreign key created below references.
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "SourceUrl", "NVARCHAR(2000)");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "UrlHash", "VARCHAR(64)");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "CachePath", "NVARCHAR(500)");
                        // DATETIME2 columns here pair with GETUTCDATE() defaults added below.
                        // Values written by SQL Server therefore come from the server clock in
                        // UTC.
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "LastFetch", "DATETIME2");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "LastAccess", "DATETIME2");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "RefCount", "INT");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "ExpiresAt", "DATETIME2");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "SourceType", "VARCHAR(50)");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "UpdateFrequency", "INT");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "Title", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "IsPrivate", "BIT");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "MediaRootId", "INT");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "MediaRootPath", "NVARCHAR(500)");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "CreatorUserId", "INT");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "IsActive", "BIT");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "LastDeviceAccess", "DATETIME2");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "DeactivatedDate", "DATETIME2");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "DeactivationReason", "VARCHAR(50)");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "ScheduledDeletionDate", "DATETIME2");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "IsFeatured", "BIT");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "FeaturedOrder", "INT");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "FeaturedDate", "DATETIME2");
                        await CreateFieldSQLAsync(connection, "RecordSetCache", "FeaturedByUserId", "INT");

                        // Child table for media files
                        await CreateTableSQLAsync(connection, "RecordSetMedia", "Id");
                        // RecordSetId must exist before the index on it and the foreign key to
                        // RecordSetCache(Id) are created. Both come after this block.
                        await CreateFieldSQLAsync(connection, "RecordSetMedia", "RecordSetId", "INT");
                        await CreateFieldSQLAsync(connection, "RecordSetMedia", "OriginalUrl", "NVARCHAR(2000)");
                        await CreateFieldSQLAsync(connection, "RecordSetMedia", "LocalFileName", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "RecordSetMedia", "MediaHash", "VARCHAR(64)");
                        // FileSize is BIGINT so sizes above the INT limit of 2147483647 bytes fit.
                        await CreateFieldSQLAsync(connection, "RecordSetMedia", "FileSize", "BIGINT");
                        await CreateFieldSQLAsync(connection, "RecordSetMedia", "MimeType", "VARCHAR(100)");
                        await CreateFieldSQLAsync(connection, "RecordSetMedia", "MediaUrl", "NVARCHAR(2000)");
                        await CreateFieldSQLAsync(connection, "RecordSetMedia", "MediaType", "VARCHAR(100)");
                        await CreateFieldSQLAsync(connection, "RecordSetMedia", "DownloadDate", "DATETIME2");
                        await CreateFieldSQLAsync(connection, "RecordSetMedia", "ChecksumMD5", "VARCHAR(32)");

                        // Add default constraints for new fields
                        await AddDefaultConstraintSQLAsync(connection, "RecordSetCache", "RefCount", "0");
                        // Defaults are added after the columns exist, because
                        // AddDefaultConstraintSQLAsync needs the column to look it up. A column
                        // that already has a default of any name keeps it.
                        await AddDefaultConstraintSQLAsync(connection, "RecordSetCache", "LastFetch", "GETUTCDATE()");
                        await AddDefaultConstraintSQLAsync(connection, "RecordSetCache", "LastAccess", "GETUTCDATE()");
                        await AddDefaultConstraintSQLAsync(connection, "RecordSetCache", "IsPrivate", "0");
                        await AddDefaultConstraintSQLAsync(connection, "RecordSetCache", "IsActive", "1");
                        await AddDefaultConstraintSQLAsync(connection, "RecordSetCache", "IsFeatured", "0");
                        // Only rows inserted after this call receive the GETUTCDATE() default.
                        // Existing rows keep NULL in DownloadDate.
                        await AddDefaultConstraintSQLAsync(connection, "RecordSetMedia", "DownloadDate", "GETUTCDATE()");

                        // Add indexes for RecordSetCache and RecordSetMedia tables
                        await CreateIndexSQLAsync(connection, "RecordSetCache", "IX_RecordSetCache_UrlHash", "UrlHash");
                        // Each index is created only when no index of that name exists on the
                        // table. A failure, such as a missing column, is logged and the next index
                        // is still attempted.
                        await CreateIndexSQLAsync(connection, "RecordSetCache", "IX_RecordSetCache_LastAccess", "LastAccess");
                        await CreateIndexSQLAsync(connection, "RecordSetCache", "IX_RecordSetCache_RefCount", "RefCount");
                        await CreateIndexSQLAsync(connection, "RecordSetCache", "IX_RecordSetCache_MediaRootId", "MediaRootId");
                        await CreateIndexSQLAsync(connection, "RecordSetCache", "IX_RecordSetCache_IsActive", "IsActive");
                        // The RecordSetId index is created before the foreign key below. That
                        // gives lookups from the parent to its children an index on the
                        // referencing column.
                        await CreateIndexSQLAsync(connection, "RecordSetMedia", "IX_RecordSetMedia_RecordSetId", "RecordSetId");
                        await CreateIndexSQLAsync(connection, "RecordSetMedia", "IX_RecordSetMedia_MediaHash", "MediaHash");
                        // The foreign key that follows is added last among the RecordSet steps,
                        // because it needs both tables, the Id key and the RecordSetId column to
                        // be present. Existing child rows must point at existing parents, or SQL
                        // Server rejects the constraint.
                        await CreateIndexSQLAsync(connection, "RecordSetCache", "IX_RecordSetCache_Title", "Title");

                        // Add foreign key constraint for RecordSetMedia
                        await CreateForeignKeySQLAsync(connection, "RecordSetMedia", "RecordSetId", "RecordSetCache", "Id");

                        // Add unique index for Sequences table
                        string indexCreationQuery = @"
    IF NOT EXISTS (
        SELECT * FROM sys.indexes 
        WHERE name='IX_Sequences_SequenceName' AND object_id = OBJECT_ID('Sequences')
    )
    BEGIN
        CREATE UNIQUE INDEX IX_Sequences_SequenceName ON Sequences(SequenceName);
    END";

                        // This command and the one below run synchronously and are not wrapped in
                        // their own try. An error from either goes to the method's single catch
                        // and ends the run, skipping the RefreshTokens indexes.
                        SqlCommand indexCmd = new SqlCommand(indexCreationQuery, connection);
                        // The guarded batch makes the unique index idempotent. It checks by name
                        // and by the Sequences object id, so a rerun does nothing once the index
                        // exists.
                        indexCmd.ExecuteNonQuery();

                        // Initialize TicketID sequence
                        string initSeqQuery = @"
    IF NOT EXISTS (SELECT 1 FROM Sequences WHERE SequenceName = 'TicketID')
    BEGIN
        INSERT INTO Sequences (SequenceName, CurrentValue, Description, Created, LastUpdated) 
        VALUES ('TicketID', 1000, 'Séquence pour les numéros de tickets', GETUTCDATE(), GETUTCDATE());
    END";

                        // The guard inserts the TicketID row only once, with CurrentValue 1000 and
                        // UTC timestamps. An existing row keeps its current value on every later
                        // run.
                        SqlCommand seqCmd = new SqlCommand(initSeqQuery, connection);
                        // Runs after the unique index exists. The index then keeps a second
                        // TicketID row from being added by any other path.
                        seqCmd.ExecuteNonQuery();

                        // Add indexes for performance
                        myquery = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_Token') CREATE UNIQUE INDEX IX_RefreshTokens_Token ON RefreshTokens(token);";
                        // The guard looks up the index name in sys.indexes without a table filter.
                        // An index with this name on any table prevents creation. The unique index
                        // fails if duplicate token values are already stored.
                        using (SqlCommand command = new SqlCommand(myquery, connection)) await command.ExecuteNonQueryAsync();

                        // Speeds up lookups of a user's refresh tokens by user_id. The same
                        // name-only guard applies.
                        myquery = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_UserId') CREATE INDEX IX_RefreshTokens_UserId ON RefreshTokens(user_id);";
                        using (SqlCommand command = new SqlCommand(myquery, connection)) await command.ExecuteNonQueryAsync();

                        // An index on expires_at supports queries that select expired tokens by
                        // date range.
                        myquery = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_ExpiresAt') CREATE INDEX IX_RefreshTokens_ExpiresAt ON RefreshTokens(expires_at);";
                        using (SqlCommand command = new SqlCommand(myquery, connection)) await command.ExecuteNonQueryAsync();

                        // jwt_id is indexed so a token record can be found from the identifier of
                        // the access token it was issued with.
                        myquery = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_JwtId') CREATE INDEX IX_RefreshTokens_JwtId ON RefreshTokens(jwt_id);";
                        using (SqlCommand command = new SqlCommand(myquery, connection)) await command.ExecuteNonQueryAsync();
                    }
                }
            }
            catch (Exception exc)
            {
                // Catches anything not handled by a helper: reading databaseVersion, the cleanup
                // updates, and the raw commands at the end. The message is stored in _error, so
                // the parameterless caller returns it.
                _error = exc.Message;
                _logger.LogError(exc, "Error in UpdateDatabaseDefinitionSQLAsync");
                AjouteDebugSQL("Connect SQL error:" + exc.Message);
            }
        }
    }
}
