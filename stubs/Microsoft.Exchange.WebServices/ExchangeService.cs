// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data). No Exchange server is here: a call
// to the server fails as the real client fails without its Url or when the server does not answer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Mimics the EWS Managed API types. Every server operation (folder bind, folder and
    /// appointment finds, room lists, name resolution, appointment save) goes through
    /// ExchangeService.Send. Send throws ServiceLocalException when Url is unset and
    /// ServiceRequestException otherwise, so no call returns data.
    /// </summary>
    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013, Exchange2016 }
    public enum WellKnownFolderName { Calendar, Contacts, Inbox, MsgFolderRoot, PublicFoldersRoot }
    public enum ConnectingIdType { PrincipalName, SID, SmtpAddress }
    public enum ResolveNameSearchLocation { DirectoryOnly, DirectoryThenContacts, ContactsOnly, ContactsThenDirectory }
    public enum OffsetBasePoint { Beginning, End }
    public enum BasePropertySet { IdOnly, FirstClassProperties }
    public enum BodyType { HTML, Text }
    public enum SendInvitationsMode { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }
    public enum MailboxType { Unknown, OneOff, Mailbox, PublicFolder, PublicGroup, ContactGroup, Contact }

    public class ServiceLocalException : Exception { public ServiceLocalException(string message) : base(message) { } }
    public class ServiceRequestException : Exception { public ServiceRequestException(string message) : base(message) { } }

    public abstract class ExchangeCredentials
    {
        public static implicit operator ExchangeCredentials(NetworkCredential credentials) { return new WebCredentials(credentials); }
    }

    public class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(NetworkCredential credentials) { Credentials = credentials; }
        public NetworkCredential Credentials { get; }
    }

    public class OAuthCredentials : ExchangeCredentials
    {
        public OAuthCredentials(string token) { Token = token; }
        public string Token { get; }
    }

    public class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id) { IdType = idType; Id = id; }
        public ConnectingIdType IdType { get; }
        public string Id { get; }
    }

    public class EmailAddress
    {
        public EmailAddress() { }
        public EmailAddress(string smtpAddress) { Address = smtpAddress; }
        public string Name { get; set; }
        public string Address { get; set; }
        public MailboxType? MailboxType { get; set; }
        public static implicit operator EmailAddress(string smtpAddress) { return new EmailAddress(smtpAddress); }
        public override string ToString() { return Address; }
    }

    public class EmailAddressCollection : Collection<EmailAddress> { }

    public class Attendee : EmailAddress
    {
        public Attendee(string smtpAddress) : base(smtpAddress) { }
    }

    public class AttendeeCollection : Collection<Attendee>
    {
        public Attendee Add(string smtpAddress)
        {
            var a = new Attendee(smtpAddress);
            Add(a);
            return a;
        }
    }

    public class Contact { public string Notes { get; set; } }

    public class NameResolution
    {
        public EmailAddress Mailbox { get; set; }
        public Contact Contact { get; set; }
    }

    public class NameResolutionCollection : Collection<NameResolution> { }

    public class PropertyDefinitionBase { internal PropertyDefinitionBase(string name) { Name = name; } public string Name { get; } }

    public static class FolderSchema
    {
        public static readonly PropertyDefinitionBase Id = new PropertyDefinitionBase("Id");
        public static readonly PropertyDefinitionBase DisplayName = new PropertyDefinitionBase("DisplayName");
    }

    public class PropertySet
    {
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additional) { BasePropertySet = basePropertySet; Properties = additional; }
        public PropertySet(params PropertyDefinitionBase[] properties) : this(BasePropertySet.IdOnly, properties) { }
        public BasePropertySet BasePropertySet { get; }
        public PropertyDefinitionBase[] Properties { get; }
    }

    public class FolderView
    {
        public FolderView(int pageSize) { PageSize = pageSize; }
        public int PageSize { get; }
        public int Offset { get; set; }
        public OffsetBasePoint OffsetBasePoint { get; set; }
        public PropertySet PropertySet { get; set; }
    }

    public class FolderId
    {
        public FolderId(string uniqueId) { UniqueId = uniqueId; }
        public FolderId(WellKnownFolderName folderName) { FolderName = folderName; }
        public FolderId(WellKnownFolderName folderName, string mailbox) { FolderName = folderName; Mailbox = mailbox; }
        public string UniqueId { get; }
        public WellKnownFolderName? FolderName { get; }
        public string Mailbox { get; }
        public static implicit operator FolderId(string uniqueId) { return uniqueId == null ? null : new FolderId(uniqueId); }
        public static implicit operator FolderId(WellKnownFolderName folderName) { return new FolderId(folderName); }
        public override string ToString() { return UniqueId ?? (FolderName + (Mailbox == null ? "" : " (" + Mailbox + ")")); }
    }

    public class Folder
    {
        public FolderId Id { get; internal set; }
        public string DisplayName { get; internal set; }

        /// <summary>
        /// Send always throws, so Bind never reaches its return.
        /// </summary>
        public static Folder Bind(ExchangeService service, FolderId id) { service.Send("GetFolder"); return null; }
        public static Folder Bind(ExchangeService service, WellKnownFolderName name) { return Bind(service, new FolderId(name)); }
    }

    public class FindFoldersResults : IEnumerable<Folder>
    {
        public Collection<Folder> Folders { get; } = new Collection<Folder>();
        public int? NextPageOffset { get; internal set; }
        public bool MoreAvailable { get; internal set; }
        public IEnumerator<Folder> GetEnumerator() { return Folders.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class MessageBody
    {
        public MessageBody(string text) { Text = text; }
        public string Text { get; set; }
        public BodyType BodyType { get; set; } = BodyType.HTML;
        public static implicit operator MessageBody(string text) { return new MessageBody(text); }
        public override string ToString() { return Text; }
    }

    public class Appointment
    {
        private readonly ExchangeService service;
        public Appointment(ExchangeService service) { this.service = service; }
        public string Subject { get; set; }
        public MessageBody Body { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Location { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public AttendeeCollection RequiredAttendees { get; } = new AttendeeCollection();
        public ItemId Id { get; internal set; }
        public EmailAddress Organizer { get; internal set; }
        /// <summary>
        /// Save ignores the folder and invitation mode and always throws from Send, whereas the
        /// real client creates the item on the server.
        /// </summary>
        public void Save(FolderId destinationFolderId, SendInvitationsMode sendInvitationsMode) { service.Send("CreateItem"); }
    }

    public class ItemId
    {
        public ItemId(string uniqueId) { UniqueId = uniqueId; }
        public string UniqueId { get; }
        public override string ToString() { return UniqueId; }
    }

    public class CalendarView
    {
        public CalendarView(DateTime startDate, DateTime endDate) { StartDate = startDate; EndDate = endDate; }
        public DateTime StartDate { get; }
        public DateTime EndDate { get; }
    }

    public class FindItemsResults<T> : IEnumerable<T>
    {
        public Collection<T> Items { get; } = new Collection<T>();
        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class FileAttachment
    {
        public string Name { get; set; }
        public DateTime LastModifiedTime { get; set; }
        /// <summary>
        /// Load always throws ServiceRequestException without writing the file, unlike the real
        /// client, which downloads the attachment into fileName.
        /// </summary>
        public void Load(string fileName) { throw new ServiceRequestException("The attachment " + Name + " has no Exchange server to be loaded from."); }
    }

    /// <summary>The client of an Exchange server: its address, credentials and calls.</summary>
    public class ExchangeService
    {
        public ExchangeService(ExchangeVersion requestedServerVersion) { RequestedServerVersion = requestedServerVersion; }

        public ExchangeVersion RequestedServerVersion { get; }
        public Uri Url { get; set; }
        public ExchangeCredentials Credentials { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }
        public IDictionary<string, string> HttpHeaders { get; } = new Dictionary<string, string>();

        /// <summary>Every call goes to the server, which is not here.</summary>
        internal void Send(string operation)
        {
            if (Url == null) throw new ServiceLocalException("The Url property on the ExchangeService object must be set.");
            // This is reached for every operation once Url is set. Nothing goes over the network,
            // and Credentials, ImpersonatedUserId and HttpHeaders are never read.
            throw new ServiceRequestException("The request failed. " + operation + ": no Exchange server answers at " + Url + ".");
        }

        /// <summary>
        /// These four calls throw from Send before their return. The real client sends the named
        /// EWS operation and returns the parsed response.
        /// </summary>
        public EmailAddressCollection GetRoomLists() { Send("GetRoomLists"); return null; }
        public Collection<EmailAddress> GetRooms(EmailAddress emailAddress) { Send("GetRooms"); return null; }
        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view) { Send("FindFolder"); return null; }
        public FindItemsResults<Appointment> FindAppointments(FolderId parentFolderId, CalendarView calendarView) { Send("FindItem"); return null; }

        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails, PropertySet contactDataPropertySet)
        {
            Send("ResolveNames");
            return null;
        }
    }
}
