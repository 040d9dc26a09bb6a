// Stand-in for LinqToTwitter: the status query DorvoMex's feed reader (PreparationApiController.Devices)
// runs. Status reads the signed-in account's home timeline from the Twitter API v1.1, signed with
// OAuth 1.0a from the credential store, and the query's conditions then filter it in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace LinqToTwitter
{
    /// <summary>
    /// Mimics LinqToTwitter's status query. TwitterContext.Status signs a home-timeline GET with
    /// SingleUserAuthorizer's OAuth 1.0a header and parses the JSON array into Status objects with
    /// read. It then exposes the results as an in-memory IQueryable.
    /// </summary>
    public enum TweetMode { Compat, Extended }
    public enum StatusType { Home, User }

    public class SingleUserInMemoryCredentialStore
    {
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string AccessToken { get; set; }
        public string AccessTokenSecret { get; set; }
    }

    public class SingleUserAuthorizer
    {
        public SingleUserInMemoryCredentialStore CredentialStore { get; set; }

        /// <summary>The OAuth 1.0a Authorization header of a GET of url with these query values.</summary>
        internal string authorizationHeader(string url, SortedDictionary<string, string> query)
        {
            SingleUserInMemoryCredentialStore c = CredentialStore;
            SortedDictionary<string, string> p = new SortedDictionary<string, string>(query, StringComparer.Ordinal)
            {
                ["oauth_consumer_key"] = c.ConsumerKey,
                ["oauth_nonce"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
                ["oauth_signature_method"] = "HMAC-SHA1",
                ["oauth_timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(),
                ["oauth_token"] = c.AccessToken,
                ["oauth_version"] = "1.0"
            };
            string parameters = string.Join("&", p.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
            string baseString = "GET&" + Uri.EscapeDataString(url) + "&" + Uri.EscapeDataString(parameters);
            byte[] key = Encoding.ASCII.GetBytes(Uri.EscapeDataString(c.ConsumerSecret) + "&" + Uri.EscapeDataString(c.AccessTokenSecret));
            p["oauth_signature"] = Convert.ToBase64String(HMACSHA1.HashData(key, Encoding.ASCII.GetBytes(baseString)));
            return "OAuth " + string.Join(", ", p.Where(kv => kv.Key.StartsWith("oauth_")).Select(kv => Uri.EscapeDataString(kv.Key) + "=\"" + Uri.EscapeDataString(kv.Value) + "\""));
        }
    }

    public class User
    {
        public string Name { get; set; }
        public string ScreenNameResponse { get; set; }
        public string ProfileImageUrl { get; set; }
    }

    public class MediaEntity
    {
        public string MediaUrl { get; set; }
    }

    public class Entities
    {
        public List<MediaEntity> MediaEntities { get; set; } = new List<MediaEntity>();
    }

    public class Status
    {
        public string ScreenName { get; set; }
        public TweetMode TweetMode { get; set; }
        public StatusType Type { get; set; }
        public bool ExcludeReplies { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Text { get; set; }
        public string FullText { get; set; }
        public Status RetweetedStatus { get; set; }
        public Entities ExtendedEntities { get; set; } = new Entities();
        public User User { get; set; }
    }

    public class TwitterContext
    {
        private const string homeTimeline = "https://api.twitter.com/1.1/statuses/home_timeline.json";
        private readonly SingleUserAuthorizer auth;

        public TwitterContext(SingleUserAuthorizer auth)
        {
            this.auth = auth;
        }

        /// <summary>The home timeline (replies left out, full texts), each status marked with its author's screen name.</summary>
        public IQueryable<Status> Status
        {
            // Each read of Status sends one blocking GET: home timeline, 200 statuses, replies
            // excluded, extended mode. The query's where conditions (Type, ScreenName and others)
            // are then applied in memory by LINQ. LinqToTwitter instead turns those conditions
            // into request parameters.
            get
            {
                SortedDictionary<string, string> query = new SortedDictionary<string, string>(StringComparer.Ordinal) { ["count"] = "200", ["exclude_replies"] = "true", ["tweet_mode"] = "extended" };
                using (HttpClient client = new HttpClient())
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, homeTimeline + "?" + string.Join("&", query.Select(kv => kv.Key + "=" + kv.Value))))
                {
                    request.Headers.TryAddWithoutValidation("Authorization", auth.authorizationHeader(homeTimeline, query));
                    HttpResponseMessage response = client.SendAsync(request).Result;
                    response.EnsureSuccessStatusCode();
                    using (JsonDocument doc = JsonDocument.Parse(response.Content.ReadAsStringAsync().Result))
                        return doc.RootElement.EnumerateArray().Select(read).ToList().AsQueryable();
                }
            }
        }

        private static Status read(JsonElement e)
        {
            // Every status is marked Home, Extended and ExcludeReplies whatever was asked, so
            // where clauses on these fields always match.
            Status s = new Status { TweetMode = TweetMode.Extended, Type = StatusType.Home, ExcludeReplies = true };
            s.FullText = text(e, "full_text");
            s.Text = text(e, "text");
            s.CreatedAt = DateTime.ParseExact(text(e, "created_at"), "ddd MMM dd HH:mm:ss zzz yyyy", System.Globalization.CultureInfo.InvariantCulture);
            if (e.TryGetProperty("user", out JsonElement u))
            {
                s.User = new User { Name = text(u, "name"), ScreenNameResponse = text(u, "screen_name"), ProfileImageUrl = text(u, "profile_image_url_https") };
                s.ScreenName = s.User.ScreenNameResponse;
            }
            if (e.TryGetProperty("extended_entities", out JsonElement x) && x.TryGetProperty("media", out JsonElement media))
                foreach (JsonElement m in media.EnumerateArray())
                    s.ExtendedEntities.MediaEntities.Add(new MediaEntity { MediaUrl = text(m, "media_url_https") });
            if (e.TryGetProperty("retweeted_status", out JsonElement r) && r.ValueKind == JsonValueKind.Object)
                s.RetweetedStatus = read(r);
            return s;
        }

        private static string text(JsonElement e, string name)
        {
            return e.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        }
    }
}
