/*
 * Turns one weather answer per call into a Town appended to towns, so the list only grows here and
 * is never cleared. The area, the current condition and each forecast day are read only when the
 * answer holds them, and missing strings become empty ones. Each description comes from
 * description, which prefers the program's own text for the weather code
 * (TELREVEXMeteoStrings.getString) and falls back to the service's first description.
 * TELREVEXMeteoStrings.load returns the instance it reads and leaves the one it is called on
 * unchanged.
 */
using System;
using System.Collections.Generic;
using premium.localweather;

namespace QuaviZo.sources
{
    /// <summary>
    /// Turns a weather service answer into towns (App.chercheTown): the town, its time offset, its
    /// current weather and its forecast days, the descriptions taken from the weather texts
    /// (meteoStrings.xml) when they hold the weather code.
    /// </summary>
    public class TELREVEXMeteoClass
    {
        /// <summary>
        /// Filled one entry per call that had data, in call order; a town asked for twice appears
        /// twice.
        /// </summary>
        public List<Town> towns = new List<Town>();

        public void getLocalWheather(string name, LocalWeather lw, int timeOffset, TELREVEXMeteoStrings strings)
        {
            // A null answer, or one without data, adds no town, so towns does not grow by one on
            // every call.
            if (lw?.data == null) return;
            Town t = new Town { name = name, timeOffset = timeOffset };
            if (lw.data.nearest_area != null && lw.data.nearest_area.Count > 0)
            {
                NearestArea a = lw.data.nearest_area[0];
                // The service's area name replaces the name passed in; with no area in the answer,
                // the passed name stays.
                if (a.areaName != null && a.areaName.Count > 0) t.name = a.areaName[0].value;
                if (a.country != null && a.country.Count > 0) t.country = a.country[0].value;
                t.latitude = a.latitude ?? "";
                t.longitude = a.longitude ?? "";
            }
            if (lw.data.current_condition != null && lw.data.current_condition.Count > 0)
            {
                CurrentCondition c = lw.data.current_condition[0];
                t.temperature = c.temp_C ?? "";
                t.weatherCode = c.weatherCode ?? "";
                t.description = description(strings, c.weatherCode, c.weatherDesc);
            }
            if (lw.data.weather != null)
                foreach (Weather w in lw.data.weather)
                {
                    TownDay d = new TownDay { date = w.date ?? "", maxtempC = w.maxtempC ?? "", mintempC = w.mintempC ?? "" };
                    if (w.hourly != null && w.hourly.Count > 0)
                    {
                        // The middle hourly entry stands for the day: 8 entries give index 4, and
                        // a single entry gives index 0.
                        Hourly h = w.hourly[w.hourly.Count / 2];
                        d.weatherCode = h.weatherCode ?? "";
                        d.description = description(strings, h.weatherCode, h.weatherDesc);
                    }
                    t.days.Add(d);
                }
            towns.Add(t);
        }

        private static string description(TELREVEXMeteoStrings strings, string code, List<ValueText> desc)
        {
            // Null strings, or no text for the code, fall through to the service's own
            // description.
            string s = strings?.getString(code);
            if (!string.IsNullOrEmpty(s)) return s;
            return desc != null && desc.Count > 0 ? desc[0].value : "";
        }
    }

    /// <summary>The texts of the weather codes in the program's language (meteoStrings.xml).</summary>
    public class TELREVEXMeteoStrings
    {
        public List<TELREVEXMeteoString> strings = new List<TELREVEXMeteoString>();

        public TELREVEXMeteoStrings load(string filename) { return xmlSerial.load<TELREVEXMeteoStrings>(filename); }

        public string getString(string code)
        {
            foreach (TELREVEXMeteoString s in strings)
                if (s.code == code) return s.text;
            return null;
        }
    }

    public class TELREVEXMeteoString
    {
        public string code = "";
        public string text = "";
    }

    /// <summary>A town's weather: where it is, its time offset, the current weather and the forecast days.</summary>
    public class Town
    {
        public string name = "";
        public string country = "";
        public string latitude = "";
        public string longitude = "";
        public int timeOffset = 0;
        public string temperature = "";
        public string weatherCode = "";
        public string description = "";
        public List<TownDay> days = new List<TownDay>();
    }

    public class TownDay
    {
        public string date = "";
        public string maxtempC = "";
        public string mintempC = "";
        public string weatherCode = "";
        public string description = "";
    }
}
