// Stand-in for System.Web's HttpContext (the IIS web host, not on .NET 10): DorvoMex reads
// HttpContext.Current.Application["Configuration"], which its start fills.
using System.Collections.Concurrent;

namespace System.Web
{
    public class HttpContext
    {
        /// <summary>The one context of the program: the start creates it and fills its Application state.</summary>
        public static HttpContext Current { get; set; }

        public HttpApplicationState Application { get; } = new HttpApplicationState();
    }

    /// <summary>Values shared by the whole web program, by name.</summary>
    public class HttpApplicationState
    {
        private readonly ConcurrentDictionary<string, object> values = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string name]
        {
            get { return values.TryGetValue(name, out object value) ? value : null; }
            set { values[name] = value; }
        }
    }
}
