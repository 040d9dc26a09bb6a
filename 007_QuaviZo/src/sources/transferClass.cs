using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// A file transfer of the transfer list: what to do (_afaire), from where to where
    /// (_sourceFilename, _destFilename, _serverFileName; _typeSource, _mode), for which media
    /// (_mei), its state (_status, 0 waiting) and what to do once the file is there (set its
    /// date, unzip it, make its thumbnail _resVignette, hand it to VLC). var1 / vars1..vars3
    /// carry the caller's own values; obj is the page that asked for it.
    /// </summary>
    public class transferClass
    {
        public int _afaire = 0;
        public int _mode = 0;
        public int _status = 0;
        public int _typeSource = 0;
        public string _sourceFilename = "";
        public string _destFilename = "";
        public string _serverFileName = "";
        public MediaItems _mei = null;
        public int _dirPictures = 0;
        public bool _mustSetLastModified = false;
        public DateTime _lastModified = new DateTime(1900, 1, 1);
        public bool _mustUnzip = false;
        public bool _mustVLC = false;
        public string _resVignette = "";
        public int var1 = 0;
        public string vars1 = "";
        public string vars2 = "";
        public string vars3 = "";
        public object obj = null;
    }
}
