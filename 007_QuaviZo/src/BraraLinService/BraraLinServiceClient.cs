using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace QuaviZo.BraraLinService
{
    /// <summary>
    /// Client of the QuaviZo server in client-server mode (modeServer 1): generic(com, request) is
    /// posted to {serverURL}/generic?com=N, the request as JSON in the body, and the answer read back.
    /// </summary>
    public class BraraLinServiceClient
    {
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };
        private static readonly HttpClient http = new HttpClient();
        public string serverURL;

        public BraraLinServiceClient(string serverURL)
        {
            this.serverURL = serverURL;
        }

        public BraraLinResponseByte generic(int com, BraraLinResponseByte request)
        {
            return post<BraraLinResponseByte>(serverURL, "generic", "com=" + com, request);
        }

        /// <summary>Posts body as JSON to {baseURL}/{method}?{query} and reads the JSON answer; a refused call throws.</summary>
        internal static T post<T>(string baseURL, string method, string query, object body)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, baseURL.TrimEnd('/') + "/" + method + "?" + query);
            request.Content = new StringContent(body == null ? "" : JsonSerializer.Serialize(body, body.GetType(), jsonOptions), Encoding.UTF8, "application/json");
            using (HttpResponseMessage response = http.Send(request))
            {
                string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException(method + ": " + (int)response.StatusCode + " " + text);
                return JsonSerializer.Deserialize<T>(text, jsonOptions);
            }
        }
    }

    /// <summary>Request and answer of generic: v1 picks the action of the command, res carries zipped data.</summary>
    [Serializable]
    public class BraraLinResponseByte
    {
        public byte[] res;
        public string error;
        public string s1;
        public string s2;
        public string s3;
        public string s4;
        public string s5;
        public int v1;
        public int v2;
        public int v3;
        public int v4;
    }

    /// <summary>Command numbers of generic.</summary>
    public static class BraraLinMsgType
    {
        /// <summary>Command 112, whose v1 picks the file action (1 queue downloads, 2 delete, 15 refresh the fonts ...).</summary>
        public const int updateFile = 112;

        /// <summary>
        /// Command 121, the sign-in's session of a company (App.loadSessionFromServer, sauveOptions). No other file names
        /// this command's number; the server that answers generic is not in this repository.
        /// </summary>
        public const int session = 121;
    }
}
