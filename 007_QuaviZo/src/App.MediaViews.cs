using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// App members of the media views: new pages and media, their low-resolution copies, drag and drop, the media
    /// searches, the information sheets' fields and categories, the files of the server (choice, download, dates,
    /// designs), the uploader links and mails, and the text tools of the editors (spelling, translation).
    /// </summary>
    public partial class App
    {
        private static readonly HttpClient mediaHttp = new HttpClient();

        // ---------------------------------------------------------------- pages and media items

        /// <summary>Creates a page (e-design, type 4) in folder level (0: the folder selected in its tree) and opens it in the page editor.</summary>
        public void creePage(int level)
        {
            int id = creeMediaNomme(level, 4, "");
            if (id == 0) return;
            openPageEdit(1, "", true, id, false);
        }

        /// <summary>
        /// A media item of type (its file name.xml, the name asked, defaut offered) in folder level (0: the folder selected
        /// in the tree of its type), shown in that tree; 0 when the name is refused or the item not made.
        /// </summary>
        private int creeMediaNomme(int level, int type, string defaut)
        {
            if (level == 0) level = getSelectedLevel(type);
            if (level == 0) TVTMessageBox(TVT.getMessage(594));
            if (level == 0 || autoriseMediaElement(level)) return 0;
            AskOneString a = new AskOneString("BraraLin", TVT.getMessage(2404), defaut);
            a.Owner = Application.Current.MainWindow;
            a.ShowDialog();
            if (a.com != 1 || !valideNomDirectory(a.res, true)) return 0;
            if (chercheMediaItemIDFromName(a.res + ".xml", level) != 0)
            {
                TVTMessageBox(TVT.getMessage(835));
                return 0;
            }
            return createMediaItems(level, type, a.res, a.res + ".xml", 0, true);
        }

        /// <summary>
        /// Media Add URL / Facebook / Twitter / Cinema: a web page media (its TVTAwesomiumParams file among the videos, type
        /// 0; var1 4 a cinema listing, 0 a page) named as asked (defaut offered) in the folder selected in the videos tree,
        /// opened in its property page; 0 when none is made.
        /// </summary>
        public int creeMediaWeb(int var1, string defaut)
        {
            int id = creeMediaNomme(0, 1, defaut);
            if (id == 0) return 0;
            MediaItems mi = mil[id];
            mi.subtype = var1 == 4 ? "cinema" : "url";
            new TVTAwesomiumParams { var1 = var1 }.write(getFullName(id));
            updateModifsMediaItems(mi, true, false);
            finChangementPourMediaItem(0, 2, id, 4);
            W1.myLoadOnDemand1.myselectItem(mi);
            openProperties(4, 1, mi, 16);
            return id;
        }

        /// <summary>
        /// Queues the making of the low-resolution copy (and thumbnail) of a media item through an encoding job; its
        /// duration and size are set from the file when the job has run. With onlyIfMissing, nothing is queued when the
        /// copy exists and is newer than the media; force queues it again in any case.
        /// </summary>
        public void createLowResFile(MediaItems mei, bool force, bool onlyIfMissing)
        {
            if (mei == null || mei.dirType != 0) return;
            string source = getFullName(mei.compteur);
            if (source == "" || !TVT.isFileExist(source)) return;
            string low = lowResFileName(source);
            if (!force && onlyIfMissing && low != "" && File.Exists(low) && File.GetLastWriteTime(low) >= File.GetLastWriteTime(source)) return;
            int crypt = chercheSiDoitCrypterVideo(mei.compteur) ? 1 : 0;
            createNewJob(mei.compteur, source, getVideoThumbnailName(source), crypt == 1 ? 2 : 1, Path.GetDirectoryName(source), crypt);
        }

        /// <summary>The low-resolution copy of a media file: beside it in temp, the extension of the options (bufSX[3], mp4 when none).</summary>
        private string lowResFileName(string source)
        {
            string ext = TVT.tvt.tvto.bufSX[3];
            if (string.IsNullOrEmpty(ext)) ext = ".mp4";
            if (!ext.StartsWith(".")) ext = "." + ext;
            string dir = Path.GetDirectoryName(source) ?? "";
            return Path.Combine(dir, "temp", Path.GetFileNameWithoutExtension(source) + "_" + Path.GetExtension(source).TrimStart('.') + ext);
        }

        /// <summary>Sends a media file to the server again (client-server mode); elsewhere only its low-resolution copy is checked.</summary>
        public void reUpload(MediaItems mi)
        {
            if (mi == null) return;
            if (TVT.modeServer == 0 || TVT.modeServer == 3)
            {
                createLowResFile(mi, true, false);
                return;
            }
            transferClass t = new transferClass();
            t._sourceFilename = TVT.BraraLinLocalUserDirectory + "\\videos\\" + getFullName(mi.compteur, true, false);
            t._destFilename = getFullName(mi.compteur, true, false);
            t._mode = 1;
            t._afaire = 2; // upload
            t._lastModified = new FileInfo(t._sourceFilename).LastWriteTime;
            t._mustSetLastModified = true;
            t._mei = mi;
            t._typeSource = 1;
            openTransferWindow(new List<transferClass> { t });
        }

        /// <summary>
        /// Opens a web media item in the browser of the program (prive\dotNET\CefSharp, mode 1: on screen) to set its
        /// page; when it is closed, the item's picture is made again from the page.
        /// </summary>
        public void editAwesomium(MediaItems mei)
        {
            if (mei == null) return;
            string media = getFullName(mei.compteur);
            try
            {
                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
                info.FileName = "OffScreenViewer.exe";
                info.WorkingDirectory = TVT.BraraLinLocalDirectory + "\\prive\\dotNET\\CefSharp";
                info.Arguments = "\"" + media + "\" 1";
                info.UseShellExecute = true;
                System.Diagnostics.Process p = System.Diagnostics.Process.Start(info);
                if (p == null) return;
                p.WaitForExit();
                genereImagefromURL(media, getVideoThumbnailName(media), false);
                updateModifsMediaItems(mei, true, false);
                if (W1 != null) W1.changeNode(mei);
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("editAwesomium " + media + " error: " + e.Message);
            }
        }

        /// <summary>The size in pixels of a picture file (that of media item id when it knows it); 0 when it can't be read.</summary>
        public void getMediaInfoSize(string name, out int w, out int h, int id)
        {
            w = 0;
            h = 0;
            if (mil != null && mil.ContainsKey(id) && mil[id].sizex != 0 && mil[id].sizey != 0)
            {
                w = mil[id].sizex;
                h = mil[id].sizey;
                return;
            }
            try
            {
                if (string.IsNullOrEmpty(name) || !File.Exists(name)) return;
                using (FileStream fs = File.OpenRead(name))
                {
                    BitmapFrame f = BitmapDecoder.Create(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None).Frames[0];
                    w = f.PixelWidth;
                    h = f.PixelHeight;
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("getMediaInfoSize " + name + " error: " + e.Message);
            }
        }

        /// <summary>The media item (video library) of a dropped file, 0 when the file is not one of the library's.</summary>
        public int verifieMedia(ref string nom)
        {
            if (string.IsNullOrEmpty(nom) || !TVT.isFileExist(nom)) return 0;
            return getIDFromName(1, nom, false);
        }

        /// <summary>Copies the picture of media idSource (a .jpg) as the thumbnail of item idDest (thumbnails\[service_]id.jpg of the user directory).</summary>
        public void copyThumbnail(int idSource, int idDest)
        {
            try
            {
                string source = TVT.modeServer == 1 ? localCopyName(idSource) : getFullName(idSource);
                if (TVT.modeServer == 1 && !downloadFichierDepuisServer(idSource, 0)) return;
                string dest = TVT.BraraLinLocalUserDirectory + "\\thumbnails\\" + (serviceName == "" ? "" : serviceName + "_") + idDest + ".jpg";
                TVT.creeTousDirectory(dest);
                File.Copy(source, dest, true);
                if (mil.ContainsKey(idDest) && W1 != null) W1.changeNode(mil[idDest]);
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("copyThumbnail " + idSource + " -> " + idDest + " error: " + e.Message);
            }
        }

        /// <summary>
        /// Puts the database of folder id (its first database) in place of the one chosen (p.oldDatabaseLevel) in every
        /// design; unless silent, tells how many designs were changed.
        /// </summary>
        public void updateDatabases(int id, updateDatabasesParameters p, bool silent)
        {
            if (p == null || p.oldDatabaseLevel == 0 || !mil.ContainsKey(p.oldDatabaseLevel)) return;
            int newDb = premiereBase(id);
            if (newDb == 0 || newDb == p.oldDatabaseLevel) return;
            int count = 0;
            int total = 0;
            updateDesigns(0, getFullName(p.oldDatabaseLevel), getFullName(newDb), ref count, ref total);
            if (!silent) TVTMessageBox(count + " / " + total);
        }

        /// <summary>The first database (type 5 item) under folder id, searched in depth; 0 when it holds none.</summary>
        private int premiereBase(int id)
        {
            foreach (MediaItems m in mil.Values.Where(m => m.level == id && m.type == 5).OrderBy(m => m.dirType).ToList())
            {
                if (m.dirType == 0) return m.compteur;
                int r = premiereBase(m.compteur);
                if (r != 0) return r;
            }
            return 0;
        }

        // ---------------------------------------------------------------- drag and drop

        /// <summary>Drags the media of mdd from source, the picture image (else defaultImage) following the mouse.</summary>
        public void myDoDragDrop(UIElement source, myDragAndDropClass mdd, string image, string defaultImage)
        {
            string f = !string.IsNullOrEmpty(image) && TVT.isFileExist(image) ? image : defaultImage;
            myDoDragDrop(source, mdd, string.IsNullOrEmpty(f) || !TVT.isFileExist(f) ? null : getBitmapImage(f));
        }

        /// <summary>
        /// Drags the media of mdd from source (serialized under DataFormats.Serializable, as the drop targets read it),
        /// the picture shown over the window and following the mouse while it is dragged.
        /// </summary>
        public void myDoDragDrop(UIElement source, myDragAndDropClass mdd, ImageSource picture)
        {
            if (source == null || mdd == null) return;
            Window w = Window.GetWindow(source);
            UIElement root = w != null ? w.Content as UIElement : null;
            AdornerLayer layer = root != null ? AdornerLayer.GetAdornerLayer(root) : null;
            DefaultAdorner adorner = null;
            DragEventHandler follow = null;
            if (picture != null && layer != null)
            {
                Image img = new Image { Source = picture, Width = 100, Height = 75, Stretch = Stretch.Uniform };
                img.Measure(new Size(100, 75));
                img.Arrange(new Rect(0, 0, 100, 75));
                adorner = new DefaultAdorner(root, img, new Point(-10, -10), 0.7);
                adorner.IsHitTestVisible = false;
                layer.Add(adorner);
                follow = (s, e) => adorner.SetMousePosition(e.GetPosition(root));
                root.AddHandler(UIElement.PreviewDragOverEvent, follow, true);
            }
            try
            {
                DragSourceHelper.DoDragDrop(source, new Point(0, 0), DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link,
                    new KeyValuePair<string, object>(DataFormats.Serializable, TVT.SerializeObject(mdd)));
            }
            finally
            {
                if (adorner != null)
                {
                    root.RemoveHandler(UIElement.PreviewDragOverEvent, follow);
                    layer.Remove(adorner);
                }
            }
        }

        // ---------------------------------------------------------------- searches

        /// <summary>
        /// The media items whose name or title holds text (case ignored); filter 1 looks in everything: also their
        /// description and file name.
        /// </summary>
        public List<int> DoSimpleSearch(string text, int filter)
        {
            List<int> l = new List<int>();
            if (mil == null || string.IsNullOrEmpty(text)) return l;
            foreach (MediaItems m in mil.Values)
            {
                if (m.dirType != 0) continue;
                if (contient(m.name, text) || contient(m.title, text)
                    || (filter == 1 && (contient(m.description, text) || contient(m.realName, text))))
                    l.Add(m.compteur);
            }
            return l;
        }

        private static bool contient(string s, string text)
        {
            return s != null && s.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// The media items that meet every criterion (criterion 6: any value), each with one column a criterion (its
        /// value for the item). Criteria by _type: 1 title or name, 2 category, 3 description, 4 file name, 5 title,
        /// else a field of the information sheets (mChamps).
        /// </summary>
        public List<RechercheElementRes> DoSearch(List<RechercheElementInfo> criteria)
        {
            List<RechercheElementRes> l = new List<RechercheElementRes>();
            if (mil == null || criteria == null) return l;
            foreach (MediaItems m in mil.Values.Where(m => m.dirType == 0).ToList())
            {
                RechercheElementRes r = new RechercheElementRes { id = m.compteur };
                IDRens sheet = criteria.Any(c => c._type == 0 && c.mChamps != null) ? chargeID(m) : null;
                bool ok = true;
                foreach (RechercheElementInfo c in criteria)
                {
                    RechercheElementResColumn col = new RechercheElementResColumn();
                    r.columns.Add(col);
                    switch (c._type)
                    {
                        case 1: col.valString = m.title != "" ? m.title : m.name; ok &= c.critere == 6 || contient(m.title, c._valString) || contient(m.name, c._valString); break;
                        case 2: col.valNum = m._typeIDRens; ok &= c.critere == 6 || m._typeIDRens == c._categorie; break;
                        case 3: col.valString = m.description; ok &= c.critere == 6 || contient(m.description, c._valString); break;
                        case 4: col.valString = m.name; ok &= c.critere == 6 || contient(m.name, c._valString); break;
                        case 5: col.valString = m.title; ok &= c.critere == 6 || contient(m.title, c._valString); break;
                        default: ok &= champCorrespond(c, sheet, col); break;
                    }
                    if (!ok) break;
                }
                if (ok) l.Add(r);
            }
            return l;
        }

        /// <summary>Fills col with the value of field c.mChamps in sheet, and says if it meets c (text held, list choice, or equal value).</summary>
        private bool champCorrespond(RechercheElementInfo c, IDRens sheet, RechercheElementResColumn col)
        {
            if (c.mChamps == null) return true;
            IDRensItem it = sheet == null ? null : sheet._lid.Find(i => i._champs != null && i._champs._CompteurNomsChamps == c.mChamps._CompteurNomsChamps);
            if (it != null)
            {
                col.valString = it._rensString;
                col.valNum = it._rensNum;
                col.valDate = it._rensDate;
            }
            if (c.critere == 6) return true;
            if (it == null) return false;
            int t = c.mChamps._typeChamp;
            if (t > 40 && t < 80) return c.rens == null || it._rensNum == c.rens._compteur;
            if (t > 100 && t < 140) return c.rens == null || it._rensString.Split(';').Contains(c.rens._compteur.ToString());
            switch (t)
            {
                case 1: case 6: return it._rensNum == c._valNum;
                case 2: case 3: return (it._rensNum != 0) == (c._valNum != 0);
                case 5: case 11: case 12: return it._rensDate.Date == c._valDate.Date;
                default: return contient(it._rensString, c._valString);
            }
        }

        // ---------------------------------------------------------------- information sheets: fields and categories

        /// <summary>The fields and the categories of the information sheets (relative to BraraLinDir, as loadFile reads them).</summary>
        private const string champsFile = "prive\\rensChamps.xml";
        private const string categoriesFile = "prive\\rensCategories.xml";

        /// <summary>
        /// Saves the changes of the fields' window: new fields get the next number, deleted ones go, changed ones take
        /// their new name, order, type, category and settings; then the list is written.
        /// </summary>
        public void sauveIDRensFieldWindow(valiseAModifIDRensDef v)
        {
            if (v == null) return;
            List<Champs> l = TVT.tvt.m_nomsChamps;
            int next = l.Count == 0 ? 1 : l.Max(c => c._CompteurNomsChamps) + 1;
            foreach (valiseAModifIDRens a in v.vAL)
            {
                if (a.Action == (int)ACTION_CHAMP.DELETE)
                {
                    l.RemoveAll(c => c._CompteurNomsChamps == a.CompteurNomsChamps);
                    continue;
                }
                Champs ch = a.Action == (int)ACTION_CHAMP.NEW
                    ? l.Find(c => c._CompteurNomsChamps == 0 && c._nomChamp == a.nomsChamp)
                    : l.Find(c => c._CompteurNomsChamps == a.CompteurNomsChamps);
                if (ch == null)
                {
                    ch = new Champs();
                    l.Add(ch);
                }
                if (ch._CompteurNomsChamps == 0) ch._CompteurNomsChamps = next++;
                ch._nomChamp = a.nomsChamp;
                ch._ordreChamp = a.ordreChamp;
                ch._typeChamp = a.typeChamp;
                ch._typeCategorieID = a.typeCategorieID;
                if (a.paramSEI != "") ch.paramSEI = a.paramSEI;
                else ch.faitArgument();
            }
            l.Sort((x, y) => x._ordreChamp.CompareTo(y._ordreChamp));
            saveFile(champsFile, 0, TVT.SerializeObject(l), 1);
        }

        /// <summary>Saves the categories of the information sheets.</summary>
        public void saveModifRensCategory()
        {
            saveFile(categoriesFile, 0, TVT.SerializeObject(TVT.tvt.m_rensCategory), 1);
        }

        // ---------------------------------------------------------------- files of the server

        /// <summary>
        /// A file of the server: its URL (BraraLinDir is the server's address in client-server mode), else its path;
        /// a relative name is under the root of mode (racine).
        /// </summary>
        private string cheminServeur(string name, int mode)
        {
            if (Path.IsPathRooted(name) || name.Contains("://")) return name;
            if (TVT.modeServer == 1) return TVT.BraraLinDir.TrimEnd('/', '\\') + "/" + name.Replace('\\', '/').Replace(" ", "%20");
            return racine(mode) + "\\" + name;
        }

        /// <summary>Where the program keeps its copy of media item id in client-server mode (videos of the user directory, else the local directory).</summary>
        private string localCopyName(int id)
        {
            string rel = getFullName(id, true, false);
            return mil.ContainsKey(id) && mil[id].type == 1 ? TVT.BraraLinLocalUserDirectory + "\\videos\\" + rel : TVT.BraraLinLocalDirectory + "\\" + rel;
        }

        /// <summary>The date and length of a file of the server (relative name: under BraraLinDir); null when it has none.</summary>
        public TVTSInfoFile getLastModifiedFromServer(string name, int mode)
        {
            try
            {
                string s = cheminServeur(name, 0);
                TVTSInfoFile ti = new TVTSInfoFile { name = name, type = mode };
                if (s.Contains("://"))
                {
                    using (HttpResponseMessage r = mediaHttp.Send(new HttpRequestMessage(HttpMethod.Head, s)))
                    {
                        if (!r.IsSuccessStatusCode) return null;
                        if (r.Content.Headers.LastModified.HasValue) ti.date = r.Content.Headers.LastModified.Value.LocalDateTime;
                        ti.len = r.Content.Headers.ContentLength ?? 0;
                    }
                    return ti;
                }
                if (!File.Exists(s)) return null;
                FileInfo fi = new FileInfo(s);
                ti.date = fi.LastWriteTime;
                ti.len = fi.Length;
                return ti;
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("getLastModifiedFromServer " + name + " error: " + e.Message);
                return null;
            }
        }

        /// <summary>Whether the copy of media item id of this program is there and as new as the server's (then it is used without loading it again).</summary>
        public bool regardeSiDoitChargerMedia(int id)
        {
            if (TVT.modeServer != 1) return true;
            string local = localCopyName(id);
            if (!File.Exists(local)) return false;
            TVTSInfoFile ti = getLastModifiedFromServer(getFullName(id, true, false), 1);
            return ti == null || Math.Abs((ti.date - File.GetLastWriteTime(local)).TotalSeconds) < 10;
        }

        /// <summary>
        /// Brings media item id from the server into its local copy (client-server mode; elsewhere the file is already
        /// there), dated as on the server; handle is the window that asked (0: none). False when it failed.
        /// </summary>
        public bool downloadFichierDepuisServer(int id, int handle)
        {
            if (mil == null || !mil.ContainsKey(id)) return false;
            if (TVT.modeServer != 1) return TVT.isFileExist(getFullName(id));
            string rel = getFullName(id, true, false);
            string local = localCopyName(id);
            Cursor old = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                telechargeDuServeur(rel, local);
                return true;
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("downloadFichierDepuisServer " + rel + " (window " + handle + ") error: " + e.Message);
                return false;
            }
            finally
            {
                Mouse.OverrideCursor = old;
            }
        }

        /// <summary>Brings file rel of the server (client-server mode) into local, dated as on the server.</summary>
        private void telechargeDuServeur(string rel, string local)
        {
            byte[] b = mediaHttp.GetByteArrayAsync(cheminServeur(rel, 0)).GetAwaiter().GetResult();
            TVT.creeTousDirectory(local);
            File.WriteAllBytes(local, b);
            TVTSInfoFile ti = getLastModifiedFromServer(rel, 1);
            if (ti != null) File.SetLastWriteTime(local, ti.date);
        }

        /// <summary>
        /// Does the transfer t of the transfer window as its mode asks: 0 brings _sourceFilename from the server folder,
        /// 1 sends it to _destFilename of the server folder (in client-server mode through command 63 as saveFile, else
        /// a copy into BraraLinDir), 4 sends it by FTP when the transfer settings (prive\QuaviZoFTP.xml) name a server,
        /// else it stays in place or is copied to _destFilename, 7 downloads the address _serverFileName; otherwise a
        /// local copy. A file written here then takes its date and is unzipped where asked; a failure throws.
        /// </summary>
        public void transfereFichier(transferClass t)
        {
            string source = t._sourceFilename, dest = t._destFilename;
            bool distant = TVT.modeServer == 1;
            if (t._mode == 1 && !Path.IsPathRooted(dest))
            {
                if (distant)
                {
                    BraraLinService.BraraLinResponseByte r = new BraraLinService.BraraLinResponseByte();
                    initBraraLinResponseByte(ref r);
                    r.s1 = dest;
                    r.v1 = 1;
                    r.res = TVT.zipBytes(File.ReadAllBytes(source));
                    r = generic(63, r);
                    if (r.error != null) throw new IOException(r.error);
                    return;
                }
                dest = racine(0) + "\\" + dest;
            }
            bool duServeur = t._mode == 0 && !Path.IsPathRooted(source);
            if (duServeur && !distant) source = racine(0) + "\\" + source;
            if (t._mode == 4)
            {
                everyWhereFTPParameters ftp = xmlSerial.load<everyWhereFTPParameters>(TVT.BraraLinLocalDirectory + "\\prive\\QuaviZoFTP.xml");
                if (ftp != null && ftp.ActivateFTP && ftp.ServerName != "")
                {
                    envoieFTP(ftp, source, dest != "" ? dest : Path.GetRelativePath(TVT.BraraLinDir, source));
                    return;
                }
                if (dest == "") return;
            }
            if (t._mode == 7)
            {
                byte[] b = mediaHttp.GetByteArrayAsync(t._serverFileName).GetAwaiter().GetResult();
                TVT.creeTousDirectory(dest);
                File.WriteAllBytes(dest, b);
            }
            else if (duServeur && distant) telechargeDuServeur(source, dest);
            else
            {
                TVT.creeTousDirectory(dest);
                if (!string.Equals(Path.GetFullPath(source), Path.GetFullPath(dest), StringComparison.OrdinalIgnoreCase)) File.Copy(source, dest, true);
            }
            if (t._mustSetLastModified) File.SetLastWriteTime(dest, t._lastModified);
            if (t._mustUnzip) new ICSharpCode.SharpZipLib.Zip.FastZip().ExtractZip(dest, Path.GetDirectoryName(dest), null);
        }

        /// <summary>Sends file source by FTP to name (relative to FTPRoot) on the server of the transfer settings ftp.</summary>
        private void envoieFTP(everyWhereFTPParameters ftp, string source, string name)
        {
            string url = "ftp://" + ftp.ServerName.TrimEnd('/') + "/" + (ftp.FTPRoot.Trim('/', '\\') + "/" + name.Replace('\\', '/')).TrimStart('/');
            System.Net.FtpWebRequest request = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(url);
            request.Method = System.Net.WebRequestMethods.Ftp.UploadFile;
            request.Credentials = new System.Net.NetworkCredential(ftp.userName, ftp.userPassword);
            request.UsePassive = ftp.PASVMode;
            using (Stream s = request.GetRequestStream())
            using (FileStream f = File.OpenRead(source))
                f.CopyTo(s);
            using (request.GetResponse()) { }
        }

        /// <summary>
        /// What the caller of a transfer asked for once its file is there (the transfer window calls it only when the
        /// transfer worked): 1 the file shown in Explorer; 2 (a media uploaded, its duration unknown) its encoding job, as
        /// an imported media gets one; 3 (the last file of a media kit) the kit's file naming its thumbnail, then the
        /// media updated; 4 the file opened; 6 the encoding job of the media (_mustVLC: kept for VLC, as createNewJob's
        /// option 1); 11 the import of the schedule archive sent to the server; 16 the picture (vars1, media var1) shown
        /// by the page field obj; 23 the stream quality downloaded to _destFilename marked downloaded in the media's
        /// settings (and its edit window's list).
        /// </summary>
        public void finTransfert(transferClass t)
        {
            switch (t._afaire)
            {
                case 1:
                    System.Diagnostics.Process.Start("explorer.exe", "/select, \"" + t._destFilename + "\"");
                    break;
                case 2:
                    if (t._mei == null) break;
                    bool dirType2 = false;
                    string nom = getFullMediaItemName(t._mei.compteur, t._mei.name, ref dirType2, 0, 0, null);
                    bool mov = getBitFromValue(TVT.tvt.tvto.bufVX[9], 5) && Path.GetExtension(nom).TrimStart('.').ToLower() == "mov";
                    createNewJob(t._mei.compteur, nom, "", (mov ? 1 : 0) + (chercheSiDoitCrypterVideo(t._mei.compteur) ? 2 : 0), t._sourceFilename, 0);
                    break;
                case 3:
                    if (t._mei == null) break;
                    saveFile(getFullName(t._mei.compteur, true, false), 0, "TVTS:" + t._mei.compteur + "\\" + t._resVignette + "\r\n", 0);
                    updateModifsMediaItems(t._mei, true, false);
                    if (W1 != null) W1.changeNode(t._mei);
                    break;
                case 4:
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(t._destFilename) { UseShellExecute = true });
                    break;
                case 6:
                    if (t._mei == null) break;
                    createNewJob(t._mei.compteur, t._sourceFilename, t._resVignette, (t._mustVLC ? 1 : 0) + (chercheSiDoitCrypterVideo(t._mei.compteur) ? 2 : 0), t._serverFileName, t._dirPictures);
                    break;
                case 11:
                    ImportScheduleZipOnServer(t._destFilename, t.var1, false, t.vars1, t.vars2, t.vars3);
                    break;
                case 16:
                    if (t.obj is PageImage p) p.metImage(t.vars1, -1, true, t.var1, null);
                    break;
                case 23:
                    if (t._mei == null) break;
                    bool ouvert = wStreamEdit != null && wStreamEdit.mei.compteur == t._mei.compteur;
                    TVTAwesomiumParams gp = ouvert ? wStreamEdit.gp : getTVTAwesomiumParams(t._mei.compteur);
                    ytDownloadedFile yf = gp?.ytFiles?.Find(y => TVT.VideosDir + "\\" + y._filename == t._destFilename);
                    if (yf == null) break;
                    yf._status = 2;
                    saveTVTAwesomiumParams(gp, t._mei.compteur);
                    if (ouvert) wStreamEdit.updateList();
                    break;
            }
        }

        /// <summary>Loads design mi from the server into the local directory (mode: the caller's, for the log); false when it failed.</summary>
        public bool loadDesignFromServer(MediaItems mi, int mode)
        {
            if (mi == null) return false;
            bool ok = downloadFichierDepuisServer(mi.compteur, 0);
            if (!ok) TVT.AjouteDebug("loadDesignFromServer " + mi.name + " (" + mode + ") failed");
            return ok;
        }

        /// <summary>
        /// Sends a design saved by the designer (a file of the local user directory) to the server, under the same
        /// relative name (client-server mode: command 63, as saveFile); then the item is shown again. The other
        /// arguments are the caller's mode, publication and flags, kept in the log.
        /// </summary>
        public void saveDesignToServer(string filename, int mode, int publish, int flags)
        {
            try
            {
                string root = TVT.BraraLinLocalUserDirectory.TrimEnd('\\') + "\\";
                string rel = filename.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? filename.Substring(root.Length) : Path.GetFileName(filename);
                if (TVT.modeServer == 1)
                {
                    BraraLinService.BraraLinResponseByte t = new BraraLinService.BraraLinResponseByte();
                    initBraraLinResponseByte(ref t);
                    t.s1 = rel;
                    t.v1 = 1;
                    t.res = TVT.zipString(File.ReadAllText(filename));
                    BraraLinService.BraraLinResponseByte tr = generic(63, t);
                    if (tr.error != null) TVT.AjouteDebug("saveDesignToServer " + rel + " (" + mode + "," + publish + "," + flags + "): " + tr.error);
                }
                else
                {
                    string dest = TVT.BraraLinDir + "\\" + rel;
                    if (!string.Equals(Path.GetFullPath(dest), Path.GetFullPath(filename), StringComparison.OrdinalIgnoreCase))
                    {
                        TVT.creeTousDirectory(dest);
                        File.Copy(filename, dest, true);
                    }
                }
                int id = getIDFromName(0, rel, false);
                if (id != 0 && W1 != null) W1.changeNode(mil[id]);
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("saveDesignToServer " + filename + " error: " + e.Message);
            }
        }

        /// <summary>
        /// Asks for a file of folder dir of the server (under the root of mode): picked in its list, or, with save,
        /// typed; ext filters the names (".*" or null: all). The name in the folder, "" when cancelled.
        /// </summary>
        public string choixFichierSurServeur(string dir, int mode, string title, string ext, string filter, bool save = false)
        {
            string folder = racine(mode) + "\\" + dir;
            if (save)
            {
                AskOneString a = new AskOneString(title, filter, "");
                a.Owner = Current.MainWindow;
                a.ShowDialog();
                return a.com != 0 && a.res != null ? a.res : "";
            }
            ChoixFichierSurFTP c = new ChoixFichierSurFTP(title, folder, true, false, mode, false);
            c.Owner = Current.MainWindow;
            c.ShowDialog();
            if (c.mySelection == null) return "";
            string name = c.mySelection.filename;
            if (!string.IsNullOrEmpty(ext) && ext != ".*" && !string.Equals(Path.GetExtension(name), ext, StringComparison.OrdinalIgnoreCase)) return "";
            return name;
        }

        /// <summary>The browser of the editors asks to open an address (written in url.txt of its folder): it is opened in the user's browser.</summary>
        public void gereURL()
        {
            string f = TVT.BraraLinLocalTempDirectory + "\\prive\\dotnet\\CefSharp\\url.txt";
            try
            {
                if (!File.Exists(f)) return;
                string url = File.ReadAllText(f).Trim();
                if (url != "") System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("gereURL error: " + e.Message);
            }
        }

        /// <summary>Empties the cache of the editors' browser (its cache folder), so that the pages are loaded again.</summary>
        public void gereURLDeleteCache()
        {
            string d = TVT.BraraLinLocalTempDirectory + "\\prive\\dotnet\\CefSharp\\cache";
            try
            {
                if (Directory.Exists(d)) TVT.deleteDirectory(d, true);
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("gereURLDeleteCache error: " + e.Message);
            }
        }

        /// <summary>The channel ids of the XMLTV guide (IPTV\xmltv.xml, its &lt;channel id&gt;); empty when there is none.</summary>
        public List<string> loadXMLTVChannels()
        {
            List<string> l = new List<string>();
            string s = loadFile("IPTV\\xmltv.xml", 0, false, 1);
            if (s == "") return l;
            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(s);
                foreach (System.Xml.XmlNode n in doc.SelectNodes("//channel"))
                {
                    string id = n.Attributes?["id"]?.Value;
                    if (!string.IsNullOrEmpty(id)) l.Add(id);
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("loadXMLTVChannels error: " + e.Message);
            }
            return l;
        }

        // ---------------------------------------------------------------- uploader links and mails

        /// <summary>
        /// The address of the uploader page for folder id given to a person (name, email): the server's uploader with
        /// the folder and a key made from them (computeMD5), so that only this link opens it.
        /// </summary>
        public string getTVTUploaderURL(string name, string email, int id)
        {
            string key = computeMD5(id + "|" + name + "|" + email + "|" + TVT.myCompanyID);
            return (myTVTOptions != null ? myTVTOptions.serverURL : "").TrimEnd('/') + "/TVTUploader?folder=" + id
                + "&user=" + Uri.EscapeDataString(email ?? "") + "&key=" + key;
        }

        /// <summary>
        /// Sends a mail to the addresses through the SMTP server of prive\mail.xml (mailSettings: host, port, ssl,
        /// user, password, from); attachments are file names. Logged and dropped when it fails.
        /// </summary>
        public void mySendMail(List<string> to, string subject, string body, List<string> attachments)
        {
            try
            {
                mailSettings ms = TVT.DeserializeObjectStringOrNull(loadFile("prive\\mail.xml", 0, false, 1), new mailSettings());
                if (ms == null || ms.host == "" || to == null || to.Count == 0)
                {
                    TVT.AjouteDebug("mySendMail: no mail server (prive\\mail.xml) or no address");
                    return;
                }
                using (System.Net.Mail.MailMessage m = new System.Net.Mail.MailMessage())
                using (System.Net.Mail.SmtpClient c = new System.Net.Mail.SmtpClient(ms.host, ms.port))
                {
                    m.From = new System.Net.Mail.MailAddress(ms.from);
                    foreach (string a in to) m.To.Add(a);
                    m.Subject = subject;
                    m.Body = body;
                    if (attachments != null) foreach (string f in attachments) m.Attachments.Add(new System.Net.Mail.Attachment(f));
                    c.EnableSsl = ms.ssl;
                    if (ms.user != "") c.Credentials = new System.Net.NetworkCredential(ms.user, ms.password);
                    c.Send(m);
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("mySendMail error: " + e.Message);
            }
        }

        // ---------------------------------------------------------------- text tools of the editors

        private DevExpress.XtraSpellChecker.SpellChecker spellChecker;

        /// <summary>The spell checker of the text editors, in the language of the program.</summary>
        public DevExpress.XtraSpellChecker.ISpellChecker getSpellChecker()
        {
            if (spellChecker == null)
            {
                spellChecker = new DevExpress.XtraSpellChecker.SpellChecker();
                int l = myTVTOptions != null ? myTVTOptions.langue : 0;
                string ext = TVT.tvt.list_langues.ldi.Count > l ? TVT.tvt.list_langues.ldi[l].extension : "";
                try { if (ext != "") spellChecker.Culture = new CultureInfo(ext); }
                catch (CultureNotFoundException) { }
            }
            return spellChecker;
        }

        /// <summary>Address of the translation service (Google's).</summary>
        public string translateURL = "https://translate.googleapis.com/translate_a/single?client=gtx&dt=t";

        /// <summary>Text translated from language src to dest (their codes, as "fr", "en"); null when the service fails.</summary>
        public string TranslateGoogle(string text, string src, string dest)
        {
            try
            {
                string url = translateURL + "&sl=" + Uri.EscapeDataString(src) + "&tl=" + Uri.EscapeDataString(dest) + "&q=" + Uri.EscapeDataString(text ?? "");
                string json = mediaHttp.GetStringAsync(url).GetAwaiter().GetResult();
                Newtonsoft.Json.Linq.JArray a = Newtonsoft.Json.Linq.JArray.Parse(json);
                return string.Concat(((Newtonsoft.Json.Linq.JArray)a[0]).Select(p => (string)p[0]));
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("TranslateGoogle error: " + e.Message);
                return null;
            }
        }

        /// <summary>The slides of presentation id (its pictures, getPPTVignettes), numbered from 1.</summary>
        public List<VignetteEmission> getPPTVignettes(int id)
        {
            return getPPTVignettes(getFullName(id)).Select((p, i) => new VignetteEmission { _numeroPage = i + 1 }).ToList();
        }

        /// <summary>Deletes a file relative to the root of mode (as deleteFileF).</summary>
        public void deleteFile(string name, int mode)
        {
            deleteFileF(name, mode);
        }
    }

    /// <summary>The SMTP server of the mails the program sends (prive\mail.xml; App.mySendMail).</summary>
    public class mailSettings
    {
        public string host = "";
        public int port = 25;
        public bool ssl = false;
        public string user = "";
        public string password = "";
        public string from = "";
    }
}
