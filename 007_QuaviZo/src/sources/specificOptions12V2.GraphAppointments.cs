/*
 * Queries one Microsoft Graph user's calendar view over a window that starts at today's local
 * midnight and spans nbreJours days, and turns the result into a readable text report. The method
 * sends the bearer token, reads the first page, then follows @odata.nextLink until no page is
 * left, merging every page into one array. Each event is mapped onto a TELREVEXRoomEvent tagged
 * with the room's name and id, and one summary line per event is added to the report. Failures of
 * the request and of reading its pages become error lines in the returned string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour specificOptions12V2.xaml
    /// </summary>
    public partial class specificOptions12V2 : Window
    {

        /// <summary>
        /// Returns a CRLF-separated log whose first line names the date range; calendarId is
        /// inserted as is into the users/{id} path segment.
        /// </summary>
        private async Task<string> GetAppointments_Microsoft_Graph(string accessToken, string calendarId, Room r, int nbreJours)
        {


            bool doit_recuperer_evennements_office365 = true;

            // Every branch below appends to this string; it is the method's only output.
            string result_get_evennements_Microsoft_Graph = "";

            if (doit_recuperer_evennements_office365)
            {

                

                DateTime dt = DateTime.Now;


                // Calculate start and end datetime for the next nbreJours days with time set to 00:00:00
                DateTime startDateTime = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                // Example: called at 15:40 with nbreJours = 3, the window runs from today 00:00 to
                // 00:00 three days later, so today is covered in full; with 0 the start and end
                // coincide.
                DateTime endDateTime = startDateTime.AddDays(nbreJours);

                // Format start and end datetime to ISO 8601 format
                string formattedStartDateTime = startDateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss'Z'");
                // The local bounds are converted to UTC and marked with 'Z' in the query string.
                string formattedEndDateTime = endDateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss'Z'");

                // The header shows local dates, not the UTC bounds sent to Graph, so at UTC+2 the
                // query starts at 22:00 on the previous UTC day while the header still shows
                // today.
                result_get_evennements_Microsoft_Graph += "Get appointments from " + startDateTime.ToLongDateString() + " to " + endDateTime.ToLongDateString();
                result_get_evennements_Microsoft_Graph += "\r\n";

                using (var httpClient = new HttpClient())
                {

                    // Set on the client so the nextLink follow-up requests carry the same token.
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                
                    // Build the URL with filtering and sorting parameters
                    string requestUrl = $"https://graph.microsoft.com/v1.0/users/{calendarId}/calendar/calendarView?startDateTime={formattedStartDateTime}&endDateTime={formattedEndDateTime}&$top=50";

                    AjouteDebug("final URL : " + requestUrl);

                    var request = new HttpRequestMessage(HttpMethod.Get, requestUrl);

                    try
                    {
                        // Network exceptions thrown here are caught below and reported as an
                        // "Error:" line.
                        var response = await httpClient.SendAsync(request);

                        AjouteDebug("answer from Microsoft: " + response.ToString());

                        if (response.IsSuccessStatusCode)
                        {

                            var jsonResponse = await response.Content.ReadAsStringAsync();

                            
                            // Use Newtonsoft.Json to deserialize the response
                            dynamic eventsData = JsonConvert.DeserializeObject(jsonResponse);
                            // Access the appointment data from the deserialized object
                            var events = eventsData.value;
                            // Follow the paging links so every page of events is gathered
                            string nextLink = (string)eventsData["@odata.nextLink"];
                            // If the first response has no value array, paging is skipped and the
                            // empty branch below reports no appointments.
                            while (events != null && nextLink != null)
                            {
                                var nextResponse = await httpClient.GetAsync(nextLink);
                                // A failed follow-up page throws here, so the catch writes only
                                // the error, and events already gathered are never listed.
                                nextResponse.EnsureSuccessStatusCode();
                                dynamic nextData = JsonConvert.DeserializeObject(await nextResponse.Content.ReadAsStringAsync());
                                // Appends into the first page's array, so later code sees one
                                // merged collection.
                                foreach (var e in nextData.value) events.Add(e);
                                nextLink = (string)nextData["@odata.nextLink"];
                            }
                            

                            if (events == null || events.Count == 0)
                            {
                                result_get_evennements_Microsoft_Graph += $"No appointments found.";
                                result_get_evennements_Microsoft_Graph += "\r\n";
                            }
                            else
                            {
                                // This count is the total number of events across all returned pages.
                                result_get_evennements_Microsoft_Graph += "Count: "+events.Count;
                                result_get_evennements_Microsoft_Graph += "\r\n";

                                // Iterate through appointments in the 'events'
                                foreach (var calendarEvent in events)
                                {

                                    TELREVEXRoomEvent newEvent = new TELREVEXRoomEvent();
                                    newEvent.room_name = r.name;
                                    newEvent.idEvent = calendarEvent.id;
                                    newEvent.id = r.id;
                                    newEvent.name = calendarEvent.subject ?? "";
                                    // The fixed placeholder is used only when the property is
                                    // absent from the event.
                                    newEvent.start_time = calendarEvent.start.dateTime ?? "2000-01-01 00:00:00";
                                    newEvent.end_time = calendarEvent.end.dateTime ?? "2000-01-01 00:00:00";

                                    // The null-conditional chain yields an empty author when the
                                    // organizer or its email address is missing.
                                    newEvent.author = calendarEvent.organizer?.emailAddress?.name ?? "";



                                    if (calendarEvent.attendees != null)
                                    {
                                        // Attendee display names are joined with commas in the
                                        // order Graph returned them.
                                        newEvent.participants = string.Join(",", ((IEnumerable<dynamic>)calendarEvent.attendees).Select(a => (string)a.emailAddress.name));
                                    }
                                    else
                                    {
                                        newEvent.participants ="";
                                    }

                                    newEvent.description = calendarEvent.body?.content ?? "";
                                   
                                    
                                    // One line per event, so the report's line count after the
                                    // header matches Count.
                                    result_get_evennements_Microsoft_Graph += "Appointment: " + newEvent.name + " start_time: " + newEvent.start_time + " end_time: " + newEvent.end_time +"";
                                    result_get_evennements_Microsoft_Graph += "\r\n";

                                   
                                }
                            }
                        }
                        else
                        {
                            // Handle errors (e.g., unauthorized request)
                            result_get_evennements_Microsoft_Graph += $"Error fetching appointments: {response.StatusCode} - {response.ReasonPhrase}";
                            result_get_evennements_Microsoft_Graph += "\r\n";
                        }
                    }
                    catch (Exception ex)
                    {

                        // Only the exception message is kept, after whatever lines were appended
                        // before the failure.
                        result_get_evennements_Microsoft_Graph += "Error: " + ex.Message;
                        result_get_evennements_Microsoft_Graph += "\r\n";
                    }

                }

                // fin de doit_recuperer_evennements_office365
            }
            

            return result_get_evennements_Microsoft_Graph;
        }
    }
}
