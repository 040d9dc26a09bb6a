using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// A booking source (bookingElt table): where the room calendars are read (mode 0 Google,
    /// 1 Exchange, 2 Requea, 3 Google, 4 GRR, then Office 365 ...; url, user, password) and its
    /// buildings. TVTBookingElt and TELREVEXBookingElt are its two names: the class is written
    /// once here and TELREVEXBookingElt is this class. The settings that have no column of their
    /// own are kept in Param1: faitArgument writes them there, setting Param1 (from the database
    /// or the XML) reads them back, as metArgument does. Param2 is the starting level, Param6 the access token.
    /// Rooms, googleKey, exchange2010URL, requeaURL and grrURL are read from older
    /// configuration files, where the rooms stood directly under the source.
    /// </summary>
    public class TVTBookingElt
    {
        private string _param1 = "";
        public string Param1
        {
            get { return _param1; }
            set { _param1 = value ?? ""; if (_param1 != "") metArgument(); }
        }

        public int idBElt = 0;
        public string Name { get; set; } = "";
        public int mode = 0;
        public string url = "";
        public string user = "";
        public string password = "";
        public string cryptedPassword = "";
        public int nbreJours = 0;
        public int nbreJours1 = 0;
        public int Flags1 = 0;
        public int Flags2 = 0;
        public string Param2 = "";
        public string Param6 = "";
        public List<Batiment> Batiments = new List<Batiment>();
        public List<Room> Rooms = new List<Room>();
        public string googleKey = "";
        public string exchange2010URL = "";
        public string requeaURL = "";
        public string grrURL = "";

        [XmlIgnore] public string tokenIssuer = "";
        [XmlIgnore] public string office365TenantId = "";
        [XmlIgnore] public string tokenOriginalDate = "";
        [XmlIgnore] public string btimezoneStd = "";
        [XmlIgnore] public int btimezoneId = 0;
        /// <summary>Offset of the source's time zone in minutes.</summary>
        [XmlIgnore] public int btimezone = 0;
        [XmlIgnore] public string btimezoneIANA = "";
        [XmlIgnore] public int nbreJours2 = 0;
        [XmlIgnore] public string mailForReport = "";
        [XmlIgnore] public string halfdayParams = "";
        [XmlIgnore] public int dureeMaxEvenement = 0;
        [XmlIgnore] public string securitySID = "";
        [XmlIgnore] public int office365Token = 0;
        [XmlIgnore] public bool isActive = false;
        [XmlIgnore] public string sboTenant = "";
        [XmlIgnore] public string sboAppId = "";
        [XmlIgnore] public string sboRedirect = "";

        /// <summary>True when the buildings were read from the database.</summary>
        [XmlIgnore] public bool loaded = false;
        [XmlIgnore] public bool modifs = false;

        public void faitArgument()
        {
            string s = "";
            s = packedArguments.add(s, 1, tokenIssuer);
            s = packedArguments.add(s, 2, office365TenantId);
            s = packedArguments.add(s, 3, tokenOriginalDate);
            s = packedArguments.add(s, 4, btimezoneStd);
            s = packedArguments.add(s, 5, btimezoneId);
            s = packedArguments.add(s, 6, btimezone);
            s = packedArguments.add(s, 7, btimezoneIANA);
            s = packedArguments.add(s, 8, nbreJours2);
            s = packedArguments.add(s, 9, mailForReport);
            s = packedArguments.add(s, 10, halfdayParams);
            s = packedArguments.add(s, 11, dureeMaxEvenement);
            s = packedArguments.add(s, 12, securitySID);
            s = packedArguments.add(s, 13, office365Token);
            s = packedArguments.add(s, 14, isActive);
            s = packedArguments.add(s, 15, sboTenant);
            s = packedArguments.add(s, 16, sboAppId);
            s = packedArguments.add(s, 17, sboRedirect);
            _param1 = s;
        }

        /// <summary>Reads the settings back from Param1.</summary>
        public void metArgument()
        {
            tokenIssuer = packedArguments.get(_param1, 1);
            office365TenantId = packedArguments.get(_param1, 2);
            tokenOriginalDate = packedArguments.get(_param1, 3);
            btimezoneStd = packedArguments.get(_param1, 4);
            btimezoneId = packedArguments.getInt(_param1, 5);
            btimezone = packedArguments.getInt(_param1, 6);
            btimezoneIANA = packedArguments.get(_param1, 7);
            nbreJours2 = packedArguments.getInt(_param1, 8);
            mailForReport = packedArguments.get(_param1, 9);
            halfdayParams = packedArguments.get(_param1, 10);
            dureeMaxEvenement = packedArguments.getInt(_param1, 11);
            securitySID = packedArguments.get(_param1, 12);
            office365Token = packedArguments.getInt(_param1, 13);
            isActive = packedArguments.getBool(_param1, 14);
            sboTenant = packedArguments.get(_param1, 15);
            sboAppId = packedArguments.get(_param1, 16);
            sboRedirect = packedArguments.get(_param1, 17);
        }

        /// <summary>True when a building, or anything in one, was changed or deleted since the last save.</summary>
        public bool regardeModifs()
        {
            if (Batiments == null) return false;
            foreach (Batiment b in Batiments)
            {
                if (b.modifs) return true;
                if (b.deletedRooms.Count > 0 || b.deletedFloors.Count > 0 || b.deletedCapteurs.Count > 0 || b.deletedRessources.Count > 0) return true;
                if (b.Rooms != null && b.Rooms.Exists(x => x.modifs)) return true;
                if (b.Floors != null && b.Floors.Exists(x => x.modifs)) return true;
                if (b.capteurs != null && b.capteurs.Exists(x => x.modifs)) return true;
                if (b.ressources != null && b.ressources.Exists(x => x.modifs)) return true;
                if (b.Rooms != null && b.Rooms.Exists(r => r.ressources != null && r.ressources.Exists(x => x.modifs))) return true;
            }
            return false;
        }
    }

    /// <summary>The booking source under the name the booking screens use (see TVTBookingElt).</summary>
    public class TELREVEXBookingElt : TVTBookingElt
    {
        /// <summary>A copy with its own lists of buildings and rooms.</summary>
        public TELREVEXBookingElt copie()
        {
            TELREVEXBookingElt c = (TELREVEXBookingElt)MemberwiseClone();
            c.Batiments = new List<Batiment>(Batiments ?? new List<Batiment>());
            c.Rooms = new List<Room>(Rooms ?? new List<Room>());
            return c;
        }
    }

    /// <summary>
    /// The booking configuration (prive\dotnet\TELREVEXBooking\config.xml): the sources, the
    /// ids of the sources removed in the options window, and where the media are (folder and
    /// its URL).
    /// </summary>
    public class TELREVEXBookingParam
    {
        public List<TELREVEXBookingElt> TELREVEXBookingElts = new List<TELREVEXBookingElt>();
        public string mediasDir = "";
        public string mediasDirURL = "";
        /// <summary>The most bookings one calendar reading of a room returns; modeDebug logs more.</summary>
        public int maxEvents = 100;
        public bool modeDebug = false;
        [XmlIgnore] public List<int> deletedBookingElts = new List<int>();

        /// <summary>The configuration read from its XML text, or null when the text is not one.</summary>
        public TELREVEXBookingParam loadFromString(string xml)
        {
            try
            {
                return braraLinXml.fromString<TELREVEXBookingParam>(xml);
            }
            catch
            {
                return null;
            }
        }
    }
}
