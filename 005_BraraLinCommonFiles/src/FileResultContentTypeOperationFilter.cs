/*
 * Adjusts each generated OpenAPI operation in two ways. A Produces attribute on the action method
 * collapses its responses into one 200 response listing those content types. A declared FileResult
 * response type appends a download notice to the description.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;

public class FileResultContentTypeOperationFilter : IOperationFilter
{
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        var produces = context.MethodInfo.GetCustomAttribute<ProducesAttribute>();
        if (produces != null)
        {
            // Earlier responses are discarded, and each media type is left without a schema.
            operation.Responses.Clear();
            operation.Responses.Add("200", new OpenApiResponse
            {
                Content = produces.ContentTypes.ToDictionary(
                    x => x,
                    x => new OpenApiMediaType())
            });
        }

        // With a null parameter list, the file notice below is never added.
        if (operation.Parameters == null)
            return;

        var metadata = context.ApiDescription.ActionDescriptor.EndpointMetadata;

        bool isFileResult = metadata.Any(m =>
            m is ProducesResponseTypeAttribute p && typeof(FileResult).IsAssignableFrom(p.Type));

        if (isFileResult)
        {
            operation.Description += "\n\n**Ce endpoint retourne un fichier qui sera téléchargé automatiquement.**";
        }
    }
}
