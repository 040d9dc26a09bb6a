using Microsoft.AspNetCore.StaticFiles;

namespace BraraLinCommonFiles.Datas.Common.Utilities
{
    /// <summary>
    /// File name, extension and MIME checks for the files the server reads, writes and serves.
    /// </summary>
    public static class FileUtils
    {
        private static readonly FileExtensionContentTypeProvider ContentTypes = new FileExtensionContentTypeProvider();

        private static readonly HashSet<string> AllowedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".svg", ".ico", ".tif", ".tiff",
            ".mp4", ".avi", ".mov", ".wmv", ".mkv", ".webm", ".mpg", ".mpeg", ".m4v",
            ".mp3", ".wav", ".ogg", ".m4a", ".wma", ".aac",
            ".ttf", ".otf", ".woff", ".woff2",
            ".xml", ".json", ".txt", ".csv", ".pdf", ".html", ".htm", ".css", ".zip"
        };

        /// <summary>
        /// Removes the characters a file path may not hold (control characters, &lt; &gt; " | ? *); separators and
        /// drive colons stay, so a whole path can be passed.
        /// </summary>
        public static string SanitizeFilename(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return filename;
            return new string(filename.Where(c => c >= 32 && "<>\"|?*".IndexOf(c) < 0).ToArray());
        }

        /// <summary>
        /// A relative path sent with \ or / (a Windows client, a URL) with this system's separator in their place.
        /// </summary>
        public static string ToSystemPath(string path)
        {
            return path?.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
        }

        public static bool CheckFileExtensionValid(string path)
        {
            return AllowedExtensions.Contains(Path.GetExtension(path ?? ""));
        }

        /// <summary>
        /// MIME type from the file name's extension; application/octet-stream when unknown.
        /// </summary>
        public static string GetMimeType(string path)
        {
            return ContentTypes.TryGetContentType(path, out var mime) ? mime : "application/octet-stream";
        }

        /// <summary>
        /// MIME type from the file's first bytes (images, PDF, zip, media containers); the extension decides otherwise.
        /// </summary>
        public static string GetMimeFromFile(string path)
        {
            var head = new byte[12];
            int n;
            using (var stream = File.OpenRead(path))
                n = stream.Read(head, 0, head.Length);
            bool Starts(params byte[] magic) => n >= magic.Length && head.Take(magic.Length).SequenceEqual(magic);
            if (Starts(0x89, 0x50, 0x4E, 0x47)) return "image/png";
            if (Starts(0xFF, 0xD8, 0xFF)) return "image/jpeg";
            if (Starts(0x47, 0x49, 0x46, 0x38)) return "image/gif";
            if (Starts(0x42, 0x4D)) return "image/bmp";
            if (Starts(0x25, 0x50, 0x44, 0x46)) return "application/pdf";
            if (Starts(0x50, 0x4B, 0x03, 0x04)) return "application/zip";
            if (Starts(0x52, 0x49, 0x46, 0x46) && n >= 12 && head[8] == 0x57 && head[9] == 0x45) return "image/webp";
            if (n >= 8 && head[4] == 0x66 && head[5] == 0x74 && head[6] == 0x79 && head[7] == 0x70) return "video/mp4";
            return GetMimeType(path);
        }

        /// <summary>
        /// Media, font and document types are served; executables and scripts are not.
        /// </summary>
        public static bool CheckMimeTypeValid(string mimeType, string path)
        {
            if (string.IsNullOrEmpty(mimeType))
                return false;
            string mime = mimeType.ToLowerInvariant();
            if (mime.StartsWith("image/") || mime.StartsWith("video/") || mime.StartsWith("audio/") || mime.StartsWith("font/"))
                return true;
            if (mime is "application/xml" or "text/xml" or "application/json" or "text/plain" or "text/csv" or "application/pdf"
                or "text/html" or "text/css" or "application/zip" or "application/x-zip-compressed")
                return true;
            return mime.Contains("font") || (mime == "application/octet-stream" && CheckFileExtensionValid(path));
        }
    }
}
