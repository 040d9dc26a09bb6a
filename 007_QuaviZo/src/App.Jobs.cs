/*
 * Runs a single unattended task picked by the numeric command-line mode and then shuts the
 * application down, and it also checks and runs scheduled jobs. executeCommand prepares an
 * administrator session (user 0, master admin, default options). It then inserts a media file,
 * publishes schedules from an XML request, prints surveys or player reports, sends a message, runs
 * the scheduled-job pass or stages update files. genereCefSharp loads the RSS definition and the
 * job list, and passes each job to chercheSiJobAFaire. That method decides from the recurrence
 * type, the configured minutes and lastExecuted whether the job is due. doTheJob1 runs due jobs
 * and records the run time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Data.SqlClient;
using System.Windows;
using System.ServiceProcess;
using System.Collections.Generic;
using QuaviZo.sources;
using Microsoft.Win32;

namespace QuaviZo 
{
	public partial class App : Application 
	{
		/// <summary>
		/// Every mode runs inside a single try, so any exception is logged and control still
		/// reaches the shutdown check at the end. Modes with no case, such as 9, do nothing and the
		/// application still shuts down.
		/// </summary>
		public void executeCommand()
		{
			// Set before any mode runs, so every command-line mode starts with this flag raised.
			doNotLoadVign = true;
			try {
				// Modes 2 to 8, 10 and 11 first run the same setup: options, administrator
				// identity with user and group 0, connection flags and, except in mode 11, the
				// colour palette and lists. Later calls depend on that state being in place.
				switch(commandLineMode) {
					case 1:
						// Waits four seconds before reading the media list. The file path is
						// commandLineArg1, a backslash, then commandLineArg, and commandLineArg2
						// holds the duration.
						System.Threading.Thread.Sleep(4000);
						TVT.AjouteDebug("executeCommande 1:" + commandLineArg1 + " -- " + commandLineArg + " duration=" +  commandLineArg2);
						string fname = commandLineArg1 + "\\" + commandLineArg;
						// Reloads the media-item dictionary so that the lookups below see the
						// current items.
						mil = TVT.getMediaItems(TVT.tvt.list_mil,myTVTUser);
						int mediaitemsDirectory = 0;
						// Searches top-level entries with dirType 2 and type 1 for one whose name
						// is a case-insensitive prefix of the directory argument. The first match
						// wins, so with two matching roots the order of the dictionary keys
						// decides. If nothing matches, the item is attached to directory 0.
						foreach (int id in mil.Keys) {
							if (mil[id].level == 0 && mil[id].dirType == 2 && mil[id].type == 1) {
                                if (commandLineArg1.StartsWith(mil[id].name,StringComparison.OrdinalIgnoreCase)) {
                                    mediaitemsDirectory = id;
                                    TVT.AjouteDebug("disque dur réseau trouve: ID:" + mediaitemsDirectory.ToString());
                                    break;
								}
							}	
						}
						int durationfile = 0;
						try {
							// A missing or non-numeric duration leaves durationfile at 0 instead
							// of aborting the insert.
							durationfile = int.Parse(commandLineArg2);
						} catch {}
						// Looks up the media item by file name first, then by title, within the
						// directory found above. It creates a new item only when both lookups
						// return 0.
						int miID = chercheMediaItemIDFromName(commandLineArg, mediaitemsDirectory);
						if (miID == 0) {
							miID = chercheMediaItemIDFromTitle(commandLineArg, mediaitemsDirectory);
						}
						if (miID == 0) {
							miID = createMediaItems(mediaitemsDirectory,1,commandLineArg,commandLineArg,durationfile,true);
						} else {
							TVT.AjouteDebug("Média déjà trouvé:" + fname + " ID=" + miID.ToString() + " le remplace");
							bool modifie = false;
							MediaItems mit = mil[miID];
							if (mit != null) {
								// Keeps a stored non-zero duration when the new duration is 0, and
								// otherwise takes the new value. For example, stored 120 and new 0
								// keeps 120, while stored 0 and new 90 gives 90.
								if (mit.duration != 0 && durationfile == 0) {
								} else {
									mit.duration = durationfile;
								}
								if (mit.name ==  null || mit.name == "") {
									mit.name = commandLineArg;
									modifie = true;
								} else {
								}
								// Bit 2 of option word 9 decides the title rule. When the bit is
								// set, the title is always cleared. When it is not set, the title
								// is cleared only if it merely repeats the name.
								bool aCrypter = getBitFromValue(TVT.tvt.tvto.bufVX[9],2);
								if (aCrypter) {
									mit.title = "";
									modifie = true;
								} else {
									if (mit.title == mit.name) {
										mit.title = "";
										modifie = true;
									}
								}
								// The item is written back only when the name or the title was
								// changed above.
								if (modifie) {
									mit.change = true;
									updateModifsMediaItems(mit,true,false);
								}
							} else {
								TVT.AjouteDebug("executeCommande 1: mi=null!!");
							}
						}
						int iscrypted = 0;
						// iscrypted becomes 2 when chercheSiDoitCrypterVideo approves this item,
						// and stays 0 otherwise. The job is created in either case, for a new or
						// an existing item.
						if (chercheSiDoitCrypterVideo(miID)) {
							iscrypted += 2;
						}
						createNewJob(miID, fname, "", iscrypted, null, 0);
						TVT.AjouteDebug("Média inséré:" + fname + " ID="+miID.ToString());
					break;
					// Publishes every schedule of the level that chercheScheduleLevelID returns
					// for message 97, with mode 0 and a count of 1. No language code and no target
					// file are passed.
					case 2:
						TVT.AjouteDebug("Publication du Master Level à partir de la command line");
						modifieOptionsP1(false);
						masterAdmin = true;
						userGroup = 0;
						user = 0;
						TVT.userOptions = chargeUserOptions(0);
						W1.UserName = TVT.getMessage(598);
						SEMode.Connect = true;
						SEMode.Shandra = true;
						fabriquePaletteCouleur();
						W1.initListes();
						// selectedScheduleLevel must be set before updateGrille and
						// SchedulePublishAll1, which are called with this level.
						selectedScheduleLevel = chercheScheduleLevelID(0, TVT.getMessage(97));
						W1.updateGrille(0, true,26);
						W1.SchedulePublishAll1(selectedScheduleLevel, 0, 1, false, "");
						TVT.AjouteDebug(report);
						TVT.AjouteDebug("fin de Publication");
					break;
					// Publishes on request using the parameters in publish.xml. The report
					// gathered during publishing is written to the result file named in command2.
					case 3:
						TVT.AjouteDebug("Publication demandée par un client");
						modifieOptionsP1(false);
						masterAdmin = true;
						userGroup = 0;
						user = 0;
						TVT.userOptions = chargeUserOptions(0);
						W1.UserName = TVT.getMessage(598);
						SEMode.Connect = true;
						SEMode.Shandra = true;
						fabriquePaletteCouleur();
						W1.initListes();
						GeneralParams gp = new GeneralParams();
						// load returns the parsed object, or null when the file cannot be read.
						// The null branch only logs, so no result file is written.
						gp = gp.load("publish.xml");
						if (gp != null) {
							report = "";
							TVT.AjouteDebug("gp.command1:"+gp.command1);
							System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
							// The date must be exactly day/month/year with slashes. Any other form
							// throws here, the outer catch logs it, and the method goes straight
							// to shutdown without writing a result file.
							DateTime scheduleDate = DateTime.ParseExact(gp.command1,"dd'/'MM'/'yyyy",provider);
							TVT.AjouteDebug("après");
							// Fields of the request file: var1 is the format, var2 the schedule
							// level, var3 the publish mode (the device id in format 3), var4 the
							// place and var6 the number of weeks.
							int format = gp.var1;
							int scheduleLevel = gp.var2;
							int modePublish = gp.var3;
							int place = gp.var4;
							int nbreWeeks = gp.var6;
							bool addLanguageCode = false;
							// var7 equal to 1 adds the language code, var7 equal to 2 suppresses
							// synchro pull mode, and any non-zero var8 forces the change flag.
							// Both flags are reset after the result file is written.
							if (gp.var7 == 1) addLanguageCode = true;
							if (gp.var7 == 2) doNotMakeSynchroPullMode = true;
							if (gp.var8 != 0) {
								forceChangeFlag = true;
							}
							// Format 1 publishes a whole level over nbreWeeks into the braralin
							// zip. Format 2 publishes the IPTV design named in command5. Format 3
							// builds a preview for a single device. Any other value publishes one
							// schedule for the parsed date and place.
							switch(format) {
								case 1 :
									TVT.AjouteDebug("publishAll:"+format.ToString()+" level:"+scheduleLevel.ToString()+" mode:"+modePublish.ToString()+"place:"+place.ToString()+" date:"+scheduleDate.ToShortDateString()+" date1:"+gp.command1+ " nbreWeeks:"+nbreWeeks.ToString());
									selectedScheduleLevel = scheduleLevel;
									TVT.AjouteDebug("P1 selectedScheduleLevel=" + selectedScheduleLevel.ToString());
									W1.updateGrille(0, true,26);
									W1.SchedulePublishAll1(selectedScheduleLevel, modePublish,nbreWeeks, addLanguageCode, TVT.BraraLinDir + "\\braralin.zip");
								break;
								case 2 :
									publishIPTVDesign(scheduleLevel, gp.command5);
									break;
                                // Builds a single info file that points at the Preview\ID<level>
                                // folder. Start and end hour are both 3 and the playlist mode is
                                // 2. It publishes the file, then sends a message to that one
                                // device only.
                                case 3:
									int scheduleLevelToPreview = scheduleLevel;
									int deviceId = modePublish;
									TVT.AjouteDebug("preview Android for device id:" + deviceId.ToString() + " for schedule Level:Preview\\ID" + scheduleLevelToPreview.ToString());
									TVTSInfoFile sif = new TVTSInfoFile();
									sif.id = 0;
									sif.name = @"c:\braralin\schedules\Preview\ID" + scheduleLevelToPreview.ToString() + @"\schedule.xml";
									sif.s1 = TVT.tvt.tvto.bufSX[14] + @"\Preview\ID" + scheduleLevelToPreview.ToString();
									sif.startHour = 3;
									sif.endHour = 3;
									sif.playlistMode = 2;
									sif.scheduleLevelId = scheduleLevelToPreview;
									List<TVTSInfoFile> list = new List<TVTSInfoFile>();
									list.Add(sif);
									publishTVSlide(list);
                                    connectToEveryWhere();
                                    List<int> lid = new List<int>();
                                    lid.Add(deviceId);
                                    // The message text is a code, the ¤ separator, then the
                                    // preview folder name relative to the schedules directory.
                                    sendEVWMessage(lid, "107¤Preview\\ID" + scheduleLevelToPreview.ToString());
                                    break;
								default :
									TVT.AjouteDebug("publishAll:"+format.ToString()+" level:"+scheduleLevel.ToString()+" mode:"+modePublish.ToString()+"place:"+place.ToString()+" date:"+scheduleDate.ToShortDateString()+" date1:"+gp.command1+ " nbreWeeks:"+nbreWeeks.ToString());
									selectedScheduleLevel = scheduleLevel;
									TVT.AjouteDebug("P2 selectedScheduleLevel="+selectedScheduleLevel.ToString());
									W1.updateGrille(0, true,26);
									W1.SchedulePublishOne(modePublish, scheduleDate, place);
								break;
							}
							TVT.AjouteDebug(report);
							// Formats 2 and 3 never trigger the pull synchronisation. Other
							// formats trigger it only when var7 is 0 and it has not already run in
							// this session.
							switch(format) {
								case 2 :
								case 3 :
								break;
								default :
									if (gp.var7 == 0 && !hasMadeSynchroPullMode) {
										bool doSynchroPull = true;
										try {
											// Mask 254 tests bits 1 to 7 of the level's publish
											// mode. For example, publishMode 1 gives 0, so the
											// pull runs, while 3 gives 2, so it is skipped. If the
											// level is missing, the exception is swallowed and the
											// pull still runs.
											if ((sll[scheduleLevel].publishMode & 254) != 0) {
												TVT.AjouteDebug("do not make SynchroPullMode");
												doSynchroPull = false;
											} 
										} catch {}
										if (doSynchroPull) {
											TVT.AjouteDebug("!!!! must doSynchroPullMode");
											bool dwinscp = false;
											// 536870912 is bit 29 of option word 3. When that bit
											// is set, the first argument passed to
											// doSynchroPullMode is true.
											if ((TVT.tvt.tvto.bufVX[3] & 536870912) == 536870912) {
												dwinscp = true;
											}
											doSynchroPullMode(dwinscp, "");
										}
									}	
								break;
							}
							// command2 arrives as a bare file name and is placed under the
							// scanner's private folder. The result file carries only the publish
							// report in command1.
							gp.command2 = TVT.BraraLinLocalDirectory + @"\prive\dotnet\QuaviZoScanner\" + gp.command2;
							GeneralParams gpResult = new GeneralParams();
							gpResult.command1 = report;
							gpResult.write(gp.command2);
							doNotMakeSynchroPullMode = false;
							forceChangeFlag = false;
						} else {
							TVT.AjouteDebug("gp is null!!");
						}
						TVT.AjouteDebug("fin de Publication");
					break;
					// Opens the question window, loads the form whose id is var1 of survey.xml
					// with mode 0, and sends it once.
					case 4:
						TVT.AjouteDebug("Impression survey demandée par un client");
						modifieOptionsP1(false);
						masterAdmin = true;
						userGroup = 0;
						user = 0;
						TVT.userOptions = chargeUserOptions(0);
						W1.UserName = TVT.getMessage(598);
						SEMode.Connect = true;
						SEMode.Shandra = true;
						fabriquePaletteCouleur();
						W1.initListes();
						openQuestionWindow(true,true);
						GeneralParams gp1 = new GeneralParams();
						gp1 = gp1.load("survey.xml");
						if (gp1 != null) {
							if (wQuestionWindow != null) {
								// The second argument of loadXMLFormID and sendmail differs
								// between mode 4 (0 and 0) and mode 6 (1 and 1, then 4 and 2).
								wQuestionWindow.loadXMLFormID(gp1.var1,0);
								wQuestionWindow.sendmail(true,0);
							} else {
								TVT.AjouteDebug("wQuestionWindow is null!!");
							}
							doNotMakeSynchroPullMode = false;
							forceChangeFlag = false;
						} else {
							TVT.AjouteDebug("gp is null!!");
						}
						TVT.AjouteDebug("fin d'impression");
					break;
					// Also reads survey.xml, but here var1 is a schedule-level key whose counter,
					// view and export mode feed printg.
					case 5:
						TVT.AjouteDebug("Impression EVW demandée par un client");
						modifieOptionsP1(false);
						masterAdmin = true;
						userGroup = 0;
						user = 0;
						TVT.userOptions = chargeUserOptions(0);
						W1.UserName = TVT.getMessage(598);
						SEMode.Connect = true;
						SEMode.Shandra = true;
						fabriquePaletteCouleur();
						W1.initListes();
						openeveryWhereWindow(true);
						GeneralParams gp2 = new GeneralParams();
						gp2 = gp2.load("survey.xml");
						if (gp2 != null) {
							try {
								if (weveryWhereWindow != null) {
									weveryWhereWindow.afficheTousLesPlayers = true;
									weveryWhereWindow.Connect(true);
									// modeExport & 15 passes only the low four bits. A missing
									// level key throws inside the try and is swallowed, so nothing
									// is printed.
									weveryWhereWindow.printg(sll[gp2.var1].compteur,sll[gp2.var1].vueEveryWhere,sll[gp2.var1].modeExport & 15);
								} else {
									TVT.AjouteDebug("weveryWhereWindow is null!!");
								}
							} catch {}
							doNotMakeSynchroPullMode = false;
							forceChangeFlag = false;
						} else {
							TVT.AjouteDebug("gp is null!!");
						}
						TVT.AjouteDebug("fin d'impression");
					break;
					case 6:
						TVT.AjouteDebug("Impression surveyESM demandée par un client");
						modifieOptionsP1(false);
						masterAdmin = true;
						userGroup = 0;
						user = 0;
						TVT.userOptions = chargeUserOptions(0);
						W1.UserName = TVT.getMessage(598);
						SEMode.Connect = true;
						SEMode.Shandra = true;
						fabriquePaletteCouleur();
						W1.initListes();
						openQuestionWindow(true,true);
						GeneralParams gp3 = new GeneralParams();
						gp3 = gp3.load("survey.xml");
						if (gp3 != null) {
							if (wQuestionWindow != null) {
								// The same form id is loaded and sent twice, with different mode
								// pairs, in this order.
								wQuestionWindow.loadXMLFormID(gp3.var1,1);
								wQuestionWindow.sendmail(true,1);
								wQuestionWindow.loadXMLFormID(gp3.var1,4);
								wQuestionWindow.sendmail(true,2);
							} else {
								TVT.AjouteDebug("wQuestionWindow is null!!");
							}
							doNotMakeSynchroPullMode = false;
							forceChangeFlag = false;
						} else {
							TVT.AjouteDebug("gp is null!!");
						}
						TVT.AjouteDebug("fin d'impression");
					break;
					// sendMessage.xml supplies the IPTV configuration name in command1 and the
					// message id in var1. The configuration must be reloaded and the devices
					// placed before the message is sent.
					case 7:
						TVT.AjouteDebug("Send Message ask by QuaviZoScanner");
						modifieOptionsP1(false);
						masterAdmin = true;
						userGroup = 0;
						user = 0;
						TVT.userOptions = chargeUserOptions(0);
						W1.UserName = TVT.getMessage(598);
						SEMode.Connect = true;
						SEMode.Shandra = true;
						fabriquePaletteCouleur();
						W1.initListes();
						GeneralParams gp4 = new GeneralParams();
						gp4 = gp4.load("sendMessage.xml");
						if (gp4 != null) {
							try {
								string conf = gp4.command1;
								int messageId = gp4.var1;
								currentIPTVConfig = conf;
								reloadIPTVConfig();
								connectToEveryWhere();
								putDevicesInLocationsV2();
								try {
									if (TVT != null && TVT.tvt != null && TVT.tvt.list_langues != null && TVT.tvt.list_langues.ldi.Count > 0) {
										// When no language is selected, the first known language's
										// counter is used so that the message has a language.
										if (SEMode.Langue == 0) SEMode.Langue = TVT.tvt.list_langues.ldi[0].compteur;
									}
								} catch {}
								// The message dictionary is built only on first use. An unknown id
								// is logged and nothing is sent.
								if (tvmpl == null) {
									tvmpl = getMMessages(TVT.tvt.list_tvmpl);
								}
								if (tvmpl != null) {
									if (tvmpl.ContainsKey(gp4.var1)) {
										sendMessage(tvmpl[gp4.var1]);
									} else {
										TVT.AjouteDebug("tvmpl doesn't contains ID=" + gp4.var1.ToString());
									}
								} else {
									TVT.AjouteDebug("tvmpl is null!");
								}
							} catch {}
							doNotMakeSynchroPullMode = false;
							forceChangeFlag = false;
						} else {
							TVT.AjouteDebug("gp is null!!");
						}
						TVT.AjouteDebug("END Send Message ask by QuaviZoScanner");
					break;
                    // Runs the scheduled-job pass once under the administrator setup.
                    case 8:
                        TVT.AjouteDebug("géneration d'image Cefsharp");
                        modifieOptionsP1(false);
                        masterAdmin = true;
                        userGroup = 0;
                        user = 0;
                        TVT.userOptions = chargeUserOptions(0);
                        W1.UserName = TVT.getMessage(598);
                        SEMode.Connect = true;
                        SEMode.Shandra = true;
                        fabriquePaletteCouleur();
                        W1.initListes();
                        genereCefSharp();
                        break;
                    // Sets updateCloud, which keeps the application running after the scan instead
                    // of shutting it down.
                    case 10:
						updateCloud = true;
						modifieOptionsP1(false);
						masterAdmin = true;
						userGroup = 0;
						user = 0;
						TVT.userOptions = chargeUserOptions(0);
						W1.UserName = TVT.getMessage(598);
						SEMode.Connect = true;
						SEMode.Shandra = true;
						fabriquePaletteCouleur();
						W1.initListes();
						TVT.AjouteDebug("doit mettre à jour Cloud");
						scanneMediaItemsDirectory(0, 0, 0);
						TVT.AjouteDebug("doit mettre à jour Cloud1");
					break;
					// Stages configuration files into the QuaviZoUpdate\braralin tree. The palette
					// and list setup used by other modes is not run here.
					case 11:
						modifieOptionsP1(false);
						masterAdmin = true;
						userGroup = 0;
						user = 0;
						TVT.userOptions = chargeUserOptions(0);
						W1.UserName = TVT.getMessage(598);
						SEMode.Connect = true;
						SEMode.Shandra = true;
						// The configuration is saved first with empty credentials and server mode
						// 1, so the options file copied next carries no user or password.
						string passw = myTVTOptions.password;
						myTVTOptions.password = "";
						myTVTOptions.user = "";
						myTVTOptions.modeServer = 1;
						saveConfig();
						string filenamesrc = TVT.BraraLinLocalTempDirectory + @"\prive\QuaviZoOptions.xml";
						string filenamecertifsrc;
						string filenamecertifdest;
						string filenamedest = TVT.tvt.tvto.braralinLocalDir + @"\QuaviZoUpdate\braralin\prive\QuaviZoOptions.xml";
						TVT.creeTousDirectory(filenamedest);
						try {
							// File.Copy without overwrite throws when the destination exists. The
							// empty catch then leaves the earlier staged copy in place, and the
							// same applies to the copies below.
							System.IO.File.Copy(filenamesrc, filenamedest);
						} catch {}
						// Falls back to certif-cl5.cer when certif.cer is absent. Either source is
						// staged under the single name certif.cer.
						filenamecertifsrc = TVT.BraraLinLocalTempDirectory + @"\QuaviZoFlat\certif.cer";
						if (!TVT.isFileExist(filenamecertifsrc)) {
							filenamecertifsrc = TVT.BraraLinLocalTempDirectory + @"\QuaviZoFlat\certif-cl5.cer";
						}
						if (TVT.isFileExist(filenamecertifsrc)) {
							filenamecertifdest = TVT.tvt.tvto.braralinLocalDir + @"\QuaviZoUpdate\braralin\QuaviZo\certif.cer";
							TVT.creeTousDirectory(filenamecertifdest);
							try {
								System.IO.File.Copy(filenamecertifsrc, filenamecertifdest);
							} catch {}
						} else {
							System.Windows.MessageBox.Show(filenamecertifsrc + " non trouvé");
						}
						TVT.AjouteDebug("P6g");
						// Restores server mode 0 and, when a password had been saved, the
						// credentials with the user from text option 0. The configuration is then
						// saved again, so the local configuration is left as it was before the
						// staging.
						myTVTOptions.modeServer = 0;
						if (passw != "") {
							myTVTOptions.password = passw;
							myTVTOptions.user = TVT.tvt.tvto.bufSX[0];
							myTVTOptions.remembered = true	;
						}
						TVT.AjouteDebug("P6h");
						saveConfig();
						// The web-service configuration and the webaccess Windows schedule are
						// staged only if they exist. Otherwise the missing path is logged.
						filenamesrc = TVT.BraraLinLocalTempDirectory + @"\prive\configWebService.xml";
						if (File.Exists(filenamesrc)) {
							filenamedest = TVT.tvt.tvto.braralinLocalDir + @"\QuaviZoUpdate\braralin\prive\configWebService.xml";
							TVT.creeTousDirectory(filenamedest);
							TVT.AjouteDebug("initWAUser filenameDest=" + filenamedest);
							try {
								System.IO.File.Copy(filenamesrc, filenamedest);
							} catch {}
						} else {
							TVT.AjouteDebug("initWAUser cannot find " + filenamesrc);
						}
						filenamesrc = TVT.tvt.tvto.braralinLocalDir + @"\schedules\webaccess\windows\schedule.xml";
						if (File.Exists(filenamesrc)) {
							filenamedest = TVT.tvt.tvto.braralinLocalDir + @"\QuaviZoUpdate\braralin\schedules\webaccess\windows\schedule.xml";
							TVT.creeTousDirectory(filenamedest);
							TVT.AjouteDebug("initWAUser filenameDest schedule=" + filenamedest);
							try {
								System.IO.File.Copy(filenamesrc, filenamedest);
							} catch {}
						} else {
							TVT.AjouteDebug("initWAUser cannot find " + filenamesrc);
						}
					break;
				}
			} catch (Exception e) {
				TVT.AjouteDebug("executeCommand error:" + e.Message);
			}
			// Only a raised updateCloud, set by mode 10, keeps the application alive. Every other
			// mode ends with exit code 1, even after an error.
			if (!updateCloud) {
				Shutdown(1);
			}
		}
        /// <summary>
        /// Runs one pass over the scheduled jobs, but only when the RSS definition file loads,
        /// parses and has at least one element. If any of these fails, the method returns before
        /// the job list is touched.
        /// </summary>
        public void genereCefSharp()
        {
            // An empty string from loadFile counts as "file not available".
            string txt = loadFile(@"misc\rssDefinitionFile.xml", 0, false, 1);
            if (txt == "")
            {
                TVT.AjouteDebug("genereCefSharp: cannot get rssDefinitionFile.xml");
            }
            else
            {
                try
                {
                    tvtRss = new TVTRSS();
                    // A parse failure goes to the catch below and ends the method. An object with
                    // a null or empty element list also returns early.
                    tvtRss = (TVTRSS)TVT.DeserializeObjectString(txt, tvtRss);
                    if (tvtRss != null && tvtRss.elts != null && tvtRss.elts.Count > 0)
                    {
                    }
                    else
                    {
                        TVT.AjouteDebug("genereCefSharp: nothing to do");
                        return;
                    }
                }
                catch (Exception e2)
                {
                    if (e2.Message != null) TVT.AjouteDebug("genereCefSharp:" + e2.Message);
                    return;
                }
                // The job list is reset before getScheduledJobsList. If that call fails, the error
                // is logged and the list stays empty for this pass.
                TVT.tvt.list_jobs = new List<ScheduledJobs>();
                try
                {
                    getScheduledJobsList();
                    if (TVT.tvt.list_jobs != null)
                    {
                        if (TVT.tvt.list_jobs.Count > 0)
                        {
                            TVT.AjouteDebug("gereJobs Count=" + TVT.tvt.list_jobs.Count.ToString());
                            int i = 0;
                            while (i < TVT.tvt.list_jobs.Count)
                            {
                                // Each job has its own try, so an exception in one job is logged
                                // with its index and the loop goes on to the next.
                                try
                                {
                                    chercheSiJobAFaire(TVT.tvt.list_jobs[i]);
                                }
                                catch (Exception eb)
                                {
                                    if (eb.Message != null) TVT.AjouteDebug("!!!!! gereJobs for job " + i.ToString() + " error:" + eb.Message);
                                }
                                TVT.AjouteDebug("Job après2 i=" + i.ToString());
                                i++;
                            }
                        }
                        else
                        {
                            TVT.AjouteDebug("gereJobs no jobs (1)!");
                        }
                    }
                    else
                    {
                        TVT.AjouteDebug("gereJobs no jobs!");
                    }
                }
                catch (Exception ea)
                {
                    if (ea.Message != null) TVT.AjouteDebug("gereJobs error:" + ea.Message);
                }
                TVT.AjouteDebug("gereJobs fin");
            }

        }
        /// <summary>
        /// Decides from recurType whether the job is due now and calls doTheJob1 when it is. Times
        /// are minutes since midnight: heure1, heure2 and heure3 for hours, J1 to J3 for days of
        /// the month, and days as a weekday bitmask. Any exception is logged with the job name and
        /// not rethrown.
        /// </summary>
        private void chercheSiJobAFaire(ScheduledJobs curGroup)
        {
            try
            {
                // Width of the acceptance window for fixed daily times. A time of 480 accepts any
                // check between 480 and 499, so the checks must run at least once every 20 minutes
                // or a slot can be missed.
                int deltaCheck = 20; // 20 minutes
                TVT.AjouteDebug("Job: " + curGroup.name + " id=" + curGroup.compteur.ToString() + " type=" + curGroup.recurType.ToString());
                // Called before any case is evaluated.
                curGroup.metArgument();
                switch (curGroup.recurType)
                {
                    // condDate holds comma-separated entries. A plain entry adds that date. An
                    // entry starting with '-' adds every day after the last plain date, stopping
                    // before the '-' date, and scans at most 364 days ahead.
                    case 0:
                        // Date(s)
                        if (curGroup.condDate != "")
                        {
                            int nbre = getNumberOfArgument(curGroup.condDate);
                            if (nbre > 0)
                            {
                                DateTime dt = DateTime.Now;
                                DateTime dt1;
                                List<DateTime> ldt = new List<DateTime>();
                                for (int i = 0; i < nbre; i++)
                                {
                                    string sub = getSubArgument(curGroup.condDate, i, nbre);
                                    if (sub != "")
                                    {
                                        // Example: "D,-D+3" adds D from the plain entry, then D+1
                                        // and D+2 from the range. D+3 hits the break before being
                                        // added.
                                        if (sub[0] == '-')
                                        {
                                            // forme: date1,-dateTime
                                            sub = sub.Substring(1);
                                            dt1 = DateTime.Parse(sub);
                                            for (int k = 0; k < 365; k++)
                                            {
                                                DateTime dt2 = dt.AddDays(k);
                                                if (dt2 == dt1)
                                                {
                                                    break;
                                                }
                                                // k 0 is skipped because the start day itself is
                                                // already in the list when it came from a plain
                                                // entry.
                                                if (k != 0) ldt.Add(dt2);
                                            }
                                        }
                                        else
                                        {
                                            // dt is reassigned here, so any later '-' entry counts
                                            // its range from this date and not from now.
                                            dt = DateTime.Parse(sub);
                                            ldt.Add(dt);
                                        }
                                    }
                                }
                                if (ldt.Count > 0)
                                {
                                    dt1 = DateTime.Now;
                                    // Today at midnight, compared with the listed dates. dt1 keeps
                                    // the current time for the minute check.
                                    dt = new DateTime(dt1.Year, dt1.Month, dt1.Day, 0, 0, 0);
                                    for (int i = 0; i < ldt.Count; i++)
                                    {
                                        TVT.AjouteDebug("case 0 dt=" + dt.ToShortDateString() + " compare to " + ldt[i].ToShortDateString());
                                        if (dt == ldt[i])
                                        {
                                            bool xyu = true;
                                            int hh1 = dt1.Hour * 60 + dt1.Minute;
                                            if (curGroup.lastExecuted.HasValue)
                                            {
                                                DateTime dt4 = curGroup.lastExecuted.Value;
                                                DateTime dt5 = new DateTime(dt4.Year, dt4.Month, dt4.Day, 0, 0, 0);
                                                // A run recorded on any earlier day does not block
                                                // today. Only a run recorded today does.
                                                if (dt5 == dt)
                                                {
                                                    // already made
                                                    TVT.AjouteDebug("case 0 already done");
                                                    xyu = false;
                                                }
                                            }
                                            if (xyu)
                                            {
                                                // In this case heure1 is a minute of the day from
                                                // which the job may run. For example, 600 runs it on
                                                // the first check at or after 10:00. With heure1 at
                                                // 0 it never runs, and after a run the loop stops,
                                                // so it runs at most once per check.
                                                if (curGroup.heure1 != 0 && hh1 >= curGroup.heure1)
                                                {
                                                    doTheJob1(curGroup);
                                                    break;
                                                }
                                                TVT.AjouteDebug("case 0 curGroup.heure1=" + curGroup.heure1.ToString() + " h=" + hh1.ToString());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    // heure1 is the repeat interval in minutes, heure2 and heure3 bound the active
                    // window, and a zero interval disables the job.
                    case 1:
                        // All Day
                        if (curGroup.heure1 != 0)
                        {
                            DateTime dt = DateTime.Now;
                            int hh = dt.Hour * 60 + dt.Minute;
                            bool doit = false;
                            // Both bounds at 0 means the whole day. When heure3 is less than
                            // heure2 the window wraps past midnight. For example, 1320 to 360
                            // accepts times from 22:00 and times before 06:00.
                            if (curGroup.heure2 == 0 && curGroup.heure3 == 0) doit = true;
                            if (curGroup.heure3 < curGroup.heure2)
                            {
                                if (hh < curGroup.heure3) doit = true;
                                if (hh >= curGroup.heure2) doit = true;
                            }
                            else
                            {
                                if (hh >= curGroup.heure2 && hh < curGroup.heure3) doit = true;
                            }
                            // verif dans la bonne case horaire 
                            if (doit)
                            {
                                if (curGroup.lastExecuted.HasValue)
                                {
                                    // Whole minutes since the last run. With heure1 at 60 and a
                                    // last run 45 minutes ago, hh1 is 45 and the job waits.
                                    TimeSpan ts = dt.Subtract(curGroup.lastExecuted.Value);
                                    double dd = ts.TotalMinutes;
                                    int hh1 = (int)dd;
                                    if (curGroup.heure1 != 0 && hh1 >= curGroup.heure1)
                                    {
                                        doTheJob1(curGroup);
                                    }
                                    else
                                    {
                                        TVT.AjouteDebug("case 1 curGroup.heure1= " + curGroup.heure1.ToString() + " last= " + hh1.ToString() + "min");
                                    }
                                }
                                else
                                {
                                    // A job that has never run is executed as soon as the window
                                    // allows.
                                    doTheJob1(curGroup);
                                }
                            }
                            else
                            {
                                TVT.AjouteDebug("case 1 hour not in " + curGroup.heure2.ToString() + " to " + curGroup.heure3.ToString());
                            }
                        }
                        else
                        {
                            TVT.AjouteDebug("case 1 but curGroup.heure1=0!");
                        }
                        break;
                    // Up to three fixed daily times, each accepted for deltaCheck minutes. A zero
                    // time is ignored and all three at zero disable the job.
                    case 2:
                        if (curGroup.heure1 != 0 || curGroup.heure2 != 0 || curGroup.heure3 != 0)
                        {
                            bool doit = false;
                            DateTime dt = DateTime.Now;
                            DateTime dt1 = DateTime.Now;
                            dt = new DateTime(dt1.Year, dt1.Month, dt1.Day, 0, 0, 0);
                            // hhh is the minute of the last run when that run was today, and
                            // otherwise stays 0, which counts as no run today.
                            int hhh = 0;
                            // verif si pas traite aujourhui
                            if (curGroup.lastExecuted.HasValue)
                            {
                                dt1 = curGroup.lastExecuted.Value;
                                TVT.AjouteDebug("case 2 lastExecuted:" + dt1.ToShortDateString() + " " + dt1.ToShortTimeString());
                                DateTime dt2 = new DateTime(dt1.Year, dt1.Month, dt1.Day, 0, 0, 0);
                                if (dt != dt2)
                                {
                                    // not today
                                    TVT.AjouteDebug("not today");
                                }
                                else
                                {
                                    hhh = dt1.Hour * 60 + dt1.Minute;
                                    TVT.AjouteDebug("today");
                                }
                            }
                            dt = DateTime.Now;
                            int hh = dt.Hour * 60 + dt.Minute;
                            // A slot fires only if the current minute is inside it and the last
                            // run today was not inside the same slot. For example, heure2 480 at
                            // 490 with a last run at 485 is skipped.
                            if (curGroup.heure2 != 0)
                            {
                                if (hh >= curGroup.heure2 && hh < curGroup.heure2 + deltaCheck)
                                {
                                    if (hhh != 0 && hhh >= curGroup.heure2 && hhh < curGroup.heure2 + deltaCheck)
                                    {
                                        // already made
                                        TVT.AjouteDebug("case 2 already made for 2");
                                    }
                                    else
                                    {
                                        doit = true;
                                    }
                                }
                            }
                            if (curGroup.heure3 != 0)
                            {
                                if (hh >= curGroup.heure3 && hh < curGroup.heure3 + deltaCheck)
                                {
                                    if (hhh != 0 && hhh >= curGroup.heure3 && hhh < curGroup.heure3 + deltaCheck)
                                    {
                                        // already made
                                        TVT.AjouteDebug("case 2 already made for 3");
                                    }
                                    else
                                    {
                                        doit = true;
                                    }
                                }
                            }
                            if (curGroup.heure1 != 0)
                            {
                                if (hh >= curGroup.heure1 && hh < curGroup.heure1 + deltaCheck)
                                {
                                    if (hhh != 0 && hhh >= curGroup.heure1 && hhh < curGroup.heure1 + deltaCheck)
                                    {
                                        // already made
                                        TVT.AjouteDebug("case 2 already made for 1");
                                    }
                                    else
                                    {
                                        doit = true;
                                    }
                                }
                            }
                            if (doit)
                            {
                                // doit effectuer
                                doTheJob1(curGroup);
                            }
                        }
                        break;
                    // Weekly jobs: each bit of days enables one weekday, with value 1 for Sunday
                    // up to 64 for Saturday, the same order as DayOfWeek. For example, 34 means
                    // Monday and Friday. Only today's bit can match, so the helper runs at most
                    // once.
                    case 3:
                        // week
                        if (curGroup.days != 0)
                        {
                            DateTime dt = DateTime.Now;
                            DateTime dt1 = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                            TVT.AjouteDebug("case 3 curGroup.days=" + curGroup.days.ToString() + " dt.DayOfWeek=" + ((int)dt1.DayOfWeek).ToString());
                            if ((curGroup.days & 1) != 0)
                            {
                                if (dt1.DayOfWeek == DayOfWeek.Sunday)
                                {
                                    chercheSiJobAFaireCase3(curGroup, dt1);
                                }
                            }
                            if ((curGroup.days & 2) != 0)
                            {
                                if (dt1.DayOfWeek == DayOfWeek.Monday)
                                {
                                    chercheSiJobAFaireCase3(curGroup, dt1);
                                }
                            }
                            if ((curGroup.days & 4) != 0)
                            {
                                if (dt1.DayOfWeek == DayOfWeek.Tuesday)
                                {
                                    chercheSiJobAFaireCase3(curGroup, dt1);
                                }
                            }
                            if ((curGroup.days & 8) != 0)
                            {
                                if (dt1.DayOfWeek == DayOfWeek.Wednesday)
                                {
                                    chercheSiJobAFaireCase3(curGroup, dt1);
                                }
                            }
                            if ((curGroup.days & 16) != 0)
                            {
                                if (dt1.DayOfWeek == DayOfWeek.Thursday)
                                {
                                    chercheSiJobAFaireCase3(curGroup, dt1);
                                }
                            }
                            if ((curGroup.days & 32) != 0)
                            {
                                if (dt1.DayOfWeek == DayOfWeek.Friday)
                                {
                                    chercheSiJobAFaireCase3(curGroup, dt1);
                                }
                            }
                            if ((curGroup.days & 64) != 0)
                            {
                                if (dt1.DayOfWeek == DayOfWeek.Saturday)
                                {
                                    chercheSiJobAFaireCase3(curGroup, dt1);
                                }
                            }
                        }
                        else
                        {
                        }
                        break;
                    // Monthly jobs: J1 to J3 are days of the month, and 0 disables a slot. Days
                    // that do not exist in a month, such as 31 in a 30-day month, never match.
                    case 4:
                        if (curGroup.J1 != 0 || curGroup.J2 != 0 || curGroup.J3 != 0)
                        {
                            DateTime dt = DateTime.Today;
                            if (curGroup.J1 != 0)
                            {
                                if (dt.Day == curGroup.J1)
                                {
                                    // Here dt is today's midnight, as the same-day check in
                                    // chercheSiJobAFaireCase3 expects.
                                    chercheSiJobAFaireCase3(curGroup, dt);
                                }
                            }
                            if (curGroup.J2 != 0)
                            {
                                if (dt.Day == curGroup.J2)
                                {
                                    chercheSiJobAFaireCase3(curGroup, dt);
                                }
                            }
                            if (curGroup.J3 != 0)
                            {
                                if (dt.Day == curGroup.J3)
                                {
                                    chercheSiJobAFaireCase3(curGroup, dt);
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                if (exc.Message != null)
                {
                    TVT.AjouteDebug("chercheSiJobAFaire for " + curGroup.name + " catch error1: " + exc.Message);
                }
            }
        }
        /// <summary>
        /// Shared time check for weekly and monthly jobs. Only heure1 is used, as a minute of the
        /// day with a deltaCheck-minute window. The job runs only if the last run today was not
        /// already inside that window.
        /// </summary>
        private void chercheSiJobAFaireCase3(ScheduledJobs curGroup, DateTime dt)
        {
            int deltaCheck = 20; // 20 minutes
            // dt must be today's midnight on entry. Only then does a run made today produce a
            // non-zero hhh.
            int hhh = 0;
            if (curGroup.lastExecuted.HasValue)
            {
                DateTime dt1 = curGroup.lastExecuted.Value;
                DateTime dt2 = new DateTime(dt1.Year, dt1.Month, dt1.Day, 0, 0, 0);
                if (dt != dt2)
                {
                    // not today
                    TVT.AjouteDebug("last executed " + dt1.ToShortDateString());
                }
                else
                {
                    TVT.AjouteDebug("same day");
                    hhh = dt1.Hour * 60 + dt1.Minute;
                }
            }
            else
            {
                TVT.AjouteDebug("never made");
            }
            // From here dt is the current time, used to get the current minute of the day.
            dt = DateTime.Now;
            int hh = dt.Hour * 60 + dt.Minute;
            TVT.AjouteDebug("current=" + hh.ToString() + " curgroup=" + curGroup.heure1.ToString() + " last" + hhh.ToString());
            if (curGroup.heure1 != 0)
            {
                // Example: heure1 540 accepts checks from 540 to 559. A second call on the same
                // day, for instance from two equal J values, is turned away once lastExecuted
                // falls inside that window.
                if (hh >= curGroup.heure1 && hh < curGroup.heure1 + deltaCheck)
                {
                    if (hhh != 0 && hhh >= curGroup.heure1 && hhh < curGroup.heure1 + deltaCheck)
                    {
                        // already made
                        TVT.AjouteDebug("case 3 already made for 1");
                    }
                    else
                    {
                        doTheJob1(curGroup);
                    }
                }
            }
        }
        /// <summary>
        /// Runs a due job by its type. Only type 7 does anything, and other types are ignored
        /// without updating lastExecuted. Errors are logged and not rethrown.
        /// </summary>
        private void doTheJob1(ScheduledJobs job)
        {
            try
            {
                TVT.AjouteDebug("Job executed type=" + job.type.ToString());
                switch (job.type)
                {
                    // lastExecuted is updated only when gereFiles returns true. A failed run
                    // therefore stays due and is retried on the next check while its window is
                    // still open.
                    case 7:
                        // make cefsharp
                        if (gereFiles(job))
                        {
                            // This is the value the due checks read, so it is set before
                            // faitArgument and before the job is passed to updateOrCreateJob.
                            job.lastExecuted = DateTime.Now;
                            job.faitArgument();
                            updateOrCreateJob(job, true);
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                if (exc.Message != null) TVT.AjouteDebug("doTheJob error:" + exc.Message);
            }
        }
	}
}
