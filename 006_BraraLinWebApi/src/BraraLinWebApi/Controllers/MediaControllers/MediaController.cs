using BraraLinCommonFiles.Datas.Common.Middleware.Medias.Interfaces;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace BraraLinWebApi.Controllers.MediaControllers
{
    /// <summary>
    /// The media library: the videos tree (MediaItems type 1, root "Medias") with every endpoint of GenericMediaController.
    /// </summary>
    [ApiController]
    [Route("media")]
    public class MediaController : GenericMediaController
    {
        public MediaController(IViewBagService viewBagService, ILogger<MediaController> logger, IMediaService mediaService)
            : base(viewBagService, logger, mediaService, 1, "media")
        {
        }
    }

    /// <summary>
    /// What playlists are made of: the videos tree (type 1, the type DorvoMex's getMediasFromId gives playlists and
    /// QuaviZo's playlist manager picks its medias from), with every endpoint.
    /// </summary>
    [ApiController]
    [Route("playlist")]
    public class PlaylistController : GenericMediaController
    {
        public PlaylistController(IViewBagService viewBagService, ILogger<PlaylistController> logger, IMediaService mediaService)
            : base(viewBagService, logger, mediaService, 1, "playlist")
        {
        }
    }

    /// <summary>
    /// The browse-only libraries of MediaEndpointFilter: roots, folder content and summary.
    /// </summary>
    public abstract class BrowseMediaController : GenericMediaController
    {
        protected BrowseMediaController(IViewBagService viewBagService, ILogger<MediaControllerBase> logger, IMediaService mediaService, int typeId, string mediaTypeName)
            : base(viewBagService, logger, mediaService, typeId, mediaTypeName, new HashSet<string> { "GetRootItems", "GetFolderContent", "GetSummary" })
        {
        }
    }

    /// <summary>The commands library (type 3, root "Commands").</summary>
    [ApiController]
    [Route("command")]
    public class CommandController : BrowseMediaController
    {
        public CommandController(IViewBagService viewBagService, ILogger<CommandController> logger, IMediaService mediaService)
            : base(viewBagService, logger, mediaService, 3, "command")
        {
        }
    }

    /// <summary>The designs library (type 0, root "Designs").</summary>
    [ApiController]
    [Route("design")]
    public class DesignController : BrowseMediaController
    {
        public DesignController(IViewBagService viewBagService, ILogger<DesignController> logger, IMediaService mediaService)
            : base(viewBagService, logger, mediaService, 0, "design")
        {
        }
    }

    /// <summary>The widgets, which are designs (type 0: QuaviZo's AskOneWidget finds them under designs\_default\widgets).</summary>
    [ApiController]
    [Route("widget")]
    public class WidgetController : BrowseMediaController
    {
        public WidgetController(IViewBagService viewBagService, ILogger<WidgetController> logger, IMediaService mediaService)
            : base(viewBagService, logger, mediaService, 0, "widget")
        {
        }
    }
}
