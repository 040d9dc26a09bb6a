namespace QuaviZo.sources
{
    /// <summary>The web service connection exported in configWebService.xml: server, company, password, certificate, delay.</summary>
    public class DorvoMexServiceConfig
    {
        public string serverURL = "";
        public string company = "";
        public string serverPassword = "";
        public string serverCertificate = "";
        public int delay = 0;
    }
}
