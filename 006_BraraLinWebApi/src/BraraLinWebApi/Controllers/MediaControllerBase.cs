/*
 * Base class for the media controllers: it finds the caller from the request's view bag, lists a
 * media folder through the media service and shapes the answer. ProcessMediaRequest runs
 * AuthenticateAndGetViewBag, then getMediasFromUserId, then FormatAndReturnResponse, choosing the
 * format from the caller's IsAIAccess. Any exception along that path goes to HandleException,
 * which logs it and answers 500 through ErrorResponse with the same { success, message } body the
 * 401 uses. _mediaType is set only through SetMediaType and is shared by the debug log lines and
 * the AI answer. The mapping helpers copy a MediaItems row into DTOs, and both go through Fill.
 */
using BraraLinCommonFiles.Datas.Common.Middleware.Medias.Interfaces;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using BraraLinCommonFiles.Models.Medias.DTOs;
using BraraLinCommonFiles.Models.Users;
using Microsoft.AspNetCore.Mvc;
using QuaviZo.sources;

namespace BraraLinWebApi.Controllers
{
    /// <summary>
    /// Shared part of the media controllers: the caller's view bag, listing a media folder, the response
    /// shapes (standard or for AI callers) and the error answers { success, message }.
    /// </summary>
    public abstract class MediaControllerBase : ControllerBase
    {
        private readonly IViewBagService _viewBagService;
        protected internal readonly ILogger<MediaControllerBase> _logger;
        protected internal readonly IMediaService _mediaService;
        /// <summary>
        /// Stays empty until SetMediaType runs, so log lines and AI answers show an empty media
        /// type before then.
        /// </summary>
        protected string _mediaType = "";

        protected MediaControllerBase(IViewBagService viewBagService, ILogger<MediaControllerBase> logger, IMediaService mediaService)
        {
            _viewBagService = viewBagService ?? throw new ArgumentNullException(nameof(viewBagService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _mediaService = mediaService ?? throw new ArgumentNullException(nameof(mediaService));
        }

        protected void SetMediaType(string mediaType) => _mediaType = mediaType;

        protected internal void AjouteDebug(string message) => _logger.LogDebug("{MediaType} {Message}", _mediaType, message);

        protected Task<ViewBag?> GetViewBagAsync() => _viewBagService.GetViewBagAsync(HttpContext);

        /// <summary>
        /// The caller's view bag, or null when the request carries no signed-in user with an e-mail.
        /// </summary>
        protected internal async Task<ViewBag?> AuthenticateAndGetViewBag(string label)
        {
            AjouteDebug(label);
            var viewBag = await GetViewBagAsync();
            // A missing view bag and an empty userEmail both give null, and callers turn that null
            // into 401.
            return string.IsNullOrEmpty(viewBag?.userEmail) ? null : viewBag;
        }

        protected string DetermineResponseFormat(bool isAIAccess) => isAIAccess ? "ai" : "standard";

        /// <summary>
        /// Standard callers get the list as it is; AI callers get it split into folders and files.
        /// </summary>
        protected ActionResult FormatAndReturnResponse(List<MediaTreeItemDto> items, string format)
        {
            // Any format string other than "ai" gets the plain list, so an unknown value behaves
            // as "standard".
            if (format != "ai")
                return Ok(items);
            return Ok(new
            {
                success = true,
                mediaType = _mediaType,
                count = items.Count,
                folders = items.Where(i => i.dirType == 1).Select(i => new { id = i.id, name = i.text, hasSubItems = i.hasItems }),
                files = items.Where(i => i.dirType == 0).Select(i => new { id = i.id, name = i.text })
            });
        }

        /// <summary>
        /// Lists folder directoryId (0: the roots of library type) for the signed-in caller.
        /// </summary>
        protected async Task<ActionResult> ProcessMediaRequest(int directoryId, int type, int notBase64, string label, object? parameters)
        {
            try
            {
                var viewBag = await AuthenticateAndGetViewBag(label);
                if (viewBag == null)
                    return Unauthorized(new { success = false, message = "Non autorisé" });
                // The last argument is always 0 here; the other values pass through unchanged from
                // the route.
                var items = await _mediaService.getMediasFromUserId(viewBag.tvtUser, directoryId, type, notBase64, 0);
                AjouteDebug($"{label} result count: {items.Count}");
                return FormatAndReturnResponse(items, DetermineResponseFormat(viewBag.IsAIAccess));
            }
            catch (Exception ex)
            {
                // Service failures are caught too, so the caller gets a 500 body and never an
                // unhandled exception.
                return HandleException(ex, label);
            }
        }

        protected internal ActionResult HandleException(Exception ex, string label)
        {
            _logger.LogError(ex, "{Label} failed", label);
            // The answer carries only the label; the exception details go only to the log.
            return ErrorResponse($"Erreur serveur: {label}", 500);
        }

        protected internal ActionResult ErrorResponse(string message, int statusCode)
        {
            return StatusCode(statusCode, new { success = false, message });
        }

        protected MediaBasicDto MapToMediaBasicDto(MediaItems item) => Fill(new MediaBasicDto(), item);

        protected MediaMetadataDto MapToMediaMetadataDto(MediaItems item)
        {
            var dto = Fill(new MediaMetadataDto(), item);
            dto.Description = item.description;
            dto.Type = item.type;
            dto.SubType = item.subtype;
            dto.Duration = item.duration;
            dto.Width = item.sizex;
            dto.Height = item.sizey;
            dto.Created = item.created;
            return dto;
        }

        /// <summary>
        /// The constraint lets Fill return the caller's own DTO type, so MapToMediaMetadataDto can
        /// go on setting its extra fields on the same object.
        /// </summary>
        private static T Fill<T>(T dto, MediaItems item) where T : MediaBasicDto
        {
            dto.Id = item.compteur;
            dto.Name = item.name;
            dto.Title = item.title;
            // Only dirType 1 counts as a folder; 0, 2 or any other value gives false.
            dto.IsFolder = item.dirType == 1;
            // level holds the id of the folder above the item, 0 for a root item.
            dto.ParentId = item.level;
            dto.LastModified = item.lastModified;
            return dto;
        }
    }
}
