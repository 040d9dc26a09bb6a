// Stand-in for the Microsoft Graph 4.x client (Microsoft.Graph): the served 4.x package needs
// Microsoft.Graph.Core 2.x, which is not served. The places requests QuaviZo makes are sent to the Graph
// REST API with HttpClient, and their JSON answers read by Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    /// <summary>
    /// Mimics the Graph client's places path. Places builds a builder on BaseUrl + "/places", and
    /// Request makes a GraphServicePlacesCollectionRequest. GetAsync authenticates through the
    /// provider, sends a GET with the shared HttpClient and maps each "value" item into a Place.
    /// </summary>
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    /// <summary>Authenticates each request by the given delegate (which sets its Authorization header).</summary>
    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> authenticate;
        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticateRequestAsyncDelegate) { authenticate = authenticateRequestAsyncDelegate; }
        public Task AuthenticateRequestAsync(HttpRequestMessage request) { return authenticate(request); }
    }

    public interface IBaseClient
    {
        string BaseUrl { get; }
        IAuthenticationProvider AuthenticationProvider { get; }
        HttpClient HttpClient { get; }
    }

    public class GraphServiceClient : IBaseClient
    {
        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
            : this("https://graph.microsoft.com/v1.0", authenticationProvider) { }

        public GraphServiceClient(string baseUrl, IAuthenticationProvider authenticationProvider)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            AuthenticationProvider = authenticationProvider;
        }

        public string BaseUrl { get; }
        public IAuthenticationProvider AuthenticationProvider { get; }
        public HttpClient HttpClient { get; } = new HttpClient();

        public IGraphServicePlacesCollectionRequestBuilder Places => new GraphServicePlacesCollectionRequestBuilder(BaseUrl + "/places", this);
    }

    public class Place
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        /// <summary>The place's other JSON properties, by name.</summary>
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
    }

    public interface IGraphServicePlacesCollectionPage : IList<Place> { }

    internal class GraphServicePlacesCollectionPage : List<Place>, IGraphServicePlacesCollectionPage { }

    public interface IGraphServicePlacesCollectionRequest
    {
        Task<IGraphServicePlacesCollectionPage> GetAsync();
    }

    public interface IGraphServicePlacesCollectionRequestBuilder
    {
        string RequestUrl { get; }
        string AppendSegmentToRequestUrl(string urlSegment);
        IGraphServicePlacesCollectionRequest Request();
    }

    public class GraphServicePlacesCollectionRequestBuilder : IGraphServicePlacesCollectionRequestBuilder
    {
        private readonly IBaseClient client;

        public GraphServicePlacesCollectionRequestBuilder(string requestUrl, IBaseClient client)
        {
            RequestUrl = requestUrl;
            this.client = client;
        }

        public string RequestUrl { get; }
        public string AppendSegmentToRequestUrl(string urlSegment) { return RequestUrl + "/" + urlSegment; }
        public IGraphServicePlacesCollectionRequest Request() { return new GraphServicePlacesCollectionRequest(RequestUrl, client); }
    }

    /// <summary>GET of a places collection: the places of its "value" array.</summary>
    public class GraphServicePlacesCollectionRequest : IGraphServicePlacesCollectionRequest
    {
        private readonly string url;
        private readonly IBaseClient client;

        public GraphServicePlacesCollectionRequest(string requestUrl, IBaseClient client) { url = requestUrl; this.client = client; }

        public async Task<IGraphServicePlacesCollectionPage> GetAsync()
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                await client.AuthenticationProvider.AuthenticateRequestAsync(request);
                using (HttpResponseMessage response = await client.HttpClient.SendAsync(request))
                {
                    // A failed status throws HttpRequestException here, where the real Graph
                    // client throws ServiceException.
                    response.EnsureSuccessStatusCode();
                    var page = new GraphServicePlacesCollectionPage();
                    // Only the first page is read: the answer's @odata.nextLink is neither kept
                    // nor followed, unlike the real page's NextPageRequest.
                    foreach (JObject item in (JArray)JObject.Parse(await response.Content.ReadAsStringAsync())["value"] ?? new JArray())
                    {
                        var place = new Place { Id = (string)item["id"], DisplayName = (string)item["displayName"] };
                        foreach (var property in item.Properties())
                            if (property.Name != "id" && property.Name != "displayName")
                                place.AdditionalData[property.Name] = property.Value.Type == JTokenType.String ? (object)(string)property.Value : property.Value;
                        page.Add(place);
                    }
                    return page;
                }
            }
        }
    }
}
