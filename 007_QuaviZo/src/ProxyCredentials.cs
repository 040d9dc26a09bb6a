using System;
using System.Globalization;
using System.Net;
using System.Threading;

namespace QuaviZo
{
    /// <summary>The credential policy set with the proxy: credentials are sent to every server that asks for them.</summary>
    public class ProxyCredentials : ICredentialPolicy
    {
        public bool ShouldSendCredential(Uri challengeUri, WebRequest request, NetworkCredential credential, IAuthenticationModule authenticationModule)
        {
            return true;
        }
    }

    /// <summary>A value that builds its displayed property itself (InstantiatePropertyAsyncConverter).</summary>
    public interface IInstantiateProperty
    {
        void InstantiateProperty(string propertyName, CultureInfo culture, SynchronizationContext uiContext);
    }
}
