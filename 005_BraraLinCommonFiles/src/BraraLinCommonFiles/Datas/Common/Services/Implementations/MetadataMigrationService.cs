/*
 * Rewrites metadata.json files from a layout holding a "mappedFields" array of strings into one
 * holding a "mapping" object. The single-file step skips files without mappedFields and rebuilds
 * mapping from "source --> target" strings only when mapping is absent. It then drops
 * mappedFields, writes the original text to a timestamped backup and overwrites the file with
 * indented JSON. The bulk step finds every metadata.json under a folder tree, runs the single-file
 * step on each, counts those rewritten and logs and skips any that throw.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations;

public class MetadataMigrationService : IMetadataMigrationService
{
    private readonly ILogger<MetadataMigrationService> _logger;

    public MetadataMigrationService(ILogger<MetadataMigrationService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// False means the file is missing or has no mappedFields; true means it was rewritten; parse
    /// and I/O errors are logged and rethrown.
    /// </summary>
    public async Task<bool> MigrateMetadataFileAsync(string metadataPath)
    {
        try
        {
            if (!File.Exists(metadataPath))
            {
                _logger.LogWarning($"Fichier metadata.json introuvable : {metadataPath}");
                return false;
            }

            var jsonContent = await File.ReadAllTextAsync(metadataPath);
            // JObject.Parse throws when the root is not a JSON object, and the catch rethrows
            // that.
            var metadata = JObject.Parse(jsonContent);

            // Vérifier si la migration est nécessaire
            if (!metadata.ContainsKey("mappedFields"))
            {
                _logger.LogInformation($"Pas de champ mappedFields dans {metadataPath}, aucune migration nécessaire");
                return false;
            }

            _logger.LogInformation($"Migration du fichier {metadataPath}");

            // Stratégie de migration :
            // 1. Si 'mapping' existe déjà, on le conserve
            // 2. Sinon, on le reconstruit à partir de 'mappedFields'
            if (!metadata.ContainsKey("mapping"))
            {
                // When mappedFields is not an array, no mapping is built, yet mappedFields is
                // still removed below.
                var mappedFieldsArray = metadata["mappedFields"] as JArray;
                if (mappedFieldsArray != null)
                {
                    var reconstructedMapping = new JObject();
                    
                    foreach (var field in mappedFieldsArray)
                    {
                        var fieldString = field.ToString();
                        // Example: "Name --> title" splits into two parts, giving mapping["Name"]
                        // = "title"; a string with no separator or two of them is skipped, and a
                        // repeated source keeps the last target.
                        var parts = fieldString.Split(new[] { " --> " }, StringSplitOptions.RemoveEmptyEntries);
                        
                        if (parts.Length == 2)
                        {
                            var dataSource = parts[0].Trim();
                            var tvtField = parts[1].Trim();
                            
                            // Créer l'entrée de mapping (sans fieldId pour les anciens formats)
                            reconstructedMapping[dataSource] = tvtField;
                        }
                    }
                    
                    metadata["mapping"] = reconstructedMapping;
                    _logger.LogInformation("Champ mapping reconstruit à partir de mappedFields");
                }
            }

            // 3. Supprimer l'ancien champ mappedFields
            metadata.Remove("mappedFields");

            // 4. Sauvegarder une copie de sécurité
            var backupPath = metadataPath + $".backup_{DateTime.Now:yyyyMMddHHmmss}";
            // The backup holds the original unparsed text and is written before the overwrite; its
            // name is stamped to the second, so two runs on the same file within one second share
            // a backup path.
            await File.WriteAllTextAsync(backupPath, jsonContent);
            _logger.LogInformation($"Sauvegarde créée : {backupPath}");

            // 5. Écrire le nouveau fichier
            var newJsonContent = metadata.ToString(Newtonsoft.Json.Formatting.Indented);
            // The whole object is written back, keeping existing key order; a newly built mapping
            // is appended at the end.
            await File.WriteAllTextAsync(metadataPath, newJsonContent);
            
            _logger.LogInformation($"Migration terminée pour {metadataPath}");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Erreur lors de la migration de {metadataPath}");
            throw;
        }
    }

    /// <summary>
    /// Returns how many files were rewritten; a missing folder gives 0 without throwing.
    /// </summary>
    public async Task<int> MigrateAllMetadataFilesAsync(string cacheBasePath)
    {
        try
        {
            var migratedCount = 0;
            
            if (!Directory.Exists(cacheBasePath))
            {
                _logger.LogWarning($"Répertoire de cache introuvable : {cacheBasePath}");
                return 0;
            }

            // Parcourir tous les répertoires contenant un metadata.json
            var metadataFiles = Directory.GetFiles(cacheBasePath, "metadata.json", SearchOption.AllDirectories);
            
            _logger.LogInformation($"{metadataFiles.Length} fichiers metadata.json trouvés dans {cacheBasePath}");

            foreach (var metadataFile in metadataFiles)
            {
                try
                {
                    // Per-file errors are caught here so that one bad file does not stop the rest;
                    // the outer catch only sees errors from listing the folder.
                    var wasMigrated = await MigrateMetadataFileAsync(metadataFile);
                    if (wasMigrated)
                    {
                        migratedCount++;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"Erreur lors de la migration de {metadataFile}, passage au suivant");
                    // Continue avec les autres fichiers même si un fichier échoue
                }
            }

            _logger.LogInformation($"Migration terminée : {migratedCount} fichiers migrés sur {metadataFiles.Length}");
            return migratedCount;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Erreur lors de la migration en masse");
            throw;
        }
    }
}
