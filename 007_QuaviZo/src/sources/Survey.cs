using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// A survey page (TVTAwesomiumParams.survey): its questions (issues), the design it shows, the
    /// users told of the answers and the report job (jobID; curGroup is that job once loaded).
    /// </summary>
    public class Survey
    {
        public string guid = "";
        public string title = "";
        public string thanks = "";
        public int designID = 0;
        public string designName = "";
        public int logoID = 0;
        public string users = "";
        public bool showStats = false;
        public bool showPie = false;
        public int defaultStats = 0;
        public int rapportEvery = 0;
        public int rapportType = 0;
        public int rapportType1 = 0;
        public string excelFilename = "";
        public int jobID = 0;
        public string jobDescription = "";
        public List<string> myParams = new List<string>();
        public List<TVIssue> issues = new List<TVIssue>();

        [XmlIgnore] public ScheduledJobs curGroup = null;
    }

    /// <summary>One question of a survey: type 0 or 1, and snumber, the number of its answers.</summary>
    public class TVIssue
    {
        public string name = "";
        public int type = 0;
        public int snumber = 0;
    }
}
