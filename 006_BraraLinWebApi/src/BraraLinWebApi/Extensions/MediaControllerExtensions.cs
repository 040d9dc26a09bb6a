using BraraLinWebApi.Controllers;
using Microsoft.AspNetCore.Mvc;
using QuaviZo.sources;

namespace BraraLinWebApi.Extensions
{
    public static class MediaControllerExtensions
    {
        /// <summary>
        /// Answers one media item (a folder when isFolder, else a file) of library type of the signed-in caller, mapped by
        /// map: 401 without a caller, 404 when the id names no item of that kind in that library.
        /// </summary>
        public static async Task<ActionResult> ProcessMediaItemRequest<T>(this MediaControllerBase controller, int id, int type, bool isFolder, string label, Func<MediaItems, T> map)
        {
            try
            {
                var viewBag = await controller.AuthenticateAndGetViewBag($"{label}({id})");
                if (viewBag == null)
                    return controller.ErrorResponse("Non autorisé", 401);
                var item = await controller._mediaService.GetMediaItemFromId(viewBag.tvtUser, id);
                if (item == null || (item.dirType == 1) != isFolder || item.type != type)
                    return controller.ErrorResponse($"{(isFolder ? "Dossier" : "Fichier")} {id} introuvable", 404);
                return controller.Ok(map(item));
            }
            catch (Exception ex)
            {
                return controller.HandleException(ex, label);
            }
        }
    }
}
