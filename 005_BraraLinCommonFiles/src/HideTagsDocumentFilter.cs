/*
 * Removes everything tagged "Hidden" from the OpenAPI document; ServerSpecificOperationFilter adds
 * that tag to endpoints meant for other servers. It drops root tag entries with that name, then
 * every operation carrying it, then any path left with no operations.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Collections.Generic;
using System.Linq;

public class HideTagsDocumentFilter : IDocumentFilter
{
    private readonly string[] _tagsToHide = new[] { "Hidden" };
    public HideTagsDocumentFilter()
    {
        
    }

    public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
    {
        // This is a guard only; with the fixed one-element array it never returns here.
        if (_tagsToHide == null || !_tagsToHide.Any())
            return;

        // 🔵 1. Supprimer les tags racines (dans la section `tags`)
        swaggerDoc.Tags = swaggerDoc.Tags?.Where(tag => !_tagsToHide.Contains(tag.Name)).ToList();

        // 🔵 2. Supprimer les endpoints contenant au moins un tag masqué
        var pathsToRemove = new List<string>();

        foreach (var pathItem in swaggerDoc.Paths)
        {
            var operations = pathItem.Value.Operations;

            // Removals are gathered into lists and applied after each loop, since the path and
            // operation dictionaries cannot change while being enumerated.
            var operationsToRemove = new List<OperationType>();

            foreach (var operation in operations)
            {
                var tags = operation.Value.Tags.Select(t => t.Name);

                if (tags.Any(tag => _tagsToHide.Contains(tag)))
                {
                    operationsToRemove.Add(operation.Key);
                }
            }

            foreach (var opType in operationsToRemove)
            {
                operations.Remove(opType);
            }

            // Paths with no operations left are removed entirely, including paths that had none to
            // begin with.
            if (operations.Count == 0)
            {
                pathsToRemove.Add(pathItem.Key);
            }
        }

        foreach (var path in pathsToRemove)
        {
            swaggerDoc.Paths.Remove(path);
        }
    }
}
