/*
 * Packs and unpacks ¤-separated argument strings, resolves "id,type" references in condition and
 * command strings into names or file paths, and keeps schedule groups and schedule levels
 * consistent. extraitMZRens parses each reference and extraitMZRens1 resolves it against the
 * shared mil and sgl collections. The transformers pass every referenced group XML file to
 * addToTVTSInfoFile, which adds it to a caller-owned TVTSInfoFile list and drops duplicates.
 * updateGroup and updateSEIL recompute item start times and group duration, pruning items whose
 * target is gone, and prepareModifsGroup uses compareSEItem to diff a group's current items
 * against its earlier snapshot. The remaining helpers build the default colour palette, schedule
 * file names from the sll level tree and the end time of the scheduling day, and most failures are
 * logged through AjouteDebugPart instead of thrown.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Linq;
using QuaviZo.sources;


namespace QuaviZo
{
	public partial class App : System.Windows.Application
	{
        // gestion des arguments dans les champs MP en fonction de leur type

        public string getArgument(string source,int num)
        {
            // Reads the value stored under key num in a string of "key,value" entries joined by ¤,
            // such as "1,abc¤3,def". i marks the ¤ that ends the previous entry (−1 before the
            // first), j the comma after the current key, and l the ¤ after the current value.
            int i, j;
            int n, l;

            if (source == null || source == "") return "";
            i = -1;
            for (;;)
            {
                // The key runs from just after the previous ¤ up to the next comma, so when no
                // comma is left the key is absent.
                j = source.IndexOf(',', i + 1);
                if (j == -1) return "";
                string s = source.Substring(i+1, j-i-1);
                // int.Parse is not guarded, so a key that is not a number throws FormatException
                // out of this method.
                n = int.Parse(s);
                // The loop stops early once a larger key appears, so lookups rely on entries being
                // in ascending key order. With "1,abc¤3,def", asking for 2 reaches key 3 and
                // returns "".
                if (n > num) return "";
                if (n == num)
                {
                    // A value runs to the next ¤ or, for the last entry, to the end of the string.
                    // Asking for 3 in "1,abc¤3,def" finds no ¤ after the comma at index 7 and
                    // returns "def".
                    l = source.IndexOf((char)0xa4, j + 1); // ¤
                    if (l == -1)
                    {
                        return source.Substring(j + 1);
                    }
                    return source.Substring(j + 1, l - j - 1);
                }
                else
                {
                    // Skipping an entry jumps straight to its terminating ¤, so commas inside a
                    // skipped value are never read as a key separator.
                    l = source.IndexOf((char)0xa4, j + 1);  // ¤
                    if (l == -1)
                    {
                        return "";
                    }
                    else
                    {
                        i = l;
                    }
                }
            }
        }
 
        /// <summary>
        /// Appends an entry in the layout getArgument reads, with ¤ only between entries.
        /// addArgument("", 2, "x") gives "2,x", and adding 5 and "y" then gives "2,x¤5,y". Keys
        /// must be added in ascending order for getArgument's early exit to still find them.
        /// </summary>
        public string addArgument(string source, int num,string arg)
        {
            if (source == null) source = "";
            // An empty or null value adds nothing, which getArgument reports the same way as a
            // missing key, as "".
            if (arg == null || arg == "") return source;
            if (source == "")
                return source + num.ToString() + "," + arg;
            return  source + "¤" + num.ToString() + "," + arg;
        }

        /// <summary>
        /// Packs the colour as AARRGGBB, with alpha in the top byte and blue in the low byte, so
        /// #FF808080 becomes 0xFF808080. d holds blue while b is reused for the result.
        /// </summary>
        public uint convertColorToUInt32(Color res)
        {
            uint a = res.A;
            uint r,g,b;
            uint d = res.B;
            r = res.R;
            g = res.G;
            b = (a << 24) + (r << 16) + (g << 8) + d;
            return b;
        }

        /// <summary>
        /// Expects "#AARRGGBB": the first character is skipped, then two hex digits per channel in
        /// the order Color.FromArgb takes them. A string shorter than nine characters makes
        /// Substring throw ArgumentOutOfRangeException, and non-hex digits make Convert.ToByte
        /// throw FormatException.
        /// </summary>
        public static Color GetColorFromHexa(string hexaColor)
    {
        return Color.FromArgb(
            Convert.ToByte(hexaColor.Substring(1, 2), 16),
            Convert.ToByte(hexaColor.Substring(3, 2), 16),
            Convert.ToByte(hexaColor.Substring(5, 2), 16),
            Convert.ToByte(hexaColor.Substring(7, 2), 16)
        );
    }

        /// <summary>
        /// Writes thirteen default colours into slots 12 to 24 of TVT.tvt.tvto.bufVX: the first
        /// seven from hex strings and the last six from byte components. Each packed uint is cast
        /// to int, which in the default unchecked context keeps the bit pattern. Colours with alpha
        /// 255 are therefore stored as negative numbers, so 0xFF808080 becomes −8355712.
        /// </summary>
        public void fabriquePaletteCouleurParDefaut()
        {
            Color c;

        	// FORCESYNC
            c = GetColorFromHexa("#FF808080");
        	TVT.tvt.tvto.bufVX[12] = (int)convertColorToUInt32(c); 
        	// WRONGMEDIA
            c = GetColorFromHexa("#FFEBF0FF");
        	TVT.tvt.tvto.bufVX[13] = (int)convertColorToUInt32(c);
            // ASKCHUNK
            c = GetColorFromHexa("#FFFFD2DC");
        	TVT.tvt.tvto.bufVX[14] = (int)convertColorToUInt32(c);
        	// MEDIACHUNK
            c = GetColorFromHexa("#FFC3F0C8");
        	TVT.tvt.tvto.bufVX[15] = (int)convertColorToUInt32(c);
            c = GetColorFromHexa("#FFBEDCFA");
        	TVT.tvt.tvto.bufVX[16] = (int)convertColorToUInt32(c);
        	// DOWNLOADERROR
            c = GetColorFromHexa("#FFD7BEEB");
        	TVT.tvt.tvto.bufVX[17] = (int)convertColorToUInt32(c);
        	c = GetColorFromHexa("#FFEBD7BE");
        	TVT.tvt.tvto.bufVX[18] = (int)convertColorToUInt32(c);

        	// JAUNE
        	c = Color.FromArgb(255,255,204,0);
            TVT.tvt.tvto.bufVX[19] = (int)convertColorToUInt32(c);
        	// bleu ciel
        	c = Color.FromArgb(255, 153, 204, 255);
            TVT.tvt.tvto.bufVX[20] = (int)convertColorToUInt32(c);
        	// orange
        	c = Color.FromArgb(255, 255, 102, 0);
            TVT.tvt.tvto.bufVX[21] = (int)convertColorToUInt32(c);
        	// rose
        	c = Color.FromArgb(255, 204, 153, 255);
            TVT.tvt.tvto.bufVX[22] = (int)convertColorToUInt32(c);
        	// vert
        	c = Color.FromArgb(255, 153, 204, 0);
            TVT.tvt.tvto.bufVX[23] = (int)convertColorToUInt32(c);
        	// gris
        	c = Color.FromArgb(255, 192, 192, 192);
            TVT.tvt.tvto.bufVX[24] = (int)convertColorToUInt32(c);

        }


        /// <summary>
        /// Rewrites a condition string in two parts. The first ¤-delimited field is kept as a
        /// prefix, and each later field is an "id,type" reference replaced by its mode-1 name from
        /// extraitMZRens. For "ABC¤5,2¤¤7,0" the result is "ABC¤", then group 5's name and ¤, then
        /// media item 7's name and ¤. The empty field between the two separators is dropped.
        /// Without any ¤ the result is "", so a lone prefix is not kept.
        /// </summary>
        public string transformeMZStartCondSEI(string source, ref List<TVTSInfoFile> tvtsIL)
        {
            string res = "";
            string ret;
            int id = 0;
            int type=0;
            int i;
            
            if (source == null || source.Length == 0) return res;
            string s=source;
            i = s.IndexOf((char)0xa4); // ¤
            if (i == -1) return res;
            string so = "";
            if (i-1 > 0) so = s.Substring(0, i);
            s=s.Substring(i+1);
            res = so + "¤";
            while (s != null && s != "")
            {
                i = s.IndexOf((char)0xa4); // ¤
                if (i == -1)
                {
                    ret = s;
                    s = null;
                }
                else
                {
                    if (i > 0)
                    {
                        ret = s.Substring(0, i);
                    }
                    else ret = "";
                    s = s.Substring(i + 1);
                }
                // Empty fields produce nothing. Each non-empty field is followed by ¤ in the
                // output even when it resolves to an empty name.
                if (ret != "")
                {
                    string tmp = "";
                    extraitMZRens(ret, ref id, ref type, ref tmp, 1);
                    res +=  tmp + "¤";
                    // A group reference (type 2) also records the group's XML file under
                    // c:\braralin\Groups in tvtsIL, and addToTVTSInfoFile drops it if that name
                    // and type are already listed.
                    if (type == 2)
                    {
                        string tg = getFullGroupName(id, 1);
                        tg = "c:\\braralin\\Groups\\" + tg + ".xml";
                        addToTVTSInfoFile(ref tvtsIL, tg, 2, id);
                    }

                }
            }
            return res;
        }

        /// <summary>
        /// Resolves up to five ¤-separated "id,type" fields into absolute paths (mode 2). Unless
        /// source is null or empty, the result always has exactly five fields, each ending in ¤.
        /// Missing fields stay empty, and anything after the fifth separator is ignored. For
        /// "3,1¤¤4,2" the output is media item 3's videos path, an empty field, group 4's groups
        /// path, then two empty fields: "v¤¤g¤¤¤". A null or empty source returns "" instead of
        /// five fields.
        /// </summary>
        public string transformeXMLCommandCondSEI(string source, ref List<TVTSInfoFile> tvtsIL)
        {
            string res = "";
            string ret;
            int id = 0;
            int type = 0;
            int i;
            string cmd1 = "";
            string cmd2 = "";
            string cmd3 = "";
            string cmd4 = "";
            string cmd5 = "";

            if (source == null || source.Length == 0) return res;
            string s = source;
            i = s.IndexOf((char)0xa4); //  ¤
            // When no separator remains, the rest of the string is the final field. The method
            // then returns early, leaving the later cmd values empty.
            if (i == -1)
            {
                if (s != "")
                {
                    extraitMZRens(s, ref id, ref type, ref cmd1, 2);
                    if (type == 2)
                    {
                        string tg = getFullGroupName(id, 1);
                        tg = "c:\\braralin\\Groups\\" + tg + ".xml";
                        addToTVTSInfoFile(ref tvtsIL, tg, 2, id);
                    }
                }
                return cmd1 + "¤" + cmd2 + "¤" + cmd3 + "¤" + cmd4 + "¤" + cmd5 + "¤";
            }
            // A zero-length field (i == 0) is skipped but still consumes its separator, so the
            // next field lands in the next cmd slot.
            if (i > 0)
            {
                ret = s.Substring(0, i);
                extraitMZRens(ret, ref id, ref type, ref cmd1, 2);
                if (type == 2)
                {
                    string tg = getFullGroupName(id, 1);
                    tg = "c:\\braralin\\Groups\\" + tg + ".xml";
                    addToTVTSInfoFile(ref tvtsIL, tg, 2, id);
                }
            }
            s = s.Substring(i + 1);
            i = s.IndexOf((char)0xa4); // ¤
            if (i == -1)
            {
                if (s != "")
                {
                    extraitMZRens(s, ref id, ref type, ref cmd2, 2);
                    if (type == 2)
                    {
                        string tg = getFullGroupName(id, 1);
                        tg = "c:\\braralin\\Groups\\" + tg + ".xml";
                        addToTVTSInfoFile(ref tvtsIL, tg, 2, id);
                    }
                }
                return cmd1 + "¤" + cmd2 + "¤" + cmd3 + "¤" + cmd4 + "¤" + cmd5 + "¤";
            }
            // Each following block repeats the same steps for one more field: stop on the last
            // field, skip an empty one, and resolve the rest into the next cmd.
            if (i > 0)
            {
                ret = s.Substring(0, i);
                extraitMZRens(ret, ref id, ref type, ref cmd2, 2);
                if (type == 2)
                {
                    string tg = getFullGroupName(id, 1);
                    tg = "c:\\braralin\\Groups\\" + tg + ".xml";
                    addToTVTSInfoFile(ref tvtsIL, tg, 2, id);
                }
            }
            s = s.Substring(i + 1);
            i = s.IndexOf((char)0xa4); // ¤
            if (i == -1)
            {
                if (s != "")
                {
                    extraitMZRens(s, ref id, ref type, ref cmd3, 2);
                    if (type == 2)
                    {
                        string tg = getFullGroupName(id, 1);
                        tg = "c:\\braralin\\Groups\\" + tg + ".xml";
                        addToTVTSInfoFile(ref tvtsIL, tg, 2, id);
                    }
                }
                return cmd1 + "¤" + cmd2 + "¤" + cmd3 + "¤" + cmd4 + "¤" + cmd5 + "¤";
            }
            if (i > 0)
            {
                ret = s.Substring(0, i);
                extraitMZRens(ret, ref id, ref type, ref cmd3, 2);
                if (type == 2)
                {
                    string tg = getFullGroupName(id, 1);
                    tg = "c:\\braralin\\Groups\\" + tg + ".xml";
                    addToTVTSInfoFile(ref tvtsIL, tg, 2, id);
                }
            }
            s = s.Substring(i + 1);
            i = s.IndexOf((char)0xa4); // ¤
            if (i == -1)
            {
                if (s != "")
                {
                    extraitMZRens(s, ref id, ref type, ref cmd4, 2);
                    if (type == 2)
                    {
                        string tg = getFullGroupName(id, 1);
                        tg = "c:\\braralin\\Groups\\" + tg + ".xml";
                        addToTVTSInfoFile(ref tvtsIL, tg, 2, id);
                    }
                }
                return cmd1 + "¤" + cmd2 + "¤" + cmd3 + "¤" + cmd4 + "¤" + cmd5 + "¤";
            }
            if (i > 0)
            {
                ret = s.Substring(0, i);
                extraitMZRens(ret, ref id, ref type, ref cmd4, 2);
                if (type == 2)
                {
                    string tg = getFullGroupName(id, 1);
                    tg = "c:\\braralin\\Groups\\" + tg + ".xml";
                    addToTVTSInfoFile(ref tvtsIL, tg, 2, id);
                }
            }
            // The fifth field ends at the next ¤ or at the end of the string, and any text after
            // it is dropped.
            s = s.Substring(i + 1);
            i = s.IndexOf((char)0xa4); // ¤
            if (i == -1)
            {
                if (s != "")
                {
                    extraitMZRens(s, ref id, ref type, ref cmd5, 2);
                    if (type == 2)
                    {
                        string tg = getFullGroupName(id, 1);
                        tg = "c:\\braralin\\Groups\\" + tg + ".xml";
                        addToTVTSInfoFile(ref tvtsIL, tg, 2, id);
                    }
                }
            }
            else
            {
                if (i > 0)
                {
                    ret = s.Substring(0, i);
                    extraitMZRens(ret, ref id, ref type, ref cmd5, 2);
                    if (type == 2)
                    {
                        string tg = getFullGroupName(id, 1);
                        tg = "c:\\braralin\\Groups\\" + tg + ".xml";
                        addToTVTSInfoFile(ref tvtsIL, tg, 2, id);
                    }
                }
            }
            res = cmd1 + "¤" + cmd2 + "¤" + cmd3 + "¤" + cmd4 + "¤" + cmd5 + "¤";
            return res;
        }

        /// <summary>
        /// Parses the five command fields in mode 2, then fills title and comment from fields 3 and
        /// 4. When a field is empty, the value comes instead from the media item named in field 1.
        /// An empty source returns "" and leaves title and comment as the caller passed them.
        /// </summary>
        public string transformeXMLCommandAircastComingSoon(string source,ref string title, ref string comment)
        {
            // COMMAND 1 = \"TVTBroadcasterStopAircast\,\"\,$17911
            // COMMAND 2 = TVTBroadcasterStartAircastLive,
            // COMMAND 3 = title
            // COMMAND 4 = commentaire
            // COMMAND 5 = 17931
            // les deux derniers arguments peuvent être omis
            
            string res = "";
            string ret;
            int id = 0;
            // idbid keeps the id parsed from the first field apart from id. Every later
            // extraitMZRens call overwrites id, and the first field's media item is needed
            // afterwards for the title and comment fallback.
            int idbid = 0;
            int type = 0;
            int i;
            string cmd1="";
            string cmd2 = "";
            string cmd3 = "";
            string cmd4 = "";
            string cmd5 = "";
            if (source == null || source.Length == 0) return res;
            string s = source;
            // Appending a final ¤ makes every field, including the last, end with a separator, so
            // the nested lookups below need no end-of-string branch. source is non-empty here, so
            // indexing its last character stays in range.
            if (s[s.Length - 1] != (char)0xa4) s += (char)0xa4;
            i = s.IndexOf((char)0xa4); // ¤ 
            if (i != -1)
            {
                if (i > 0)
                {
                    ret = s.Substring(0, i); 
                    extraitMZRens(ret, ref idbid, ref type, ref cmd1, 2); 
                }
                s = s.Substring(i + 1);
                i = s.IndexOf((char)0xa4); // ¤ 
                if (i != -1)
                {
                    if (i > 0)
                    {
                        ret = s.Substring(0, i);
                        extraitMZRens(ret, ref id, ref type, ref cmd2, 2); 
                    }
                    s = s.Substring(i + 1);
                    i = s.IndexOf((char)0xa4); // ¤ 
                    if (i != -1)
                    {
                        if (i > 0)
                        {
                            ret = s.Substring(0, i);
                            // Free text reaches cmd3 and cmd4 only in the "0,text" form, which
                            // extraitMZRens returns as a literal. "0,Evening show" gives "Evening
                            // show", while plain "Evening show" has no comma and gives "".
                            extraitMZRens(ret, ref id, ref type, ref cmd3, 2); 
                        }
                        s = s.Substring(i + 1);
                        i = s.IndexOf((char)0xa4); // ¤ 
                        if (i != -1)
                        {
                            if (i > 0)
                            {
                                ret = s.Substring(0, i);
                                extraitMZRens(ret,ref id, ref type, ref cmd4, 2); 
                            }
                            s = s.Substring(i + 1);
                            i = s.IndexOf((char)0xa4); // ¤ 
                            if (i != -1)
                            {
                                if (i > 0)
                                {
                                    ret = s.Substring(0, i);
                                    extraitMZRens(ret, ref id, ref type, ref cmd5, 2); 
                                }
                            }
                        }
                    }
                }
            }
            // Uses the same five-field layout as transformeXMLCommandCondSEI, but no group files
            // are recorded here.
            res = cmd1 + "¤" + cmd2 + "¤" + cmd3 + "¤" + cmd4 + "¤" + cmd5 + "¤";

            // An explicit cmd3 wins. Otherwise the title comes from the first field's media item,
            // using its custom playout title when _playoutUseCustomTitle is set. An id missing
            // from mil throws inside the try and leaves title as the caller passed it.
            if (cmd3 == null || cmd3 == "")
            {
                if (idbid != 0)
                {
                    try
                    {
                        MediaItems mi = mil[idbid];
                        if (mi._playoutUseCustomTitle)
                        {
                            title = mi._playoutCustomTitle;
                        }
                        else
                        {
                            title = mi.title;
                        }
                    }
                    catch { }
                }
            }
            else title = cmd3;
            // The comment follows the same rule, and the same _playoutUseCustomTitle flag chooses
            // the custom description over the item's description.
            if (cmd4 == null || cmd4 == "")
            {
                if (idbid != 0)
                {
                    try
                    {
                        MediaItems mi = mil[idbid];
                        if (mi._playoutUseCustomTitle)
                        {
                            comment = mi._playoutCustomDescription;
                        }
                        else
                        {
                            comment = mi.description;
                        }
                    }
                    catch { }
                }
            }
            else comment = cmd4;
            return res;
        }
        

        /// <summary>
        /// Splits "id,type" and resolves it to a name according to mode. When id is 0, the part
        /// after the comma is taken as a literal name to open (type 10), and "0" means no
        /// name. Outputs are reset first, so on any parse failure the caller gets id 0, type 0 and
        /// an empty name.
        /// </summary>
        public void extraitMZRens(string source, ref int id, ref int type,ref string name,int mode = 0)
        {
            name = "";
            type = 0;
            id = 0;
            try
            {
                string sour = source;
                int j = source.IndexOf(',');
                // Without a comma nothing is parsed and all three outputs stay reset, so "Hello"
                // gives id 0, type 0 and "".
                if (j != -1) // MZR,XXX
                {
                    sour = source.Substring(0, j);
                    // id is assigned before the type is parsed. For "12,x" the FormatException
                    // from the type leaves id at 12, with type 0 and an empty name.
                    id = int.Parse(sour);
                    sour = source.Substring(j + 1);
                    if (id != 0)
                    {
                        type = int.Parse(sour);
                        // For example, "12,1" gives id 12, type 1, and whatever name
                        // extraitMZRens1 resolves for media item 12 in the chosen mode.
                        extraitMZRens1(ref id, ref type, ref name, mode);
                        return;
                    }
                    else
                    {
                        if (sour == "0")
                        {
                            name = "";
                        }
                        else
                        {
                            type = 10;
                            name = sour;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // extraitMZRens1 catches its own exceptions, so only parsing failures reach this
                // handler.
                AjouteDebugPart("extraitMZRens: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Maps a reference to a name by type and mode. Types 0, 1, 4 and 5 look the id up in mil
        /// and type 2 in sgl, while any other type leaves name unchanged. Mode 0 gives the raw
        /// name, and mode 3 gives the title or, when the title is "", the name (groups always use
        /// the name). Mode 1 gives a relative name and mode 2 the same under a fixed folder:
        /// Designs for type 0, videos for 1, groups for 2, and Templates behind "QuaviZoPage," for
        /// 4. Type 5 gets a "TVTDatabase," prefix with no folder in both modes 1 and 2.
        /// </summary>
        public void extraitMZRens1(ref int id, ref int type,ref string name,int mode)
        {
		try {
            // bb only receives the by-ref output of getFullMediaItemName and is not read
            // afterwards.
            bool bb = false;
            switch (type)
            {
                case 0:
                    {
                        switch (mode)
                        {
                            case 0:
                                name = mil[id].name;
                                break;
                            case 1:
                                name = getFullMediaItemName(id, mil[id].name, ref bb,0,0,null);
                                break;
                            case 2:
                                name = "c:\\braralin\\Designs\\" + getFullMediaItemName(id, mil[id].name, ref bb, 0, 0, null);
                                break;
                            case 3:
                                if (mil[id].title != "") name = mil[id].title; else name = mil[id].name;
                                break;
                        }
                    }
                    break;
                case 1:
                    {
                        switch (mode)
                        {
                            case 0:
                                name = mil[id].name;
                                break;
                            case 1:
                                name = getFullMediaItemName(id, mil[id].name, ref bb, 0, 0, null);
                                break;
                            case 2:
                                name = "c:\\braralin\\videos\\" + getFullMediaItemName(id, mil[id].name, ref bb, 0, 0, null);
                                break;
                            case 3:
                                if (mil[id].title != "") name = mil[id].title; else name = mil[id].name;
                                break;
                        }
                    }
                    break;
                case 2:
                    {
                        switch (mode)
                        {
                            case 0:
                            case 3:
                                name = sgl[id].name;
                                break;
                            case 1:
                                // Group names come from getFullGroupName in relative mode 1, with
                                // .xml appended here.
                                name = getFullGroupName(id, 1) + ".xml";
                                break;
                            case 2:
                                name = "c:\\braralin\\groups\\" + getFullGroupName(id, 1) + ".xml";
                                break;
                        }
                    }
                    break;
                case 4:
                    {
                        switch (mode)
                        {
                            case 0:
                                name = mil[id].name;
                                break;
                            case 1:
                                name = "QuaviZoPage," + getFullMediaItemName(id, mil[id].name, ref bb, 0, 0, null);
                                break;
                            case 2:
                                name = "QuaviZoPage,c:\\braralin\\Templates\\" + getFullMediaItemName(id, mil[id].name, ref bb, 0, 0, null);
                                break;
                            case 3:
                                if (mil[id].title != "") name = mil[id].title; else name = mil[id].name;
                                break;
                        }
                    }
                    break;
                case 5:
                    {
                        switch (mode)
                        {
                            case 0:
                                name = mil[id].name;
                                break;
                            case 1:
                                name = "TVTDatabase," + getFullMediaItemName(id, mil[id].name, ref bb, 0, 0, null);
                                break;
                            case 2:
                                name = "TVTDatabase," + getFullMediaItemName(id, mil[id].name, ref bb, 0, 0, null);
                                break;
                            case 3:
                                if (mil[id].title != "") name = mil[id].title; else name = mil[id].name;
                                break;
                        }
                    }
                    break;
            }
		} catch (Exception ex) {
			// An id missing from mil or sgl throws and lands here. name then keeps its value on
			// entry, which is "" when the call comes from extraitMZRens.
			AjouteDebugPart("extraitMZRens1: " + ex.Message.ToString());
		}
        }


        /// <summary>
        /// Adds an entry unless one with the same name and type is already present. id is not part
        /// of the match, so when two ids share a name and type only the first one is kept.
        /// </summary>
        public void addToTVTSInfoFile(ref List<TVTSInfoFile> tvtsIL, string name, int type, int id)
        {
            bool b = true;
            if (tvtsIL.Count > 0)
            {
                for (int i = 0; i < tvtsIL.Count; i++)
                {
                    if (tvtsIL[i].name == name && tvtsIL[i].type == type)
                    {
                        b = false;
                        break;
                    }
                }
            }
            if (b)
            {
                TVTSInfoFile ti = new TVTSInfoFile();
                ti.name = name;
                ti.type = type;
                ti.id = id;
                tvtsIL.Add(ti);
            }
        }

        /// <summary>
        /// Tests containment without regard to case by lower-casing both strings. An empty strFind
        /// matches anything, and a null strFind throws NullReferenceException.
        /// </summary>
        public bool stringContains(string strSearch, string strFind)
        {
            if (strFind.Length == 0)
            {
                return true;
            }
            string s1, s2;
            s1 = strSearch.ToLower();
            s2 = strFind.ToLower();
            if (s1.Contains(s2)) return true;
            return false;
        }

        /// <summary>
        /// Finds matches without regard to case, but lower-cases the whole result whenever a match
        /// exists, while replace is inserted exactly as given. ("Hello World", "WORLD", "There")
        /// returns "hello There". When there is no match, strSearch comes back unchanged, case
        /// included.
        /// </summary>
        public string stringReplace(string strSearch, string strFind, string replace)
        {
            // Effectue le remplacement de toutes les chaines "strFind" par "replace" dans "strSearch"
            // Retourne la chaine modifiée
            string strRes = strSearch;
            if (stringContains(strSearch, strFind))
            {
                string strF = strFind;
                strF = strF.ToLower();
                strRes = strRes.ToLower();
                strRes = strRes.Replace(strF, replace);
            }
            return strRes;
        }

        /// <summary>
        /// Mode 0 returns an absolute folder under BraraLinDir\groups, and any other mode returns
        /// the relative path. A level-0 group maps to the root itself: the groups folder in mode 0,
        /// or "" otherwise.
        /// </summary>
        public string getFullGroupName(int id, int mode)
        {
            try
            {
                string s;
                if (mode == 0) s = TVT.BraraLinDir + "\\groups"; else s = "";
                // A level-0 group is the root, so it adds no name of its own to the path.
                if (sgl[id].level == 0) return s;
                string name = sgl[id].name;
                name = getFullGroupName1(id, name);
                if (mode == 0)
                    return s + "\\" + name;
                else
                    return name;
            }
            catch (Exception ex)
            {
                // An id missing from sgl throws here; the error is logged and the method returns
                // "".
                if (ex.Message != null) AjouteDebugPart("getFullGroupName error:" + ex.Message.ToString());
            }
            return "";
        }


        /// <summary>
        /// Sets a group's duration to the sum of its item durations. A null group is ignored, and
        /// an empty or missing item list gives 0. updateSEIL also stamps each item's start time
        /// relative to the group start and drops items whose media item or group no longer exists.
        /// </summary>
        public void updateGroup(ScheduleGroups sg)
        {
            if (sg == null) return;
            List<SEItem> seil = sg.seil;
            if (seil == null || seil.Count == 0)
            {
                sg.duration = 0;
                return;
            }
            // on met à jour les heures d'affichage
            int duree = updateSEIL(ref seil, 0);
            sg.duration = duree;
        }

        /// <summary>
        /// Lays items end to end from startTime and returns their total duration, not counting
        /// startTime itself. Durations 10, 20 and 5 with startTime 100 give start times 100, 110
        /// and 130 and a return of 35. An item is removed from the list when it is null, when its
        /// id is missing from mil (types 0, 1, 3, 4) or from sgl (type 2), or when processing it
        /// throws.
        /// </summary>
        public int updateSEIL(ref List<SEItem> seil, int startTime)
        {
            int k = 0;
            int totalTime = 0;
		for (k = 0; k < seil.Count; k++) {
			try {
				SEItem si = seil[k];
				if (si != null)
				{
					// A typeSEI not listed here is kept, but it gets no start time and adds
					// nothing to the total.
					switch (si.typeSEI)
					{
						case 0: // un mediaitem
						case 1:
                        case 3: // un preset
                        case 4: // database query
                            if (mil.ContainsKey(si.MediaItemID))
                            {
                                si.startTime = totalTime + startTime;
                                totalTime += si.duration;
                            }
                            else
                            {
                                AjouteDebugPart("updateSE: MediaItem " + si.mname + " ID:" + si.MediaItemID.ToString() + " doesn't exist! Remove it");
                                // After RemoveAt the next item slides into index k, so k-- makes
                                // the loop visit that index again instead of skipping it.
                                seil.RemoveAt(k);
                                k--;
                            }
                            break;
						case 2: // un group
							if (sgl.ContainsKey(si.MediaItemID))
                            {
                                si.startTime = totalTime + startTime;
                                totalTime += si.duration;
                            }
                            else
                            {
                                AjouteDebugPart("updateSE: Group " + si.mname + " ID:" + si.MediaItemID.ToString() + " doesn't exist! Remove it");
                                seil.RemoveAt(k);
                                k--;
                            }
                            break;
					}
				}
				else
				{
					AjouteDebugPart("updateSE: sei[" + k.ToString() + "] null!");
					seil.RemoveAt(k);
					k--;
				}
			}
			catch (Exception ex) { AjouteDebugPart("updateSE:" + ex.Message); seil.RemoveAt(k); k--; }
		}
		return totalTime;
        }

         

		
		/// <summary>
		/// Passes the group and flags unchanged to updateModifsGroup.
		/// </summary>
		public void updateModifsGroupPart(ScheduleGroups sg, int flags)
        {
            updateModifsGroup(sg, flags);
        }

        /// <summary>
        /// Builds a BraraLinGroup from a schedule group: the raw condition string, the group
        /// counter as Id, and one entry for each item convertiElement turns into a non-null result.
        /// Null items and null conversions are skipped. Each kept entry is also recorded in tvtsIL
        /// under its converted name and type, with the source MediaItemID. A null or empty item
        /// list gives an empty Items array rather than null.
        /// </summary>
        public QuaviZo.sources.BraraLinGroup transformeScheduleGroupsEnBraraLinGroup(QuaviZo.sources.ScheduleGroups sg, ref List<TVTSInfoFile> tvtsIL, int flags)
        {
            QuaviZo.sources.BraraLinGroup tg = new QuaviZo.sources.BraraLinGroup();
            tg.cond = sg.condSEI;
            tg.Id = sg.compteur;
            List<QuaviZo.sources.ItemGroup> il = new List<QuaviZo.sources.ItemGroup>();
            if (sg._seil != null)
            {
                if (sg._seil.Count> 0)
                {
                    for (int k=0; k < sg._seil.Count; k++)
                    {
                        QuaviZo.sources.SEItem si = sg._seil[k];
                        if (si != null)
                        {
                            QuaviZo.sources.ItemGroup ws = convertiElement(si, flags, ref tvtsIL);
                            if (ws != null)
                            {
                                addToTVTSInfoFile(ref tvtsIL, ws.name, ws.type, si.MediaItemID);
                                il.Add(ws);
                            }
                        }
                    }
                }
            }
            tg.Items = il.ToArray();
            return tg;
        }

        /// <summary>
        /// Diffs the current items (_seil) against the earlier snapshot (_seilo), matching them by
        /// CompteurSEI. Counters found only in the snapshot go to SEItemAVirer, and items that are
        /// new or that compareSEItem reports as changed go to sei as copies. vm is created on first
        /// use, so the result is null when nothing changed. After an exception, such as from a null
        /// list, whatever was collected so far is returned. Old counters 1, 2, 3 and new 2, 3, 4
        /// with item 3 edited give SEItemAVirer [1] and sei [3, 4].
        /// </summary>
        public QuaviZo.sources.valiseAModif prepareModifsGroup(QuaviZo.sources.ScheduleGroups sg)
        {
            // on prépare une lliste de modifications.
            QuaviZo.sources.valiseAModif vm = null;
            try
            {
                int lg,lj,li;
                if (sg._seilo.Count > 0)
                {
                    // on determine les éléments à virer
                    for (lj = 0; lj < sg._seilo.Count; lj++)
                    {
                        for (li = 0; li < sg._seil.Count; li++)
                        {
                            if (sg._seil[li].CompteurSEI == sg._seilo[lj].CompteurSEI)
                            {
                                break;
                            }
                        }
                        // The inner loop finishes with li equal to the count only when no current
                        // item carries this counter.
                        if (li >= sg._seil.Count)
                        {
                            if (vm == null) vm = new QuaviZo.sources.valiseAModif();
                            vm.SEItemAVirer.Add(sg._seilo[lj].CompteurSEI);
                        }
                    }
                }

                for (li = 0; li < sg._seil.Count; li++)
                {
                    SEItem sei = sg._seil[li];
                    for (lj = 0; lj < sg._seilo.Count; lj++)
                    {
                        if (sei.CompteurSEI == sg._seilo[lj].CompteurSEI)
                        {
                            break;
                        }
                    }

                    // This is the same end-of-loop test: lj below the count means the item existed
                    // in the snapshot.
                    if (lj < sg._seilo.Count)
                    // le SEItem existait avant.
                    {
                        SEItem sei1 = sg._seilo[lj];
                        if (compareSEItem(sei, sei1) == true)
                        {
                            QuaviZo.sources.SEItem seito = new QuaviZo.sources.SEItem();
                            // The queued entry is the object returned by the serialize and
                            // deserialize round trip, not sei itself. The SEItem created on the
                            // line above is passed to the deserializer, and the cast result
                            // replaces it.
                            string js = this.TVT.SerializeObject(sei);
                            seito = (QuaviZo.sources.SEItem)this.TVT.DeserializeObjectString(js, seito);
                            if (vm == null) vm = new QuaviZo.sources.valiseAModif();
                            vm.sei.Add(seito);
                        }
                    }
                    else
                    {
                        // An item with no SEID yet gets the negated group counter, so group
                        // counter 42 gives −42. This is written onto the live item before it is
                        // copied, so the copy carries it too.
                        if (sei.SEID == 0)
                        {
                            sei.SEID = -sg.compteur;
                        }
                        QuaviZo.sources.SEItem seito = new QuaviZo.sources.SEItem();
                        string js = this.TVT.SerializeObject(sei);
                        seito = (QuaviZo.sources.SEItem)this.TVT.DeserializeObjectString(js, seito);
                        if (vm == null) vm = new QuaviZo.sources.valiseAModif();
                        vm.sei.Add(seito);
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                AjouteDebugPart("prepareModifsGroup error:" + msg);
            }
            return vm;
        }

        /// <summary>
        /// Returns true when the item counts as modified. A mismatched CompteurSEI or SEID is
        /// logged and reported as unchanged. Otherwise a difference in MediaItemID, typeSEI, order
        /// or _duration, or in _condSEI or _paramSEI, means modified. null and "" count as equal,
        /// so null against "" is no change while "a" against "" is. No other fields are compared.
        /// </summary>
        public bool compareSEItem(SEItem sei, SEItem seio)
        {
            if (sei.CompteurSEI != seio.CompteurSEI)
            {
                AjouteDebugPart("Aie pas normal dans compareSEItem:" + sei.CompteurSEI.ToString() + ":" + seio.CompteurSEI.ToString());
                return false;
            }

            if (sei.SEID != seio.SEID)
            {
                AjouteDebugPart("Aie pas normal dans compareSEItem SEID:" + sei.SEID.ToString() + ":" + seio.SEID.ToString() + " pour CompteurSEI=" + sei.CompteurSEI.ToString());
                return false;
            }

            if (sei.MediaItemID != seio.MediaItemID) return true;
            if (sei.typeSEI != seio.typeSEI) return true;
            if (sei.order != seio.order) return true;
            if (sei._duration != seio._duration) return true;
            if (sei._condSEI != seio._condSEI)
            {
                if ((sei._condSEI == null || sei._condSEI =="") && (seio._condSEI == null || seio._condSEI =="")) { } // null et "" sont identiques pour nous
                else return true;
            }
            if (sei._paramSEI != seio._paramSEI)
            {
                if ((sei._paramSEI == null || sei._paramSEI =="") && (seio._paramSEI == null || seio._paramSEI =="")) { } // null et "" sont identiques pour nous
                else return true;
            }
            return false;
        }
        
            /// <summary>
            /// Builds a schedule file path: the schedule level's folder path, if any, followed by a
            /// file name chosen by masterMode. Mode 1 uses a fixed schedule.xml, mode 2 a name from
            /// retourneDateDailySchedule, and any other mode the date as dd-MM-yy. For 5 March 2024
            /// at level path News\Morning that gives News\Morning\05-03-24.xml.
            /// </summary>
            public string getScheduleName(DateTime dt, int scheduleLevel,int masterMode)
        {
            string str = getFullScheduleLevelName(scheduleLevel, "A23");
            string ss="";
            switch (masterMode)
            {
                case 1:
                    ss = "schedule.xml";
                    break;
                case 2:
                    ss = retourneDateDailySchedule(dt) + ".xml";
                    break;
                default:
                    int i = dt.Year;
                    // A year before 2000 goes negative and formats with a minus sign. 1999 gives
                    // "-01" and the name 05-03--01.xml, which the "--" check below logs.
                    i -= 2000;
                    ss = dt.Day.ToString("D2") + "-" + dt.Month.ToString("D2") + "-" + i.ToString("D2") + ".xml";
                    if (ss.Contains("--"))
                    {
                        AjouteDebugPart("!!!! ERROR getScheduleName s=" + str + " dt="+ dt.ToLongDateString()+" scheduleLevel="+scheduleLevel.ToString());
                    }
                    break;
            }

            // The root level has an empty path, so its files get no folder prefix.
            if (str != "") ss = str + "\\" + ss;
            return ss;
        }

        /// <summary>
        /// Returns the time the scheduling day ends, on 1 January 1900 when it ends the same day
        /// and on 2 January 1900 when it runs past midnight. The (int) cast drops any fractional
        /// part of nbHours.
        /// </summary>
        public DateTime heureFinJournee()
        {
            DateTime dt;
            int j = ScheduleSettings.startHour + (int)ScheduleSettings.nbHours;
            // Every branch under j >= 24 gives hour j − 24 on 2 January. startHour 6 with 24 hours
            // gives 30, so 06:00 the next day, and startHour 0 with 24 hours gives midnight the
            // next day. Below 24, startHour 6 with 12 hours gives 18:00 on 1 January. A sum of 48
            // or more asks for an hour above 23, and the DateTime constructor throws
            // ArgumentOutOfRangeException.
            if (j >= 24)
            {
                if (j - 24 == ScheduleSettings.startHour)
                {
                    if (j - 24 == 0)
                        dt = new DateTime(1900, 1, 2, 0, 0, 0);
                    else
                        dt = new DateTime(1900, 1, 2, j - 24, 0, 0);
                }
                else
                    dt = new DateTime(1900, 1, 2, j - 24, 0, 0);
            }
            else
                dt = new DateTime(1900, 1, 1, j, 0, 0);
            return dt;
        }


        /// <summary>
        /// Returns the first key in sll whose level is 0, the root of the level tree, or 0 when
        /// there is none. With several such keys, the enumeration order of sll decides which one is
        /// returned.
        /// </summary>
        public int getMasterScheduleLevel()
        {
            foreach (int k in sll.Keys)
            {
                if (sll[k].level == 0) return k;
            }
            return 0;
        }

        /// <summary>
        /// Returns "" for the root (level 0), which has no folder, and otherwise the backslash path
        /// of level names below the root. An unknown id is logged and gives "".
        /// </summary>
        public string getFullScheduleLevelName(int id, string dou="")
        {

            try
            {
                string str="";
                if (sll[id].level == 0) return str;
                string name = sll[id].name;
                return getFullScheduleLevelName1(id, name);
            }
            catch (Exception ex)
            {
                if (ex.Message != null) AjouteDebugPart("getFullScheduleLevelName error:" + ex.Message.ToString());
            }
            return "";
        }
        /// <summary>
        /// The level field holds the parent's key. Each call prepends the parent's name and climbs
        /// one step, stopping at a parent whose own level is 0, so the root's name is never
        /// included. With sll[5] = {Morning, 3}, sll[3] = {News, 1} and sll[1] = {root, 0}, id 5
        /// gives News\Morning.
        /// </summary>
        public string getFullScheduleLevelName1(int id, string name)
        {
            try
            {
                int i = sll[id].level;
                if (sll[i].level == 0) return name;
                name = sll[i].name + "\\" + name;
                return getFullScheduleLevelName1(i, name);
            }
            catch (Exception ex)
            {
                if (ex.Message != null) AjouteDebugPart("getFullScheduleLevelName1 error:" + ex.Message.ToString());
            }
            return "";
        }

        /// <summary>
        /// Stamps scheduleLevel on each non-null element of each non-null schedule and on each
        /// non-null item inside them. metArgument is called on each item after its level is set.
        /// Null schedules, elements and items are skipped.
        /// </summary>
        public void metArgumentsDansSEItem(List<Schedule> sl, int scheduleLevel)
        {
            if (sl == null || sl.Count == 0) return;
            for (int i = 0; i < sl.Count; i++)
            {
                Schedule s = sl[i];
                if (s != null)
                {
                    if (s.sel != null && s.sel.Count > 0)
                    {
                        for (int j = 0; j < s.sel.Count; j++)
                        {
                            SElement se = s.sel[j];
                            if (se != null)
                            {
                                // Elements get the level even when they have no items.
                                se.scheduleLevel = scheduleLevel;
                            }
                            if (se != null && se.seil != null && se.seil.Count > 0)
                            {
                                for (int m = 0; m < se.seil.Count; m++)
                                {
                                    SEItem si = se.seil[m];
                                    if (si != null)
                                    {
                                        si.scheduleLevel=scheduleLevel;
                                		si.metArgument();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
	}
}
