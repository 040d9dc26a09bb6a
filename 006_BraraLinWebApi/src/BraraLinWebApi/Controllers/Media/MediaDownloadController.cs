/*
 * Serves files from the configured media directory over HTTP in four ways: by relative path, by
 * the current user's asset id, as a thumbnail of such an asset, or as a batch of assets in one
 * multipart/mixed response. DownloadByPath decodes and normalizes the path, keeps it inside the
 * media directory and a fixed set of top-level folders, then hands it to DownloadFile.
 * DownloadById and DownloadThumbnailById read the user from the view bag, ask the media service
 * for the item and its path, check the item's dirType and type, and also end in DownloadFile.
 * DownloadFile checks the extension and path again, can swap in a thumbnail, detects the MIME
 * type, sets cache headers and streams the file. DownloadBatch repeats the same steps for each
 * asset inline and writes each file, or a JSON error part, straight into the response body.
 */
using Microsoft.AspNetCore.Mvc;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using BraraLinCommonFiles.Datas.Common.Utilities;
using Microsoft.Extensions.Logging;
using QuaviZo.sources;
using BraraLinCommonFiles.Datas.Common.Middleware.Medias.Interfaces;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;

namespace BraraLinWebApi.Controllers.Media
{

    /// <summary>
    /// Contrôleur pour la consultation et le téléchargement des médias
    /// </summary>
    [ApiController]
    [Route("Media/download")]
    public class MediaDownloadController : MediaControllerBase
    {
        protected readonly IMediaUploadService _mediaUploadService;
        /// <summary>
        /// Supplies MediasDir, the root against which every served path is resolved and confined.
        /// </summary>
        private readonly IBraraLinConfiguration _braralinConfiguration;

        /// <summary>
        /// Only the configuration is null-checked and throws ArgumentNullException; the upload
        /// service is stored as given.
        /// </summary>
        public MediaDownloadController(
            IViewBagService viewBagService,
            ILogger<MediaDownloadController> logger,
            IMediaService mediaService,
            IBraraLinConfiguration braralinConfiguration,
           IMediaUploadService mediaUploadService)
            : base(viewBagService, logger, mediaService)
        {
         _mediaUploadService = mediaUploadService;
            _braralinConfiguration = braralinConfiguration ?? throw new ArgumentNullException(nameof(braralinConfiguration));
        }

        #region Actions principales - Download

        /// <summary>
        /// Télécharge un fichier média en spécifiant le chemin relatif
        /// </summary>
        [HttpGet]
        [Route("download/path/{*relativePath}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public IActionResult DownloadByPath(string relativePath, bool nocache = false, bool thumbnail = false)
        {
            // Rejects a null or empty path with 400 before any decoding or file-system work.
            if (string.IsNullOrEmpty(relativePath))
            {
                return BadRequest("Chemin de fichier non spécifié");
            }

            // Any exception from decoding through to the call to DownloadFile becomes a 500;
            // DownloadFile also has its own catch.
            try
            {
                // Décodage du chemin si encodé
                relativePath = Uri.UnescapeDataString(relativePath);

                // Normalisation des séparateurs de chemin et gestion des espaces
                string filePath = FileUtils.ToSystemPath(relativePath).Replace("%20", " ");
                // From here on, filePath uses system separators and has literal "%20" sequences
                // turned into spaces.
                filePath = FileUtils.SanitizeFilename(filePath); // Sécurisation du chemin

                // Résolution du chemin relatif normalisé à l'intérieur du répertoire des médias
                if (!TryGetMediaRelativePath(filePath, out string normalizedPath))
                {
                    // Paths that resolve outside the media directory, or to the directory itself,
                    // are refused here before the folder allow-list runs.
                    _logger.LogInformation($"DownloadByPath: chemin non autorisé: {filePath}");
                    return BadRequest("Accès refusé: chemin non autorisé");
                }
                // The prefix checks below run on the relative form of the fully resolved path, so
                // dot segments are already gone. For example, "images/../misc/Databases/x.db"
                // becomes "misc/Databases/x.db" here and is then blocked by the Databases rule.
                filePath = normalizedPath;

                _logger.LogInformation($"DownloadByPath: filePath={filePath}");

                // Liste des répertoires autorisés (limites la portée du fichier)
                string[] allowedDirectories = new[]
                {
                    "anims",
                    "backgrounds",
                    "cadres",
                    "commands",
                    "designs",
                    "fonts",
                    "formats",
                    "images",
                    "misc",
                    "multizones",
                    "sounds",
                };

                // Vérifier si le chemin commence par l'un des répertoires autorisés
                bool isAllowed = false;
                // The prefix includes the separator, so "imagesX/a.png" does not match "images",
                // and a bare folder name with no file after it matches nothing. Case is ignored.
                foreach (var dir in allowedDirectories)
                {
                    if (filePath.StartsWith(dir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        isAllowed = true;
                        break;
                    }
                }

                // This runs after the loop, so it overrides the "misc" entry and makes
                // misc/Databases unreachable through this endpoint. Path.Combine uses the system
                // separator, which matches the normalized path.
                if (filePath.StartsWith(Path.Combine("misc", "Databases") + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    isAllowed = false;
                }

                    // A path outside the allowed folders gets 400, the same response as one
                    // outside the media directory.
                    if (!isAllowed)
                {
                    _logger.LogInformation($"DownloadByPath: chemin non autorisé: {filePath}");
                    return BadRequest("Accès refusé: chemin non autorisé");
                }

                // Utiliser la méthode commune pour le téléchargement
                return DownloadFile(filePath,nocache, thumbnail);
            }
            catch (Exception ex)
            {
                // relativePath here holds the decoded value, because it was reassigned before the
                // exception could occur.
                _logger.LogError($"Erreur lors du téléchargement du fichier {relativePath}: {ex.Message}");
                return StatusCode(500, "Erreur serveur lors du traitement du fichier");
            }
        }

        /// <summary>
        /// Télécharge un fichier média par son ID
        /// </summary>
        [HttpGet]
        [Route("download/asset/{assetId}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public async Task<IActionResult> DownloadById(int assetId, bool nocache = false, bool thumbnail = false)
        {
            // Ids of zero or below are refused before any session or database lookup.
            if (assetId <= 0)
            {
                return BadRequest("ID de fichier non spécifié");
            }

            AjouteDebug("DownloadById id=" + assetId + " nocache=" + nocache);
            // GetViewBagAsync comes from the base class. A null result means no usable session,
            // and the request gets 401.
            var myViewBag = await GetViewBagAsync();
            if (myViewBag == null)
            {
                AjouteDebug("DownloadById no Viewbag");
                return Unauthorized(new { success = false, message = "Non autorisé" });
            }

            // The AI-access flag only changes the debug message. Both branches continue with the
            // same checks.
            if (myViewBag.userEmail== null || myViewBag.userEmail == "")
            {
                AjouteDebug("DownloadById  no userEmail");
                return Unauthorized(new { success = false, message = "Non autorisé" });
            } else
            {
                if (myViewBag.IsAIAccess == true)
                {
                    AjouteDebug("DownloadById  Accès IA détecté pour " + myViewBag.userEmail);
                }
                else
                {
                    AjouteDebug("DownloadById  Viewbag OK");
                }
            }

            // Vérification que le média appartient bien à l'utilisateur
            MediaItems? mi = await _mediaService.GetMediaItemFromId(myViewBag.tvtUser,assetId);
            // The lookup is scoped to tvtUser. An unknown id and an id owned by another user both
            // give the same 401.
            if (mi == null)
            {
                AjouteDebug("DownloadById  no MediaItems");
                return Unauthorized(new { success = false, message = "Non autorisé" });
            } else
            {
                // && binds tighter than ||, so this reads dirType != 0 || (type != Info && type !=
                // DefaultMedia). Only items with dirType 0 and type Info or DefaultMedia pass. For
                // example, dirType 0 with type Info makes both sides false and the item is served.
                if(mi.dirType != 0||(mi.type!=(int)BraraLinCommonFiles.Datas.Common.Types.Global.EDbDocType.Info)&&
                    mi.type != (int)BraraLinCommonFiles.Datas.Common.Types.Global.EDbDocType.DefaultMedia)
                {
                    AjouteDebug("DownloadById  mi.dirType=" + mi.dirType + " mi.type=" + mi.type + " not authorized");
                    return Unauthorized(new { success = false, message = "Non autorisé" });
                }
            }

            // Récupération du chemin relatif du fichier
            string relativePath = await _mediaService.GetFullPath(myViewBag.tvtUser,assetId);
            // Only the empty string is tested here, whereas the batch path also tests for null.
            if (relativePath ==  "")
            {
                AjouteDebug("DownloadById  no relativePath");
                return Unauthorized(new { success = false, message = "Non autorisé" });
            }

            // Normalisation des séparateurs de chemin
            string filePath = FileUtils.ToSystemPath(relativePath).Replace("%20", " ");
            // This path does not use the folder allow-list from DownloadByPath. Containment is
            // checked only inside DownloadFile, through TryGetMediaRelativePath. Exceptions from
            // the service calls above are not caught in this method.
            filePath = FileUtils.SanitizeFilename(filePath); // Sécurisation du chemin

            // Utiliser la méthode commune pour le téléchargement
            return DownloadFile(filePath,nocache, thumbnail);
        }

        // Méthode commune pour le téléchargement de fichiers
        private IActionResult DownloadFile(string filePath,bool nocache = false, bool thumbnail = false)
        {
            // Any exception while resolving, inspecting or preparing the file turns into a 500
            // with a generic message. The message text is logged.
            try
            {
                // Vérification que l'extension et le type MIME sont valides
                if(!FileUtils.CheckFileExtensionValid(filePath))
                {
                    // The extension is checked on the requested path, before any thumbnail
                    // substitution. The log prefix reads DownloadByPath whatever the caller.
                    _logger.LogInformation($"DownloadByPath: extension de fichier non autorisée: {filePath}");
                    return BadRequest("Extension de fichier non autorisée");
                }

                // This is the containment check for the DownloadById route. The normalized result
                // is discarded, so fullPath is built from filePath as passed in.
                if (!TryGetMediaRelativePath(filePath, out _))
                {
                    _logger.LogInformation($"DownloadByPath: chemin non autorisé: {filePath}");
                    return BadRequest("Accès refusé: chemin non autorisé");
                }

                // Input: absolute path to media directory and relative file path
                string baseMediaPath = _braralinConfiguration.MediasDir;

                // fullPath is the absolute file location. The existence, MIME, cache and streaming
                // steps below all use it, but the RSS cache test still uses filePath.
                string fullPath = Path.Combine( baseMediaPath, filePath );
                _logger.LogInformation($"DownloadByPath: baseMediaPath={baseMediaPath} fullPath={fullPath}");
                //récupère la vignette jpg d'une vidéo ou d'un xml
                if (thumbnail) // recherche la miniature
                {

                    // The thumbnail lookup tries three candidates in order and keeps the first one
                    // that exists: getVignetteVideoTempName, then getVignetteVideoDirTempName,
                    // then, for .xml files only, the temp .jpg named after the file without its
                    // extension.
                    AjouteDebug("getFile2: ask thumbnail1=" + fullPath);
                    string th_path = getVignetteVideoTempName(fullPath);
                    AjouteDebug("getFile2: ask thumbnail=" + th_path);
                    if (!System.IO.File.Exists(th_path))
                    {
                        AjouteDebug("getFile2: ask thumbnail2");
                        // This is the second candidate, for directory-style names. It tries a .jpg
                        // and then a .png in the temp folder.
                        th_path = getVignetteVideoDirTempName(fullPath);
                        if (!System.IO.File.Exists(th_path))
                        {
                            AjouteDebug("getFile2: ask thumbnail3");
                            // The comparison is case-sensitive, so ".XML" takes the "File not
                            // found1." branch. The Replace removes every ".xml" in the path, not
                            // only the final one. For example, "/m/designs/a.xml" becomes
                            // "/m/designs/a", and the candidate is "/m/designs/temp/a.jpg".
                            if (Path.GetExtension(fullPath) == ".xml")
                            {
                                //on cherche une vignette
                                fullPath = fullPath.Replace(".xml", "");
                                AjouteDebug("getFile2: ask thumbnail4 filePath =" + fullPath);
                                string vignettePath = InTemp(fullPath);
                                vignettePath += ".jpg";
                                AjouteDebug("getFile2: ask thumbnail4 filePath =" + vignettePath);
                                if (System.IO.File.Exists(vignettePath))
                                {
                                    th_path = vignettePath;
                                }
                                else
                                {
                                    // A missing thumbnail is answered with 400, not 404.
                                    return BadRequest("File not found.");
                                }
                            }
                            else
                            {
                                return BadRequest("File not found1.");
                            }
                        }
                    }
                    // From here the thumbnail replaces the media file. Its own extension decides
                    // the PNG override and caching, so the .jpg thumbnail of an .xml asset can be
                    // cached.
                    fullPath = th_path;
                    AjouteDebug("getFile2: ask thumbnail=" + fullPath);
                }
                // Check if file exists
                if (!System.IO.File.Exists(fullPath))
                {
                    return NotFound("Fichier non trouvé");
                }

                // Détecter le type MIME approprié en fonction du contenu du fichier
                string mimeType;
                // Content-based detection comes first. If it throws, the type is taken from the
                // extension instead.
                try
                {
                    // Utiliser la détection MIME basée sur le contenu
                    mimeType = FileUtils.GetMimeFromFile(fullPath);
                    _logger.LogInformation($"DownloadByPath: mimeType détecté={mimeType} pour {filePath}");
                }
                catch (Exception ex)
                {
                    _logger.LogInformation($"DownloadByPath: erreur détection MIME: {ex.Message}");
                    // Fallback à la détection traditionnelle
                    mimeType = FileUtils.GetMimeType(fullPath);
                }

                string extension = Path.GetExtension(fullPath).ToLowerInvariant();
                // For example, a .png file sniffed as "application/octet-stream" is forced to
                // image/png. This happens before the allow check, so the forced value is the one
                // validated.
                if (extension == ".png" && !mimeType.Contains("png"))
                {
                    _logger.LogWarning($"Type MIME incohérent pour PNG: {mimeType}, forçage à image/png");
                    mimeType = "image/png";
                }

                // Vérification que le type MIME est autorisé
                if (!FileUtils.CheckMimeTypeValid(mimeType,fullPath))
                {
                    _logger.LogInformation($"DownloadByPath: type MIME non autorisé: {mimeType} pour {filePath}");
                    return BadRequest("Type de fichier non autorisé");
                }

                // This becomes the download file name that PhysicalFile sends in
                // Content-Disposition.
                string displayName = Path.GetFileName(fullPath);

                // Déterminer si le fichier doit être mis en cache
                // Vérifier différents types de fichiers pour déterminer la logique de cache
                bool isRssCache = filePath.Contains("misc\\cache\\rss\\") || filePath.Contains("misc/cache/rss/");
                // Caching applies only when the extension is not .json, .xml or .txt, nocache is
                // false, and the path is outside misc/cache/rss (either separator). For example,
                // "images/a.png" with nocache=false is cached; "misc/cache/rss/feed.png" is not.
                bool shouldCache =
                    !(extension == ".json" || extension == ".xml" || extension == ".txt") &&
                    !(nocache) &&
                    !isRssCache;

                // Configuration des en-têtes de cache
                if (shouldCache)
                {
                    // Pour les fichiers qui doivent être mis en cache
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(fullPath);
                    // Générer un ETag tenant compte de la date de modification et de la taille du fichier
                    Response.Headers.ETag = $"\"{fileInfo.LastWriteTime.Ticks}-{fileInfo.Length}\"";
                    // 86400 seconds is 24 hours. The ETag just above combines write-time ticks and
                    // size, so it changes whenever either changes; a 2048-byte file gets
                    // "<ticks>-2048".
                    Response.Headers.CacheControl = "public, max-age=86400"; // 24 heures
                    Response.Headers["Last-Modified"] = fileInfo.LastWriteTime.ToString("R");
                }
                else
                {
                    // Pour les fichiers qui ne doivent pas être mis en cache
                    Response.Headers.CacheControl = "no-cache, no-store, must-revalidate";
                    Response.Headers.Pragma = "no-cache";
                    Response.Headers.Expires = "0";
                    Response.Headers["X-Timestamp"] = DateTime.UtcNow.Ticks.ToString();
                }

                // Retourner le fichier physique
                return PhysicalFile(fullPath, mimeType, displayName, true);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Erreur lors du téléchargement du fichier {filePath}: {ex.Message}");
                return StatusCode(500, "Erreur serveur lors du traitement du fichier");
            }
        }

        // Calcule le chemin relatif normalisé d'un fichier et vérifie qu'il reste dans le répertoire des médias
        private bool TryGetMediaRelativePath(string filePath, out string normalizedPath)
        {
            // An empty MediasDir falls back to the process's current directory as the base.
            string mediasDir = _braralinConfiguration.MediasDir;
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(mediasDir) ? "." : mediasDir);
            // Resolving and then relativizing removes dot segments. For example, base
            // "/srv/medias" with "images/../../etc/x" resolves to "/srv/etc/x", whose relative
            // form "../etc/x" is rejected.
            string resolved = Path.GetFullPath(Path.Combine(baseDir, filePath));
            string relative = Path.GetRelativePath(baseDir, resolved);
            // "." means the path is the media root itself. The ".." forms mean it escapes the
            // root. A rooted result is what GetRelativePath returns when the target sits on
            // another root, such as another drive.
            if (relative == "." || relative == ".." ||
                relative.StartsWith(".." + Path.DirectorySeparatorChar) ||
                relative.StartsWith(".." + Path.AltDirectorySeparatorChar) ||
                Path.IsPathRooted(relative))
            {
                // The out value must be assigned even on failure, so the input is echoed back.
                // Callers only use it when the method returns true.
                normalizedPath = filePath;
                return false;
            }
            normalizedPath = relative;
            return true;
        }


        /// <summary>
        /// Télécharge la vignette d'un fichier média par son ID
        /// </summary>
        [HttpGet]
        [Route("download/asset/{assetId}/thumbnail")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public async Task<IActionResult> DownloadThumbnailById(int assetId, bool nocache = false)
        {
            // Reuses DownloadById with thumbnail forced on, so the session and ownership checks
            // are identical.
            IActionResult a = await DownloadById(assetId, nocache,true);
            return a;
        }

        // The same name in the temp folder beside it, where the thumbnails are kept.
        private static string InTemp(string path) => Path.Combine(Path.GetDirectoryName(path) ?? "", "temp", Path.GetFileName(path));

        /// <summary>
        /// Builds the expected thumbnail path for a media file. It does not guarantee the file
        /// exists; callers check that themselves.
        /// </summary>
        public static string getVignetteVideoTempName(string name)
        {
            string tempJpgName = "";

            // The test lowercases the name, but Replace works on the original case, so only a
            // lowercase "idhigh_" is changed. For example,
            // ".../temp/masterdb/idhigh/idhigh_12.jpg" becomes
            // ".../temp/masterdb/idhigh/id_12.jpg" and is returned without further changes.
            if (name.ToLower().Contains(Path.Combine("temp", "masterdb", "idhigh")))
            {
                name = name.Replace("idhigh_", "id_");
                return name;
            }
            // The last dot is replaced by "_" plus the old extension, followed by ".jpg". For
            // example, "/m/anims/clip.mp4" becomes "/m/anims/temp/clip_mp4.jpg".
            tempJpgName = InTemp(name);
            int pos = tempJpgName.LastIndexOf('.'); //on remplace le dernier point par un _ + le type jpg
            if (pos != -1)
            {
                string ext = tempJpgName.Substring(pos + 1);
                // For a lowercase "svg" extension, the original file path is returned, so the SVG
                // itself serves as its thumbnail.
                if (ext == "svg") //on ne met pas le suffixe pour les svg
                    return name;
                tempJpgName = tempJpgName.Substring(0, pos) + "_" + ext + ".jpg";
            }
            else
            {
                // A name with no dot simply gets ".jpg" appended, for example
                // "/m/misc/temp/readme.jpg".
                tempJpgName += ".jpg";
            }
            string jpgTemp = tempJpgName;
            if (System.IO.File.Exists(jpgTemp))
            {
                tempJpgName = jpgTemp;
            }
            // The candidate is returned whether or not the file exists.
            return tempJpgName;
        }

        //essaye de retourner le nom d'un fichier temporaire pour un répertoire ou un répertoire ftp
        //le fichier peut être en jpg ou en png (on recherche les deux formats)
        public static string getVignetteVideoDirTempName(string name)
        {
            string tempJpgName = "";
            // For example, "/m/designs/folder" gives "/m/designs/temp/folder.jpg".
            tempJpgName = InTemp(name) + ".jpg";
            string jpgTemp = tempJpgName;
            if (System.IO.File.Exists(jpgTemp))
            {
                tempJpgName = jpgTemp;
            }
            else
            {
                //on essaye en png
                jpgTemp = tempJpgName.Replace(".jpg", ".png");
                // The .png variant comes from replacing every ".jpg" in the candidate path. If
                // neither file exists, the .jpg name is returned.
                if (System.IO.File.Exists(jpgTemp))
                {
                    tempJpgName = jpgTemp;
                }
            }
            return tempJpgName;
        }

        /// <summary>
        /// Télécharge plusieurs fichiers multimédias en une seule requête (téléchargement par lot)
        /// </summary>
        /// <param name="request">Liste des identifiants des médias à télécharger</param>
        /// <returns>Fichiers multimédias</returns>
        [HttpPost]
        [Route("download/batch")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(500)]
        public async Task<IActionResult> DownloadBatch([FromBody] BatchDownloadRequest request)
        {
            // A null body, a missing list or an empty list gets 400 through the base class's
            // ErrorResponse.
            if (request == null || request.Assets == null || !request.Assets.Any())
            {
                return ErrorResponse("Aucun fichier spécifié", 400);
            }

            // Limiter le nombre de fichiers par lot pour des raisons de sécurité et de performance
            if (request.Assets.Count > 100)
            {
                // Up to 100 assets are accepted; 101 or more are refused before any lookup.
                return ErrorResponse("Trop de fichiers demandés (maximum 100)", 400);
            }

            // The session is checked once, before anything is written, so this failure can still
            // be a normal 401 response.
            var myViewBag = await GetViewBagAsync();
            if (myViewBag == null || string.IsNullOrEmpty(myViewBag.userEmail))
            {
                AjouteDebug("DownloadBatch: no valid ViewBag");
                return ErrorResponse("Non autorisé", 401);
            }

            try
            {
                // Préparation d'un multipart/mixed response
                string boundary = $"batch-boundary-{Guid.NewGuid()}";
                // The GUID makes the boundary unlikely to appear inside the file bytes. After
                // this, problems with individual assets are reported as JSON parts instead of HTTP
                // status codes.
                Response.ContentType = $"multipart/mixed; boundary={boundary}";

                // leaveOpen keeps Response.Body usable after the writer is disposed, because file
                // bytes are also copied to it directly.
                using (var writer = new StreamWriter(Response.Body, leaveOpen: true))
                {
                    // Assets are written in request order. A failure for one asset produces an
                    // error part and the loop moves on to the next.
                    foreach (var assetRequest in request.Assets)
                    {
                        try
                        {
                            // Vérification que l'id est valide
                            if (assetRequest.Id <= 0)
                            {
                                await WriteJsonErrorResponse(writer, boundary, "ID de fichier invalide", assetRequest.Id.ToString());
                                continue;
                            }

                            // Vérification que le média appartient bien à l'utilisateur
                            MediaItems? mi = await _mediaService.GetMediaItemFromId(myViewBag.tvtUser,assetRequest.Id);
                            if (mi == null)
                            {
                                await WriteJsonErrorResponse(writer, boundary, "Média non trouvé ou non autorisé", assetRequest.Id.ToString());
                                continue;
                            }
                            // The rule is the same as in DownloadById: only dirType 0 with type
                            // Info or DefaultMedia is served.
                            if(mi.dirType!=0|| (mi.type != (int)BraraLinCommonFiles.Datas.Common.Types.Global.EDbDocType.Info) &&
                                mi.type != (int)BraraLinCommonFiles.Datas.Common.Types.Global.EDbDocType.DefaultMedia)
                            {
                                await WriteJsonErrorResponse(writer, boundary, "Type de média non autorisé", assetRequest.Id.ToString());
                                continue;
                            }

                            // Récupération du chemin relatif du fichier
                            string relativePath = await _mediaService.GetFullPath(myViewBag.tvtUser,assetRequest.Id);
                            if (string.IsNullOrEmpty(relativePath))
                            {
                                await WriteJsonErrorResponse(writer, boundary, "Chemin du fichier non trouvé", assetRequest.Id.ToString());
                                continue;
                            }

                            // Normalisation des séparateurs de chemin
                            string filePath = FileUtils.ToSystemPath(relativePath).Replace("%20", " ");
                            filePath = FileUtils.SanitizeFilename(filePath);

                            // This is the same containment rule as the single-file endpoints. The
                            // folder allow-list of DownloadByPath is not applied here.
                            if (!TryGetMediaRelativePath(filePath, out _))
                            {
                                await WriteJsonErrorResponse(writer, boundary, "Chemin non autorisé", assetRequest.Id.ToString());
                                continue;
                            }

                            // Chemin complet du fichier
                            string baseMediaPath = _braralinConfiguration.MediasDir;
                            string fullPath = Path.Combine(baseMediaPath, filePath);

                            // The per-asset Thumbnail flag uses the same three-step lookup as
                            // DownloadFile.
                            bool isThumbnail = assetRequest.Thumbnail;

                            // Recherche de vignette si nécessaire
                            if (isThumbnail)
                            {
                                string thumbnailPath = getVignetteVideoTempName(fullPath);
                                if (!System.IO.File.Exists(thumbnailPath))
                                {
                                    thumbnailPath = getVignetteVideoDirTempName(fullPath);
                                    if (!System.IO.File.Exists(thumbnailPath))
                                    {
                                        if (Path.GetExtension(fullPath) == ".xml")
                                        {
                                            // As in DownloadFile, every ".xml" is removed and the
                                            // temp .jpg with that name is tried.
                                            fullPath = fullPath.Replace(".xml", "");
                                            string vignettePath = InTemp(fullPath) + ".jpg";

                                            if (System.IO.File.Exists(vignettePath))
                                            {
                                                thumbnailPath = vignettePath;
                                            }
                                            else
                                            {
                                                await WriteJsonErrorResponse(writer, boundary, "Vignette non trouvée", assetRequest.Id.ToString());
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            await WriteJsonErrorResponse(writer, boundary, "Vignette non trouvée", assetRequest.Id.ToString());
                                            continue;
                                        }
                                    }
                                }
                                // The existence, MIME and cache steps below now apply to the
                                // thumbnail file.
                                fullPath = thumbnailPath;
                            }

                            // Vérification de l'existence du fichier
                            if (!System.IO.File.Exists(fullPath))
                            {
                                await WriteJsonErrorResponse(writer, boundary, "Fichier non trouvé", assetRequest.Id.ToString());
                                continue;
                            }

                            // Détection du type MIME
                            string detectedMimeType;
                            try
                            {
                                // If content sniffing fails, the type falls back to detection from
                                // the extension.
                                detectedMimeType = FileUtils.GetMimeFromFile(fullPath);
                            }
                            catch
                            {
                                detectedMimeType = FileUtils.GetMimeType(fullPath);
                            }

                            string extension = Path.GetExtension(fullPath).ToLowerInvariant();
                            if (extension == ".png" && detectedMimeType.Contains("png") == false)
                            {
                                // A forced image/png is validated below, exactly as in
                                // DownloadFile.
                                detectedMimeType = "image/png";
                            }

                            if (!FileUtils.CheckMimeTypeValid(detectedMimeType, fullPath))
                            {
                                await WriteJsonErrorResponse(writer, boundary, "Type de fichier non autorisé", assetRequest.Id.ToString());
                                continue;
                            }

                            // Nom d'affichage pour le fichier
                            string displayName = Path.GetFileName(fullPath);

                            // Déterminer si le fichier doit être mis en cache
                            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fullPath);
                            // Parts with a .json, .xml or .txt extension, or with NoCache set, get
                            // "Cache-Control: no-cache". All others get an ETag, Last-Modified and
                            // a 24-hour max-age inside the part headers.
                            bool shouldCache = !(extension == ".json" || extension == ".xml" || extension == ".txt") &&
                                              !assetRequest.NoCache;

                            // Each part begins with a new line and then the boundary.
                            // Content-Length is the file size on disk, and X-Asset-Id lets the
                            // client match each part to its request.
                            await writer.WriteLineAsync($"\r\n--{boundary}");
                            await writer.WriteLineAsync($"Content-Type: {detectedMimeType}");
                            await writer.WriteLineAsync($"Content-Disposition: attachment; filename=\"{displayName}\"");
                            await writer.WriteLineAsync($"Content-Length: {fileInfo.Length}");
                            await writer.WriteLineAsync($"X-Asset-Id: {assetRequest.Id}");

                            if (shouldCache)
                            {
                                // En-têtes pour le cache
                                await writer.WriteLineAsync($"ETag: \"{fileInfo.LastWriteTime.Ticks}-{fileInfo.Length}\"");
                                await writer.WriteLineAsync($"Last-Modified: {fileInfo.LastWriteTime.ToString("R")}");
                                await writer.WriteLineAsync("Cache-Control: public, max-age=86400");
                            }
                            else
                            {
                                await writer.WriteLineAsync("Cache-Control: no-cache");
                            }

                            // The blank line ends the part headers. The flush is needed because
                            // the writer buffers text, and the file bytes go straight to
                            // Response.Body; without it, the headers would land after the content.
                            await writer.WriteLineAsync();
                            await writer.FlushAsync();

                            // Écriture du contenu du fichier
                            using (FileStream fileStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                // The bytes are copied raw, without going through the writer, so
                                // binary data is not re-encoded.
                                await fileStream.CopyToAsync(Response.Body);
                                await Response.Body.FlushAsync();
                            }
                        }
                        catch (Exception ex)
                        {
                            // The nested try exists because writing the error part can fail too,
                            // for example after a partial copy. That failure is swallowed and the
                            // loop continues.
                            AjouteDebug($"DownloadBatch: erreur pour l'asset {assetRequest.Id}: {ex.Message}");
                            try
                            {
                                await WriteJsonErrorResponse(writer, boundary, $"Erreur lors du traitement: {ex.Message}", assetRequest.Id.ToString());
                            }
                            catch
                            {
                                // Impossible d'écrire l'erreur, on continue avec le prochain fichier
                            }
                        }
                    }

                    // Fin du multipart
                    await writer.WriteLineAsync($"\r\n--{boundary}--");
                    // The closing boundary, followed by "--", ends the multipart body after the
                    // last asset.
                    await writer.FlushAsync();
                }

                // Pour éviter que MVC ajoute ses propres en-têtes
                return new EmptyResult();
            }
            catch (Exception ex)
            {
                // Failures outside the per-asset catch, such as setting up the writer, end up
                // here.
                AjouteDebug($"DownloadBatch: erreur générale: {ex.Message}");
                return ErrorResponse("Erreur serveur lors du traitement des fichiers", 500);
            }
        }

        // Méthode auxiliaire pour écrire des réponses d'erreur au format JSON
        private async Task WriteJsonErrorResponse(StreamWriter writer, string boundary, string errorMessage, string assetId)
        {
            // An error part has the same boundary layout as a file part, with a JSON body and the
            // asset id, so clients can tell it apart by Content-Type.
            await writer.WriteLineAsync($"\r\n--{boundary}");
            await writer.WriteLineAsync("Content-Type: application/json");
            await writer.WriteLineAsync($"X-Asset-Id: {assetId}");
            await writer.WriteLineAsync();

            var errorResponse = new
            {
                success = false,
                message = errorMessage,
                assetId = assetId
            };

            // For example, this gives {"success":false,"message":"Fichier non
            // trouvé","assetId":"42"}, with assetId as a string.
            string jsonResponse = Newtonsoft.Json.JsonConvert.SerializeObject(errorResponse);
            await writer.WriteLineAsync(jsonResponse);
        }

        // Classe pour recevoir les paramètres du téléchargement par lot
        public class BatchDownloadRequest
        {
            /// <summary>
            /// The list must be non-empty and hold at most 100 entries, as checked at the start of
            /// DownloadBatch.
            /// </summary>
            public List<AssetDownloadRequest> Assets { get; set; }
        }

        /// <summary>
        /// Thumbnail selects the thumbnail lookup, and NoCache forces no-cache part headers for
        /// that asset only.
        /// </summary>
        public class AssetDownloadRequest
        {
            public int Id { get; set; }
            public bool Thumbnail { get; set; }
            public bool NoCache { get; set; }
        }
        #endregion
    }
}
