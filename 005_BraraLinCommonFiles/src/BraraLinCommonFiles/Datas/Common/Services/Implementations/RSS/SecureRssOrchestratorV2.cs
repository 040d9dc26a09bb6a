/*
 * Runs a feed through an ordered list of processing steps, which are resolved from the service
 * provider once at construction and share one RssProcessingContext per call. The refresh,
 * validation, preview and compatibility methods each build an RssProcessingRequest and pass it to
 * ProcessRssFeedAsync. Refresh and preview take the URL from stored metadata, while validation and
 * the compatibility overload take it from their arguments. Each method then reshapes the returned
 * RssProcessingResult. A failed step records an error and stops the loop unless the step asks to
 * continue. The result fields for success are filled only when no error was recorded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces.RSS;
using BraraLinCommonFiles.Datas.Common.Services.Implementations.RSS.Pipeline;
using BraraLinCommonFiles.Datas.Common.Services.Implementations.RSS.Pipeline.Steps;
using BraraLinCommonFiles.Models.RSS;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations.RSS
{
    /// <summary>
    /// Orchestrateur RSS sécurisé avec pipeline modulaire
    /// ✅ SÉCURITÉ : assainissement HTML, validation, plugins
    /// ✅ MODULARITÉ : 7 étapes indépendantes avec gestion d'erreurs
    /// </summary>
    public class SecureRssOrchestratorV2 : IRssOrchestrator
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IRssPersistenceService _persistenceService;
        private readonly ILogger<SecureRssOrchestratorV2> _logger;
        /// <summary>
        /// Sorted by each step's Order, so the listing order in InitializePipeline decides
        /// execution only between steps with equal Order, because OrderBy is stable.
        /// </summary>
        private readonly List<IRssProcessingStep> _pipeline;

        public SecureRssOrchestratorV2(
            IServiceProvider serviceProvider,
            IRssPersistenceService persistenceService,
            ILogger<SecureRssOrchestratorV2> logger)
        {
            // All three dependencies are required, and a null one throws ArgumentNullException
            // before any step is resolved.
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _persistenceService = persistenceService ?? throw new ArgumentNullException(nameof(persistenceService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            
            // Initialisation pipeline
            _pipeline = InitializePipeline();
        }

        /// <summary>
        /// Initialise le pipeline des étapes de traitement
        /// </summary>
        private List<IRssProcessingStep> InitializePipeline()
        {
            // GetRequiredService throws if any step type is not registered, so construction fails
            // instead of running with a shorter pipeline.
            var steps = new List<IRssProcessingStep>
            {
                _serviceProvider.GetRequiredService<SecurityValidationStep>(),
                _serviceProvider.GetRequiredService<MappingDetectionStep>(),
                _serviceProvider.GetRequiredService<PluginApplicationStep>(),
                _serviceProvider.GetRequiredService<TransformationStep>(),
                _serviceProvider.GetRequiredService<HtmlSanitizationStep>(),
                _serviceProvider.GetRequiredService<MediaProcessingStep>(),
                _serviceProvider.GetRequiredService<PersistenceStep>()
            };
            
            return steps.OrderBy(s => s.Order).ToList();
        }

        /// <summary>
        /// Traite un flux RSS complet avec pipeline modulaire
        /// </summary>
        public async Task<RssProcessingResult> ProcessRssFeedAsync(RssProcessingRequest request)
        {
            // Returns before the stopwatch starts and with an empty error list, because
            // CreateErrorResult gets no extra arguments.
            if (request == null || string.IsNullOrWhiteSpace(request.Url))
            {
                return CreateErrorResult("Requête invalide ou URL manquante");
            }

            var stopwatch = Stopwatch.StartNew();
            
            // One context per call carries the request and whatever each step produces for the
            // steps after it.
            var context = new RssProcessingContext
            {
                Request = request,
                StartTime = DateTime.UtcNow
            };
            
            // The result takes the context's Statistics object, so counters the steps update show
            // up in the result, in BuildSuccessMessage and in the final log line.
            var result = new RssProcessingResult
            {
                Statistics = context.Statistics
            };

            try
            {
                _logger.LogInformation($"[SECURE_RSS_V2] Début traitement - URL: {request.Url}, Mode: {request.Mode}");

                // Exécution du pipeline
                foreach (var step in _pipeline)
                {
                    // Each step decides from the current context whether it applies, and a skipped
                    // step is only logged at debug level.
                    if (step.CanSkip(context))
                    {
                        _logger.LogDebug($"[SECURE_RSS_V2] Skip étape: {step.StepName}");
                        continue;
                    }

                    _logger.LogInformation($"[SECURE_RSS_V2] Exécution étape: {step.StepName}");
                    
                    // An exception thrown by a step is not turned into a step result; it ends the
                    // loop and goes to the catch below.
                    var stepResult = await step.ExecuteAsync(context);
                    
                    if (!stepResult.Success)
                    {
                        _logger.LogError($"[SECURE_RSS_V2] Échec étape {step.StepName}: {stepResult.Message}");
                        
                        result.Success = false;
                        result.Message = $"Échec à l'étape '{step.StepName}': {stepResult.Message}";
                        // Errors gets the step's ErrorCode, or its Message when there is no code.
                        // If ContinuePipeline lets later steps run, a later failure overwrites
                        // Message, so Message names the last failing step while Errors keeps every
                        // failure.
                        result.Errors.Add(stepResult.ErrorCode ?? stepResult.Message);
                        
                        if (!stepResult.ContinuePipeline)
                        {
                            break;
                        }
                        // Sinon continue vers l'étape suivante
                    }
                    else
                    {
                        _logger.LogInformation($"[SECURE_RSS_V2] Étape {step.StepName} réussie en {stepResult.ElapsedMilliseconds}ms");
                    }
                }

                // Construit le résultat final si succès
                if (!result.Errors.Any())
                {
                    // Success is decided by an empty Errors list. Context warnings are appended
                    // afterwards whether or not the run succeeded, but they are not appended when
                    // an exception occurs.
                    result.Success = true;
                    result.RecordSetId = context.RecordSetId;
                    result.Message = BuildSuccessMessage(context);
                    // Items are mapped only when a transform exists. ImageUrl takes the first
                    // media entry with a non-empty URL, so media with URLs "" and "a.jpg" give
                    // "a.jpg".
                    result.Items = context.Transform?.Items.Select(i => new Models.Shared.PreviewItem
                    {
                        Title = i.Title,
                        Description = i.Description,
                        Link = i.Link,
                        PublishDate = i.PublishDate,
                        ImageUrl = i.Media.FirstOrDefault(m => !string.IsNullOrEmpty(m.Url))?.Url
                    }).ToList() ?? new List<Models.Shared.PreviewItem>();
                }

                // Ajoute les warnings
                result.Warnings.AddRange(context.Warnings);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"[SECURE_RSS_V2] Erreur inattendue");
                
                result.Success = false;
                result.Message = $"Erreur inattendue: {ex.Message}";
                // ex.ToString() places the full exception text, including its stack trace, in
                // Errors.
                result.Errors.Add(ex.ToString());
            }
            finally
            {
                // Runs on success, on failure and on exception, so ProcessingTimeMs covers only
                // the pipeline and not the early return for invalid requests.
                stopwatch.Stop();
                result.Statistics.ProcessingTimeMs = stopwatch.ElapsedMilliseconds;
                
                _logger.LogInformation($"[SECURE_RSS_V2] Traitement terminé - " +
                    $"Succès: {result.Success}, RecordSet: {result.RecordSetId}, " +
                    $"Items: {result.Statistics.ItemsProcessed}, Temps: {stopwatch.ElapsedMilliseconds}ms");
            }

            return result;
        }

        /// <summary>
        /// Rafraîchit un flux RSS existant
        /// </summary>
        public async Task<RssProcessingResult> RefreshRssFeedAsync(int recordSetId, RefreshOptions options = null)
        {
            // A null options argument falls back to a default RefreshOptions, so the copies below
            // never dereference null.
            options ??= new RefreshOptions();

            _logger.LogInformation($"[SECURE_RSS_V2] Rafraîchissement RecordSet {recordSetId}");

            try
            {
                // Charge les métadonnées existantes
                var metadata = await _persistenceService.LoadMetadataAsync(recordSetId);
                // An unknown RecordSet ends the refresh with a message and no error codes.
                if (metadata == null)
                {
                    return CreateErrorResult($"RecordSet {recordSetId} introuvable");
                }

                // Construit la requête de refresh
                var request = new RssProcessingRequest
                {
                    Url = metadata.SourceUrl,
                    Encoding = metadata.Encoding,
                    Mode = ProcessingMode.Update,
                    ExistingRecordSetId = recordSetId,
                    DownloadMedia = options.DownloadMedia,
                    MaxItems = options.MaxItems,
                    PreserveRecentFiles = options.PreserveRecentFiles
                };

                // Reuses the stored URL and encoding in Update mode against the same RecordSet.
                // Exceptions inside the pipeline are already turned into a result there, so the
                // catch below mostly sees failures from loading the metadata.
                return await ProcessRssFeedAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"[SECURE_RSS_V2] Erreur rafraîchissement RecordSet {recordSetId}");
                // The exception message is passed twice, once as the summary text and once as the
                // only entry in Errors.
                return CreateErrorResult($"Erreur rafraîchissement: {ex.Message}", ex.Message);
            }
        }

        /// <summary>
        /// Valide un flux RSS sans le persister
        /// </summary>
        public async Task<RssValidationResult> ValidateFeedAsync(string url, string encoding = null)
        {
            try
            {
                _logger.LogInformation($"[SECURE_RSS_V2] Validation flux - URL: {url}");

                var request = new RssProcessingRequest
                {
                    Url = url,
                    Encoding = encoding,
                    Mode = ProcessingMode.ValidateOnly
                };

                // The ValidateOnly mode travels in the request, and each step's CanSkip decides
                // what that mode leaves out.
                var result = await ProcessRssFeedAsync(request);
                
                var validationResult = new RssValidationResult
                {
                    IsValid = result.Success
                };
                
                // Only the error strings are copied, all under the same code; warnings and
                // statistics are dropped. A blank URL gives IsValid false with no errors, because
                // the early return in ProcessRssFeedAsync adds none.
                if (!result.Success)
                {
                    foreach (var error in result.Errors)
                    {
                        validationResult.AddError("VALIDATION_ERROR", error);
                    }
                }

                return validationResult;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"[SECURE_RSS_V2] Erreur validation flux {url}");
                
                var validationResult = new RssValidationResult
                {
                    IsValid = false
                };
                
                validationResult.AddError("VALIDATION_ERROR", $"Erreur validation: {ex.Message}");
                return validationResult;
            }
        }

        /// <summary>
        /// Génère un aperçu rapide d'un flux existant
        /// </summary>
        public async Task<RssPreviewResult> GeneratePreviewAsync(int recordSetId, int maxItems = 10)
        {
            try
            {
                _logger.LogInformation($"[SECURE_RSS_V2] Génération preview RecordSet {recordSetId}");

                // Charge les métadonnées pour reconstituer la requête
                var metadata = await _persistenceService.LoadMetadataAsync(recordSetId);
                if (metadata == null)
                {
                    return new RssPreviewResult
                    {
                        Success = false,
                        ErrorMessage = $"RecordSet {recordSetId} introuvable"
                    };
                }

                // Preview never downloads media and passes the caller's limit, 10 by default, as
                // MaxItems.
                var request = new RssProcessingRequest
                {
                    Url = metadata.SourceUrl,
                    Encoding = metadata.Encoding,
                    Mode = ProcessingMode.Preview,
                    ExistingRecordSetId = recordSetId,
                    MaxItems = maxItems,
                    DownloadMedia = false // Pas de téléchargement en preview
                };

                var result = await ProcessRssFeedAsync(request);
                
                // After an early failure Items is whatever RssProcessingResult initializes it to.
                return new RssPreviewResult
                {
                    Success = result.Success,
                    Items = result.Items,
                    ErrorMessage = result.Success ? null : result.Message,
                    TotalItems = result.Items.Count,
                    RecordSetId = recordSetId
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"[SECURE_RSS_V2] Erreur génération preview {recordSetId}");
                
                return new RssPreviewResult
                {
                    Success = false,
                    ErrorMessage = $"Erreur preview: {ex.Message}"
                };
            }
        }

        // === MÉTHODES DE COMPATIBILITÉ AVEC ANCIENNE INTERFACE ===

        /// <summary>
        /// Méthode de compatibilité pour l'ancienne interface
        /// </summary>
        public async Task<RssProcessingResult> ProcessRssFeedAsync(string url, int recordSetId, RssProcessingOptions options = null)
        {
            _logger.LogInformation("[SECURE_RSS_V2] Appel méthode de compatibilité");
            
            // The compatibility overload always uses Update mode and always preserves recent
            // files. It downloads media and caps the run at 10 items unless options say otherwise.
            var request = new RssProcessingRequest
            {
                Url = url,
                ExistingRecordSetId = recordSetId,
                Mode = ProcessingMode.Update,
                DownloadMedia = options?.DownloadMedia ?? true,
                MaxItems = options?.MaxItems ?? 10,
                Encoding = options?.Encoding,
                PreserveRecentFiles = true
            };

            return await ProcessRssFeedAsync(request);
        }

        // === MÉTHODES UTILITAIRES PRIVÉES ===

        private RssProcessingResult CreateErrorResult(string message, params string[] errors)
        {
            // Gets a fresh statistics object because no context exists on these paths; errors may
            // be empty.
            var result = new RssProcessingResult
            {
                Success = false,
                Message = message,
                Statistics = new ProcessingStatistics()
            };
            
            result.Errors.AddRange(errors);
            return result;
        }

        private string BuildSuccessMessage(RssProcessingContext context)
        {
            // Reads the counters that the steps wrote into the shared statistics during the run.
            var itemsCount = context.Statistics.ItemsProcessed;
            var mediaCount = context.Statistics.MediaDownloaded;
            
            return $"Flux traité avec succès (SÉCURISÉ V2) - {itemsCount} items, {mediaCount} médias";
        }
    }
}
