/*
 * Holds the data of one scheduled item as public fields: integer timing values, a name, several
 * cycle-visibility counters and an hour string. Each m-prefixed property reads and writes its
 * matching field. The constructor captures the running App. Once sei is set, mname takes its name
 * from that App's media list instead of the stored field.
 */
using System.Windows;
using QuaviZo.sources;

namespace QuaviZo
{
    public class TELREVEXGroup
    {
        public int type;
        public int duration;
        public int start;
        public int end;
        public int next;
        public int cycle;
        public string name;
        public int lwt; // last watch time
        public int inPoint;
        public int outPoint;
        public int totalDuration;
        public App myApp;
        /// <summary>
        /// These four counters start at zero and have no property wrappers, so they are reachable
        /// only as fields.
        /// </summary>
        public int suite = 0;
        public int fsuite = 0;
        public int debut = 0;
        public int fin = 0;


        /// <summary>
        /// Each cycleVisible field is mirrored one-to-one by an mcycleVisible property below.
        /// </summary>
        public int cycleVisible13_24 = 0;
        public int cycleVisible4_24 = 0;
        public int cycleVisible4_20 = 0;
        public int cycleVisible0_24 = 0;
        public int cycleVisible0_20 = 0;
        public string heure = "";
        /// <summary>
        /// Stays null unless assigned; while null, mname returns the locally stored name.
        /// </summary>
        public SEItem sei = null;

        public TELREVEXGroup()
        {
            // The "as" cast gives null when the current Application is not an App; mname
            // dereferences myApp only when sei is non-null.
            myApp = System.Windows.Application.Current as App;
        }

        public int mcycleVisible13_24
        {
            get { return cycleVisible13_24; }
            set { cycleVisible13_24 = value; }
        }
        public int mcycleVisible4_24
        {
            get { return cycleVisible4_24; }
            set { cycleVisible4_24 = value; }
        }
        public int mcycleVisible4_20
        {
            get { return cycleVisible4_20; }
            set { cycleVisible4_20 = value; }
        }
        public int mcycleVisible0_24
        {
            get { return cycleVisible0_24; }
            set { cycleVisible0_24 = value; }
        }
        public int mcycleVisible0_20
        {
            get { return cycleVisible0_20; }
            set { cycleVisible0_20 = value; }
        }
        public string mheure
        {
            get { return heure; }
            set { heure = value; }
        }


        public int mType
        {
            get { return type; }
            set { type = value; }
        }
        public int mduration
        {
            get { return duration; }
            set { duration = value; }
        }
        public int mstart
        {
            get { return start; }
            set { start = value; }
        }
        public int mend
        {
            get { return end; }
            set { end = value; }
        }
        public int mnext
        {
            get { return next; }
            set { next = value; }
        }
        public int mcycle
        {
            get { return cycle; }
            set { cycle = value; }
        }
        public string mname
        {
            get
            {
                // With sei set, the name is looked up in myApp.mil by sei.MediaItemID, so a value
                // given to the setter is not what the getter then returns.
                if (sei == null)
                {
                    return name;
                }
                else
                    return myApp.mil[sei.MediaItemID].name;
            }
            // Always writes the field, even while sei is set and the getter reads elsewhere.
            set { name = value; }
        }
        public int mlwt
        {
            get { return lwt; }
            set { lwt = value; }
        }
        public int moutPoint
        {
            get { return outPoint; }
            set { outPoint = value; }
        }
        public int minPoint
        {
            get { return inPoint; }
            set { inPoint = value; }
        }
        public int mtotalDuration
        {
            get { return totalDuration; }
            set { totalDuration = value; }
        }
    }
}
