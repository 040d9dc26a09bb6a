using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// The files the players read: a day schedule (BraraLinSchedule: Items with start and end in
    /// minutes of the day, durations in frames) and a group (BraraLinGroup: ItemGroup entries),
    /// and their published forms cut into time blocks (BraraLinScheduleA, BraraLinGroupA). Each
    /// is written and read as XML by save / load; load returns null when the file is missing or
    /// unreadable, and error tells why.
    /// </summary>
    public static class braraLinXml
    {
        public static string toString<T>(T o)
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));
            using (StringWriterUtf8 sw = new StringWriterUtf8())
            {
                using (XmlWriter w = XmlWriter.Create(sw, new XmlWriterSettings { Indent = true }))
                {
                    ser.Serialize(w, o);
                }
                return sw.ToString();
            }
        }

        public static T fromString<T>(string xml) where T : class
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));
            using (StringReader sr = new StringReader(xml))
            {
                return ser.Deserialize(sr) as T;
            }
        }

        /// <summary>Reads the file into a T, or null with error set.</summary>
        public static T load<T>(string filename, ref string error) where T : class
        {
            try
            {
                if (!File.Exists(filename))
                {
                    error = "file not found: " + filename;
                    return null;
                }
                return fromString<T>(File.ReadAllText(filename, Encoding.UTF8));
            }
            catch (Exception e)
            {
                error = "fail to load " + filename + " error:" + e.Message;
                return null;
            }
        }

        public static void save<T>(T o, string filename, ref string error)
        {
            try
            {
                File.WriteAllText(filename, toString(o), new UTF8Encoding(false));
                error = "";
            }
            catch (Exception e)
            {
                error = "fail to save " + filename + " error:" + e.Message;
            }
        }

        private class StringWriterUtf8 : StringWriter
        {
            public override Encoding Encoding { get { return new UTF8Encoding(false); } }
        }
    }

    /// <summary>An entry of a day schedule. start / end in minutes of the day, durations in frames (25 a second).</summary>
    public class Item
    {
        public int Id = 0;
        public int type = 0;
        public string name = "";
        public int start = 0;
        public int end = 0;
        public int duration = 0;
        public int cycle = 0;
        /// <summary>0 opens a new time block, otherwise the entry follows the one before.</summary>
        public int next = 0;
        public int inPoint = 0;
        public int outPoint = 0;
        public int totalDuration = 0;
        public int lwt = 0;
        public int Flag = 0;
        public string title = "";
        public string comment = "";
        public string cond = "";
        public string par1 = "";
        public string par2 = "";
    }

    /// <summary>An entry of a group file.</summary>
    public class ItemGroup
    {
        public int Id = 0;
        public int type = 0;
        public string name = "";
        public int duration = 0;
        public int inPoint = 0;
        public int outPoint = 0;
        public int totalDuration = 0;
        public int lwt = 0;
        public int Flag = 0;
        public string title = "";
        public string comment = "";
        public string cond = "";
        public string par1 = "";
        public string par2 = "";
    }

    /// <summary>An entry of a published time block.</summary>
    public class ItemA
    {
        public int Id = 0;
        public string name = "";
        public int cycle = 0;
        public int duration = 0;
        public int inPoint = 0;
        public int outPoint = 0;
        public int Flag = 0;
        public string title = "";
        public string comment = "";
        public string cond = "";
        public string par1 = "";
        public string par2 = "";
    }

    /// <summary>Entries played from start ("HH:MM"), in a loop when cycle is not 0.</summary>
    public class TimeBlock
    {
        public string start = "00:00";
        public int cycle = 0;
        public List<ItemA> items = new List<ItemA>();
    }

    public class BraraLinScheduleParams
    {
        /// <summary>Start of the day in minutes since midnight.</summary>
        public int heureDebutJournee = 0;
        public string startingGroup = "";
        public string endGroup = "";
        /// <summary>The whole schedule, encrypted, when the level asks for it.</summary>
        public string encrypted = "";
    }

    [XmlRoot("BRARALINSCHEDULE")]
    public class BraraLinSchedule
    {
        public BraraLinScheduleParams myparam = new BraraLinScheduleParams();
        [XmlArray("ITEMS"), XmlArrayItem("ITEM")]
        public Item[] Items = new Item[0];
        [XmlIgnore] public string error = "";

        public BraraLinSchedule load(string filename)
        {
            return braraLinXml.load<BraraLinSchedule>(filename, ref error);
        }

        public void save(string filename)
        {
            braraLinXml.save(this, filename, ref error);
        }
    }

    [XmlRoot("BRARALINGROUP")]
    public class BraraLinGroup
    {
        public int Id = 0;
        public string cond = "";
        public string par1 = "";
        public string par2 = "";
        public string encrypted = "";
        [XmlArray("ITEMS"), XmlArrayItem("ITEM")]
        public ItemGroup[] Items = new ItemGroup[0];
        [XmlIgnore] public string error = "";

        public BraraLinGroup load(string filename)
        {
            return braraLinXml.load<BraraLinGroup>(filename, ref error);
        }

        public void save(string filename)
        {
            braraLinXml.save(this, filename, ref error);
        }

        public string saveToString()
        {
            return braraLinXml.toString(this);
        }
    }

    public class BraraLinScheduleAParams
    {
        /// <summary>Start of the day as "HH:MM".</summary>
        public string heureDebutJournee = "00:00";
        public string startingGroup = "";
        public string endGroup = "";
    }

    [XmlRoot("SCHEDULE")]
    public class BraraLinScheduleA
    {
        public BraraLinScheduleAParams myparam = new BraraLinScheduleAParams();
        [XmlArray("TIMEBLOCKS"), XmlArrayItem("TIMEBLOCK")]
        public List<TimeBlock> timeBlocks = new List<TimeBlock>();
        [XmlIgnore] public string error = "";

        public BraraLinScheduleA load(string filename)
        {
            return braraLinXml.load<BraraLinScheduleA>(filename, ref error);
        }

        public void save(string filename)
        {
            braraLinXml.save(this, filename, ref error);
        }
    }

    [XmlRoot("GROUP")]
    public class BraraLinGroupA
    {
        public int Id = 0;
        public TimeBlock tB = new TimeBlock();
        [XmlIgnore] public string error = "";

        public BraraLinGroupA load(string filename)
        {
            return braraLinXml.load<BraraLinGroupA>(filename, ref error);
        }

        public void save(string filename)
        {
            braraLinXml.save(this, filename, ref error);
        }
    }
}
