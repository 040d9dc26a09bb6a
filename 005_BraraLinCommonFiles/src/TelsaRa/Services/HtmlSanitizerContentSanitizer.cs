using Ganss.Xss;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using BraraLinCommonFiles.Datas.Common.Security.Content;
using BraraLinCommonFiles.Datas.Common.Security.Pipeline.Models;

namespace TelsaRa.Services
{
    /// <summary>
    /// Implémentation de IContentSanitizer utilisant la bibliothèque HtmlSanitizer
    /// pour l'API REST HTTP (ASP.NET Core) - Version API
    /// 
    /// Hérite de SecureHtmlContentSanitizer pour mutualiser les fonctionnalités communes
    /// et implémente spécifiquement les méthodes async pour l'API REST
    /// </summary>
    public class HtmlSanitizerContentSanitizer : SecureHtmlContentSanitizer
    {
        /// <summary>
        /// There is a single instance per sanitizer, and the sanitizer is registered as a
        /// singleton, so every request shares this configuration.
        /// </summary>
        private readonly HtmlSanitizer _htmlSanitizer;

        public HtmlSanitizerContentSanitizer(ILogger<HtmlSanitizerContentSanitizer> logger) : base(logger)
        {
            _htmlSanitizer = new HtmlSanitizer();
            // Configuration runs once, before the first call. Any change here affects all callers.
            ConfigureSanitizerForApi();
        }

        /// <summary>
        /// Configuration du sanitizer pour l'API REST
        /// </summary>
        private void ConfigureSanitizerForApi()
        {
            // Configuration restrictive pour API REST
            _htmlSanitizer.AllowedTags.Clear();
            // The defaults are emptied so only the lists below apply. With no attributes or CSS
            // properties allowed, even kept tags lose every attribute and style.
            _htmlSanitizer.AllowedAttributes.Clear();
            _htmlSanitizer.AllowedCssProperties.Clear();
            _htmlSanitizer.AllowedSchemes.Clear();
            
            // Balises très basiques autorisées pour l'API
            var allowedTags = new[] { "b", "i", "u", "br", "p", "strong", "em" };
            foreach (var tag in allowedTags)
            {
                _htmlSanitizer.AllowedTags.Add(tag);
            }
            
            // Seuls les schémas d'URL http et https sont autorisés pour l'API
            _htmlSanitizer.AllowedSchemes.Add("http");
            _htmlSanitizer.AllowedSchemes.Add("https");

            LogSecurityEvent("info", "HtmlSanitizer configuré pour TelsaRa");
        }

        // ✅ IMPLÉMENTATIONS ASYNC obligatoires (API REST)

        public override async Task<string> SanitizeHtmlAsync(string htmlContent)
        {
            // Null and empty input both return "", never null.
            if (string.IsNullOrEmpty(htmlContent))
                return string.Empty;

            var startTime = DateTime.UtcNow;
            try
            {
                LogSecurityEvent("debug", $"[API] Sanitisation HTML - Taille: {htmlContent.Length}");
                
                // Traitement async pour éviter les blocages
                var result = await Task.Run(() => _htmlSanitizer.Sanitize(htmlContent));
                
                var duration = DateTime.UtcNow - startTime;
                LogSecurityEvent("debug", $"[API] Sanitisation terminée en {duration.TotalMilliseconds}ms - Taille sortie: {result?.Length ?? 0}");
                
                // A null result from Sanitize is mapped to "", so callers never get null.
                return result ?? string.Empty;
            }
            catch (Exception ex)
            {
                var duration = DateTime.UtcNow - startTime;
                // After a failure the caller gets the text-sanitized form from SanitizeText
                // instead of an exception.
                LogSecurityEvent("error", $"[API] Erreur sanitisation après {duration.TotalMilliseconds}ms", ex);
                
                // Fallback : sanitisation en texte
                return SanitizeText(htmlContent);
            }
        }

        public override async Task<SecurityValidationResult> ValidateHtmlAsync(string htmlContent)
        {
            var startTime = DateTime.UtcNow;
            var result = CreateValidationResult("API_HTML_SANITIZER_VALIDATION");

            // Empty or null content counts as valid with risk 0 and skips every check.
            if (string.IsNullOrEmpty(htmlContent))
            {
                result.IsValid = true;
                result.RiskScore = 0;
                result.Details["validation_duration_ms"] = 0;
                return result;
            }

            var threats = new System.Collections.Generic.List<string>();

            try
            {
                // Vérification JavaScript spécifique (plus strict pour l'API)
                if (ContainsJavaScript(htmlContent))
                {
                    threats.Add("JAVASCRIPT_DETECTED");
                    result.RiskScore = 10;
                }

                // Tag-by-Tag Validation pour l'API (plus stricte)
                var originalLength = htmlContent.Length;
                var sanitized = _htmlSanitizer.Sanitize(htmlContent);
                // A null sanitizer output counts as length 0, which gives a removal ratio of 1.0.
                var sanitizedLength = sanitized?.Length ?? 0;

                // Sur API : signaler toute perte de contenu de plus de 20%
                if (originalLength > 0)
                {
                    // For example, 100 chars down to 40 gives 0.6, so HIGH with score 8. 100 down
                    // to 75 gives 0.25, so MODERATE with score 5. Math.Max keeps an earlier 10. If
                    // encoding makes the output longer, the ratio is negative and neither
                    // threshold trips.
                    var removalRatio = (double)(originalLength - sanitizedLength) / originalLength;
                    
                    if (removalRatio > 0.5) // Plus de 50% supprimé
                    {
                        threats.Add("HIGH_CONTENT_REMOVAL");
                        result.RiskScore = Math.Max(result.RiskScore, 8);
                    }
                    else if (removalRatio > 0.2) // Plus de 20% supprimé
                    {
                        threats.Add("MODERATE_CONTENT_REMOVAL");
                        result.RiskScore = Math.Max(result.RiskScore, 5);
                    }
                    
                    result.Details["removal_ratio"] = removalRatio;
                }

                // Vérification spécifique pour balises critiques sur une API
                var lowerHtml = htmlContent.ToLowerInvariant();
                var criticalTags = new[] { "script", "iframe", "object", "form", "style" };
                
                foreach (var tag in criticalTags)
                {
                    // This is a plain substring test on lowercased text, so "<styles" also
                    // matches. The break records only the first critical tag found.
                    if (lowerHtml.Contains("<" + tag))
                    {
                        threats.Add($"CRITICAL_TAG: {tag}");
                        result.RiskScore = 10;
                        break;
                    }
                }

                var duration = DateTime.UtcNow - startTime;
                result.Details["validation_duration_ms"] = duration.TotalMilliseconds;

                // Any single threat blocks the content. The risk score stays at the highest value
                // set above.
                if (threats.Any())
                {
                    result.Block($"Menaces API détectées: {string.Join(", ", threats)}");
                    result.Details["threats"] = threats;
                    result.Details["api_context"] = "device_api";
                    LogSecurityEvent("warning", $"[API] Menaces détectées: {string.Join(", ", threats)}");
                }
                else
                {
                    result.IsValid = true;
                    // Pour l'API, le score de risque du contenu propre est plafonné à 2
                    result.RiskScore = Math.Min(result.RiskScore, 2);
                }

                // The lengths are recorded on both the blocked and the valid path, but not when an
                // exception occurs.
                result.Details["original_length"] = originalLength;
                result.Details["sanitized_length"] = sanitizedLength;
            }
            catch (Exception ex)
            {
                var duration = DateTime.UtcNow - startTime;
                result.AddError($"Erreur validation API: {ex.Message}");
                // An exception during validation is reported as an error with the maximum risk
                // score 10.
                result.RiskScore = 10;
                result.Details["validation_duration_ms"] = duration.TotalMilliseconds;
                result.Details["error"] = true;
                LogSecurityEvent("error", "[API] Erreur lors de la validation HTML", ex);
            }

            return result;
        }

        /// <summary>
        /// Méthode helper pour vérifier si le contenu est sûr pour l'API
        /// </summary>
        public bool IsContentSafe(string htmlContent)
        {
            if (string.IsNullOrEmpty(htmlContent))
                return true;

            try
            {
                // Vérifications spécifiques pour API REST
                var hasJavaScript = ContainsJavaScript(htmlContent);
                // This is lighter than ValidateHtmlAsync. Form, object and style tags, and content
                // loss, are not checked here.
                var hasScript = htmlContent.ToLowerInvariant().Contains("<script");
                var hasIframe = htmlContent.ToLowerInvariant().Contains("<iframe");
                
                return !hasJavaScript && !hasScript && !hasIframe;
            }
            catch
            {
                // An exception during the checks makes the content count as unsafe, never as safe.
                return false; // En cas de doute, considérer comme dangereux
            }
        }
    }
}
