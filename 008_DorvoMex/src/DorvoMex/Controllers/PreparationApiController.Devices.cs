/*
 * Serves authorized Web API calls about display devices and cached media. It checks whether a
 * schedule group, a schedule or a database XML file changed since a client timestamp, reads and
 * saves one device's properties, and passes device lists, states and remote commands through to
 * shared helpers. getDevice and saveDevice apply the same gate: view bag, signed-in e-mail, a
 * web-access bit, and a level check that includes extra levels from the rights array. Both wrap
 * the device record with metArgument after loading, and saveDevice calls faitArgument before
 * saving. The Twitter path runs testTwitter → chercheTweets → chercheTweetsDownloadImage →
 * downloadFile, keeping a per-feed cache folder whose picture numbering is tracked in
 * picturesList.xml. Logging goes through AjouteDebug, and most failures come back as sentinel
 * return values rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Http;
using QuaviZo.sources;
using LinqToTwitter;
using System.Text;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Returns an anonymous { time, date }. time is the seconds from the parsed last value to
        /// the item's last change, and date is that change written in the same pattern, so the
        /// client can send it back as last on its next call. type 1 reads name as a schedule group
        /// ID, type 2 as a schedule ID, and any other type as a database file name. 0 signals
        /// missing input, an unknown item or an error; null comes back only when the view bag is
        /// unavailable in type 1 or 2.
        /// </summary>
        [Authorize]
        [HttpGet]
        public object getTvtAngTableDate(string name, string last, int type = 0)
        {
            try
            {
                // Both arguments must be non-null and non-empty; otherwise control falls straight
                // to the final return 0.
                if ((name != null) && (last != null) && (last != "") && (name != ""))
                {
                    // Baseline kept when last cannot be parsed. The result is then measured from
                    // this old value and is clamped to int.MaxValue for any change more than about
                    // 68 years after it.
                    DateTime dlast = new DateTime(1900, 1, 1);
                    try
                    {
                        var provider = new CultureInfo("fr-FR");
                        // Uses the same day/month/year hour:minute:second pattern as the date
                        // field returned below; any other layout throws and leaves the baseline in
                        // place.
                        dlast = DateTime.ParseExact(last, "dd/MM/yyyy HH:mm:ss", provider);
                    }
                    catch (Exception e)
                    {
                        AjouteDebug("getTvtAngTableDate Exception error in date parse:" + e.Message.ToString());
                    }

                    if (type == 1)
                    {
                        int groupID = 0;
                        try
                        {
                            // A non-numeric name leaves groupID at 0, and the next check treats 0
                            // as no group, so ID 0 is never looked up.
                            groupID = int.Parse(name);
                        }
                        catch
                        {
                        }
                        if (groupID == 0) return 0;

                        try
                        {
                            myViewBag v = getViewBag(true);
                            if (v == null)
                            {
                                return null;
                            }

                            QuaviZo.sources.ScheduleGroups sg= v.myTVTHelper.TVT.tvtEVW.getScheduleGroupsSQL(groupID);
                            if (sg == null)
                            {
                                AjouteDebug("loadDefinitionsGroup cannot found group id=" + groupID);
                                return 0;
                            }
                            // Clamping keeps the cast in range. 2147483647 seconds is about 68
                            // years, so measuring from the 1900 baseline yields int.MaxValue. A
                            // group changed 90 seconds after last yields 90, and a negative value
                            // means last is later than the stored change.
                            int totalSeconds = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, sg.lastModified.Subtract(dlast).TotalSeconds));
                            return new { time = totalSeconds, date = sg.lastModified.ToString("dd/MM/yyyy HH:mm:ss") };
                        }
                        catch
                        {
                        }
                        // Reached when the group lookup throws; here the exception is swallowed
                        // without a log entry, unlike the schedule branch.
                        return 0;
                    }
                    
                    if (type == 2)
                    {
                        int scheduleID = 0;
                        try
                        {
                            scheduleID = int.Parse(name);
                        }
                        catch
                        {
                        }
                        // Same rule as for groups: a non-numeric name or ID 0 returns 0 without a
                        // lookup.
                        if (scheduleID == 0) return 0;

                        try
                        {
                            myViewBag v = getViewBag(true);
                            if (v == null)
                            {
                                return null;
                            }

                            QuaviZo.sources.Schedule sc = v.myTVTHelper.TVT.tvtEVW.getScheduleSQL(scheduleID,1);
                            if (sc == null)
                            {
                                AjouteDebug("getScheduleSQL cannot found schedule id=" + scheduleID);
                                return 0;
                            }
                            // Same clamped difference as in the group branch, measured against the
                            // schedule's lastModified.
                            int totalSeconds = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, sc.lastModified.Subtract(dlast).TotalSeconds));
                            return new { time = totalSeconds, date = sc.lastModified.ToString("dd/MM/yyyy HH:mm:ss") };
                        }
                        catch(Exception e)
                        {
                            AjouteDebug("getTvtAngTableDate for schedule Exception error:" + e.Message.ToString());
                        }
                        return 0;
                    }

                    // The converted name is placed between misc\Databases\ under mediasDir and the
                    // .xml extension to build the path that is checked.
                    name = transString(name, false);
                    string f;
                    f = mediasDir + "\\misc\\Databases\\" + name + ".xml";
                    if (File.Exists(f))
                    {
                        FileInfo fi = new FileInfo(f);
                        // For files, the change time is the file system's last write time in local
                        // time; the subtraction ignores DateTime kinds, so both values are treated
                        // as plain clock readings.
                        TimeSpan ts = fi.LastWriteTime.Subtract(dlast);
                        return new { time = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, ts.TotalSeconds)), date = fi.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss") };
                    }
                    else
                    {
                        AjouteDebug("getTvtAngTableDate cannot find " + f);
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getTvtAngTableDate Exception error:" + e.Message.ToString());
            }
            // Shared fallback for empty inputs, a missing file and any exception caught by the
            // outer handler.
            return 0;
        }


        /// <summary>
        /// Returns a flattened copy of one device record with a readable infos summary, or null
        /// when the caller may not see it or anything fails. Access needs a non-empty user e-mail,
        /// position 2 of webAccessRights, and a device level that lies under the user's starting
        /// level or under one of the extra levels held in the rights array.
        /// </summary>
        [Authorize]
        [HttpPost]
        public deviceProperties getDevice(int deviceId)
        {
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                return null;
            }
            if (v.userEmail == "") return null;

            // Position 2 of webAccessRights gates both reading and saving devices.
            bool b = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 2);
            if (!b) return null;

            try
            {
                var pd = v.myTVTHelper.getComputer(deviceId);
                if (pd == null) return null;
                Dictionary<int, ScheduleLevels> lists = v.myTVTHelper.getScheduleLevels(v.tvtUser, false);
                if (lists == null) return null;

                // The user's own startingLevel is tried first; the extra levels are consulted only
                // when it does not admit the device's level.
                bool g = v.myTVTHelper.verifieSiLevelDansStartingLevel(lists, v.tvtUser, pd.level, v.tvtUser.startingLevel);
                if (!g)
                {
                    // Extra levels sit at every second entry from offset 460: indexes 460, 462,
                    // 464, 466 and 468, five slots in all. A zero slot counts as empty and is
                    // skipped, and the first slot that admits pd.level ends the search.
                    int decalage = 460;
                    for (int i=0; i< 10; i+=2)
                    {
                        if (v.tvtUser.R.rights[decalage + i] != 0)
                        {
                            int extraLevel = v.tvtUser.R.rights[decalage + i];
                            g = v.myTVTHelper.verifieSiLevelDansStartingLevel(lists, v.tvtUser, pd.level, extraLevel);
                            if (g)
                            {
                                break;
                            }
                        }
                    }
                }
                // A device outside every permitted level is answered exactly like a missing one,
                // with null.
                if (!g) return null;

                //pd est en version avec arguments
                pd.metArgument();

                deviceProperties dp = new deviceProperties();
                dp.counterID = pd.counterID;
                dp.PCName = pd.PCName;
                dp.machineCode = pd.machineCode;
                dp.type = pd.type;
                dp.company_ID = pd.company_ID;
                dp.Description = pd.Description;
                dp.MaintenanceType = pd.MaintenanceType;
                dp.MaintenanceLogin = pd.MaintenanceLogin;
                dp.MaintenancePassword = pd.MaintenancePassword;
                dp.MaintenanceName = pd.MaintenanceName;
                dp.S1 = pd.S1;
                dp.S2 = pd.S2;
                dp.S3 = pd.S3;
                dp.S4 = pd.S4;
                dp.S5 = pd.S5;
                dp.S6 = pd.S6;

                dp.level = pd.level;
                dp.levelName = pd.levelName;
                // Level 0 keeps the stored levelName. Otherwise, when the level query returns at
                // least one row, the name is rebuilt through getFullScheduleLevelName and replaces
                // the stored one if they differ.
                if (dp.level!=0)
                {
                    var lists2 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, dp.level, 2, "");
                    if (lists2 != null)
                    {
                        if (lists2.Count > 0)
                        {
                            ScheduleLevels cml = lists2[0];
                            // putArgument runs on the first returned level before the full name is
                            // built; the level object itself is not copied into dp.
                            cml.putArgument();
                            string n = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, dp.level);
                            if (dp.levelName != n)
                            {
                                dp.levelName = n;
                            }
                        }
                    }
                }

                dp.present = pd.present;
                dp.doNotSendAlarm = pd.doNotSendAlarm;
                dp.picture = pd.picture;
                dp.flag1 = pd.flag1;
                dp.IP = pd.IP;
                dp.infoIP = pd.infoIP;
                dp.lat = pd.lat;
                dp.lon = pd.lon;
                dp.RDPHeight = pd.RDPHeight;
                dp.RDPWidth = pd.RDPWidth;
                dp.Kasa1 = pd.Kasa1;
                dp.Kasa2 = pd.Kasa2;
                dp.Kasa3 = pd.Kasa3;
                dp.MAC = pd.MAC;
                dp.freeSpace = pd.freeSpace;
                dp.alarm = pd.alarm;
                dp.ipLocal = pd.ipLocal;
                dp.licencePb = pd.licencePb;
                dp.var0 = pd.var0;
                dp.var1 = pd.var1;
                dp.var2 = pd.var2;

                dp.infos = "";
                // The prefix marks the device family before the machine code. Raspberry and
                // permanent web TV get no prefix, and types not listed keep the empty string.
                // Example: an Android device with counterID 12 gives "A: " plus its machine code
                // plus " ID = 12"; a Raspberry gives just " ID = 12".
                switch (pd.type)
                {
                    case (int)BraraLinDevice.TypeDevice.WINDOWS:
                        dp.infos = "W: " + pd.machineCode;
                        break;

                    case (int)BraraLinDevice.TypeDevice.RASPBERRY:
                    case (int)BraraLinDevice.TypeDevice.WEB_TV_PERMANENTE:
                        dp.infos = "";
                        break;

                    case (int)BraraLinDevice.TypeDevice.ANDROID:
                        dp.infos = "A: " + pd.machineCode;
                        break;

                    case (int)BraraLinDevice.TypeDevice.SOLARIS:
                        dp.infos = "S: " + pd.machineCode;
                        break;

                    case (int)BraraLinDevice.TypeDevice.LG:
                        dp.infos = "LG: " + pd.machineCode;
                        break;

                    case (int)BraraLinDevice.TypeDevice.HUAWEI:
                        dp.infos = "H: " + pd.machineCode;
                        break;
                }
                dp.infos = dp.infos + " ID = " + pd.counterID.ToString();
                // Each optional detail is appended on its own CRLF line only when non-empty, in
                // the order MAC, localIP, IP, freeSpace, then var0 to var2.
                if (pd.MAC != "")
                {
                    dp.infos = dp.infos + "\r\nMAC = " + pd.MAC;
                }
                if (pd.ipLocal != "")
                {
                    dp.infos = dp.infos + "\r\nlocalIP = " + pd.ipLocal;
                }
                if (pd.IP != "")
                {
                    dp.infos = dp.infos + "\r\nIP = " + pd.IP;
                }
                if (pd.freeSpace != 0)
                {
                    // freeSpace is held in tenths: 157 gives j = 15 and f = 7, shown as "15.7Go".
                    // A value of 0 adds no line.
                    int f = pd.freeSpace % 10;
                    int j = pd.freeSpace / 10;
                    dp.infos = dp.infos + "\r\nfreeSpace = " + j.ToString() + "." + f.ToString() + "Go";
                }
                if (pd.var0 != "")
                {
                    dp.infos = dp.infos + "\r\nvar0 = " + pd.var0;
                }
                if (pd.var1 != "")
                {
                    dp.infos = dp.infos + "\r\nvar1 = " + pd.var1;
                }
                if (pd.var2 != "")
                {
                    dp.infos = dp.infos + "\r\nvar2 = " + pd.var2;
                }

                // The message checkbox comes from position 12 of bufVX[11] on the singleton
                // object, not from pd, so it does not depend on deviceId.
                b = v.myTVTHelper.getBitFromValue(v.myTVTHelper.mySingletonForTVT.TVT.tvt.tvto.bufVX[11], 12);
                if (b) dp.checkboxMessageFlag = true;

                // The four lowest bits of doNotSendAlarm (masks 0x1, 0x2, 0x4, 0x8) map to
                // checkboxState1 to 4; saveDevice writes them back through positions 0 to 3.
                if ((pd.doNotSendAlarm & 0x1) != 0) dp.checkboxState1 = true;
                if ((pd.doNotSendAlarm & 0x2) != 0) dp.checkboxState2 = true;
                if ((pd.doNotSendAlarm & 0x4) != 0) dp.checkboxState3 = true;
                if ((pd.doNotSendAlarm & 0x8) != 0) dp.checkboxState4 = true;

                // selectedDevices is stored as Base64 of UTF-8 text and decoded here to plain
                // text. If the stored value is not valid Base64, dp.selectedDevices keeps its
                // default and the error is logged.
                if (pd.selectedDevices != "")
                {
                    try
                    {
                        byte[] bsel = Convert.FromBase64String(pd.selectedDevices);
                        dp.selectedDevices = Encoding.UTF8.GetString(bsel);
                    }
                    catch (Exception e)
                    {
                        AjouteDebug("getDevice Exception1 error:" + e.Message.ToString()); ;
                    }
                    AjouteDebug("getDevice dp.selectedDevices=" + dp.selectedDevices + " res.selectedDevices=" + pd.selectedDevices);
                }

                return dp;
            }
            catch (Exception e)
            {
                AjouteDebug("getDevice Exception error:" + e.Message.ToString()); ;
            }
            return null;
        }


        /// <summary>
        /// Applies the editable subset of deviceProperties to the stored device and saves it only
        /// if something changed. Returns "OK" on success even when nothing changed. Otherwise it
        /// returns "error" for a missing view bag, e-mail or access bit, "error0" for an unknown
        /// device, "error1" when levels cannot be read, "error2" for a device outside the user's
        /// levels, and "error4" when an exception escapes.
        /// </summary>
        [Authorize]
        [HttpPost]
        public string saveDevice(int deviceId, deviceProperties dp)
        {
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                return "error";
            }

            if (v.userEmail == "") return "error";

            bool b = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 2);
            if (!b) return "error";

            try
            {
                var pd = v.myTVTHelper.getComputer(deviceId);
                if (pd == null) return "error0";

                Dictionary<int, ScheduleLevels> lists = v.myTVTHelper.getScheduleLevels(v.tvtUser, false);
                if (lists == null) return "error1";

                // The permission check repeats the one in getDevice, so any device that can be
                // read can also be saved.
                bool g = v.myTVTHelper.verifieSiLevelDansStartingLevel(lists, v.tvtUser, pd.level, v.tvtUser.startingLevel);
                if (!g)
                {
                    int decalage = 460;
                    for (int i = 0; i < 10; i += 2)
                    {
                        if (v.tvtUser.R.rights[decalage + i] != 0)
                        {
                            int extraLevel = v.tvtUser.R.rights[decalage + i];
                            g = v.myTVTHelper.verifieSiLevelDansStartingLevel(lists, v.tvtUser, pd.level, extraLevel);
                            if (g)
                            {
                                break;
                            }
                        }
                    }
                }
                if (!g) return "error2";

                //pd est en version avec arguments
                pd.metArgument();
                // ch records whether any field differs, and it alone decides whether faitArgument
                // and saveComputer run.
                bool ch = false;

                // Only these fields, selectedDevices and the four checkbox bits are taken from dp.
                // Name, type, level, MAC and the other fields of pd are never overwritten here.
                if (dp.doNotSendAlarm != pd.doNotSendAlarm)
                {
                    ch = true;
                    // The whole value is copied here, but positions 0 to 3 are later forced to
                    // match the checkbox states, so the checkboxes take precedence for those four
                    // flags.
                    pd.doNotSendAlarm = dp.doNotSendAlarm;
                }

                if (dp.picture != pd.picture)
                {
                    ch = true;
                    pd.picture = dp.picture;
                }

                if (dp.IP != pd.IP)
                {
                    ch = true;
                    pd.IP = dp.IP;
                }

                if (dp.infoIP != pd.infoIP)
                {
                    ch = true;
                    pd.infoIP = dp.infoIP;
                }

                if (dp.flag1 != pd.flag1)
                {
                    ch = true;
                    pd.flag1 = dp.flag1;
                }

                if (dp.lat != pd.lat)
                {
                    ch = true;
                    pd.lat = dp.lat;
                }

                if (dp.lon != pd.lon)
                {
                    ch = true;
                    pd.lon = dp.lon;
                }

                if (dp.RDPHeight != pd.RDPHeight)
                {
                    ch = true;
                    pd.RDPHeight = dp.RDPHeight;
                }

                if (dp.RDPWidth != pd.RDPWidth)
                {
                    ch = true;
                    pd.RDPWidth = dp.RDPWidth;
                }

                if (dp.Kasa1 != pd.Kasa1)
                {
                    ch = true;
                    pd.Kasa1 = dp.Kasa1;
                }

                if (dp.Kasa2 != pd.Kasa2)
                {
                    ch = true;
                    pd.Kasa2 = dp.Kasa2;
                }

                if (dp.Kasa3 != pd.Kasa3)
                {
                    ch = true;
                    pd.Kasa3 = dp.Kasa3;
                }

                try
                {
                    // The stored list is decoded first so it can be compared with the plain text
                    // getDevice handed out; a null or empty stored value counts as an empty list.
                    string received = "";
                    if ((pd.selectedDevices != null) && (pd.selectedDevices != ""))
                    {
                        byte[] brec = Convert.FromBase64String(pd.selectedDevices);
                        received = Encoding.UTF8.GetString(brec);
                    }
                    if (dp.selectedDevices != received)
                    {
                        ch = true;
                        // A changed list is stored back as Base64 of its UTF-8 bytes, the form
                        // getDevice decodes.
                        byte[] bytesToEncode = Encoding.UTF8.GetBytes(dp.selectedDevices);
                        pd.selectedDevices = Convert.ToBase64String(bytesToEncode);
                    }
                }
                catch (Exception e)
                {
                    AjouteDebug("getPlayerPCList2 Exception1 error:" + e.Message.ToString());
                    // A failure here clears the list on pd. When the stored value fails to decode,
                    // this block sets no ch, so the cleared value is saved only if another field
                    // changed.
                    pd.selectedDevices = "";
                }
                AjouteDebug("SaveDevice res.doNotSendAlarm=" + pd.doNotSendAlarm + " res.selectedDevices=" + pd.selectedDevices);

                // valNew mirrors checkboxState1, and the flag is rewritten only when it differs
                // from its current value in pd.
                bool valNew = false;
                if (dp.checkboxState1) valNew = true;
                b = v.myTVTHelper.getBitFromValue(pd.doNotSendAlarm, 0);
                AjouteDebug("SaveDevice valNew=" + valNew + " val=" + b);
                if (b != valNew)
                {
                    ch = true;
                    pd.doNotSendAlarm = v.myTVTHelper.setValueFromBit(pd.doNotSendAlarm, 0, valNew);
                }
                AjouteDebug("SaveDevice après res.doNotSendAlarm=" + pd.doNotSendAlarm);

                // Same pattern for checkboxState2, 3 and 4 at positions 1, 2 and 3.
                valNew = false;
                if (dp.checkboxState2) valNew = true;
                b = v.myTVTHelper.getBitFromValue(pd.doNotSendAlarm, 1);
                if (b != valNew)
                {
                    ch = true;
                    pd.doNotSendAlarm = v.myTVTHelper.setValueFromBit(pd.doNotSendAlarm, 1, valNew);
                }

                valNew = false;
                if (dp.checkboxState3) valNew = true;
                b = v.myTVTHelper.getBitFromValue(pd.doNotSendAlarm, 2);
                if (b != valNew)
                {
                    ch = true;
                    pd.doNotSendAlarm = v.myTVTHelper.setValueFromBit(pd.doNotSendAlarm, 2, valNew);
                }

                valNew = false;
                if (dp.checkboxState4) valNew = true;
                b = v.myTVTHelper.getBitFromValue(pd.doNotSendAlarm, 3);
                if (b != valNew)
                {
                    ch = true;
                    pd.doNotSendAlarm = v.myTVTHelper.setValueFromBit(pd.doNotSendAlarm, 3, valNew);
                }

                if (ch)
                {
                    // faitArgument runs just before saveComputer, mirroring the metArgument call
                    // made right after loading.
                    pd.faitArgument();
                    v.myTVTHelper.saveComputer(pd);
                }
                return "OK";
            }
            catch (Exception e)
            {
                AjouteDebug("getPlayerPCList2 Exception error:" + e.Message.ToString());
            }
            return "error4";
        }




        /// <summary>
        /// Pass-through to getPlayerPCList2 with the same guid and level; the CompressFilter
        /// attribute applies to the response.
        /// </summary>
        [Authorize]
        [CompressFilter]
        [HttpGet]
        public IEnumerable<QuaviZo.sources.BraraLinResponseComputersEVW> getDevicesList2(string guid = "", int level = 0)
        {
            return getPlayerPCList2(guid, level);
        }

        /// <summary>
        /// Wraps the single result of sendCommandEveryWhere in a one-item list. A null command is
        /// logged and answered with null instead of a list.
        /// </summary>
        [Authorize]
        [CompressFilter]
        [HttpPost]
        public IEnumerable<everyWhereResult> everyWhereSendCom(string guid, everyWhereCommand com)
        {
            if (com==null)
            {
                AjouteDebug("everyWhereSendCom received com=null!");
                return null;
            }

            List <everyWhereResult> r=new List<everyWhereResult>();
            r.Add(sendCommandEveryWhere(com, guid));
            return r;
        }


        /// <summary>
        /// Pass-through to getPlayerPCState for the given guid.
        /// </summary>
        [Authorize]
        [CompressFilter]
        [HttpGet]
        public IEnumerable<PlayerPCState> getDevicesStates(string guid = "")
        {
            return getPlayerPCState(guid);
        }



        /// <summary>
        /// Lazily computes and caches cloudNumber, where -1 means not yet computed. The result is 1
        /// when the configured mediasURL, lowercased, contains the host fragment tested below, and
        /// 0 otherwise.
        /// </summary>
        private int getCloud()
        {
            if (cloudNumber==-1)
            {
                // Set to 0 before the configuration is read, so if that read throws (for example
                // with no Configuration entry), later calls return 0 without trying again.
                cloudNumber = 0;
                configuration conf = HttpContext.Current.Application["Configuration"] as configuration;
                string u = conf.mediasURL.ToLower();
                if (u.Contains("cloud.example"))
                {
                    cloudNumber = 1;
                }
            }
            return cloudNumber;
        }


        /// <summary>
        /// Deletes the folder and everything in it when it exists. Only IOException is caught and
        /// logged; other exceptions reach the caller.
        /// </summary>
        private void seLogerFaitMenage(string dirname)
        {
            if (Directory.Exists(dirname))
            {
                try
                {
                    Directory.Delete(dirname, true);
                }
                catch (IOException )
                {
                    AjouteDebug("deleteDirectory error");
                }
            }
        }


        /// <summary>
        /// The parameter file is looked up first under the media folder and then under the BraraLin
        /// install folder; false means missing parameters, an error, or no tweet turned into an
        /// item.
        /// </summary>
        public bool testTwitter(string name, string site, int maxDays ,int maxTweets)
        {
            myViewBag v = getViewBag(false);
            if (v == null)
            {
                return false;
            }
            string f;
            f = mediasDir + "\\prive\\TVTTwitterParams.xml";
            if (!File.Exists(f))
            {
                f = BraraLinDir + "\\prive\\dotnet\\QuaviZoScanner\\TVTTwitterParams.xml";
                if (!File.Exists(f))
                {
                    AjouteDebug("testTwitter TVTTwitterParams.xml doesn't exist!");
                    return false;
                }
            }

            try
            {
                AjouteDebug("TVTTwitterParams.xml exists!");
                TVTTwitterParams ttp = new TVTTwitterParams();
                ttp = ttp.load(f);
                if (ttp == null)
                {
                    AjouteDebug("testTwitter TVTTwitterParams.xml null!");
                    return false;
                }

                if (ttp != null)
                {
                    // The four values loaded from the parameter file become a single-user
                    // in-memory credential store for the Twitter context.
                    var auth = new SingleUserAuthorizer
                    {
                        CredentialStore = new SingleUserInMemoryCredentialStore
                        {
                            ConsumerKey = ttp.consumerKey,
                            ConsumerSecret = ttp.consumerSecret,
                            AccessToken = ttp.accessToken,
                            AccessTokenSecret = ttp.accessTokenSecret
                        }
                    };
                    // The result of chercheTweets is returned directly, so true means at least one
                    // tweet was written as an item.
                    return chercheTweets(v, auth, name, site, maxDays, maxTweets);
                }
                AjouteDebug("testTwitter TVTTwitterParams=null!");
            }
            catch (Exception e)
            {
                if (e.Message != null)
                {
                    AjouteDebug("testTwitter catch error: " + e.Message);
                }
            }
            return false;
        }


        private string transformeTweet(string source)
        {
            string s = source;

            // Each pass removes at least the four characters "http", so the loop ends; any
            // occurrence of those letters is cut this way, not only links.
            while (s.IndexOf("http") != -1)
            {
                int p=s.IndexOf("http");
                if (p != -1)
                {
                    int p2 = s.IndexOf(' ', p);
                    if (p2 != -1)
                    {
                        s = s.Substring(0, p)+s.Substring(p2);
                    }
                    else
                    {
                        s = s.Substring(0, p);
                    }
                }
            }

            s = s.Replace("…","");
            // Two passes: four spaces become two and then one, while a run of six leaves two.
            s = s.Replace("  ", " ");
            s = s.Replace("  ", " ");

            return s;
        }


        /// <summary>
        /// Returns the picture number recorded for the original URL in name, or 0 when none is
        /// recorded. If the entry exists but its dcfile file has vanished from root\pictures, the
        /// entry is dropped and 0 is returned so the caller downloads the image again. Only the
        /// first matching entry is checked.
        /// </summary>
        private int retourneNumeroImage(seLogerPictures slp, string name, string root)
        {
            if ((slp != null)&&(slp.slFieldps!=null)&&(slp.slFieldps.Count>0))
            {
                for (int i = 0; i < slp.slFieldps.Count; i++)
                {
                    if (slp.slFieldps[i].original == name)
                    {
                        string p = "dcfile" + slp.slFieldps[i].num + ".jpg";
                        string pl = root + "\\pictures\\" + p;
                        if (File.Exists(pl))
                        {
                            return slp.slFieldps[i].num;
                        }
                        else
                        {
                            slp.slFieldps.RemoveAt(i);
                            return 0;
                        }
                    }
                }
            }
            return 0;
        }






        /// <summary>
        /// Downloads a URL into destFile through a .tmp file, then replaces destFile. Returns "" on
        /// success, "same file" when compare is set and the bytes match the existing file, or an
        /// error text. Proxy settings come from prive\proxy.xml under BraraLinDir when that file
        /// exists, else the system proxy.
        /// </summary>
        [NonAction]
        public string downloadFile(myViewBag v, string sharePointFileUrl, string destFile, bool compare)
        {
            string r = "";
            try
            {
                AjouteDebug("downloadFile url=" + sharePointFileUrl + " destFile=" + destFile);
                string w = destFile + ".tmp";
                creeTousDirectory(destFile);
                // A leftover .tmp file from an earlier attempt is removed first; a failed delete
                // is ignored.
                if (File.Exists(w))
                {
                    try
                    {
                        File.Delete(w);
                    }
                    catch
                    {
                    }
                }

                Uri myURI = new Uri(sharePointFileUrl);
                using (WebClient webclient = new WebClient())
                {
                    string symFile = BraraLinDir + "\\prive\\proxy.xml";
                    if (File.Exists(symFile))
                    {
                        AjouteDebug("proxy file exist");
                        proxyBraraLin ptt = new proxyBraraLin();
                        ptt=ptt.load(symFile);
                        if (ptt != null)
                        {
                            AjouteDebug("utilise proxy: " + ptt.proxyURL);
                            var proxy = new WebProxy(ptt.proxyURL, ptt.proxyPort);
                            // Credentials are attached only when both user and password are
                            // non-empty; otherwise the proxy is used without them.
                            if ((ptt.user != "") && (ptt.password != ""))
                            {
                                ICredentials credentials = new NetworkCredential(ptt.user, ptt.password);
                                proxy.UseDefaultCredentials = false;
                                proxy.Credentials = credentials;
                            }
                            webclient.Proxy = proxy;
                        }
                        else
                        {
                            // When proxy.xml cannot be loaded, no proxy is assigned, so the client
                            // keeps its default rather than the system proxy set in the else
                            // branch.
                            AjouteDebug("ptt is null!");
                        }
                    }
                    else
                    {
                        webclient.Proxy = WebRequest.GetSystemWebProxy();
                    }
                    webclient.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
                    webclient.DownloadFile(sharePointFileUrl, w);
                    AjouteDebug("downloadFile downloaded");

                    if (File.Exists(w))
                    {
                        AjouteDebug("downloadFile file exists");
                        try
                        {
                            FileInfo xi = new FileInfo(w);
                            // A download under 10 bytes counts as failed. The error text is
                            // returned and the .tmp file stays until the next attempt deletes it.
                            if (xi.Length < 10)
                            {
                                r = "downloadFile error: file length is null!";
                                AjouteDebug(r);
                                return r;
                            }
                            else
                            {
                                xi = null;
                            }
                        }
                        catch
                        {
                        }

                        AjouteDebug("compare " + destFile + " with " + w);
                        if (File.Exists(destFile))
                        {
                            AjouteDebug("compare exist!");
                            // With compare set, downloads under 207257600 bytes are compared byte
                            // for byte in memory; larger files and compare false always replace
                            // destFile.
                            if (compare)
                            {
                                FileInfo fi = new FileInfo(w);
                                if (fi.Length < 207257600L)
                                {
                                    bool b = File.ReadAllBytes(w).SequenceEqual(File.ReadAllBytes(destFile));
                                    AjouteDebug("compare files=" + b);
                                    if (b)
                                    {
                                        try
                                        {
                                            File.Delete(w);
                                        }
                                        catch
                                        {
                                        }
                                        AjouteDebug("same file");
                                        // Matching content leaves the existing destFile untouched
                                        // and discards the download.
                                        return "same file";
                                    }
                                }
                            }
                            try
                            {
                                // destFile is removed before the move because File.Move does not
                                // overwrite an existing target; the second delete attempt below
                                // covers a file that is still present.
                                File.Delete(destFile);
                            }
                            catch
                            {
                            }
                        }
                        AjouteDebug("not the same file move " + w + " to " + destFile);
                        // Check if the file exists.
                        if (File.Exists(destFile))
                        {
                            // If file found, delete it.
                            AjouteDebug(destFile + " always exist!!");
                            try
                            {
                                File.Delete(destFile);
                            }
                            catch
                            {
                            }
                        }
                        try
                        {
                            // On a failed move, the error text is returned and the .tmp file
                            // remains.
                            File.Move(w, destFile);
                        }
                        catch ( Exception e)
                        {
                            r = e.Message;
                            AjouteDebug("Move File exception error:" + r);
                            return r;
                        }
                        AjouteDebug("downloadFile fin");
                    }

                }
            }
            catch (Exception e)
            {
                if (e.Message != null)
                {
                    r = e.Message;
                    AjouteDebug("downloadFile exception error:" + r);
                }
            }
            AjouteDebug("quit downloadFile1");
            return r;
        }

        /// <summary>
        /// Returns the cloud URL of a local copy of the image at im, downloading it only when
        /// picturesList has no usable entry for it. A new image takes the next number: with slp.max
        /// at 7, it is saved as dcfile8.jpg and returned as rootURL/pictures/dcfile8.jpg. On
        /// failure "" is returned.
        /// </summary>
        private string chercheTweetsDownloadImage(myViewBag v, seLogerPictures slp, string root, string rootURL, string im)
        {
            string r = "";
            try
            {

                AjouteDebug("tweet image:" + im);
                int t= retourneNumeroImage(slp, im, root);
                string nma;
                if (t != 0)
                {
                    r = rootURL + "/pictures/dcfile" + t + ".jpg";
                    AjouteDebug("tweet image:allready exist " + r);
                    return r;
                }

                // max is raised before the download, so a failed download still uses up that
                // number.
                slp.max++;
                nma = "dcfile" + slp.max + ".jpg";
                string pl = root + "\\pictures\\" + nma;
                creeTousDirectory(pl);

                AjouteDebug("tweet image must download "+im);

                // Success is judged by whether pl exists afterwards.
                downloadFile(v, im, pl,false);
           
                if (File.Exists(pl))
                {
                    r = rootURL + "/pictures/" + nma;
                    // The new entry lets retourneNumeroImage find this image by its original URL
                    // on later runs, once chercheTweets saves the list.
                    slFieldP sl = new slFieldP();
                    sl.num = slp.max;
                    sl.original = im;
                    slp.slFieldps.Add(sl);
                }
            }
            catch (Exception e)
            {
                if (e.Message != null)
                {
                    AjouteDebug("chercheTweetsDownloadImage for " + im + " catch error: " + e.Message);
                }
            }
            return r;
        }

        /// <summary>
        /// True when path resolves to a location inside baseDir, ignoring case. The separator
        /// appended to the base keeps sibling names from matching: with base ...\rss, a path
        /// ...\rss2\x is rejected, and ...\rss\..\x resolves outside and is rejected too.
        /// </summary>
        private static bool estDansDossier(string path, string baseDir)
        {
            string full = Path.GetFullPath(path);
            string b = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return full.StartsWith(b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Fetches recent tweets of one account, turns up to maxTweets of them into TVTRSSElt2
        /// items, and writes them to recordset.xml under misc\cache\rss\name, with pictures cached
        /// alongside. Returns true only when at least one item was added; errors are logged and
        /// give false.
        /// </summary>
        private bool chercheTweets(myViewBag v, SingleUserAuthorizer auth, string name, string site, int maxDays, int maxTweets)
        {
            bool r = false;
            try
            {
                if (site.StartsWith("@")) site = site.Substring(1);
                string root = mediasDir + "\\misc\\cache\\rss\\"+name;
                string rootURL= "TVTCloud:/Medias/misc/cache/rss/" + name;
                AjouteDebug("chercheTweets root="+root);
                // Rejects a name that would place root outside the rss cache folder, such as one
                // containing "..".
                if (!estDansDossier(root, mediasDir + "\\misc\\cache\\rss"))
                {
                    AjouteDebug("chercheTweets invalid name: " + name);
                    return false;
                }

                seLogerPictures slp = new seLogerPictures();
                slp = slp.load(root + "\\picturesList.xml");
                // With a missing or empty picture list, the pictures folder is wiped and numbering
                // restarts from a new empty list.
                if ((slp == null)|| (slp.slFieldps.Count == 0))
                {
                    seLogerFaitMenage(root + "\\pictures");
                    slp = new seLogerPictures();
                }
                // Once more than 100 numbers have been handed out, the cache is reset the same
                // way, which bounds how many dcfile images pile up.
                if (slp.max > 100)
                {
                    seLogerFaitMenage(root + "\\pictures");
                    slp = new seLogerPictures();
                }

                TVTRSSFeed2 trssf = new TVTRSSFeed2();
                

                var ctx = new TwitterContext(auth);

                // The cutoff is now minus maxDays whole days, compared below against tweet times
                // converted to local time.
                DateTime cutoffDate = DateTime.Now;
                cutoffDate = cutoffDate.Subtract(new TimeSpan(maxDays, 0, 0, 0));

                // LinqToTwitter query for the account's Home timeline in extended mode, with
                // replies excluded and only tweets created at or after the cutoff; ToList runs the
                // request.
                var tweets =
                    (from tweet in ctx.Status
                     where tweet.ScreenName == site
                     
                     where tweet.TweetMode == TweetMode.Extended
                     where tweet.Type == StatusType.Home
                     where tweet.CreatedAt.ToLocalTime() >= cutoffDate
                     where tweet.ExcludeReplies == true
                     select tweet).
                    ToList();

                
                if (tweets != null)
                {
                    AjouteDebug("for " + site + " tweets' number="+ tweets.Count+" file="+root);
                    // The loop stops at whichever is smaller, the tweet count or maxTweets; a
                    // maxTweets of 0 or less gives no items.
                    for (int i=0;((i<tweets.Count)&&(i< maxTweets));i++)
                    {
                        TVTRSSElt2 t = new TVTRSSElt2();
                        // Text is used when present, else FullText. A retweet's own text replaces
                        // it when that is longer after transformation; a missing RetweetedStatus
                        // throws inside the try and is ignored.
                        t.Title = transformeTweet(tweets[i].Text ?? tweets[i].FullText);
                        try
                        {
                            string s3 = transformeTweet(tweets[i].RetweetedStatus.Text ?? tweets[i].RetweetedStatus.FullText);
                            if (s3.Length > t.Title.Length )
                            {
                                t.Title = s3;
                            }
                        }
                        catch
                        {
                        }

                        t.PubDate = tweets[i].CreatedAt.ToShortDateString() + " " + tweets[i].CreatedAt.ToShortTimeString();

                        // The first media entity of the tweet becomes the enclosure. Failing that,
                        // the first one of the retweeted tweet is used, with any error there
                        // ignored.
                        if ((tweets[i].ExtendedEntities.MediaEntities != null) && (tweets[i].ExtendedEntities.MediaEntities.Count > 0))
                        {
                            t.Enclosure = chercheTweetsDownloadImage(v, slp, root, rootURL, tweets[i].ExtendedEntities.MediaEntities[0].MediaUrl);
                        }
                        else
                        {
                            try
                            {
                                if (tweets[i].RetweetedStatus.ExtendedEntities.MediaEntities.Count > 0)
                                {
                                    t.Enclosure = chercheTweetsDownloadImage(v, slp, root, rootURL, tweets[i].RetweetedStatus.ExtendedEntities.MediaEntities[0].MediaUrl);
                                }
                            } catch
                            {
                            }
                        }
                        // For retweets, the author name, screen name and profile picture come from
                        // the original poster.
                        if ((tweets[i].RetweetedStatus != null)&& (tweets[i].RetweetedStatus.User!=null))
                        {
                            t.fromName = tweets[i].RetweetedStatus.User.Name;
                            t.fromScreenName = tweets[i].RetweetedStatus.User.ScreenNameResponse;
                            t.fromPicture = chercheTweetsDownloadImage(v, slp, root, rootURL, tweets[i].RetweetedStatus.User.ProfileImageUrl);
                        }
                        else
                        {
                            t.fromName = tweets[i].User.Name;
                            t.fromScreenName = tweets[i].User.ScreenNameResponse;
                            t.fromPicture = chercheTweetsDownloadImage(v, slp, root, rootURL, tweets[i].User.ProfileImageUrl);
                        }
                        trssf.Items.Add(t);
                        r= true;
                    }
                    // recordset.xml and picturesList.xml are written even when no item was added,
                    // replacing the previous feed.
                    string r2 = root + "\\recordset.xml";
                    creeTousDirectory(r2);
                    AjouteDebug("chercheTweets save " + r2);
                    trssf.write(r2);
                    slp.save(root + "\\picturesList.xml");
                }
                else
                {
                    AjouteDebug("for " + site + " tweets null");
                }
            }
            catch (Exception e)
            {
                if (e.Message != null)
                {
                    AjouteDebug("chercheTweets for " + site + " catch error: " + e.Message);
                }
            }
            return r;
        }


        /// <summary>
        /// Passes town to addNewTownInWantedMeteo and answers "OK" without checking the outcome;
        /// "not OK" comes back only when the view bag cannot be obtained.
        /// </summary>
        [Authorize]
        [HttpPost]
        public string verifyMeteoTown(string town)
        {
            myViewBag v = getViewBag(false);
            if (v == null)
            {
                AjouteDebug("verifyMeteoTown viewbag is null");
                return "not OK";
            }
            addNewTownInWantedMeteo(v, town);
            return "OK";
        }
    }
}
