using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// A database file of the medias (masterDb.xml and the like): columns (fields), each with its
    /// name, type and one value per record; field 0 gives the number of records. Its options are
    /// kept in param, one entry each (specialTypeParameter is itself an argument string):
    /// faitArgument writes specialType, specialTypeParameter and publishedDate there,
    /// metArgument reads them back. tvtcond holds the conditions of the records,
    /// previewDesignID the design used to preview them.
    /// </summary>
    public class myXML
    {
        public List<myXMLField> fields = new List<myXMLField>();
        public int previewDesignID = 0;
        public string tvtcond = "";
        public List<string> param = new List<string>();

        [XmlIgnore] public int specialType = 0;
        [XmlIgnore] public string specialTypeParameter = "";
        [XmlIgnore] public string publishedDate = "";

        public void faitArgument()
        {
            param = new List<string> { specialType.ToString(), specialTypeParameter ?? "", publishedDate ?? "" };
        }

        public void metArgument()
        {
            List<string> p = param ?? new List<string>();
            specialType = p.Count > 0 && int.TryParse(p[0], out int t) ? t : 0;
            specialTypeParameter = p.Count > 1 ? p[1] : "";
            publishedDate = p.Count > 2 ? p[2] : "";
        }

        /// <summary>The database read from the file, or null when it is missing or unreadable.</summary>
        public myXML loadMyXML(string filename)
        {
            try
            {
                if (!File.Exists(filename)) return null;
                return loadMyXMLFromString(File.ReadAllText(filename));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>The database read from its XML text, or null when the text is not one.</summary>
        public myXML loadMyXMLFromString(string xml)
        {
            try
            {
                return braraLinXml.fromString<myXML>(xml);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The records as the page editor shows them: each record's values in the order of the fields, curEnreg the
        /// record; a "media" value is a picture (ISource its path, IVar9 its item), the others plain text (modeBDD 1).
        /// </summary>
        public List<TVTTemplateDefField> editFields()
        {
            List<TVTTemplateDefField> l = new List<TVTTemplateDefField>();
            for (int r = 0; fields.Count > 0 && r < fields[0].records.Count; r++)
                foreach (myXMLField f in fields)
                {
                    myXMLRecord v = r < f.records.Count ? f.records[r] : new myXMLRecord();
                    l.Add(f.type == "media" ? new TVTTemplateDefField { curEnreg = r, modeBDD = 1, ISource = v.val, IVar9 = v.id }
                                            : new TVTTemplateDefField { curEnreg = r, modeBDD = 1, Content = v.val });
                }
            return l;
        }

        /// <summary>Puts the values of the editor's fields (as editFields gave them) back into the records.</summary>
        public void putEditFields(List<TVTTemplateDefField> l)
        {
            for (int i = 0; fields.Count > 0 && i < l.Count; i++)
            {
                myXMLField f = fields[i % fields.Count];
                int r = l[i].curEnreg;
                while (f.records.Count <= r) f.records.Add(new myXMLRecord());
                if (f.type == "media")
                {
                    f.records[r].val = l[i].ISource ?? "";
                    f.records[r].id = l[i].IVar9;
                }
                else f.records[r].val = l[i].Content ?? "";
            }
        }

        /// <summary>Writes the database; backup keeps the previous file as filename.bak, onlyIfChanged leaves a file that already holds the same text untouched.</summary>
        public void saveMyXML(string filename, bool backup, bool onlyIfChanged)
        {
            string xml = braraLinXml.toString(this);
            if (onlyIfChanged && File.Exists(filename) && File.ReadAllText(filename) == xml) return;
            if (backup && File.Exists(filename)) File.Copy(filename, filename + ".bak", true);
            File.WriteAllText(filename, xml);
        }
    }

    /// <summary>A column of a myXML database.</summary>
    public class myXMLField
    {
        public string name = "";
        /// <summary>The kind of values: "media" (val a media path, id its item) ...</summary>
        public string type = "";
        public List<myXMLRecord> records = new List<myXMLRecord>();
    }

    /// <summary>One value of a column.</summary>
    public class myXMLRecord
    {
        public int id = 0;
        public string val = "";
    }

    /// <summary>
    /// When a record or media may play: from st to et (minutes of the day, 0 = no limit), from sd
    /// to ed (1 January 2000 = no date), and, when jj is not 0, only on the days set in days
    /// (indexed by DayOfWeek, Sunday first). setIN 1 marks conditions set by the automatic
    /// distribution.
    /// </summary>
    public class timeConditions
    {
        public int st = 0;
        public int et = 0;
        public DateTime sd = new DateTime(2000, 1, 1);
        public DateTime ed = new DateTime(2000, 1, 1);
        public int jj = 0;
        public bool[] days = new bool[7];
        public int setIN = 0;
    }
}
