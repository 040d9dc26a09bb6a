/*
 * Holds the T-SQL text of two stored procedures that map between a MediaItems row and a
 * backslash-separated path. Both treat the level column as the compteur of the parent row, with
 * level 0 marking a root. GetMediaFullPath walks from a row up to its root and joins the names
 * root first. GetMediaIdFromPath splits a path, checks its first segment against the root expected
 * for a type code, then walks down one child per segment. The strings are only data here; nothing
 * in the class runs them.
 */
namespace QuaviZo.sources
{
    /// <summary>
    /// The two path procedures of the media tree, as QuaviZo and the BraraLin server create them in the
    /// database. The "-- Version:" line is read back to tell whether a procedure is up to date.
    /// </summary>
    public static class mediaPathProcedures
    {
        public const string GetMediaFullPath = @"
-- Version: 1.0.2
CREATE PROCEDURE GetMediaFullPath
    @mediaCompteur INT,
    @includeTitles BIT = 0  -- Nouveau paramètre pour inclure les titres au lieu des noms si disponibles
AS
BEGIN
    SET NOCOUNT ON;

    -- Table temporaire pour stocker le chemin
    DECLARE @Path TABLE (Level INT IDENTITY(1,1), Compteur INT, Name NVARCHAR(255), Title NVARCHAR(255));
    
    -- Variable pour parcourir la hiérarchie
    DECLARE @CurrentCompteur INT = @mediaCompteur;
    DECLARE @CurrentLevel INT;
    DECLARE @CurrentName NVARCHAR(255);
    DECLARE @CurrentTitle NVARCHAR(255);
    DECLARE @RootFound BIT = 0;
    
    -- Récupérer les informations du média initial (avec ORDER BY pour être cohérent)
    SELECT TOP 1 @CurrentName = name, @CurrentTitle = title
    FROM [MediaItems]
    WHERE compteur = @mediaCompteur
    ORDER BY compteur ASC;
    
    -- Insérer le média initial dans le chemin
    INSERT INTO @Path (Compteur, Name, Title)
    VALUES (@mediaCompteur, @CurrentName, @CurrentTitle);
    
    -- Remonter la hiérarchie jusqu'à atteindre la racine (level = 0)
    WHILE (@RootFound = 0)
    BEGIN
        -- Obtenir le parent (level) du média courant
        SELECT TOP 1 @CurrentLevel = level
        FROM [MediaItems]
        WHERE compteur = @CurrentCompteur
        ORDER BY compteur ASC;
        
        -- Si level = 0, nous avons atteint la racine
        IF @CurrentLevel = 0 OR @CurrentLevel IS NULL
        BEGIN
            SET @RootFound = 1;
            BREAK;
        END
        
        -- Mettre à jour le compteur courant pour le parent
        SET @CurrentCompteur = @CurrentLevel;
        
        -- Récupérer le nom et titre du parent
        SELECT TOP 1 @CurrentName = name, @CurrentTitle = title
        FROM [MediaItems]
        WHERE compteur = @CurrentCompteur
        ORDER BY compteur ASC;
        
        -- Ajouter le parent au chemin
        INSERT INTO @Path (Compteur, Name, Title)
        VALUES (@CurrentCompteur, @CurrentName, @CurrentTitle);
    END
    
    -- Construire le chemin complet
    DECLARE @FullPath NVARCHAR(MAX) = '';
    
    -- Parcourir le chemin en ordre inverse (de la racine jusqu'au média)
    IF @includeTitles = 1
    BEGIN
        -- Utiliser les titres quand disponibles, sinon les noms
        SELECT @FullPath = @FullPath + 
            CASE 
                WHEN @FullPath = '' THEN ISNULL(Title, Name)
                ELSE '\' + ISNULL(Title, Name)
            END
        FROM @Path
        ORDER BY Level DESC;
    END
    ELSE
    BEGIN
        -- Utiliser uniquement les noms
        SELECT @FullPath = @FullPath + 
            CASE 
                WHEN @FullPath = '' THEN Name
                ELSE '\' + Name
            END
        FROM @Path
        ORDER BY Level DESC;
    END
    
    -- Retourner le chemin complet
    SELECT @FullPath AS FullPath;
END";

        /// <summary>
        /// Creates GetMediaIdFromPath. The input is unwrapped from an N'...' or '...' literal,
        /// doubled backslashes are collapsed, and it is split on backslashes with empty segments
        /// dropped, so leading, trailing or repeated separators vanish. Type 0, 1, 3 or 5 selects
        /// the root Designs, Medias, Commands or Databases. Another type, a wrong first segment, a
        /// missing root or a missing segment raises a severity 16 error and returns no MediaId. The
        /// root matches on title and later segments on name, both ignoring case, each taking the
        /// lowest compteur. Example: Medias\\Salons\\Paris yields the parts Medias, Salons, Paris
        /// and returns the id of Paris.
        /// </summary>
        public const string GetMediaIdFromPath = @"
-- Version: 1.0.2
CREATE PROCEDURE GetMediaIdFromPath
    @fullPath NVARCHAR(MAX),
    @type INT = 1  -- Paramètre de type avec valeur par défaut 1 (Medias)
AS
BEGIN
    SET NOCOUNT ON;
    
    -- Nettoyer le chemin d'entrée
    DECLARE @CleanPath NVARCHAR(MAX) = @fullPath;
    
    -- Supprimer le préfixe N' si présent
    IF LEFT(@CleanPath, 3) = 'N''' 
    BEGIN
        SET @CleanPath = SUBSTRING(@CleanPath, 4, LEN(@CleanPath) - 4);
    END
    
    -- Supprimer les guillemets simples au début et à la fin si présents
    IF LEFT(@CleanPath, 1) = '''' AND RIGHT(@CleanPath, 1) = ''''
    BEGIN
        SET @CleanPath = SUBSTRING(@CleanPath, 2, LEN(@CleanPath) - 2);
    END
    
    -- Remplacer les doubles backslashes par des simples
    SET @CleanPath = REPLACE(@CleanPath, '\\', '\');
    
    -- Traiter le chemin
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
    
    -- Déterminer le nom racine attendu en fonction du type
    DECLARE @ExpectedRootName NVARCHAR(255);
    
    IF @type = 0 
        SET @ExpectedRootName = 'Designs';
    ELSE IF @type = 1
        SET @ExpectedRootName = 'Medias';
    ELSE IF @type = 3
        SET @ExpectedRootName = 'Commands';
    ELSE IF @type = 5
        SET @ExpectedRootName = 'Databases';
    ELSE
    BEGIN
        RAISERROR('Type racine non valide. Les valeurs acceptées sont 0 (Designs), 1 (Medias), 3 (Commands), 5 (Databases)', 16, 1);
        RETURN;
    END
    
    -- Vérifier si le chemin commence par la racine attendue
    DECLARE @RootName NVARCHAR(255);
    SELECT @RootName = Name FROM (SELECT Name, ROW_NUMBER() OVER (ORDER BY Id) AS Position FROM @PathParts) AS Parts WHERE Position = 1;
    
    IF LOWER(@RootName) <> LOWER(@ExpectedRootName)
    BEGIN
        -- Le chemin doit commencer par la racine attendue
        RAISERROR('Le chemin doit commencer par ''%s'' pour le type %d', 16, 1, @ExpectedRootName, @type);
        RETURN;
    END
    
    -- Obtenir le compteur de la racine en fonction du type
    DECLARE @MediasId INT;
    SELECT TOP 1 @MediasId = compteur 
    FROM MediaItems 
    WHERE LOWER(title) = LOWER(@ExpectedRootName)
      AND level = 0 
      AND type = @type
      AND dirType = 1
    ORDER BY compteur ASC;  -- Toujours sélectionner le premier record par compteur
    
    IF @MediasId IS NULL
    BEGIN
        RAISERROR('Dossier racine ''%s'' introuvable dans la base de données (title=''%s'', level=0, type=%d, dirType=1)', 
                  16, 1, @ExpectedRootName, @ExpectedRootName, @type);
        RETURN;
    END
    
    PRINT 'Dossier racine ' + @ExpectedRootName + ' trouvé avec ID=' + CAST(@MediasId AS VARCHAR);
    
    -- Commencer la navigation à partir de la racine trouvée
    DECLARE @CurrentId INT = @MediasId;
    DECLARE @NextName NVARCHAR(255);
    DECLARE @PartIndex INT = 2; -- Commencer après la racine
    
    -- Parcourir chaque segment du chemin
    WHILE @PartIndex <= @TotalParts
    BEGIN
        SELECT @NextName = Name FROM (SELECT Name, ROW_NUMBER() OVER (ORDER BY Id) AS Position FROM @PathParts) AS Parts WHERE Position = @PartIndex;
        
        -- Vérifier si le nom n'est pas vide
        IF LEN(ISNULL(@NextName, '')) > 0
        BEGIN
            -- Chercher l'élément avec le plus petit compteur dont le level correspond au compteur actuel
            DECLARE @NextId INT = NULL;
            
            SELECT TOP 1 @NextId = compteur
            FROM MediaItems
            WHERE LOWER(name) = LOWER(@NextName)
              AND level = @CurrentId
            ORDER BY compteur ASC;
            
            IF @NextId IS NULL
            BEGIN
                -- Aucune correspondance trouvée, afficher les options disponibles
                DECLARE @AvailableOptions NVARCHAR(MAX) = '';
                SELECT TOP 10 @AvailableOptions = @AvailableOptions + name + ', '
                FROM MediaItems
                WHERE level = @CurrentId;
                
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
    SELECT @CurrentId AS MediaId;
END";
    }
}
