/*
 * Holds a list of priced product groups, each with per-invoice detail lines, and saves it to or
 * loads it from an XML file through XmlSerializer. A second structure gathers invoice lines by
 * client code. Incoming groups that carry a single subgroup are either merged into a stored group
 * or appended as new entries. The word-side group and subgroup types implement IComparable, so
 * List.Sort orders groups by client code and lines by invoice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Data;


namespace QuaviZo.sources
{
    public class cybenexClass
    {
        public string excelFile = "";
        public string pdfsDir = "";
        public string acroDir = "";
        public string pdfsDirFacture = @"c:\braralin\matru";
        public string totalEnleve = "";
        public List<cybenexGroup> groups = new List<cybenexGroup>(); 
        /// <summary>
        /// Reads the whole file as text, turns it back into UTF-8 bytes and deserializes a new
        /// instance. The current object is left unchanged, so callers must use the return value.
        /// The result is null when the file is missing or when any exception is caught.
        /// </summary>
        public cybenexClass load(string name)
        {
            cybenexClass myClass = null;
            try
            {
                if (File.Exists(name))
                {
                    StreamReader sr = new StreamReader(name);
                    string res = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                    XmlSerializer ser = new XmlSerializer(typeof(cybenexClass));

                    MemoryStream msRead = new MemoryStream(StringToUTF8ByteArray(res));
                    myClass = (cybenexClass)ser.Deserialize(msRead);
                }
            }
            catch (Exception e)
            {
                string er = "fail to load error:" + e.Message;
            }
            return myClass;
        }
        public void addGroup(cybenexGroup g)
        {
            int i;
            cybenexSubGroup sg;
            if (groups.Count == 0)
            {
                // Royalties are set only when a group is appended, at a quarter of prix (prix 40
                // gives 10). A merged group keeps the royalties it already had.
                if (g.code.StartsWith("TELREVEX"))
                    g.royalties = g.prix * 0.25;
                groups.Add(g);
            }
            else
            {
                for (i = 0; i < groups.Count; i++)
                {
                    // A match needs the same code and an exactly equal double prix, so the same
                    // code at another price forms a separate group. Only g.subg[0] is used, and
                    // count grows by its quantite (count 3 plus quantite 2 gives 5).
                    if (groups[i].code == g.code && groups[i].prix == g.prix)
                    {
                        // on augmente le count
                        groups[i].count += g.subg[0].quantite;
                        // A new subgroup is built field by field instead of adding g's subgroup
                        // object to the stored group.
                        sg = new cybenexSubGroup();
                        sg.client = g.subg[0].client;
                        sg.codeClient = g.subg[0].codeClient;
                        sg.dt = g.subg[0].dt;
                        sg.facture = g.subg[0].facture;
                        sg.quantite = g.subg[0].quantite;
                        groups[i].subg.Add(sg);
                        return;
                    }
                }
                if (g.code.StartsWith("TELREVEX"))
                    g.royalties = g.prix * 0.25;
                groups.Add(g);
            }
        }
        public string UTF8ByteArrayToString(Byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            String constructedString = encoding.GetString(characters, 0, characters.Length);
            return (constructedString);
        }
        public Byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            Byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }
        /// <summary>
        /// Serializes into memory first, then writes the text to the file. Any exception is passed
        /// on to the caller.
        /// </summary>
        public void save(string filename)
        {
            string res = "";
            try
            {
                MemoryStream fs = new MemoryStream();
                XmlSerializer ser = new XmlSerializer(typeof(cybenexClass));
                XmlTextWriter writer = new XmlTextWriter(fs, Encoding.UTF8);
                writer.Formatting = System.Xml.Formatting.Indented;
                ser.Serialize(writer, this);
                // The bytes are read back from the writer's underlying MemoryStream and decoded as
                // UTF-8. File.CreateText then replaces any existing file with that text.
                fs = (MemoryStream)writer.BaseStream;
                res = UTF8ByteArrayToString(fs.ToArray());
                StreamWriter sw = File.CreateText(filename);
                sw.Write(res);
                sw.Close();
                sw.Dispose();
            }
            catch (Exception e)
            {
                string er = "fail to save error:" + e.Message;
                throw;
            }
        }
    }
    /// <summary>
    /// Holds invoice lines grouped by client code.
    /// </summary>
    public class cybenexWordClass
    {
        public List<cybenexWordGroup> groups = new List<cybenexWordGroup>(); 
        
        /// <summary>
        /// Groups invoices by client code only. As in cybenexClass, a merge takes only g.subg[0].
        /// </summary>
        public void addGroup(cybenexWordGroup g)
        {
            int i;
            cybenexWordSubGroup sg;
            if (groups.Count == 0)
            {
                groups.Add(g);
            }
            else
            {
                for (i = 0; i < groups.Count; i++)
                {
                    // Only codeClient decides a match; the stored group keeps its own client name.
                    // Facture, prix, royalties and dt of g.subg[0] are copied into a new subgroup.
                    // A group that is appended keeps all of its own subgroups.
                    if (groups[i].codeClient == g.codeClient)
                    {
                        sg = new cybenexWordSubGroup();
                        sg.facture = g.subg[0].facture;
                        sg.prix = g.subg[0].prix;
                        sg.royalties = g.subg[0].royalties;
                        sg.dt = g.subg[0].dt;
                        groups[i].subg.Add(sg);
                        return;
                    }
                }
                groups.Add(g);
            }
        }
    }
    // pour le sort de la class cybenexWordGroup
    public class cybenexWordGroup : IComparable
    {
        /// <summary>
        /// obj is cast directly, so comparing with any other type throws InvalidCastException.
        /// String.Compare is culture-sensitive and sorts a null code before others.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            cybenexWordGroup c = (cybenexWordGroup)obj;
            return String.Compare(this.codeClient, c.codeClient);
        }
        public string client = "";
        public string codeClient = "";
        public List<cybenexWordSubGroup> subg = new List<cybenexWordSubGroup>(); 
    }
    public class cybenexWordSubGroup : IComparable
    {
        int IComparable.CompareTo(object obj)
        {
            // Orders lines by invoice text through the same cast and culture-sensitive
            // String.Compare.
            cybenexWordSubGroup c = (cybenexWordSubGroup)obj;
            return String.Compare(this.facture, c.facture);
        }
        public string facture = "";
        public double prix = 0;
        public double royalties = 0;
        public DateTime dt = new DateTime(1900, 1, 1);
    }
}
