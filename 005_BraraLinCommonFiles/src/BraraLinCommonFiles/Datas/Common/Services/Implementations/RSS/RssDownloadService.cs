/*
 * Fetches RSS feeds over HTTP, decodes them to text and repairs common markup problems, and keeps
 * a disk cache with one folder per record set under the media directory. DownloadFeedAsync reads
 * the raw bytes and gathers the response headers, picks a text encoding through DetectEncoding,
 * then runs the text through CleanRssContent before returning it; it does not read or write the
 * disk cache. SaveSourceAsync, GetCachedSourceAsync and GetCacheLastModifiedAsync all work on the
 * same source.xml file, and DownloadMediaAsync saves media files into that same folder.
 * CleanOrphanedMediaAsync compares the dcfile names referenced in a final XML with the files in
 * the folder and deletes the unreferenced ones that are older than a protection window. All
 * network calls share the one HttpClient set up in the constructor.
 */
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces.RSS;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using BraraLinCommonFiles.Models.RSS;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations.RSS;

public class RssDownloadService : IRssDownloadService
{
    /// <summary>
    /// Shared client for feed, media and HEAD requests; its timeout and User-Agent are set once in
    /// the constructor.
    /// </summary>
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Root of the cache, e.g. MediasDir "/data/medias" gives "/data/medias/misc/cache/rss"; each
    /// record set gets a subfolder named by its id holding source.xml and media files.
    /// </summary>
    private readonly string _cacheBasePath;
    private readonly ILogger<RssDownloadService> _logger;

    /// <summary>
    /// Sets a two-minute Timeout and adds a User-Agent header on the injected client. HttpClient
    /// refuses Timeout changes once it has sent a request, so the client must be fresh when this
    /// constructor runs.
    /// </summary>
    public RssDownloadService(
        HttpClient httpClient,
        IBraraLinConfiguration config,
        ILogger<RssDownloadService> logger)
    {
        _httpClient = httpClient;
        _cacheBasePath = Path.Combine(config.MediasDir, "misc", "cache", "rss");
        _logger = logger;

        // Configuration par défaut du HttpClient
        _httpClient.Timeout = TimeSpan.FromMinutes(2);
        _httpClient.DefaultRequestHeaders.Add("User-Agent", "BraraLin RSS Reader 2.0");
    }

    /// <summary>
    /// Returns decoded, cleaned feed text with metadata; an empty or whitespace URL throws
    /// ArgumentException before any log line is written. HTTP errors and other failures are logged
    /// and rethrown, while a timeout is rethrown as TimeoutException, so callers must handle
    /// exceptions rather than a failure flag.
    /// </summary>
    public async Task<RssDownloadResult> DownloadFeedAsync(string url, string encoding = null, bool useCache = true)
    {
        // Short trace id: the first 8 of the 32 hex digits of a GUID in "N" format, used only to
        // pair the start and end log lines of one download.
        var downloadId = Guid.NewGuid().ToString("N")[..8];

        if (string.IsNullOrWhiteSpace(url))
        {
            throw new ArgumentException("URL cannot be null or empty", nameof(url));
        }

        _logger.LogInformation($"[DOWNLOAD_TRACE] {downloadId} DÉBUT RssDownload téléchargement : {url}");
        _logger.LogInformation($"[RSS_DOWNLOAD] Téléchargement - URL: {url}, Encodage: {encoding ?? "auto"}");

        try
        {
            var response = await _httpClient.GetAsync(url);
            // A non-2xx status throws HttpRequestException here, which the first catch logs and
            // rethrows.
            response.EnsureSuccessStatusCode();

            var contentBytes = await response.Content.ReadAsByteArrayAsync();
            var headers = new Dictionary<string, string>();

            // Collecter les headers
            foreach (var header in response.Headers)
            {
                // Multi-valued headers are joined with ", ", e.g. two Cache-Control values become
                // "no-cache, no-store".
                headers[header.Key] = string.Join(", ", header.Value);
            }
            foreach (var header in response.Content.Headers)
            {
                // Content headers are copied after response headers, so on a shared key the
                // content header value wins; Content-Type only exists here, and DetectEncoding
                // looks it up by that exact key.
                headers[header.Key] = string.Join(", ", header.Value);
            }

            // Détecter l'encodage
            var detectedEncoding = DetectEncoding(contentBytes, encoding, headers);
            // The whole body is decoded with the chosen encoding before cleaning; ContentLength
            // below stays the byte count, not the character count.
            var content = detectedEncoding.GetString(contentBytes);

            // CORRECTION AUTOMATIQUE du XML pour les balises <a> dans les titres
            content = CleanRssContent(content);

            var result = new RssDownloadResult
            {
                Content = content,
                DetectedEncoding = detectedEncoding.WebName.ToUpper(),
                DownloadTime = DateTime.UtcNow,
                Headers = headers,
                ContentLength = contentBytes.Length,
                FromCache = false,
                StatusCode = (int)response.StatusCode,
                LastModified = response.Content.Headers.LastModified?.DateTime,
                ETag = response.Headers.ETag?.Tag
            };

            _logger.LogInformation($"[DOWNLOAD_TRACE] {downloadId} SUCCÈS RssDownload téléchargement : {contentBytes.Length} bytes");
            _logger.LogInformation($"[RSS_DOWNLOAD] Téléchargement réussi - " +
                $"Taille: {contentBytes.Length} bytes, Encodage: {result.DetectedEncoding}");

            return result;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError($"[DOWNLOAD_TRACE] {downloadId} ERREUR HTTP RssDownload téléchargement : {url} - {ex.Message}");
            _logger.LogError(ex, "[RSS_DOWNLOAD] Erreur HTTP téléchargement " + url);
            throw;
        }
        catch (TaskCanceledException ex)
        {
            _logger.LogError($"[DOWNLOAD_TRACE] {downloadId} TIMEOUT RssDownload téléchargement : {url}");
            _logger.LogError(ex, "[RSS_DOWNLOAD] Timeout téléchargement " + url);
            // HttpClient reports its own timeout as TaskCanceledException; wrapping it lets
            // callers tell a timeout apart from an HTTP error, with the original kept as
            // InnerException.
            throw new TimeoutException($"Timeout lors du téléchargement de {url}", ex);
        }
        catch (Exception ex)
        {
            _logger.LogError($"[DOWNLOAD_TRACE] {downloadId} ERREUR RssDownload téléchargement : {url} - {ex.Message}");
            _logger.LogError(ex, "[RSS_DOWNLOAD] Erreur inattendue téléchargement " + url);
            throw;
        }
    }

    /// <summary>
    /// Writes the feed text to &lt;cache&gt;/&lt;id&gt;/source.xml, overwriting any earlier copy;
    /// empty or whitespace content is refused with false, and any IO error is logged and also
    /// returns false instead of throwing.
    /// </summary>
    public async Task<bool> SaveSourceAsync(int recordSetId, string content)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            _logger.LogWarning($"[RSS_DOWNLOAD] Tentative de sauvegarde d'un contenu vide pour RecordSet {recordSetId}");
            return false;
        }

        try
        {
            var recordSetCachePath = Path.Combine(_cacheBasePath, recordSetId.ToString());
            // Creates the record set folder if needed; CreateDirectory does nothing when it
            // already exists.
            Directory.CreateDirectory(recordSetCachePath);

            var sourceFile = Path.Combine(recordSetCachePath, "source.xml");
            // Written as UTF-8 whatever encoding the feed came in, which is why
            // GetCachedSourceAsync reads it back as UTF-8.
            await File.WriteAllTextAsync(sourceFile, content, Encoding.UTF8);

            _logger.LogDebug($"[RSS_DOWNLOAD] Source sauvegardée pour RecordSet {recordSetId}");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"[RSS_DOWNLOAD] Erreur sauvegarde source RecordSet {recordSetId}");
            return false;
        }
    }

    /// <summary>
    /// Returns the text saved by SaveSourceAsync, or null both when no file exists and when reading
    /// fails, so callers cannot tell the two cases apart.
    /// </summary>
    public async Task<string?> GetCachedSourceAsync(int recordSetId)
    {
        try
        {
            var sourceFile = Path.Combine(_cacheBasePath, recordSetId.ToString(), "source.xml");
            
            if (!File.Exists(sourceFile))
            {
                _logger.LogDebug($"[RSS_DOWNLOAD] Pas de cache source pour RecordSet {recordSetId}");
                return null;
            }

            var content = await File.ReadAllTextAsync(sourceFile, Encoding.UTF8);
            _logger.LogDebug($"[RSS_DOWNLOAD] Source récupérée depuis le cache pour RecordSet {recordSetId}");
            return content;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"[RSS_DOWNLOAD] Erreur lecture cache source RecordSet {recordSetId}");
            return null;
        }
    }

    /// <summary>
    /// Stores one media file in the record set folder and reports the outcome in the result instead
    /// of throwing: an empty URL, an invalid URI or any HTTP or IO error all give Success false
    /// with a message.
    /// </summary>
    public async Task<RssMediaDownloadResult> DownloadMediaAsync(string mediaUrl, int recordSetId, string fileName = null)
    {
        if (string.IsNullOrWhiteSpace(mediaUrl))
        {
            return new RssMediaDownloadResult
            {
                Success = false,
                ErrorMessage = "URL média vide"
            };
        }

        try
        {
            // Générer un nom de fichier si non fourni
            if (string.IsNullOrWhiteSpace(fileName))
            {
                // A relative or malformed URL throws UriFormatException here, which ends in the
                // catch as a failed result.
                var uri = new Uri(mediaUrl);
                fileName = Path.GetFileName(uri.LocalPath);
                
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    // Fallback name with no extension, e.g. "media_3f2a...", so the extension step
                    // below adds one from the Content-Type.
                    fileName = $"media_{Guid.NewGuid():N}";
                }
            }

            var recordSetDir = Path.Combine(_cacheBasePath, recordSetId.ToString());
            Directory.CreateDirectory(recordSetDir);

            // The existence check uses the name before any extension is added, so a hit only
            // happens when this exact name is on disk.
            var localPath = Path.Combine(recordSetDir, fileName);

            // Vérifier si le fichier existe déjà
            if (File.Exists(localPath))
            {
                // A cached hit makes no request; the real media type is not known here, so the
                // result reports application/octet-stream.
                var existingInfo = new FileInfo(localPath);
                _logger.LogDebug($"[RSS_DOWNLOAD] Média déjà existant - {fileName} ({existingInfo.Length} bytes)");
                
                return new RssMediaDownloadResult
                {
                    Success = true,
                    LocalPath = localPath,
                    FileName = fileName,
                    FileSize = existingInfo.Length,
                    ContentType = "application/octet-stream",
                    FromCache = true
                };
            }

            _logger.LogDebug($"[RSS_DOWNLOAD] Téléchargement média - URL: {mediaUrl}");

            var response = await _httpClient.GetAsync(mediaUrl);
            response.EnsureSuccessStatusCode();

            var contentBytes = await response.Content.ReadAsByteArrayAsync();
            // MediaType holds only the type without parameters, e.g. "image/jpeg; q=1" gives
            // "image/jpeg"; a missing header gives application/octet-stream.
            var contentType = response.Content.Headers.ContentType?.MediaType ?? "application/octet-stream";

            // Ajuster l'extension selon le content-type si nécessaire
            if (!Path.HasExtension(fileName))
            {
                // Only names without an extension are changed, e.g. "media_abc" with image/png
                // becomes "media_abc.png"; an unlisted type gives ".bin".
                var extension = GetExtensionFromContentType(contentType);
                fileName += extension;
                localPath = Path.Combine(recordSetDir, fileName);
            }

            // Overwrites any file already at the adjusted path.
            await File.WriteAllBytesAsync(localPath, contentBytes);

            _logger.LogInformation($"[RSS_DOWNLOAD] Média téléchargé - {contentBytes.Length} bytes -> {fileName}");

            return new RssMediaDownloadResult
            {
                Success = true,
                LocalPath = localPath,
                FileName = fileName,
                FileSize = contentBytes.Length,
                ContentType = contentType,
                FromCache = false
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"[RSS_DOWNLOAD] Erreur téléchargement média {mediaUrl}");
            
            return new RssMediaDownloadResult
            {
                Success = false,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// Returns true only for an absolute http or https URL that answers a HEAD request with a 2xx
    /// status; empty input, parse failure, other schemes and any exception from the request all
    /// give false.
    /// </summary>
    public async Task<bool> ValidateUrlAsync(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return false;
        }

        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return false;
        }

        // Vérifier que c'est une URL HTTP/HTTPS
        if (uri.Scheme != "http" && uri.Scheme != "https")
        {
            return false;
        }

        try
        {
            // Faire une requête HEAD pour vérifier l'accessibilité
            var request = new HttpRequestMessage(HttpMethod.Head, url);
            // HEAD asks for headers only; a server that does not accept HEAD returns a non-2xx
            // status here and the URL counts as invalid.
            var response = await _httpClient.SendAsync(request);
            
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Reports when source.xml was last written, or null when it does not exist or cannot be read;
    /// the method has no await and completes synchronously.
    /// </summary>
    public async Task<DateTime?> GetCacheLastModifiedAsync(int recordSetId)
    {
        try
        {
            var sourceFile = Path.Combine(_cacheBasePath, recordSetId.ToString(), "source.xml");
            
            if (!File.Exists(sourceFile))
            {
                return null;
            }

            var fileInfo = new FileInfo(sourceFile);
            // LastWriteTime is local time, not UTC, unlike DownloadTime in the feed result.
            return fileInfo.LastWriteTime;
        }
        catch
        {
            return null;
        }
    }

    // ==================== MÉTHODES POUR NETTOYAGE DES MÉDIAS ORPHELINS ====================

    /// <summary>
    /// Nettoie les fichiers médias orphelins d'un RecordSet après traitement XML réussi
    /// Utilise la méthode étendue avec protection désactivée
    /// </summary>
    public async Task<int> CleanOrphanedMediaAsync(int recordSetId, string finalXml)
    {
        // Protection désactivée pour la méthode de base
        return await CleanOrphanedMediaAsync(recordSetId, finalXml, false);
    }

    /// <summary>
    /// Nettoyage avec protection optionnelle des fichiers récents
    /// </summary>
    public async Task<int> CleanOrphanedMediaAsync(int recordSetId, string finalXml, bool preserveRecentFiles)
    {
        // Returns the number of files deleted; a missing folder returns 0, and any failure outside
        // the per-file loop, such as a null finalXml making the regex throw, is logged and also
        // returns 0.
        try
        {
            var mediaDir = Path.Combine(_cacheBasePath, recordSetId.ToString());
            
            if (!Directory.Exists(mediaDir))
            {
                _logger.LogDebug($"[RSS_DOWNLOAD] Répertoire cache inexistant pour RecordSet {recordSetId}");
                return 0;
            }

            // Extraire les noms de fichiers référencés dans le XML final
            var referencedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Group 1 is the bare file name, e.g. ".../cache/rss/42/dcfile7.jpg" adds
            // "dcfile7.jpg". The record set digits in the path are not checked against
            // recordSetId, so a reference under any id protects a file with the same name here.
            var matches = Regex.Matches(finalXml, @"TVTCloud:Medias/misc/cache/rss/\d+/(dcfile\d+\.\w+)", RegexOptions.IgnoreCase);
            
            foreach (Match match in matches)
            {
                // The pattern has exactly one capture group, so Groups.Count is 2 on every match.
                if (match.Groups.Count > 1)
                {
                    var fileName = match.Groups[1].Value;
                    referencedFiles.Add(fileName);
                }
            }

            _logger.LogDebug($"[RSS_DOWNLOAD] Analyse XML: {referencedFiles.Count} fichier(s) média référencé(s) pour RecordSet {recordSetId}");

            // Analyser les fichiers physiques orphelins
            var existingFiles = Directory.GetFiles(mediaDir, "dcfile*.*")
                .Select(f => Path.GetFileName(f))
                .ToList();

            // Only files named dcfile*.* are candidates, so source.xml and media_ or URL-named
            // files are never deleted here; names are compared ignoring case through the set's
            // comparer.
            var orphanedFiles = existingFiles.Where(f => !referencedFiles.Contains(f)).ToList();
            
            _logger.LogDebug($"[RSS_DOWNLOAD] RecordSet {recordSetId}: {existingFiles.Count} fichiers existants, " +
                            $"{referencedFiles.Count} référencés, {orphanedFiles.Count} orphelins détectés");

            // Supprimer les fichiers orphelins
            int cleanedCount = 0;
            foreach (var orphan in orphanedFiles)
            {
                try
                {
                    var filePath = Path.Combine(mediaDir, orphan);
                    var fileInfo = new FileInfo(filePath);
                    
                    // Décider de la suppression
                    bool shouldDelete = false;
                    string deleteReason = "";
                    
                    // Both sides are local time; a file dated in the future gives a negative age
                    // and falls into the five-minute protection.
                    var age = DateTime.Now - fileInfo.LastWriteTime;
                    
                    // Worked cases: a file 3 minutes old is always kept; one 3 hours old is kept
                    // when preserveRecentFiles is true and deleted when false; one 30 hours old is
                    // deleted in both modes.
                    if (age <= TimeSpan.FromMinutes(5))
                    {
                        // Fichiers très récents (< 5 min) = TOUJOURS préserver
                        deleteReason = "fichier trop récent (protection)";
                    }
                    else if (preserveRecentFiles && age <= TimeSpan.FromHours(24))
                    {
                        // Fichiers récents (< 24h) si protection activée
                        deleteReason = "fichier récent préservé (mode protection)";
                    }
                    else
                    {
                        shouldDelete = true;
                        deleteReason = preserveRecentFiles ? "fichier ancien non référencé" : "fichier orphelin";
                    }
                    
                    if (shouldDelete)
                    {
                        File.Delete(filePath);
                        _logger.LogDebug($"[RSS_DOWNLOAD] Fichier supprimé: {orphan} ({fileInfo.Length} bytes) - {deleteReason}");
                        cleanedCount++;
                    }
                    else
                    {
                        _logger.LogDebug($"[RSS_DOWNLOAD] Fichier conservé: {orphan} - {deleteReason}");
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one file is logged and the loop moves on, so one locked file
                    // does not stop the rest of the cleanup and is not counted.
                    _logger.LogWarning(ex, $"[RSS_DOWNLOAD] Impossible de supprimer le fichier orphelin: {orphan}");
                }
            }

            if (cleanedCount > 0)
            {
                _logger.LogInformation($"[RSS_DOWNLOAD] {cleanedCount} fichier(s) média orphelin(s) supprimé(s) pour RecordSet {recordSetId}");
            }
            else if (orphanedFiles.Count > 0)
            {
                _logger.LogDebug($"[RSS_DOWNLOAD] {orphanedFiles.Count} fichier(s) orphelin(s) récent(s) conservé(s) pour RecordSet {recordSetId}");
            }

            return cleanedCount;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"[RSS_DOWNLOAD] Erreur lors du nettoyage des médias orphelins pour RecordSet {recordSetId}");
            return 0;
        }
    }

    // ==================== MÉTHODES PRIVÉES ====================

    private string GetMediaExtensionFromUrl(string mediaUrl)
    {
        try
        {
            // Picks an extension from the URL path alone, e.g. "/pics/Photo.JPEG?x=1" gives ".jpg"
            // because the path is lower-cased and the query is not part of AbsolutePath.
            var uri = new Uri(mediaUrl);
            var path = uri.AbsolutePath.ToLower();
            
            if (path.EndsWith(".jpg") || path.EndsWith(".jpeg")) return ".jpg";
            if (path.EndsWith(".png")) return ".png";
            if (path.EndsWith(".gif")) return ".gif";
            if (path.EndsWith(".webp")) return ".webp";
            if (path.EndsWith(".bmp")) return ".bmp";
            if (path.EndsWith(".svg")) return ".svg";
            
            // Any other ending, and any URL that fails to parse, gives ".jpg".
            return ".jpg"; // Défaut
        }
        catch
        {
            return ".jpg"; // Défaut
        }
    }

    /// <summary>
    /// Chooses the decoding in a fixed order and stops at the first success: caller's encoding
    /// name, charset in Content-Type, encoding in the XML declaration, byte order mark, then UTF-8.
    /// A name that GetEncoding rejects is skipped and the next step is tried.
    /// </summary>
    private Encoding DetectEncoding(byte[] content, string specifiedEncoding, Dictionary<string, string> headers)
    {
        // 1. Utiliser l'encodage spécifié si fourni
        if (!string.IsNullOrWhiteSpace(specifiedEncoding))
        {
            try
            {
                return Encoding.GetEncoding(specifiedEncoding);
            }
            catch
            {
                _logger.LogWarning($"[RSS_DOWNLOAD] Encodage spécifié invalide: {specifiedEncoding}");
            }
        }

        // 2. Détecter depuis les headers HTTP
        if (headers.TryGetValue("Content-Type", out var contentType))
        {
            // Case-sensitive match that stops at ";" or whitespace, e.g. "text/xml;
            // charset=ISO-8859-1" yields "ISO-8859-1"; "Charset=" in another case is not matched.
            var charsetMatch = Regex.Match(contentType, @"charset=([^;\s]+)");
            if (charsetMatch.Success)
            {
                try
                {
                    var detectedEncoding = Encoding.GetEncoding(charsetMatch.Groups[1].Value);
                    _logger.LogDebug($"[RSS_DOWNLOAD] Encodage détecté depuis Content-Type: {detectedEncoding.WebName}");
                    return detectedEncoding;
                }
                catch
                {
                    // Continuer avec autres méthodes
                }
            }
        }

        // 3. Détecter depuis le contenu XML
        var contentText = Encoding.UTF8.GetString(content, 0, Math.Min(200, content.Length));
        // Only the first 200 bytes are read as UTF-8, enough for a normal declaration such as
        // <?xml version="1.0" encoding="windows-1252"?>. With UTF-16 bytes the zero bytes break
        // the match and the BOM checks below decide.
        var xmlEncodingMatch = Regex.Match(contentText, @"encoding\s*=\s*[""']([^""']+)[""']");
        if (xmlEncodingMatch.Success)
        {
            try
            {
                var detectedEncoding = Encoding.GetEncoding(xmlEncodingMatch.Groups[1].Value);
                _logger.LogDebug($"[RSS_DOWNLOAD] Encodage détecté depuis XML: {detectedEncoding.WebName}");
                return detectedEncoding;
            }
            catch
            {
                // Continuer avec défaut
            }
        }

        // 4. Détecter BOM
        if (content.Length >= 3)
        {
            // Bytes EF BB BF are the UTF-8 byte order mark.
            if (content[0] == 0xEF && content[1] == 0xBB && content[2] == 0xBF)
            {
                _logger.LogDebug($"[RSS_DOWNLOAD] BOM UTF-8 détecté");
                return Encoding.UTF8;
            }
        }

        if (content.Length >= 2)
        {
            // FF FE starts UTF-16 little-endian text, which .NET calls Encoding.Unicode; FE FF
            // below is big-endian.
            if (content[0] == 0xFF && content[1] == 0xFE)
            {
                _logger.LogDebug($"[RSS_DOWNLOAD] BOM UTF-16 LE détecté");
                return Encoding.Unicode;
            }
            if (content[0] == 0xFE && content[1] == 0xFF)
            {
                _logger.LogDebug($"[RSS_DOWNLOAD] BOM UTF-16 BE détecté");
                return Encoding.BigEndianUnicode;
            }
        }

        // 5. Défaut UTF-8
        _logger.LogDebug($"[RSS_DOWNLOAD] Utilisation de l'encodage par défaut UTF-8");
        return Encoding.UTF8;
    }

    private string GetExtensionFromContentType(string contentType)
    {
        // Exact, case-insensitive match on the bare media type; types such as image/svg+xml or
        // audio/ogg fall to ".bin".
        return contentType?.ToLower() switch
        {
            "image/jpeg" => ".jpg",
            "image/png" => ".png",
            "image/gif" => ".gif",
            "image/webp" => ".webp",
            "video/mp4" => ".mp4",
            "video/webm" => ".webm",
            "audio/mpeg" => ".mp3",
            "audio/wav" => ".wav",
            _ => ".bin"
        };
    }

    /// <summary>
    /// Nettoie le contenu RSS pour corriger les problèmes de formatage XML
    /// </summary>
    private string CleanRssContent(string xmlContent)
    {
        // Null, empty or whitespace text is returned unchanged. Otherwise four rewrites run in
        // order on the whole string; if any step throws, the original text is returned and all
        // earlier changes are dropped.
        if (string.IsNullOrWhiteSpace(xmlContent))
        {
            return xmlContent;
        }

        try
        {
            var cleanedContent = xmlContent;
            var hasChanges = false;

            // 1. Supprimer les balises <a> dans les titres
            var titlePattern = @"<title>\s*<a[^>]*>([^<]*)</a>\s*</title>";
            // Only a link whose text has no "<" is unwrapped, e.g. <title><a
            // href="/x">News</a></title> becomes <title>News</title>.
            var titleCleaned = Regex.Replace(cleanedContent, titlePattern, "<title>$1</title>", RegexOptions.IgnoreCase);
            if (titleCleaned != cleanedContent)
            {
                cleanedContent = titleCleaned;
                hasChanges = true;
                _logger.LogInformation($"[RSS_DOWNLOAD] Nettoyage : balises HTML retirées des titres");
            }

            // 2. Corriger les entités HTML dans les CDATA
            // Pattern pour détecter les CDATA problématiques
            var cdataPattern = @"<!\[CDATA\[(.*?)\]\]>";
            // Every CDATA block with no &amp;, &lt; or &gt; becomes ordinary text: its &, < and >
            // are rewritten as entities and the CDATA markers dropped, so a reader still gets
            // "a & b" where the feed had "a & b". A block that already holds one of the three
            // entities is left as is.
            cleanedContent = Regex.Replace(cleanedContent, cdataPattern, match =>
            {
                // The lazy pattern with Singleline stops at the first "]]>", so each CDATA block
                // is handled separately, even when it spans several lines.
                var cdataContent = match.Groups[1].Value;
                
                // Si le CDATA ne contient encore aucune entité échappée, échapper son contenu
                if (!cdataContent.Contains("&amp;") && 
                    !cdataContent.Contains("&lt;") && !cdataContent.Contains("&gt;"))
                {
                    cdataContent = cdataContent.Replace("&", "&amp;")
                                               .Replace("<", "&lt;")
                                               .Replace(">", "&gt;");
                    hasChanges = true;
                    _logger.LogDebug($"[RSS_DOWNLOAD] Nettoyage : caractères échappés dans CDATA");
                    return cdataContent;
                }
                
                // Blocks kept as CDATA are rebuilt with the same markers and content, so they come
                // out unchanged.
                return $"<![CDATA[{cdataContent}]]>";
            }, RegexOptions.Singleline);

            // 3. Supprimer les entités HTML incorrectes (&amp;amp; -> &amp;)
            if (cleanedContent.Contains("&amp;amp;"))
            {
                // Runs after the CDATA step, so "&amp;amp;" anywhere in the text becomes "&amp;";
                // one pass only, so "&amp;amp;amp;" becomes "&amp;amp;".
                cleanedContent = cleanedContent.Replace("&amp;amp;", "&amp;");
                hasChanges = true;
                _logger.LogInformation($"[RSS_DOWNLOAD] Nettoyage : entités HTML doubles corrigées");
            }

            // 4. Nettoyer les URLs malformées (retours à la ligne dans les URLs)
            var urlPattern = @"(<link>|<guid[^>]*>|<url>)(.*?)(</link>|</guid>|</url>)";
            // Each link, guid (with or without attributes) or url element is handled separately;
            // the lazy match ends at the first closing tag of any of the three kinds.
            cleanedContent = Regex.Replace(cleanedContent, urlPattern, match =>
            {
                var openTag = match.Groups[1].Value;
                var urlContent = match.Groups[2].Value;
                var closeTag = match.Groups[3].Value;
                
                // Supprimer les retours à la ligne dans les URLs
                var cleanedUrl = urlContent.Replace("\r", "").Replace("\n", "").Trim();
                if (cleanedUrl != urlContent)
                {
                    hasChanges = true;
                    _logger.LogDebug($"[RSS_DOWNLOAD] Nettoyage : retours à la ligne retirés des URLs");
                }
                
                return $"{openTag}{cleanedUrl}{closeTag}";
            }, RegexOptions.Singleline | RegexOptions.IgnoreCase);

            if (hasChanges)
            {
                _logger.LogInformation($"[RSS_DOWNLOAD] Contenu RSS nettoyé avec succès");
            }

            // The changed flag only controls the summary log line; the text is returned whether or
            // not anything changed.
            return cleanedContent;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, $"[RSS_DOWNLOAD] Erreur lors du nettoyage du contenu RSS, contenu original retourné");
            return xmlContent; // Retourner le contenu original en cas d'erreur
        }
    }
}
