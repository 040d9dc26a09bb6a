using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>The remembered sign-ins (prive\bonRetablissement.xml), one for each cloud (server company).</summary>
    public class HeadDorreraCredentials
    {
        public List<DorreraCredential> credentials = new List<DorreraCredential>();

        public HeadDorreraCredentials load(string filename) { return xmlSerial.load<HeadDorreraCredentials>(filename); }
        public void write(string filename) { xmlSerial.save(this, filename); }
    }

    /// <summary>One remembered sign-in: the cloud, the user and the password (CryptorEngine.TVTEncrypt).</summary>
    public class DorreraCredential
    {
        public string cloud = "";
        public string user = "";
        public string password = "";
    }
}
