using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Xml.Serialization;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace DorvoMex
{
    /// <summary>
    /// The settings the web host gave the program: where it listens, the SQL Server connection
    /// string and the media and data folders. Read from DorvoMex.settings.xml beside the program.
    /// </summary>
    public class DorvoMexSettings
    {
        public string url = "http://127.0.0.1:8088/";
        public string connectionString = "Data Source=127.0.0.1;Initial Catalog=QuaviZo;Integrated Security=True";
        /// <summary>The EveryWhere database (players: Computers, DeviceStates), catalog braralinEVW or {prefix}_braralinEVW.</summary>
        public string everyWhereConnectionString = "Data Source=127.0.0.1;Initial Catalog=braralinEVW;Integrated Security=True";
        /// <summary>The server's address as its clients know it (the options' bufSX[10]); com 109 takes the cloud's name from it.</summary>
        public string serverURL = "http://127.0.0.1:8088/";
        public string mediasDir = "";
        public string mediasURL = "";
        public string BraraLinDir = "";
        public string applicationDir = "";
        public string tvtslideDir = "";
        public string tvtslideURL = "";
        public string debugFile = "DorvoMex.log";

        /// <summary>The settings in use, set by the start.</summary>
        public static DorvoMexSettings current = new DorvoMexSettings();

        public static DorvoMexSettings load(string filename)
        {
            if (!File.Exists(filename)) return new DorvoMexSettings();
            using (FileStream fs = File.OpenRead(filename))
                return (DorvoMexSettings)new XmlSerializer(typeof(DorvoMexSettings)).Deserialize(fs);
        }
    }

    /// <summary>
    /// The start: does the web host's part (settings, application state, routes) and serves the
    /// controllers on 127.0.0.1 through HttpListener and System.Web.Http.HttpServer.
    /// </summary>
    public static class Program
    {
        public static HttpConfiguration createConfiguration(DorvoMexSettings settings)
        {
            DorvoMexSettings.current = settings;
            HttpContext.Current = new HttpContext();
            HttpContext.Current.Application["Configuration"] = new configuration { applicationDir = settings.applicationDir, mediasURL = settings.mediasURL };
            HttpConfiguration config = new HttpConfiguration();
            config.MessageHandlers.Add(new BasicAuthenticationHandler());
            config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional });
            config.EnsureInitialized();
            return config;
        }

        /// <summary>
        /// The engine and database object of one user's requests: SQL Server (typeDB 2) through the
        /// connection strings of the settings (the players' queries on the EveryWhere database), the
        /// server's address in the options.
        /// </summary>
        public static helper createHelper(DorvoMexSettings settings)
        {
            masterTELREVEXClass engine = new masterTELREVEXClass();
            engine.typeDB = 2;
            engine.BraraLinDir = engine.BraraLinLocalDirectory = settings.BraraLinDir;
            engine.VideosDir = settings.mediasDir;
            engine.debugFile = settings.debugFile;
            engine.tvtEVW = new BraraLinLocalDatabase(engine, "", "");
            engine.tvtEVW.myConnectionString = engine.tvtEVW.myConnectionStringRead = settings.connectionString;
            engine.tvtEVW.myConnectionStringEVW = settings.everyWhereConnectionString;
            engine.tvt.tvto.bufSX[10] = settings.serverURL;
            TVTOptions options = new TVTOptions();
            options.typeBase = 2;
            return new helper(engine, options, Path.Combine(settings.BraraLinDir, "prive"));
        }

        public static void Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "DorvoMex.settings.xml");
            DorvoMexSettings settings = DorvoMexSettings.load(file);
            using (HttpServer server = new HttpServer(createConfiguration(settings)))
            using (HttpMessageInvoker invoker = new HttpMessageInvoker(server, false))
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(settings.url);
                listener.Start();
                Console.WriteLine("DorvoMex listens on " + settings.url);
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => serve(invoker, context));
                }
            }
        }

        /// <summary>
        /// Hands one request of the listener to the Web API server and writes its answer back, with
        /// its length when it is known. A request the listener has already answered (411 to a POST
        /// without a length) or whose answer breaks off is dropped; it never ends the server.
        /// </summary>
        public static void serve(HttpMessageInvoker invoker, HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest req = context.Request;
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(req.HttpMethod), req.Url);
                if (req.HasEntityBody)
                    request.Content = new StreamContent(req.InputStream);
                foreach (string name in req.Headers.AllKeys)
                {
                    string[] values = req.Headers.GetValues(name);
                    if (!request.Headers.TryAddWithoutValidation(name, values) && request.Content != null)
                        request.Content.Headers.TryAddWithoutValidation(name, values);
                }
                using (HttpResponseMessage response = invoker.SendAsync(request, CancellationToken.None).Result)
                {
                    context.Response.StatusCode = (int)response.StatusCode;
                    foreach (var h in response.Headers)
                        foreach (string value in h.Value)
                            context.Response.Headers.Add(h.Key, value);
                    if (response.Content != null)
                    {
                        foreach (var h in response.Content.Headers)
                            if (h.Key != "Content-Length")
                                foreach (string value in h.Value)
                                    context.Response.Headers.Add(h.Key, value);
                        if (response.Content.Headers.ContentLength.HasValue)
                            context.Response.ContentLength64 = response.Content.Headers.ContentLength.Value;
                        response.Content.CopyToAsync(context.Response.OutputStream).Wait();
                    }
                }
                context.Response.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("DorvoMex: " + e.Message);
                try
                {
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
        }
    }
}
