// Stand-in for Google.Apis.Calendar.v3: the calendar list call QuaviZo makes, sent through the served
// Google.Apis client.
using System.Collections.Generic;
using Google.Apis.Requests;
using Google.Apis.Services;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public CalendarService(Initializer initializer) : base(initializer) { CalendarList = new CalendarListResource(this); }

        public static class Scope
        {
            public const string Calendar = "https://www.googleapis.com/auth/calendar";
        }

        public override string Name => "calendar";
        public override string BaseUri => "https://www.googleapis.com/calendar/v3/";
        public override string BasePath => "calendar/v3/";
        public override IList<string> Features => new string[0];

        public virtual CalendarListResource CalendarList { get; }
    }

    public class CalendarListResource
    {
        private readonly IClientService service;
        public CalendarListResource(IClientService service) { this.service = service; }
        public virtual ListRequest List() { return new ListRequest(service); }

        /// <summary>
        /// Unlike the library's request, which accepts maxResults, pageToken and other optional
        /// query parameters, this one registers none, so each call sends only the bare
        /// users/me/calendarList path.
        /// </summary>
        public class ListRequest : ClientServiceRequest<Data.CalendarList>
        {
            public ListRequest(IClientService service) : base(service) { InitParameters(); }
            public override string MethodName => "list";
            public override string HttpMethod => "GET";
            public override string RestPath => "users/me/calendarList";
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    /// <summary>
    /// Maps only id and summary; the library's entry has many more JSON fields.
    /// </summary>
    public class CalendarListEntry : IDirectResponseSchema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("summary")] public virtual string Summary { get; set; }
        public virtual string ETag { get; set; }
    }

    public class CalendarList : IDirectResponseSchema
    {
        [JsonProperty("items")] public virtual IList<CalendarListEntry> Items { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        public virtual string ETag { get; set; }
    }
}
