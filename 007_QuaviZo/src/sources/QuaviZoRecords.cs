using System;
using System.Collections.Generic;
using System.IO;

namespace QuaviZo.sources
{
    /// <summary>A media folder kept in step on a player (pcID).</summary>
    public class evWSynchoDirectory
    {
        public int pcID = 0;
        public string dir = "";
    }

    /// <summary>One line of a log file: its date, its date and time, its time of day, and the line (the log editor's columns bind the properties).</summary>
    public class logFileLine
    {
        public DateTime _date;
        public DateTime _dateTime;
        public DateTime _time;
        public string _title = "";

        public DateTime date { get { return _date; } set { _date = value; } }
        public DateTime dateTime { get { return _dateTime; } set { _dateTime = value; } }
        public DateTime time { get { return _time; } set { _time = value; } }
        public string title { get { return _title; } set { _title = value; } }
    }

    /// <summary>The CRC-32 of a file, as zip entries hold it.</summary>
    public class CRC32
    {
        public uint GetCrc32(Stream s)
        {
            ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
            byte[] buffer = new byte[65536];
            int n;
            while ((n = s.Read(buffer, 0, buffer.Length)) > 0)
                crc.Update(new ArraySegment<byte>(buffer, 0, n));
            return (uint)crc.Value;
        }
    }

    /// <summary>The name and title of a media, kept beside its playout statistics (infos.xml).</summary>
    public class mediaInfo
    {
        public string name = "";
        public string title = "";

        public mediaInfo load(string filename) { return xmlSerial.load<mediaInfo>(filename); }
    }

    /// <summary>The list of the designs and their dates, written for the players.</summary>
    public class DesignList
    {
        public List<DesignListItem> itemList = new List<DesignListItem>();

        public void write(string filename) { xmlSerial.save(this, filename); }
    }

    public class DesignListItem
    {
        public string name = "";
        public string date = "";
    }

    /// <summary>A cinema of the listings.</summary>
    public class Cinema
    {
        public string guid = "";
        public string title = "";
    }

    /// <summary>A day of the week grid: the day's name and the schedule it plays.</summary>
    public class JourneeInfo
    {
        public string Jour = "";
        public string Schedule = "";
    }

    /// <summary>The RSS feeds to render (misc\rssDefinitionFile.xml).</summary>
    public class TVTRSS
    {
        public List<TVTRSSElt> elts = new List<TVTRSSElt>();
    }

    public class TVTRSSElt
    {
        public string name = "";
        public string url = "";
    }

    /// <summary>The screens of an ePLV widget (JSON in the database record).</summary>
    public class ePLVScreenHead2
    {
        public List<ePLVScreen2> screen = new List<ePLVScreen2>();
    }

    public class ePLVScreen2
    {
    }

    /// <summary>
    /// What App.verifieDatabase1 found in a media database: the media each record refers to (name,
    /// id, record name), and whether an error stopped it (catchFL).
    /// </summary>
    public class verifieDatabaseResult
    {
        public bool catchFL = false;
        public List<verifieDatabaseResultElt> liste = new List<verifieDatabaseResultElt>();

        public void AjouteAListe(string name, int id, string name2)
        {
            liste.Add(new verifieDatabaseResultElt { name = name, id = id, name2 = name2 });
        }
    }

    public class verifieDatabaseResultElt
    {
        public string name = "";
        public int id = 0;
        public string name2 = "";
    }

    /// <summary>A web client that authenticates with the server's client certificate and the service user.</summary>
    public class myWebClient : System.Net.WebClient
    {
        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 certificate;

        public myWebClient(System.Security.Cryptography.X509Certificates.X509Certificate2 cer, string user, string password)
        {
            certificate = cer;
            if (!string.IsNullOrEmpty(user)) Credentials = new System.Net.NetworkCredential(user, password);
        }

        protected override System.Net.WebRequest GetWebRequest(Uri address)
        {
            System.Net.WebRequest r = base.GetWebRequest(address);
            if (certificate != null && r is System.Net.HttpWebRequest h) h.ClientCertificates.Add(certificate);
            return r;
        }
    }

    /// <summary>The column settings of the EveryWhere device list (everyWhereWindow.defaultParams).</summary>
    public class everyWhereColumnsParameters
    {
    }
}
