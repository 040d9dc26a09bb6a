using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// A part of the database exported or imported (App.verifieDatabase, BraraLinLocalDatabase
    /// importerDatabasePartieSQL/exportScheduleElementsSQL): the player levels, medias, schedules,
    /// schedule elements and items, and the level they go under (destScheduleLevel).
    /// </summary>
    public class exportDatabaseParameters
    {
        public int destScheduleLevel = 0;
        public List<int> scheduleLevelIDs = new List<int>();
        public List<ScheduleLevels> scheduleLevels = new List<ScheduleLevels>();
        public List<MediaItems> mediaItems = new List<MediaItems>();
        public List<Schedule> schedules = new List<Schedule>();
        public List<SElement> selements = new List<SElement>();
        public List<SEItem> seitems = new List<SEItem>();
    }
}
