/*
 * Publishes schedule content for other machines and imports schedule trees from an external
 * command tool. On export, schedules and the files they use are mirrored from BraraLinDir into a
 * trans folder, or into a per-level trans_ subfolder when publishing is switched off by
 * publishMode bit 2048 on the level or an ancestor. Non-export runs then build a timestamped
 * pull-mode archive with an external helper, while export runs zip a cleared export folder
 * instead. Import writes ecranCommand.xml, runs QuaviZoCommand.exe, and parses the ¤-separated
 * text it leaves into sle, creating missing levels in sll. The levels share sll, keyed by
 * compteur, whose level field points to the parent key. External processes are waited on by
 * polling on the calling thread.
 */
namespace QuaviZo
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.IO.Compression;
  using System.Linq;
  using System.Management;
  using System.Net.NetworkInformation;
  using System.Runtime.InteropServices;
  using System.Text;
  using System.Threading;
  using System.Windows;
  using System.Windows.Interop;
  using System.Windows.Resources;
  using Microsoft.Identity.Client;
  using Microsoft.Win32.TaskScheduler;
  using ColorPicker;
  using DevExpress.Xpf.Core;
  using DevExpress.Xpf.RichEdit;
  using Google.Apis.Auth.OAuth2;
  using Google.Apis.Auth.OAuth2.Flows;
  using Google.Apis.Plus.v1;
  using Google.Apis.Plus.v1.Data;
  using Google.Apis.Services;
  using Google.GData.Contacts;
  using Google.GData.Extensions;
  using System.Windows.Documents;
  using System.Windows.Threading;
  using System.Media;
  using Microsoft.SqlServer.Management.Smo;
  using ImageProcessor;
  using ImageProcessor.Imaging;
  using System.Drawing.Drawing2D;
  using DevExpress.Xpf.Ribbon;
  using System.Data.SqlServerCe;
  using System.Data.SqlClient;
  using System.Windows.Controls;
  using System.Xml.XPath;
  using SharpFont;
  using System.Security.Cryptography;
  using DevExpress.XtraRichEdit.Commands;
  using DevComponents.WpfEditors;

  using sources;
     
  public partial class App : Application
  {
    public const int CMD_OPENMEDIA    = 10; //		ouvre le media

    public const int CMD_MEDIAHANDLE  = 11; //		contribution du player au player status à son tour

    public const int CMD_FORCESYNC  = 12; //		sert dans aaLogFile a se synchroniser avec le master

    public const int CMD_WRONGMEDIA = 13; // 	une demande de media

    public const int CMD_ASKCHUNK   = 14; //		demande un chunk file

    public const int CMD_MEDIACHUNK = 15; //		la reponse a cmd_askchunk
       
    /// <summary>
    /// Collects publishing notes; doSynchroPullMode appends a message line followed by the pull
    /// archive name, so the text keeps growing across publishes.
    /// </summary>
    public string report;

    /// <summary>
    /// Key into sll used as the starting parent for imports; ImportScheduleZipP1 builds the target
    /// folder from its full name and traiteScheduleListElt creates new levels beneath it.
    /// </summary>
    public int selectedScheduleLevel;

    /// <summary>
    /// Schedule levels keyed by compteur; each entry's level holds the parent's key, and the upward
    /// walk in evereyWherePublishOnServerMaisEnLocal stops when it reaches level 0.
    /// </summary>
    public Dictionary<int, ScheduleLevels> sll;

    public masterTVTClass TVT;
    
        
    /// <summary>
    /// Set at the end of doSynchroPullMode, even when building the archive threw and the error was
    /// only logged.
    /// </summary>
    public bool hasMadeSynchroPullMode;

    /// <summary>
    /// When true, non-export publishing mirrors files but skips doSynchroPullMode entirely.
    /// </summary>
    public bool doNotMakeSynchroPullMode;
    
    /// <summary>
    /// Rebuilt on every traiteScheduleListElt call: entries that share a level path collect their
    /// file names and types in one entry, and folder records each add their own entry.
    /// </summary>
    public List<ScheduleListElt> sle;

    /// <summary>
    /// Deepest subLevelIndex seen while parsing; it bounds the depth loop that creates missing
    /// levels shallowest first.
    /// </summary>
    public int maxSleCount;
     #region EXPORT BRARALIN ==============================================================


    /// <summary>
    /// Publishes the given schedule files into the transfer folder, or into the export folder when
    /// pourExport is set. masterSchedule is taken from the first type 10 entry under
    /// c:\braralin\schedules\. It is kept only when the schedule level or one of its ancestors has
    /// publishMode bit 2048 set; otherwise it is cleared and everything goes to the shared trans
    /// folder.
    /// </summary>
    public void evereyWherePublishOnServerMaisEnLocal(List<TVTSInfoFile> tvtsIL, bool pourExport, string exportFilename, ScheduleLevels SL)
    {
      // Stays empty unless a type 10 entry lies under the schedules prefix and publishing is
      // switched off below; empty makes both helpers target the shared trans folder and pass an
      // empty level name.
      string masterSchedule = "";
      string message = "evereyWherePublishOnServerMaisEnLocal";
      // An empty or null list only adds a note to message here; the method then carries on to the
      // later steps.
      if ((tvtsIL == null) || (tvtsIL.Count == 0))
        message += " no schedule!";
      else
      {
        // Set when the first path segment is itself an .xml file, for example
        // c:\braralin\schedules\Lundi.xml gives "Lundi.xml", which means a schedule with no level
        // folder, so masterSchedule is cleared after the loop.
        bool skipIt = false;
        for (int i=0;i<tvtsIL.Count;i++)
        {
          var tv=tvtsIL[i];
          if (tv.type==10)
          {
            message += "\r\nschedule[" + i.ToString() + "]=" + tvtsIL[i].name;
            // Only the first type 10 entry under the prefix is taken, because masterSchedule is
            // non-empty afterwards; this StartsWith is case-sensitive, unlike the one in the
            // mirror loop.
            if (masterSchedule=="")
            {
              string prefix = @"c:\braralin\schedules\";
              if (tvtsIL[i].name.StartsWith(prefix))
              {
                masterSchedule = tvtsIL[i].name.Substring(prefix.Length);
                                
                // The first path segment is the top schedule level. For example,
                // c:\braralin\schedules\Hall\Sub\Lundi.xml gives "Hall".
                List<string> levelNamesParts = masterSchedule.Split(new[] { '\\' }).ToList();
                
                masterSchedule = levelNamesParts[0];
                if (masterSchedule.Contains(".xml"))
                {
                  skipIt = true;
                }

              }

            }
          }
        }
        if (skipIt)
        {
          masterSchedule = "";
        }
      }
      bool doNotVideos = true;
      bool publishOnline = true;
      if (SL!=null)
      {
        AjouteDebugPart("evereyWherePublishOnServerMaisEnLocal SL!=null name" + SL.name);
        SL.putArgument();
        // Bit 2048 on the level itself switches off online publishing and keeps masterSchedule, so
        // files go into trans\trans_<level>.
        if ((SL.publishMode & 2048) != 0)
        {
          message += "\r\n nouveau mode de publication détecté";                    
          publishOnline = false;                              
        }
        else
        {
          try
          {
            // Walks up through sll until a level with parent 0 has been checked or one with bit
            // 2048 is found. For example, SL.level 7 reads sll[7]; if its level is 3, sll[3] is
            // read next, and if that one's level is 0 the walk stops after checking it.
            if (SL.level != 0)
            {
              ScheduleLevels res = SL;
              while (res.level != 0)
              {
                int level = res.level;
                res = sll[level];
                res.putArgument();
                if ((res.publishMode & 2048) != 0)
                {
                  message += "\r\n nouveau mode de publication détecté pour parent";
                  publishOnline = false;                                        
                  break;
                }
              }
            }
          }
          catch (Exception e)
          {
            // A parent key missing from sll throws here; publishOnline then keeps whatever value
            // it had, which is true unless an earlier ancestor had already matched and broken out.
            if (e.Message != null)
              AjouteDebugPart("severeyWherePublishOnServerMaisEnLocal catch error:"+e.Message);
          }
        }
      }
      else
      {
        AjouteDebugPart("evereyWherePublishOnServerMaisEnLocal SL=null");
      }

      // Reached with publishOnline true when no level in the chain had bit 2048, so the per-level
      // folder name is discarded and everything goes to the shared trans folder.
      if (publishOnline)
        masterSchedule = "";
      AjouteDebugPart(message);
      AjouteDebugPart("masterSchedule="+masterSchedule);
      List<TVTSInfoFile> FileList = new List<TVTSInfoFile>();
      string mess = "";

      // FileList is passed by ref and checked for null afterwards; the schedule entries themselves
      // are appended below so they are mirrored along with their files.
      retourneLaListeDesFichiersUtilises(tvtsIL, ref mess, ref FileList);
      if (FileList != null)
      {
        AjouteDebugPart("evereyWherePublishOnServerMaisEnLocal1");
        // Type 10 entries are appended after the listed files; the mirror helper skips index 0 of
        // this list.
        for (int i=0;i< tvtsIL.Count;i++)
        {
          TVTSInfoFile et=tvtsIL[i];  
          if (et.type==10)
          {
            FileList.Add(et);                 
          }
        }       
        // When bit 5 of bufVX[11] is set and a sync4 process is running, publishing
        // stops before anything is copied, so the transfer folder is not changed while sync4 runs.
        if (getBitFromValue(TVT.tvt.tvto.bufVX[11], 5))
        {
          String synchroProcessName = "sync4";
          // GetProcessesByName takes the name without ".exe"; any running instance stops
          // publishing before anything is copied.
          Process[] synchroProcesses = Process.GetProcessesByName(synchroProcessName);
          if (synchroProcesses.Length!=0)
          {
            message += "\r\n"+TVT.getMessage(1522);
            AjouteDebugPart(TVT.getMessage(1522));
            return;
          }
        }

        // doNotVideos is always true here, so files under c:\braralin\videos are never copied into
        // trans. The pull-mode helper receives the videos folder as a separate argument.
        MetAJourDirectoryTransPourPublicationEveryWhere(FileList, ref mess, pourExport, exportFilename, doNotVideos, masterSchedule);
      
      
        // Only non-export runs build the pull-mode archive; export runs end after the zip was made
        // inside the mirror helper, and only the trace is logged.
        if (!pourExport)
        {

          
           message = "";
           if (!doNotMakeSynchroPullMode)
           {
             doSynchroPullMode(doNotVideos,masterSchedule);
             AjouteDebugPart("doSynchroPullMode report: " + message);
           }
           else
           {
             AjouteDebugPart("do not make synchroPullMode files");
           }

        }
        else
        {
          AjouteDebugPart("pourExport=true!");
          AjouteDebugPart(mess);
        }
      }
      else
      {
        AjouteDebugPart("evereyWherePublishOnServerMaisEnLocal no files!");
      }
    }

    /// <summary>
    /// Mirrors the listed files from BraraLinDir into the trans folder, or into
    /// prive\temp\export\braralin when exporting, and then zips that folder. Lists with fewer than
    /// two entries do nothing, because index 0 is always skipped.
    /// </summary>
    public void MetAJourDirectoryTransPourPublicationEveryWhere(List<sources.TVTSInfoFile> lTVTSI, ref string retour, bool pourExport, string exportFilename, bool doNotVideos, string masterSchedule)
    {
      AjouteDebugPart("MetAJourDirectoryTransPourPublicationEveryWhere");
      if (lTVTSI == null)
        return;
      if (lTVTSI.Count < 2)
        return;
      if (retour != null)
        retour += "MetAJourDirectoryTransPourPublicationEveryWhere enter" + Environment.NewLine;
      AjouteDebugPart("MetAJourDirectoryTransPourPublicationEveryWhere1");
      // d'abord les fichiers de .\\designs\\
      string dirFinal = "\\trans";
      if (!pourExport)
      {
        if (masterSchedule!="")
        {
          dirFinal += "\\trans_" + masterSchedule;
        }
        // Copies emergency1.emi to emergency9.emi when the target is missing or older; the loop
        // stops at the first missing number, so if emergency3.emi does not exist, 4 to 9 are never
        // looked at. Errors for one file are noted in retour and the loop continues.
        for (int i = 1; i < 10; i++)
        {
          bool metjour = false;
          try
          {
            String desti = TVT.BraraLinDir + dirFinal + "\\designs\\windowsEmergency\\emergency" + i.ToString() + ".emi";
            String source = TVT.BraraLinDir + "\\designs\\windowsEmergency\\emergency" + i.ToString() + ".emi";            
            if (File.Exists(source))
            {                   
              if (File.Exists(desti))
              {
                FileInfo fisi = new FileInfo(source);
                FileInfo fide = new FileInfo(desti);
                // Only a strictly newer source triggers a copy; equal write times leave the target
                // as it is.
                if (fisi.LastWriteTime > fide.LastWriteTime)
                {                
                  metjour = true;

                }
              }
              else
              {
                metjour = true;
              }
              if (metjour)
              {
                TVT.creeTousDirectory(desti);
                File.Copy(source, desti, true);
              }
            }else
            {
              break;  // il n'y a plus de fichiers après
            }
          }
          catch (Exception ex)
          {
            if (ex.Message != null)
            {
              if (retour != null)
                retour += "MetAJourDirectoryTransPourPublicationEveryWhere  error= " + ex.Message + Environment.NewLine;
            }
          }
        }
        
        // The single emergency.emi follows the same newer-or-missing rule; like the numbered
        // files, it is handled only for non-export runs.
        try
        {
          bool metjour = false;
          String desti = TVT.BraraLinDir + dirFinal + "\\designs\\emergency.emi";
          String source = TVT.BraraLinDir + "\\designs\\emergency.emi";
          if (File.Exists(source))
          {
            if (File.Exists(desti))
            {
              FileInfo fisi = new FileInfo(source);
              FileInfo fide = new FileInfo(desti);
              if (fisi.LastWriteTime > fide.LastWriteTime)
              {
                metjour = true;
              }
            }
            else
            {
              metjour = true;
            }
            if (metjour)
            {
              TVT.creeTousDirectory(desti);
              File.Copy(source, desti, true);
            }
          }
        }
        catch (Exception ex)
        {
          if (ex.Message != null)
          {
            if (retour != null)
              retour += "MetAJourDirectoryTransPourPublicationEveryWhere  error1= " + ex.Message + Environment.NewLine;
          }
        }
      }
      if (pourExport)
      {
        // Export replaces the trans target entirely, so the per-level trans_ folder is not used.
        // deleteDirectory is called on the export folder before mirroring, and the archiver later
        // zips its braralin folder.
        dirFinal = @"\prive\temp\export\braralin";
        String path = TVT.BraraLinDir + dirFinal;
        TVT.deleteDirectory(path, true);
        AjouteDebugPart("MetAJourDirectoryTransPourPublicationEveryWhere3 path=" + path);
      }
      AjouteDebugPart("MetAJour dirFinal=" + dirFinal);
      // Starts at 1, so entry 0 of the list is never mirrored.
      for (int i = 1; i < lTVTSI.Count; i++)
      {
        TVTSInfoFile tvtsi = lTVTSI[i];        
        bool metjour = false;
        string prefix = @"c:\braralin";
        string prefix1 = @"c:\braralin\videos";


        try
        {
         
          // Only paths under c:\braralin are mirrored, compared without regard to case. Any other
          // path is skipped without being noted in retour.
          if (tvtsi.name.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
          {            
            // Files under c:\braralin\videos are left out when doNotVideos is set; every other
            // path under c:\braralin is mirrored.
            bool copy = true;
            if (doNotVideos)
            {
              if (tvtsi.name.StartsWith(prefix1, StringComparison.CurrentCultureIgnoreCase))
              {
                copy = false;
              }
            }                          
            if (copy)
            {              
                int taille = prefix.Length;
                // The c:\braralin prefix is replaced by the real root. For example,
                // c:\braralin\designs\a.png becomes BraraLinDir\trans\trans_Hall\designs\a.png as
                // the target and BraraLinDir\designs\a.png as the source.
                String desti = TVT.BraraLinDir + dirFinal + tvtsi.name.Substring(taille);
                String source = TVT.BraraLinDir + tvtsi.name.Substring(taille);

                // Schedules mirror the source's presence: they are copied on every run, or the
                // target is deleted when the source is gone. Copy or delete errors are swallowed
                // for that file without a note.
                if (tvtsi.type==10)
                {
                  if (File.Exists(source))
                  {
                    if (retour != null)
                      retour += "must always copy schedule " + desti + Environment.NewLine;
                    TVT.creeTousDirectory(desti);
                    try
                    {
                      File.Copy(source, desti, true);
                      
                    }
                    catch
                    {

                    }
                  }
                  else
                  {
                    if (retour != null)
                      retour += "must delete schedule " + desti + Environment.NewLine;
                    try
                    {
                      File.Delete(desti);
                    }
                    catch
                    {

                    }
                  }
                }
                else
                {
                  // Other files are copied when the listed date is later than the target's write
                  // time, or when a nonzero listed len differs from the target size. For example,
                  // len 5000 against a 4800-byte target forces a copy even when the dates agree;
                  // len 0 skips the size check.
                  if (File.Exists(desti))
                  {
                    FileInfo fisi = new FileInfo(desti);
                    if (tvtsi.date > fisi.LastWriteTime)
                    {
                      if (retour != null)
                        retour += "file is not up to date, must copy " + desti + Environment.NewLine;
                      metjour = true;
                    }
                    else
                    {
                      if ((tvtsi.len != 0) && (tvtsi.len != fisi.Length))
                      {
                        if (retour != null)
                          retour += "file is not the same size" + desti + Environment.NewLine;
                        metjour = true;
                      }
                      else
                      {
                        if (retour != null)
                          retour += "file is up to date " + desti + Environment.NewLine;
                      }
                    }
                  }
                  else
                  {
                    if (retour != null)
                      retour += "file doesn't exist, must copy " + desti + Environment.NewLine;
                    metjour = true;
                  }
                  if (metjour)
                  {
                    TVT.creeTousDirectory(desti);
                    // Unlike the schedule branch, a failing copy here throws to the catch below,
                    // which notes the file name in retour and moves on to the next entry.
                    File.Copy(source, desti, true);
                  }
                }
                
              
            }
          }
        }
        catch (Exception ex)
        {
          if (ex.Message != null)
          {
            if (retour != null)
              retour += "MetAJourDirectoryTransPourPublicationEveryWhere  error for "+tvtsi.name+" error:" + ex.Message + Environment.NewLine;
          }
        }
      }
      if (pourExport)
      {
        // 7za.exe is found at ..\..\ relative to the working folder prive\temp\export, which is
        // the BraraLinLocalDirectory root. It zips the braralin subfolder into exportFilename.
        ProcessStartInfo myInfo = new ProcessStartInfo();        
        myInfo.FileName = @"..\..\7za.exe";
        myInfo.Arguments = "a -tzip \"" + exportFilename + "\" braralin";
        myInfo.WorkingDirectory = TVT.BraraLinLocalDirectory + "\\prive\\temp\\export";
        Process myProcess = null;
        myInfo.UseShellExecute = true;
        myProcess = Process.Start(myInfo);
        Thread.Sleep(200);
        if (myProcess != null)
        { 
          int i;
          // After 200 ms, polls once a second for up to about 300 seconds without pumping UI
          // events, and kills the archiver if it is still running. Process.Start can return null
          // with UseShellExecute, hence the null checks.
          for (i=0;i<300;i++)
          {            
            if (myProcess.HasExited)
            {
              break;
            }
            else
            {
              Thread.Sleep(1000);
            }
          }
        }
        
        if (myProcess!=null)
        {          
          if (!myProcess.HasExited)
          {
            myProcess.Kill();
          }
          else
          {
          }
          myProcess.Close();
          myProcess.Dispose();
          myProcess = null;
        }
        
      }

      if (retour != null)
        retour += "MetAJourDirectoryTransPourPublicationEveryWhere quit" + Environment.NewLine;
    }

    /// <summary>
    /// Builds the pull-mode archive, adds its name to report, and passes it to
    /// SaySomebodyHasMadeSynchroPullModeFile. dirFinal receives the helper's trace and dirFinal2
    /// the archive name; if starting the helper threw, that error is caught inside
    /// MakeSynchroPullModeFile and dirFinal2 stays empty.
    /// </summary>
    public void doSynchroPullMode(bool doNotVideos,string masterSchedule)
    {      
      try
      {
        string dirFinal = "";
        string dirFinal2 = "";
        MakeSynchroPullModeFile(ref dirFinal, ref dirFinal2,doNotVideos,masterSchedule);
        report = report + "\r\n" + TVT.getMessage(1352) + dirFinal2;
        SaySomebodyHasMadeSynchroPullModeFile(dirFinal2);
        if (getBitFromValue(TVT.tvt.tvto.bufVX[11], 5))
        {
        }
      }
      catch (Exception ex)
      {
        if (ex.Message != null)
          AjouteDebugPart("doSynchroPullMode error:" + ex.Message);
      }

      // Set after the try block, so a failed build still counts as done.
      hasMadeSynchroPullMode = true;
        
    }

    /// <summary>
    /// Runs makeSynchroPullMode1.exe from BraraLinLocalDirectory\prive to build a timestamped
    /// pull-mode zip. nomPull receives the archive name once the helper has been started and waited
    /// for.
    /// </summary>
    public void MakeSynchroPullModeFile(ref string retour, ref string nomPull,bool doNotVideos, string masterSchedule)
    {
      if (retour != null)
        retour += "MakeSynchroPullModeFile enter" + Environment.NewLine;
      try
      {

        string braralinPath = TVT.BraraLinLocalDirectory + "\\prive";

        // create zip
        DateTime dateTime = DateTime.Now;
        // Reduces the year to two digits for the name synchroPullMode_yyMMdd_HHmm.zip; two runs
        // within the same minute produce the same name.
        int year = dateTime.Year;
        if (year > 2000)
          year -= 2000;
        
        String archive = String.Format("synchroPullMode_{0:D2}{1:D2}{2:D2}_{3:D2}{4:D2}.zip", year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute);

                  AjouteDebugPart("MakeSynchroPullModeFile doNotVideos=" + doNotVideos.ToString() + " masterSchedule=" + masterSchedule + " braralinPath=" + braralinPath);
        ProcessStartInfo myInfo = new ProcessStartInfo();

        myInfo.FileName = @"makeSynchroPullMode1.exe";
        String videosPath = TVT.BraraLinDir + "\\videos";
        // Arguments are joined by spaces without quotes: archive name, videos folder, the trans
        // root, then masterSchedule with its spaces turned into '$', so "Main Hall" stays one
        // argument as "Main$Hall". The helper gets the trans root, not the trans_ subfolder.
        myInfo.Arguments = archive + " " + videosPath + " " + TVT.BraraLinDir + "\\trans "+masterSchedule.Replace(' ','$');
        AjouteDebugPart("MakeSynchroPullModeFile myInfo.Arguments="+ myInfo.Arguments);
        myInfo.WorkingDirectory = braralinPath;
        Process myProcess = null;
        myInfo.UseShellExecute = true;
        myProcess = Process.Start(myInfo);
        // Waits 1 s, then polls once a second for up to about 300 seconds, pumping DoEvents
        // between polls. On timeout the handle is closed without killing the process, and nomPull
        // is set regardless of how the helper ended.
        Thread.Sleep(1000);
        if (myProcess != null)
        {
          int i;
          for (i = 0; i < 300; i++)
          {
            if (myProcess.HasExited)
            {
              if (retour != null)
                retour += "MakeSynchroPullModeFile break after " + i.ToString() + Environment.NewLine;
              break;
            }
            else
            {
              Thread.Sleep(1000);
              DoEvents();
            }
          }
        }
        if (retour != null)
          retour += "MakeSynchroPullModeFile process end" + Environment.NewLine;
        if (myProcess != null)
        {
          myProcess.Close();
          myProcess.Dispose();
          myProcess = null;
        }
         
        nomPull = archive;

      }
      catch (Exception ex)
      {
        if (retour != null)
          retour += "MakeSynchroPullModeFile error: " + ex.Message + Environment.NewLine;
      }
      if (retour != null)
        retour += "MakeSynchroPullModeFile end" + Environment.NewLine;
    }


    
    #endregion // EXPORT BRARALIN ==============================================================
    #region IMPORT BRARALIN ==============================================================
    
    /// <summary>
    /// Expands a comma-separated list of level keys to those levels plus all their descendants. For
    /// example, "5", with sll[8].level 5 and sll[9].level 8, gives "5,8,9". An item that fails to
    /// parse counts as 0, which adds 0 and every level whose parent is 0.
    /// </summary>
    public string getScheduleLevelsListForSynchroPullMode(string sls)
    {
      List<int> liste = new List<int>();


      List<string> integerList = sls.Split(',').ToList();
      for (int j = 0; j < integerList.Count; j++)
      {
        int master = 0;
        try
        {
          master = int.Parse(integerList[j]);
        }
        catch
        {
        }
        getSubLevelList(master, ref liste);
      }

      string aRetourner = "";
      if (liste.Count > 0)
      {
        for (int j = 0; j < liste.Count; j++)
        {
          if (aRetourner == "")
            aRetourner = liste[j].ToString();
          else
            aRetourner += "," + liste[j].ToString();

        }
      }

      // A result longer than 300 characters is replaced by an empty string and only logged.
      if (aRetourner.Length > 300)
      {
        aRetourner = "";
        AjouteDebugPart("getScheduleLevelsListForSynchroPullMode string too long!");
      }
      else
      {
        AjouteDebugPart("getScheduleLevelsListForSynchroPullMode: " + aRetourner);
      }
      return aRetourner;
    }

    /// <summary>
    /// Depth-first: adds master only if absent, then recurses into each sll entry whose parent is
    /// master, using its compteur. Parents therefore come before their children, and siblings
    /// follow sll's enumeration order.
    /// </summary>
    public void getSubLevelList(int master, ref List<int> res)
    {
      

      bool alreadyHere = res.Any(cus => cus == master);
      if (!alreadyHere)
      {
        res.Add(master);
      }
      
      if (sll.Count > 0)
      {
        foreach (KeyValuePair<int, ScheduleLevels> entry in sll)
        {
          var cus = entry.Value;
          if (cus.level == master)
          {

            getSubLevelList(cus.compteur, ref res);
          }
        }
      }
      
    }

    /// <summary>
    /// Hands the import to QuaviZoCommand.exe through ecranCommand.xml, then parses the text
    /// file it writes. The target folder is the selected level's full name, extended by
    /// scheduleLevelName when one is given.
    /// </summary>
    public void ImportScheduleZipP1(string s,string scheduleLevelName, string racineElt, String defaultMediaPath )
    {
      try
      {
        String levelName = getFullScheduleLevelName(selectedScheduleLevel,"A18");

        AjouteDebugPart("ImportScheduleZipP1 selectedScheduleLevel=" + selectedScheduleLevel.ToString() + " levelName = " + levelName);
        // For example, selected full name "Hall" and scheduleLevelName "Lobby" give "Hall\Lobby";
        // an empty full name gives just "Lobby".
        if ((scheduleLevelName != null) && (scheduleLevelName != ""))
        {
          if (levelName == "")
            levelName = scheduleLevelName;
          else
            levelName = levelName + "\\" + scheduleLevelName;
        }

        AjouteDebugPart("ImportScheduleZipP1 scheduleLevelName=" + scheduleLevelName + " levelName = " + levelName);
        // maintenant on rempli les fichiers

        EcranCommandParams eCP = new EcranCommandParams();
        eCP.typeCommande = 5; // PASSE REAL
        // The import arguments travel in these fields: s in scheduleLevel, the target path in
        // nomDiffuseur, the default media path in nomGrille, and the root element in command. They
        // are written to prive\temp\ecranCommand.xml, and the result is read back from
        // ecranCommandText.txt in the same folder.
        eCP.scheduleLevel = s;

        eCP.typeCommande = 5; // PASSE REAL
        eCP.nomDiffuseur = levelName; // le path
        eCP.nomGrille = defaultMediaPath; 
        eCP.command = racineElt;

        HwndSource hwndSource = PresentationSource.FromVisual(Application.Current.MainWindow) as HwndSource;
        // The main window's HWND is passed as an int. If the window has no HwndSource, this
        // throws, and the outer catch ends the import before the tool is started.
        eCP.hwnd = int.Parse(hwndSource.Handle.ToString());
        eCP.write(TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\ecranCommand.xml");
        ProcessStartInfo myInfo = new ProcessStartInfo();
        myInfo.FileName = "QuaviZoCommand.exe";
        String txtAccess = TVT.BraraLinLocalDirectory + "\\prive"; // parce que nos fichiers sont trop longs
        myInfo.WorkingDirectory = txtAccess;
        Process myProcess = null;
        myInfo.UseShellExecute = true;
        myProcess = Process.Start(myInfo);

        if (myProcess != null)
        {
          // Waits with no time limit, in 100 ms steps, pumping DoEvents so the UI keeps running
          // while QuaviZoCommand.exe works.
          while (true)
          {

            if (myProcess.HasExited)
            {
              break;
            }
            else
            {
              Thread.Sleep(100);
              DoEvents();
            }
          }
        }
        if (myProcess != null)
        {
          if (!myProcess.HasExited)
          {
            myProcess.Kill();
          }

          myProcess.Close();
          myProcess.Dispose();
          myProcess = null;
        }
        String res = "";
        // If the result file cannot be read, res stays empty; traiteScheduleListElt still runs,
        // finding or creating the named sublevel, and then returns with an empty sle.
        try
        {
          String filename = TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\ecranCommandText.txt";
          StreamReader sr = new StreamReader(filename, System.Text.Encoding.UTF8);
          res = sr.ReadToEnd();
          sr.Close();
          sr.Dispose();
        }
        catch (Exception ex)
        {
          AjouteDebugPart("ImportScheduleZipP1 error1 " + ex.Message.ToString());
        }
        traiteScheduleListElt(res,scheduleLevelName,racineElt);
      }
      catch (Exception ex)
      {
        AjouteDebugPart("ImportScheduleZipP1 error= " + ex.Message.ToString());
      }
    }

    /// <summary>
    /// Parses the tool's text into sle and makes sure every level path it names exists in sll.
    /// Records start with ¤ and read "code,value"; only code 1 is acted on. Its value is a path
    /// relative to the import root, and a trailing backslash marks a folder rather than a schedule
    /// file.
    /// </summary>
    public void traiteScheduleListElt(string res, string scheduleLevelName, string racineElt)
    {



      AjouteDebugPart("traiteScheduleListElt res=" + res);
      int parent = selectedScheduleLevel;

        // A named sublevel is looked up by full name without regard to case, and created under the
        // selected level when absent. Key 0 means not found, so it also becomes the parent for
        // everything parsed below.
        if ((scheduleLevelName!=null) && (scheduleLevelName!=""))
        {
          string fn = sll[parent].fullName;
          if (fn != "")
            fn += "\\" + scheduleLevelName;
          else
            fn = scheduleLevelName;
          int trouve = 0;

          foreach (int key in sll.Keys)
          {
            if (sll[key].fullName!="")
            {
              if (string.Compare(sll[key].fullName,fn,StringComparison.OrdinalIgnoreCase)==0)
              {
                trouve = key;
                break;
              }
            }
          }
          if (trouve == 0)
          {
            ScheduleLevels SL = new ScheduleLevels();
            SL.company_ID = TVT.selectedCompaniesLevel;
            SL.name = scheduleLevelName;
            SL.paramSL = sll[parent].paramSL;
            SL.level = parent;
            SL.heritage = 1;
            SL.faitArgument();
            int newCompteur = ScheduleLevelsAddSubLevel(parent, scheduleLevelName, SL.paramSL, parent);
            SL.compteur = newCompteur;
            sll.Add(SL.compteur, SL);
            sll[SL.compteur].fullName = getFullScheduleLevelName(SL.compteur,"A19");
            creeDirectories(@"schedules\" + sll[SL.compteur].fullName);            
            parent = SL.compteur;
          }
          else
          {

            parent = trouve;
          }
        }
      // From here on, scheduleLevelName holds the parent's full path, and it is prefixed to every
      // record's folder path to form levelName.
      scheduleLevelName = getFullScheduleLevelName(parent,"A20");


      AjouteDebugPart("traiteScheduleListElt1");
      sle = new List<ScheduleListElt>();

        maxSleCount = 0;

        // maxSleCount is reset before this return, so a call with empty text leaves sle empty and
        // maxSleCount at 0.
        if (res == "" || res == null)
          return;


        string restant;
        restant = res;
        // The text must start with ¤; anything else ends parsing. Each record runs up to the next
        // ¤. For example, "¤1,Sub\¤1,Sub\Lundi.xml" yields "1,Sub\" and "1,Sub\Lundi.xml". Records
        // with no comma, an empty value or a code that is not a number are skipped.
        while (restant != "")
        {

          if (restant.StartsWith("¤"))
          {
            restant = restant.Substring(1);
            if (restant == "" || restant == null)
            {
              break;
            }


            int c;
            c = restant.IndexOf('¤');
            String s2;
            s2 = "";
            if (c == -1)
            {
              s2 = restant;
              restant = "";
            }
            else
            {
              s2 = restant.Substring(0, c);
              restant = restant.Substring(c);
            }


            if (s2 != "")
            {
              c = s2.IndexOf(',');

              if (c == -1)
              {
              }
              else
              {
                string code = s2.Substring(0, c);
                s2 = s2.Substring(c + 1);
                if ((s2 != null) && (s2 != ""))
                {
                  int iCode = 0;
                  try
                  {
                    iCode = int.Parse(code);
                  }
                  catch
                  {
                  }
                  if (iCode == 6)
                  {
                    string fn = s2;

                  }


                  if (iCode == 1)
                  {

                    bool ok = false;
                    string s7 = scheduleLevelName;
                    int sli = 0;
                    int type = 0;

                    // A folder record drops the trailing backslash and takes sli from the
                    // backslashes in the full prefixed path. For example, prefix "Hall" and "Sub\"
                    // give levelName "Hall\Sub" with sli 1.
                    c = s2.Count();
                    if (c > 0)
                    {
                      code = s2.Substring(c - 1);
                      if (code == "\\")
                      {
                        s7 = s2.Substring(0, c - 1);
                        if (scheduleLevelName != "") s7 = scheduleLevelName + "\\" + s7;
                        sli = s7.Split('\\').Length - 1;
                        ok = true;
                      }
                    }

                    if (!ok)
                    {
                      // A file record splits at the last backslash into folder and file name, and
                      // sli counts the backslashes in the record value alone. For example, prefix
                      // "Hall" and "Sub\Lundi.xml" give code "Lundi.xml", levelName "Hall\Sub" and
                      // sli 1; a bare "Lundi.xml" stays at the prefix level.
                      c = s2.LastIndexOf('\\');
                      if (c != -1)
                      {
                        code = s2.Substring(c + 1);
                        s7 = s2.Substring(0, c);
                        if (scheduleLevelName != "") s7 = scheduleLevelName + "\\" + s7;
                        sli = s2.Split('\\').Length - 1;
                      }
                      else
                      {
                        code = s2;
                        s7 = "";
                        if (scheduleLevelName != "") s7 = scheduleLevelName;
                      }


                      // Day names in French, English or German map Sunday to Saturday onto 10 to
                      // 16, schedule.xml maps to 1, and any other name stays 0.
                      if (string.Compare(code, "schedule.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 1;
                      if (string.Compare(code, "Dimanche.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 10;
                      if (string.Compare(code, "Lundi.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 11;
                      if (string.Compare(code, "Mardi.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 12;
                      if (string.Compare(code, "Mercredi.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 13;
                      if (string.Compare(code, "Jeudi.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 14;
                      if (string.Compare(code, "Vendredi.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 15;
                      if (string.Compare(code, "Samedi.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 16;

                      if (string.Compare(code, "Sunday.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 10;
                      if (string.Compare(code, "Monday.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 11;
                      if (string.Compare(code, "Tuesday.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 12;
                      if (string.Compare(code, "Wednesday.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 13;
                      if (string.Compare(code, "Thursday.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 14;
                      if (string.Compare(code, "Friday.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 15;
                      if (string.Compare(code, "Saturday.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 16;

                      if (string.Compare(code, "Sonntag.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 10;
                      if (string.Compare(code, "Montag.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 11;
                      if (string.Compare(code, "Dienstag.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 12;
                      if (string.Compare(code, "Mittwoch.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 13;
                      if (string.Compare(code, "Donnerstag.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 14;
                      if (string.Compare(code, "Freitag.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 15;
                      if (string.Compare(code, "Samstag.xml", StringComparison.OrdinalIgnoreCase) == 0) type = 16;

                      // A last '-' at index 2 of the file name forces type 2, even over a day
                      // match; for example, "AB-CD.xml" gives 2, but "A-B-C.xml" does not.
                      c = code.LastIndexOf('-');
                      if (c == 2)
                        type = 2;


                      // True means no entry with this levelName exists yet. A match appends the
                      // file to every entry with that levelName; otherwise a new entry is made,
                      // and only new entries can raise maxSleCount.
                      bool doNotAdd = true;
                      if (sle.Count > 0)
                      {
                        for (int k = 0; k < sle.Count; k++)
                        {
                          if (sle[k].levelName == s7)
                          {
                            doNotAdd = false;
                            sle[k].type.Add(type);
                            sle[k].name.Add(code);
                          }
                        }
                      }
                      if (doNotAdd)
                      {
                        ScheduleListElt sl = new ScheduleListElt();
                        sl.levelName = s7;
                        sl.subLevelIndex = sli;
                        sl.type.Add(type);
                        if (sl.subLevelIndex > maxSleCount)
                          maxSleCount = sl.subLevelIndex;
                        sl.name.Add(code);
                        sle.Add(sl);
                      }
                    }

                    else
                    {
                      ScheduleListElt sl = new ScheduleListElt();
                      sl.levelName = s7;
                      sl.subLevelIndex = sli;
                        if (sl.subLevelIndex > maxSleCount)
                          maxSleCount = sl.subLevelIndex;
                        sle.Add(sl);
                    }


                  }
                }
              }

            }
          }
          else
          {
            break;
          }
        }
      AjouteDebugPart("traiteScheduleListElt2");
      if (sle.Count > 0)
      {
        int nombreTotalElements = 0;
        AjouteDebugPart("sle.Count="+sle.Count.ToString());
        for (int i = 0; i < sle.Count; i++)
        {
          AjouteDebugPart("sle[j]=" + sle[i].levelName+ " name="+sle[i].name?.ToString());
          if (sle[i].type != null && sle[i].type.Count > 0)
          {
            nombreTotalElements += sle[i].type.Count;
          }
        }
        // Handles entries shallowest first, so a deeper path normally finds its parent already in
        // sll. An existing level only has its key stored in id; a missing one is created.
        for (int a = 0; a <= maxSleCount; a++)
        {
          for (int i = 0; i < sle.Count; i++)
          {
            if (sle[i].subLevelIndex == a)
            {
              string fn = sle[i].levelName;
              if (fn != "")
              {
                bool add = true;
                foreach (int key in sll.Keys)
                {
                  if (sll[key].fullName != "")
                  {
                    if (string.Compare(sll[key].fullName, fn, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                      sle[i].id = key;
                      add = false;
                      break;
                    }
                  }
                }
                if (add)
                {
                  // creation des elements de sle[i]
                  int parentt = parent;
                  string fn2 = sle[i].levelName;
                  // The part before the last backslash is looked up as the parent's full name; if
                  // nothing matches, the new level goes under the import parent. For example,
                  // "Hall\Sub\Deep" looks for "Hall\Sub" and names the new level "Deep".
                  int c = sle[i].levelName.LastIndexOf('\\');
                  if (c != -1)
                  {
                    string before = sle[i].levelName.Substring(0, c);
                    fn2 = sle[i].levelName.Substring(c + 1);


                    foreach (int key in sll.Keys)
                    {
                      if (sll[key].fullName != "")
                      {
                        if (string.Compare(sll[key].fullName, before, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                          parentt = key;
                          break;
                        }
                      }
                    }
                  }

                  // Any day file (types 10 to 16) gives masterMode 2, otherwise any type 2 file
                  // gives 0, and everything else, including folder entries with no files, gives 1.
                  int masterMode = 1;
                  if (sle[i].type != null && sle[i].type.Count > 0)
                  {
                    int k = 0;
                    for (k = 0; k < sle[i].type.Count; k++)
                    {
                      if (sle[i].type[k] >= 10 && sle[i].type[k] <= 16)
                      {
                        masterMode = 2;
                        break;
                      }
                    }
                    if (masterMode != 2)
                    {
                      for (k = 0; k < sle[i].type.Count; k++)
                      {
                        if (sle[i].type[k] == 2)
                        {
                          masterMode = 0;
                          break;
                        }
                      }
                    }
                  }

                  ScheduleLevels SL = new ScheduleLevels();
                  SL.putArgument();
                  SL.company_ID = TVT.selectedCompaniesLevel;
                  SL.name = fn2;
                  SL.paramSL = sll[parentt].paramSL;
                  SL.level = parentt;
                  SL.masterMode = masterMode;
                  SL.heritage = 1;
                  SL.faitArgument();
                  int newCompteur = ScheduleLevelsAddSubLevel(parentt, fn2, SL.paramSL, 0);
                  SL.compteur = newCompteur;
                  sll.Add(SL.compteur, SL);
                  sll[SL.compteur].fullName = getFullScheduleLevelName(SL.compteur,"A21");
                  // id records the sll key for this entry whether the level was found or created,
                  // and its folder under schedules is created alongside.
                  sle[i].id = SL.compteur;
                  creeDirectories(@"schedules\" + sll[SL.compteur].fullName);

                }
              }
            }
          }
        }
      }
      AjouteDebugPart("traiteScheduleListElt Fin");
    }

    #endregion // IMPORT BRARALIN ==============================================================


    /// <summary>
    /// Makes an independent copy by serializing through TVT and deserializing into a new Schedule;
    /// only what that serializer writes is carried over.
    /// </summary>
    public Schedule copySchedule(Schedule s)
    {
      string res = TVT.SerializeObject(s);
      Schedule sca = new Schedule();
      sca = (Schedule)TVT.DeserializeObjectString(res, sca);
      return sca;
    }
    /// <summary>
    /// Rebuilds the whole list through the same serialize and deserialize round trip, so neither
    /// the list nor its schedules are shared with the input.
    /// </summary>
    public List<Schedule> copySchedules(List<Schedule> s)
    {
      // on recrée de zero tous les schedules.
      string res = TVT.SerializeObject(s);
      List<Schedule> sca = new List<Schedule>();
      sca = (List<Schedule>)TVT.DeserializeObjectString(res, sca);
      return sca;
    }

    /// <summary>
    /// Zeroes the counters and ID links in place on the schedule, each SElement in sel and each
    /// SEItem in seil; an empty sel leaves only the three schedule fields changed.
    /// </summary>
    public void transformeSchedule(Schedule s)
    {
      s.CompteurS = 0;
      s.STypeTrouve = 0;
      s.TrouveCompteurS = 0;
      if (s.sel.Count>0)
      {
        for (int i = 0; i < s.sel.Count; i++)
        {
          SElement se = s.sel[i];
          se.CompteurSE = 0;
          se.ScheduleID = 0;

          for (int j = 0; j < se.seil.Count; j++)
          {
            SEItem sei = se.seil[j];
            sei.CompteurSEI = 0;
            sei.SEID = 0;
          }
        }
      }
    }
    
  }
}
