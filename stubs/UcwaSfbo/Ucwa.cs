// Stand-in for the UCWA Skype for Business Online sample client (UcwaSfboConsole.UcwaSfbo). Azure AD sign-in
// and the Skype for Business Online service are not rebuilt: sign-in answers no token, and a call to the
// service fails as a service that does not answer.
using System;
using System.Collections.Generic;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace UcwaSfboConsole.UcwaSfbo
{
    internal static class Service
    {
        public static Exception NotAnswering(string what)
        {
            return new InvalidOperationException("The Skype for Business Online service does not answer (" + what + ").");
        }
    }

    public static class AzureAdAuth
    {
        /// <summary>No sign-in here: no token, and the reason in the log.</summary>
        public static AuthenticationResult GetAzureAdToken(AuthenticationContext authContext, string resourceId, string clientId,
            string redirectUri, UserCredential userCredential, ref string log)
        {
            log += "Azure AD sign-in is not available for " + resourceId + "\r\n";
            return null;
        }
    }

    public static class Helpers
    {
        /// <summary>The scheme and host of an address, e.g. https://host.</summary>
        public static string ReduceUriToProtoAndHost(string uri) { return new Uri(uri).GetLeftPart(UriPartial.Authority); }
    }

    public static class UcwaAutodiscovery
    {
        public static string GetUcwaRootUri(AuthenticationContext authContext, string resourceId, string clientId, string redirectUri, UserCredential userCredential)
        {
            throw Service.NotAnswering("autodiscovery");
        }
    }

    public static class UcwaApplications
    {
        public class UcwaMyAppsObject
        {
            public string UserAgent { get; set; }
            public string EndpointId { get; set; }
            public string Culture { get; set; }
        }

        public static string CreateUcwaApps(AuthenticationResult authResult, string applicationsUri, UcwaMyAppsObject request, ref string log)
        {
            throw Service.NotAnswering("applications");
        }
    }

    public class sboMeetingLink { public string href { get; set; } }
    public class sboMeetingLinks { public sboMeetingLink self { get; set; } }

    public class sboMeeting
    {
        public string onlineMeetingId { get; set; }
        public string subject { get; set; }
        public sboMeetingLinks Links { get; set; }
    }

    public static class UcwaMyOnlineMeetings
    {
        public class UcwaMyOnlineMeetingObject
        {
            public string subject { get; set; }
            public string description { get; set; }
            public List<string> attendees { get; set; }
        }

        public static string GetMyOnlineMeetingUri(string createUcwaAppsResults, string applicationsHost)
        {
            throw Service.NotAnswering("online meetings");
        }

        public static List<sboMeeting> ListMyOnlineMeetings(AuthenticationResult authResult, string meetingsUri, ref string log)
        {
            throw Service.NotAnswering("online meetings");
        }

        public static string CreateMyOnlineMeeting(AuthenticationResult authResult, string meetingsUri, string applicationsHost, UcwaMyOnlineMeetingObject meeting, ref string log)
        {
            throw Service.NotAnswering("online meetings");
        }
    }

    public class UcwaContact
    {
        public string Name { get; set; }
        public string Uri { get; set; }
        public List<string> EmailAddresses { get; set; }
    }

    public static class UcwaMyGroupMemberships
    {
        public static List<UcwaContact> findContact(AuthenticationResult authResult, string createUcwaAppsResults, string applicationsHost, string name)
        {
            throw Service.NotAnswering("contacts");
        }
    }
}
