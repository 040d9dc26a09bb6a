using QuaviZo.BraraLinService;
using QuaviZo.sources;

namespace QuaviZo.everyWhereService
{
    /// <summary>
    /// Client of the everyWhere server (the BraraLin web API's LegacyController): genericMethod and
    /// genericMethod1 are posted to {serverURL}/genericMethod and {serverURL}/genericMethod1, the
    /// simple values in the query string and the BraraLinResponseByte1 as JSON in the body.
    /// </summary>
    public class everyWhereServiceClient
    {
        public string serverURL;

        public everyWhereServiceClient(string serverURL)
        {
            this.serverURL = serverURL;
        }

        public BraraLinResponse genericMethod(int com, int val1, int val2, string s1, string s2)
        {
            string query = "com=" + com + "&val1=" + val1 + "&val2=" + val2 + "&s1=" + System.Uri.EscapeDataString(s1 ?? "") + "&s2=" + System.Uri.EscapeDataString(s2 ?? "");
            return BraraLinServiceClient.post<BraraLinResponse>(serverURL, "genericMethod", query, null);
        }

        public sources.BraraLinResponseByte1 genericMethod1(int com, sources.BraraLinResponseByte1 tvts)
        {
            return BraraLinServiceClient.post<sources.BraraLinResponseByte1>(serverURL, "genericMethod1", "com=" + com, tvts);
        }
    }

    /// <summary>The request and answer of genericMethod1, under the name the service's callers use.</summary>
    public class BraraLinResponseByte1 : sources.BraraLinResponseByte1
    {
    }
}
