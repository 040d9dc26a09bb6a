using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Mvc;
using IAMS.Middlewares.UserMgt.Interfaces;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using BraraLinCommonFiles.Datas.Common.Middleware.Medias.Interfaces;
using BraraLinCommonFiles.Models.Response;
using BraraLinWebApi.Services;
using BraraLinWebApi.Filters;
using Microsoft.AspNetCore.Authorization;
using BraraLinCommonFiles.Models.Medias.DTOs;
using BraraLinWebApi.Extensions;

namespace BraraLinWebApi.Controllers.MediaControllers
{
    /// <summary>
    /// Base générique pour tous les contrôleurs de type média
    /// </summary>
    public abstract class GenericMediaController : MediaControllerBase
    {
        protected readonly int _typeId;
        protected readonly string _mediaTypeName;
        
        // Propriété pour suivre les endpoints pris en charge par ce contrôleur
        protected readonly HashSet<string> _supportedEndpoints;

        public GenericMediaController(
            IViewBagService viewBagService,
            ILogger<MediaControllerBase> logger,
            IMediaService mediaService,
            int typeId,
            string mediaTypeName,
            HashSet<string> supportedEndpoints = null)
            : base(viewBagService, logger, mediaService)
        {
            // The type id is passed to every media service call, or checked against the item it
            // answers, so one controller only ever sees items of its own media type.
            _typeId = typeId;
            _mediaTypeName = mediaTypeName;
            
            // Définir explicitement le type de média dès l'initialisation
            SetMediaType(_mediaTypeName);

            // Si aucun ensemble d'endpoints n'est fourni, on utilise l'ensemble standard
            _supportedEndpoints = supportedEndpoints ?? new HashSet<string>
            {
                "GetRootItems",
                "SearchFolders",
                "SearchFiles",
                "GetFolderContent",
                "GetFolder",
                "GetFile",
                "GetFileMetadata",
                "GetSummary"
            };
        }

        /// <summary>
        /// Vérifie si un endpoint est pris en charge par ce contrôleur
        /// </summary>
        protected bool IsEndpointSupported(string endpointName)
        {
            // Endpoint names are matched by exact, case-sensitive string. A name misspelled in a
            // subtype's set silently disables that endpoint, and the action then answers 405.
            return _supportedEndpoints.Contains(endpointName);
        }

        /// <summary>
        /// Retourne une réponse d'erreur pour les endpoints non supportés
        /// </summary>
        protected ActionResult EndpointNotSupported(string endpointName)
        {
            // Disabled endpoints answer 405 with the same { success, message } shape as the other
            // errors, so clients can read every failure the same way.
            return StatusCode(405, new { success = false, message = $"The endpoint {endpointName} is not supported for {_mediaTypeName}" });
        }

        /// <summary>
        /// Récupère le contenu racine (dossiers et fichiers niveau racine)
        /// </summary>
        [HttpGet]
        [Authorize]
        [ProducesResponseType(200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(405)]
        public virtual async Task<ActionResult> GetRootItems()
        {
            if (!IsEndpointSupported("GetRootItems"))
            {
                return EndpointNotSupported("GetRootItems");
            }
            
            // A directory id of 0 asks for the top level of the library. The last argument is a
            // log label that names the media type, for example "GetVideos" when the type name is
            // "Videos".
            return await ProcessMediaRequest(0, _typeId, 0, $"Get{_mediaTypeName}", null);
        }

        /// <summary>
        /// Récupère le contenu d'un dossier par son ID
        /// </summary>
        [HttpGet("folder/{directoryId}/content")]
        [Authorize]
        [ProducesResponseType(200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [ProducesResponseType(405)]
        public virtual async Task<ActionResult> GetFolderContent(int directoryId)
        {
            if (!IsEndpointSupported("GetFolderContent"))
            {
                return EndpointNotSupported("GetFolderContent");
            }
            
            // This is the same call as GetRootItems, except that the route id picks the directory.
            // The id is also written into the log label.
            return await ProcessMediaRequest(directoryId, _typeId, 0, $"Get{_mediaTypeName}FolderContent({directoryId})", null);
        }

        /// <summary>
        /// Récupère les informations d'un dossier par son ID
        /// </summary>
        [HttpGet("folder/{directoryId}")]
        [Authorize]
        [ProducesResponseType(typeof(MediaBasicDto), 200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [ProducesResponseType(405)]
        public virtual async Task<ActionResult> GetFolder(int directoryId)
        {
            if (!IsEndpointSupported("GetFolder"))
            {
                return EndpointNotSupported("GetFolder");
            }
            
            // Utilisation de la méthode d'extension ProcessMediaItemRequest
            return await this.ProcessMediaItemRequest<MediaBasicDto>(
                directoryId, 
                _typeId,
                true, // isFolder = true
                $"Get{_mediaTypeName}Folder",
                mediaProperties => MapToMediaBasicDto(mediaProperties));
        }

        /// <summary>
        /// Récupère les informations d'un fichier par son ID
        /// </summary>
        [HttpGet("file/{fileId}")]
        [Authorize]
        [ProducesResponseType(typeof(MediaBasicDto), 200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [ProducesResponseType(405)]
        public virtual async Task<ActionResult> GetFile(int fileId)
        {
            if (!IsEndpointSupported("GetFile"))
            {
                return EndpointNotSupported("GetFile");
            }
            
            // Utilisation de la méthode d'extension ProcessMediaItemRequest
            return await this.ProcessMediaItemRequest<MediaBasicDto>(
                fileId, 
                _typeId,
                false, // isFolder = false
                $"Get{_mediaTypeName}File",
                mediaProperties => MapToMediaBasicDto(mediaProperties));
        }

        /// <summary>
        /// Récupère les métadonnées détaillées d'un fichier par son ID
        /// </summary>
        [HttpGet("file/{fileId}/metadata")]
        [Authorize]
        [ProducesResponseType(typeof(MediaMetadataDto), 200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [ProducesResponseType(405)]
        public virtual async Task<ActionResult> GetFileMetadata(int fileId)
        {
            if (!IsEndpointSupported("GetFileMetadata"))
            {
                return EndpointNotSupported("GetFileMetadata");
            }
            
            // Utilisation de la méthode d'extension ProcessMediaItemRequest
            return await this.ProcessMediaItemRequest<MediaMetadataDto>(
                fileId, 
                _typeId,
                false, // isFolder = false
                $"Get{_mediaTypeName}FileMetadata",
                mediaProperties => MapToMediaMetadataDto(mediaProperties));
        }

        /// <summary>
        /// Récupère un résumé adapté à la consultation par l'IA
        /// </summary>
        [HttpGet("summary")]
        [Authorize]
        [ProducesResponseType(200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(405)]
        public virtual async Task<ActionResult> GetSummary()
        {
            if (!IsEndpointSupported("GetSummary"))
            {
                return EndpointNotSupported("GetSummary");
            }
            
            try
            {
                // A null view bag means authentication failed, and that case is answered with 401
                // before any media lookup.
                var viewBag = await AuthenticateAndGetViewBag($"Get{_mediaTypeName}Summary");
                if (viewBag == null)
                    return Unauthorized(new { success = false, message = "Non autorisé" });

                // Récupérer les dossiers et fichiers de premier niveau
                var mediaItems = await _mediaService.getMediasFromUserId(viewBag.tvtUser, 0, _typeId, 0, 0);
                
                // Filtrer les dossiers et fichiers pour obtenir uniquement les informations essentielles
                var folders = mediaItems
                    .Where(i => i.dirType == 1) // Dossiers
                    .Select(dir => new
                    {
                        id = dir.id,
                        name = dir.text,
                        hasSubItems = dir.hasItems,
                        count = 0
                    })
                    .ToList();

                // dirType 1 marks folders and dirType 0 marks files. Items with any other dirType
                // are left out of both lists, so totalFolders plus totalFiles can be lower than
                // the number of items returned.
                var files = mediaItems
                    .Where(i => i.dirType == 0) // Fichiers
                    .Select(file => new
                    {
                        id = file.id,
                        name = file.text,
                        type = Path.GetExtension(file.text).TrimStart('.')
                    })
                    .ToList();

                // The folder count is always 0 here because no folder contents are fetched. Only
                // files get a sample, capped at 5, while totalFiles still counts every top-level
                // file. For example, 12 files give totalFiles = 12 and sampleFiles with 5 entries.
                var summary = new
                {
                    mediaType = _mediaTypeName,
                    totalFolders = folders.Count,
                    totalFiles = files.Count,
                    folders = folders,
                    // Envoyer les 5 premiers fichiers comme exemples
                    sampleFiles = files.Take(5).ToList(),
                    availableActions = GetSupportedEndpointsInfo()
                };

                // availableActions lists only the enabled endpoints, so a caller is never pointed
                // at a route that would answer 405.
                return Ok(summary);
            }
            catch (Exception ex)
            {
                // Exceptions are handled by the shared handler under the same label as the
                // authentication call.
                return HandleException(ex, $"Get{_mediaTypeName}Summary");
            }
        }

        /// <summary>
        /// Retourne les informations sur les endpoints supportés par ce contrôleur
        /// </summary>
        protected object GetSupportedEndpointsInfo()
        {
            // Ces informations aident l'IA à comprendre les actions disponibles
            var supportedActions = new Dictionary<string, string>();
            
            // Keys are added only for enabled endpoints. Each key is added at most once, so
            // Dictionary.Add cannot throw on a duplicate key.
            if (IsEndpointSupported("GetFolderContent"))
            {
                // The doubled braces escape the interpolation, so the text keeps a literal
                // {directoryId} placeholder for the caller to fill in.
                supportedActions.Add("getSubdirectories", 
                    $"Pour accéder au contenu d'un répertoire, appelez /{_mediaTypeName}/folder/{{directoryId}}/content");
            }
            
            if (IsEndpointSupported("GetFileMetadata"))
            {
                supportedActions.Add("getFileDetails", 
                    $"Pour obtenir les détails d'un fichier, appelez /{_mediaTypeName}/file/{{fileId}}/metadata");
            }
            
            if (IsEndpointSupported("SearchFolders"))
            {
                supportedActions.Add("searchFolders", 
                    $"Pour rechercher des dossiers par nom, appelez /{_mediaTypeName}/folder/search?term={{searchTerm}}");
            }
            
            if (IsEndpointSupported("SearchFiles"))
            {
                supportedActions.Add("searchFiles", 
                    $"Pour rechercher des fichiers par nom, appelez /{_mediaTypeName}/file/search?term={{searchTerm}}");
            }

            // Root items, folder and file info are not listed here, even when they are enabled.
            return supportedActions;
        }

        /// <summary>
        /// Recherche des dossiers par  nom
        /// </summary>
        [HttpGet("folder/search")]
        [Authorize]
        [ProducesResponseType(200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(405)]
        public virtual async Task<ActionResult> SearchFolders([FromQuery] string term)
        {
            if (!IsEndpointSupported("SearchFolders"))
            {
                return EndpointNotSupported("SearchFolders");
            }
            
            try
            {
                // The search term goes into the log label as given, including a null or empty
                // term.
                var viewBag = await AuthenticateAndGetViewBag($"Search{_mediaTypeName}Folders({term})");
                if (viewBag == null)
                    return Unauthorized(new { success = false, message = "Non autorisé" });

                // The response format depends on whether the request comes through AI access. The
                // same matched items are then shaped differently for an AI caller than for others.
                string format = DetermineResponseFormat(viewBag.IsAIAccess);

                // Recherche par nom
                var mediaItems = await _mediaService.searchMediasByNameAsync(viewBag.tvtUser, term, _typeId);

                // Filtrer pour ne garder que les dossiers
                mediaItems = mediaItems.Where(item => item.dirType == 1).ToList();

                // The count is taken after filtering to folders, so it matches what the caller
                // receives.
                AjouteDebug($"Search{_mediaTypeName}Folders({term}) result count: {mediaItems.Count}");

                // Utilisation de la nouvelle méthode unifiée
                return FormatAndReturnResponse(mediaItems, format);
            }
            catch (Exception ex)
            {
                return HandleException(ex, $"Search{_mediaTypeName}Folders");
            }
        }

        /// <summary>
        /// Recherche des fichiers par  nom
        /// </summary>
        [HttpGet("file/search")]
        [Authorize]
        [ProducesResponseType(200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(405)]
        public virtual async Task<ActionResult> SearchFiles([FromQuery] string term, 
            [FromQuery] bool includeSubdir = false, 
            [FromQuery] int level = 0, 
            [FromQuery] int createDateMode = 0)
        {
            // includeSubdir, level and createDateMode pass straight to the service without checks.
            // Their defaults (false, 0, 0) apply when the query string leaves them out.
            if (!IsEndpointSupported("SearchFiles"))
            {
                return EndpointNotSupported("SearchFiles");
            }
            
            try
            {
                var viewBag = await AuthenticateAndGetViewBag($"Search{_mediaTypeName}Files({term})");
                if (viewBag == null)
                    return Unauthorized(new { success = false, message = "Non autorisé" });

                // This follows the same format rule as SearchFolders, so both searches shape their
                // results the same way.
                string format = DetermineResponseFormat(viewBag.IsAIAccess);

                // Recherche plus avancée incluant filtres optionnels
                var mediaItems = await _mediaService.searchMedias(viewBag.tvtUser, _typeId, 
                                     level, term, includeSubdir, 0, createDateMode);

                // Filtrer pour ne garder que les fichiers
                mediaItems = mediaItems.Where(item => item.dirType == 0).ToList();

                // The count is taken after filtering to files, so it matches what the caller
                // receives.
                AjouteDebug($"Search{_mediaTypeName}Files({term}) result count: {mediaItems.Count}");

                // Utilisation de la nouvelle méthode unifiée
                return FormatAndReturnResponse(mediaItems, format);
            }
            catch (Exception ex)
            {
                // The log label drops the search term, unlike the label used when authenticating.
                return HandleException(ex, $"Search{_mediaTypeName}Files");
            }
        }
    }
}
