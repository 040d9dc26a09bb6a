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

    /// <summary>One line of a log file: its date, its date and time, its time of day, and the line.</summary>
    public class logFileLine
    {
        public DateTime _date;
        public DateTime _dateTime;
        public DateTime _time;
        public string _title = "";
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
}
