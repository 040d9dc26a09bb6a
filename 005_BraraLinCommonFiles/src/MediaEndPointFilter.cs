/*
 * Prunes the OpenAPI document by media type. Each path's first segment names the type, and a
 * substring classifier names the endpoint kind. Only combinations allowed by ShouldIncludeEndpoint
 * stay. Paths where either name comes out empty are kept untouched. Removed keys are collected
 * during the scan and deleted afterwards, because the path dictionary cannot change while
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

public class MediaEndpointFilter : IDocumentFilter
{
    
    public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
    {
        var pathsToRemove = new List<string>();

        foreach (var path in swaggerDoc.Paths)
        {
            var mediaType = ExtractMediaTypeFromPath(path.Key);
            var endpointName = ExtractEndpointNameFromPath(path.Key);

            if (!string.IsNullOrEmpty(mediaType) && !string.IsNullOrEmpty(endpointName))
            {
                var shouldInclude = ShouldIncludeEndpoint(mediaType, endpointName);
                
                if (!shouldInclude)
                {
                    pathsToRemove.Add(path.Key);
                }
            }
        }

        foreach (var pathToRemove in pathsToRemove)
        {
            swaggerDoc.Paths.Remove(pathToRemove);
        }
    }

    /// <summary>
    /// For "/media/file/3" this yields "media"; a path made only of slashes gives an empty string,
    /// which keeps the path.
    /// </summary>
    private string ExtractMediaTypeFromPath(string path)
    {
        var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        
        if (segments.Length == 0) return "";
        
        return segments[0];
    }

    /// <summary>
    /// Checks run in order and the first match wins. For example, "/command/folder/9/content" fails
    /// the GetFolder check because it contains "/content", so it returns GetFolderContent. A path
    /// matching none of the checks returns an empty string.
    /// </summary>
    private string ExtractEndpointNameFromPath(string path)
    {
        if (path.Contains("/folder/search"))
            return "SearchFolders";
        if (path.Contains("/file") && path.EndsWith("/metadata"))
            return "GetFileMetadata";
        if (path.Contains("/file/") && !path.Contains("/metadata"))
            return "GetFile";
        if (path.Contains("/file/search"))
            return "SearchFiles";
        if (path.Contains("/folder/") && !path.Contains("/content") && !path.Contains("/search"))
            return "GetFolder";
        if (path.Contains("/folder/") && path.Contains("/content"))
            return "GetFolderContent";
        if (path.EndsWith("/summary"))
            return "GetSummary";
        if (!path.Contains("/"))
            return "GetRootItems";
        
        return "";
    }
    private bool ShouldIncludeEndpoint(string mediaType, string endpointName)
    {
        // The comparison is case-insensitive. Media and playlist keep every endpoint, while
        // command, design and widget keep only three kinds, and any other type is removed. For
        // example, "/design/file/7" is classified GetFile and dropped.
        switch (mediaType.ToLowerInvariant())
        {
            case "media":
            case "playlist":
                return true;
                
            case "command":
            case "design":
            case "widget":
                return endpointName == "GetRootItems" || 
                       endpointName == "GetFolderContent" || 
                       endpointName == "GetSummary";
                       
            default:
                return false;
        }
    }
}
