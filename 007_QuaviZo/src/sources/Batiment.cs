using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// A building (Site table) of a booking source: its rooms, floors, sensors (capteurs: ctype
    /// below 20 radio sensors, above 20 relay-box inputs), relay boxes (IPX800s) and resources.
    /// The deleted* lists hold the ids removed in the options windows, deleted on save.
    /// </summary>
    public class Batiment
    {
        public int id = 0;
        public string name = "";
        public int domoticServerID = 0;
        public string heartBeatDelay = "";
        public string occupancyDelay = "";
        public List<Room> Rooms = new List<Room>();
        public List<Floor> Floors = new List<Floor>();
        public List<capteur> capteurs = new List<capteur>();
        public List<IPX800> IPX800s = new List<IPX800>();
        public List<ressource> ressources = new List<ressource>();

        [XmlIgnore] public bool modifs = false;
        [XmlIgnore] public List<int> deletedRooms = new List<int>();
        [XmlIgnore] public List<int> deletedFloors = new List<int>();
        [XmlIgnore] public List<int> deletedCapteurs = new List<int>();
        [XmlIgnore] public List<int> deletedRessources = new List<int>();

        /// <summary>Readies the building for the views: no list left null, the rooms of this site read their arguments.</summary>
        public void metArgument()
        {
            if (Rooms == null) Rooms = new List<Room>();
            if (Floors == null) Floors = new List<Floor>();
            if (capteurs == null) capteurs = new List<capteur>();
            if (IPX800s == null) IPX800s = new List<IPX800>();
            if (ressources == null) ressources = new List<ressource>();
            foreach (Room r in Rooms)
                if (r.site == id) r.metArgument();
        }
    }

    /// <summary>A floor of a building (Floors table), with up to three plan images; sorted by order.</summary>
    public class Floor : IComparable<Floor>
    {
        public int id = 0;
        public int idBat = 0;
        public int order = 0;
        public string name { get; set; } = "";
        public string description = "";
        public string planName = "";
        public int planID = 0;
        public string planName2 = "";
        public int planID2 = 0;
        public string planMask = "";
        public int planID3 = 0;
        [XmlIgnore] public bool modifs = false;

        public int CompareTo(Floor other)
        {
            return other == null ? 1 : order.CompareTo(other.order);
        }
    }

    /// <summary>A further floor a room is shown on, at its place (order) in that floor's list.</summary>
    public class RoomFloor
    {
        public int id = 0;
        public int order = 0;
    }

    /// <summary>A line of a floor's room list.</summary>
    public class floorRoomDetail : IComparable<floorRoomDetail>
    {
        public int id = 0;
        public int order = 0;
        public string Name { get; set; } = "";

        public int CompareTo(floorRoomDetail other)
        {
            return other == null ? 1 : order.CompareTo(other.order);
        }
    }

    /// <summary>
    /// A bookable room (Room table) and how its calendar is read (calendarName / calendarId,
    /// user, password, url, exchange2007Mode; parfs* filter the booking titles). Its floors
    /// (floorID, floorOrder, floorIDrf) are kept in Param3: faitArgument writes them, metArgument
    /// reads them. tvtr, addEv and addEv1 are the bookings read and the ones to add at the next
    /// pass.
    /// </summary>
    public class Room
    {
        public int id = 0;
        public int site = 0;
        public string name = "";
        public string calendarName = "";
        public string calendarId = "";
        public string signageName = "";
        public string url = "";
        public string user = "";
        public string password = "";
        public string cryptedPassword = "";
        public int type = 0;
        public int capacity = 0;
        public int Flags1 = 0;
        public int Flags2 = 0;
        public int nbreJour = 0;
        public bool exchange2007Mode = false;
        public bool parfs = false;
        public bool parfsNot = false;
        public bool parfsMonCul = false;
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public List<ressource> ressources = new List<ressource>();

        [XmlIgnore] public int floorID = 0;
        [XmlIgnore] public int floorOrder = 0;
        [XmlIgnore] public List<RoomFloor> floorIDrf = new List<RoomFloor>();
        [XmlIgnore] public bool modifs = false;
        [XmlIgnore] public List<TELREVEXRoomEvent> tvtr = new List<TELREVEXRoomEvent>();
        [XmlIgnore] public TELREVEXRoomAddEvent addEv = null;
        [XmlIgnore] public TELREVEXRoomAddEvent addEv1 = null;

        [XmlIgnore] public string Name { get { return name; } set { name = value; } }

        /// <summary>Param3 = "floorID;floorOrder;id:order,id:order..." (the further floors).</summary>
        public void faitArgument()
        {
            List<string> rf = new List<string>();
            if (floorIDrf != null) foreach (RoomFloor f in floorIDrf) rf.Add(f.id.ToString() + ":" + f.order.ToString());
            Param3 = floorID.ToString() + ";" + floorOrder.ToString() + ";" + string.Join(",", rf);
        }

        public void metArgument()
        {
            floorID = 0;
            floorOrder = 0;
            floorIDrf = new List<RoomFloor>();
            string[] p = (Param3 ?? "").Split(';');
            if (p.Length > 0) int.TryParse(p[0], out floorID);
            if (p.Length > 1) int.TryParse(p[1], out floorOrder);
            if (p.Length > 2 && p[2] != "")
            {
                foreach (string s in p[2].Split(','))
                {
                    string[] v = s.Split(':');
                    int i, o;
                    if (v.Length == 2 && int.TryParse(v[0], out i) && int.TryParse(v[1], out o))
                        floorIDrf.Add(new RoomFloor { id = i, order = o });
                }
            }
        }

        /// <summary>A copy of the stored values, with the same floors and resources but its own lists.</summary>
        public Room copie()
        {
            Room r = (Room)MemberwiseClone();
            r.ressources = new List<ressource>(ressources ?? new List<ressource>());
            r.floorIDrf = new List<RoomFloor>(floorIDrf ?? new List<RoomFloor>());
            r.tvtr = new List<TELREVEXRoomEvent>();
            return r;
        }
    }

    /// <summary>A booking to add to a room at the next pass: duree minutes from now, or more minutes for booking ID.</summary>
    public class TELREVEXRoomAddEvent
    {
        public string ID = "";
        public int duree = 0;
    }

    /// <summary>A booking read from a room's calendar, as the screens show it.</summary>
    public class TELREVEXRoomEvent
    {
        /// <summary>The room's id.</summary>
        public int id = 0;
        public string idEvent = "";
        public string name = "";
        public string description = "";
        public string participants = "";
        public string author = "";
        public string authorMail = "";
        public string room_name = "";
        public string signage_name = "";
        public string start_time = "";
        public string end_time = "";
        public DateTime startTime = new DateTime(1900, 1, 1);
        public DateTime endTime = new DateTime(1900, 1, 1);
    }

    /// <summary>
    /// A sensor (capteurs table) of a building: radio (IEEE address) or relay-box input
    /// (ipx800ID, ipx800Port). Sorted by name, or by room then name when modeAffichage is 1.
    /// </summary>
    public class capteur : IComparable<capteur>
    {
        public int id = 0;
        public string name = "";
        public int ctype = 0;
        public string IEEE = "";
        public int roomID = 0;
        public string roomName = "";
        public int ipx800ID = 0;
        public int ipx800Port = 0;
        public string IPXName = "";
        public int Flags = 0;
        public int bat = 0;
        public DateTime batDate = new DateTime(1900, 1, 1);
        public int occupancy = 0;
        public DateTime occupancyDate = new DateTime(1900, 1, 1);
        [XmlIgnore] public bool modifs = false;
        [XmlIgnore] public int modeAffichage = 0;

        [XmlIgnore] public string Name { get { return name; } set { name = value; } }

        public int CompareTo(capteur other)
        {
            if (other == null) return 1;
            int c = modeAffichage == 1 ? string.Compare(roomName, other.roomName, StringComparison.CurrentCultureIgnoreCase) : 0;
            return c != 0 ? c : string.Compare(name, other.name, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    /// <summary>A relay box of a building.</summary>
    public class IPX800
    {
        public int id = 0;
        public string name { get; set; } = "";
    }

    /// <summary>A resource of a room or building (ressourcesTVT table): Type 1 a video (Param1 its path) ...</summary>
    public class ressource
    {
        public int id = 0;
        public int Type = 0;
        public string Name { get; set; } = "";
        public string Param1 = "";
        public string Param2 = "";
        [XmlIgnore] public bool modifs = false;
        /// <summary>The resource's type description, set from the type list when the views open.</summary>
        [XmlIgnore] public ressourceType rt = null;

        /// <summary>The resource as it is sent to the screens.</summary>
        public ressourceD copie()
        {
            ressourceD d = new ressourceD();
            d.id = id; d.Type = Type; d.Name = Name; d.Param1 = Param1; d.Param2 = Param2;
            return d;
        }
    }

    /// <summary>A resource sent to the screens, with the room, building and booking source it comes from.</summary>
    public class ressourceD
    {
        public int id = 0;
        public int Type = 0;
        public string Name = "";
        public string Param1 = "";
        public string Param2 = "";
        public int idRoom = 0;
        public int idBat = 0;
        public int idBElt = 0;
    }

    /// <summary>The resources file of a room.</summary>
    public class ressourceHead
    {
        public List<ressourceD> ressources = new List<ressourceD>();

        public string saveMyXMLToString()
        {
            return braraLinXml.toString(this);
        }
    }

    /// <summary>A kind of resource (misc\Ressources\ressourcesTypes.xml).</summary>
    public class ressourceType
    {
        public int rType = 0;
        public string name = "";

        public ressourceType copy()
        {
            return (ressourceType)MemberwiseClone();
        }
    }

    /// <summary>The list of resource kinds.</summary>
    public class ressourceTypeMaster
    {
        public List<ressourceType> types = new List<ressourceType>();

        /// <summary>The list read from its XML text, or null when the text is not one.</summary>
        public ressourceTypeMaster loadFromString(string xml)
        {
            try
            {
                return braraLinXml.fromString<ressourceTypeMaster>(xml);
            }
            catch
            {
                return null;
            }
        }
    }
}
