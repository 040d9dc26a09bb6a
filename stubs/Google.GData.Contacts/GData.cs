// Stand-in for the Google GData libraries (Google.GData.Client, Google.GData.Contacts, Google.Contacts):
// the GData contacts service they spoke to is gone, so a request is answered with GDataRequestException.
using System;
using System.Collections.Generic;
using System.IO;

namespace Google.GData.Client
{
    /// <summary>
    /// Mimics the GData contact types. Every ContactsRequest call throws GDataRequestException
    /// carrying the query or photo URI, so no feed or photo is ever returned.
    /// </summary>
    public class OAuth2Parameters
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }

    public class RequestSettings
    {
        public RequestSettings(string applicationName, OAuth2Parameters parameters)
        {
            Application = applicationName;
            OAuth2Parameters = parameters;
        }

        public string Application { get; }
        public OAuth2Parameters OAuth2Parameters { get; }
    }

    public class GDataRequestException : Exception
    {
        public GDataRequestException(string message) : base(message) { }
    }

    public class GDataNotModifiedException : GDataRequestException
    {
        public GDataNotModifiedException(string message) : base(message) { }
    }

    public class FeedQuery
    {
        public FeedQuery(string uri) { Uri = uri; }
        public string Uri { get; }
        public int NumberToRetrieve { get; set; }
        public string OrderBy { get; set; }
        public string SortOrder { get; set; }
    }

    public class Feed<T>
    {
        public IEnumerable<T> Entries { get; } = new List<T>();
    }
}

namespace Google.GData.Extensions
{
    public class Name
    {
        public string FullName { get; set; }
        public override string ToString() { return FullName ?? ""; }
    }
}

namespace Google.GData.Contacts
{
    public class ContactsQuery : Google.GData.Client.FeedQuery
    {
        public ContactsQuery(string uri) : base(uri) { }

        public static string CreateContactsUri(string user)
        {
            return "https://www.google.com/m8/feeds/contacts/" + System.Uri.EscapeDataString(user) + "/full";
        }
    }
}

namespace Google.GData.Calendar
{
    /// <summary>The legacy calendar feed; QuaviZo imports the namespace and calls nothing in it.</summary>
    internal static class NamespaceDeclaration { }
}

namespace Google.Contacts
{
    using Google.GData.Client;

    public class Contact
    {
        public Google.GData.Extensions.Name Name { get; set; }
        public Uri PhotoUri { get; set; }
        public string PhotoEtag { get; set; }
    }

    public class ContactsRequest
    {
        public ContactsRequest(RequestSettings settings) { Settings = settings; }
        public RequestSettings Settings { get; }

        private static GDataRequestException Gone(string uri)
        {
            return new GDataRequestException("The GData contacts service no longer answers: " + uri);
        }

        /// <summary>
        /// This always throws and never fetches anything, unlike the real ContactsRequest.Get,
        /// which requests the feed over HTTP.
        /// </summary>
        public Feed<T> Get<T>(FeedQuery query) where T : new() { throw Gone(query.Uri); }

        public Stream GetPhoto(Contact contact) { throw Gone(contact.PhotoUri?.ToString()); }
    }
}
