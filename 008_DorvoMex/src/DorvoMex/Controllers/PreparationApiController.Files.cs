/*
 * Serves files and file-derived data to authenticated API callers: themes, real-estate agency
 * lists and ads read from XML, PDF page counts, raw file bytes or thumbnails, and uploaded
 * thumbnails written back to disk. Client-supplied names arrive as prefixed virtual paths (cloud
 * media, slides, drive paths) and are mapped onto the server's media or slide directories. Each
 * mapped path is then checked before a file is opened: by isInsideFolder, or in getFile2 by
 * sanitizeFilename plus a per-folder access check. Several endpoints first require a view bag from
 * getViewBag, and failures come back as null, -1, an "error:" string or a NotFound response,
 * logged through AjouteDebug. connectToOtherCloud and downloadFileMethod form a separate path that
 * logs into another cloud listed in coffres.xml and saves a file from it to local disk, which
 * testDownload exercises.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using QuaviZo.Helper;
using QuaviZo.sources;
using DorvoMex.Models;



namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Loads a theme file by name from the webaccessThemes folder under mediasDir and returns
        /// it deserialised, or null when there is no view bag, the name escapes that folder, or the
        /// file does not exist.
        /// </summary>
        [Authorize]
        [HttpPost]
        public QuaviZo.sources.headTELREVEXTheme getTheme(string theme)
        {
            myViewBag v;

            // The view bag is only tested for presence here; its contents are not used, but a
            // missing session still blocks the theme.
            v = getViewBag(false);
            if (v == null)
            {
                AjouteDebug("getRealEstateAgencies viewbag is null");
                return null;
            }

            string name1;

            // The theme name is appended raw, so a value such as "../x" would point outside the
            // themes folder until the next check resolves it.
            name1 = mediasDir + "misc/webaccessThemes/" + theme;

            // isInsideFolder resolves the combined path, so "../../secret.xml" normalises to a
            // location outside misc/webaccessThemes and the request ends with null before any disk
            // read.
            if (!isInsideFolder(mediasDir + "misc/webaccessThemes/", name1))
            {
                AjouteDebug("getTheme invalid theme " + theme);
                return null;
            }

            // A name that passes the folder check but has no file behind it also yields null,
            // indistinguishable to the caller from a rejected name.
            if (File.Exists(name1))
            {
                headTELREVEXTheme ht = new headTELREVEXTheme();
                return ht.load(name1);
            }

            return null;
        }

        /// <summary>
        /// Returns the agency entries from immoList.xml in the user's configured web-access folder,
        /// or null on any missing configuration, file or parse failure.
        /// </summary>
        [Authorize]
        [HttpGet]
        public IEnumerable<immoListElt> getRealEstateAgencies()
        {
            myViewBag v;

            v = getViewBag(false);
            if (v == null)
            {
                AjouteDebug("getRealEstateAgencies viewbag is null");
                return null;
            }

            // Both settings must be set: an empty folder string or a zero webAccessval2 counts as
            // unconfigured and stops the call before any path is built.
            if (v.telrevexUser.webAccessS5 == "" || v.telrevexUser.webAccessval2 == 0)
            {
                AjouteDebug("getRealEstateAgencies bad config");
                return null;
            }

            string name1;
            // The file name is fixed and appended to the configured folder, so no client input
            // enters this path and no folder check is needed.
            name1 = v.telrevexUser.webAccessS5 + @"\immoList.xml";
            if (!File.Exists(name1))
            {
                AjouteDebug("getRealEstateAgencies cannot find " + name1);
                return null;
            }
            immoList l = new immoList();
            // load returns a new instance rather than filling l, so its result must be reassigned;
            // a null result means the XML could not be read.
            l = l.load(name1);
            if (l == null)
            {
                AjouteDebug("getRealEstateAgencies cannot load " + name1);
                return null;
            }
            return l.elts;
        }

        /// <summary>
        /// Returns the ad items of one agency, read from immospiAndroid.xml inside that agency's
        /// subfolder of the configured web-access folder.
        /// </summary>
        [Authorize]
        [HttpGet]
        public IEnumerable<braralinSeLogerItem> getRealEstateAds(string agency)
        {
            myViewBag v;

            v = getViewBag(false);
            if (v == null)
            {
                AjouteDebug("getRealEstateAds viewbag is null");
                return null;
            }
            if (v.telrevexUser.webAccessS5 == "" || v.telrevexUser.webAccessval2 == 0)
            {
                AjouteDebug("getRealEstateAds bad config");
                return null;
            }

            string name1;
            // The agency value comes from the query string and is joined between backslashes, e.g.
            // folder "D:\web" and agency "a1" give "D:\web\a1\immospiAndroid.xml".
            name1 = v.telrevexUser.webAccessS5 + @"\"+ agency +@"\immospiAndroid.xml";

            // Rejects agency values that resolve outside the configured folder; "..\other" would
            // resolve to a sibling of D:\web and return null.
            if (!isInsideFolder(v.telrevexUser.webAccessS5, name1))
            {
                AjouteDebug("getRealEstateAds invalid agency " + agency);
                return null;
            }

            if (!File.Exists(name1))
            {
                AjouteDebug("getRealEstateAds find " + name1);
                return null;
            }
            AjouteDebug("getRealEstateAds load " + name1);
            braralinSeLoger l = new braralinSeLoger();
            l = l.load(name1);
            if (l == null)
            {
                AjouteDebug("getRealEstateAds cannot load " + name1);
                return null;
            }
            // The load error text is logged even on success, and the items are returned regardless
            // of its content.
            AjouteDebug("getRealEstateAds load error= " + l.error);
            return l.Items;
        }


        /// <summary>
        /// Maps a virtual or local file name to a server path and returns its PDF page count, or -1
        /// when the name is unmapped, escapes its base folder, is missing, or cannot be opened as a
        /// PDF.
        /// </summary>
        [Authorize]
        [HttpGet]
        public int getPdfCount(string fileName)
        {
            try
            {
                string filePath;
                string fileName1="";
                bool found = false;
                string baseDir = null;

                // Cloud media names are translated by getLocalPath against mediasDir; the other
                // prefixes below are turned into paths by string replacement.
                if(fileName.StartsWith("TELREVEXCloud:/Medias/", StringComparison.InvariantCultureIgnoreCase))
                {
                    fileName1 = getLocalPath(mediasDir, fileName);
                    baseDir = mediasDir;
                    found = true;
                }

                // A path given under c:\braralin is rebased onto mediasDir by replacing that
                // leading folder.
                if (!found && fileName.StartsWith(@"c:\braralin\", StringComparison.InvariantCultureIgnoreCase))
                {
                    fileName1 = fileName.Replace(@"c:\braralin", mediasDir);
                    baseDir = mediasDir;
                    found = true;
                }

                // Slide names map onto tvtslideDir, with forward slashes turned into backslashes
                // and %20 decoded to spaces, e.g. "TELREVEXSlide:a/b%20c.pdf" becomes tvtslideDir
                // + "a\b c.pdf".
                if (!found && fileName.StartsWith(@"TELREVEXSlide:", StringComparison.InvariantCultureIgnoreCase))
                {
                    filePath = fileName.Replace("TELREVEXSlide:", tvtslideDir);
                    filePath = filePath.Replace("/", @"\");
                    fileName1 = filePath.Replace(@"%20", " ");
                    baseDir = tvtslideDir;
                    found = true;
                }

                // Same mapping as the slide prefix, but for full slide URLs beginning with
                // tvtslideURL.
                if (!found && fileName.StartsWith(tvtslideURL, StringComparison.InvariantCultureIgnoreCase))
                {
                    filePath = fileName.Replace(tvtslideURL, tvtslideDir);
                    filePath = filePath.Replace("/", @"\");
                    fileName1 = filePath.Replace(@"%20", " ");
                    baseDir = tvtslideDir;
                    found = true;
                }

                // The containment check runs only when a prefix matched; otherwise fileName1 is
                // still "", File.Exists("") is false and the method returns -1 on the next check.
                if (found && !isInsideFolder(baseDir, fileName1))
                {
                    AjouteDebug("getPdfCount: invalid path " + fileName);
                    return -1;
                }

                // Both an unmapped name and a missing mapped file end here with -1, the same value
                // used for errors, so callers cannot tell them apart.
                if (!(File.Exists(fileName1)))
                {
                    AjouteDebug("getPdfCount: local file not found " + fileName1);
                    return -1;
                }
                AjouteDebug("getPdfCount: local file " + fileName1);

                // The DevExpress processor is disposed by the using block once the page count is
                // read, releasing the loaded document before returning.
                using (DevExpress.Pdf.PdfDocumentProcessor wordProcessor = new DevExpress.Pdf.PdfDocumentProcessor())
                {
                    wordProcessor.LoadDocument(fileName1, true);

                    var info = wordProcessor.Document;
                    int count = info.Pages.Count;

                    AjouteDebug("getPdfCount: count= " + count);
                    return count;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getPdfCount error: " + e.Message);
            }
            // Reached only after an exception was caught and logged; any load or parse failure of
            // the PDF lands here.
            return -1;
        }

        /// <summary>
        /// Returns true when path, once fully resolved, lies strictly under baseDir; an empty path
        /// is always false and an empty base means the current directory.
        /// </summary>
        private static bool isInsideFolder(string baseDir, string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // Appending a separator keeps sibling folders with a shared prefix apart: base
            // "C:\media" becomes "C:\media\", so "C:\media2\x" no longer matches.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            // GetFullPath collapses "." and ".." segments, so "C:\media\a\..\..\x" resolves to
            // "C:\x" and fails the prefix test.
            string fullPath = Path.GetFullPath(path);
            // Comparison ignores case, matching how Windows treats file names; the base folder
            // itself (without a file part) does not match because of the added separator.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Normalises a client path: slashes become backslashes, %20 becomes a space, characters
        /// invalid in file names become '_', and ".." is stripped from each segment; empty or null
        /// input and any exception give "".
        /// </summary>
        public String sanitizeFilename(String source)
        {
            try
            {
                if (String.IsNullOrEmpty(source))
                {
                    return string.Empty;
                }
                // Only the literal %20 is decoded; other percent escapes stay as they are and
                // their '%' is kept since it is a valid file name character.
                string path = source.Replace("/", @"\").Replace("%20"," ");
                // A drive prefix such as "c:" is split off first because ':' is an invalid file
                // name character and would otherwise be replaced by '_'.
                bool pathStartWithLetter = path.Length > 1 && Char.IsLetter(path[0]) && path[1] == ':';
                String startPath = "";
                String targetPath = path;

                if (pathStartWithLetter)
                {
                    startPath = path.Substring(0, 2);
                    targetPath = path.Substring(2);
                }
                // Splitting with RemoveEmptyEntries drops leading and doubled separators, so
                // "\\a\\\b" yields just "a" and "b".
                string[] subPaths = targetPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < subPaths.Length; i++)
                {
                    if (string.IsNullOrEmpty(subPaths[i])) { continue; }
                    char[] invalidChars = Path.GetInvalidFileNameChars();
                    // Each character listed by Path.GetInvalidFileNameChars is replaced by '_',
                    // e.g. "a?b" becomes "a_b".
                    subPaths[i] = new string((subPaths[i])
                        .Select(m => invalidChars.Contains(m) ? '_' : m)
                        .ToArray());
                    // Removing ".." empties a pure parent segment; "c:/a%20b/../x.png" becomes
                    // "c:\a b\..\x.png", then "c:\a b\\x.png", so traversal no longer climbs.
                    subPaths[i] = subPaths[i].Replace("..", "");
                }
                string modifiedPath = string.Join("\\", subPaths);
                if (pathStartWithLetter)
                {
                    // The drive is rejoined with a backslash; a path without a drive comes back
                    // with no leading separator.
                    modifiedPath = startPath + "\\" + modifiedPath;
                }
                return modifiedPath;
            }
            catch (Exception) { }
            // Reached only when an exception was swallowed; the caller receives an empty string,
            // the same as for empty input.
            return "";
        }

        /// <summary>
        /// Logs into another cloud named cloud, using credentials listed in coffres.xml, and
        /// returns that credential entry with its token set, or null on failure.
        /// </summary>
        public coffreCredential connectToOtherCloud(myViewBag v, string cloud, ref string error)
        {
            try
            {
                // The credentials file lives in BraraLinDir; if it is absent the method returns
                // null and leaves error unchanged.
                string name1 = BraraLinDir + @"\coffres.xml";

                if (!File.Exists(name1))
                {
                    AjouteDebug("connectToOtherCloud Error1");
                    return null;
                }

                coffreCredentialsHead cch = new coffreCredentialsHead();
                // load returns a fresh instance; a null result, a null list or an empty list are
                // all treated as the same failure.
                cch = cch.load(name1);

                if ((cch == null) || (cch.coffres == null) || (cch.coffres.Count == 0))
                {
                    AjouteDebug("connectToOtherCloud Error2");
                    return null;
                }

                coffreCredential coffre = null;
                // The first entry whose name equals cloud exactly, with case-sensitive ordinal
                // comparison, is used; later duplicates are ignored.
                for (int i = 0; i < cch.coffres.Count; i++)
                {
                    if (cch.coffres[i].name == cloud)
                    {
                        coffre = cch.coffres[i];
                        break;
                    }
                }
                if (coffre == null)
                {
                    AjouteDebug("connectToOtherCloud Error3");
                    return null;
                }

                //
                // Create a request 
                //
                string url = coffre.url + "/LoginS";
                WebRequest request = WebRequest.Create(url);


                request.ContentType = "application/json";

                request.Headers[HttpRequestHeader.AcceptEncoding] = "UTF-8";
                request.Headers[HttpRequestHeader.ContentEncoding] = "UTF-8";
                request.Headers["x-li-format"] = "json";
                request.Method = "POST";

                // The body carries the stored user and password as command1 and command2, built by
                // plain concatenation into a JSON-style object literal.
                string data = "{command1: '" + coffre.user + "', command2: '" + coffre.password + "'}";
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(data.ToString());
                    streamWriter.Flush();
                    streamWriter.Close();

                    streamWriter.Dispose();
                }

                // GetResponse throws on HTTP error statuses and network failures; the catch below
                // turns these into a null return with error set to the message.
                var httpResponse = request.GetResponse();
                var streamResponse = httpResponse.GetResponseStream();
                StreamReader reader = new StreamReader(streamResponse, Encoding.UTF8);
                String streamResult = reader.ReadToEnd();
                reader.Close();

                webApiToken p;

                p = new webApiToken();
                // A body of "null" deserialises to null and reaches the "cannot get token" branch;
                // a response without a Token field yields an object whose token is null.
                p = Newtonsoft.Json.JsonConvert.DeserializeObject<webApiToken>(streamResult);

                if (p != null)
                {
                    string token;

                    token = p.Token;
                    // The token is written into the credential object loaded above, and that same
                    // object is returned to the caller.
                    coffre.token = token;
                    return coffre;
                }
                else
                {
                    error = "cannot get token";
                }


            }
            catch (Exception e)
            {
                // Both the log line and error receive the exception message.
                AjouteDebug("sendCommandToWebaccess catch error: " + e.Message);
                error = e.Message;
            }
            return null;
        }

        /// <summary>
        /// Not exposed as an endpoint; sends a request with the given HTTP method to URL, writes
        /// the response body to FilePath, and returns the response's ContentLength or 0 after any
        /// exception.
        /// </summary>
        [NonAction]
        public Int64 downloadFileMethod(String Method, String URL, String FilePath, String token)
        {
            Int64 bytesWritten = 0;
            try
            {
                AjouteDebug("downloadFileWithGetMethod URL=" + URL + " FilePath=" + FilePath);
                // Create a new 'HttpWebRequest' Object to the mentioned URL.
                WebRequest WReq = WebRequest.Create(URL);
                WReq.Method = Method;

                // The bearer header is added only for a non-empty token, so anonymous downloads
                // send no Authorization header.
                if (token != null && token != "")
                WReq.Headers["Authorization"] = "Bearer " + token;
                WReq.ContentType = "application/octet-stream";

                WebResponse objResponse = WReq.GetResponse();
                if (objResponse == null)
                {
                    AjouteDebug("downloadFileWithGetMethod objResponse is null");
                }
                else
                {

                    var stream = objResponse.GetResponseStream();
                    if (stream == null)
                    {
                        AjouteDebug("downloadFileWithGetMethod ResponseStream is null");
                    }
                    else
                    {
                        AjouteDebug("downloadFileWithGetMethod length=" + objResponse.ContentLength);
                        // The buffer is sized to the advertised ContentLength; a response of
                        // unknown length (-1) makes this allocation throw, which the catch turns
                        // into a return of 0.
                        byte[] buffer = new byte[objResponse.ContentLength];
                        AjouteDebug("downloadFileWithGetMethod P1");


                        BinaryReader readStream = new BinaryReader(stream);
                        AjouteDebug("downloadFileWithGetMethod P2");
                        if (readStream == null)
                        {
                            AjouteDebug("downloadFileWithGetMethod readStream  is null");
                        }
                        else
                        {
                            AjouteDebug("downloadFileWithGetMethod P3");

                            // FileMode.Create overwrites any existing file at FilePath, so a
                            // failed download can leave a truncated file behind.
                            var fileToWrite = new FileStream(FilePath, FileMode.Create, FileAccess.Write);
                            if (fileToWrite == null)
                            {
                                AjouteDebug("downloadFileWithGetMethod fileToWrite is null");
                            }
                            else
                            {
                                int bytesRead = 0;
                                int totalRead = 0;

                                bool done = false;

                                while (done == false)
                                {
                                    // Each read may return fewer bytes than requested; every chunk
                                    // is written from offset 0 of the same buffer before the next
                                    // read reuses it.
                                    bytesRead = readStream.Read(buffer, 0, Convert.ToInt32(objResponse.ContentLength));
                                    fileToWrite.Write(buffer, 0, bytesRead);
                                    totalRead += bytesRead;
                                    // The loop stops when the advertised length has been reached
                                    // or the stream reports end with a read of 0 bytes.
                                    if (totalRead == objResponse.ContentLength || bytesRead == 0)
                                    {
                                        done = true;
                                    }
                                }
                                fileToWrite.Close();
                                // The value returned is ContentLength as reported by the server,
                                // not totalRead, so callers see the advertised size.
                                bytesWritten = objResponse.ContentLength;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception resets the result to 0, which callers use as the failure signal.
                bytesWritten = 0;
                AjouteDebug("downloadFileWithGetMethod Exception error:" + e.Message);
            }
            AjouteDebug("downloadFileWithGetMethod bytesWritten=" + bytesWritten);
            return bytesWritten;
        }



        /// <summary>
        /// Logs into the cloud named "prod7", then downloads one fixed media file from it through
        /// that cloud's getFile2 endpoint into a local temporary file.
        /// </summary>
        [Authorize]
        [HttpPost]
        public string testDownload(myViewBag v)
        {
            try
            {
                AjouteDebug("testDownload ");
                string error = "";
                // The cloud name must match a name entry in coffres.xml exactly for
                // connectToOtherCloud to succeed.
                string cloud = "prod7";

                var cc= connectToOtherCloud(v, cloud, ref error);
                AjouteDebug("testDownload cc=" + cc);
                if (cc != null)
                {
                    string token = cc.token;

                    string url = cc.url;


                    // The query asks for the full file, with thumb=false and nocache=false,
                    // mirroring the parameters of getFile2 in this controller.
                    url += "/getFile2?fileName=TELREVEXCloud:/medias/videos/demo/1.png&thumb=false&nocache=false";

                    string FilePath = @"c:\temp\1.png";
                    // The byte count returned by the download is not checked, so a failed download
                    // still ends with "".
                    downloadFileMethod("GET", url, FilePath, token);
                }
                else
                {
                    AjouteDebug("cannot get token from " + cloud);
                }

            }
            catch (Exception e)
            {
                AjouteDebug("testDownload catch error: " + e.Message);
                return "error:" + e.Message;
            }
            // Returns "" both after a download and when no token was obtained; only an exception
            // produces an "error:" string.
            return "";
        }

        /// <summary>
        /// This API function permits to get a file content
        /// </summary>
        /// <param name="fileName">The file name parameter</param>
        /// <returns>The http response containing the file content</returns>
        [Authorize]
        [HttpGet]
        public HttpResponseMessage getFile2(String fileName, bool thumb, bool nocache = false, bool modeBis = false)
        {

            // Maps the virtual name to a local path, checks that the caller may read it,
            // optionally swaps in a thumbnail, then returns the bytes, or with modeBis a URL to a
            // copied file.
            AjouteDebug("getFile2: " + fileName + " thumb: " + thumb);
            try
            {
                string filePath;
                string fileName1 = "";
                bool found = false;
                bool authorized = false;

                // A name of the form "TELREVEXCloud:(x)rest" is rewritten to "TELREVEXCloud:/rest"
                // by cutting at the first ')', e.g. "TELREVEXCloud:(a)Medias/v.png" becomes
                // "TELREVEXCloud:/Medias/v.png".
                if (fileName.StartsWith("TELREVEXCloud:(", StringComparison.InvariantCultureIgnoreCase))
                {
                    int pos = fileName.IndexOf(')');
                    if (pos != -1)
                    {
                        fileName = "TELREVEXCloud:/" + fileName.Substring(pos + 1);
                    }
                }


                // Both spellings, with and without a slash after the colon, map the remainder
                // under mediasDir, e.g. "TELREVEXCloud:Medias/videos/a%20b.png" becomes mediasDir
                // + "\videos\a b.png".
                if (!found && fileName.StartsWith(@"TELREVEXCloud:Medias/", StringComparison.InvariantCultureIgnoreCase))
                {
                    filePath = mediasDir + @"\" + fileName.Substring(@"TELREVEXCloud:Medias/".Length);
                    filePath = filePath.Replace("/", @"\");
                    fileName1 = filePath.Replace(@"%20", " ");
                    found = true;
                }
                
                if (!found && fileName.StartsWith(@"TELREVEXCloud:/Medias/", StringComparison.InvariantCultureIgnoreCase))
                {
                    filePath = mediasDir + @"\" + fileName.Substring(@"TELREVEXCloud:/Medias/".Length);
                    filePath = filePath.Replace("/", @"\");
                    fileName1 = filePath.Replace(@"%20", " ");
                    found = true;
                }

                // Paths under c:\braralin are rebased onto mediasDir and still go through the
                // per-folder check below.
                if (!found && fileName.StartsWith(@"c:\braralin\", StringComparison.InvariantCultureIgnoreCase))
                {
                    fileName1 = fileName.Replace(@"c:\braralin", mediasDir);
                    found = true;
                }

                // Slide files map onto tvtslideDir and set authorized, which skips the
                // company-folder check entirely.
                if (!found && fileName.StartsWith(@"TELREVEXSlide:", StringComparison.InvariantCultureIgnoreCase))
                {
                    filePath = fileName.Replace("TELREVEXSlide:", tvtslideDir);
                    filePath = filePath.Replace("/", @"\");
                    fileName1 = filePath.Replace(@"%20", " ");
                    found = true;
                    authorized = true;
                }

                if (!found && fileName.StartsWith(tvtslideURL, StringComparison.InvariantCultureIgnoreCase))
                {
                    filePath = fileName.Replace(tvtslideURL, tvtslideDir);
                    filePath = filePath.Replace("/", @"\");
                    fileName1 = filePath.Replace(@"%20", " ");
                    found = true;
                    authorized = true;
                }

                // Names matching none of the prefixes are refused with 404 rather than 403.
                if (!found)
                {
                    AjouteDebug("getFile2 not authorized for " + fileName);
                    return Request.CreateResponse<String>(HttpStatusCode.NotFound, "not Authorized");
                }

                // Sanitising after mapping removes ".." segments and invalid characters before the
                // path is compared with mediasDir.
                fileName1 = sanitizeFilename(fileName1);
                // verifie que l'on peut accéder a ce fichier. 

                if (!thumb && !File.Exists(fileName1))
                {
                    return Request.CreateResponse<String>(HttpStatusCode.NotFound, "File not found.");
                }


                // Everything not mapped from slides must sit under mediasDir, and the first folder
                // below it decides whether and how access is checked.
                if (!authorized)
                {
                    // verifie que ce fichier est bien dans le repertoire de la société
                    try
                    {
                        // The prefix test is case-sensitive and exact, so the sanitised path must
                        // begin with mediasDir written the same way.
                        if (!(fileName1.StartsWith(mediasDir)))
                        {
                            AjouteDebug("getFile2 not authorized1 for " + fileName1);
                            return Request.CreateResponse<String>(HttpStatusCode.NotFound, "not Authorized");
                        }
                        // Skips mediasDir plus one separator; with mediasDir "D:\m" and file
                        // "D:\m\videos\demo\1.png", s is "videos\demo\1.png" and rep becomes
                        // "videos".
                        String s = fileName1.Substring(mediasDir.Length+1);
                        String rep = "";
                        int pos = s.IndexOf('\\');
                        if (pos == -1)
                        {
                            AjouteDebug("getFile2 not authorized2 for " + fileName1);
                            return Request.CreateResponse<String>(HttpStatusCode.NotFound, "not Authorized");
                        }
                        // A file directly in mediasDir has no separator in s and was refused
                        // above; rep is lowercased so folder names match whatever their case.
                        rep = s.Substring(0, pos).ToLower();

                        bool ok = false;

                        myViewBag v = getViewBag(false);
                        if (v == null)
                        {
                            AjouteDebug("getFile2 no viewbag");
                            return Request.CreateResponse<String>(HttpStatusCode.NotFound, "not Authorized");
                        }

                        // Fonts are readable by any authenticated caller with a view bag.
                        if (!ok && rep == "fonts")
                        {
                            ok = true;
                        }

                        // The groups and schedules folders are always refused through this
                        // endpoint.
                        if (!ok && rep == "groups")
                        {
                            AjouteDebug("getFile2 a malicious user wants a group: " + fileName);
                            return Request.CreateResponse<String>(HttpStatusCode.NotFound, "not Authorized");
                        }

                        if (!ok && rep == "schedules")
                        {
                            AjouteDebug("getFile2 a malicious user wants a schedule: " + fileName);
                            return Request.CreateResponse<String>(HttpStatusCode.NotFound, "not Authorized");
                        }

                        // ok only keeps later branches from running; it is not read after them, so
                        // a first folder named none of these continues to the response.
                        if (!ok && rep == "videos")
                        {
                            // Drops "videos\" so the media check receives a name relative to the
                            // videos folder, e.g. "demo\1.png".
                            s = s.Substring(rep.Length + 1);
                            // find directory

                            if (verifyIfUserCanAccessMedia(v, s, 0, false, null,false) == null)
                            {
                                AjouteDebug("getFile2 verifyIfUserCanAccessMedia not authorize! for " + fileName);
                                return Request.CreateResponse<String>(HttpStatusCode.NotFound, "not Authorized");
                            }
                            ok = true;
                        }

                        // For misc, subfolder files are checked by kind: databases entries go
                        // through the media check, booking is refused, other subfolders and files
                        // directly in misc are allowed.
                        if (!ok && rep == "misc")
                        {
                            // Substring(5) skips "misc\", leaving e.g. "databases\db1\x.xml";
                            // lowercasing here means the name passed to the media check is
                            // lowercase.
                            String s1 = s.Substring(5).ToLower();
                            pos = s1.IndexOf('\\');
                            if (pos != -1)
                            {
                                if (s1.StartsWith("databases"))
                                {
                                    // Substring(10) skips "databases\", so "databases\db1\x.xml"
                                    // becomes "db1\x.xml" for the check with mode 5.
                                    s = s1.Substring(10);
                                    
                                    // find media item in database
                                    if (verifyIfUserCanAccessMedia(v, s, 5, false, null, false) == null)
                                    {
                                        AjouteDebug("getFile2 verifyIfUserCanAccessMedia not authorize! for " + fileName);
                                        return Request.CreateResponse<String>(HttpStatusCode.NotFound, "not Authorized");
                                    }
                                }
                                // Refused through this endpoint.
                                if (s1.StartsWith("booking"))
                                {
                                    AjouteDebug("getFile2 a malicious user wants " + fileName);
                                    return Request.CreateResponse<String>(HttpStatusCode.NotFound, "not Authorized");
                                }
                            }

                            ok = true;
                        }
                    }
                    catch (Exception e)
                    {
                        AjouteDebug("getFile2 exception for " + fileName + " error=" + e.Message);
                        return Request.CreateResponse<String>(HttpStatusCode.NotFound, "not Authorized");
                    }
                }
                // For thumbnails, the requested file is replaced by its generated preview, tried
                // in order: the per-file temp name, the directory temp name, then for .xml items a
                // .jpg in a sibling temp folder.
                if (thumb)
                {
                    AjouteDebug("getFile2: ask thumbnail1=" + fileName1);
                    // A missing thumbnail is not generated here; each fallback only looks for an
                    // existing file.
                    string thumbname = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteVideoTempName(fileName1);
                    AjouteDebug("getFile2: ask thumbnail=" + fileName1);
                    if (!(File.Exists(thumbname)))
                    {
                        AjouteDebug("getFile2: ask thumbnail2 " + thumbname);
                        thumbname = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteVideoDirTempName(fileName1);
                        if (!(File.Exists(thumbname)))
                        {
                            AjouteDebug("getFile2: ask thumbnail3" + thumbname);
                            // The extension test is case-sensitive, so ".XML" takes the not-found
                            // branch.
                            if (Path.GetExtension(fileName1) == ".xml")
                            {
                                // Replace removes every ".xml" in the path, not only the
                                // extension.
                                fileName1 = fileName1.Replace(".xml", "");
                                AjouteDebug("getFile2: ask thumbnail4 filePath =" + fileName1);
                                String newFileName = "";
                                int p = fileName1.LastIndexOf('\\');

                                // Rebuilds the name inside a temp subfolder, e.g.
                                // "D:\m\misc\databases\db1\item.xml" gives
                                // "D:\m\misc\databases\db1\temp\item.jpg".
                                String path = fileName1.Substring(0, p);

                                path += @"\temp";
                                newFileName = path + @"\" + fileName1.Substring(p + 1);
                                newFileName += ".jpg";
                                AjouteDebug("getFile2: ask thumbnail4 filePath =" + newFileName);
                                if (File.Exists(newFileName))
                                {
                                    thumbname = newFileName;
                                }
                                else
                                {
                                    return Request.CreateResponse<String>(HttpStatusCode.NotFound, "File not found.");
                                }

                            }
                            else
                            {
                                return Request.CreateResponse<String>(HttpStatusCode.NotFound, "File not found.");
                            }
                        }
                    }
                    fileName1 = thumbname;
                    AjouteDebug("getFile2: ask thumbnail=" + fileName1);
                }

                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);

                // modeBis copies the file under a random name and returns its address as text
                // instead of the file bytes.
                if(modeBis)
                {
                    // Only the last group of the GUID, 12 hexadecimal characters, is kept as the
                    // new file name.
                    Guid uniqueGuid = Guid.NewGuid();
                    string newFilename = uniqueGuid.ToString();
                    // le GUID est du type 66c94308-dbf1-44a3-9ff2-d333189e5d68
                    // il faut recuperer la partie apres le dernier -       
                    int pos = newFilename.LastIndexOf('-');
                    if(pos != -1)
                    {
                        newFilename = newFilename.Substring(pos+1);
                    }

                    myViewBag v = getViewBag(false);
                    if (v != null)
                    {
                        // The copy goes under the bis folder of mediasDir, keeping the source
                        // extension, and overwrites any file of the same name.
                        string newFilePath = mediasDir +@"bis\"+newFilename + Path.GetExtension(fileName1);
                        creeTousDirectory(newFilePath);
                        File.Copy(fileName1, newFilePath, true);

                        // The returned text is built from mediasURL, then has forward slashes
                        // turned into backslashes and %20 decoded, so the client receives a
                        // backslash-separated form of that address.
                        newFilePath = mediasURL + "bis/" + newFilename + Path.GetExtension(fileName1);
                        newFilePath = newFilePath.Replace("/", @"\");
                        newFilePath = newFilePath.Replace(@"%20", " ");
                        result.Content = new StringContent(newFilePath);
                        result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
                    } else
                    {
                        return Request.CreateResponse<String>(HttpStatusCode.NotFound, "not found");
                    }
                }
                else
                {


                    // The whole file is read into memory and sent as application/octet-stream
                    // whatever its real type.
                    byte[] bytFile = File.ReadAllBytes(fileName1);

                    if (bytFile == null) throw new HttpResponseException(HttpStatusCode.NotFound);

                    result.Content = new ByteArrayContent(bytFile);
                    result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                }
                // The extension comes from the served path, which in thumbnail mode is the
                // thumbnail's; json, xml and txt files, or nocache, get no caching headers.
                string extension = Path.GetExtension(fileName1);
                if ((extension == ".json" || extension == ".xml" || extension == ".txt") || nocache)
                {
                }
                else
                {
                    var fileinfo = new FileInfo(fileName1);
                    // The ETag is the last-write time rendered with ToLongTimeString, so it
                    // changes when the file's write time changes.
                    result.Headers.ETag = new System.Net.Http.Headers.EntityTagHeaderValue("\"" + fileinfo.LastWriteTime.ToLongTimeString() + "\"");
                    try
                    {
                        result.Content.Headers.LastModified = fileinfo.LastWriteTime;
                    }
                    catch (Exception) { AjouteDebug("getFile2 !!!!!!!!!!!"); }

                    // Other files may be cached by any cache for one day.
                    result.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue()
                    {
                        Public = true,
                        MaxAge = new TimeSpan(1, 0, 0, 0)
                    };
                }
                return result;
            } catch (Exception e)
            {
                AjouteDebug("getFile2 for " + fileName + " error: " + e.Message);
            }
            // Reached only after an exception in the main block; the caller then sees a plain 404.
            throw new HttpResponseException(HttpStatusCode.NotFound);
        }
        /// <summary>
        /// Replaces an image file with a version of at most 256x256 pixels, saved as PNG for .png
        /// names and JPEG otherwise; on any error the original file is left as written and the
        /// error is only logged.
        /// </summary>
        private void verifieTailleThumbnail(String thumbname)
        {
            try
            {
                int maxWidth = 256;
                int maxHeight = 256;

                // The bitmap is produced by WindowsThumbnailProvider from the file itself, then
                // saved back over the same path.
                Bitmap b = WindowsThumbnailProvider.GetThumbnail(thumbname, maxWidth, maxHeight, ThumbnailOptions.None);

                String extension = Path.GetExtension(thumbname);

                // The extension test is case-sensitive; ".PNG" would be re-encoded as JPEG under
                // the same name.
                if (extension == ".png")
                {
                    b.Save(thumbname, System.Drawing.Imaging.ImageFormat.Png);
                }
                else
                {
                    b.Save(thumbname, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                b.Dispose();
            }
            catch (Exception e)
            {
                AjouteDebug("createMediaItemAndBuildThumbnail Exception error:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// Stores, replaces or removes the thumbnail of a media item sent as a base64 data URL;
        /// returns "" on success and an "error:" string otherwise.
        /// </summary>
        [Authorize]
        [HttpPost]
        public string sendThumbnailForMedia(TELREVEXThumbnail thumb)
        {
            try
            {
                if (thumb == null)
                {
                    AjouteDebug("sendThumbnailForMedia thumb is null");
                    return "error:thumb is null";
                }
                // A non-positive id is refused, although the message returned speaks of a database
                // name.
                if (thumb.id <= 0)
                {
                    AjouteDebug("sendThumbnailForMedia id is null");
                    return "error:databaseName is null or empty";
                }

                if (thumb.base64 == null || thumb.base64 == "")
                {
                    AjouteDebug("sendThumbnailForMedia base64 is null or empty!");
                    return "error:base64 is null or empty!";
                }
                myViewBag v = getViewBag(false);
                if (v == null) return "error: viewbag not found";

                // The media id is turned into a name relative to the videos folder; trailing
                // backslashes are removed so directory names end cleanly.
                string origName = getFullMediaItemName1(v, thumb.id,"");

                origName = origName.TrimEnd('\\');

                AjouteDebug("sendThumbnailForMedia origName=" + origName);

                // The caller must have access to the item before any file is deleted or written.
                if (verifyIfUserCanAccessMedia(v, origName, 0, true, null,true) == null)
                {
                    AjouteDebug("sendThumbnailForMedia not authorized for ID=" + thumb.id + " name=" + origName);
                    return "error: not authorized";
                }

                string filename = origName;

                // Sanitising the full path strips ".." and invalid characters before the temp
                // folder name is derived from it.
                string metadataFile = mediasDir + @"\videos\" + filename;
                metadataFile = sanitizeFilename(metadataFile);

                string thumbname = "";
                string thumbnamejpg = "";

                // dirType 1 marks a directory item: its thumbnail is named after the folder
                // itself, and bit 2 of var5 records whether a custom thumbnail exists.
                if (thumb.dirType == 1)
                {
                    thumbname = Path.GetDirectoryName(metadataFile) + @"\temp\" + Path.GetFileNameWithoutExtension(filename) + ".png";
                    thumbnamejpg = thumbname.Replace(".png", ".jpg");
                    // mettre a jour le champ qui indique la directory
                    QuaviZo.sources.MediaItems mi;
                    // The item record is reloaded by company and id so the flag can be updated in
                    // the database.
                    mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, thumb.id);
                    if (mi != null)
                    {
                        // putArgument runs before var5 is read and faitArgument after it changes,
                        // then updateModifsMediaItems saves; the update is skipped when the bit
                        // already has the wanted value.
                        mi.putArgument();
                        if (thumb.delete == 1)
                        {
                            // Deleting clears bit 2 only if set; subtracting when clear would
                            // corrupt other bits of var5.
                            if ((mi.var5 & 2) == 2)
                            {
                                mi.var5 -= 2;
                                mi.faitArgument();
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(mi, 0);
                            }
                        }
                        else
                        {
                            // Adding 2 only when bit 2 is clear keeps repeated uploads from
                            // carrying into higher bits.
                            if (!((mi.var5 & 2) == 2))
                            {
                                mi.var5 += 2;
                                mi.faitArgument();
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(mi, 0);
                            }
                        }

                        AjouteDebug("sendThumbnailForMedia directory detected mi.var5=" + mi.var5 + " thumbname=" + thumbname);
                    }
                }
                else
                {
                    // File items encode their extension in the thumbnail name, e.g.
                    // "demo\clip.mp4" gives "...\videos\demo\temp\clip_mp4.png" and the matching
                    // .jpg.
                    String ex = Path.GetExtension(filename);
                    if (ex.StartsWith("."))
                    {
                        ex = ex.Substring(1);
                    }
                    thumbname = Path.GetDirectoryName(metadataFile) + @"\temp\" + Path.GetFileNameWithoutExtension(filename) + "_" + ex + ".png";
                    thumbnamejpg = thumbname.Replace(".png", ".jpg");
                }
                // Both formats are removed first so that only the newly sent one remains; a
                // missing file or failed delete is ignored.
                try
                {
                    File.Delete(thumbname);
                }
                catch
                {
                }
                try
                {
                    File.Delete(thumbnamejpg);
                }
                catch
                {
                }


                // With delete set, the method stops after removing the files and returns success.
                if (thumb.delete == 1) return "";
                AjouteDebug("sendThumbnailForMedia thumb=" + thumbname + " thumbjpg=" + thumbnamejpg);
                // Creates the temp folder if needed before any write.
                creeTousDirectory(thumbname);
                byte[] mybytes = null;
                try
                {
                    // "data:image/png;base64," is 22 characters, so Substring(22) leaves only the
                    // encoded bytes, written to the .png name.
                    if (thumb.base64.StartsWith("data:image/png;base64,"))
                    {
                        thumb.base64 = thumb.base64.Substring(22);
                        mybytes = Convert.FromBase64String(thumb.base64);
                        if (mybytes != null)
                        {
                            File.WriteAllBytes(thumbname, mybytes);
                            AjouteDebug("sendThumbnail2 OK to save file " + thumbname + " for " + mybytes.Length);
                            verifieTailleThumbnail(thumbname);
                            return "";
                        }
                        else
                        {
                            AjouteDebug("sendThumbnailForMedia cannot convert base64 string!");
                            return "error: cannot convert base64 string!";
                        }

                    }
                    else
                    {
                        // JPEG data goes to the .jpg name; the prefix is 23 characters with "jpeg"
                        // and 22 with "jpg".
                        if (thumb.base64.StartsWith("data:image/jpg;base64,") || thumb.base64.StartsWith("data:image/jpeg;base64,"))
                        {
                            if (thumb.base64.StartsWith("data:image/jpeg;base64,"))
                            {
                                thumb.base64 = thumb.base64.Substring(23);
                            }
                            else
                            {
                                thumb.base64 = thumb.base64.Substring(22);
                            }
                            // Invalid base64 makes FromBase64String throw, and the inner catch
                            // returns "error:" with the message.
                            mybytes = Convert.FromBase64String(thumb.base64);
                            if (mybytes != null)
                            {
                                File.WriteAllBytes(thumbnamejpg, mybytes);
                                verifieTailleThumbnail(thumbnamejpg);
                                AjouteDebug("sendThumbnailForMedia OK2 to save file");
                                return "";
                            }
                            else
                            {
                                AjouteDebug("sendThumbnailForMedia cannot convert base64 string!");
                                return "error: cannot convert base64 string!";
                            }
                        }
                        else
                        {
                            // A payload beginning with "error" installs the default thumbnail from
                            // mediasDir under the .png name.
                            if (thumb.base64.StartsWith("error"))
                            {
                                String s1 = mediasDir + @"\defaultThumb.jpg";
                                File.Copy(s1, thumbname, true);
                                return "";
                            }
                            else
                            {
                                AjouteDebug("sendThumbnailForMedia string not start with base64 command");
                                AjouteDebug(thumb.base64);
                                return "error:string not start with base64 command";
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    // File and decoding failures are reported to the caller as "error:" followed
                    // by the exception message.
                    AjouteDebug("sendThumbnailForMedia  filename=" + thumbname + " exception= " + e.Message);
                    return "error:" + e.Message;
                }
            }
            catch (Exception e)
            {
                // Catches failures from the lookup and access steps before the write.
                AjouteDebug("sendThumbnailForMedia error: " + e.Message);
                return "error:" + e.Message;
            }
        }



    }
}
