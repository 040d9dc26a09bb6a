using System;
using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

/// <summary>
/// Restricts an action to servers whose configured media URL contains the given text. On other servers
/// it answers 404, as if the route did not exist.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class VisibleOnlyOnServerAttribute : ActionFilterAttribute
{
    public readonly string _serverUrl;

    public VisibleOnlyOnServerAttribute(string serverUrl)
    {
        _serverUrl = serverUrl;
    }

    public override void OnActionExecuting(ActionExecutingContext context)
    {
        // Decided from the configured media URL, not the client-supplied Host header.
        var serverHost = AppConfig.Configuration.mediasURL;

        // This is a case-insensitive substring match against the configured media URL.
        if (!serverHost.Contains(_serverUrl, StringComparison.OrdinalIgnoreCase))
        {
            // Bloque l’accès si l’URL ne correspond pas
            context.Result = new NotFoundResult();
            return;
        }

        base.OnActionExecuting(context);
    }
}
/// <summary>
/// Hides restricted operations in the docs by tagging them. HideTagsDocumentFilter removes anything
/// tagged "Hidden".
/// </summary>
public class ServerSpecificOperationFilter : IOperationFilter
{
    private readonly IWebHostEnvironment _env;

    public ServerSpecificOperationFilter(IWebHostEnvironment env, IConfiguration config)
    {
        _env = env;
    }

    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        var methodInfo = context.MethodInfo;
        var attr = methodInfo?.GetCustomAttributes(true)
            .OfType<VisibleOnlyOnServerAttribute>()
            .FirstOrDefault();

        if (attr is not null)
        {
            // Decided from the configured media URL, not the request host, so every caller sees
            // the same document.
            var _serverUrl = AppConfig.Configuration.mediasURL.ToLower();
            var allowedUrl = attr._serverUrl.ToLower();
            if (!_serverUrl.Contains(allowedUrl))
            {
                // This name must match the one in HideTagsDocumentFilter, or the operation stays
                // listed.
                operation.Tags.Add(new OpenApiTag { Name = "Hidden" }); // Cache l'endpoint
            }
        }
    }
}
