/*
 * Collects the files a slide set uses and packs them into a zip, rebuilding the archive only when
 * a listed file differs from its stored entry. It also walks parent and child links among media
 * items and users held in shared TVT state. It reads and writes a small
 * "number,value;number,value" argument format and deletes per-slide temporary files. Font support
 * has two scanning passes that merge style files into one entry per family; the result is
 * reconciled with fontface.xml, mirrored to fontface.json and returned as text for saveFontNames.
 * Many methods log through AjouteDebugPart or TVT.AjouteDebug and swallow exceptions, so callers
 * see failure only as an empty or partial result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using QuaviZo.sources;

namespace QuaviZo
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Keeps zipName in step with two parallel lists: fName holds disk paths and fName1 holds
        /// the entry name at the same index, so fName1 needs at least fName.Count items. An
        /// existing archive is kept when every listed file that exists on disk matches an entry, by
        /// CRC for .xml files and by last-write time for other files. Any mismatch, unmatched file
        /// or scan error rewrites the whole zip from the files that exist. Zip entries that match
        /// no listed name are only logged and never force a rewrite.
        /// </summary>
        public void CompressZipFile1(string zipName, List<string> fName, List<string> fName1)
        {
            AjouteDebugPart("CompressZipFile1");
            int i = 0;
            // Starts true so that a missing archive is always built. It is cleared only when an
            // archive exists, and the check after the scan sets it again.
            bool bCreateZip = true;

            if (File.Exists(zipName))
            {
                bCreateZip = false;
                // newFile[i] becomes true only when fName[i] was found unchanged in the archive.
                // It is indexed in step with fName and starts false for every file.
                List<bool> newFile = new List<bool>();
                for (i = 0; i < fName.Count; i++)
                {
                    newFile.Add(false);
                }

                // Both streams are declared outside the try so the finally block can close
                // whatever was opened before an exception.
                FileStream fs = null;
                ICSharpCode.SharpZipLib.Zip.ZipInputStream s = null;
                try
                {
                    fs = new FileStream(zipName, FileMode.Open, FileAccess.Read);
                    s = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(fs);

                    ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry;
                    // Entries are read in archive order and only their header fields (name, CRC,
                    // date) are used; no entry data is extracted.
                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        // An entry with no stored CRC cannot be checked, so it is logged and
                        // leaves every flag unchanged.
                        if (theEntry.HasCrc)
                        {
                            string zipFName = theEntry.Name.ToLower();

                            // Entry names are matched case-insensitively by lowering both sides.
                            // The break below keeps i at the matched index, so i equal to
                            // fName.Count after the loop means no name matched.
                            for (i = 0; i < fName.Count; i++)
                            {
                                string fName1_lower = fName1[i].ToLower();
                                if (fName1_lower == zipFName)
                                {
                                    // A listed file that is missing on disk keeps its flag false.
                                    // The rewrite check further down skips files that do not
                                    // exist, so this alone does not force a rebuild.
                                    if (File.Exists(fName[i]))
                                    {
                                        string extension = System.IO.Path.GetExtension(fName[i]);
                                        if (extension != null && extension.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // when compare crc for XML, we cannot use filesize since XML can be exactly the same but filesize is different
                                            try
                                            {
                                                FileStream file = File.OpenRead(fName[i]);
                                                CRC32 crc32 = new CRC32();
                                                // The CRC is computed over the whole file on disk
                                                // and compared as decimal text with the entry's CRC.
                                                // Equal numeric values give equal strings even
                                                // though one side is a uint and the other a long.
                                                uint tempCrc = crc32.GetCrc32(file);
                                                file.Close();
                                                file.Dispose();
                                                string nameCrc = tempCrc.ToString();
                                                if (nameCrc != theEntry.Crc.ToString())
                                                {
                                                    AjouteDebugPart(theEntry.Name + " CRC is different between file in zip and new file" + fName[i] + " " + nameCrc + " " + theEntry.Crc.ToString());
                                                }
                                                else
                                                {
                                                    newFile[i] = true;
                                                }
                                            }
                                            catch (Exception er)
                                            {
                                                AjouteDebugPart("Exception4 " + er.Message.ToString());
                                            }
                                        }
                                        else
                                        {
                                            // for other, just compare the date
                                            FileInfo fi = new FileInfo(fName[i]);
                                            DateTime t1 = fi.LastWriteTime;
                                            // For non-XML files, the entry time must lie within
                                            // 5000 ms of the file's last write time, in either
                                            // direction. The rebuild stamps entries with
                                            // LastWriteTime, and the margin absorbs the two-second
                                            // resolution of zip entry times. Example: entry at
                                            // 10:00:00 and file at 10:00:01.5 differ by 1500 ms,
                                            // so the file is kept; a file at 10:00:06 differs by
                                            // 6000 ms and triggers a rebuild.
                                            TimeSpan t = t1.Subtract(theEntry.DateTime);
                                            double tdiff = t.TotalMilliseconds;
                                            if (tdiff < 0) tdiff = -tdiff;
                                            if (tdiff < 5000)
                                            {
                                                newFile[i] = true;
                                            }
                                            else
                                            {
                                                AjouteDebugPart(theEntry.Name + " not the same date " + theEntry.DateTime.ToShortDateString() + " " + theEntry.DateTime.ToShortTimeString() + ", " + fi.LastWriteTime.ToShortDateString() + " " + fi.LastWriteTime.ToShortTimeString());
                                            }
                                        }
                                    }
                                    else
                                    {
                                        AjouteDebugPart(theEntry.Name + " File doesn't exist!");
                                    }
                                    break;
                                }
                            }
                            // This is reached both after a match and after a full pass without
                            // one; only the second case leaves i at fName.Count.
                            if (!(i < fName.Count))
                            {
                                AjouteDebugPart(theEntry.Name + " cannot find in list!");
                            }
                        }
                        else
                        {
                            AjouteDebugPart(theEntry.Name + " has no CRC!");
                        }
                    }

                    s.Close();
                    fs.Close();
                }
                catch (Exception er)
                {
                    AjouteDebugPart("Exception5 " + er.Message.ToString());
                }
                finally
                {
                    // Closing here runs on every path, and it must happen before File.Create below
                    // reopens zipName for writing.
                    if (s != null) s.Close();
                    if (fs != null) fs.Close();
                }

                try
                {
                    // Any file that exists now but was not flagged unchanged forces a full
                    // rebuild. This includes a file added to the list after the archive was made,
                    // or one left unchecked because the scan threw.
                    for (i = 0; i < fName.Count; i++)
                    {
                        if (File.Exists(fName[i]))
                        {
                            if (newFile[i] == false)
                            {
                                AjouteDebugPart("new File " + fName[i]);
                                bCreateZip = true;
                            }
                        }
                    }
                }
                catch (Exception er1)
                {
                    AjouteDebugPart("ERROR in scanningZipFile" + er1.Message.ToString());
                }
            }

            // The archive is either rewritten completely or left exactly as it was; no entry is
            // ever added to or removed from an existing zip.
            if (bCreateZip)
            {
                try
                {
                    // File.Create creates or truncates zipName, so the old archive is replaced
                    // rather than updated.
                    ICSharpCode.SharpZipLib.Zip.ZipOutputStream s = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(zipName));
                    for (i = 0; i < fName.Count; i++)
                    {
                        if (File.Exists(fName[i]))
                        {
                            AjouteDebugPart("compress file " + fName[i]);
                            FileInfo fi = new FileInfo(fName[i]);
                            ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(fName1[i]);

                            FileStream stream = File.OpenRead(fName[i]);
                            // Each file is read whole into memory. Convert.ToInt32 throws
                            // OverflowException for a file longer than Int32.MaxValue bytes, and
                            // the catch below then ends the rebuild.
                            byte[] file_data = new byte[Convert.ToInt32(stream.Length)];
                            stream.Read(file_data, 0, (int)(stream.Length));
                            // Stamping the entry with the file's last write time lets the date
                            // check above recognise the file as unchanged on the next call.
                            entry.DateTime = fi.LastWriteTime;
                            entry.Size = stream.Length;
                            stream.Close();
                            s.PutNextEntry(entry);
                            s.Write(file_data, 0, file_data.Length);
                        }
                    }

                    // Finish writes the zip central directory before the underlying file stream is
                    // closed.
                    s.Finish();
                    s.Close();
                }
                catch (Exception er)
                {
                    AjouteDebugPart("ERROR in compressZipFile" + er.Message.ToString());
                }
            }
            else
            {
                AjouteDebugPart("same zip, use old zip file");
            }
        }
        /// <summary>
        /// Collects every descendant of a directory media item (dirType 1) into userl, depth first.
        /// Each child returned by getMediaItemFromLevelSQL for u.compteur is added, and a directory
        /// child is descended into right after it is added. u itself is not added. The walk runs
        /// only when TVT.modeServer is 0 and returns null otherwise; a null or non-directory u
        /// returns userl as passed, which may be null.
        /// </summary>
        public List<sources.MediaItems> getAllChildMedias(sources.MediaItems u, List<sources.MediaItems> userl)
        {
            if (TVT.modeServer != 0)
            {
                AjouteDebugPart("getAllChildMedias only on server!");
                return null;
            }

            try
            {
                if (u != null && u.dirType == 1)
                {
                    // The children of one level are fetched with the shared company id and the
                    // item's compteur; the other arguments are fixed for every call.
                    List<sources.MediaItems> lMedia = TVT.tvtEVW.getMediaItemFromLevelSQL(TVT.myCompanyID, u.compteur, null, "", false, "");
                    if (lMedia != null && lMedia.Count > 0)
                    {
                        // The list is created lazily, so callers may pass null and must use the
                        // returned reference. The recursive call's result is reassigned for the
                        // same reason.
                        if (userl == null) userl = new List<sources.MediaItems>();
                        for (int i = 0; i < lMedia.Count; i++)
                        {
                            if (lMedia[i].dirType == 1)
                            {
                                // A directory already in the list, as judged by the list's
                                // Contains, is logged and not descended into again. This stops the
                                // recursion if directory links loop back. Non-directory items are
                                // added without any duplicate check.
                                if (userl.Contains(lMedia[i]) == true)
                                {
                                    AjouteDebugPart("!!!!!! very big problem for user:" + u.Name);
                                }
                                else
                                {
                                    userl.Add(lMedia[i]);
                                    userl = getAllChildMedias(lMedia[i], userl);
                                }
                            }
                            else
                            {
                                userl.Add(lMedia[i]);
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                // An exception stops the walk, and the list gathered so far is returned.
                AjouteDebugPart("getAllChildMedias Exception=" + er.Message);
            }
            return userl;
        }
        /// <summary>
        /// Returns u followed by every user under it, depth first. A user is under another when its
        /// Admin equals that user's Compteur, and the whole TVT.tvt.TVTUserL list is scanned at
        /// each level. Example: A (Compteur 1), B (Admin 1) and C (Admin 2, B's Compteur) give [A,
        /// B, C]. A null u returns userl unchanged.
        /// </summary>
        public List<sources.TVTUser> getAllChildUsers(sources.TVTUser u, List<sources.TVTUser> userl)
        {
            if (u == null) return userl;

            if (userl == null) userl = new List<sources.TVTUser>();
            // u is added before its children are searched. This is what lets the Contains check
            // below catch a user listed as its own Admin.
            userl.Add(u);
            if (TVT.tvt.TVTUserL != null && TVT.tvt.TVTUserL.Count > 0)
            {
                for (int i = 0; i < TVT.tvt.TVTUserL.Count; i++)
                {
                    if (TVT.tvt.TVTUserL[i].Admin == u.Compteur)
                    {
                        // A child already in the list is logged and skipped, so a user that is its
                        // own Admin, or a loop of Admin links such as A under B under A, does not
                        // recurse forever.
                        if (userl.Contains(TVT.tvt.TVTUserL[i]) == true)
                        {
                            AjouteDebugPart("!!!!!! very big problem for user:" + TVT.tvt.TVTUserL[i].Name);
                        }
                        else
                        {
                            userl = getAllChildUsers(TVT.tvt.TVTUserL[i], userl);
                        }
                    }
                }
            }
            return userl;
        }
        /// <summary>
        /// Builds a backslash-separated path of names from the top of the Admin chain down to User,
        /// with name appended when it is given. Example: C under B under A, where A.Admin is 0,
        /// with name "x" gives "A\B\C\x". The climb stops at Admin 0, at a user that is its own
        /// Admin, or when no user has the Admin's Compteur. A null User gives an empty string.
        /// </summary>
        public string getFullUserName(sources.TVTUser User, string name)
        {
            string s = "";

            if (User == null) return "";
            if (name == null || name == "")
            {
                s = User.Name;
            }
            else
            {
                s = User.Name + "\\" + name;
            }
            // Only a real parent is followed. Admin 0 means no parent, and Admin equal to Compteur
            // would otherwise recurse on the same user.
            if (User.Admin != 0 && User.Admin != User.Compteur)
            {
                // must get the Admin Name too
                try
                {
                    sources.TVTUser uP = null;
                    // The linear search takes the first user whose Compteur matches. An exception
                    // here, such as from a null user list, is swallowed and the name built so far
                    // is returned.
                    for (int i = 0; i < TVT.tvt.TVTUserL.Count; i++)
                    {
                        if (TVT.tvt.TVTUserL[i].Compteur == User.Admin)
                        {
                            uP = TVT.tvt.TVTUserL[i];
                            break;
                        }
                    }
                    if (uP != null)
                    {
                        s = getFullUserName(uP, s);
                    }
                }
                catch
                {
                }

            }
            return s;
        }

        /// <summary>
        /// Deletes the temporary files kept next to a slide under TVSlideDir.getDir(1). For slide
        /// c:\braralin\a\b.xml it removes b_android.xml, b.xml, b_android.emi and b.emi, whichever
        /// exist, from the a\temp folder there. Deletion failures are ignored, and a null destname
        /// throws from StartsWith.
        /// </summary>
        public void deleteAndroidTempFile(string destname, CTVSlideDir TVSlideDir)
        {
            int num = 0;
            string BraraLinName = "c:\\braralin";
            // The prefix is stripped together with the following separator, so
            // "c:\braralin\x\y.xml" becomes "x\y.xml".
            if (destname.StartsWith(BraraLinName, StringComparison.CurrentCultureIgnoreCase))
            {
                num = BraraLinName.Length;
                destname = destname.Substring(num + 1);
            }

            // The remaining path is appended under the slide directory returned by getDir(1). It
            // is relative only when the prefix was stripped above.
            destname = TVSlideDir.getDir(1) + "\\" + destname;
            string destnameD = Path.GetDirectoryName(destname);
            string destnameF = Path.GetFileName(destname);

            // do remove the extension
            num = 0;
            // Only the last extension is dropped, so "b.v2.xml" yields "b.v2". A name without a
            // dot is used as it is.
            num = destnameF.LastIndexOf('.');
            if (num != -1)
            {
                destnameF = destnameF.Substring(0, num);
            }

            // one
            destname = destnameD + "\\temp\\" + destnameF + "_android.xml";
            AjouteDebugPart("deleteAndroidTempFile must delete " + destname);
            // Each file is checked with TVT.isFileExist first and deleted in its own try, so one
            // failure does not stop the remaining deletions.
            if (TVT.isFileExist(destname))
            {
                try
                {
                    File.Delete(destname);
                }
                catch
                {
                }
            }
            destname = destnameD + "\\temp\\" + destnameF + ".xml";
            if (TVT.isFileExist(destname))
            {
                try
                {
                    File.Delete(destname);
                }
                catch
                {
                }
            }

            // two
            destname = destnameD + "\\temp\\" + destnameF + "_android.emi";
            AjouteDebugPart("deleteAndroidTempFile must delete " + destname);
            if (TVT.isFileExist(destname))
            {
                try
                {
                    File.Delete(destname);
                }
                catch
                {
                }
            }
            destname = destnameD + "\\temp\\" + destnameF + ".emi";
            if (TVT.isFileExist(destname))
            {
                try
                {
                    File.Delete(destname);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Copies every used file under the c:\braralin prefix from TVT.BraraLinDir through
        /// copyFileAndroid, then writes a DesignList of their relative names and dates to destname.
        /// Entries outside the prefix are skipped silently, and files missing from BraraLinDir are
        /// logged and left out. The returned value stays false on every path.
        /// </summary>
        public bool CreeListDesFichiersUtilises(List<sources.TVTSInfoFile> lTVTSI, string destname, CTVSlideDir TVSlideDir)
        {
            bool MissingFile = false;

            AjouteDebugPart("CreeListDesFichiersUtilises");
            if (lTVTSI == null || lTVTSI.Count == 0) return false;
            sources.DesignList dlist = new sources.DesignList();

            try
            {
                for (int i = 0; i < lTVTSI.Count; i++)
                {
                    sources.TVTSInfoFile TVTSI = lTVTSI[i];
                    string filename1;
                    string BraraLinName;
                    BraraLinName = @"c:\braralin";
                    if (TVTSI.name.StartsWith(BraraLinName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        int num = BraraLinName.Length;
                        // Prefix and separator are dropped to get a path relative to BraraLinDir.
                        filename1 = BraraLinName = TVTSI.name.Substring(num + 1);

                        // The relative name is kept in filename1 for the list. BraraLinName is
                        // overwritten above but reset at the top of each iteration, so the prefix
                        // test is unaffected.
                        string s1 = TVT.BraraLinDir + "\\" + filename1;

                        if (File.Exists(s1))
                        {
                            string sName = filename1;

                            // Directories for the relative name are created before the copy. sName
                            // is passed by ref, so the date below is read from whatever path
                            // copyFileAndroid leaves in it.
                            TVT.creeTousDirectory(sName);
                            string date = "";
                            string dest1 = null;
                            if (copyFileAndroid(s1, ref sName, ref dest1, TVSlideDir, 1))
                            {
                                // Items under designs or templates get an empty date, and so do
                                // items whose copy returned false. Every file found in BraraLinDir
                                // is still added to the list.
                                if (stringStartWith(filename1, "designs") || stringStartWith(filename1, "templates"))
                                {
                                    // on prend pas la date pour design
                                }
                                else
                                {
                                    FileInfo fi = new FileInfo(sName);
                                    // The custom format gives day, month and year joined by the
                                    // current culture's date separator, followed by the culture's
                                    // short time.
                                    date = fi.LastWriteTime.ToString("dd/MM/yyyy") + " " + fi.LastWriteTime.ToShortTimeString();
                                }
                            }

                            sources.DesignListItem dit = new sources.DesignListItem();
                            dit.name = filename1;
                            dit.date = date;
                            dlist.itemList.Add(dit);
                        }
                        else
                        {
                            AjouteDebugPart(s1 + " doesn't exist!!!");
                        }
                    }
                }
                // The list is written only if every iteration completed. An exception skips the
                // write and is only logged.
                dlist.write(destname);
            }
            catch (Exception er)
            {
                if (er.Message != null)
                    AjouteDebugPart("CreeZipFromListeDesFichiersUtilises error:" + er.Message);
            }

            return MissingFile;
        }

        /// <summary>
        /// Queues every used file under the c:\braralin prefix that exists in TVT.BraraLinDir, then
        /// hands the lists to CompressZipFile1, which decides whether destname must be rebuilt.
        /// Example: c:\braralin\img\a.png is read from BraraLinDir\img\a.png and stored as entry
        /// braralin\img\a.png. The method returns true once at least one file was queued, whether
        /// or not compression succeeded, because CompressZipFile1 only logs its own errors.
        /// </summary>
        public bool CreeZipFromListeDesFichiersUtilises(List<sources.TVTSInfoFile> lTVTSI, string destname)
        {
            bool MissingFile = false;
            List<string> fName = new List<string>();
            List<string> fName1 = new List<string>();

            AjouteDebugPart("CreeZipFromListeDesFichiersUtilises");
            if (lTVTSI == null || lTVTSI.Count == 0) return false;
            try
            {

                for (int i = 0; i < lTVTSI.Count; i++)
                {
                    sources.TVTSInfoFile TVTSI = lTVTSI[i];
                    string BraraLinName = @"c:\braralin";
                    if (TVTSI.name.StartsWith(BraraLinName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        int num = BraraLinName.Length;

                        // Here the separator is kept, so it is appended straight after
                        // BraraLinDir; the entry name drops the first 3 characters ("c:\").
                        string s1 = TVT.BraraLinDir + TVTSI.name.Substring(num);
                        if (File.Exists(s1))
                        {
                            AjouteDebugPart("put in zip " + TVTSI.name.Substring(3));
                            fName.Add(s1);
                            fName1.Add(TVTSI.name.Substring(3));
                        }
                        else
                        {
                            AjouteDebugPart(s1 + " doesn't exist!!!");
                        }
                    }
                }
                // When no file was found, no archive is created or touched and false is returned.
                if (fName.Count > 0)
                {
                    MissingFile = true;
                    CompressZipFile1(destname, fName, fName1);
                }
            }
            catch (Exception er)
            {
                if (er.Message != null)
                    AjouteDebugPart("CreeZipFromListeDesFichiersUtilises error:" + er.Message);
            }

            return MissingFile;
        }

        /// <summary>
        /// Reads argument num from a string of "number,value" pairs joined by ";", such as
        /// "1,a;3,b;4,c". The pairs must be in ascending number order, because the scan returns ""
        /// as soon as it meets a number above num. Every number read before the match must parse as
        /// an integer, otherwise int.Parse throws to the caller. A null or empty source, or a
        /// string without a comma, gives "".
        /// </summary>
        public string IPTVGetArgument(string source, int num)
        {
            int n = -1;
            int n1 = -1;
            int lastnum = -1;

            if (source == null || source == "") return "";

            while (true)
            {
                // n is the index of the previous ';' (or -1 at the start), and n1 is the ',' that
                // ends the current number.
                n1 = source.IndexOf(',', n + 1);
                if (n1 == -1)
                    return "";

                // Trace for num 3 on "1,a;3,b;4,c": the first number is 1 and n moves to the ';'
                // at index 3. The next n1 is 5, the number read is "3", and the value runs from 6
                // to the ';' at 7, so "b" is returned.
                string s = source.Substring(n + 1, n1 - n - 1);
                lastnum = int.Parse(s);

                // trop loin
                if (lastnum > num)
                {
                    return "";
                }

                if (lastnum == num)
                {
                    // alors on veut l'argument
                    n = source.IndexOf(';', n1 + 1);

                    // The last pair has no ';' after it, so its value runs to the end of the
                    // string.
                    if (n == -1)
                    {
                        return source.Substring(n1 + 1);
                    }

                    return source.Substring(n1 + 1, n - n1 - 1);
                }

                n = source.IndexOf(';', n1 + 1);

                // A missing ';' here means the last pair was passed without a match, so the
                // argument is absent.
                if (n == -1)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Rewrites source with argument num set to val. It reads arguments 1 to numMax, replaces
        /// one of them, and rebuilds the string in ascending order through IPTVAddArgument. Empty
        /// values are left out, so an empty or null val removes the argument, and any pair numbered
        /// above numMax is dropped. Example: "1,a;3,b" with numMax 3, num 2 and val "x" gives
        /// "1,a;2,x;3,b". A num outside 1 to numMax changes no value; the string is only rebuilt.
        /// </summary>
        public string IPTVModifieArgument(string source, int numMax, int num, string val)
        {
            int i = 0;
            string result = "";
            List<string> vals = new List<string>();

            // vals[k] holds argument k+1, so the list is zero-based while argument numbers start
            // at 1.
            for (i = 0; i < numMax; i++)
            {
                vals.Add(IPTVGetArgument(source, i + 1));
            }

            // on remplace the argument
            if (num > 0 && num <= numMax)
            {
                num--;
                if (val == null) val = "";
                vals[num] = val;
            }

            // et on reconstitue:
            for (i = 0; i < numMax; i++)
            {
                // Skipping empty values keeps the rebuilt string free of "n," pairs with no value.
                if (vals[i] != "")
                {
                    result = IPTVAddArgument(result, i + 1, vals[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// Appends one pair without checking order or duplicates, and an empty or null arg leaves
        /// source as it is. Pairs appended out of order may not be found by IPTVGetArgument, since
        /// it stops at the first higher number, and for a duplicate number it returns the earlier
        /// pair.
        /// </summary>
        public string IPTVAddArgument(string source, int num, string arg)
        {
            if (source == null) source = "";

            if (arg == null || arg == "")
                return source;
            // The first pair gets no leading ';', so "" plus (2, "x") gives "2,x", and then adding
            // (5, "y") gives "2,x;5,y".
            if (source == "") return source + num.ToString() + "," + arg;
            return source + ";" + num.ToString() + "," + arg;

        }

        /// <summary>
        /// Returns 0 for null, empty, non-numeric or out-of-range text instead of throwing. A
        /// stored 0 therefore cannot be told apart from a failed parse.
        /// </summary>
        public int myIntParse(string source)
        {
            int result;
            if (source == null || source == "")
            {
                result = 0;
            }
            else
            {
                try
                {
                    result = int.Parse(source);
                }
                catch
                {
                    result = 0;
                }
            }
            return result;
        }

        public void gereStatsParMedia(int id, int mode)
        {
        }

        /// <summary>
        /// Runs the full font scan, which also updates fontface.xml and fontface.json, then
        /// overwrites prive\fontslist.txt under BraraLinLocalDirectory with the returned
        /// "file;family" lines in the system default encoding. An empty scan result still truncates
        /// the file.
        /// </summary>
        public void saveFontNames(string TVTFontDir)
        {
            string filename2 = TVT.BraraLinLocalDirectory + "\\prive\\fontslist.txt";
            try
            {
                string result = findAllFontNames(TVTFontDir);
                StreamWriter sw = new StreamWriter(filename2, false, System.Text.Encoding.Default);
                sw.Write(result);
                sw.Close();
                sw.Dispose();
            }
            catch (Exception er)
            {
                TVT.AjouteDebug("saveFontNames error: " + er.Message);
            }
        }

        /// <summary>
        /// Builds one myFontEntry per family from the fonts folder, merges the entries into
        /// fontface.xml, and returns one "file;family" line for each style file found. Two passes
        /// feed the same list: WPF GlyphTypeface reads .ttf, .otf, .ttc and .otc files, then
        /// FontService reads the files it reports. Both passes fill only empty style slots, so when
        /// both report the same family and style, the first pass's file is kept.
        /// </summary>
        public string findAllFontNames(string TVTFontDir)
        {
            AjouteDebugPart("findAllFontNames in " + TVTFontDir);
            string result = "";
            string dir = "";
            List<myFontEntry> mfe = new List<myFontEntry>();

            try
            {
                try
                {
                    // do pre search ( server will no be able to read fonts)
                    dir = TVTFontDir + "\\fonts";
                    // Each extension is listed separately. A failure in any of the four listings,
                    // such as a missing folder, ends the whole first pass through the inner catch.
                    foreach (string f in Directory.GetFiles(dir, "*.ttf"))
                    {
                        findFontName1(f, ref mfe);
                    }

                    foreach (string f in Directory.GetFiles(dir, "*.otf"))
                    {
                        findFontName1(f, ref mfe);
                    }

                    foreach (string f in Directory.GetFiles(dir, "*.ttc"))
                    {
                        findFontName1(f, ref mfe);
                    }

                    foreach (string f in Directory.GetFiles(dir, "*.otc"))
                    {
                        findFontName1(f, ref mfe);
                    }

                }
                catch (Exception er)
                {
                    AjouteDebugPart("findAllFontNames error1: " + er.Message);
                }
                AjouteDebugPart("findAllFontNames P1");

                FontService svc = new FontService();
                DirectoryInfo directory = new DirectoryInfo(TVTFontDir + @"\fonts");

                if (directory.Exists)
                {
                    try
                    {
                        // This second pass reads each file through SharpFont. A file that cannot
                        // be opened is skipped on its own, so the remaining files are still
                        // scanned.
                        foreach (FileInfo font in svc.GetFontFiles(directory, false))
                        {
                            try
                            {
                                svc.SetFont(font.FullName);
                                findFontName2(Path.GetFileName(font.FullName), svc.FontFace, ref mfe);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception er)
                    {
                        AjouteDebugPart("findAllFontNames exception2=" + er.Message);
                    }
                }


                AjouteDebugPart("findAllFontNames count=" + mfe.Count.ToString());
                // on met le tout à jour dans TVTFontDir+"\misc\webaccessFontFiles"
                mfe.Sort();
                if (mfe.Count > 0)
                {
                    string filename = TVTFontDir + @"\misc\webaccessFontFiles\fontface.xml";
                    AjouteDebugPart("findAllFontNames filename=" + filename);

                    // New fonts are numbered from one past the number of fonts already in the
                    // file, or from 1 when fontface.xml cannot be loaded and a fresh list is
                    // started.
                    int maxNext = 1;
                    sources.headFonts1 hf = new sources.headFonts1();
                    hf = hf.load(filename);
                    if (hf == null)
                    {
                        hf = new sources.headFonts1();
                        AjouteDebugPart("findAllFontNames cannot load fonts");
                    }
                    else
                    {
                        AjouteDebugPart(hf.fonts.Count + " loaded");
                        maxNext = hf.fonts.Count + 1;
                    }

                    bool hasChange = false;
                    for (int i = 0; i < mfe.Count; i++)
                    {
                        myFontEntry mfe1 = mfe[i];
                        AjouteDebugPart("findAllFontNames " + mfe1.filename);

                        string filename1 = "";
                        string filename2 = "";
                        string filename3 = "";
                        string filename4 = "";
                        // Every stored path is the file name behind the TVTCloud:/Medias/Fonts/
                        // prefix; an empty style stays an empty string.
                        if (mfe1.filename != "") filename1 = "TVTCloud:/Medias/Fonts/" + mfe1.filename;
                        if (mfe1.boldFilename != "") filename2 = "TVTCloud:/Medias/Fonts/" + mfe1.boldFilename;
                        if (mfe1.italicFilename != "") filename3 = "TVTCloud:/Medias/Fonts/" + mfe1.italicFilename;
                        if (mfe1.boldItalicFilename != "") filename4 = "TVTCloud:/Medias/Fonts/" + mfe1.boldItalicFilename;

                        // When a family has no regular file, the bold file takes the regular slot;
                        // failing that, the italic file does. Example: a family with only
                        // X-Bold.ttf gets regular "TVTCloud:/Medias/Fonts/X-Bold.ttf" and an empty
                        // bold slot. The bold-italic file never moves.
                        if (filename1 == "")
                        {
                            if (filename2 != "")
                            {
                                filename1 = filename2;
                                filename2 = "";
                            }
                        }
                        if (filename1 == "")
                        {
                            if (filename3 != "")
                            {
                                filename1 = filename3;
                                filename3 = "";
                            }
                        }

                        // isFontThere stays true only when no existing font has this family as its
                        // title, compared ignoring case. A match instead overwrites all four
                        // slots, which also clears a slot that this scan did not find.
                        bool isFontThere = true;
                        for (int j = 0; j < hf.fonts.Count; j++)
                        {
                            if (String.Compare(hf.fonts[j].title, mfe1.name, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // clarify the definition
                                if (hf.fonts[j].regular != filename1)
                                {
                                    AjouteDebugPart("findAllFontNames change regular for " + mfe1.name + " value=" + filename1 + " old Value=" + hf.fonts[j].regular);
                                    hf.fonts[j].regular = filename1;
                                    hasChange = true;
                                }

                                if (hf.fonts[j].bold != filename2)
                                {
                                    AjouteDebugPart("findAllFontNames change bold for " + mfe1.name + " value=" + filename2 + " old Value=" + hf.fonts[j].bold);
                                    hf.fonts[j].bold = filename2;
                                    hasChange = true;
                                }

                                if (hf.fonts[j].italic != filename3)
                                {
                                    AjouteDebugPart("findAllFontNames change italic for " + mfe1.name + " value=" + filename3 + " old Value=" + hf.fonts[j].italic);
                                    hf.fonts[j].italic = filename3;
                                    hasChange = true;
                                }

                                if (hf.fonts[j].bolditalic != filename4)
                                {
                                    AjouteDebugPart("findAllFontNames change bolditalic for " + mfe1.name + " value=" + filename4 + " old Value=" + hf.fonts[j].bolditalic);
                                    hf.fonts[j].bolditalic = filename4;
                                    hasChange = true;
                                }
                                isFontThere = false;
                            }
                        }

                        // Fonts already in the file but absent from this scan are left untouched.
                        // Only matched titles are rewritten, and unmatched families are appended.
                        if (isFontThere)
                        {
                            QuaviZo.sources.Font f = new QuaviZo.sources.Font();
                            f.id = maxNext++;
                            f.title = mfe1.name;
                            f.regular = filename1;
                            f.bold = filename2;
                            f.italic = filename3;
                            f.bolditalic = filename4;
                            f.isShownInDropdown = true;
                            hf.fonts.Add(f);
                            AjouteDebugPart("findAllFontNames add font " + mfe1.name);
                            hasChange = true;
                        }

                        // The text result uses the raw file names from before the regular-slot
                        // fallback, one line per style file.
                        if (mfe1.filename != "") result += mfe1.filename + ";" + mfe1.name + "\r\n";
                        if (mfe1.boldFilename != "") result += mfe1.boldFilename + ";" + mfe1.name + "\r\n";
                        if (mfe1.italicFilename != "") result += mfe1.italicFilename + ";" + mfe1.name + "\r\n";
                        if (mfe1.boldItalicFilename != "") result += mfe1.boldItalicFilename + ";" + mfe1.name + "\r\n";
                    }

                    // fontface.xml and fontface.json are written only when a slot changed or a
                    // font was added, so an unchanged folder leaves both files as they are. The
                    // JSON is serialised from the same sorted object as the XML.
                    if (hasChange)
                    {
                        hf.fonts.Sort();
                        hf.save(filename);

                        // also write a json file for webaccess
                        filename = TVTFontDir + @"\misc\webaccessFontFiles\fontface.json";
                        string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(hf, Newtonsoft.Json.Formatting.Indented);
                        StreamWriter sw = new StreamWriter(filename, false, System.Text.Encoding.UTF8);
                        sw.Write(jsonString);
                        sw.Close();
                        sw.Dispose();
                    }
                }
            }
            catch (Exception er)
            {
                AjouteDebugPart("findAllFontNames error: " + er.Message);
            }
            return result;
        }

        /// <summary>
        /// Reads one font file through WPF and files it under its en-us Win32 family name, picking
        /// the style slot from the en-us face name. Oblique counts as Italic, and any face name not
        /// listed goes to the regular slot. A slot that is already filled keeps its first file. Any
        /// exception while loading the file or reading its names skips the file silently.
        /// </summary>
        public void findFontName1(string filename, ref List<myFontEntry> mfe)
        {
            try
            {
                System.Windows.Media.GlyphTypeface mixFont = new System.Windows.Media.GlyphTypeface(new Uri(filename));

                string name = mixFont.Win32FamilyNames[new System.Globalization.CultureInfo("en-us")];
                string subname = mixFont.Win32FaceNames[new System.Globalization.CultureInfo("en-us")];
                bool found = false;
                myFontEntry mfe2 = new myFontEntry();
                if (mfe.Count > 0)
                {
                    for (int i = 0; i < mfe.Count; i++)
                    {
                        // Families are matched by exact, case-sensitive name, so names differing
                        // only in case produce separate entries.
                        if (mfe[i].name == name)
                        {
                            mfe2 = mfe[i];
                            found = true;
                            break;
                        }
                    }
                }
                switch (subname)
                {
                    case "Regular":
                        if (mfe2.filename == "") mfe2.filename = Path.GetFileName(filename);
                        break;
                    case "Bold":
                        if (mfe2.boldFilename == "") mfe2.boldFilename = Path.GetFileName(filename);
                        break;
                    case "Italic":
                        if (mfe2.italicFilename == "") mfe2.italicFilename = Path.GetFileName(filename);
                        break;
                    case "Bold Italic":
                        if (mfe2.boldItalicFilename == "") mfe2.boldItalicFilename = Path.GetFileName(filename);
                        break;
                    case "Oblique":
                        if (mfe2.italicFilename == "") mfe2.italicFilename = Path.GetFileName(filename);
                        break;
                    case "Bold Oblique":
                        if (mfe2.boldItalicFilename == "") mfe2.boldItalicFilename = Path.GetFileName(filename);
                        break;
                    default:
                        if (mfe2.filename == "") mfe2.filename = Path.GetFileName(filename);
                        break;
                }

                if (found == false)
                {
                    mfe2.name = name;
                    mfe.Add(mfe2);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies the same merging as findFontName1, driven by a SharpFont face: the family is
        /// face.FamilyName and the slot comes from face.StyleName. filename is stored as given, and
        /// the caller passes a bare file name.
        /// </summary>
        public void findFontName2(string filename, SharpFont.Face face, ref List<myFontEntry> mfe)
        {
            try
            {
                bool found = false;
                myFontEntry mfe2 = new myFontEntry();
                if (mfe.Count > 0)
                {
                    for (int i = 0; i < mfe.Count; i++)
                    {
                        if (mfe[i].name == face.FamilyName)
                        {
                            mfe2 = mfe[i];
                            found = true;
                            break;
                        }
                    }
                }

                // bDefault stays true for "?", "Regular" and any style name not listed; all of
                // these go to the regular slot if it is still empty.
                bool bDefault = true;
                switch (face.StyleName)
                {
                    case "?":
                        break;
                    case "Regular":
                        break;
                    case "Bold":
                        bDefault = false;
                        if (mfe2.boldFilename == "") mfe2.boldFilename = filename;
                        break;
                    case "Italic":
                        bDefault = false;
                        if (mfe2.italicFilename == "") mfe2.italicFilename = filename;
                        break;
                    case "Bold Italic":
                        bDefault = false;
                        if (mfe2.boldItalicFilename == "") mfe2.boldItalicFilename = filename;
                        break;
                    case "Oblique":
                        bDefault = false;
                        if (mfe2.italicFilename == "") mfe2.italicFilename = filename;
                        break;
                    case "Bold Oblique":
                        bDefault = false;
                        if (mfe2.boldItalicFilename == "") mfe2.boldItalicFilename = filename;
                        break;
                }

                if (bDefault)
                {
                    if (mfe2.filename == "") mfe2.filename = filename;
                }

                if (found == false)
                {
                    mfe2.name = face.FamilyName;
                    mfe.Add(mfe2);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Given the path of a true type font file, return the font name.
        /// </summary>
        /// <param name="filename">Pathname to TTF file</param>
        /// <returns>Font name</returns>
        public string findFontName(string filename)
        {
            FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            BinaryReader reader = new BinaryReader(stream);

            //Read in the header
            byte[] buffer2 = reader.ReadBytes(System.Runtime.InteropServices.Marshal.SizeOf(ttOffsetTable));
            // Swapping byte pairs turns each 16-bit big-endian field into host order before the
            // bytes are marshalled into TT_OFFSET_TABLE.
            buffer2 = BigEndian(buffer2);
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(buffer2.Length);
            System.Runtime.InteropServices.Marshal.Copy(buffer2, 0, ptr, buffer2.Length);
            TT_OFFSET_TABLE offsetTable = (TT_OFFSET_TABLE)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(TT_OFFSET_TABLE));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);


            //Check the header 
            if (offsetTable.uMajorVersion != 1 || offsetTable.uMinorVersion != 0)
                return "";

            //Find the table
            bool found = false;
            TT_TABLE_DIRECTORY tblDir = new TT_TABLE_DIRECTORY();
            // Table directory records follow the offset table directly in the stream and are not
            // pair-swapped. The four tag fields are concatenated and compared with "name", and
            // only the matching record's 32-bit length and offset are byte-reversed.
            for (int i = 0; i < offsetTable.uNumOfTables; i++)
            {
                byte[] buffer1 = reader.ReadBytes(System.Runtime.InteropServices.Marshal.SizeOf(tblDir));
                ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(buffer1.Length);
                System.Runtime.InteropServices.Marshal.Copy(buffer1, 0, ptr, buffer1.Length);
                tblDir = (TT_TABLE_DIRECTORY)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(TT_TABLE_DIRECTORY));
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
                string temp = tblDir.szTag1.ToString()
                            + tblDir.szTag2.ToString()
                            + tblDir.szTag3.ToString()
                            + tblDir.szTag4.ToString();
                if (temp != null)
                {
                    if (temp.ToString() == "name")
                    {
                        //Found it
                        found = true;
                        // Reversing all four bytes turns a 32-bit big-endian value into host
                        // order; a pair swap alone would leave the two halves in the wrong order.
                        byte[] r1 = System.BitConverter.GetBytes(tblDir.uLength);
                        byte[] r2 = System.BitConverter.GetBytes(tblDir.uOffset);
                        System.Array.Reverse(r1);
                        System.Array.Reverse(r2);
                        tblDir.uLength = System.BitConverter.ToUInt32(r1, 0);
                        tblDir.uOffset = System.BitConverter.ToUInt32(r2, 0);
                        break;
                    }
                }
            }

            if (found)
            {
                //Seek to the start of the table
                stream.Position = tblDir.uOffset;

                //Read the header of the name table (its a table within a table)
                buffer2 = reader.ReadBytes(System.Runtime.InteropServices.Marshal.SizeOf(ttNTHeader));
                // The name table header's 16-bit fields, including the record count and the
                // storage offset, are pair-swapped the same way.
                buffer2 = BigEndian(buffer2);
                ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(buffer2.Length);
                System.Runtime.InteropServices.Marshal.Copy(buffer2, 0, ptr, buffer2.Length);
                TT_NAME_TABLE_HEADER nameHeader = (TT_NAME_TABLE_HEADER)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(TT_NAME_TABLE_HEADER));
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);

                //Now loop through the records to find the entry for the font name
                found = false;
                for (int i = 0; i < nameHeader.uNRCount; i++)
                {
                    byte[] buffer1 = reader.ReadBytes(System.Runtime.InteropServices.Marshal.SizeOf(ttNMRecord));
                    buffer1 = BigEndian(buffer1);
                    ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(buffer1.Length);
                    System.Runtime.InteropServices.Marshal.Copy(buffer1, 0, ptr, buffer1.Length);
                    TT_NAME_RECORD ttRecord = (TT_NAME_RECORD)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(TT_NAME_RECORD));
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
                    // Name ID 1 is the font family name in the TrueType name table. The string
                    // lies at table offset plus storage offset plus the record's string offset,
                    // and the first such record with a non-empty string is returned.
                    if (ttRecord.uNameID == 1)
                    {
                        //Seek to the location of the font name
                        stream.Position = tblDir.uOffset + ttRecord.uStringOffset + nameHeader.uStorageOffset;

                        //Read in the font name
                        char[] chars = reader.ReadChars((int)ttRecord.uStringLength);
                        // ReadChars decodes with the reader's default UTF-8 encoding, which gives
                        // one char per byte for plain ASCII. A string stored as 16-bit big-endian
                        // text therefore arrives with a zero char before each letter.
                        if (chars.Length > 0)
                        {
                            string fontName = "";
                            // A leading zero marks that two-byte form, and only every second char
                            // is kept. Example: bytes 00 41 00 42 read as '\0', 'A', '\0', 'B' and
                            // give "AB". Single-byte text is used as read.
                            if (chars[0] == 0)
                            {
                                char[] c1 = new char[chars.Length / 2];
                                for (int i1 = 0; i1 < chars.Length / 2; i1++)
                                {
                                    c1[i1] = chars[i1 * 2 + 1];
                                }
                                fontName = new string(c1);
                            }
                            else
                            {
                                fontName = new string(chars);
                            }

                            return fontName;
                        }
                    }
                }
            }
            // The empty string is also returned when the file has no name table or no non-empty
            // family record.
            return "";
        }

        /// <summary>
        /// Swap the byte order of each two byte pair.
        /// </summary>
        private byte[] BigEndian(byte[] bLittle)
        {
            byte[] bBig = new byte[bLittle.Length];

            // The loop stops before a lone last byte, so for an odd length the final byte of the
            // result stays 0. Example: 00 01 00 02 becomes 01 00 02 00.
            for (int i = 0; i < bLittle.Length - 1; i += 2)
            {
                byte b1 = bLittle[i];
                byte b2 = bLittle[i + 1];
                bBig[i] = b2;
                bBig[i + 1] = b1;
            }

            return bBig;
        }
        /// <summary>
        /// Copies one XML section from filenameS into filenameD by plain text search. The span from
        /// the first opening tag up to, but not including, the first closing tag is taken from the
        /// source and replaces the same span in the destination, whose closing tag is kept. Example
        /// with tag x: source "&lt;a&gt;&lt;x&gt;1&lt;/x&gt;&lt;/a&gt;" gives "&lt;x&gt;1", and
        /// destination "&lt;x&gt;0&lt;/x&gt;" becomes "&lt;x&gt;1&lt;/x&gt;". If either file lacks
        /// either tag, nothing is written.
        /// </summary>
        public void replaceAppSettings(string xmlTag, string filenameS, string filenameD)
        {
            string source = "";
            try
            {
                string srctag = "<" + xmlTag + ">";
                string srctagend = "</" + xmlTag + ">";
                StreamReader sr = new StreamReader(filenameS, System.Text.Encoding.UTF8);
                string source1 = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();

                // The opening tag must appear exactly as "<tag>"; an opening tag with attributes
                // does not match, and the method returns without writing.
                int n = source1.IndexOf(srctag);
                if (n == -1) return;
                int n1 = source1.IndexOf(srctagend);
                if (n1 == -1) return;
                source = source1.Substring(n, n1 - n);

                TVT.AjouteDebug("getAppSettings res length=" + source.Length);

                // This second read opens filenameD, so the section is spliced into the
                // destination text and the result is written over filenameD.
                sr = new StreamReader(filenameD, System.Text.Encoding.UTF8);
                string source2 = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();

                n = source2.IndexOf(srctag);
                if (n == -1) return;
                n1 = source2.IndexOf(srctagend);
                if (n1 == -1) return;

                // Text before the opening tag and from the closing tag onwards is kept from
                // filenameD, so only the section body changes.
                string res = source2.Substring(0, n) + source + source2.Substring(n1);
                TVT.AjouteDebug("getAppSettings replace length=" + res.Length);

                StreamWriter sw = new StreamWriter(filenameD, false, System.Text.Encoding.UTF8);
                sw.Write(res);
                sw.Close();
                sw.Dispose();

            }
            catch (Exception er)
            {
                TVT.AjouteDebug("getAppSettings exception =" + er.Message);
            }
        }
    }
}
