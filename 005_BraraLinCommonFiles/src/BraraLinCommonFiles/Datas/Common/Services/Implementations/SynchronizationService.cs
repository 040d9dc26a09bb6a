/*
 * Saves a device's pull-mode registration as a text file in the "pullmode" folder under the
 * configured medias folder. The folder is created on each call if needed. The device name is
 * sanitized and cut down to its last path segment. Each call overwrites the device's earlier file.
 */
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using BraraLinCommonFiles.Datas.Common.Utilities;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Devices in pull mode leave their registration in MediasDir/pullmode/{device}.txt, where the server's
    /// publication finds them.
    /// </summary>
    public class SynchronizationService : ISynchronizationService
    {
        private readonly IBraraLinConfiguration _configuration;

        public SynchronizationService(IBraraLinConfiguration configuration)
        {
            _configuration = configuration;
        }

        public async Task RegisterPullModeAsync(string deviceName, string data)
        {
            string directory = Path.Combine(_configuration.MediasDir, "pullmode");
            Directory.CreateDirectory(directory);
            // Path.GetFileName keeps only the last segment, so "a/b" becomes "b" and the file
            // stays inside pullmode.
            string name = Path.GetFileName(FileUtils.SanitizeFilename(deviceName ?? ""));
            // A null or empty name, or one that is empty after the checks above, writes nothing;
            // null data writes an empty file.
            if (name.Length > 0)
                await File.WriteAllTextAsync(Path.Combine(directory, name + ".txt"), data ?? "");
        }
    }
}
