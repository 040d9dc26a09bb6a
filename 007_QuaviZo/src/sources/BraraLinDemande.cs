using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// A ticket (Demandes table): who asked (Author, Created), who handles it (Assignee), its
    /// state (Status, Priority, Category), its text and the store and period it is about. A
    /// follow-up points at its first ticket by demandParentId.
    /// </summary>
    public class BraraLinDemande
    {
        public int compteur = 0;
        public int userLevelId = 0;
        public int demandParentId = 0;
        public int TicketID = 0;
        public DateTime Created = DateTime.Now;
        public int CreatedId = 0;
        public string CreatedName = "";
        public DateTime LastUpdated = DateTime.Now;
        public int LastUpdatedId = 0;
        public string LastUpdatedName = "";
        public int Status = 0;
        public int Priority = 0;
        public int AssigneeId = 0;
        public string AssigneeName = "";
        public int AuthorId = 0;
        public string AuthorName = "";
        public string Title = "";
        public string ContentForFrontEnd = "";
        public string Extra = "";
        public string StoreName = "";
        public int CategoryId = 0;
        public string CategoryName = "";
        public DateTime StartDate = DateTime.Now;
        public DateTime EndDate = DateTime.Now;
    }

    /// <summary>A technician's period at a level (EveryWhereTechniciens table), for the tickets' planning.</summary>
    public class EveryWhereTechnicien
    {
        public int compteur = 0;
        public int TechnicienId = 0;
        public string TechnicienFullName = "";
        public int userLevelId = 0;
        public string userLevelName = "";
        public DateTime Created = DateTime.Now;
        public int CreatedId = 0;
        public string CreatedName = "";
        public DateTime LastUpdated = DateTime.Now;
        public int LastUpdatedId = 0;
        public string LastUpdatedName = "";
        public DateTime StartDate = DateTime.Now;
        public DateTime EndDate = DateTime.Now;
        public string Extra = "";
    }
}
