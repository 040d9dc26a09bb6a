using QuaviZo.Helper;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// What a request knows of its user (getViewBag): the signed-in email, the email the user acts
    /// as (logasEmail, the same when not acting as another), the user record under its two names,
    /// and the helper that reaches the database and the files under its two names.
    /// </summary>
    public class myViewBag
    {
        public string userEmail = "";
        public string logasEmail = "";
        public TELREVEXUser telrevexUser;
        public helper myTELREVEXHelper;

        public TVTUser tvtUser { get { return telrevexUser; } }
        public helper myTVTHelper { get { return myTELREVEXHelper; } }
    }

    /// <summary>A record waiting for a moderator's validation, as the web client lists it.</summary>
    public class databaseValidationAng
    {
        public int id;
        public int recordId;
        public int databaseId;
        public int databaseLevelId;
        public int type;
        public string databaseName = "";
        public string databaseNameForAngular = "";
        public string dt = "";
        public string contributorName = "";
    }

    /// <summary>The validation request stored with a record: who (tvtby) asked for it.</summary>
    public class recordValidation
    {
        public string tvtby = "";

        /// <summary>The validation read from its XML text, null when the text is not one.</summary>
        public recordValidation loadFromString(string s)
        {
            return xmlSerial.loadFromString<recordValidation>(s);
        }
    }
}
