/*
 * Holds the font list records exchanged as XML and the TrueType header layouts read as raw bytes.
 * The entry classes sort case-insensitively by name or title, and the two head classes pass their
 * loading and saving to xmlSerial.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace QuaviZo.sources
{
    /// <summary>One font family found in the fonts directory: its file for each style ("" when none).</summary>
    public class myFontEntry : IComparable<myFontEntry>
    {
        public string name = "";
        public string filename = "";
        public string boldFilename = "";
        public string italicFilename = "";
        public string boldItalicFilename = "";

        public int CompareTo(myFontEntry other)
        {
            // other?.name lets a null entry be compared; string.Compare ranks null below any
            // string, so against a null other this returns a positive value.
            return string.Compare(name, other?.name, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>One font of the web access font list (misc\webaccessFontFiles\fontface.xml and .json).</summary>
    public class Font : IComparable<Font>
    {
        public int id;
        public string title = "";
        public string regular = "";
        public string bold = "";
        public string italic = "";
        public string bolditalic = "";
        /// <summary>
        /// A new Font is shown in the dropdown unless this is cleared.
        /// </summary>
        public bool isShownInDropdown = true;

        public int CompareTo(Font other)
        {
            return string.Compare(title, other?.title, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>The web access font list.</summary>
    public class headFonts1
    {
        public List<Font> fonts = new List<Font>();

        /// <summary>
        /// Returns a new object read from the file; the instance it is called on stays unchanged.
        /// </summary>
        public headFonts1 load(string filename) { return xmlSerial.load<headFonts1>(filename); }
        public headFonts1 loadFromString(string xml) { return xmlSerial.loadFromString<headFonts1>(xml); }
        public void save(string filename) { xmlSerial.save(this, filename); }
        public string saveToString() { return xmlSerial.saveToString(this); }
    }

    /// <summary>One font of the server's font list (prive\fontface.xml).</summary>
    public class fonts
    {
        public string title = "";
        public string regular = "";
        public string bold = "";
        public string italic = "";
        public string bolditalic = "";
    }

    /// <summary>The server's font list (prive\fontface.xml).</summary>
    public class headFonts
    {
        public List<fonts> fields = new List<fonts>();

        public headFonts loadFromString(string xml) { return xmlSerial.loadFromString<headFonts>(xml); }
    }

    // The TrueType tables read by App.findFontName (big-endian in the file).
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TT_OFFSET_TABLE
    {
        /// <summary>
        /// Pack = 1 leaves no padding, so the six ushorts take 12 bytes matching the file's layout,
        /// though each value must be byte-swapped on a little-endian machine.
        /// </summary>
        public ushort uMajorVersion;
        public ushort uMinorVersion;
        public ushort uNumOfTables;
        public ushort uSearchRange;
        public ushort uEntrySelector;
        public ushort uRangeShift;
    }

    /// <summary>
    /// CharSet.Ansi marshals each char tag field as one byte, so the four tag letters plus three
    /// uints make a 16-byte directory entry.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct TT_TABLE_DIRECTORY
    {
        public char szTag1;
        public char szTag2;
        public char szTag3;
        public char szTag4;
        public uint uCheckSum;
        public uint uOffset;
        public uint uLength;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TT_NAME_TABLE_HEADER
    {
        /// <summary>
        /// Six bytes with Pack = 1, read before the uNRCount name records that follow it.
        /// </summary>
        public ushort uFSelector;
        public ushort uNRCount;
        public ushort uStorageOffset;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TT_NAME_RECORD
    {
        /// <summary>
        /// Twelve bytes per record; in the TrueType name table uStringOffset counts from the
        /// storage offset given in the header.
        /// </summary>
        public ushort uPlatformID;
        public ushort uEncodingID;
        public ushort uLanguageID;
        public ushort uNameID;
        public ushort uStringLength;
        public ushort uStringOffset;
    }
}
