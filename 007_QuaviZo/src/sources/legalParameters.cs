namespace QuaviZo.sources
{
    /// <summary>
    /// The settings of a legal-documents solution (medias\misc\LegalParameters\config_{id}.xml): its
    /// media folder (id), the schedule level that shows it and the playlist (masterdb.xml) it plays.
    /// </summary>
    public class legalParameters
    {
        public int id = 0;
        public int scheduleLevelId = 0;
        public string scheduleLevelName = "";
        public int playlistId = 0;
        public string playlistName = "";

        /// <summary>The settings read from the file, null when it is missing or unreadable.</summary>
        public legalParameters load(string fileName) { return xmlSerial.load<legalParameters>(fileName); }

        public bool write(string fileName) { return xmlSerial.save(this, fileName); }
    }
}
