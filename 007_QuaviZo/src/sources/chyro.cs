using System.Xml.Serialization;

namespace chyro
{
    /// <summary>
    /// A playlist exported by a Chyro playout (root chyro_playlist, read as playlist by
    /// App.ImportChyro): its entries (schedule), each a file with its time codes in frames and its
    /// graphic events (template logo, clock, tickerOn).
    /// </summary>
    public class playlist
    {
        [XmlElement("schedule")]
        public schedule[] schedule;
    }

    public class schedule
    {
        public @file file;

        [XmlElement("event")]
        public scheduleEvent[] events;
    }

    public class @file
    {
        public string name;
        public timecode timecode;
    }

    public class timecode
    {
        public string duration;
        public string tcin;
        public string tcout;
    }

    public class scheduleEvent
    {
        public string template;
    }
}
