using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using DorvoMex.Controllers;
using DorvoMex.Models;
using QuaviZo.sources;
using Xunit;

namespace DorvoMex.Tests
{
    /// <summary>
    /// genericCommand through the program's own configuration in memory, for a caller the sign-in
    /// has let in; SQL Server points at this machine, where none listens.
    /// </summary>
    public class GenericCommandTests
    {
        private static readonly string root = Directory.CreateTempSubdirectory("dorvomexgc").FullName;
        private static readonly HttpServer server = createServer();

        private static HttpServer createServer()
        {
            DorvoMexSettings settings = new DorvoMexSettings();
            settings.mediasDir = Path.Combine(root, "medias") + "/";
            settings.BraraLinDir = Path.Combine(root, "braralin");
            settings.debugFile = Path.Combine(root, "DorvoMex.log");
            settings.connectionString = "Data Source=127.0.0.1,1433;Initial Catalog=QuaviZo;User ID=t;Password=t;Connect Timeout=1";
            return new HttpServer(Program.createConfiguration(settings));
        }

        /// <summary>The answer of action to body (JSON), sent by a caller signed in as email.</summary>
        private static HttpResponseMessage post(string action, string body, string email)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1/api/PreparationApi/" + action);
            if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            request.SetRequestContext(new HttpRequestContext { Principal = new GenericPrincipal(new GenericIdentity(email, "Basic"), new string[0]) });
            return new HttpMessageInvoker(server, false).SendAsync(request, default).Result;
        }

        [Fact]
        public void genericCommand_without_a_body_answers_null()
        {
            HttpResponseMessage r = post("genericCommand", null, "admin@cloud.example");
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            Assert.Equal("null", r.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void a_caller_the_database_does_not_hold_gets_null_and_no_command_runs()
        {
            // com 114 would write the file under the medias; com 85 is genericCommand2's one command.
            string body = "{\"com\":114,\"var2\":1,\"command1\":\"a.txt\",\"command2\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes("x")) + "\"}";
            Assert.Equal("null", post("genericCommand", body, "nobody@cloud.example").Content.ReadAsStringAsync().Result);
            Assert.Equal("null", post("genericCommand2", body.Replace("114", "85"), "nobody@cloud.example").Content.ReadAsStringAsync().Result);
            Assert.False(Directory.Exists(Path.Combine(root, "medias")));
        }

        /// <summary>
        /// A genericCommand handler run for a caller holding these rights (set as QuaviZo's
        /// rights window sets them); the caller's row comes from SQL Server, which is not here.
        /// </summary>
        private static TVTAwesomiumParams runAs(string handler, int[] rights, TVTAwesomiumParams p, int id = 3)
        {
            TELREVEXUser u = new TELREVEXUser { Compteur = id, email = "shop@cloud.example" };
            foreach (int r in rights) u.R.rights[r] = -1;
            myViewBag v = new myViewBag { userEmail = u.email, logasEmail = u.email, telrevexUser = u, myTELREVEXHelper = Program.createHelper(DorvoMexSettings.current) };
            MethodInfo m = typeof(PreparationApiController).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
            return (TVTAwesomiumParams)m.Invoke(new PreparationApiController(), new object[] { v, p });
        }

        [Fact]
        public void the_web_rights_are_rows_of_QuaviZos_rights_window_and_canEditSchedule_opens_the_paste_of_a_level()
        {
            foreach (string file in new[] { "english.xml", "french.xml", "german.xml" })
            {
                masterTVTClass tvt = new masterTELREVEXClass { debugFile = Path.Combine(root, "languages.log") };
                tvt.chargeMessage(Path.Combine(AppContext.BaseDirectory, "languages", file));
                int[] listed = new int[int.Parse(tvt.getMessage(999))];
                for (int i = 0; i < listed.Length; i++) listed[i] = int.Parse(tvt.getMessage(1000 + i).Split(',')[2]);
                Assert.Contains((int)UserRight.canEditSchedule, listed);
                Assert.Contains((int)UsersEVW.RIGHTS.SpecialAdminCV, listed);
            }
            // com 58: past the rights check, the levels are read from the database, which is not here
            TVTAwesomiumParams granted = runAs("pasteScheduleLevel", new[] { (int)UserRight.canEditSchedule }, new TVTAwesomiumParams { var1 = 5, var2 = 6, command1 = "copy" });
            Assert.Equal("error", granted.command1);
            // none of QuaviZo's restrictions opens it: 49 and the others are refused as no right at all
            Assert.Null(runAs("pasteScheduleLevel", new int[0], new TVTAwesomiumParams { var1 = 5, var2 = 6, command1 = "copy" }));
            Assert.Null(runAs("pasteScheduleLevel", new[] { 49 }, new TVTAwesomiumParams { var1 = 5, var2 = 6, command1 = "copy" }));
            Assert.Null(runAs("deleteZenbetecStore", new[] { 40, 42, 49, 50, 52, 53 }, new TVTAwesomiumParams { var1 = 5 }));
        }

        [Fact]
        public void a_technician_of_visioscreen_is_not_added_or_changed_by_a_user_without_the_right_whatever_its_id()
        {
            HttpContext was = HttpContext.Current;
            HttpContext.Current = new HttpContext();
            HttpContext.Current.Application["Configuration"] = new configuration { mediasURL = "https://media.example.com/medias/" };
            try
            {
                foreach (int id in new[] { 3, 5378 })
                {
                    TVTAwesomiumParams p = new TVTAwesomiumParams { var2 = 7, var3 = 8, var4 = 9, command2 = "01/03/2025", command3 = "31/03/2025" };
                    Assert.Equal("Error: not authorized", runAs("visioscreenTechniciensNew", new int[0], p, id).command1);
                    p = new TVTAwesomiumParams { var2 = 7, var3 = 8, var4 = 9, command2 = "01/03/2025", command3 = "31/03/2025" };
                    Assert.Equal("Error: not authorized", runAs("visioscreenTechniciensUpdate", new int[0], p, id).command1);
                }
            }
            finally
            {
                HttpContext.Current = was;
            }
        }
    }
}
