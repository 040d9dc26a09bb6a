using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// The IPTV configuration (IPTV\config.xml, held in App.config): channels, radios, groups,
    /// tariffs, genres, languages, clients, locations, countries, devices and DRMs, edited by the
    /// dashboard pages and stored as the XmlSerializer form of this class.
    /// </summary>
    public class IPTVConfig
    {
        public ObservableCollection<IPTVChannel> IPTVChannels = new ObservableCollection<IPTVChannel>();
        public ObservableCollection<IPTVChannel> IPTVRadios = new ObservableCollection<IPTVChannel>();
        public ObservableCollection<IPTVChannelGroup> IPTVChannelGroups = new ObservableCollection<IPTVChannelGroup>();
        public ObservableCollection<IPTVGroup> IPTVGroups = new ObservableCollection<IPTVGroup>();
        public ObservableCollection<IPTVTariff> IPTVTariffs = new ObservableCollection<IPTVTariff>();
        public ObservableCollection<IPTVGenre> IPTVGenres = new ObservableCollection<IPTVGenre>();
        public ObservableCollection<IPTVLangue> IPTVLangues = new ObservableCollection<IPTVLangue>();
        public ObservableCollection<IPTVClient2> IPTVClients = new ObservableCollection<IPTVClient2>();
        public ObservableCollection<IPTVLocation> IPTVLocations = new ObservableCollection<IPTVLocation>();
        public ObservableCollection<IPTVCountry> IPTVCountries = new ObservableCollection<IPTVCountry>();
        public ObservableCollection<IPTVDevice> IPTVDevices = new ObservableCollection<IPTVDevice>();
        public ObservableCollection<IPTVDRM> IPTVDRMs = new ObservableCollection<IPTVDRM>();

        /// <summary>The XMLTV channel ids, loaded on demand (App.loadXMLTVChannels), not stored.</summary>
        [XmlIgnore]
        public List<string> XMLTVChannels = null;

        /// <summary>The configuration read from its XML text; null when the text does not parse.</summary>
        public IPTVConfig loadFromString(string s)
        {
            return xmlSerial.loadFromString<IPTVConfig>(s);
        }

        /// <summary>A deep copy through the stored form; the XMLTV channel list is shared.</summary>
        public IPTVConfig copy()
        {
            IPTVConfig c = loadFromString(xmlSerial.saveToString(this));
            if (c != null) c.XMLTVChannels = XMLTVChannels;
            return c;
        }

        /// <summary>The XMLTV channel id matching the channel name (case ignored), "" when none.</summary>
        public string getXMLId(string name)
        {
            if (XMLTVChannels == null || name == null) return "";
            foreach (string id in XMLTVChannels)
            {
                if (String.Equals(id, name, StringComparison.OrdinalIgnoreCase)) return id;
            }
            return "";
        }
    }
}
