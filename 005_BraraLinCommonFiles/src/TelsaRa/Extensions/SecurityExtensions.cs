using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using BraraLinCommonFiles.Datas.Common.Security.Content;
using TelsaRa.Services;

namespace TelsaRa.Extensions
{
    /// <summary>
    /// Extensions pour la configuration de la sécurité dans l'API
    /// </summary>
    public static class SecurityExtensions
    {
        /// <summary>
        /// Configure la sécurité avec HtmlSanitizer pour l'API
        /// </summary>
        public static IServiceCollection ConfigureSecurityWithHtmlSanitizer(this IServiceCollection services)
        {
            // Remplacer l'implémentation IContentSanitizer par HtmlSanitizerContentSanitizer pour l'API
            services.Replace(ServiceDescriptor.Singleton<IContentSanitizer, HtmlSanitizerContentSanitizer>());
            
            // Replace removes only the first IContentSanitizer registration and adds this
            // singleton, or just adds it when none existed.
            return services;
        }
    }
}
