/*
 * Runs the real web API in-process on Kestrel at a system-chosen port and calls it through
 * everyWhereServiceClient. The server's folders sit under a new temporary directory, and its
 * connection string times out after one second. The tests write a file and read it back by method
 * number, send and fetch a zipped payload, and expect an exception when a request is refused. The
 * extern alias names the server assembly so its Program can be referenced.
 */
extern alias braralin;

using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using QuaviZo.everyWhereService;
using QuaviZo.sources;
using Xunit;

namespace QuaviZo.Tests
{
    /// <summary>The real BraraLin web API on 127.0.0.1 (a free port), its folders in a temporary directory, no SQL Server.</summary>
    public class BraraLinServer : WebApplicationFactory<braralin::Program>
    {
        /// <summary>
        /// Made once per server instance. Both folder settings point inside it.
        /// </summary>
        public string Root { get; } = Directory.CreateTempSubdirectory("quavizo").FullName;
        public string Url { get; }

        public BraraLinServer()
        {
            // Port 0 lets the system choose a free port. The server is started before Url is read
            // from ClientOptions.BaseAddress.
            UseKestrel(0);
            StartServer();
            Url = ClientOptions.BaseAddress.ToString();
        }

        /// <summary>
        /// These settings override the application's own configuration for the test server.
        /// </summary>
        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("BraraLin:MediasDir", Path.Combine(Root, "Medias"));
            builder.UseSetting("BraraLin:BraraLinDir", Path.Combine(Root, "BraraLin"));
            builder.UseSetting("ConnectionStrings:BraraLin", "Server=127.0.0.1,1433;Database=BraraLin;User Id=t;Password=t;Connect Timeout=1");
        }
    }

    /// <summary>
    /// IClassFixture has xUnit build one server, shared by every test in this class and passed to
    /// the constructor.
    /// </summary>
    public class ServerClientTests : IClassFixture<BraraLinServer>
    {
        private readonly BraraLinServer server;

        public ServerClientTests(BraraLinServer server)
        {
            this.server = server;
        }

        [Fact]
        public void GenericMethod_writes_a_file_on_the_server_and_reads_it_back()
        {
            everyWhereServiceClient client = new everyWhereServiceClient(server.Url);
            string file = Path.Combine(server.Root, "BraraLin", "client", "a b&c.txt");
            // Method 19 writes and 18 reads back. The space and ampersand in the name and the
            // accented text check that both pass through unchanged. Method 23 on a missing file
            // reports that it doesn't exist.
            Assert.Null(client.genericMethod(19, 0, 0, file, "été & co").error);
            Assert.Equal("été & co", client.genericMethod(18, 0, 0, file, "").res);
            Assert.Contains("doesn't exist", client.genericMethod(23, 0, 0, file + "x", "").error);
        }

        [Fact]
        public void GenericMethod1_sends_and_receives_the_zipped_payload()
        {
            everyWhereServiceClient client = new everyWhereServiceClient(server.Url);
            masterTVTClass tvt = new masterTVTClass();
            everyWhereService.BraraLinResponseByte1 save = new everyWhereService.BraraLinResponseByte1 { res = tvt.zipString("<config>1</config>") };
            // Method 32 stores the zipped bytes and 31 returns them. The two BraraLinResponseByte1
            // types come from different namespaces.
            Assert.Null(client.genericMethod1(32, save).error);
            sources.BraraLinResponseByte1 load = client.genericMethod1(31, new sources.BraraLinResponseByte1());
            Assert.Equal("<config>1</config>", tvt.unzipString(load.res));
        }

        [Fact]
        public void A_refused_call_throws()
        {
            // A base address with an extra path segment makes the request fail, and the
            // HttpRequestException reaches the caller.
            everyWhereServiceClient client = new everyWhereServiceClient(server.Url + "nowhere/");
            Assert.Throws<System.Net.Http.HttpRequestException>(() => client.genericMethod(29, 0, 0, "", ""));
        }
    }
}
