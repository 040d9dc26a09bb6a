using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>A web access theme (misc/webaccessThemes/{theme}): its name and colours.</summary>
    public class headTELREVEXTheme
    {
        public string name = "";
        public List<string> colors = new List<string>();

        public headTELREVEXTheme load(string filename) { return xmlSerial.load<headTELREVEXTheme>(filename); }
    }

    /// <summary>The real estate agencies of a user (immoList.xml in the user's webAccessS5 folder).</summary>
    public class immoList
    {
        public List<immoListElt> elts = new List<immoListElt>();

        public immoList load(string filename) { return xmlSerial.load<immoList>(filename); }
    }

    /// <summary>One agency: name is its folder beside immoList.xml.</summary>
    public class immoListElt
    {
        public string name = "";
    }

    /// <summary>The ads of one agency (immospiAndroid.xml), error holding what went wrong when they were read.</summary>
    public class braralinSeLoger
    {
        public string error = "";
        public List<braralinSeLogerItem> Items = new List<braralinSeLogerItem>();

        public braralinSeLoger load(string filename) { return xmlSerial.load<braralinSeLoger>(filename); }
    }

    public class braralinSeLogerItem
    {
        public string id = "";
        public string title = "";
        public string description = "";
    }

    /// <summary>The other clouds this one may reach (coffres.xml in the BraraLin folder).</summary>
    public class coffreCredentialsHead
    {
        public List<coffreCredential> coffres = new List<coffreCredential>();

        public coffreCredentialsHead load(string filename) { return xmlSerial.load<coffreCredentialsHead>(filename); }
    }

    /// <summary>One cloud: its URL, the account to sign in with, and the token its sign-in returned.</summary>
    public class coffreCredential
    {
        public string name = "";
        public string url = "";
        public string user = "";
        public string password = "";
        public string token = "";
    }

    /// <summary>The answer of another cloud's LoginS.</summary>
    public class webApiToken
    {
        public string Token = "";
    }

    /// <summary>A thumbnail the web client sends for a media (base64 picture), or asks to delete.</summary>
    public class TELREVEXThumbnail
    {
        public int id;
        public int dirType;
        public int delete;
        public string base64 = "";
    }
}
