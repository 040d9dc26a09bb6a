// Stand-in for Google.Apis.Plus.v1: the people.get call QuaviZo makes, sent through the served
// Google.Apis client.
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Plus.v1
{
    public class PlusService : BaseClientService
    {
        public PlusService(Initializer initializer) : base(initializer) { People = new PeopleResource(this); }

        public override string Name => "plus";
        public override string BaseUri => "https://www.googleapis.com/plus/v1/";
        public override string BasePath => "plus/v1/";
        public override IList<string> Features => new string[0];

        public virtual PeopleResource People { get; }
    }

    /// <summary>
    /// Only Get is offered here; the library's people resource also has list and search calls.
    /// </summary>
    public class PeopleResource
    {
        private readonly IClientService service;
        public PeopleResource(IClientService service) { this.service = service; }
        public virtual GetRequest Get(string userId) { return new GetRequest(service, userId); }

        public class GetRequest : ClientServiceRequest<Data.Person>
        {
            public GetRequest(IClientService service, string userId) : base(service) { UserId = userId; InitParameters(); }
            [RequestParameter("userId", RequestParameterType.Path)] public virtual string UserId { get; private set; }
            public override string MethodName => "get";
            public override string HttpMethod => "GET";
            public override string RestPath => "people/{userId}";

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("userId", new Parameter { Name = "userId", IsRequired = true, ParameterType = "path" });
            }
        }
    }
}

namespace Google.Apis.Plus.v1.Data
{
    /// <summary>
    /// Maps only displayName and emails, a small part of the library's Person fields.
    /// </summary>
    public class Person : IDirectResponseSchema
    {
        [JsonProperty("displayName")] public virtual string DisplayName { get; set; }
        [JsonProperty("emails")] public virtual IList<EmailsData> Emails { get; set; }
        public virtual string ETag { get; set; }

        public class EmailsData
        {
            [JsonProperty("type")] public virtual string Type { get; set; }
            [JsonProperty("value")] public virtual string Value { get; set; }
        }
    }
}
