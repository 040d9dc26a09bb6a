/*
 * Works on files below the configured BraraLinDir and MediasDir: it empties the upload temp
 * folders, saves an image given as a path, URL or base64 text, and hashes a file with MD5. Both
 * reset methods share Empty, and SaveImageAsync falls back to SaveBase64FileAsync.
 */
using System.Security.Cryptography;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Server files: the upload temp folder the devices write into, images, MD5 and base64 files.
    /// </summary>
    public class FileService : IFileService
    {
        private readonly IBraraLinConfiguration _configuration;
        private readonly IHttpClientFactory _httpClientFactory;

        public FileService(IBraraLinConfiguration configuration, IHttpClientFactory httpClientFactory)
        {
            _configuration = configuration;
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Deletes the folder's files and its subfolders with their contents, but keeps the folder
        /// itself, and a missing folder counts as empty. Every path that returns gives true, and
        /// I/O errors propagate as exceptions.
        /// </summary>
        private static bool Empty(string directory)
        {
            if (!Directory.Exists(directory))
                return true;
            foreach (var file in Directory.GetFiles(directory))
                File.Delete(file);
            foreach (var sub in Directory.GetDirectories(directory))
                Directory.Delete(sub, true);
            return true;
        }

        /// <summary>
        /// Empties the upload temp folder (BraraLinDir/nv/upload/braralin/prive/temp).
        /// </summary>
        public Task<bool> ResetServerAsync()
        {
            return Task.FromResult(Empty(Path.Combine(_configuration.BraraLinDir, "nv", "upload", "braralin", "prive", "temp")));
        }

        /// <summary>
        /// Also empties MediasDir/temp.
        /// </summary>
        public async Task<bool> ResetAllServerAsync()
        {
            return await ResetServerAsync() && Empty(Path.Combine(_configuration.MediasDir, "temp"));
        }

        /// <summary>
        /// The image is a file path, an http(s) URL or the image's bytes in base64.
        /// </summary>
        public async Task SaveImageAsync(string source, string destinationPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
            // The checks run in order. An existing file is copied over the destination, then an
            // absolute http or https URL is downloaded, and anything else is decoded as base64,
            // which throws FormatException on invalid text.
            if (File.Exists(source))
                File.Copy(source, destinationPath, true);
            else if (Uri.TryCreate(source, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                await File.WriteAllBytesAsync(destinationPath, await _httpClientFactory.CreateClient().GetByteArrayAsync(uri));
            else
                await SaveBase64FileAsync(source, destinationPath);
        }

        public async Task<string> ComputeMD5Async(string path)
        {
            if (!File.Exists(path))
                return "";
            await using var stream = File.OpenRead(path);
            // Returns 32 lowercase hex digits, and a missing file gives "" instead of an
            // exception.
            return Convert.ToHexString(await MD5.HashDataAsync(stream)).ToLowerInvariant();
        }

        public async Task SaveBase64FileAsync(string base64, string path)
        {
            var directory = Path.GetDirectoryName(path);
            // A bare file name has no directory part and is written relative to the current
            // directory.
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            await File.WriteAllBytesAsync(path, Convert.FromBase64String(base64));
        }
    }
}
