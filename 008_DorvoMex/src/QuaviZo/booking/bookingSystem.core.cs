using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using QuaviZo.Helper;
using QuaviZo.sources;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("QuaviZo.Tests")]

namespace QuaviZo.booking
{
    /// <summary>
    /// The core of the booking service: the engine's helper (folders, options, decryption), the
    /// booking configuration p (prive\dotnet\TELREVEXBooking\config.xml), the debug log, the
    /// application token of a source, the room messages and the image helpers of the mails.
    /// </summary>
    internal partial class bookingSystem
    {
        public helper myTELREVEXHelper;
        public TELREVEXBookingParam p;
        DateTime lastTraiteErreurs = DateTime.MinValue;

        public bookingSystem(helper h, TELREVEXBookingParam param)
        {
            myTELREVEXHelper = h;
            p = param;
        }

        void AjouteDebug(string mes)
        {
            myTELREVEXHelper.TELREVEX.AjouteDebug("booking: " + mes);
        }

        /// <summary>An application (client credentials) token of the tenant for scope.</summary>
        async Task<string> GetAccessToken(string tenant, string clientId, string clientSecret, string scope)
        {
            IConfidentialClientApplication cca = ConfidentialClientApplicationBuilder.Create(clientId).WithClientSecret(clientSecret).WithTenantId(tenant).Build();
            return (await cca.AcquireTokenForClient(new[] { scope }).ExecuteAsync()).AccessToken;
        }

        /// <summary>
        /// A room message (Messages\M_*.txt), "roomId;minutes" for a last minute booking of the room,
        /// or "roomId;minutes;appointmentId" to lengthen that appointment: the next reading of the
        /// room's calendar handles it (Room.addEv / addEv1).
        /// </summary>
        void traiteMessageFile(string message)
        {
            string[] v = message.Trim().Split(';');
            int id, duree;
            if (v.Length < 2 || !int.TryParse(v[0], out id) || !int.TryParse(v[1], out duree))
            {
                AjouteDebug("traiteMessageFile: not a room message: " + message);
                return;
            }
            Room r = p?.TELREVEXBookingElts?.Where(e => e.Batiments != null).SelectMany(e => e.Batiments)
                .Where(b => b.Rooms != null).SelectMany(b => b.Rooms).FirstOrDefault(x => x.id == id);
            if (r == null) AjouteDebug("traiteMessageFile: no room " + id);
            else if (v.Length > 2) r.addEv1 = new TELREVEXRoomAddEvent { ID = v[2], duree = duree };
            else r.addEv = new TELREVEXRoomAddEvent { duree = duree };
        }

        /// <summary>Writes a data:image/...;base64 source to imageDirectory\contentId.ext; the file's path.</summary>
        string SaveBase64ImageAsync(string dataUri, string contentId, string imageDirectory)
        {
            int comma = dataUri.IndexOf(',');
            string type = dataUri.Substring("data:image/".Length, dataUri.IndexOf(';') - "data:image/".Length);
            string path = Path.Combine(imageDirectory, contentId + "." + (type == "jpeg" ? "jpg" : type));
            File.WriteAllBytes(path, Convert.FromBase64String(dataUri.Substring(comma + 1)));
            return path;
        }

        static bool IsUrl(string s)
        {
            return Uri.TryCreate(s, UriKind.Absolute, out Uri u) && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>Downloads url to localPath; false when it cannot.</summary>
        async Task<bool> DownloadImageAsync(string url, string localPath)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                    File.WriteAllBytes(localPath, await client.GetByteArrayAsync(url));
                return true;
            }
            catch (Exception e)
            {
                AjouteDebug("DownloadImageAsync " + url + ": " + e.Message);
                return false;
            }
        }
    }
}
