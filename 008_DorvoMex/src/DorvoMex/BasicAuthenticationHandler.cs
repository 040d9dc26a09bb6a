using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace DorvoMex
{
    /// <summary>
    /// Stand-in for the web host's sign-in: a request that carries "Authorization: Basic" with the
    /// email and password of a user of the database is signed in as that email; any other request
    /// goes on unsigned, and [Authorize] refuses it.
    /// </summary>
    public class BasicAuthenticationHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            AuthenticationHeaderValue auth = request.Headers.Authorization;
            if (auth != null && auth.Scheme == "Basic" && auth.Parameter != null)
            {
                string email = signIn(auth.Parameter);
                if (email != null)
                    request.GetRequestContext().Principal = new GenericPrincipal(new GenericIdentity(email, "Basic"), new string[0]);
            }
            return base.SendAsync(request, cancellationToken);
        }

        /// <summary>The email of the Base64 "email:password" pair when the database holds that user with that password, else null.</summary>
        private static string signIn(string parameter)
        {
            string pair;
            try
            {
                pair = Encoding.UTF8.GetString(Convert.FromBase64String(parameter));
            }
            catch (FormatException)
            {
                return null;
            }
            int i = pair.IndexOf(':');
            if (i <= 0) return null;
            string email = pair.Substring(0, i);
            helper h = Program.createHelper(DorvoMexSettings.current);
            TVTUser u = h.TVT.tvtEVW.getTVTUserSQL(email, 0, 0);
            return u != null && u.password == h.passwordHash(pair.Substring(i + 1)) ? email : null;
        }
    }
}
