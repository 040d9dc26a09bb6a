/*
 * Expands a single schedule entry into player items appended to the TimeBlock passed by reference.
 * publishTVSlideLocal1Sub branches on the entry type: designs, media files and groups have their
 * "c:\braralin\..." prefix mapped onto the TVT folders and go to the matching publish helper.
 * Function entries are "¤"-separated strings that are parsed into marker items such as overlays,
 * URLs, multizone layouts, HTML5 rolling text and command files. Nested values inside multizones
 * and commands go back through traiteCommandValue, so their items land in the same block right
 * after the markers that open them. Generated items copy cycle, Id, cond, par1 and par2 from the
 * source entry.
 */
using System;
using System.Collections.Generic;
using System.IO;

// Basic imports.
using IOPath = System.IO.Path;
using QuaviZo.sources;
using File = System.IO.File;

namespace QuaviZo {
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
		/// <summary>
		/// Dispatches on type: 0 design, 1 media under the videos folder, 2 group, 3 function
		/// string. Any other value adds nothing. listeGroups and mustUpdate are only passed on to
		/// the group, template and nested-value helpers.
		/// </summary>
		public void publishTVSlideLocal1Sub( int type, string name , int id, int duration, int inPoint ,int outPoint ,int totalDuration, string title, string comment ,int flag ,CTVSlideDir TVSlideDir , TVTSInfoFile lsTVSlide , ref List <string > listeGroups , Item sourceI , ref TimeBlock tb , ref bool mustUpdate)
		{
			string dirOrig = "";
			string dirDest = "";

			string fileName;
			string sourceRef;
			string destFile;

			// Each case first checks its source-folder prefix. A name outside that folder adds
			// nothing; only case 1 logs the rejection.
			switch ( type)
			{
				case 0:
					// Design entries must live under this folder. Anything else is dropped
					// silently by the break below.
					dirOrig = @"c:\braralin\designs\" ;
					if ( ! stringStartWith( name , dirOrig))
						break;
					// The design path is passed on relative to the tools folder, e.g.
					// "c:\braralin\designs\a\b.xml" becomes "designs\a\b.xml" under TVT.BraraLinDir.
					sourceRef = name.Substring( dirOrig.Length );
                    dirDest = TVT.BraraLinDir; 
					AjouteDebugPart("publishTVSlideLocal1Sub P1");
					// The final false is the same flag that publishTVSlideLocal1TemplateHead sets
					// to true when it publishes a template design.
					publishTVSlideLocal1Design( dirDest , @"designs\" + sourceRef , id  ,TVSlideDir , lsTVSlide , sourceI , ref tb, false);
					break ;
				case 1:
					// Media entries are accepted only under the videos folder. The relative part
					// after this prefix is reused below to locate the file under TVT.VideosDir.
					dirOrig = @"c:\braralin\videos\" ;
					if ( ! stringStartWith( name , dirOrig ) )
                    {
						AjouteDebugPart( "publishTVSlideLocal1Sub source must start with c:\\braralin source=" + name ) ;
						break ;
                    }
					// Only .xml media are loaded as parameter files. Other extensions go straight
					// to the type dispatch further down.
					string ext = System.IO.Path.GetExtension(name);
					if (string.Compare(ext, ".xml", StringComparison.OrdinalIgnoreCase) == 0)
					{
						dirDest = name.Substring(dirOrig.Length);
						dirDest = TVT.VideosDir + "\\" + dirDest;
						TVTAwesomiumParams value1 = new TVTAwesomiumParams();
						// load returns the instance to use, and null when the file cannot be read.
						// In that case no associated design is published, but the entry itself is
						// still published below.
						value1 = value1.load(dirDest);
						if (value1 != null)
						{
							// A type 0 parameter file whose var1 is the survey player references a
							// design by name and id. That design is published alongside the media.
							if ((value1.type == 0) && (value1.var1 == (int)TVTAwesomiumParams.NAVIGATORDESIGNPLAYERSURVEY))
							{
								if ((value1.survey != null) && (value1.survey.designID != 0))
								{
									AjouteDebugPart(@"survey" );
									dirOrig = @"c:\braralin\designs\";
									if (stringStartWith(value1.survey.designName, dirOrig))
									{
										AjouteDebugPart("must publish design doitGenererImages=" + doitGenererImages.ToString());
										sourceRef = value1.survey.designName.Substring(dirOrig.Length);
										destFile = TVT.BraraLinDir;
										// A fresh null block is passed here instead of tb.
										// Whatever the call stores through this reference is
										// dropped when the branch ends, so the caller's block is
										// not replaced.
										TimeBlock tb0 = null;
										publishTVSlideLocal1Design(destFile, @"designs\" + sourceRef, value1.survey.designID, TVSlideDir, lsTVSlide, sourceI, ref tb0, false);
									}
									// dirOrig is restored to the videos prefix because the
									// Substring further down cuts the entry name by this length.
									dirOrig = @"c:\braralin\videos\";
									dirDest = "";
								}
							}
							// The master and slave weather players keep the design id in var2 and
							// the design path in command1. A zero id skips the design.
							if ((value1.type == 0) && ((value1.var1 == (int)TVTAwesomiumParams.NAVIGATORDESIGNPLAYERMASTERMETEO) || (value1.var1 == (int)TVTAwesomiumParams.NAVIGATORDESIGNPLAYERSLAVEMETEO)))
							{
								if (value1.var2 != 0)
								{
									AjouteDebugPart(@"meteo" );
									dirOrig = @"c:\braralin\designs\";
									if (stringStartWith(value1.command1, dirOrig))
									{
										AjouteDebugPart("must publish design1 doitGenererImages=" + doitGenererImages.ToString());
										sourceRef = value1.command1.Substring(dirOrig.Length);
										destFile = TVT.BraraLinDir;
										// As with the survey design, the associated design gets
										// its own throwaway block.
										TimeBlock tb1 = null;
										publishTVSlideLocal1Design(destFile, @"designs\" + sourceRef, value1.var2, TVSlideDir, lsTVSlide, sourceI, ref tb1, false);
									}
									dirOrig = @"c:\braralin\videos\";
									dirDest = "";
								}
							}
						}
					}
					// Relative media path, e.g. "c:\braralin\videos\clips\a.mp4" becomes
					// "clips\a.mp4".
					dirDest = name.Substring(dirOrig.Length);
					// The type is derived from the full original name, not from the relative path.
					int typeVid = trouveType(name, null);

					if (typeVid == (int)mediaType.PDF)
                    {
						// Only the PDF helper receives the absolute path under TVT.VideosDir. The
						// PPT and video helpers get the relative path.
						dirDest = TVT.VideosDir + "\\" + dirDest;
						publishTVSLidePDF(dirDest, TVSlideDir, sourceI, ref tb);
					}
					else if ((typeVid == (int)mediaType.PPT))
					{
						publishTVSLidePPT(dirDest, id, TVSlideDir, sourceI, ref tb);
					}
					else
					{
						// Every type that is not PDF or PPT, including .xml parameter files, is
						// published as a video entry.
						publishTVSlideLocal1Video(dirDest, duration, inPoint, outPoint, totalDuration, title, comment, flag, TVSlideDir, sourceI, ref tb, lsTVSlide.playlistMode);
					}
					break ;
				case 2:
					// Group entries are resolved to a folder under TVT.BraraLinDir\groups.
					dirOrig = @"c:\braralin\groups\" ;
					if ( ! stringStartWith( name , dirOrig))
						break ;
					dirDest = name.Substring( dirOrig.Length );
					dirDest = TVT.BraraLinDir + "\\groups\\" + dirDest;
					// The group helper gets listeGroups and mustUpdate by reference and is given
					// the "TVTAG¤" tag string.
					publishTVSlideLocal1Group( dirDest , TVSlideDir , lsTVSlide , ref listeGroups , ref mustUpdate , @"TVTAG¤" , sourceI , ref tb);
					break ;
				case 3:
					// Case 3 parses "function¤value". The function name selects a handler, and
					// doesP records that one has already run, so the later checks that test it are
					// skipped.
					int pos;
					int pos2;
					string nameFunction;
					string valFunction;
					bool doesP = false;

					pos = name.IndexOf("¤");
                    if (pos != -1)
                    {
						nameFunction = name.Substring(0, pos);
						valFunction = name.Substring(pos + 1);
                    }
                    else
                    {
						nameFunction = name;
						valFunction = "";

					}
					// Only the function name is trimmed; the value keeps its surrounding spaces.
					nameFunction = nameFunction.Trim();

                    if (stringContains(nameFunction, "QuaviZoPage"))
                    {
						doesP = true;
						// A template page needs a value that starts with the Templates folder,
						// compared without regard to case. Otherwise the entry is marked handled
						// and adds nothing.
						if (valFunction != null && valFunction != "")
                        {

							dirOrig = @"c:\braralin\Templates\";
							if (valFunction.StartsWith(dirOrig, StringComparison.OrdinalIgnoreCase))
                            {
								// The full original name, function prefix included, is passed on
								// rather than the extracted value.
								publishTVSlideLocal1TemplateHead(name,id , TVSlideDir, lsTVSlide, sourceI, ref tb, ref mustUpdate);
							}
                        }
					}
					if (!doesP && stringContains(nameFunction, "TVTDatabase"))
					{
						// A master database entry is emitted under the "TVTMasterDatabase" name
						// and closed at once by an end marker.
						if (name.Contains("masterDb.xml"))
						{
							doesP = true;
							ItemA iV;
							iV = new ItemA();
							iV.name = name.Replace("TVTDatabase", "TVTMasterDatabase");
							iV.cycle = sourceI.cycle;
							iV.Id = sourceI.Id;
							iV.cond = sourceI.cond;
							iV.par1 = sourceI.par1;
							iV.par2 = sourceI.par2;
							tb.items.Add(iV);
							string source0 = TVT.BraraLinDir + "\\misc\\databases\\" + valFunction;
							iV = new ItemA();
							// The end marker copies only cycle from the source entry; Id, cond and
							// the parameters stay at their defaults.
							iV.name = "TVTMasterDatabaseEnd";
							iV.cycle = sourceI.cycle;
							tb.items.Add(iV);

						}
                        else
                        {
							// Any other database entry is emitted as-is. The value may then name
							// the design that displays it.
							doesP = true;
							ItemA iV;
							iV = new ItemA();
							iV.name = name;
							iV.cycle = sourceI.cycle;
							iV.Id = sourceI.Id;
							iV.cond = sourceI.cond;
							iV.par1 = sourceI.par1;
							iV.par2 = sourceI.par2;
							tb.items.Add(iV);

							// The value is either "x¤id¤designPath", where the first field is
							// skipped, or a bare database file name. Any exception while
							// publishing the design is caught and logged so the database item
							// stays in the block.
							if (valFunction != "")
							{
								try
								{
									pos = valFunction.IndexOf("¤");
									if (pos != -1)
									{
										valFunction = valFunction.Substring(pos + 1);
										pos = valFunction.IndexOf("¤");
										if (pos != -1)
										{
											// Example: "db¤42¤c:\braralin\designs\d.xml" yields
											// id1 = 42 and design "designs\d.xml".
											nameFunction = valFunction.Substring(0, pos);
											valFunction = valFunction.Substring(pos + 1);

											int id1 = 0;

											try
											{
												// A non-numeric id is swallowed and leaves id1 at 0.
												id1 = int.Parse(nameFunction);
											}
											catch
											{
											}

											dirOrig = @"c:\braralin\designs\";
											if (stringStartWith(valFunction, dirOrig))
											{
												sourceRef = valFunction.Substring(dirOrig.Length);
												dirDest = TVT.BraraLinDir;

												publishTVSlideLocal1Design(dirDest, @"designs\" + sourceRef, id1, TVSlideDir, lsTVSlide, sourceI, ref tb, false);
											}
										}
									}
                                    else
                                    {
										// With no separator, a design named after the database is
										// looked for, e.g. "stock.xml" leads to
										// "designs\stock.emi" under TVT.BraraLinDir. It is
										// published only if that file exists.
										string tempSlide=@"designs\" + valFunction.Replace(".xml", ".emi");
										string tempfileSlide = TVT.BraraLinDir + "\\" + tempSlide;
										AjouteDebugPart("publish TVTDatabase no associated Design, looking if " + tempfileSlide + " existstemp="+ tempSlide);

										if (File.Exists(tempfileSlide))
                                        {
											AjouteDebugPart("publish TVTDatabase no associated, but it exists!");
											// The design id is looked up from its relative name.
											int id1 = chercheMediaItemIDFromNameFull(tempSlide,0);
											AjouteDebugPart("publish TVTDatabase id1=" + id1.ToString());
											dirDest = TVT.BraraLinDir;

											publishTVSlideLocal1Design(dirDest, tempSlide, id1, TVSlideDir, lsTVSlide, sourceI, ref tb, false);
										}
									}
								}
								catch (Exception ex1)
								{
									if (ex1.Message != null) AjouteDebugPart("publishTVSlideLocal1Sub for " + lsTVSlide.name + " Database error:" + ex1.Message);
								}
							}
						}
					}

					if ((!doesP && stringContains(nameFunction, @"overlay\TVSlideOVTexte")) || stringContains(nameFunction, @"overlay\TVSlideOVImage") || stringContains(nameFunction, @"overlay\TVSlideOVClock"))
					{
						doesP = true;
						// Overlay values carry up to four "¤"-terminated fields, read in order
						// into these four strings. A field is kept only if its closing "¤" is
						// present. An empty field, such as "¤¤", leaves its string empty.
						string overlayText = "";
						string overlayImageSize = "";
						string overlayImageInterpolation = "";
						string overlayClockDir = "";

						if (valFunction != "")
						{
							pos = valFunction.IndexOf("¤");
							if (pos != -1)
							{
								if (pos != 0)
								{
									overlayText = valFunction.Substring(0, pos);
								}
								valFunction = valFunction.Substring(pos + 1);
								pos = valFunction.IndexOf("¤");
								if (pos != -1)
								{
									if (pos != 0)
									{
										overlayImageSize = valFunction.Substring(0, pos);
									}
									valFunction = valFunction.Substring(pos + 1);
									pos = valFunction.IndexOf("¤");
									if (pos != -1)
									{
										if (pos != 0)
										{
											overlayImageInterpolation = valFunction.Substring(0, pos);
										}
										valFunction = valFunction.Substring(pos + 1);
										pos = valFunction.IndexOf("¤");
										if (pos != -1)
										{
											if (pos != 0)
											{
												overlayClockDir = valFunction.Substring(0, pos);
											}
										}
									}
								}
							}
						}
						if (stringContains(nameFunction, @"overlay\TVSlideOVTexte"))
						{
							// Texts longer than 40 characters switch ovt from 1 to 2. An empty
							// text sets the mode to 0 instead of 2.
							int ovt = 1;
							int overlayTextMode = 2;

							if (overlayText == "")
								overlayTextMode = 0;
							else if (overlayText.Length > 40)
									ovt = 2;
							// For text overlays the fourth field is the font, and the colour is
							// always white.
							string overlayTextFont = overlayClockDir;
							string overlayTextColor = "255,255,255";

							// Example: text "Hello" with font "Arial" gives
							// "TVTOvTexte¤2¤1¤Arial¤255,255,255¤Hello".
							string commandeVal = "TVTOvTexte¤" + overlayTextMode + "¤" + ovt + "¤" + overlayTextFont + "¤" + overlayTextColor + "¤" + overlayText;
							ItemA item;
							item = new ItemA();
							item.name = commandeVal;
							item.cycle = sourceI.cycle;
							item.Id = sourceI.Id;
							item.cond = sourceI.cond;
							item.par1 = sourceI.par1;
							item.par2 = sourceI.par2;
							tb.items.Add(item);
						}
						if (stringContains(nameFunction, @"overlay\TVSlideOVImage"))
						{
							// Image overlays read the second field as the duration (default 0) and
							// the third as the type (default 2). A field that is not an integer
							// keeps its default.
							int overlayImageDuration = 0;
							int overlayImageType = 2;

							if (overlayImageSize != "")
							{
								try
								{
									overlayImageDuration = int.Parse(overlayImageSize);
								}
								catch
								{
								}
							}
							if (overlayImageInterpolation != "")
							{
								try
								{
									overlayImageType = int.Parse(overlayImageInterpolation);
								}
								catch
								{
								}
							}

							dirOrig = @"c:\braralin\videos\";
							// The image path is lower-cased before the prefix test, so the test
							// ignores case. The relative file name sent to the copy is lower-case
							// too.
							overlayText = overlayText.ToLower();
							if (overlayText.StartsWith(dirOrig))
							{
								overlayText = overlayText.Substring(dirOrig.Length);
								dirDest = TVT.VideosDir + "\\" + overlayText;

								fileName = IOPath.GetFileName(dirDest);
								sourceRef = null;
								// The image is copied into the slide folder. The command below
								// refers to it by its bare file name.
								copyFileAndroid(dirDest, ref fileName, ref sourceRef, TVSlideDir, 0);
							}
							// For image overlays the fourth field is the colour-keying value.
							string colorKeying = overlayClockDir;
							// dirDest is only set when the image is under the videos folder.
							// Otherwise the file name comes from whatever dirDest already holds.
							string commandeVal = "TVTOvImage¤" + overlayImageType + "¤" + overlayImageDuration + "¤" + colorKeying + "¤" + IOPath.GetFileName(dirDest);
							ItemA item;
							item = new ItemA();
							item.name = commandeVal;
							item.cycle = sourceI.cycle;
							item.Id = sourceI.Id;
							item.cond = sourceI.cond;
							item.par1 = sourceI.par1;
							item.par2 = sourceI.par2;
							tb.items.Add(item);
						}
						if (stringContains(nameFunction, @"overlay\TVSlideOVClock"))
						{
							// Clock overlays read their fields differently: first field duration
							// (default 0), second type (default 2), third colour keying.
							int overlayImageDuration = 0;
							int overlayImageType = 2;

							if (overlayText != "")
							{
								try
								{
									overlayImageDuration = int.Parse(overlayText);
								}
								catch
								{
								}
							}
							if (overlayImageSize != "")
							{
								try
								{
									overlayImageType = int.Parse(overlayImageSize);
								}
								catch
								{
								}
							}

							string colorKeying = overlayImageInterpolation;

							// Example: fields "10¤1¤0,0,0¤" give "TVTOvClock¤1¤10¤0,0,0".
							string commandeVal = "TVTOvClock¤" + overlayImageType + "¤" + overlayImageDuration + "¤" + colorKeying;
							ItemA item;
							item = new ItemA();
							item.name = commandeVal;
							item.cycle = sourceI.cycle;
							item.Id = sourceI.Id;
							item.cond = sourceI.cond;
							item.par1 = sourceI.par1;
							item.par2 = sourceI.par2;
							tb.items.Add(item);
						}
					}
					// URL entries need a non-empty value, otherwise they are marked handled and
					// add nothing.
					if (!doesP && stringStartWith(nameFunction, "URL"))
					{
						doesP = true;
						if (valFunction != "")
						{
							// Example: duration 250 gives 10000. A zero duration falls back to
							// 30000.
							int duration1 = duration * 40;
							if (duration1 == 0) duration1 = 30000;

							string commandeVal = "TVTURL¤" + valFunction + "¤"+ duration1.ToString();
							ItemA item;
							item = new ItemA();
							item.name = commandeVal;
							item.cycle = sourceI.cycle;
							item.Id = sourceI.Id;
							item.cond = sourceI.cond;
							item.par1 = sourceI.par1;
							item.par2 = sourceI.par2;
							tb.items.Add(item);
						}
					}

					if (!doesP && stringContains(nameFunction, @"Multizone End"))
                    {
						doesP = true;
						// The multizone end marker closes a layout opened by a start entry and
						// carries no values.
						string commandeVal = "TVTMZEnd" ;
						ItemA item;
						item = new ItemA();
						item.name = commandeVal;
						item.cycle = sourceI.cycle;
						item.Id = sourceI.Id;
						item.cond = sourceI.cond;
						item.par1 = sourceI.par1;
						item.par2 = sourceI.par2;
						tb.items.Add(item);


					}
					// Multizone values look like "layoutFile¤zone1¤zone2¤...", with each field,
					// including the last, closed by "¤". The layout file sits under
					// TVT.BraraLinDir\multiZones.
					if (!doesP && stringContains(nameFunction, @"Multizone Start") )
                    {
						doesP = true;
						if (valFunction != "")
						{
							nameFunction = valFunction;
							pos2 = nameFunction.IndexOf("¤");
							if (pos2 != -1)
							{
								string mzField = "";
								List<string> MZList = new List<string>();

								// The layout file name needs at least two characters before the
								// first "¤". Otherwise nothing is emitted.
								if (pos2 - 1 > 0)
									mzField = nameFunction.Substring(0, pos2);

								if (mzField != "")
								{
									multiZoneCommand mz = new multiZoneCommand();
									mz = mz.load(TVT.BraraLinDir + "\\multiZones\\" + mzField);
									if (mz != null)
									{
										int nbZones = mz.myConfig.zoneNumber;
										// Only layouts with more than one zone produce items. The
										// start marker carries the zone count and the layout's
										// scrx and scry values.
										if (nbZones > 1)
										{
											valFunction = "TVTMZStart¤" + nbZones.ToString() + "¤" + mz.myConfig.scrx.ToString() + "¤" + mz.myConfig.scry.ToString();
											ItemA item1;
											item1 = new ItemA();
											item1.name = valFunction;
											item1.cycle = sourceI.cycle;
											item1.Id = sourceI.Id;
											item1.cond = sourceI.cond;
											item1.par1 = sourceI.par1;
											item1.par2 = sourceI.par2;
											tb.items.Add(item1);
											// Zone 0 gets its geometry item here, with no content
											// processed for it.
											valFunction = "TVTZone¤0¤" + mz.Items[0].dx.ToString() + "¤" + mz.Items[0].dy.ToString() + "¤" + mz.Items[0].tx.ToString() + "¤" + mz.Items[0].ty.ToString();
											item1 = new ItemA();
											item1.name = valFunction;
											item1.cycle = sourceI.cycle;
											item1.Id = sourceI.Id;
											item1.cond = sourceI.cond;
											item1.par1 = sourceI.par1;
											item1.par2 = sourceI.par2;
											tb.items.Add(item1);
											nameFunction = nameFunction.Substring(pos2 + 1);
											int zonecount = 1;

											// Zones are numbered by field position, from 1 up to
											// nbZones. Each field that holds a name adds a TVTZone
											// item with that zone's dx, dy, tx and ty. Its content
											// is then expanded by traiteCommandValue as a media
											// entry, so the content follows its zone item. An
											// empty field adds nothing but still uses up its zone
											// number.
											while ((nameFunction.IndexOf("¤") != -1) && (zonecount <= nbZones))
											{
												pos2 = nameFunction.IndexOf("¤");

												if (pos2 > 0)
												{
													mzField = nameFunction.Substring(0, pos2);

													if (mzField != "")
													{
														// Example: "l.xml¤a¤b¤" with two zones emits
														// TVTMZStart, TVTZone¤0, TVTZone¤1 followed by a's
														// items, TVTZone¤2 followed by b's items, then
														// TVTMZF.
														valFunction = "TVTZone¤" + zonecount.ToString() + "¤" + mz.Items[zonecount].dx.ToString() + "¤" + mz.Items[zonecount].dy.ToString() + "¤" + mz.Items[zonecount].tx.ToString() + "¤" + mz.Items[zonecount].ty.ToString();
														item1 = new ItemA();
														item1.name = valFunction;
														item1.cycle = sourceI.cycle;
														item1.Id = sourceI.Id;
														item1.cond = sourceI.cond;
														item1.par1 = sourceI.par1;
														item1.par2 = sourceI.par2;
														tb.items.Add(item1);
														traiteCommandValue((int)inputType.MEDIATHEQUE, mzField,  TVSlideDir, lsTVSlide, ref listeGroups, sourceI, ref tb, ref mustUpdate);
													}
												}
												nameFunction = nameFunction.Substring(pos2 + 1);
												zonecount++;
											}
											// TVTMZF closes the zone list.
											valFunction = "TVTMZF";
											item1 = new ItemA();
											item1.name = valFunction;
											item1.cycle = sourceI.cycle;
											item1.Id = sourceI.Id;
											item1.cond = sourceI.cond;
											item1.par1 = sourceI.par1;
											item1.par2 = sourceI.par2;
											tb.items.Add(item1);
										}
									}
								}
							}
						}
					}
					// Background multizones use the same value layout. Here the first field after
					// the layout file is content for zone 0, expanded right after the TVTZone¤0
					// item.
					if (!doesP && stringContains(nameFunction, @"MZ Background Start"))
                    {
						doesP = true;
						if (valFunction != "")
						{
							nameFunction = valFunction;
							pos2 = nameFunction.IndexOf("¤");
							if (pos2 != -1)
							{
								string mzField = "";
								List<string> MZList = new List<string>();

								if (pos2 - 1 > 0)
									mzField = nameFunction.Substring(0, pos2);

								if (mzField != "")
								{
									multiZoneCommand mz = new multiZoneCommand();
									mz = mz.load(TVT.BraraLinDir + "\\multiZones\\" + mzField);
									if (mz != null)
									{
										int nbZones = mz.myConfig.zoneNumber;
										if (nbZones > 1)
										{
											valFunction = "TVTMZBStart¤" + nbZones.ToString() + "¤" + mz.myConfig.scrx.ToString() + "¤" + mz.myConfig.scry.ToString();
											ItemA item1;
											item1 = new ItemA();
											item1.name = valFunction;
											item1.cycle = sourceI.cycle;
											item1.Id = sourceI.Id;
											item1.cond = sourceI.cond;
											item1.par1 = sourceI.par1;
											item1.par2 = sourceI.par2;
											tb.items.Add(item1);
											valFunction = "TVTZone¤0¤" + mz.Items[0].dx.ToString() + "¤" + mz.Items[0].dy.ToString() + "¤" + mz.Items[0].tx.ToString() + "¤" + mz.Items[0].ty.ToString();
											item1 = new ItemA();
											item1.name = valFunction;
											item1.cycle = sourceI.cycle;
											item1.Id = sourceI.Id;
											item1.cond = sourceI.cond;
											item1.par1 = sourceI.par1;
											item1.par2 = sourceI.par2;
											tb.items.Add(item1);
											nameFunction = nameFunction.Substring(pos2 + 1);
											int zonecount = 0;
											// Runs at most once. It consumes the zone-0 field and
											// moves zonecount to 1 before the next zone item is
											// emitted.
											if ((nameFunction.IndexOf("¤") != -1) && (zonecount <= nbZones))
											{
												pos2 = nameFunction.IndexOf("¤");

												if (pos2 > 0)
												{
													mzField = nameFunction.Substring(0, pos2);

													if (mzField != "")
													{
														traiteCommandValue((int)inputType.MEDIATHEQUE, mzField, TVSlideDir, lsTVSlide, ref listeGroups, sourceI, ref tb, ref mustUpdate);
													}
												}
												nameFunction = nameFunction.Substring(pos2 + 1);
												zonecount++;
											}
											// With a zone-0 field this emits zone 1's geometry.
											// Without one, zonecount is still 0, so the Items[0]
											// geometry is used.
											valFunction = "TVTZone¤" + zonecount.ToString() + "¤" + mz.Items[zonecount].dx.ToString() + "¤" + mz.Items[zonecount].dy.ToString() + "¤" + mz.Items[zonecount].tx.ToString() + "¤" + mz.Items[zonecount].ty.ToString();
											item1 = new ItemA();
											item1.name = valFunction;
											item1.cycle = sourceI.cycle;
											item1.Id = sourceI.Id;
											item1.cond = sourceI.cond;
											item1.par1 = sourceI.par1;
											item1.par2 = sourceI.par2;
											tb.items.Add(item1);
											// The loop then carries on from the following zone
											// number, the same way as for a plain multizone start.
											zonecount++;
											while ((nameFunction.IndexOf("¤") != -1) && (zonecount <= nbZones))
											{
												pos2 = nameFunction.IndexOf("¤");

												if (pos2 > 0)
												{
													mzField = nameFunction.Substring(0, pos2);

													if (mzField != "")
													{
														valFunction = "TVTZone¤" + zonecount.ToString() + "¤" + mz.Items[zonecount].dx.ToString() + "¤" + mz.Items[zonecount].dy.ToString() + "¤" + mz.Items[zonecount].tx.ToString() + "¤" + mz.Items[zonecount].ty.ToString();
														item1 = new ItemA();
														item1.name = valFunction;
														item1.cycle = sourceI.cycle;
														item1.Id = sourceI.Id;
														item1.cond = sourceI.cond;
														item1.par1 = sourceI.par1;
														item1.par2 = sourceI.par2;
														tb.items.Add(item1);

														traiteCommandValue((int)inputType.MEDIATHEQUE, mzField, TVSlideDir, lsTVSlide, ref listeGroups, sourceI, ref tb, ref mustUpdate);
													}
												}
												nameFunction = nameFunction.Substring(pos2 + 1);
												zonecount++;
											}
											valFunction = "TVTMZF";
											item1 = new ItemA();
											item1.name = valFunction;
											item1.cycle = sourceI.cycle;
											item1.Id = sourceI.Id;
											item1.cond = sourceI.cond;
											item1.par1 = sourceI.par1;
											item1.par2 = sourceI.par2;
											tb.items.Add(item1);
										}
									}
								}
							}
						}
					}


					// HTML5 rolling and ticker entries use only the first "¤"-terminated field of
					// the value, which must be non-empty. A value without a "¤" adds nothing.
					if (!doesP && stringContains(nameFunction, @"HTML5\HTML5Rolling"))
                    {
						doesP = true;
						string overlayText = "";

						if (valFunction != "")
						{
							pos = valFunction.IndexOf("¤");
							if (pos != -1)
							{
								if (pos != 0)
								{
									overlayText = valFunction.Substring(0, pos);
								}
							}
						}
						if (overlayText != "")
							traiteHTML5Rolling(overlayText, TVSlideDir, lsTVSlide, ref listeGroups, sourceI, ref tb, ref mustUpdate, 0);
					}

					if (!doesP && stringContains(nameFunction, @"HTML5\HTML5Ticker"))
                    {
						doesP = true;
						string overlayText = "";

						if (valFunction != "")
						{
							pos = valFunction.IndexOf("¤");
							if (pos != -1)
							{
								if (pos != 0)
								{
									overlayText = valFunction.Substring(0, pos);
								}
							}
						}
						if (overlayText != "")
							traiteHTML5Rolling(overlayText, TVSlideDir, lsTVSlide, ref listeGroups, sourceI, ref tb, ref mustUpdate, 1);
					}

					// Any function name left unhandled is treated as a command file under
					// TVT.BraraLinDir\commands. If that file is missing or cannot be loaded,
					// nothing is emitted.
					if (!doesP)
					{
						string TVPath = TVT.BraraLinDir + @"\commands\" + nameFunction + ".xml";
						if (File.Exists(TVPath))
						{
							TVTCommand cTVT = new TVTCommand();
							cTVT = cTVT.load(TVPath);

							if (cTVT != null)
							{
								string pureName = nameFunction + ".xml";
								// The index is found in nameFunction but applied to pureName. Both
								// share the same prefix, so e.g. "clock\digital" gives
								// "digital.xml".
								int pos1 = nameFunction.LastIndexOf('\\');

								if (pos1 != -1)
									pureName = pureName.Substring(pos1 + 1);

								string commande = pureName;

								fileName = pureName;
								sourceRef = null;
								// The command file is copied into the slide folder under its bare
								// name before the item refers to it.
								copyFileAndroid(TVPath, ref fileName, ref sourceRef, TVSlideDir, 0);// copie command

								// Integer division: duration 250 gives 10 and then 10000, while
								// any duration below 25 gives 0.
								int commandDuration = duration / 25;
								commandDuration= commandDuration * 1000;

								// The duration is appended when DURATION is "TRUE", or when it is
								// "true" and the computed duration is non-zero.
								if (cTVT.VALUES != null && (cTVT.VALUES.DURATION == "TRUE" || cTVT.VALUES.DURATION == "true" && commandDuration != 0))
									commande = "TVTCom¤" + pureName + "¤" + commandDuration.ToString();
								else
									commande = "TVTCom¤" + pureName;

								ItemA item;
								item = new ItemA();
								item.name = commande;
								item.cycle = sourceI.cycle;
								item.Id = sourceI.Id;
								item.cond = sourceI.cond;
								item.par1 = sourceI.par1;
								item.par2 = sourceI.par2;
								tb.items.Add(item);

								string overlayClockDir="";
								string overlayClockFormat="";
								string overlayClockRollingType="";
								string overlayClockRollingFont="";

								// Up to four command parameters are read. Unlike the overlay
								// parsing, the last field needs no closing "¤": whatever remains
								// is taken as that field. For example "a¤b" gives "a" and "b".
								if (valFunction != "")
								{
									pos = valFunction.IndexOf("¤");
									if (pos != -1)
									{
										if (pos != 0)
										{
											overlayClockDir = valFunction.Substring(0, pos);
										}
										valFunction = valFunction.Substring(pos + 1);
										pos = valFunction.IndexOf("¤");
										if (pos != -1)
										{
											if (pos != 0)
											{
												overlayClockFormat = valFunction.Substring(0, pos);
											}
											valFunction = valFunction.Substring(pos + 1);
											pos = valFunction.IndexOf("¤");
											if (pos != -1)
											{
												if (pos != 0)
												{
													overlayClockRollingType = valFunction.Substring(0, pos);
												}
												valFunction = valFunction.Substring(pos + 1);
												pos = valFunction.IndexOf("¤");
												if (pos != -1)
												{
													if (pos != 0)
													{
														overlayClockRollingFont = valFunction.Substring(0, pos);
													}
												} else
													overlayClockRollingFont = valFunction;
											} else
												overlayClockRollingType = valFunction;
										} else
											overlayClockFormat = valFunction;
									} else
										overlayClockDir = valFunction;
								}


								// A parameter is emitted only if the command declares a matching
								// VALUE slot and the entry supplies a value. Each TVTComPn item is
								// followed by the items that traiteCommandValue produces for it,
								// using the slot's TYPE.
								if (cTVT.VALUES != null && cTVT.VALUES.VALUE0 != null && overlayClockDir != "")
								{
									// A master database value is renamed the same way as a master
									// database entry above.
									if (overlayClockDir.Contains("masterDb.xml"))
									{
										overlayClockDir = overlayClockDir.Replace("TVTDatabase", "TVTMasterDatabase");
									}
									commande = "TVTComP1¤" + overlayClockDir;
									item = new ItemA();
									item.name = commande;
									item.cycle = sourceI.cycle;
									item.Id = sourceI.Id;
									item.cond = sourceI.cond;
									item.par1 = sourceI.par1;
									item.par2 = sourceI.par2;
									tb.items.Add(item);
									traiteCommandValue(cTVT.VALUES.VALUE0.TYPE, overlayClockDir, TVSlideDir, lsTVSlide, ref listeGroups, sourceI, ref tb, ref mustUpdate);
								}
								if (cTVT.VALUES != null && cTVT.VALUES.VALUE1 != null && overlayClockFormat != "")
								{
									if (overlayClockFormat.Contains("masterDb.xml"))
									{
										overlayClockFormat = overlayClockFormat.Replace("TVTDatabase", "TVTMasterDatabase");
									}
									commande = "TVTComP2¤" + overlayClockFormat;
									item = new ItemA();
									item.name = commande;
									item.cycle = sourceI.cycle;
									item.Id = sourceI.Id;
									item.cond = sourceI.cond;
									item.par1 = sourceI.par1;
									item.par2 = sourceI.par2;
									tb.items.Add(item);
									traiteCommandValue(cTVT.VALUES.VALUE1.TYPE, overlayClockFormat, TVSlideDir, lsTVSlide, ref listeGroups, sourceI, ref tb, ref mustUpdate);
								}
								if (cTVT.VALUES != null && cTVT.VALUES.VALUE2 != null && overlayClockRollingType != "")
								{
									if (overlayClockRollingType.Contains("masterDb.xml"))
									{
										overlayClockRollingType = overlayClockRollingType.Replace("TVTDatabase", "TVTMasterDatabase");
									}
									commande = "TVTComP3¤" + overlayClockRollingType;
									item = new ItemA();
									item.name = commande;
									item.cycle = sourceI.cycle;
									item.Id = sourceI.Id;
									item.cond = sourceI.cond;
									item.par1 = sourceI.par1;
									item.par2 = sourceI.par2;
									tb.items.Add(item);
									traiteCommandValue(cTVT.VALUES.VALUE2.TYPE, overlayClockRollingType, TVSlideDir, lsTVSlide, ref listeGroups, sourceI, ref tb, ref mustUpdate);
								}
								if (cTVT.VALUES != null && cTVT.VALUES.VALUE3 != null && overlayClockRollingFont != "")
								{
									if (overlayClockRollingFont.Contains("masterDb.xml"))
									{
										overlayClockRollingFont = overlayClockRollingFont.Replace("TVTDatabase", "TVTMasterDatabase");
									}
									commande = "TVTComP4¤" + overlayClockRollingFont;
									item = new ItemA();
									item.name = commande;
									item.cycle = sourceI.cycle;
									item.Id = sourceI.Id;
									item.cond = sourceI.cond;
									item.par1 = sourceI.par1;
									item.par2 = sourceI.par2;
									tb.items.Add(item);
									traiteCommandValue(cTVT.VALUES.VALUE3.TYPE, overlayClockRollingFont, TVSlideDir, lsTVSlide, ref listeGroups, sourceI, ref tb, ref mustUpdate);
								}
								// TVTComEnd closes the command, after any parameter items.
								commande = "TVTComEnd";
								item = new ItemA();
								item.name = commande;
								item.cycle = sourceI.cycle;
								item.Id = sourceI.Id;
								item.cond = sourceI.cond;
								item.par1 = sourceI.par1;
								item.par2 = sourceI.par2;
								tb.items.Add(item);
							}
						}
					}
					break ;
			}
		}


		/// <summary>
		/// With doitGenererImages set, the design is rendered to pictures and those are added as
		/// image items. Otherwise the design itself is published with the final flag set to true.
		/// </summary>
		public void publishTVSlideLocal1TemplateHead(string name, int id, CTVSlideDir TVSlideDir, TVTSInfoFile lsTVSlide, Item sourceI, ref TimeBlock tb, ref bool mustUpdate)
        {
			if (doitGenererImages)
			{
				List<String> homeFileList= new List<String>();

				// homeFileList is filled by the rendering call and then turned into items in tb.
				generePicturesFromDesign( null ,name ,id , TVSlideDir,ref homeFileList);
				ajouteListeImage(homeFileList, TVSlideDir, sourceI, ref tb);
			}
            else
            {
				publishTVSlideLocal1Design(TVT.BraraLinDir, name, id, TVSlideDir, lsTVSlide, sourceI, ref tb, true);
            }
        }
		/// <summary>
		/// Builds a single rolling or ticker item for an HTML5 design. mode 1 gives a ticker and
		/// any other value gives rolling. listeGroups and mustUpdate are not used here.
		/// </summary>
		public void traiteHTML5Rolling(string name,  CTVSlideDir TVSlideDir, TVTSInfoFile lsTVSlide, ref List<string> listeGroups, Item sourceI, ref TimeBlock tb, ref bool mustUpdate, int mode)
        {

			// name must start with "c:\braralin\"; the first 11 characters are cut off without
			// checking, so a shorter name throws.
			string valD = @"c:\braralin\";
			int pos1 = valD.Length;
			valD = name.Substring(pos1);
            int pos;
			// The relative path must have an extension, otherwise nothing happens.
			pos = valD.LastIndexOf('.');

            if (pos != -1)
            {
				// Lists the files the design needs on a first rolling pass. An empty or null list
				// is only logged.
				List<TVTSInfoFile> lTVTSI = getListeFichiersUtilisesParUnDesignLocal(valD, (int)webRollType.WEB_ROLLPASS1, 1, false);
				if (lTVTSI != null && lTVTSI.Count > 0)
				{
					// The file list is written to "<name>_design.xml" directly in the slide
					// directory, e.g. "html5\news.xml" gives "news_design.xml".
					string sourceV = IOPath.GetFileName(valD.Substring(0, pos) + "_design.xml");
					sourceV = TVSlideDir.getDir(1) + "\\" + sourceV;

					CreeListDesFichiersUtilises(lTVTSI, sourceV, TVSlideDir);
					
					// The checksum is taken after the list file has been written.
					string CRC = getFileCRC(sourceV);
					string sname0 = IOPath.GetDirectoryName(valD);
					string sname1 = IOPath.GetFileName(name);
					string ext = "";
					int pos2 = 0;
					pos2 = sname1.LastIndexOf('.');
					if (pos2 != -1)
					{
						ext = sname1.Substring(pos2 + 1);
						sname1 = sname1.Substring(0, pos2);
					}

					// The rolling XML is expected under a temp folder next to the design in the
					// slide directory. Its checksum, not its path, is kept in source1.
					string source1 = TVSlideDir.getDir(1) + "\\" + IOPath.GetDirectoryName(valD) + "\\temp\\" + sname1 + "_android_rolling.xml";

					source1 = getFileCRC(source1);

					ItemA item;
					item = new ItemA();
                    if (mode == 1)
                        item.name = "TVTHTML5Ticker¤" + sname0 + "\\temp\\" + sname1 + "_android_rolling.xml" + "¤" + source1 + "¤" + CRC;
                    else
						item.name = "TVTHTML5Rolling¤" + sname0 + "\\temp\\" + sname1 + "_android_rolling.xml" + "¤" + source1 + "¤" + CRC;
					item.cycle = sourceI.cycle;
					item.Id = sourceI.Id;
					item.cond = sourceI.cond;
					item.par1 = sourceI.par1;
					item.par2 = sourceI.par2;
					tb.items.Add(item);
				}
                else
                {
					AjouteDebugPart("lTVTSI.Count=0!");
				}
			}
		}	
	}
}
