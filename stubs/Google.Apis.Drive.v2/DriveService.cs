// Stand-in for Google.Apis.Drive.v2: the Drive v2 REST calls QuaviZo makes (about, files list, file get
// and download), sent through the served Google.Apis client.
using System.Collections.Generic;
using System.IO;
using Google.Apis.Discovery;
using Google.Apis.Download;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Drive.v2
{
    /// <summary>
    /// Offers only the About and Files resources, where the library's service has many more.
    /// </summary>
    public class DriveService : BaseClientService
    {
        public DriveService(Initializer initializer) : base(initializer)
        {
            About = new AboutResource(this);
            Files = new FilesResource(this);
        }

        public static class Scope
        {
            public const string Drive = "https://www.googleapis.com/auth/drive";
            public const string DriveFile = "https://www.googleapis.com/auth/drive.file";
        }

        public override string Name => "drive";
        public override string BaseUri => "https://www.googleapis.com/drive/v2/";
        public override string BasePath => "drive/v2/";
        public override IList<string> Features => new string[0];

        public virtual AboutResource About { get; }
        public virtual FilesResource Files { get; }
    }

    public class AboutResource
    {
        private readonly IClientService service;
        public AboutResource(IClientService service) { this.service = service; }
        public virtual GetRequest Get() { return new GetRequest(service); }

        public class GetRequest : ClientServiceRequest<Data.About>
        {
            public GetRequest(IClientService service) : base(service) { InitParameters(); }
            public override string MethodName => "get";
            public override string HttpMethod => "GET";
            public override string RestPath => "about";
        }
    }

    public class FilesResource
    {
        private readonly IClientService service;
        public FilesResource(IClientService service) { this.service = service; }
        public virtual ListRequest List() { return new ListRequest(service); }
        public virtual GetRequest Get(string fileId) { return new GetRequest(service, fileId); }

        /// <summary>
        /// Registers only maxResults, pageToken and q; the library's request also accepts other
        /// optional query parameters.
        /// </summary>
        public class ListRequest : ClientServiceRequest<Data.FileList>
        {
            public ListRequest(IClientService service) : base(service) { InitParameters(); }
            [RequestParameter("maxResults", RequestParameterType.Query)] public virtual int? MaxResults { get; set; }
            [RequestParameter("pageToken", RequestParameterType.Query)] public virtual string PageToken { get; set; }
            [RequestParameter("q", RequestParameterType.Query)] public virtual string Q { get; set; }
            public override string MethodName => "list";
            public override string HttpMethod => "GET";
            public override string RestPath => "files";

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("maxResults", new Parameter { Name = "maxResults", IsRequired = false, ParameterType = "query" });
                RequestParameters.Add("pageToken", new Parameter { Name = "pageToken", IsRequired = false, ParameterType = "query" });
                RequestParameters.Add("q", new Parameter { Name = "q", IsRequired = false, ParameterType = "query" });
            }
        }

        /// <summary>
        /// Only the fileId path parameter is registered here; the library's get request also takes
        /// optional query parameters.
        /// </summary>
        public class GetRequest : ClientServiceRequest<Data.File>
        {
            public GetRequest(IClientService service, string fileId) : base(service)
            {
                FileId = fileId;
                MediaDownloader = new MediaDownloader(service);
                InitParameters();
            }

            [RequestParameter("fileId", RequestParameterType.Path)] public virtual string FileId { get; private set; }
            public override string MethodName => "get";
            public override string HttpMethod => "GET";
            public override string RestPath => "files/{fileId}";
            public IMediaDownloader MediaDownloader { get; }

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("fileId", new Parameter { Name = "fileId", IsRequired = true, ParameterType = "path" });
            }

            /// <summary>Writes the file's content to the stream.</summary>
            public virtual void Download(Stream stream)
            {
                // Returns nothing, unlike the library's Download, which returns the
                // IDownloadProgress with the final status and any exception, so here a caller
                // cannot read the outcome from the result.
                MediaDownloader.Download(GenerateRequestUri() + "?alt=media", stream);
            }
        }
    }
}

namespace Google.Apis.Drive.v2.Data
{
    public class User : IDirectResponseSchema
    {
        [JsonProperty("emailAddress")] public virtual string EmailAddress { get; set; }
        public virtual string ETag { get; set; }
    }

    public class About : IDirectResponseSchema
    {
        [JsonProperty("user")] public virtual User User { get; set; }
        public virtual string ETag { get; set; }
    }

    public class ParentReference : IDirectResponseSchema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("isRoot")] public virtual bool? IsRoot { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>
    /// Maps only id, title, mimeType, downloadUrl, fileSize and parents, a small part of the
    /// library's File fields.
    /// </summary>
    public class File : IDirectResponseSchema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("title")] public virtual string Title { get; set; }
        [JsonProperty("mimeType")] public virtual string MimeType { get; set; }
        [JsonProperty("downloadUrl")] public virtual string DownloadUrl { get; set; }
        [JsonProperty("fileSize")] public virtual long? FileSize { get; set; }
        [JsonProperty("parents")] public virtual IList<ParentReference> Parents { get; set; }
        public virtual string ETag { get; set; }
    }

    public class FileList : IDirectResponseSchema
    {
        [JsonProperty("items")] public virtual IList<File> Items { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        public virtual string ETag { get; set; }
    }
}
