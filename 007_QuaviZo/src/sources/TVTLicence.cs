using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>The licence keys registered for a player level (ldi), and those removed from it (ldiD).</summary>
    public class TVTLicence
    {
        public int level = 0;
        public List<TVTLicenceItem> ldi = new List<TVTLicenceItem>();
        public List<TVTLicenceItem> ldiD = new List<TVTLicenceItem>();
    }

    /// <summary>
    /// One licence key of a level: its number (name), its validity and the number of players it
    /// allows; faitArgument packs them into Param1 (1 start, 2 end, 3 players) for storage.
    /// </summary>
    public class TVTLicenceItem
    {
        public int level = 0;
        public string name = "";
        public DateTime dtStart;
        public DateTime dtEnd;
        public int nbreDiffs = 0;
        public string Param1 = "";

        public void faitArgument()
        {
            string s = "";
            s = packedArguments.add(s, 1, dtStart, default(DateTime));
            s = packedArguments.add(s, 2, dtEnd, default(DateTime));
            s = packedArguments.add(s, 3, nbreDiffs);
            Param1 = s;
        }
    }

    /// <summary>The licence server's answer (root resultatJJ): statut "ok" or "echec", message, customer, expiry, players.</summary>
    public class resultatJJ
    {
        public string statut = "";
        public string message = "";
        public int client = 0;
        public string expiration = "";
        public int nb_licences = 0;

        public resultatJJ loadFromString(string xml) { return xmlSerial.loadFromString<resultatJJ>(xml); }
    }

    /// <summary>The end customer sent with a licence registration.</summary>
    public class ClientFinal1
    {
        public int ClientFinalId = 0;
        public string Societe = "";
        public string Integrateur = "";
        public string Adresse = "";
        public string CP = "";
        public string Ville = "";
        public string Pays = "";
        public string Contact = "";
        public string Mail_Contact = "";
        public string TelFixe = "";
        public string TelMobile = "";
        public string Contact_Administratif = "";
        public string Mail_Contact_A = "";
        public string TelFixe_Contact_A = "";
        public string TelMobile_Contact_A = "";
        public string Commentaires = "";
        public int? DistributeurId;
        public int? InstallateurId;

        public string saveMyXMLToString() { return xmlSerial.saveToString(this); }
    }

    /// <summary>The customer register's answer to a record saved (root ResultatJJ3): statut "ok" or "echec", message, the customer as stored.</summary>
    public class ResultatJJ3
    {
        public string statut = "";
        public string message = "";
        public ClientFinal1 client = new ClientFinal1();

        public ResultatJJ3 loadFromString(string xml) { return xmlSerial.loadFromString<ResultatJJ3>(xml); }
    }

    /// <summary>A licence server's entry: its company, keys, address and problem count.</summary>
    public class SLicense
    {
        public string Company = "";
        public string key1 = "";
        public string key2 = "";
        public string URL = "";
        public int Problem = 0;
    }

    /// <summary>The web publication of the videos: the categories and the published videos, newest first.</summary>
    public class JJExchange
    {
        public JJParams myparam = new JJParams();
        public List<JJItem> Items = new List<JJItem>();
    }

    public class JJParams
    {
        public List<JJCategory> catList = new List<JJCategory>();
    }

    public class JJCategory
    {
        public int type = 0;
        public string name = "";
    }

    /// <summary>One published video: its name, date, description, category, thumbnail and video links.</summary>
    public class JJItem : IComparable<JJItem>
    {
        public string name = "";
        public DateTime datePubD;
        public string datePub = "";
        public string info = "";
        public int type = 0;
        public string thumbURL = "";
        public string videoURL = "";
        public string videoURL2 = "";

        public int CompareTo(JJItem other)
        {
            return other == null ? -1 : other.datePubD.CompareTo(datePubD);
        }
    }
}
