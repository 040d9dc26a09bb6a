/*
 * Turns feed date strings into UTC DateTime values, or into null when a string cannot be read. The
 * text is first normalised: runs of whitespace become one space, a named zone at the end is
 * replaced by its numeric offset, and a four-digit offset gets a colon. The result is tried
 * against the RFC 822 style formats, then against a general parse.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations.RSS
{
    /// <summary>
    /// Reads the dates found in feeds (RFC 822 with numeric or named zones, ISO 8601) as UTC.
    /// </summary>
    public static class RssDateParser
    {
        /// <summary>
        /// Only these named zones are translated. Any other trailing word stays in the text and
        /// leaves the result to the general parse.
        /// </summary>
        private static readonly Dictionary<string, string> Zones = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["GMT"] = "+0000", ["UT"] = "+0000", ["UTC"] = "+0000", ["Z"] = "+0000",
            ["EST"] = "-0500", ["EDT"] = "-0400", ["CST"] = "-0600", ["CDT"] = "-0500",
            ["MST"] = "-0700", ["MDT"] = "-0600", ["PST"] = "-0800", ["PDT"] = "-0700",
            ["CET"] = "+0100", ["CEST"] = "+0200"
        };

        private static readonly string[] Rfc822Formats =
        {
            "ddd, d MMM yyyy HH:mm:ss zzz", "d MMM yyyy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm zzz", "d MMM yyyy HH:mm zzz",
            "ddd, d MMM yy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm:ss", "d MMM yyyy HH:mm:ss"
        };

        public static DateTime? ParseDate(string? dateStr)
        {
            if (string.IsNullOrWhiteSpace(dateStr))
                return null;
            // Runs of whitespace collapse to one space because the formats expect exactly one
            // space between their parts.
            string text = Regex.Replace(dateStr.Trim(), @"\s+", " ");

            // Named zone at the end becomes a numeric offset, and "+0100" becomes "+01:00" for zzz.
            var zone = Regex.Match(text, @" ([A-Za-z]{1,4})$");
            if (zone.Success && Zones.TryGetValue(zone.Groups[1].Value, out var offset))
                text = text.Substring(0, zone.Index) + " " + offset;
            // For example, "Tue, 10 Jun 2003 04:00:00 GMT" becomes "... +0000" and then "...
            // +00:00". A date ending "12:00:00 +0100" becomes "+01:00" and yields 11:00 UTC.
            text = Regex.Replace(text, @" ([+-]\d{2})(\d{2})$", " $1:$2");

            // AssumeUniversal reads a date without any offset, such as the two zone-less formats,
            // as UTC.
            if (DateTimeOffset.TryParseExact(text, Rfc822Formats, CultureInfo.InvariantCulture,
                    DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeUniversal, out var rfc))
                return rfc.UtcDateTime;
            if (DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var any))
                return any.UtcDateTime;
            return null;
        }
    }
}
