using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Microsoft.Identity.Client;

namespace QuaviZo.sources
{
    /// <summary>
    /// Keeps an MSAL user token cache in a string (token, base64), so a booking source can keep it
    /// in its parameters (Param6): read before each access, written back after a change.
    /// </summary>
    public class TokenCacheHelper
    {
        public string token = "";

        public void EnableSerialization(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(args =>
            {
                if (!string.IsNullOrEmpty(token)) args.TokenCache.DeserializeMsalV3(Convert.FromBase64String(token));
            });
            tokenCache.SetAfterAccess(args =>
            {
                if (args.HasStateChanged) token = Convert.ToBase64String(args.TokenCache.SerializeMsalV3());
            });
        }
    }

    /// <summary>A Google refresh token kept by the program, handed back to the authorization as a stored token.</summary>
    public class StoredResponse
    {
        public string refreshToken;

        public StoredResponse(string token)
        {
            refreshToken = token;
        }
    }

    /// <summary>
    /// The Google authorization's data store in memory, holding the stored refresh token when there
    /// is one, so the authorization completes without the browser.
    /// </summary>
    public class SavedDataStore : IDataStore
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly StoredResponse stored;

        public SavedDataStore()
        {
        }

        public SavedDataStore(StoredResponse response)
        {
            stored = response;
        }

        public Task StoreAsync<T>(string key, T value)
        {
            values[key] = value;
            return Task.CompletedTask;
        }

        public Task DeleteAsync<T>(string key)
        {
            values.Remove(key);
            return Task.CompletedTask;
        }

        public Task<T> GetAsync<T>(string key)
        {
            if (values.TryGetValue(key, out object v) && v is T t) return Task.FromResult(t);
            if (stored != null && !string.IsNullOrEmpty(stored.refreshToken) && typeof(T) == typeof(TokenResponse))
                return Task.FromResult((T)(object)new TokenResponse { RefreshToken = stored.refreshToken });
            return Task.FromResult(default(T));
        }

        public Task ClearAsync()
        {
            values.Clear();
            return Task.CompletedTask;
        }
    }

    /// <summary>A meeting attendee: name, e-mail and SIP address.</summary>
    public class sboPersonWPF
    {
        public string Name = "";
        public string EmailAddress = "";
        public string Uri = "";
    }
}
