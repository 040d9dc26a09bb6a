/*
 * Removes every component schema from the OpenAPI document except ChunkUploadResponse.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Linq;

public class HideSchemaDocumentFilter : IDocumentFilter
{
    public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
    {
        var typesToKeep = new[] { "ChunkUploadResponse" };

        // Keys are copied to a list first because the schema dictionary cannot be modified while
        // it is being enumerated.
        var schemasToRemove = swaggerDoc.Components.Schemas
            .Where(pair => !typesToKeep.Contains(pair.Key))
            .Select(pair => pair.Key)
            .ToList();

        foreach (var schemaKey in schemasToRemove)
        {
            swaggerDoc.Components.Schemas.Remove(schemaKey);
        }
    }
}
