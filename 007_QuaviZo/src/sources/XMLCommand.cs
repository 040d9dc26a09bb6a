using System.ComponentModel;

namespace QuaviZo.sources
{
    /// <summary>
    /// A command file of the commands folder (commands\*.xml): its name, its type (PLAYOLDGROUP ...)
    /// and its values. Null when the file cannot be read.
    /// </summary>
    public class XMLCommand
    {
        public string NAME = "";
        public string TYPE = "";
        public XLMCommandPart VALUES = new XLMCommandPart();

        public XMLCommand load(string filename) { return xmlSerial.load<XMLCommand>(filename); }
        public XMLCommand loadFromString(string xml) { return xmlSerial.loadFromString<XMLCommand>(xml); }
    }

    /// <summary>
    /// The values of a command: num values in Items (their names and types), or the fixed VALUE0 ..
    /// VALUE3 of a player command; DURATION "TRUE" when the command takes the item's duration.
    /// </summary>
    public class XLMCommandPart
    {
        public int num = 0;
        public commandFlag DURATION = "";
        public XLMCommandValue[] Items = new XLMCommandValue[0];
        public XLMCommandValue VALUE0;
        public XLMCommandValue VALUE1;
        public XLMCommandValue VALUE2;
        public XLMCommandValue VALUE3;
    }

    /// <summary>
    /// A yes-no of a command file, written as its text ("TRUE", "true" ...): the publication compares the text, the
    /// editors test it as a bool (true when the text is "true", case ignored).
    /// </summary>
    public struct commandFlag : System.Xml.Serialization.IXmlSerializable
    {
        private string text;

        public static implicit operator bool(commandFlag f) { return string.Equals(f.text, "true", System.StringComparison.OrdinalIgnoreCase); }
        public static implicit operator string(commandFlag f) { return f.text ?? ""; }
        public static implicit operator commandFlag(string s) { return new commandFlag { text = s }; }

        public System.Xml.Schema.XmlSchema GetSchema() { return null; }
        public void ReadXml(System.Xml.XmlReader reader) { text = reader.ReadElementContentAsString(); }
        public void WriteXml(System.Xml.XmlWriter writer) { writer.WriteString(text ?? ""); }
    }

    /// <summary>One value of a command: its label and its type (0 free text).</summary>
    public class XLMCommandValue
    {
        public string NAME = "";
        public int TYPE = 0;
    }

    /// <summary>A player command file (commands\*.xml) read when publishing.</summary>
    public class TVTCommand
    {
        public XLMCommandPart VALUES = new XLMCommandPart();

        public TVTCommand load(string filename) { return xmlSerial.load<TVTCommand>(filename); }
    }

    /// <summary>
    /// A multi-zone screen (multiZones\*.xml): the screen size and number of zones (myConfig), and
    /// the place and size of the whole screen (Items[0]) and of each zone (Items[1..zoneNumber]).
    /// </summary>
    public class multiZoneCommand
    {
        public multiZoneConfig myConfig = new multiZoneConfig();
        public multiZoneZone[] Items = new multiZoneZone[0];

        public multiZoneCommand load(string filename) { return xmlSerial.load<multiZoneCommand>(filename); }
    }

    public class multiZoneConfig
    {
        public int scrx = 0;
        public int scry = 0;
        public int zoneNumber = 0;
    }

    public class multiZoneZone
    {
        public int dx = 0;
        public int dy = 0;
        public int tx = 0;
        public int ty = 0;
    }

    /// <summary>The number of zones shown by the multi-zone command page.</summary>
    public class MZStartNumber : INotifyPropertyChanged
    {
        private int number = 0;

        public int Number { get { return number; } set { number = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Number")); } }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// One zone line of a multi-zone command: the zone (_nomZone, its size _tx x _ty within _maxx x
    /// _maxy) and what it plays (mid, of kind typed, shown as text; modeSpecial lets it be chosen).
    /// </summary>
    public class MZElementInfo
    {
        public string _nomZone = "";
        public int _maxx = 0;
        public int _maxy = 0;
        public int _tx = 0;
        public int _ty = 0;
        public int mid = 0;
        public int typed = 0;
        public string text = "";
        public bool modeSpecial = false;
    }
}
