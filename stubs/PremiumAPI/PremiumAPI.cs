// Stand-in for the WorldWeatherOnline premium API client (PremiumAPI, premium.localweather,
// premium.timezone): the weather.ashx and tz.ashx queries sent over HTTP, their JSON answers read by
// Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using Newtonsoft.Json;

namespace premium.localweather
{
    public class LocalWeatherInput
    {
        public string query { get; set; }
        public string format { get; set; }
        public string num_of_days { get; set; }
        public string includelocation { get; set; }
    }

    public class ValueText { public string value { get; set; } }

    public class CurrentCondition
    {
        public string observation_time { get; set; }
        public string temp_C { get; set; }
        public string weatherCode { get; set; }
        public List<ValueText> weatherIconUrl { get; set; }
        public List<ValueText> weatherDesc { get; set; }
        public string windspeedKmph { get; set; }
        public string humidity { get; set; }
    }

    public class Hourly
    {
        public string time { get; set; }
        public string tempC { get; set; }
        public string weatherCode { get; set; }
        public List<ValueText> weatherIconUrl { get; set; }
        public List<ValueText> weatherDesc { get; set; }
    }

    public class Weather
    {
        public string date { get; set; }
        public string maxtempC { get; set; }
        public string mintempC { get; set; }
        public List<Hourly> hourly { get; set; }
    }

    public class NearestArea
    {
        public List<ValueText> areaName { get; set; }
        public List<ValueText> country { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
    }

    public class Data
    {
        public List<CurrentCondition> current_condition { get; set; }
        public List<Weather> weather { get; set; }
        public List<NearestArea> nearest_area { get; set; }
    }

    public class LocalWeather
    {
        public Data data { get; set; }
    }
}

namespace premium.timezone
{
    public class TimeZoneInput
    {
        public string query { get; set; }
        public string format { get; set; } = "JSON";
    }

    public class TimeZoneEntry
    {
        public string localtime { get; set; }
        public string utcOffset { get; set; }
    }

    public class Data { public List<TimeZoneEntry> time_zone { get; set; } }

    public class TimeZone { public Data data { get; set; } }
}

/// <summary>Sends the queries to the service at the given address.</summary>
public class PremiumAPI
{
    private static readonly HttpClient http = new HttpClient();

    private static string Get(string url) { return http.GetStringAsync(url).GetAwaiter().GetResult(); }

    private static string Q(string s) { return Uri.EscapeDataString(s ?? ""); }

    public premium.localweather.LocalWeather GetLocalWeather(string url, string key, premium.localweather.LocalWeatherInput input)
    {
        string query = url + "weather.ashx?q=" + Q(input.query) + "&format=json&num_of_days=" + Q(input.num_of_days)
            + "&includelocation=" + Q(input.includelocation) + "&key=" + Q(key);
        return JsonConvert.DeserializeObject<premium.localweather.LocalWeather>(Get(query));
    }

    /// <summary>The whole hours of the place's offset from UTC.</summary>
    public int GetTimeZone(string url, string key, premium.timezone.TimeZoneInput input)
    {
        string query = url + "tz.ashx?q=" + Q(input.query) + "&format=json&key=" + Q(key);
        var tz = JsonConvert.DeserializeObject<premium.timezone.TimeZone>(Get(query));
        string offset = tz?.data?.time_zone?.Count > 0 ? tz.data.time_zone[0].utcOffset : "0";
        return (int)Math.Truncate(double.Parse(offset, CultureInfo.InvariantCulture));
    }
}
