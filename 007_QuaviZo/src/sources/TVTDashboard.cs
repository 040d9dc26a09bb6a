using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// A dashboard (an "application" of the dashboard tree, App.tvapl): a folder (dirType 1) or a
    /// dashboard under folder `level`, with its tiles (ldi) and its parameters (Param2).
    /// </summary>
    public class TVTDashboard
    {
        public int compteur = 0;
        public string name = "";
        public int level = 0;
        public int dirType = 0;
        public string Param2 = "";
        public List<TELREVEXDashboardItem> ldi = new List<TELREVEXDashboardItem>();

        /// <summary>The tree node showing it (a TreeViewItemViewModelApplications).</summary>
        [XmlIgnore] public object _tvivm = null;
        [XmlIgnore] public bool IsExpanded = false;
        [XmlIgnore] public bool IsSelected = false;
    }

    /// <summary>The same dashboard under its second name.</summary>
    public class TELREVEXDashboard : TVTDashboard
    {
    }

    /// <summary>
    /// One tile of a dashboard: its kind (type, mid), title and image, and the values it passes to
    /// the page it opens, packed in Param1 (putArgument reads them: 1 userID, 2..5 userID1..4,
    /// 6 userIDS1, 7 userIDS2); Param2..Param4 are read by the pages themselves.
    /// </summary>
    public class TELREVEXDashboardItem
    {
        public int compteur = 0;
        public string name = "";
        public string Title = "";
        public int type = 0;
        public int mid = 0;
        public int imageID = 0;
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";

        [XmlIgnore] public int userID = 0;
        [XmlIgnore] public int userID1 = 0;
        [XmlIgnore] public int userID2 = 0;
        [XmlIgnore] public int userID3 = 0;
        [XmlIgnore] public int userID4 = 0;
        [XmlIgnore] public string userIDS1 = "";
        [XmlIgnore] public string userIDS2 = "";
        [XmlIgnore] public string Name { get { return name; } set { name = value; } }

        public void putArgument()
        {
            userID = packedArguments.getInt(Param1, 1);
            userID1 = packedArguments.getInt(Param1, 2);
            userID2 = packedArguments.getInt(Param1, 3);
            userID3 = packedArguments.getInt(Param1, 4);
            userID4 = packedArguments.getInt(Param1, 5);
            userIDS1 = packedArguments.get(Param1, 6);
            userIDS2 = packedArguments.get(Param1, 7);
        }
    }

    /// <summary>A scrolling message (App.tvmpl): a folder (dirType 1) or a message under folder `level`.</summary>
    public class TELREVEXMessage
    {
        public int compteur = 0;
        public string name = "";
        public int level = 0;
        public int dirType = 0;

        /// <summary>The tree node showing it (a TreeViewItemViewModelMMessages).</summary>
        [XmlIgnore] public object _tvivm = null;
        [XmlIgnore] public bool IsExpanded = false;
        [XmlIgnore] public bool IsSelected = false;
    }

    /// <summary>One choice of the first-run list.</summary>
    public class DashboardElement
    {
        public int compteur = 0;
        public string name { get; set; } = "";
    }
}
