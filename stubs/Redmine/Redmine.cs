// Stand-in for the Redmine client library DorvoMex's tickets use (PreparationApiController.FentavanPublishing
// and .RedmineTickets): the members they call, speaking Redmine's REST API (JSON, X-Redmine-API-Key, and
// X-Redmine-Switch-User to act as another login) over HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Redmine
{
    public class User
    {
        public int id { get; set; }
        public string login { get; set; } = "";
        public string firstname { get; set; } = "";
        public string lastname { get; set; } = "";
        public string mail { get; set; } = "";
    }

    /// <summary>The users of the server (GET /users.json).</summary>
    public class Users
    {
        public List<User> list = new List<User>();
    }

    /// <summary>A user to create: login, first and last name, password and mail.</summary>
    public class NewUser
    {
        public string login { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string password { get; set; }
        public string mail { get; set; }

        public NewUser(string login, string firstname, string lastname, string password, string mail)
        {
            this.login = login; this.firstname = firstname; this.lastname = lastname; this.password = password; this.mail = mail;
        }
    }

    public class CustomFields
    {
        public List<CustomField> list = new List<CustomField>();
    }

    public class CustomField
    {
        public int id { get; set; }
        public string value { get; set; }
    }

    /// <summary>An issue to create in a project, with a tracker, a subject and a description.</summary>
    public class NewIssue
    {
        public int project_id { get; set; }
        public int tracker_id { get; set; }
        public string subject { get; set; }
        public string description { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int author_id { get; set; }

        public NewIssue(int project_id, int tracker_id, string subject, string description)
        {
            this.project_id = project_id; this.tracker_id = tracker_id; this.subject = subject; this.description = description;
        }
    }

    public class Issue
    {
        public int id { get; set; }
        public string subject { get; set; } = "";
        public DateTime created_on { get; set; }
    }

    /// <summary>The answer of an upload (POST /uploads.json): the token that attaches it.</summary>
    public class newUpLoad
    {
        public string token { get; set; } = "";
    }

    /// <summary>An uploaded file as an issue's attachment.</summary>
    public class upLoad
    {
        public string token { get; set; }
        public string filename { get; set; }
        public string description { get; set; }
        public string content_type { get; set; }

        public upLoad(string token, string filename, string description, string content_type)
        {
            this.token = token; this.filename = filename; this.description = description; this.content_type = content_type;
        }
    }

    /// <summary>An update of an issue that attaches one upload.</summary>
    public class NewUploadIssue
    {
        public Issue issue;
        public upLoad upload;

        public NewUploadIssue(Issue issue, upLoad upload)
        {
            this.issue = issue; this.upload = upload;
        }
    }

    /// <summary>
    /// A Redmine server at url, reached with an administrator's API key. A call that fails gives
    /// null (error holds why).
    /// </summary>
    public class RedmineClient
    {
        private readonly HttpClient client;
        public string error = "";

        public RedmineClient(string url, string apiKey, HttpMessageHandler handler = null)
        {
            client = handler == null ? new HttpClient() : new HttpClient(handler);
            client.BaseAddress = new Uri(url.TrimEnd('/') + "/");
            client.DefaultRequestHeaders.Add("X-Redmine-API-Key", apiKey ?? "");
        }

        private JsonNode send(HttpMethod method, string path, HttpContent content, string asLogin)
        {
            try
            {
                using (HttpRequestMessage m = new HttpRequestMessage(method, path) { Content = content })
                {
                    if (!string.IsNullOrEmpty(asLogin)) m.Headers.Add("X-Redmine-Switch-User", asLogin);
                    HttpResponseMessage r = client.Send(m);
                    string body = r.Content.ReadAsStringAsync().Result;
                    if (!r.IsSuccessStatusCode)
                    {
                        error = (int)r.StatusCode + " " + body;
                        return null;
                    }
                    return body.Trim() == "" ? new JsonObject() : JsonNode.Parse(body);
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is JsonException || e is AggregateException || e is InvalidOperationException)
            {
                error = e.Message;
                return null;
            }
        }

        private static StringContent json(string root, object o)
        {
            return new StringContent(new JsonObject { [root] = JsonSerializer.SerializeToNode(o) }.ToJsonString(), Encoding.UTF8, "application/json");
        }

        /// <summary>Every user of the server, 100 a page.</summary>
        public Users getUsers()
        {
            Users res = new Users();
            for (int offset = 0; ; offset += 100)
            {
                JsonNode n = send(HttpMethod.Get, "users.json?limit=100&offset=" + offset, null, null);
                if (n == null) return null;
                List<User> page = n["users"].Deserialize<List<User>>();
                res.list.AddRange(page);
                if (page.Count == 0 || res.list.Count >= (int?)n["total_count"] ) return res;
            }
        }

        public User createUser(NewUser u)
        {
            return send(HttpMethod.Post, "users.json", json("user", u), null)?["user"]?.Deserialize<User>();
        }

        /// <summary>Adds the user to group groupId; "OK" or the error.</summary>
        public string associateUser(int groupId, int userId)
        {
            return send(HttpMethod.Post, "groups/" + groupId + "/users.json", new StringContent("{\"user_id\":" + userId + "}", Encoding.UTF8, "application/json"), null) == null ? error : "OK";
        }

        /// <summary>Creates the issue, as asLogin when it is not empty.</summary>
        public Issue createIssue(NewIssue i, string asLogin)
        {
            return send(HttpMethod.Post, "issues.json", json("issue", i), asLogin)?["issue"]?.Deserialize<Issue>();
        }

        /// <summary>Uploads the file's bytes, as asLogin when it is not empty; its token.</summary>
        public newUpLoad uploadFile(string fileName, string asLogin)
        {
            ByteArrayContent c = new ByteArrayContent(File.ReadAllBytes(fileName));
            c.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            return send(HttpMethod.Post, "uploads.json?filename=" + Uri.EscapeDataString(Path.GetFileName(fileName)), c, asLogin)?["upload"]?.Deserialize<newUpLoad>();
        }

        /// <summary>Attaches the upload to its issue, as asLogin; "OK" or the error.</summary>
        public string updateUplaodIssue(NewUploadIssue u, string asLogin)
        {
            StringContent c = json("issue", new { uploads = new[] { u.upload } });
            return send(HttpMethod.Put, "issues/" + u.issue.id + ".json", c, asLogin) == null ? error : "OK";
        }
    }
}
