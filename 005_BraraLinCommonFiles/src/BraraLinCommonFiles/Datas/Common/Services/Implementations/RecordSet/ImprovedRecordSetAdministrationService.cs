/*
 * Lists, creates, refreshes, deletes, previews and replaces record sets, and decides access to
 * them, by combining database rows held by the record set and media repositories with files kept
 * in each record set's cache directory. Each operation loads the record set by id, resolves its
 * cache directory through the path service and the configured medias directory, then reads or
 * changes files such as recordset.json, recordset.xml, config.json and metadata.json. The HTML
 * preview and the structured preview both accept JSON with either a top-level "rows" array or a
 * "braraLinDatas.items" array. Both find images from an enclosure file name or from row-position
 * names like dcfileN. Most failures are caught and logged, then returned as a result with Success
 * false, a null, false or an empty list, so callers must check the returned value rather than rely
 * on exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using BraraLinCommonFiles.Datas.Databases.Recordset.Interfaces;
using BraraLinCommonFiles.Models.Recordset;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations.RecordSet
{
    /// <summary>
    /// Service amélioré de gestion des RecordSets avec architecture 2 services
    /// S'inspire de RSSTools avec cache-first et traitement intelligent
    /// </summary>
    public class ImprovedRecordSetAdministrationService : IRecordSetAdministrationService
    {
        /// <summary>
        /// Source of record set rows: lookups by id, the active list, creation, title, cache path,
        /// featured and private updates, and deletion.
        /// </summary>
        private readonly IRecordsetCacheRepository _recordsetRepo;
        /// <summary>
        /// Media rows tied to a record set; read to map media URLs to local file names for
        /// thumbnails, and deleted before the record set row itself.
        /// </summary>
        private readonly IRecordsetMediaRepository _mediaRepo;
        /// <summary>
        /// Used only at creation to obtain the record set for a source URL and type.
        /// </summary>
        private readonly IRecordSetCacheService _cacheService;
        /// <summary>
        /// Fetches and processes a source into the cache, either by URL for immediate RSS
        /// processing or from a full record set model on refresh.
        /// </summary>
        private readonly IRecordSetProcessorService _processorService;
        private readonly IRssImageExtractor _imageExtractor;
        private readonly Microsoft.Extensions.Logging.ILogger<ImprovedRecordSetAdministrationService> _logger;
        /// <summary>
        /// Supplies MediasDir, which is passed with every record set to the path service to locate
        /// its cache directory.
        /// </summary>
        private readonly IBraraLinConfiguration _configuration;
        /// <summary>
        /// Computes cache directories and validates MediaRoot paths for private record sets.
        /// </summary>
        private readonly IRecordSetPathService _pathService;

        public ImprovedRecordSetAdministrationService(
            IRecordsetCacheRepository recordsetRepo,
            IRecordsetMediaRepository mediaRepo,
            IRecordSetCacheService cacheService,
            IRecordSetProcessorService processorService,
            IRssImageExtractor imageExtractor,
            Microsoft.Extensions.Logging.ILogger<ImprovedRecordSetAdministrationService> logger,
            IBraraLinConfiguration configuration,
            IRecordSetPathService pathService)
        {
            // The logger is checked and assigned before the other dependencies so the next line
            // can log. A null for any later argument still throws ArgumentNullException, after
            // that log entry has been written.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _logger.LogInformation("ImprovedRecordSetAdministrationService constructor called");
            
            _recordsetRepo = recordsetRepo ?? throw new ArgumentNullException(nameof(recordsetRepo));
            _mediaRepo = mediaRepo ?? throw new ArgumentNullException(nameof(mediaRepo));
            _cacheService = cacheService ?? throw new ArgumentNullException(nameof(cacheService));
            _processorService = processorService ?? throw new ArgumentNullException(nameof(processorService));
            _imageExtractor = imageExtractor ?? throw new ArgumentNullException(nameof(imageExtractor));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _pathService = pathService ?? throw new ArgumentNullException(nameof(pathService));
            
            // Logs the literal "NULL" when MediasDir itself is null, which lets a missing medias
            // directory setting be seen at startup before any path is built from it.
            _logger.LogInformation("Configuration injected successfully: MediasDir = {MediasDir}", _configuration?.MediasDir ?? "NULL");
        }

        /// <summary>
        /// Récupère la liste de tous les RecordSets avec calcul dynamique de la taille
        /// </summary>
        public async Task<RecordSetListResult> GetRecordSetsAsync()
        {
            // Any exception outside the per-directory handlers, for example from the repository,
            // ends in the outer catch and gives Success false with only the exception message. No
            // partial list is returned in that case.
            try
            {
                _logger.LogInformation("GetRecordSetsAsync called");
                
                if (_configuration == null)
                {
                    _logger.LogError("Configuration is null!");
                    throw new InvalidOperationException("Configuration service is not properly injected");
                }

                // Récupération des RecordSets de la base de données
                var recordSets = await _recordsetRepo.GetActiveRecordSetsAsync();
                
                // A null list from the repository is treated as empty, so the result reports 0
                // total, 0 active and a size of "0.00 MB".
                if (recordSets == null)
                {
                    _logger.LogWarning("GetActiveRecordSetsAsync returned null, using empty list");
                    recordSets = new List<RecordSetCacheModel>();
                }

                var totalCount = recordSets.Count;
                // "Active" here counts rows with a positive RefCount. For example, three record
                // sets with RefCount 0, 2 and 5 give TotalCount 3 and ActiveCount 2.
                var activeCount = recordSets.Count(rs => rs.RefCount > 0);

                // Calcul dynamique de la taille du cache et lecture des données braraLin depuis JSON
                long totalBytes = 0;
                // A record set whose cache directory does not exist adds nothing to the size and
                // keeps the Mode and AccessLevel values it was loaded with.
                foreach (var recordSet in recordSets)
                {
                    var cacheDir = GetCacheDirectory(recordSet);
                    if (Directory.Exists(cacheDir))
                    {
                        try
                        {
                            // Calcul de la taille
                            var dirInfo = new DirectoryInfo(cacheDir);
                            // Sums the length of every file in every subdirectory. Because the
                            // size and the config.json read share one try block, an access error
                            // while listing files also skips the config read for that record set.
                            totalBytes += dirInfo.GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);

                            // Lecture des données braraLin depuis config.json
                            var configFile = Path.Combine(cacheDir, "config.json");
                            if (File.Exists(configFile))
                            {
                                try
                                {
                                    var configJson = await File.ReadAllTextAsync(configFile);
                                    // System.Text.Json matches property names case-sensitively by
                                    // default, so only "Mode" and "AccessLevel" spelled exactly
                                    // that way are read. Missing properties keep the class
                                    // defaults "simple" and "public".
                                    var configData = JsonSerializer.Deserialize<RecordSetConfigData>(configJson);
                                    
                                    if (configData != null)
                                    {
                                        // The ?? fallbacks only take effect when config.json holds
                                        // an explicit null. These values are set on the in-memory
                                        // models returned to the caller; this method does not
                                        // write them back through the repository.
                                        recordSet.Mode = configData.Mode ?? "simple";
                                        recordSet.AccessLevel = configData.AccessLevel ?? "public";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Unreadable or malformed config.json leaves Mode and
                                    // AccessLevel as loaded from the database, and the record set
                                    // still appears in the list.
                                    _logger.LogWarning(ex, "Impossible de charger config.json pour RecordSet {RecordSetId}", recordSet.Id);
                                }
                            }
                            else
                            {
                                // Valeurs par défaut si pas de config.json
                                recordSet.Mode = "simple";
                                recordSet.AccessLevel = "public";
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Impossible de calculer la taille du cache : {CacheDir}", cacheDir);
                        }
                    }
                }

                // Converts bytes to mebibytes. For example, 3,670,016 bytes / 1,048,576 = 3.5,
                // which gives "3.50 MB". F2 formatting follows the current culture, so the decimal
                // separator can be a comma.
                var totalMB = totalBytes / (1024.0 * 1024.0);
                var sizeStr = totalMB.ToString("F2") + " MB";

                _logger.LogInformation("RecordSets chargés : {TotalCount} total, {ActiveCount} actifs, {Size}", totalCount, activeCount, sizeStr);

                return new RecordSetListResult
                {
                    Success = true,
                    RecordSets = recordSets,
                    TotalCount = totalCount,
                    ActiveCount = activeCount,
                    TotalSize = sizeStr
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors du chargement des RecordSets");
                return new RecordSetListResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Crée un nouveau RecordSet avec architecture cache-first
        /// </summary>
        public async Task<RecordSetOperationResult> CreateRecordSetAsync(string title, string sourceUrl, string sourceType)
        {
            // Both checks run before any repository or network work, so blank input never creates
            // anything. Whitespace-only strings count as blank.
            if (string.IsNullOrWhiteSpace(title))
            {
                return new RecordSetOperationResult
                {
                    Success = false,
                    ErrorMessage = "Le titre est obligatoire"
                };
            }

            if (string.IsNullOrWhiteSpace(sourceUrl))
            {
                return new RecordSetOperationResult
                {
                    Success = false,
                    ErrorMessage = "Veuillez entrer une URL valide"
                };
            }

            try
            {
                _logger.LogInformation("Création d'un nouveau RecordSet : {Url} ({Type})", sourceUrl, sourceType);

                // CONTRAINTE RSSTools : Un seul RecordSet par URL
                // Le cache service vérifiera si l'URL existe déjà et gérera l'historisation
                
                // Utilisation de l'architecture cache-first
                var recordSet = await _cacheService.GetOrCreateRecordSetAsync(sourceUrl, sourceType);
                
                // The title typed by the user replaces the returned record set's title both on the
                // model and through the repository, whether that record set is new or was already
                // held for the URL.
                if (recordSet != null)
                {
                    // Mise à jour du titre avec celui saisi par l'utilisateur
                    recordSet.Title = title;
                    await _recordsetRepo.UpdateRecordSetTitleAsync(recordSet.Id, title);

                    // Traitement initial pour afficher du contenu immédiatement
                    string message;
                    // A null sourceType throws a NullReferenceException here. The catch below
                    // turns it into Success false, after the record set was already obtained and
                    // retitled.
                    if (sourceType.Equals("rss", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only RSS sources are processed at creation, with forceRefresh true. Any
                        // non-empty string from the processor counts as success. A failed
                        // processing still returns Success true, only with a different message,
                        // because the record set itself exists.
                        var processingResult = await _processorService.ProcessRssFeedAsync(sourceUrl, recordSet.Id, forceRefresh: true);
                        if (!string.IsNullOrEmpty(processingResult))
                        {
                            message = $"RecordSet #{recordSet.Id} créé et traité avec succès !";
                        }
                        else
                        {
                            message = $"RecordSet #{recordSet.Id} créé mais erreur lors du traitement";
                        }
                    }
                    else
                    {
                        message = $"RecordSet #{recordSet.Id} créé avec succès !";
                    }

                    _logger.LogInformation("RecordSet créé avec ID : {RecordSetId}", recordSet.Id);

                    return new RecordSetOperationResult
                    {
                        Success = true,
                        Message = message,
                        RecordSetId = recordSet.Id
                    };
                }
                else
                {
                    // Reached when the cache service returns null without throwing; no title
                    // update or processing happens in that case.
                    return new RecordSetOperationResult
                    {
                        Success = false,
                        ErrorMessage = "Erreur lors de la création du RecordSet"
                    };
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la création du RecordSet");
                return new RecordSetOperationResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Rafraîchit un RecordSet avec le système hybride fichier-first + DB fallback
        /// </summary>
        public async Task<RecordSetOperationResult> RefreshRecordSetAsync(int recordSetId, bool limitToThreeItems = true)
        {
            // Delegates all fetching and parsing to the processor service, passing the whole
            // record set model and the item limit flag. Its Success, ItemsProcessed and Error are
            // mapped into the operation result.
            try
            {
                _logger.LogInformation("Rafraîchissement du RecordSet {RecordSetId} (limitToThreeItems: {Limit})", recordSetId, limitToThreeItems);

                // Récupération du RecordSet depuis la base de données
                var recordSet = await _recordsetRepo.GetRecordSetByIdAsync(recordSetId);
                if (recordSet == null)
                {
                    return new RecordSetOperationResult
                    {
                        Success = false,
                        ErrorMessage = $"RecordSet #{recordSetId} non trouvé"
                    };
                }

                _logger.LogInformation("Traitement du RecordSet {RecordSetId} depuis l'URL : {Url}", recordSetId, recordSet.SourceUrl);

                // Utilisation du service de traitement améliorée qui gère tous les types de sources
                var result = await _processorService.ProcessAsync(recordSet, limitToThreeItems);

                if (result.Success)
                {
                    // Date de dernier fetch temporairement désactivée
                    _logger.LogInformation("RecordSet {RecordSetId} mise à jour date fetch temporairement désactivée", recordSetId);

                    _logger.LogInformation("RecordSet {RecordSetId} rafraîchi avec succès. Items traités : {ItemsProcessed}", recordSetId, result.ItemsProcessed);
                    // The message embeds the processor's count. For example, 12 processed items
                    // gives "... rafraîchi avec succès ! 12 items traités.".
                    return new RecordSetOperationResult
                    {
                        Success = true,
                        Message = $"RecordSet #{recordSetId} rafraîchi avec succès ! {result.ItemsProcessed} items traités.",
                        RecordSetId = recordSetId
                    };
                }
                else
                {
                    // A null Error concatenates as an empty string, so the message then ends right
                    // after the fixed prefix.
                    _logger.LogError("Échec du rafraîchissement du RecordSet {RecordSetId} : {Error}", recordSetId, result.Error);
                    return new RecordSetOperationResult
                    {
                        Success = false,
                        ErrorMessage = "Erreur lors du rafraîchissement : " + result.Error
                    };
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors du rafraîchissement du RecordSet {RecordSetId}", recordSetId);
                return new RecordSetOperationResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Supprime un RecordSet et ses données cache associées
        /// </summary>
        public async Task<RecordSetOperationResult> DeleteRecordSetAsync(int recordSetId)
        {
            // Order of work: load the row, remove the cache directory from disk, delete media
            // rows, then delete the record set row. Disk and media failures are only logged, so
            // the row is deleted even if files remain. Only a missing row or a failure of the
            // final row deletion gives Success false.
            _logger.LogInformation("[ImprovedService] Entrée dans DeleteRecordSetAsync pour RecordSet {Id}", recordSetId);
            
            try
            {
                _logger.LogInformation("[ImprovedService] Début de la suppression du RecordSet {Id}", recordSetId);

                // Récupération du RecordSet depuis la base
                var recordSet = await _recordsetRepo.GetRecordSetByIdAsync(recordSetId);
                if (recordSet == null)
                {
                    _logger.LogWarning("[ImprovedService] RecordSet {Id} non trouvé dans la base", recordSetId);
                    return new RecordSetOperationResult
                    {
                        Success = false,
                        ErrorMessage = "RecordSet non trouvé"
                    };
                }

                _logger.LogInformation("[ImprovedService] RecordSet {Id} - RefCount: {RefCount}", recordSetId, recordSet.RefCount);

                // Suppression du cache physique
                var cacheDir = GetCacheDirectory(recordSet);
                _logger.LogInformation("[ImprovedService] Chemin du dossier cache à supprimer : {CacheDir}", cacheDir);
                _logger.LogInformation("[ImprovedService] Le dossier existe : {Exists}", Directory.Exists(cacheDir));
                
                if (Directory.Exists(cacheDir))
                {
                    try
                    {
                        // Suppression récursive avec gestion des erreurs
                        var files = Directory.GetFiles(cacheDir, "*", SearchOption.AllDirectories);
                        _logger.LogInformation("[ImprovedService] Nombre de fichiers à supprimer : {Count}", files.Length);
                        
                        foreach (var file in files)
                        {
                            try
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                File.Delete(file);
                                _logger.LogDebug("[ImprovedService] Fichier supprimé : {File}", file);
                            }
                            catch (Exception fileEx)
                            {
                                _logger.LogError(fileEx, "[ImprovedService] Impossible de supprimer le fichier : {File}", file);
                            }
                        }

                        // Suppression des dossiers dans l'ordre inverse
                        var dirs = Directory.GetDirectories(cacheDir, "*", SearchOption.AllDirectories);
                        // Sorting by path length, longest first, deletes a child before its
                        // parent, since non-recursive Directory.Delete fails on a non-empty
                        // directory. For example, "c\a\b" is removed before "c\a".
                        foreach (var dir in dirs.OrderByDescending(d => d.Length))
                        {
                            try
                            {
                                Directory.Delete(dir);
                                _logger.LogDebug("[ImprovedService] Sous-dossier supprimé : {Dir}", dir);
                            }
                            catch (Exception dirEx)
                            {
                                _logger.LogError(dirEx, "[ImprovedService] Impossible de supprimer le sous-dossier : {Dir}", dir);
                            }
                        }

                        // This is non-recursive and throws if any file or subdirectory failed
                        // above. That sends control to the catch, which retries with a recursive
                        // delete.
                        Directory.Delete(cacheDir);
                        _logger.LogInformation("[ImprovedService] Dossier cache supprimé avec succès : {CacheDir}", cacheDir);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "[ImprovedService] Erreur lors de la suppression du dossier cache : {CacheDir}", cacheDir);
                        
                        // Tentative de suppression avec force
                        try
                        {
                            // The second, recursive attempt. If it also fails, the error is logged
                            // and the method still goes on to delete the database rows, leaving
                            // the files on disk.
                            Directory.Delete(cacheDir, true);
                            _logger.LogInformation("[ImprovedService] Dossier cache supprimé avec Delete(true) : {CacheDir}", cacheDir);
                        }
                        catch (Exception ex2)
                        {
                            _logger.LogError(ex2, "[ImprovedService] Impossible de supprimer le dossier même avec Delete(true) : {CacheDir}", cacheDir);
                        }
                    }
                }
                else
                {
                    _logger.LogWarning("[ImprovedService] Le dossier cache n'existe pas : {CacheDir}", cacheDir);
                }

                // Suppression de l'entrée dans la base
                _logger.LogInformation("[ImprovedService] Suppression de l'entrée dans la base de données");
                try
                {
                    // Supprimer d'abord les médias associés pour éviter les contraintes FK
                    _logger.LogInformation("[ImprovedService] Suppression des médias associés au RecordSet {Id}", recordSetId);
                    // Media rows are removed first because they reference the record set. A
                    // failure here is logged and the record set deletion is still attempted.
                    await _mediaRepo.DeleteMediaByRecordSetIdAsync(recordSetId);
                    _logger.LogInformation("[ImprovedService] Médias supprimés avec succès");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[ImprovedService] Erreur lors de la suppression des médias, tentative de continuer");
                }
                
                // Supprimer le RecordSet
                await _recordsetRepo.DeleteRecordSetAsync(recordSetId);
                // Reaching this log means the repository delete did not throw. An exception from
                // it goes to the outer catch and returns Success false, even though the cache
                // directory may already be gone.
                _logger.LogInformation("[ImprovedService] RecordSet {Id} supprimé avec succès (RefCount était : {RefCount})", 
                    recordSetId, recordSet.RefCount);

                return new RecordSetOperationResult
                {
                    Success = true,
                    Message = $"RecordSet #{recordSetId} supprimé avec succès !",
                    RecordSetId = recordSetId
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[ImprovedService] Erreur lors de la suppression du RecordSet {Id}", recordSetId);
                return new RecordSetOperationResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Obtient un aperçu HTML des données en cache pour un RecordSet
        /// </summary>
        public async Task<RecordSetPreviewResult> GetPreviewAsync(int recordSetId)
        {
            // Success is true whenever the record set exists, even if the HTML holds a warning or
            // error alert, because GeneratePreviewHtml catches its own errors and returns alert
            // markup instead.
            try
            {
                _logger.LogInformation("Génération de l'aperçu pour RecordSet {Id}", recordSetId);

                var recordSet = await _recordsetRepo.GetRecordSetByIdAsync(recordSetId);
                if (recordSet == null)
                {
                    _logger.LogWarning("RecordSet {Id} non trouvé", recordSetId);
                    return new RecordSetPreviewResult
                    {
                        Success = false,
                        ErrorMessage = "RecordSet non trouvé"
                    };
                }

                // Génération de l'aperçu HTML en lisant le contenu depuis le cache
                var previewHtml = await GeneratePreviewHtml(recordSet);
                
                return new RecordSetPreviewResult
                {
                    Success = true,
                    PreviewHtml = previewHtml
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la génération de l'aperçu pour RecordSet {Id}", recordSetId);
                return new RecordSetPreviewResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Obtient les données structurées d'un RecordSet pour l'affichage en tableau
        /// </summary>
        public async Task<RecordSetDataResult> GetStructuredPreviewAsync(int recordSetId)
        {
            try
            {
                _logger.LogInformation("Génération de l'aperçu structuré pour RecordSet {Id}", recordSetId);

                var recordSet = await _recordsetRepo.GetRecordSetByIdAsync(recordSetId);
                if (recordSet == null)
                {
                    _logger.LogWarning("RecordSet {Id} non trouvé", recordSetId);
                    return new RecordSetDataResult
                    {
                        Success = false,
                        ErrorMessage = "RecordSet non trouvé"
                    };
                }

                // The structured preview reads only recordset.json. Unlike the HTML preview, it
                // has no fallback to recordset.xml.
                var cacheDir = GetCacheDirectory(recordSet);
                _logger.LogInformation("Cache directory pour RecordSet {Id}: {CacheDir}", recordSetId, cacheDir);
                
                if (!Directory.Exists(cacheDir))
                {
                    _logger.LogWarning("Dossier cache non trouvé : {CacheDir}", cacheDir);
                    return new RecordSetDataResult
                    {
                        Success = false,
                        ErrorMessage = "Dossier cache non trouvé"
                    };
                }

                var jsonFile = Path.Combine(cacheDir, "recordset.json");
                
                if (File.Exists(jsonFile))
                {
                    _logger.LogInformation("Lecture du fichier JSON : {JsonFile}", jsonFile);
                    var jsonContent = await File.ReadAllTextAsync(jsonFile);
                    // Items may be empty when the JSON shape is not recognised or parsing fails;
                    // the result still reports Success true with the cache directory.
                    var items = await ParseRecordSetJsonForStructuredData(jsonContent, cacheDir, recordSetId);

                    return new RecordSetDataResult
                    {
                        Success = true,
                        Items = items,
                        CacheDirectory = cacheDir
                    };
                }
                else
                {
                    _logger.LogWarning("Fichier recordset.json non trouvé dans {CacheDir}", cacheDir);
                    // A missing JSON file gives Success false but still a non-null empty Items
                    // list, so callers that bind Items do not meet a null.
                    return new RecordSetDataResult
                    {
                        Success = false,
                        ErrorMessage = "Fichier cache non trouvé",
                        Items = new List<RecordSetDataItem>()
                    };
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la génération de l'aperçu structuré pour RecordSet {Id}", recordSetId);
                return new RecordSetDataResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Within this file, every disk operation except private creation locates the cache through
        /// this method. Private creation calls the path service directly with the same two
        /// arguments, so both resolve to the same directory.
        /// </summary>
        private string GetCacheDirectory(RecordSetCacheModel recordSet)
        {
            // Utilise le RecordSetPathService pour une gestion cohérente des chemins
            return _pathService.GetRecordSetCachePath(recordSet, _configuration.MediasDir);
        }

        /// <summary>
        /// Builds the preview fragment from recordset.json, falling back to recordset.xml. It
        /// renders at most five items, each with a thumbnail or a placeholder icon, and adds a
        /// count line when more exist. All feed text is HTML-encoded before it is written.
        /// </summary>
        private async Task<string> GeneratePreviewHtml(RecordSetCacheModel recordSet)
        {
            var sb = new StringBuilder();
            
            try
            {
                var cacheDir = GetCacheDirectory(recordSet);
                _logger.LogInformation("Cache directory pour RecordSet {Id}: {CacheDir}", recordSet.Id, cacheDir);
                
                if (!Directory.Exists(cacheDir))
                {
                    _logger.LogWarning("Dossier cache non trouvé : {CacheDir}", cacheDir);
                    sb.Append("<div class='alert alert-warning m-2'>Dossier cache non trouvé</div>");
                    return sb.ToString();
                }

                // Vérification d'abord si on a un fichier JSON (nouveau format braraLin)
                var jsonFile = Path.Combine(cacheDir, "recordset.json");
                if (File.Exists(jsonFile))
                {
                    _logger.LogInformation("Lecture du fichier JSON : {JsonFile}", jsonFile);
                    var jsonContent = await File.ReadAllTextAsync(jsonFile);
                    var items = await ParseRecordSetJson(jsonContent, cacheDir);
                    
                    // An empty list covers both a JSON file with no rows and a JSON file that
                    // ParseRecordSetJson could not read, since that method returns an empty list
                    // on failure.
                    if (items.Any())
                    {
                        // Génération des éléments depuis JSON
                        foreach (var item in items.Take(5))
                        {
                            // The thumbnail is shown only when ImagePath is set and the file
                            // exists now. ParseRecordSetJson can leave an enclosure-derived path
                            // whose file is missing, and this check catches that case.
                            sb.Append("<div class='rss-item'>");
                            
                            // Image si disponible
                            if (!string.IsNullOrEmpty(item.ImagePath) && File.Exists(item.ImagePath))
                            {
                                var relativePath = GetRelativeImagePath(item.ImagePath);
                                sb.Append($"<img src='{System.Web.HttpUtility.HtmlEncode(relativePath)}' class='rss-thumbnail' alt='Thumbnail' data-recordset-id='{recordSet.Id}' data-media-type='cached' />");
                            }
                            else
                            {
                                sb.Append("<div class='no-thumb'><i class='fas fa-image'></i></div>");
                            }
                            
                            sb.Append("<div class='rss-content'>");
                            sb.Append($"<div class='rss-title'>{System.Web.HttpUtility.HtmlEncode(item.Title)}</div>");
                            sb.Append($"<div class='rss-description'>{System.Web.HttpUtility.HtmlEncode(item.Description)}</div>");
                            sb.Append("</div>");
                            sb.Append("</div>");
                        }

                        // Reports the items beyond the first five. For example, 8 items show five
                        // blocks and then "... et 3 autres articles".
                        if (items.Count > 5)
                        {
                            sb.Append($"<div class='text-center text-muted p-2'>... et {items.Count - 5} autres articles</div>");
                        }
                        
                        // Information sur la source
                        sb.Append($"<div class='text-info small mt-2'><i class='fas fa-info-circle'></i> Données chargées depuis le cache : {cacheDir}</div>");
                    }
                    else
                    {
                        sb.Append("<div class='alert alert-warning m-2'>Aucun article trouvé dans le cache JSON</div>");
                    }
                }
                else
                {
                    // Fallback sur XML pour les anciens formats
                    var xmlFile = Path.Combine(cacheDir, "recordset.xml");
                    if (File.Exists(xmlFile))
                    {
                        _logger.LogInformation("Lecture du fichier XML : {XmlFile}", xmlFile);
                        var xmlContent = await File.ReadAllTextAsync(xmlFile);
                        // ExtractRssItems strips HTML from descriptions, so the XML path shows
                        // plain text, while the JSON path encodes descriptions as they are stored.
                        var items = ExtractRssItems(xmlContent);
                        
                        if (items.Any())
                        {
                            // Génération des éléments nettoyés
                            foreach (var item in items.Take(5))
                            {
                                sb.Append("<div class='rss-item'>");
                                
                                // Recherche d'image locale
                                var imagePath = FindLocalImage(cacheDir, items.IndexOf(item));
                                // IndexOf gives the zero-based position; RssPreviewItem does not
                                // override Equals, so each item finds its own position.
                                // FindLocalImage adds 1, so the third item, index 2, looks for
                                // dcfile3.jpg first.
                                if (!string.IsNullOrEmpty(imagePath))
                                {
                                    var relativePath = GetRelativeImagePath(imagePath);
                                    sb.Append($"<img src='{System.Web.HttpUtility.HtmlEncode(relativePath)}' class='rss-thumbnail' alt='Thumbnail' data-recordset-id='{recordSet.Id}' data-media-type='cached' />");
                                }
                                else
                                {
                                    sb.Append("<div class='no-thumb'><i class='fas fa-image'></i></div>");
                                }
                                
                                sb.Append("<div class='rss-content'>");
                                sb.Append($"<div class='rss-title'>{System.Web.HttpUtility.HtmlEncode(item.Title)}</div>");
                                sb.Append($"<div class='rss-description'>{System.Web.HttpUtility.HtmlEncode(item.Description)}</div>");
                                sb.Append("</div>");
                                sb.Append("</div>");
                            }

                            if (items.Count > 5)
                            {
                                sb.Append($"<div class='text-center text-muted p-2'>... et {items.Count - 5} autres articles</div>");
                            }
                            
                            // Information sur la source
                            sb.Append($"<div class='text-info small mt-2'><i class='fas fa-info-circle'></i> Données chargées depuis le cache : {cacheDir}</div>");
                        }
                        else
                        {
                            sb.Append("<div class='alert alert-warning m-2'>Aucun article trouvé dans le flux RSS</div>");
                        }
                    }
                    else
                    {
                        _logger.LogWarning("Aucun fichier recordset.json ou recordset.xml trouvé dans {CacheDir}", cacheDir);
                        sb.Append("<div class='alert alert-warning m-2'>Fichiers cache non trouvés</div>");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la génération de l'aperçu pour RecordSet {Id}", recordSet.Id);
                // Clearing drops any half-built item markup, so the caller gets only the error
                // alert, with the exception message encoded.
                sb.Clear(); // Nettoyer le StringBuilder avant d'ajouter le message d'erreur
                sb.Append($"<div class='alert alert-danger m-2'>Erreur : {System.Web.HttpUtility.HtmlEncode(ex.Message)}</div>");
            }

            return sb.ToString();
        }

        private async Task<List<CachePreviewItem>> ParseRecordSetJson(string jsonContent, string cacheDir)
        {
            // The list is filled row by row before the catch, so a parse error in the document
            // gives an empty list, while an error part-way through the rows gives the rows parsed
            // so far.
            var items = new List<CachePreviewItem>();

            try
            {
                using var document = JsonDocument.Parse(jsonContent);
                var root = document.RootElement;

                // Support du format braraLin détecté
                JsonElement rowsElement;

                // "rows" is tried first. "braraLinDatas.items" is used only when "rows" is absent
                // or is not an array. Any other shape gives an empty list.
                if (root.TryGetProperty("rows", out var rows) && rows.ValueKind == JsonValueKind.Array)
                {
                    rowsElement = rows;
                }
                else if (root.TryGetProperty("braraLinDatas", out var braraLinDatas) &&
                         braraLinDatas.TryGetProperty("items", out var braraLinItems) &&
                         braraLinItems.ValueKind == JsonValueKind.Array)
                {
                    rowsElement = braraLinItems;
                    _logger.LogInformation("Format braraLinDatas.items détecté");
                }
                else
                {
                    _logger.LogWarning("Format JSON inattendu, ni 'rows' ni 'braraLinDatas.items' trouvés");
                    return items;
                }

                // SUPPRESSION DE LIMITE - Traitement de TOUS les items

                int index = 1;
                // index starts at 1 and rises once per row, so the Nth row is paired with the file
                // dcfileN when no usable enclosure is found.
                foreach (var row in rowsElement.EnumerateArray())
                {
                    var item = new CachePreviewItem();

                    // Les champs peuvent avoir des préfixes XML (dctitle, dcdescription, etc.)
                    if (row.TryGetProperty("dctitle", out var dcTitle))
                    {
                        // When dctitle exists, the description is read only from dcdescription,
                        // never from description. A JSON null title becomes "Sans titre". A
                        // non-string value makes GetString throw, which ends the whole loop
                        // through the outer catch.
                        item.Title = dcTitle.GetString() ?? "Sans titre";
                        item.Description = row.TryGetProperty("dcdescription", out var dcDesc) ? dcDesc.GetString() ?? "" : "";
                    }
                    else
                    {
                        // Fallback sur les champs non préfixés
                        item.Title = row.TryGetProperty("title", out var title) ? title.GetString() ?? "Sans titre" : "Sans titre";
                        item.Description = row.TryGetProperty("description", out var desc) ? desc.GetString() ?? "" : "";
                    }

                    // Chercher l'enclosure pour l'image
                    string? enclosure = null;
                    if (row.TryGetProperty("dcenclosure", out var dcEnc))
                    {
                        // dcenclosure takes precedence over enclosure when a row has both.
                        enclosure = dcEnc.GetString();
                    }
                    else if (row.TryGetProperty("enclosure", out var encl))
                    {
                        enclosure = encl.GetString();
                    }

                    // Si enclosure est une URL relative, construire le chemin complet
                    if (!string.IsNullOrEmpty(enclosure) && enclosure.Contains("/"))
                    {
                        // Only the last path segment is kept and looked up directly in the cache
                        // directory. For example, "feeds/img/photo.jpg" becomes
                        // cacheDir\photo.jpg. An enclosure without "/" is ignored and leaves
                        // ImagePath empty.
                        var filename = enclosure.Split('/').Last();
                        item.ImagePath = Path.Combine(cacheDir, filename);
                    }

                    // Si pas d'enclosure ou fichier non trouvé, chercher les fichiers dcfileN
                    if (string.IsNullOrEmpty(item.ImagePath) || !File.Exists(item.ImagePath))
                    {
                        // Extensions are tried in this order and the first existing dcfile{index}
                        // file wins. If none exists, ImagePath keeps the enclosure-derived path
                        // even though that file is missing.
                        var possibleExtensions = new[] { ".jpg", ".png", ".gif", ".webp" };
                        foreach (var ext in possibleExtensions)
                        {
                            var dcFilePath = Path.Combine(cacheDir, $"dcfile{index}{ext}");
                            if (File.Exists(dcFilePath))
                            {
                                item.ImagePath = dcFilePath;
                                break;
                            }
                        }
                    }

                    items.Add(item);
                    index++;
                }

                _logger.LogInformation("ParseRecordSetJson: {Count} items extraits", items.Count);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors du parsing du fichier JSON");
            }

            return items;
        }

        /// <summary>
        /// Takes a zero-based index and converts it to the 1-based names written in the cache. It
        /// tries dcfile before image and .jpg before .png, and returns null when none of the four
        /// files exists.
        /// </summary>
        private string? FindLocalImage(string cacheDir, int index)
        {
            // Recherche spécifique pour RSStools (dcfileN) puis autres patterns possibles (imageN)
            var possiblePatterns = new[] { $"dcfile{index + 1}.jpg", $"dcfile{index + 1}.png", $"image{index + 1}.jpg", $"image{index + 1}.png" };
            
            foreach (var pattern in possiblePatterns)
            {
                var filePath = Path.Combine(cacheDir, pattern);
                if (File.Exists(filePath))
                    return filePath;
            }
            
            return null;
        }

        /// <summary>
        /// Only a path containing the backslash-separated segment \misc\cache\rss\ is rewritten.
        /// Forward-slash paths and paths elsewhere on disk are returned unchanged as the fallback.
        /// </summary>
        private string GetRelativeImagePath(string fullPath)
        {
            // Pour pointer directement vers les fichiers de cache : /misc/cache/rss/cache_XXXX/
            if (fullPath.Contains(@"\misc\cache\rss\"))
            {
                var startIndex = fullPath.IndexOf(@"\misc\cache\rss\");
                if (startIndex != -1)
                {
                    // Skipping one character drops the leading backslash. For example,
                    // D:\x\misc\cache\rss\cache_1\dcfile1.jpg becomes
                    // misc/cache/rss/cache_1/dcfile1.jpg, which is appended to the fixed download
                    // route.
                    var relativePath = fullPath.Substring(startIndex + 1).Replace('\\', '/');
                    return $"/BraraLinWebApi/Media/download/download/path/{relativePath}";
                }
            }
            
            return fullPath; // Fallback
        }

        /// <summary>
        /// Reads RSS 2.0 layout only: item elements directly under a channel element under the
        /// root, matched without a namespace. A document without that layout yields no items, and
        /// malformed XML yields an empty list after logging.
        /// </summary>
        private List<RssPreviewItem> ExtractRssItems(string xmlContent)
        {
            var items = new List<RssPreviewItem>();
            
            try
            {
                var doc = XDocument.Parse(xmlContent);
                
                // Support pour RSS 2.0
                var rssItems = doc.Root?.Element("channel")?.Elements("item") ?? Enumerable.Empty<XElement>();
                
                // SUPPRESSION DE LIMITE - Traitement de TOUS les items
                
                foreach (var item in rssItems)
                {
                    // A missing title becomes "Sans titre" and a missing description becomes an
                    // empty string before stripping, so every preview item has non-null text.
                    var previewItem = new RssPreviewItem
                    {
                        Title = item.Element("title")?.Value ?? "Sans titre",
                        Description = StripHtml(item.Element("description")?.Value ?? "")
                    };
                    
                    items.Add(previewItem);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de l'extraction des items RSS");
            }
            
            return items;
        }

        /// <summary>
        /// Turns markup into one line of plain text. Line and paragraph tags become spaces first so
        /// words stay apart; then all other tags are removed, entities are decoded, and whitespace
        /// is collapsed and trimmed.
        /// </summary>
        private string StripHtml(string html)
        {
            if (string.IsNullOrWhiteSpace(html))
                return "";

            // Remplacer les balises <br> et </p> par des espaces pour éviter les mots collés
            var text = System.Text.RegularExpressions.Regex.Replace(html, @"<br\s*/?>", " ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            text = System.Text.RegularExpressions.Regex.Replace(text, @"<p\s*[^>]*>", " ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            text = System.Text.RegularExpressions.Regex.Replace(text, @"</p>", " ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // Supprimer toutes les autres balises HTML
            text = System.Text.RegularExpressions.Regex.Replace(text, @"<[^>]+>", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // Décoder les entités HTML
            text = System.Web.HttpUtility.HtmlDecode(text);

            // Nettoyer les espaces multiples et les espaces en début/fin
            text = System.Text.RegularExpressions.Regex.Replace(text, @"\s+", " ");

            // Traced example: "<p>Hello<br/>world</p> &amp; more" becomes " Hello world  &amp;
            // more" after the tag replacements, then " Hello world  & more" after decoding, and
            // finally "Hello world & more".
            return text.Trim();
        }
        
        /// <summary>
        /// Parse le JSON du RecordSet pour l'aperçu structuré avec détection des types de données
        /// </summary>
        private async Task<List<RecordSetDataItem>> ParseRecordSetJsonForStructuredData(string jsonContent, string cacheDir, int recordSetId)
        {
            // Media rows are loaded once per call and reused for every row. If loading throws, an
            // empty list is used and images are found only by file name patterns.
            var items = new List<RecordSetDataItem>();
            
            // Récupération des médias associés à ce RecordSet depuis la table
            List<BraraLinCommonFiles.Models.Recordset.RecordSetMediaModel> recordSetMedias = new();
            try
            {
                recordSetMedias = await _mediaRepo.GetMediaByRecordSetIdAsync(recordSetId);
                // The ?. handles a repository that returns null; the null list then reaches
                // FindLocalMediaFile, which checks for null before using it.
                _logger.LogInformation($"Médias trouvés dans la table: {recordSetMedias?.Count ?? 0}");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Impossible de récupérer les médias depuis la table, utilisation des patterns de fichiers uniquement");
                recordSetMedias = new List<BraraLinCommonFiles.Models.Recordset.RecordSetMediaModel>();
            }

            try
            {
                using var document = JsonDocument.Parse(jsonContent);
                var root = document.RootElement;

                // Support du format braraLin détecté
                JsonElement rowsElement;
                
                if (root.TryGetProperty("rows", out var rows) && rows.ValueKind == JsonValueKind.Array)
                {
                    rowsElement = rows;
                }
                else if (root.TryGetProperty("braraLinDatas", out var braraLinDatas) && 
                         braraLinDatas.TryGetProperty("items", out var braraLinItems) && 
                         braraLinItems.ValueKind == JsonValueKind.Array)
                {
                    rowsElement = braraLinItems;
                    _logger.LogInformation("Format braraLinDatas.items détecté");
                }
                else
                {
                    _logger.LogWarning("Format JSON inattendu, ni 'rows' ni 'braraLinDatas.items' trouvés");
                    return items;
                }

                // SUPPRESSION DE LIMITE - Traitement de TOUS les items
                
                int index = 1;
                // Each row has its own try, so one bad row is logged and skipped while index still
                // advances, keeping dcfileN numbering aligned with row positions.
                foreach (var row in rowsElement.EnumerateArray())
                {
                    try
                    {
                        var item = new RecordSetDataItem();
                        
                        // Parcourir tous les champs dynamiquement
                        foreach (var property in row.EnumerateObject())
                        {
                            // Every property, media or not, ends up in item.Fields through
                            // GetJsonValue at the end of this loop. A name repeated within one row
                            // keeps only its last value, because the dictionary indexer
                            // overwrites.
                            var fieldName = property.Name;
                            var value = property.Value;

                            // Détecter les champs média avec fichiers locaux
                            if (IsMediaField(fieldName))
                            {
                                // GetString throws for a media-named field whose value is a
                                // number, an object or an array; the row's catch then drops the
                                // whole row.
                                var mediaValue = value.GetString();
                                if (!string.IsNullOrEmpty(mediaValue))
                                {
                                    item.MediaFields[fieldName] = mediaValue;
                                    
                                    // Recherche du fichier local correspondant
                                    if (!item.HasThumbnail && IsImageField(fieldName, mediaValue))
                                    {
                                        var localFile = FindLocalMediaFile(cacheDir, mediaValue, index, recordSetMedias);
                                        if (!string.IsNullOrEmpty(localFile))
                                        {
                                            item.HasThumbnail = true;
                                            item.ThumbnailPath = localFile;
                                            item.ThumbnailUrl = GetRelativeImagePath(localFile);
                                            _logger.LogInformation($"Thumbnail trouvé: {localFile} -> {item.ThumbnailUrl}");
                                        }
                                    }
                                }
                            }

                            // Stocker tous les champs pour l'aperçu
                            item.Fields[fieldName] = GetJsonValue(value);
                        }

                        items.Add(item);
                    }
                    catch (Exception itemEx)
                    {
                        _logger.LogError(itemEx, $"Erreur lors du parsing de l'item {index}");
                    }

                    index++;
                }

                _logger.LogInformation("ParseRecordSetJsonForStructuredData: {Count} items extraits", items.Count);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors du parsing du JSON");
            }

            return items;
        }

        /// <summary>
        /// Vérifie si un champ contient potentiellement un média
        /// </summary>
        private bool IsMediaField(string fieldName)
        {
            // Matches by substring on the lower-cased name, so "mainImageUrl" and "multimedia"
            // both count as media fields. "dcenclosure" would already match through "enclosure".
            var mediaFields = new[] { "enclosure", "dcenclosure", "image", "thumbnail", "media", "photo", "picture", "video", "audio", "attachment" };
            var lowerFieldName = fieldName.ToLower();
            return mediaFields.Any(mf => lowerFieldName.Contains(mf));
        }

        /// <summary>
        /// Vérifie si un média est une image
        /// </summary>
        private bool IsImageField(string fieldName, string value)
        {
            // True when the value ends with an image extension or the field name mentions image,
            // thumbnail or photo. For example, "enclosure" with "clip.mp4" is false, while
            // "thumbnail" is true for any value. A value like "a.jpg?w=100" does not end with
            // .jpg, so it depends on the field name.
            var imageExtensions = new[] { ".jpg", ".jpeg", ".png", ".gif", ".webp", ".bmp" };
            var lowerValue = value.ToLower();
            return imageExtensions.Any(ext => lowerValue.EndsWith(ext)) || 
                   fieldName.ToLower().Contains("image") || 
                   fieldName.ToLower().Contains("thumbnail") ||
                   fieldName.ToLower().Contains("photo");
        }

        /// <summary>
        /// Cherche un fichier média local correspondant à une valeur de champ média
        /// </summary>
        private string? FindLocalMediaFile(string cacheDir, string mediaValue, int index, List<BraraLinCommonFiles.Models.Recordset.RecordSetMediaModel> recordSetMedias)
        {
            // D'abord chercher dans les médias répertoriés en DB avec le bon RecordSetId
            if (recordSetMedias != null && recordSetMedias.Any())
            {
                // Takes the first media row whose original or media URL equals the value exactly,
                // or whose local file name appears inside the value. The row is used only if its
                // file exists in this cache directory.
                var mediaRecord = recordSetMedias.FirstOrDefault(m => 
                    m.OriginalUrl == mediaValue || 
                    m.MediaUrl == mediaValue || 
                    (!string.IsNullOrEmpty(m.LocalFileName) && mediaValue.Contains(m.LocalFileName)));
                
                if (mediaRecord != null && !string.IsNullOrEmpty(mediaRecord.LocalFileName))
                {
                    var localFilePath = Path.Combine(cacheDir, mediaRecord.LocalFileName);
                    if (File.Exists(localFilePath))
                    {
                        _logger.LogInformation($"Fichier média trouvé via table: {localFilePath}");
                        return localFilePath;
                    }
                }
            }

            // Si c'est une URL relative, extraire le nom de fichier
            if (mediaValue.Contains("/"))
            {
                // The last segment is used as is, so a query string stays part of the file name
                // and that file is then usually not found. Lookup then falls through to the
                // position patterns.
                var filename = mediaValue.Split('/').Last();
                var localPath = Path.Combine(cacheDir, filename);
                if (File.Exists(localPath))
                {
                    return localPath;
                }
            }

            // Chercher les fichiers dcfileN et imageN
            var alternativePatterns = new[] { $"dcfile{index}.jpg", $"dcfile{index}.png", $"dcfile{index}.gif", $"dcfile{index}.webp", 
                                              $"image{index}.jpg", $"image{index}.png" };
            // Here index is already the 1-based row position supplied by the caller, unlike
            // FindLocalImage, which adds 1. The dcfile extensions are tried before imageN, in the
            // array order.
            foreach (var pattern in alternativePatterns)
            {
                var filePath = Path.Combine(cacheDir, pattern);
                if (File.Exists(filePath))
                {
                    return filePath;
                }
            }

            return null;
        }

        /// <summary>
        /// Convertit une valeur JSON en type approprié
        /// </summary>
        private object? GetJsonValue(JsonElement element)
        {
            // Numbers become int when they fit Int32, otherwise double, otherwise raw text. For
            // example, 42 gives an int and 3000000000 or 1.5 give a double. Arrays become
            // List<object?> and objects become Dictionary<string, object?>, both converted
            // recursively.
            return element.ValueKind switch
            {
                JsonValueKind.String => element.GetString(),
                JsonValueKind.Number => element.TryGetInt32(out var intVal) ? (object)intVal : element.TryGetDouble(out var doubleVal) ? (object)doubleVal : element.GetRawText(),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null => null,
                JsonValueKind.Array => element.EnumerateArray().Select(e => GetJsonValue(e)).ToList(),
                JsonValueKind.Object => element.EnumerateObject().Aggregate(new Dictionary<string, object?>(), (dict, p) => { dict[p.Name] = GetJsonValue(p.Value); return dict; }),
                _ => element.GetRawText()
            };
        }

        /// <summary>
        /// Obtient un RecordSet par ID depuis la base de données
        /// </summary>
        public async Task<RecordSetCacheModel?> GetRecordSetByIdAsync(int recordSetId)
        {
            // Exceptions are swallowed into null, so callers cannot tell a missing record set from
            // a repository failure.
            try
            {
                var recordSet = await _recordsetRepo.GetRecordSetByIdAsync(recordSetId);
                return recordSet;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la récupération du RecordSet {Id}", recordSetId);
                return null;
            }
        }

        /// <summary>
        /// Obtient les données brutes d'un RecordSet depuis le cache
        /// </summary>
        public async Task<string?> GetRecordSetDataAsync(int recordSetId, string format)
        {
            // Returns the file text, or null for every failure: unknown id, no cache directory,
            // missing file or any exception.
            try
            {
                var recordSet = await _recordsetRepo.GetRecordSetByIdAsync(recordSetId);
                if (recordSet == null)
                {
                    _logger.LogWarning("RecordSet {Id} non trouvé", recordSetId);
                    return null;
                }

                var cacheDir = GetCacheDirectory(recordSet);
                if (!Directory.Exists(cacheDir))
                {
                    _logger.LogWarning("Dossier cache non trouvé : {CacheDir}", cacheDir);
                    return null;
                }

                // Recherche du fichier selon le format demandé
                string fileName = format.ToLower() switch
                {
                    "xml" => "recordset.xml",
                    "json" => "recordset.json",
                    _ => "recordset.xml"
                };

                var filePath = Path.Combine(cacheDir, fileName);
                if (File.Exists(filePath))
                {
                    var content = await File.ReadAllTextAsync(filePath);
                    return content;
                }

                _logger.LogWarning("Fichier {FileName} non trouvé dans {CacheDir}", fileName, cacheDir);
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la lecture des données du RecordSet {Id}", recordSetId);
                return null;
            }
        }

        /// <summary>
        /// Obtient la configuration actuelle d'un RecordSet existant
        /// </summary>
        public async Task<ExistingRecordSetConfiguration?> GetRecordSetConfigurationAsync(int recordSetId)
        {
            // The presence of metadata.json decides between a configuration and null. The file is
            // parsed, so malformed JSON leads to null through the catch, but the returned values
            // come from the record set and a fixed repeat element.
            try
            {
                var recordSet = await _recordsetRepo.GetRecordSetByIdAsync(recordSetId);
                if (recordSet == null)
                {
                    return null;
                }

                // Lecture de la configuration depuis le fichier metadata.json
                var cacheDir = GetCacheDirectory(recordSet);
                var configFile = Path.Combine(cacheDir, "metadata.json");

                if (File.Exists(configFile))
                {
                    var metaJson = await File.ReadAllTextAsync(configFile);
                    using var metadata = JsonDocument.Parse(metaJson);
                    var root = metadata.RootElement;

                    return new ExistingRecordSetConfiguration
                    {
                        SourceType = recordSet.SourceType,
                        RepeatElement = "item" // Valeur par défaut pour les flux RSS
                    };
                }

                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la lecture de la configuration du RecordSet {Id}", recordSetId);
                return null;
            }
        }

        /// <summary>
        /// Met à jour la configuration d'un RecordSet existant et re-traite les données
        /// </summary>
        public async Task<RecordSetOperationResult> UpdateRecordSetConfigurationAsync(
            int recordSetId,
            ContainerConfiguration configuration)
        {
            // Re-runs RefreshRecordSetAsync with limitToThreeItems left at its default of true,
            // and passes its result through unchanged.
            try
            {
                // Le contrôleur a déjà sauvegardé le config.json avec toute la configuration
                // Ici on redéclenche simplement le traitement pour appliquer les changements
                return await RefreshRecordSetAsync(recordSetId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la mise à jour de la configuration du RecordSet {Id}", recordSetId);
                return new RecordSetOperationResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Remplace les données d'un RecordSet avec un RecordSet temporaire
        /// </summary>
        public async Task<RecordSetOperationResult> ReplaceRecordSetAsync(int recordSetId, int temporaryRecordSetId)
        {
            // Steps: load both rows, move the existing cache to a timestamped backup, copy every
            // temporary file into a fresh directory, update the last fetch, delete the temporary
            // record set, then drop the backup. DeleteRecordSetAsync reports failure through its
            // result rather than by throwing, so a failed temporary delete does not trigger the
            // restore below.
            try
            {
                _logger.LogInformation("[ImprovedService] ReplaceRecordSetAsync: Remplacement du RecordSet {RecordSetId} par le temporaire {TemporaryId}", recordSetId, temporaryRecordSetId);

                // Récupération des informations des deux RecordSets
                var existingRecordSet = await _recordsetRepo.GetRecordSetByIdAsync(recordSetId);
                var temporaryRecordSet = await _recordsetRepo.GetRecordSetByIdAsync(temporaryRecordSetId);

                if (existingRecordSet == null)
                {
                    return new RecordSetOperationResult
                    {
                        Success = false,
                        ErrorMessage = $"RecordSet #{recordSetId} introuvable"
                    };
                }

                if (temporaryRecordSet == null)
                {
                    return new RecordSetOperationResult
                    {
                        Success = false,
                        ErrorMessage = $"RecordSet temporaire #{temporaryRecordSetId} introuvable"
                    };
                }

                var existingCacheDir = GetCacheDirectory(existingRecordSet);
                var temporaryCacheDir = GetCacheDirectory(temporaryRecordSet);
                
                // Création d'un backup temporaire de l'ancien cache
                var backupDir = existingCacheDir + "_backup_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                // Without an existing cache directory no backup is made, so the restore step below
                // has nothing to put back.
                if (Directory.Exists(existingCacheDir))
                {
                    Directory.Move(existingCacheDir, backupDir);
                    _logger.LogInformation("[ImprovedService] Ancien cache sauvegardé dans : {Backup}", backupDir);
                }

                try
                {
                    // Copier le cache temporaire vers le dossier principal
                    if (Directory.Exists(temporaryCacheDir))
                    {
                        // If the temporary cache directory is missing, nothing is copied and the
                        // target directory is not recreated. Once the backup is removed, the
                        // record set then has no cache directory.
                        Directory.CreateDirectory(existingCacheDir);
                        
                        // Copier tous les fichiers
                        var files = Directory.GetFiles(temporaryCacheDir, "*", SearchOption.AllDirectories);
                        foreach (var sourceFile in files)
                        {
                            // Using the path relative to the temporary root keeps subfolders. For
                            // example, tmp\img\a.jpg is copied to existing\img\a.jpg, and its
                            // folder is created first.
                            var relativePath = Path.GetRelativePath(temporaryCacheDir, sourceFile);
                            var destFile = Path.Combine(existingCacheDir, relativePath);
                            var destDir = Path.GetDirectoryName(destFile);
                            
                            if (!Directory.Exists(destDir))
                            {
                                Directory.CreateDirectory(destDir!);
                            }
                            
                            // Overwrite is allowed, although the target directory starts empty
                            // because the old content was moved to the backup.
                            File.Copy(sourceFile, destFile, true);
                        }
                        
                        _logger.LogInformation("[ImprovedService] Cache copié de {Source} vers {Dest}", temporaryCacheDir, existingCacheDir);
                    }

                    // Mise à jour des informations en base de données
                    await _recordsetRepo.UpdateLastFetchAsync(recordSetId);
                    
                    // Suppression du RecordSet temporaire
                    await DeleteRecordSetAsync(temporaryRecordSetId);
                    
                    // Suppression du backup après succès
                    if (Directory.Exists(backupDir))
                    {
                        // A backup that cannot be deleted is only logged; the replacement still
                        // reports success and the backup folder stays on disk.
                        try
                        {
                            Directory.Delete(backupDir, true);
                            _logger.LogInformation("[ImprovedService] Backup supprimé : {Backup}", backupDir);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "[ImprovedService] Impossible de supprimer le backup : {Backup}", backupDir);
                        }
                    }

                    return new RecordSetOperationResult
                    {
                        Success = true,
                        Message = $"RecordSet #{recordSetId} mis à jour avec succès",
                        RecordSetId = recordSetId
                    };
                }
                catch (Exception)
                {
                    // En cas d'erreur, restaurer l'ancien cache
                    if (Directory.Exists(backupDir))
                    {
                        // The partially filled target is removed first because Directory.Move
                        // needs the destination to be absent.
                        if (Directory.Exists(existingCacheDir))
                        {
                            Directory.Delete(existingCacheDir, true);
                        }
                        Directory.Move(backupDir, existingCacheDir);
                        _logger.LogInformation("[ImprovedService] Backup restauré suite à l'erreur");
                    }
                    
                    // Rethrowing lets the outer catch log the error and return Success false with
                    // the original message once the old cache is back in place.
                    throw;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[ImprovedService] Erreur lors du remplacement du RecordSet {RecordSetId} par {TemporaryId}", recordSetId, temporaryRecordSetId);
                return new RecordSetOperationResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        // ========================================
        // IMPLÉMENTATION MULTI-TENANT - ACCÈS ET PERMISSIONS
        // ========================================

        /// <summary>
        /// Vérifie si un MediaRoot peut accéder à un RecordSet donné
        /// </summary>
        public async Task<bool> CanUserAccessRecordSetAsync(int userMediaRootId, int recordSetId)
        {
            // Checks in order: missing gives false, inactive gives false, public gives true, and
            // private gives true only for the owning MediaRoot. For example, a private set with
            // MediaRootId 4 allows user root 4 and refuses 5. Errors give false.
            try
            {
                // Récupérer le RecordSet directement
                var recordSet = await _recordsetRepo.GetRecordSetByIdAsync(recordSetId);
                
                if (recordSet == null)
                {
                    _logger.LogWarning("Tentative d'accès à RecordSet inexistant {RecordSetId} par MediaRoot {MediaRootId}",
                        recordSetId, userMediaRootId);
                    return false;
                }

                if (!recordSet.IsActive)
                {
                    _logger.LogInformation("Accès refusé - RecordSet {RecordSetId} inactif", recordSetId);
                    return false;
                }

                // Si le RecordSet est public, tout le monde peut y accéder
                if (!recordSet.IsPrivate)
                {
                    _logger.LogDebug("Accès autorisé - RecordSet {RecordSetId} public", recordSetId);
                    return true;
                }

                // Si le RecordSet est privé, vérifier que c'est le bon MediaRoot
                var hasAccess = recordSet.MediaRootId == userMediaRootId;
                
                if (!hasAccess)
                {
                    _logger.LogWarning("Accès non autorisé - MediaRoot {UserMediaRootId} a tenté d'accéder au RecordSet privé {RecordSetId} (MediaRoot requis: {RequiredMediaRootId})",
                        userMediaRootId, recordSetId, recordSet.MediaRootId);
                }
                else
                {
                    _logger.LogInformation("Accès autorisé - RecordSet privé {RecordSetId} pour MediaRoot {MediaRootId}",
                        recordSetId, userMediaRootId);
                }

                return hasAccess;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la vérification d'accès au RecordSet {RecordSetId}", recordSetId);
                return false;
            }
        }

        /// <summary>
        /// Récupère les RecordSets accessibles pour un MediaRoot
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetRecordSetsByMediaRootAsync(int mediaRootId)
        {
            // Repository errors give an empty list, which callers cannot tell apart from a
            // MediaRoot with no record sets.
            try
            {
                var recordSets = await _recordsetRepo.GetByMediaRootIdAsync(mediaRootId);
                return recordSets;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la récupération des RecordSets pour MediaRoot {MediaRootId}", mediaRootId);
                return new List<RecordSetCacheModel>();
            }
        }

        /// <summary>
        /// Crée un RecordSet privé spécialisé MediaRoot
        /// </summary>
        public async Task<RecordSetOperationResult> CreatePrivateRecordSetAsync(
            string title,
            string sourceUrl,
            string sourceType,
            int mediaRootId,
            string mediaRootPath,
            int creatorUserId)
        {
            try
            {
                // Validation sécurité MediaRootPath
                if (!_pathService.ValidateMediaRootPath(mediaRootPath))
                {
                    _logger.LogError("MediaRootPath dangereux détecté: {Path} pour MediaRootId: {MediaRootId}", 
                        mediaRootPath, mediaRootId);
                    return new RecordSetOperationResult
                    {
                        Success = false,
                        ErrorMessage = "Chemin MediaRoot invalide"
                    };
                }

                // Génération d'un hash de l'URL pour l'unicité
                var urlHash = ComputeUrlHash(sourceUrl);

                // Création du RecordSet dans la base via le repository simple
                var recordSetId = await _recordsetRepo.CreateRecordSetAsync(sourceUrl, urlHash, "", sourceType, 15);
                
                // A non-positive id from the repository is treated as failed creation; nothing
                // else has been written at this point.
                if (recordSetId <= 0)
                {
                    return new RecordSetOperationResult
                    {
                        Success = false,
                        ErrorMessage = "Échec de la création du RecordSet"
                    };
                }

                // Récupération du RecordSet créé pour mise à jour multi-tenant
                var recordSet = await _recordsetRepo.GetRecordSetByIdAsync(recordSetId);
                if (recordSet == null)
                {
                    return new RecordSetOperationResult
                    {
                        Success = false,
                        ErrorMessage = "RecordSet créé mais introuvable"
                    };
                }

                // Mise à jour pour en faire un RecordSet privé
                recordSet.Title = title;
                // The model is updated in memory before the cache path is computed from it, so the
                // path service receives the private flag, the MediaRoot id and the path.
                recordSet.IsPrivate = true;
                recordSet.MediaRootId = mediaRootId;
                recordSet.MediaRootPath = mediaRootPath;
                recordSet.CreatorUserId = creatorUserId;
                recordSet.IsActive = true;
                // A false return stops here, and the row created above stays in the repository.
                if (!await _recordsetRepo.UpdatePrivateRecordSetAsync(recordSetId, title, mediaRootId, mediaRootPath, creatorUserId))
                {
                    return new RecordSetOperationResult
                    {
                        Success = false,
                        ErrorMessage = "RecordSet créé mais non rendu privé"
                    };
                }

                // Création du dossier spécifique dans MediaRootPath
                var cacheDir = _pathService.GetRecordSetCachePath(recordSet, _configuration.MediasDir);
                // CreateDirectory does nothing when the directory already exists, and it creates
                // any missing parent folders.
                Directory.CreateDirectory(cacheDir);

                // Mise à jour de la base via repository étendu
                await _recordsetRepo.UpdateCachePathAsync(recordSetId, cacheDir);

                _logger.LogInformation("RecordSet privé {RecordSetId} créé avec succès pour MediaRoot {MediaRootId} par User {UserId}",
                    recordSetId, mediaRootId, creatorUserId);

                return new RecordSetOperationResult
                {
                    Success = true,
                    RecordSetId = recordSetId,
                    Message = "RecordSet privé créé avec succès"
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur création RecordSet privé");
                return new RecordSetOperationResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Récupère les RecordSets publics mis en avant
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetFeaturedRecordSetsAsync()
        {
            // Errors give an empty list, the same as having no featured record sets.
            try
            {
                var featuredRecordSets = await _recordsetRepo.GetFeaturedAsync();
                return featuredRecordSets;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la récupération des RecordSets featured");
                return new List<RecordSetCacheModel>();
            }
        }

        /// <summary>
        /// Met à jour un RecordSet pour le mettre en avant (admin uniquement)
        /// </summary>
        public async Task<bool> SetFeaturedAsync(int recordSetId, bool isFeatured, int? displayOrder = null, int? userId = null)
        {
            // Missing or private record sets are refused, so only public record sets can be
            // featured or unfeatured.
            try
            {
                var recordSet = await _recordsetRepo.GetRecordSetByIdAsync(recordSetId);
                if (recordSet == null || recordSet.IsPrivate)
                {
                    _logger.LogWarning("Tentative de mise en avant d'un RecordSet invalide ou privé: {RecordSetId}", recordSetId);
                    return false;
                }

                recordSet.IsFeatured = isFeatured;
                // The order is always replaced by displayOrder, even when unfeaturing, while the
                // date and the user are cleared. For example, SetFeaturedAsync(3, false, 2) stores
                // order 2 with a null date.
                recordSet.FeaturedOrder = displayOrder;
                recordSet.FeaturedDate = isFeatured ? DateTime.UtcNow : null;
                recordSet.FeaturedByUserId = isFeatured ? userId : null;
                // Success depends only on the repository's boolean. The model changes above are
                // not used elsewhere once this method returns.
                if (!await _recordsetRepo.UpdateFeaturedAsync(recordSetId, recordSet.IsFeatured, recordSet.FeaturedOrder, recordSet.FeaturedDate, recordSet.FeaturedByUserId))
                {
                    return false;
                }

                _logger.LogInformation("RecordSet {RecordSetId} {Action} par User {UserId}",
                    recordSetId, isFeatured ? "mis en avant" : "retiré de la mise en avant", userId);

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la mise en avant du RecordSet {RecordSetId}", recordSetId);
                return false;
            }
        }

        #region Classes privées

        /// <summary>
        /// SHA-256 over the UTF-8 bytes gives 32 bytes, and Base64 turns them into a 44-character
        /// string. URLs that differ only in case or a trailing slash give different hashes.
        /// </summary>
        private string ComputeUrlHash(string url)
        {
            // Hash SHA256 pour l'unicité
            using var sha256 = System.Security.Cryptography.SHA256.Create();
            var bytes = System.Text.Encoding.UTF8.GetBytes(url);
            var hash = sha256.ComputeHash(bytes);
            return Convert.ToBase64String(hash);
        }

        /// <summary>
        /// Item shape for the XML fallback preview, where images are found by position rather than
        /// stored on the item.
        /// </summary>
        private class RssPreviewItem
        {
            public string Title { get; set; } = "";
            public string Description { get; set; } = "";
        }

        private class CachePreviewItem
        {
            public string Title { get; set; } = "";
            public string Description { get; set; } = "";
            /// <summary>
            /// An empty string means no image was found; the preview treats it the same as a path
            /// whose file is missing.
            /// </summary>
            public string ImagePath { get; set; } = "";
        }

        /// <summary>
        /// Target of config.json deserialisation; these defaults apply when the file omits a
        /// property.
        /// </summary>
        private class RecordSetConfigData
        {
            public string Mode { get; set; } = "simple";
            public string AccessLevel { get; set; } = "public";
        }

        #endregion
    }
}
