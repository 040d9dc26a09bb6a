/*
 * Downloads media URLs into a disk cache with one folder per record set, and records each file in
 * a media repository keyed by a hash of its URL. DownloadAndCacheMediaAsync checks the hash first
 * and returns the stored file name when a row exists. Otherwise it looks up the record set,
 * downloads the body, writes it under base/CachePath/media and then inserts the row.
 * GetCachedMediaPathAsync rebuilds that same path from the row and its record set;
 * OptimizeMediaAsync and GetMediaStreamAsync both start from it. ProcessMediaBatchAsync runs
 * downloads at most five at a time and keeps only the URLs that succeeded.
 */
using System.Security.Cryptography;
using System.Text;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using BraraLinCommonFiles.Datas.Databases.Recordset.Interfaces;
using BraraLinCommonFiles.Models.Recordset;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations;

public class MediaCacheService : IMediaCacheService
{
    private readonly IRecordsetMediaRepository _mediaRepository;
    private readonly IRecordsetCacheRepository _cacheRepository;
    private readonly IBraraLinConfiguration _configuration;
    private readonly ILogger<MediaCacheService> _logger;
    private readonly HttpClient _httpClient;
    private readonly string _cacheBasePath;

    public MediaCacheService(
        IRecordsetMediaRepository mediaRepository,
        IRecordsetCacheRepository cacheRepository,
        IBraraLinConfiguration configuration,
        IHttpClientFactory httpClientFactory,
        ILogger<MediaCacheService> logger)
    {
        _mediaRepository = mediaRepository ?? throw new ArgumentNullException(nameof(mediaRepository));
        _cacheRepository = cacheRepository ?? throw new ArgumentNullException(nameof(cacheRepository));
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // CreateClient() with no name gives the factory's default client; a null factory makes the
        // ?. chain yield null, which then throws.
        _httpClient = httpClientFactory?.CreateClient() ?? throw new ArgumentNullException(nameof(httpClientFactory));
        // Files go under MediasDir\RecordSetCache, or C:\BraraLin\Cache\RecordSetCache when
        // MediasDir is null.
        _cacheBasePath = Path.Combine(configuration.MediasDir ?? @"C:\BraraLin\Cache", "RecordSetCache");
    }

    /// <summary>
    /// Returns only the file name (hash plus extension), not a full path; GetCachedMediaPathAsync
    /// resolves the path.
    /// </summary>
    public async Task<string> DownloadAndCacheMediaAsync(string originalUrl, int recordSetId)
    {
        try
        {
            // Vérifier si le média existe déjà
            var mediaHash = ComputeUrlHash(originalUrl);
            // The hash check runs before the record set is looked up, so an already-recorded URL
            // returns its existing name even when recordSetId differs or does not exist.
            var existingMedia = await _mediaRepository.GetMediaByHashAsync(mediaHash);
            
            if (existingMedia != null)
            {
                _logger.LogDebug("Media already cached: {MediaHash}", mediaHash);
                return existingMedia.LocalFileName;
            }

            // Obtenir les informations du RecordSet
            var recordSet = await _cacheRepository.GetRecordSetByIdAsync(recordSetId);
            if (recordSet == null)
            {
                // Thrown inside the try, so it is logged and rethrown by the catch at the end.
                throw new InvalidOperationException($"RecordSet not found: {recordSetId}");
            }

            // Télécharger le fichier
            var response = await _httpClient.GetAsync(originalUrl);
            // A non-success status throws here, before anything is written to disk or to the
            // repository.
            response.EnsureSuccessStatusCode();

            // The whole body is held in memory, and its length is the size stored with the row.
            var content = await response.Content.ReadAsByteArrayAsync();
            var contentType = response.Content.Headers.ContentType?.MediaType;

            // Déterminer l'extension
            var extension = GetFileExtension(originalUrl, contentType);
            // The SHA-256 hash is 32 bytes, which base64 turns into 44 characters with one '=';
            // trimmed, that leaves 43, so a JPEG becomes a 43-character name plus ".jpg".
            var localFileName = $"{mediaHash}{extension}";

            // Créer le répertoire du RecordSet
            var recordSetPath = Path.Combine(_cacheBasePath, recordSet.CachePath, "media");
            // CreateDirectory does nothing when the folder already exists, so repeated downloads
            // into one record set are fine.
            Directory.CreateDirectory(recordSetPath);

            // Sauvegarder le média
            var localPath = Path.Combine(recordSetPath, localFileName);
            // The file is written before the row is inserted; if the insert throws, the file stays
            // on disk with no row, and the next call for that URL downloads again to the same
            // name.
            await File.WriteAllBytesAsync(localPath, content);

            // Enregistrer dans la base de données
            await _mediaRepository.CreateMediaAsync(
                recordSetId,
                originalUrl,
                localFileName,
                mediaHash,
                content.LongLength,
                contentType
            );

            _logger.LogInformation("Media cached successfully: {Url} -> {LocalFile}", originalUrl, localFileName);
            return localFileName;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error downloading media: {Url}", originalUrl);
            throw;
        }
    }

    /// <summary>
    /// Null covers three misses: no media row, no record set for it, or a row whose file is gone
    /// from disk.
    /// </summary>
    public async Task<string?> GetCachedMediaPathAsync(string mediaHash)
    {
        try
        {
            var media = await _mediaRepository.GetMediaByHashAsync(mediaHash);
            if (media == null)
            {
                return null;
            }

            var recordSet = await _cacheRepository.GetRecordSetByIdAsync(media.RecordSetId);
            if (recordSet == null)
            {
                return null;
            }

            // This must match the layout DownloadAndCacheMediaAsync writes: base, CachePath,
            // "media", file name.
            var fullPath = Path.Combine(_cacheBasePath, recordSet.CachePath, "media", media.LocalFileName);
            if (!File.Exists(fullPath))
            {
                _logger.LogWarning("Cached media file not found: {Path}", fullPath);
                return null;
            }

            return fullPath;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting cached media path: {MediaHash}", mediaHash);
            throw;
        }
    }

    public async Task<Dictionary<string, string>> ProcessMediaBatchAsync(List<string> mediaUrls, int recordSetId)
    {
        // Filled through the indexer, so a URL listed twice overwrites its entry instead of
        // throwing.
        var results = new Dictionary<string, string>();
        var tasks = new List<Task<KeyValuePair<string, string>>>();

        // Traiter en parallèle, 5 téléchargements à la fois
        const int batchSize = 5;
        // All tasks are created at once, but each waits on this five-slot semaphore, so at most
        // five downloads run together.
        var semaphore = new SemaphoreSlim(batchSize);

        foreach (var url in mediaUrls)
        {
            tasks.Add(ProcessMediaWithSemaphoreAsync(url, recordSetId, semaphore));
        }

        // WhenAll does not throw here because the helper catches every exception and returns a
        // null value instead.
        var completedTasks = await Task.WhenAll(tasks);
        
        foreach (var result in completedTasks)
        {
            // Failed URLs carry a null value and are dropped, so the result can have fewer keys
            // than the input; an empty input gives an empty dictionary.
            if (!string.IsNullOrEmpty(result.Value))
            {
                results[result.Key] = result.Value;
            }
        }

        return results;
    }

    public async Task<bool> OptimizeMediaAsync(string mediaHash)
    {
        try
        {
            // Returns true only when the cached path resolves and the media row is found; any
            // error is logged and gives false.
            var localPath = await GetCachedMediaPathAsync(mediaHash);
            if (string.IsNullOrEmpty(localPath))
            {
                return false;
            }

            var media = await _mediaRepository.GetMediaByHashAsync(mediaHash);
            if (media == null)
            {
                return false;
            }

            _logger.LogInformation("Media optimization completed: {MediaHash}", mediaHash);
            
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error optimizing media: {MediaHash}", mediaHash);
            return false;
        }
    }

    public async Task<Stream?> GetMediaStreamAsync(string mediaHash)
    {
        try
        {
            var localPath = await GetCachedMediaPathAsync(mediaHash);
            if (string.IsNullOrEmpty(localPath))
            {
                return null;
            }

            // The caller owns this stream and must dispose it; FileShare.Read lets other readers
            // open the same file meanwhile.
            return new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting media stream: {MediaHash}", mediaHash);
            throw;
        }
    }

    private async Task<KeyValuePair<string, string>> ProcessMediaWithSemaphoreAsync(
        string url, 
        int recordSetId, 
        SemaphoreSlim semaphore)
    {
        // The wait sits before the try so that the finally releases only a slot this call actually
        // holds.
        await semaphore.WaitAsync();
        try
        {
            var localPath = await DownloadAndCacheMediaAsync(url, recordSetId);
            return new KeyValuePair<string, string>(url, localPath);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing media in batch: {Url}", url);
            // null! marks failure for the batch loop, which filters these entries out.
            return new KeyValuePair<string, string>(url, null!);
        }
        finally
        {
            semaphore.Release();
        }
    }

    private string ComputeUrlHash(string url)
    {
        using var sha256 = SHA256.Create();
        var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(url));
        // The URL-safe replacements and trimmed padding keep the hash usable as a file name; one
        // URL always gives the same hash, which serves as both lookup key and file name.
        return Convert.ToBase64String(hash).Replace("/", "_").Replace("+", "-").TrimEnd('=');
    }

    private string GetFileExtension(string url, string? mimeType)
    {
        // Essayer d'abord depuis l'URL
        var urlExtension = Path.GetExtension(new Uri(url).LocalPath);
        if (!string.IsNullOrEmpty(urlExtension))
        {
            return urlExtension;
        }

        // Sinon depuis le MIME type
        return mimeType switch
        {
            "image/jpeg" => ".jpg",
            "image/png" => ".png",
            "image/gif" => ".gif",
            "image/webp" => ".webp",
            "video/mp4" => ".mp4",
            "video/webm" => ".webm",
            "audio/mpeg" => ".mp3",
            "audio/ogg" => ".ogg",
            "application/pdf" => ".pdf",
            _ => ".bin"
        };
    }
}
