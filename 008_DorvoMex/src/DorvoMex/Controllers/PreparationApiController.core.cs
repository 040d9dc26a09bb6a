using System;
using System.Collections.Concurrent;
using System.IO;
using System.Web.Http;
using System.Web.Http.Controllers;
using DorvoMex.Models;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    /// <summary>
    /// The members the PreparationApiController pieces share: the folders of the settings, the
    /// debug log, and getViewBag, which resolves the signed-in user.
    /// The controller's route (declared before in the ZenbetecStores and IKEATablets pieces both) stands here once.
    /// </summary>
    [Route("api/PreparationApi/{action}", Name = "PreparationApi")]
    public partial class PreparationApiController : ApiController
    {
        private static readonly ConcurrentDictionary<string, myViewBag> viewBags = new ConcurrentDictionary<string, myViewBag>(StringComparer.OrdinalIgnoreCase);
        private static readonly object debugLock = new object();

        private string mediasDir { get { return DorvoMexSettings.current.mediasDir; } }
        private string mediasURL { get { return DorvoMexSettings.current.mediasURL; } }
        private string BraraLinDir { get { return DorvoMexSettings.current.BraraLinDir; } }
        private string tvtslideDir { get { return DorvoMexSettings.current.tvtslideDir; } }
        private string tvtslideURL { get { return DorvoMexSettings.current.tvtslideURL; } }
        /// <summary>The number of this cloud, -1 until it is read.</summary>
        private static int cloudNumber = -1;

        /// <summary>Appends a dated line to the debug log of the settings.</summary>
        private void AjouteDebug(string mes)
        {
            try
            {
                lock (debugLock)
                    File.AppendAllText(DorvoMexSettings.current.debugFile, DateTime.Now.ToString() + ":" + mes + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The signed-in user's view bag, null when nobody is signed in or the user is not in the
        /// database. It is kept between requests; mustRefresh reads the user from the database again.
        /// </summary>
        private myViewBag getViewBag(bool mustRefresh)
        {
            string email = User != null && User.Identity != null && User.Identity.IsAuthenticated ? User.Identity.Name : "";
            if (string.IsNullOrEmpty(email)) return null;
            myViewBag v;
            if (!mustRefresh && viewBags.TryGetValue(email, out v)) return v;
            helper h = Program.createHelper(DorvoMexSettings.current);
            TELREVEXUser u = h.TELREVEX.telrevexEVW.getTELREVEXUserSQL(email, h.TELREVEX.myCompanyID, 0);
            if (u == null)
            {
                AjouteDebug("getViewBag: no user " + email + " " + h.TELREVEX.telrevexEVW.error);
                return null;
            }
            v = new myViewBag { userEmail = email, logasEmail = email, telrevexUser = u, myTELREVEXHelper = h };
            viewBags[email] = v;
            return v;
        }

        /// <summary>The local file of a TELREVEXCloud:/Medias/... name under baseDir (slashes turned to backslashes, %20 to spaces).</summary>
        private string getLocalPath(string baseDir, string fileName)
        {
            string s = fileName.Substring("TELREVEXCloud:/Medias/".Length);
            return (baseDir.TrimEnd('\\') + "\\" + s).Replace("/", "\\").Replace("%20", " ");
        }

        /// <summary>Creates every directory of a file path (the part before its last separator).</summary>
        private void creeTousDirectory(string path)
        {
            try
            {
                int i = path.LastIndexOfAny(new char[] { '\\', '/' });
                if (i > 0) Directory.CreateDirectory(path.Substring(0, i));
            }
            catch (Exception e)
            {
                AjouteDebug("creeTousDirectory " + path + " error: " + e.Message);
            }
        }

        /// <summary>
        /// The path of a media item below its root, names joined by backslashes ("demo\\1.png"), a
        /// directory ending with one; then suffix. "" when the item is not found.
        /// </summary>
        private string getFullMediaItemName1(myViewBag v, int id, string suffix = "")
        {
            BraraLinLocalDatabase db = v.myTELREVEXHelper.TELREVEX.telrevexEVW;
            MediaItems mi = db.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id);
            if (mi == null) return "";
            string name = mi.dirType == 1 ? mi.name + "\\" : mi.name;
            for (int n = 0; mi.level != 0 && n < 100; n++)
            {
                mi = db.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mi.level);
                if (mi == null) return "";
                if (mi.level != 0) name = mi.name + "\\" + name;
            }
            return name + suffix;
        }

        /// <summary>
        /// The media item at this path below the root of its kind (5: the databases, otherwise the
        /// medias) when the user may reach it (isInReach). Null when the item is missing or out of reach.
        /// </summary>
        private MediaItems verifyIfUserCanAccessMedia(myViewBag v, string name, int type, bool mustExist, HttpActionContext context, bool isFile = false)
        {
            BraraLinLocalDatabase db = v.myTELREVEXHelper.TELREVEX.telrevexEVW;
            int companyID = v.myTELREVEXHelper.TELREVEX.myCompanyID;
            int id = db.getRootMediaItemIDSQL(companyID, type == 5 ? 5 : 1);
            if (id == 0) return null;
            MediaItems mi = db.getMediaItemFromIdSQL(companyID, id);
            foreach (string part in (name ?? "").Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                mi = db.getMediaItemFromNameSQL(mi.compteur, part);
                if (mi == null) return null;
            }
            return isInReach(v, mi, type == 5 ? 5 : 1) ? mi : null;
        }

        /// <summary>
        /// Whether the user may reach media item mi of library type (1 the medias, 5 the databases, 0, 2
        /// and 4 the designs; the others, the commands among them, have no starting level): its starting
        /// level of that library (0: all) is the item or one of the directories above it.
        /// </summary>
        private bool isInReach(myViewBag v, MediaItems mi, int type)
        {
            BraraLinLocalDatabase db = v.myTELREVEXHelper.TELREVEX.telrevexEVW;
            int start = type == 5 ? v.telrevexUser.startingLevelDatabase : type == 1 ? v.telrevexUser.startingLevelVideos : type == 0 || type == 2 || type == 4 ? v.telrevexUser.startingLevelDesigns : 0;
            if (start == 0) return true;
            for (MediaItems up = mi; up != null; up = up.level == 0 ? null : db.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, up.level))
                if (up.compteur == start) return true;
            AjouteDebug("isInReach: " + mi.compteur + " is out of reach of " + v.userEmail);
            return false;
        }

        private MediaItems verifyIfUserCanAccessMedia(myViewBag v, string name, int type, bool mustExist, out HttpActionContext context, bool isFile = false)
        {
            context = null;
            return verifyIfUserCanAccessMedia(v, name, type, mustExist, (HttpActionContext)null, isFile);
        }

        /// <summary>True when user is the signed-in user or one of the users under it (the chain of Admin, the user above).</summary>
        private bool verifieSiUserEstAccessible(myViewBag v, TVTUser user)
        {
            BraraLinLocalDatabase db = v.myTELREVEXHelper.TELREVEX.telrevexEVW;
            for (int n = 0; user != null && n < 100; n++)
            {
                if (user.Compteur == v.tvtUser.Compteur) return true;
                if (user.Admin == 0 || user.Admin == user.Compteur) return false;
                user = db.getTVTUserFromIdSQL(user.Admin);
            }
            return false;
        }
    }
}
