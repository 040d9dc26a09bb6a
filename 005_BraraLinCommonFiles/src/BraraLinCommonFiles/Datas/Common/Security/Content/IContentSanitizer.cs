using BraraLinCommonFiles.Datas.Common.Security.Pipeline.Models;

namespace BraraLinCommonFiles.Datas.Common.Security.Content
{
    /// <summary>
    /// Cleans HTML that comes from outside (RSS feeds) before it is stored or shown.
    /// </summary>
    public interface IContentSanitizer
    {
        Task<string> SanitizeHtmlAsync(string htmlContent);
        Task<SecurityValidationResult> ValidateHtmlAsync(string htmlContent);
    }
}
