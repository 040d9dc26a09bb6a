using BraraLinCommonFiles.Datas.Common.Middleware.Medias.Interfaces;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace BraraLinWebApi.Controllers.MediaControllers
{
    /// <summary>
    /// The media library (MediaItems roots of type 0) with every endpoint of GenericMediaController.
    /// </summary>
    [ApiController]
    [Route("media")]
    public class MediaController : GenericMediaController
    {
        public MediaController(IViewBagService viewBagService, ILogger<MediaController> logger, IMediaService mediaService)
            : base(viewBagService, logger, mediaService, 0, "media")
        {
        }
    }
}
