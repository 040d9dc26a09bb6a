/*
 * These tests exercise the program's start path and settings. A real HttpListener on loopback
 * hands each request to Program.serve, and raw TCP listeners show which database address the
 * helper dials. Settings are loaded from the DorvoMex.settings.xml copied beside the tests, then
 * redirected to a temporary folder and to closed local ports so connections fail fast. Because
 * DorvoMexSettings.current is one value for the whole program, parallel test runs are switched off
 * for the assembly. Some tests create files whose backslash-laden names land in the current
 * folder, and they delete them in finally blocks.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using DorvoMex.Controllers;
using QuaviZo.Helper;
using QuaviZo.sources;
using Xunit;

// The settings in use (DorvoMexSettings.current) are one for the whole program: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorvoMex.Tests
{
    /// <summary>The start's listener and the settings file as the actions reach them.</summary>
    public class HostAndSettingsTests
    {
        private static readonly string root = Directory.CreateTempSubdirectory("dorvomexhost").FullName;

        private static DorvoMexSettings settings()
        {
            DorvoMexSettings s = DorvoMexSettings.load(Path.Combine(AppContext.BaseDirectory, "DorvoMex.settings.xml"));
            s.mediasDir = root + "/";
            s.BraraLinDir = Path.Combine(root, "braralin");
            s.debugFile = Path.Combine(root, "DorvoMex.log");
            // Port 1 on loopback has no listener, so every database connection is refused quickly.
            s.connectionString = "Data Source=127.0.0.1,1;Initial Catalog=QuaviZo;User ID=t;Password=t;Connect Timeout=1";
            return s;
        }

        private static int freePort()
        {
            // Port 0 asks the system for any free port. The listener is stopped at once so the
            // HttpListener can take that number.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>The start's listener on a free port of 127.0.0.1, each request served by Program.serve through invoker.</summary>
        private static HttpListener listen(HttpMessageInvoker invoker, out string url)
        {
            url = "http://127.0.0.1:" + freePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // The accept loop runs on a pool thread and blocks in GetContext for each request.
            // Every request then goes to another pool thread, so a slow serve does not hold up
            // accepting.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Program.serve(invoker, c));
                }
            });
            return listener;
        }

        /// <summary>Whether a connection came to l within 20 s (it is closed at once).</summary>
        private static bool connected(TcpListener l)
        {
            Task<TcpClient> c = l.AcceptTcpClientAsync();
            // After 20 seconds without a connection the method returns false instead of throwing.
            // An accepted client is closed straight away, so the caller's connect attempt then
            // fails.
            if (!c.Wait(TimeSpan.FromSeconds(20))) return false;
            c.Result.Close();
            return true;
        }

        /// <summary>Signs every request in, as the sign-in does for a user of the database.</summary>
        private class SignedIn : DelegatingHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Every request gets the same principal, replacing any context it already had.
                request.SetRequestContext(new HttpRequestContext { Principal = new GenericPrincipal(new GenericIdentity("admin@cloud.example", "Basic"), new string[0]) });
                return base.SendAsync(request, cancellationToken);
            }
        }

        [Fact]
        public void a_post_without_a_length_leaves_the_server_serving()
        {
            HttpServer server = new HttpServer(Program.createConfiguration(settings()));
            using (HttpListener listener = listen(new HttpMessageInvoker(server, false), out string url))
            {
                Uri u = new Uri(url);
                using (TcpClient tcp = new TcpClient(u.Host, u.Port))
                {
                    // The request is written by hand so it can omit Content-Length, which the
                    // framework's clients would add. Only the first 12 bytes, the status line up
                    // to the code, are compared with "HTTP/1.1 411".
                    byte[] post = Encoding.ASCII.GetBytes("POST /api/PreparationApi/getTheme?theme=a HTTP/1.1\r\nHost: " + u.Authority + "\r\n\r\n");
                    tcp.GetStream().Write(post, 0, post.Length);
                    byte[] answer = new byte[12];
                    // ReadExactly throws if the server closes the connection before 12 bytes
                    // arrive.
                    tcp.GetStream().ReadExactly(answer, 0, answer.Length);
                    Assert.Equal("HTTP/1.1 411", Encoding.ASCII.GetString(answer));
                }
                // The pause gives the server time to finish the bad request. The plain GET that
                // follows has no SignedIn handler, so a 401 shows the listener is still passing
                // requests into the pipeline.
                Thread.Sleep(500);
                Assert.Equal(HttpStatusCode.Unauthorized, new HttpClient().GetAsync(url + "api/PreparationApi/getRealEstateAgencies").Result.StatusCode);
            }
        }

        [Fact]
        public void a_download_from_another_cloud_through_the_start_gets_all_its_bytes()
        {
            DorvoMexSettings s = settings();
            // getFile2 turns the slides' path into backslashes: on Linux the file is named so in the current folder
            s.tvtslideDir = "dorvomex-slides-" + Guid.NewGuid().ToString("N");
            byte[] bytes = new byte[100000];
            // The fixed seed 1 gives the same 100000 bytes on every run, so a failure can be
            // reproduced.
            new Random(1).NextBytes(bytes);
            // On Linux the backslash is an ordinary character, so this creates a single file in
            // the current folder with the whole string as its name.
            File.WriteAllBytes(s.tvtslideDir + "\\a.bin", bytes);
            try
            {
                HttpServer server = new HttpServer(Program.createConfiguration(s));
                using (HttpListener listener = listen(new HttpMessageInvoker(new SignedIn { InnerHandler = server }, false), out string url))
                {
                    string got = Path.Combine(root, "got.bin");
                    // downloadFileMethod fetches through the listener and returns the byte count,
                    // which must equal the 100000 written. The file contents are then compared
                    // byte for byte.
                    long n = new PreparationApiController().downloadFileMethod("GET", url + "api/PreparationApi/getFile2?fileName=TELREVEXSlide:/a.bin&thumb=false", got, "");
                    Assert.Equal(bytes.Length, n);
                    Assert.Equal(bytes, File.ReadAllBytes(got));
                }
            }
            finally
            {
                File.Delete(s.tvtslideDir + "\\a.bin");
            }
        }

        [Fact]
        public void the_thumbnail_of_a_media_is_refused_where_the_media_is_under_either_of_its_names()
        {
            DorvoMexSettings s = settings();
            // getFile2 turns the medias' path into backslashes: on Linux the files are named so in the current folder
            s.mediasDir = "dorvomex-medias-" + Guid.NewGuid().ToString("N");
            string file = s.mediasDir + "\\videos\\clip.mp4";
            // The thumbnail's name is derived from the video's path, so both files exist before
            // the requests are made.
            string thumbnail = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteVideoTempName(file);
            File.WriteAllBytes(file, new byte[] { 1 });
            File.WriteAllBytes(thumbnail, new byte[] { 2 });
            try
            {
                // the caller is not in the database (none is here): the medias are out of its reach
                HttpMessageInvoker invoker = new HttpMessageInvoker(new SignedIn { InnerHandler = new HttpServer(Program.createConfiguration(s)) }, false);
                // The nested loops send four requests, two names times two thumb values. Each must
                // answer 404 with "not Authorized" in its body.
                foreach (string name in new[] { @"c:\braralin\videos\clip.mp4", "TELREVEXCloud:/Medias/videos/clip.mp4" })
                foreach (string thumb in new[] { "false", "true" })
                {
                    // EscapeDataString encodes the colons, slashes and backslashes so the whole
                    // name arrives as one query value.
                    HttpResponseMessage r = invoker.SendAsync(new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/api/PreparationApi/getFile2?fileName=" + Uri.EscapeDataString(name) + "&thumb=" + thumb), default).Result;
                    Assert.Equal(HttpStatusCode.NotFound, r.StatusCode);
                    Assert.Contains("not Authorized", r.Content.ReadAsStringAsync().Result);
                }
            }
            finally
            {
                File.Delete(file);
                File.Delete(thumbnail);
            }
        }

        [Fact]
        public void the_players_are_read_from_the_everyWhere_database_of_the_settings_and_not_the_main_one()
        {
            // Each listener stands in for one database on its own free port. They accept TCP but
            // never speak SQL, so each client connect fails after its one-second timeout.
            TcpListener main = new TcpListener(IPAddress.Loopback, 0), evw = new TcpListener(IPAddress.Loopback, 0);
            main.Start();
            evw.Start();
            try
            {
                DorvoMexSettings s = settings();
                s.connectionString = "Data Source=127.0.0.1," + ((IPEndPoint)main.LocalEndpoint).Port + ";Initial Catalog=QuaviZo;User ID=t;Password=t;Connect Timeout=1";
                s.everyWhereConnectionString = "Data Source=127.0.0.1," + ((IPEndPoint)evw.LocalEndpoint).Port + ";Initial Catalog=braralinEVW;User ID=t;Password=t;Connect Timeout=1";
                helper h = Program.createHelper(s);
                // getDevicesStates and everyWhereSendCom read the players; com 102 opens the database of their states
                Task players = Task.Run(() => h.connectToEveryWhere());
                Assert.True(connected(evw));
                players.Wait();
                Task states = Task.Run(() => { string error = null; h.openEveryWhereDatabase(ref error); });
                Assert.True(connected(evw));
                states.Wait();
                // Pending false means no connection attempt reached the main database's port at
                // any point in the test.
                Assert.False(main.Pending());
            }
            finally
            {
                main.Stop();
                evw.Stop();
            }
        }

        [Fact]
        public void the_settings_file_gives_the_slides_folder_and_the_server_address()
        {
            DorvoMexSettings s = DorvoMexSettings.load(Path.Combine(AppContext.BaseDirectory, "DorvoMex.settings.xml"));
            // These asserts only require non-empty values, not any particular folder or address.
            Assert.NotEqual("", s.tvtslideDir);
            Assert.NotEqual("", s.tvtslideURL);
            Assert.Contains("braralinEVW", s.everyWhereConnectionString);
            // com 109 takes the cloud's name from bufSX[10]
            Assert.Equal(s.serverURL, Program.createHelper(s).TVT.tvt.tvto.bufSX[10]);
        }

        [Fact]
        public void addModel_keeps_the_columns_of_the_database_with_an_empty_record_and_refuses_a_missing_database()
        {
            // The settings are also made current, because addModelTELREVEX is called on a bare
            // controller and reads DorvoMexSettings.current.
            DorvoMexSettings s = DorvoMexSettings.current = settings();
            // mediasDir ends with "/", and on Linux the backslashes are part of the name, so the
            // saves create files directly under root.
            string dir = s.mediasDir + "\\misc\\Databases\\shop\\";
            myXML db = new myXML();
            db.fields.Add(new myXMLField { name = "id", records = { new myXMLRecord { id = 1, val = "1" } } });
            db.fields.Add(new myXMLField { name = "price", type = "text", records = { new myXMLRecord { id = 1, val = "9" } } });
            db.saveMyXML(dir + "masterDb.xml", false, false);
            PreparationApiController c = new PreparationApiController();
            // The model promo is built from the shop database's masterDb.xml and saved under the
            // same database path in models.
            Assert.Equal("OK", c.addModelTELREVEX(null, "promo", 0, "shop"));
            myXML model = new myXML().loadMyXML(dir + "models\\promo.xml");
            Assert.Equal(new[] { "id", "price" }, model.fields.ConvertAll(f => f.name));
            Assert.Equal("text", model.fields[1].type);
            // Each copied field must hold exactly one record, whose value is empty.
            Assert.All(model.fields, f => Assert.Equal("", Assert.Single(f.records).val));
            // No masterDb.xml exists for "nothing", so the call must return something other than
            // "OK".
            Assert.NotEqual("OK", c.addModelTELREVEX(null, "promo", 0, "nothing"));
        }
    }
}
