/*
 * Reads one room's calendar for a time window from Microsoft Graph's calendarView and appends each
 * returned event, converted to a TELREVEXRoomEvent, to the room's tvtr list. An app-only token is
 * obtained from the building element's tenant, client id and decrypted secret before any request
 * is made. Room flags then rename events or drop them based on the subject. Pending addEv and
 * addEv1 requests are only logged, and a failing status code adds nothing. Results reach the
 * caller only through r.tvtr, since the method returns an empty string whenever it completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QuaviZo.booking
{
    internal partial class bookingSystem
    {
        public async Task<string> getAppointmentsForRoomForMicrosoftGraph2(sources.Room r, sources.Batiment bat, sources.TELREVEXBookingElt Be, List<sources.GeneralParams> gpl, DateTime _StartDate, DateTime _EndDate, bool modeStats)
        {
            // ParseExact uses this culture, but the pattern quotes its slashes, so the culture's
            // own date separator does not change how the text is matched.
            System.Globalization.CultureInfo fmt = new System.Globalization.CultureInfo("fr-FR");

            string mail = r.calendarName;
            // Replace removes every "mail:" in the name, not only the leading one, so "mail:room1"
            // becomes "room1".
            if (mail.StartsWith("mail:")) mail = mail.Replace("mail:", "");

            string tenant = Be.office365TenantId;
            string clientId = Be.user;
            // The element's user field holds the client id and its password field holds the
            // encrypted client secret, which is decrypted here just before the token request.
            string clientSecret = myTELREVEXHelper.Decrypt(Be.password);
            // The ".default" scope requests the application permissions already granted to this
            // client, as the client-credentials flow requires.
            string scope = "https://graph.microsoft.com/.default";

            // The token is fetched before the try blocks, so any failure here propagates to the
            // caller and r.tvtr is left unchanged.
            var token = await GetAccessToken(tenant, clientId, clientSecret, scope);

            // limit number of results returned to startTime -> endTime
            string formattedStartDateTime = _StartDate.ToString("yyyy-MM-ddTHH:mm:ss");
            // Both bounds are written without a zone designator, and the DateTime Kind is ignored.
            string formattedEndDateTime = _EndDate.ToString("yyyy-MM-ddTHH:mm:ss");

            try
            {
                if (r.addEv != null)
                {
                    AjouteDebug("room:" + r.name + " must add a Last Minute Booking event (1)");

                    int min = r.addEv.duree;
                    DateTime dts = DateTime.Now;
                    DateTime dte = new DateTime(dts.Year, dts.Month, dts.Day, dts.Hour, dts.Minute, 0);
                    DateTime dtf = dte.AddMinutes(min);
                }
            }
            catch (Exception ex)
            {
                // Clearing addEv on an error means a later call finds it null and does not hit the
                // same failure again.
                AjouteDebug("addEv error:" + ex.Message);
                r.addEv = null;
            }

            try
            {
                if (r.addEv1 != null)
                {
                    AjouteDebug("room:" + r.name + " must add " + r.addEv1.duree + " minutes for appointment ID=" + r.addEv1.ID);


                    // addEv1 is cleared right after it is logged, so each request is reported
                    // once.
                    r.addEv1 = null;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("addEv1 error:" + ex.Message);
                r.addEv1 = null;
            }

            if (gpl != null && gpl.Count > 0)
            {
                for (int ig1 = 0; ig1 < gpl.Count; ig1++)
                {
                    QuaviZo.sources.GeneralParams gp = gpl[ig1];
                }
            }



            AjouteDebug("getAppointmentsForRoomForMicrosoftGraph2 room:" + mail + " from " + formattedStartDateTime + " to " + formattedEndDateTime);

            using (var client = new System.Net.Http.HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                // $top is taken from p.maxEvents, and only this one response's value array is
                // read.
                string requestUrl = $"https://graph.microsoft.com/v1.0/users/{mail}/calendar/calendarView?startDateTime={formattedStartDateTime}&endDateTime={formattedEndDateTime}&$top=" + p.maxEvents;
                AjouteDebug("URL Finale : " + requestUrl);

                var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, requestUrl);
                var response = await client.SendAsync(request);

                AjouteDebug($"réponse demande de test : {response}");

                // A non-success status is neither thrown nor logged beyond the response dump
                // above, so the method just returns with no events added.
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();

                    // Untyped deserialization yields a JObject, so value is a JArray and Count and
                    // foreach work on it dynamically.
                    dynamic eventsData = Newtonsoft.Json.JsonConvert.DeserializeObject(jsonResponse);
                    dynamic events = eventsData.value;

                    if (events == null || events.Count == 0)
                    {
                        AjouteDebug("No appointments found.");
                    }
                    else
                    {
                        AjouteDebug("Count: " + events.Count);

                        foreach (var calendarEvent in events)
                        {
                            QuaviZo.sources.TELREVEXRoomEvent e = new sources.TELREVEXRoomEvent();
                            e.room_name = r.name;
                            e.signage_name = r.signageName;
                            // When the signage name is empty, the room name is used in its place.
                            if (e.signage_name == "") e.signage_name = e.room_name;
                            e.idEvent = (string)calendarEvent.id;
                            e.id = r.id;
                            e.name = (string)calendarEvent.subject ?? "";

                            TimeZoneInfo zone = null;
                            TimeZoneInfo localZone = null;

                            // Conversion is done only when the building has a zone id, and
                            // FindSystemTimeZoneById throws for an unknown id, which nothing in
                            // this method catches.
                            if (Be.btimezoneStd != "")
                            {
                                zone = TimeZoneInfo.FindSystemTimeZoneById(Be.btimezoneStd);
                                localZone = TimeZoneInfo.Utc;
                            }

                            string jsonDate = (string)calendarEvent.start.dateTime ?? "01/01/2000 00:00:00";

                            AjouteDebug("start: " + jsonDate);

                            // The text must be month first, then day, a four-digit year and
                            // 24-hour time, and the fallback literal matches that pattern, so a
                            // missing start still parses.
                            DateTime parsedDateTime = DateTime.ParseExact(jsonDate, "MM'/'dd'/'yyyy HH:mm:ss", fmt);

                            if (zone != null && localZone != null)
                            {
                                // The parsed time is read as UTC, as the service returns it, then
                                // moved to the building zone; for example, 08:00 UTC becomes 09:00
                                // in a UTC+1 building.
                                DateTime dt = TimeZoneInfo.ConvertTimeToUtc(parsedDateTime, localZone);
                                parsedDateTime = TimeZoneInfo.ConvertTimeFromUtc(dt, zone);
                            }

                            // Each bound is kept both as formatted text and as a DateTime, after
                            // the zone conversion.
                            e.start_time = parsedDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                            e.startTime = parsedDateTime;

                            string jsonDate2 = (string)calendarEvent.end.dateTime ?? "01/01/2000 00:00:00";
                            // The end time goes through the same parse and zone conversion as the
                            // start.
                            parsedDateTime = DateTime.ParseExact(jsonDate2, "MM'/'dd'/'yyyy HH:mm:ss", fmt);

                            if (zone != null && localZone != null)
                            {
                                DateTime dt = TimeZoneInfo.ConvertTimeToUtc(parsedDateTime, localZone);
                                parsedDateTime = TimeZoneInfo.ConvertTimeFromUtc(dt, zone);
                            }

                            e.end_time = parsedDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                            e.endTime = parsedDateTime;

                            e.author = (string)calendarEvent.organizer?.emailAddress?.name ?? "";
                            e.authorMail = e.author;

                            e.description = (string)calendarEvent.body?.content ?? "";
                            e.participants = "";
                            if (calendarEvent.attendees != null)
                            {
                                // Attendees are joined by display name with bare commas, so two
                                // attendees give "Anna,Ben".
                                e.participants = string.Join(",", ((IEnumerable<dynamic>)calendarEvent.attendees).Select(a => (string)a.emailAddress.name));
                            }

                            bool doit = true;
                            // With parfs set, only subjects with a 0001 or 001 prefix are kept,
                            // and the prefix is stripped. Replace removes every occurrence, so
                            // "0001Sales" becomes "Sales", and "0001001X" loses "0001" and then
                            // "001", leaving "X".
                            if (r.parfs == true)
                            {
                                doit = false;
                                if (e.name.StartsWith("0001"))
                                {
                                    e.name = e.name.Replace("0001", "");
                                    doit = true;
                                }
                                if (e.name.StartsWith("001"))
                                {
                                    e.name = e.name.Replace("001", "");
                                    doit = true;
                                }
                            }

                            // parfsNot drops subjects that still carry either prefix. Because it
                            // runs after parfs stripping, with both flags set it rejects only
                            // names that kept a prefix after the replacements.
                            if (r.parfsNot == true)
                            {
                                if (e.name.StartsWith("0001"))
                                {
                                    doit = false;
                                }

                                if (e.name.StartsWith("001"))
                                {
                                    doit = false;
                                }
                            }

                            // parfsMonCul removes a leading integer token. "12 Board" becomes
                            // "Board", "Team sync" is unchanged because the parse fails, and "0
                            // Board" is unchanged because a parsed zero looks the same as a failed
                            // parse.
                            if (r.parfsMonCul == true)
                            {
                                string tmp = e.name;
                                int idx = tmp.IndexOf(' ');
                                if (idx != -1)
                                {
                                    string tmp2 = tmp.Substring(0, idx);
                                    tmp = tmp.Substring(idx + 1);
                                    idx = 0;
                                    try
                                    {
                                        idx = int.Parse(tmp2);
                                    }
                                    catch
                                    {
                                    }

                                    if (idx != 0)
                                    {
                                        e.name = tmp;
                                    }
                                }

                            }

                            bool doitG = false;

                            if (r.id == 152 && r.name.ToLower().StartsWith("auditorium"))
                            {
                                doitG = true;
                            }

                            if (r.id == 153 && r.name.ToLower().StartsWith("auditorium"))
                            {
                                doitG = true;
                            }


                            if (r.id == 154 && r.name.ToLower().StartsWith("auditorium"))
                            {
                                doitG = true;
                            }

                            if (r.id == 166 && r.name.ToLower().StartsWith("auditorium"))
                            {
                                doitG = true;
                            }

                            if (r.id == 521 && r.name.ToLower().StartsWith("auditorium"))
                            {
                                doitG = true;
                            }


                            if (doitG == true)
                            {
                            }

                            if (doit == true)
                            {
                                // Events are only appended here, so anything already in r.tvtr
                                // stays ahead of this call's events.
                                r.tvtr.Add(e);
                            }

                            zone = null;
                            localZone = null;
                        }//foreach event
                    }//else of if (events == null || events.Count == 0)
                }//if (response.IsSuccessStatusCode)
            }//using client

            // The empty string carries no status, and callers read the results from r.tvtr.
            return "";
        }
    }
}
