/*
 * Hosts the DorvoMex Web API configuration in memory: HttpServer serves as the message handler of
 * HttpClient, so requests never touch a socket. The settings point the folders and log into a
 * temporary directory. The tests check that calls without a login are refused, that unknown names
 * and the download helpers are not routed as actions, and what sanitizeFilename returns.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Xunit;

namespace DorvoMex.Tests
{
    /// <summary>The program's own configuration served in memory; SQL Server points at this machine, where none listens.</summary>
    public class PreparationApiTests
    {
        /// <summary>
        /// Built once for the class and shared by its tests.
        /// </summary>
        private static readonly HttpClient client = createClient();

        private static HttpClient createClient()
        {
            DorvoMexSettings settings = new DorvoMexSettings();
            string root = Directory.CreateTempSubdirectory("dorvomex").FullName;
            // mediasDir ends with a "/" separator; BraraLinDir and debugFile do not.
            settings.mediasDir = Path.Combine(root, "medias") + "/";
            settings.BraraLinDir = Path.Combine(root, "braralin");
            settings.debugFile = Path.Combine(root, "DorvoMex.log");
            settings.connectionString = "Data Source=127.0.0.1,1433;Initial Catalog=QuaviZo;User ID=t;Password=t;Connect Timeout=1";
            HttpServer server = new HttpServer(Program.createConfiguration(settings));
            // The host in BaseAddress only completes the URLs; HttpServer answers whatever host is
            // named.
            return new HttpClient(server) { BaseAddress = new Uri("http://127.0.0.1/") };
        }

        [Fact]
        public void A_call_without_login_is_refused_and_an_unknown_action_is_not_found()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, client.PostAsync("api/PreparationApi/getTheme?theme=dark.xml", null).Result.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, client.GetAsync("api/PreparationApi/getRealEstateAgencies").Result.StatusCode);
            // An unknown action answers 404, not 401, even without a login.
            Assert.Equal(HttpStatusCode.NotFound, client.GetAsync("api/PreparationApi/noSuchAction").Result.StatusCode);
        }

        [Fact]
        public void The_download_helpers_are_not_actions()
        {
            string root = Directory.CreateTempSubdirectory("dorvomex").FullName;
            string source = Path.Combine(root, "source.txt");
            File.WriteAllText(source, "0123456789 hello");
            string url = Uri.EscapeDataString(new Uri(source).AbsoluteUri);
            string copy = Path.Combine(root, "copy.txt");
            Assert.Equal(HttpStatusCode.NotFound, client.PostAsync("api/PreparationApi/downloadFile?sharePointFileUrl=" + url + "&destFile=" + Uri.EscapeDataString(copy) + "&compare=false", null).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, client.PostAsync("api/PreparationApi/downloadFileMethod?Method=GET&URL=" + url + "&FilePath=" + Uri.EscapeDataString(copy) + "&token=", null).Result.StatusCode);
            Assert.False(File.Exists(copy));
        }

        [Fact]
        public void sanitizeFilename_drops_parent_steps_and_turns_url_separators_into_backslashes()
        {
            // EscapeDataString turns the % into %25, so the server receives the literal %20 and
            // decodes it to a space. The answer is a JSON string, so each backslash shows doubled:
            // videos\\my clip.mp4 stands for videos\my clip.mp4. The .. step goes, and c:\braralin
            // stays at the start.
            string answer = client.PostAsync("api/PreparationApi/sanitizeFilename?source=" + Uri.EscapeDataString("c:/braralin/../videos/my%20clip.mp4"), null).Result.Content.ReadAsStringAsync().Result;
            Assert.DoesNotContain("..", answer);
            Assert.DoesNotContain("/", answer);
            Assert.Contains(@"videos\\my clip.mp4", answer);
            Assert.StartsWith("\"c:\\\\braralin", answer);
        }
    }
}
