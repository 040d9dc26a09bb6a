using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// An error file written by the booking service (errorJobs): the calendar reads that failed,
    /// each with its source, building and room. type 0 is a read error of a room.
    /// </summary>
    public class TELREVEXBookingErrors
    {
        public List<TELREVEXBookingErrorElt> Elts = new List<TELREVEXBookingErrorElt>();
        [System.Xml.Serialization.XmlIgnore] public string error = "";

        public TELREVEXBookingErrors load(string filename)
        {
            return braraLinXml.load<TELREVEXBookingErrors>(filename, ref error);
        }

        public void write(string filename)
        {
            braraLinXml.save(this, filename, ref error);
        }
    }

    public class TELREVEXBookingErrorElt
    {
        public int type = 0;
        public string error = "";
        public DateTime dt = DateTime.Now;
        public int idBElt = 0;
        public string BEltName = "";
        public int idBat = 0;
        public string BatName = "";
        public int idRoom = 0;
        public string name = "";
    }

    /// <summary>
    /// The errors kept for the reports (prive\dotnet\TELREVEXBooking), by booking source,
    /// building and room, the last five of each room; modifs tells that the file must be written.
    /// </summary>
    public class TELREVEXBookingAllErrors
    {
        public List<TELREVEXBookingAllErrorsForBElt> BElts = new List<TELREVEXBookingAllErrorsForBElt>();
        [System.Xml.Serialization.XmlIgnore] public bool modifs = false;
        [System.Xml.Serialization.XmlIgnore] public string error = "";

        public TELREVEXBookingAllErrors load(string filename)
        {
            return braraLinXml.load<TELREVEXBookingAllErrors>(filename, ref error);
        }

        public void write(string filename)
        {
            braraLinXml.save(this, filename, ref error);
            if (error == "") modifs = false;
        }
    }

    public class TELREVEXBookingAllErrorsForBElt
    {
        public int idBElt = 0;
        public string name = "";
        /// <summary>When the last report mail for this source was sent.</summary>
        public DateTime lastMail = new DateTime(1900, 1, 1);
        public List<TELREVEXBookingAllErrorsForSite> Bats = new List<TELREVEXBookingAllErrorsForSite>();
    }

    public class TELREVEXBookingAllErrorsForSite
    {
        public int idBat = 0;
        public string name = "";
        public List<TELREVEXBookingAllErrorsForRoom> Rooms = new List<TELREVEXBookingAllErrorsForRoom>();
    }

    public class TELREVEXBookingAllErrorsForRoom
    {
        public int idRoom = 0;
        public string name = "";
        public List<TELREVEXBookingAllErrorsElt> Elts = new List<TELREVEXBookingAllErrorsElt>();
    }

    public class TELREVEXBookingAllErrorsElt
    {
        public string error = "";
        public DateTime dt = DateTime.Now;
        public int idBElt = 0;
        public int idBat = 0;
        public int idRoom = 0;
        public string name = "";
    }
}
