using System.Security.Claims;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using BraraLinCommonFiles.Models.Users;
using Microsoft.AspNetCore.Http;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Builds the caller's view bag from the authenticated token: user id (sub or name identifier), login (name),
    /// e-mail, and the claim "ai_access" = true for AI agents. No authenticated user, no view bag.
    /// </summary>
    public class ViewBagService : IViewBagService
    {
        public Task<ViewBag?> GetViewBagAsync(HttpContext httpContext)
        {
            var principal = httpContext?.User;
            if (principal?.Identity?.IsAuthenticated != true)
                return Task.FromResult<ViewBag?>(null);
            string email = principal.FindFirstValue(ClaimTypes.Email) ?? principal.FindFirstValue("email") ?? "";
            int.TryParse(principal.FindFirstValue(ClaimTypes.NameIdentifier) ?? principal.FindFirstValue("sub"), out int id);
            return Task.FromResult<ViewBag?>(new ViewBag
            {
                tvtUser = new TvtUser { Id = id, Login = principal.Identity.Name ?? "", Email = email },
                userEmail = email,
                IsAIAccess = string.Equals(principal.FindFirstValue("ai_access"), "true", StringComparison.OrdinalIgnoreCase)
            });
        }
    }
}
