/*
 * Base class for HTML sanitizers: subclasses supply SanitizeHtmlAsync and ValidateHtmlAsync. They
 * use the protected helpers to log with a fixed prefix, turn markup into encoded plain text, start
 * a result carrying the validator's name, and test for script-like content. The regular
 * expressions are static and compiled, so every instance shares them.
 */
using System.Net;
using System.Text.RegularExpressions;
using BraraLinCommonFiles.Datas.Common.Security.Pipeline.Models;
using Microsoft.Extensions.Logging;

namespace BraraLinCommonFiles.Datas.Common.Security.Content
{
    /// <summary>
    /// Shared part of the HTML sanitizers: logging, plain-text fallback and script detection.
    /// </summary>
    public abstract class SecureHtmlContentSanitizer : IContentSanitizer
    {
        private static readonly Regex Tags = new Regex("<[^>]*>", RegexOptions.Compiled);
        /// <summary>
        /// The \bon[a-z]+\s*= branch needs a word boundary before "on", so "onclick=" matches but
        /// "button=" does not.
        /// </summary>
        private static readonly Regex JavaScript = new Regex(
            @"<\s*script|javascript\s*:|vbscript\s*:|\bon[a-z]+\s*=|expression\s*\(", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        protected readonly ILogger _logger;

        protected SecureHtmlContentSanitizer(ILogger logger)
        {
            _logger = logger;
        }

        public abstract Task<string> SanitizeHtmlAsync(string htmlContent);

        public abstract Task<SecurityValidationResult> ValidateHtmlAsync(string htmlContent);

        protected void LogSecurityEvent(string level, string message, Exception? exception = null)
        {
            // The match is exact and case-sensitive, so any other string, such as "Warning", logs
            // as Information.
            var logLevel = level switch
            {
                "debug" => LogLevel.Debug,
                "warning" => LogLevel.Warning,
                "error" => LogLevel.Error,
                _ => LogLevel.Information
            };
            _logger.Log(logLevel, exception, "[SECURITY] {Message}", message);
        }

        /// <summary>
        /// Drops every tag and encodes what is left, so the result is plain text safe in HTML.
        /// </summary>
        protected string SanitizeText(string content)
        {
            // Tags are stripped first, then entities are decoded so already encoded text is not
            // encoded twice. For example, "a &amp; b" decodes to "a & b" and comes back as "a
            // &amp; b", and a null input gives "".
            return WebUtility.HtmlEncode(WebUtility.HtmlDecode(Tags.Replace(content ?? "", "")));
        }

        protected SecurityValidationResult CreateValidationResult(string validatorName)
        {
            return new SecurityValidationResult { ValidatorName = validatorName };
        }

        protected bool ContainsJavaScript(string content)
        {
            return !string.IsNullOrEmpty(content) && JavaScript.IsMatch(content);
        }
    }
}
