/*
 * Stores each feed's record set as a database row found by a hash of its URL, plus a folder named
 * by the row id under the RSS cache directory. LoadMetadataAsync combines the row's source URL
 * with metadata.json and rebuilds a mapping model from it. CreateRecordSetAsync reuses the row for
 * an identical URL or creates one. SaveAsync updates metadata.json, writes the XML and JSON
 * outputs, and only then marks the row as fetched.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces.RSS;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using BraraLinCommonFiles.Datas.Databases.Recordset.Interfaces;
using BraraLinCommonFiles.Models.Container;
using BraraLinCommonFiles.Models.RSS;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations.RSS
{
    /// <summary>
    /// Keeps a feed's record set: its RecordSetCache row, and in MediasDir/misc/cache/rss/{id} the files
    /// metadata.json (source URL, encoding, "mapping" of source element to field), recordset.xml and recordset.json.
    /// </summary>
    public class RssPersistenceService : IRssPersistenceService
    {
        private readonly IRecordsetCacheRepository _repository;
        private readonly string _cacheBasePath;

        public RssPersistenceService(IRecordsetCacheRepository repository, IBraraLinConfiguration configuration)
        {
            _repository = repository;
            // The cache root is fixed here as MediasDir/misc/cache/rss, and each record set's
            // folder is its numeric id under it.
            _cacheBasePath = Path.Combine(configuration.MediasDir, "misc", "cache", "rss");
        }

        private string Dir(int recordSetId) => Path.Combine(_cacheBasePath, recordSetId.ToString());

        public async Task<RssMetadata?> LoadMetadataAsync(int recordSetId)
        {
            var recordSet = await _repository.GetRecordSetByIdAsync(recordSetId);
            // Without a database row there is no metadata at all. A row without metadata.json
            // still yields its source URL.
            if (recordSet == null)
                return null;
            var metadata = new RssMetadata { SourceUrl = recordSet.SourceUrl };
            var file = Path.Combine(Dir(recordSetId), "metadata.json");
            if (!File.Exists(file))
                return metadata;
            var json = JsonNode.Parse(await File.ReadAllTextAsync(file)) as JsonObject;
            metadata.Encoding = json?["encoding"]?.GetValue<string>();
            // Each key of "mapping" names a source element and its value names a field. An empty
            // object leaves Mapping null.
            if (json?["mapping"] is JsonObject mapping && mapping.Count > 0)
            {
                var model = new RssMappingModel();
                foreach (var (source, field) in mapping)
                {
                    // The field is matched to a public instance property of the same name,
                    // ignoring case. Unknown names and properties that are not strings are
                    // skipped.
                    var property = typeof(RssMappingModel).GetProperty(field?.ToString() ?? "",
                        System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    if (property?.PropertyType == typeof(string))
                    {
                        property.SetValue(model, source);
                        // IsValid is set once any field has been mapped. If none matches, the
                        // model keeps its default IsValid.
                        model.IsValid = true;
                    }
                }
                metadata.Mapping = model;
            }
            return metadata;
        }

        public async Task<int> CreateRecordSetAsync(string url)
        {
            // The key is the Base64 form of the SHA-256 of the URL's UTF-8 bytes. The URL must
            // match exactly to reuse a row, so a change of case or a trailing slash gives a new
            // record set.
            string hash = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(url)));
            var existing = await _repository.GetRecordSetByUrlHashAsync(hash);
            return existing?.Id ?? await _repository.CreateRecordSetAsync(url, hash, "", "rss", 15);
        }

        public async Task SaveAsync(int recordSetId, TransformResult transform, string? encoding, RssMappingModel? mapping)
        {
            var dir = Dir(recordSetId);
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "metadata.json");
            // The existing metadata.json is read and updated in place, so keys not set below, such
            // as "mapping", are kept. A missing or unreadable object starts empty.
            var json = (File.Exists(file) ? JsonNode.Parse(await File.ReadAllTextAsync(file)) as JsonObject : null) ?? new JsonObject();
            var recordSet = await _repository.GetRecordSetByIdAsync(recordSetId);
            json["sourceUrl"] = recordSet?.SourceUrl;
            json["encoding"] = encoding;
            json["sourceFormat"] = transform.Metadata.SourceFormat;
            json["itemCount"] = transform.Items.Count;
            json["lastUpdate"] = DateTime.UtcNow;
            await File.WriteAllTextAsync(file, json.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            await File.WriteAllTextAsync(Path.Combine(dir, "recordset.xml"), transform.TransformedXml, Encoding.UTF8);
            // With no JSON output, any recordset.json from an earlier save is left as it was.
            if (transform.TransformedJson != null)
                await File.WriteAllTextAsync(Path.Combine(dir, "recordset.json"), transform.TransformedJson, Encoding.UTF8);
            // The row's fetch time is updated only after every file has been written.
            await _repository.UpdateLastFetchAsync(recordSetId);
        }
    }
}
