/*
 * Imports spreadsheet rows to create salons or migrate devices, creates ticket-system accounts,
 * opens tickets with attachments, and runs the special type 16 database commands that publish a
 * master schedule or send a command to devices. Every method returns a status string, usually
 * "OK…" or "Error: …", and each catches its own exceptions and logs them through AjouteDebug
 * instead of throwing. getRedmineDatas supplies the ticket client to both the account and ticket
 * methods, and getNomCloud supplies the host name placed at the top of each ticket. The type 16
 * handler chains several lookups: media access, the XML parameters, schedule levels, device list,
 * computers and cached states. Any failed step ends it with its own numbered error.
 */
using DevExpress.Spreadsheet;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using DorvoMex.Models;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
		/// <summary>
		/// gestion du fichier fentavan
		/// </summary>
		private async Task<string> gereFentavan(myViewBag v, TVTAwesomiumParams tvtParams)
        {
			// res collects one line per non-empty row message but is only written to the debug
			// log; the method returns an empty string except on the early returns for mode 2 and a
			// missing schedule level.
			string res = "";
			try
			{
				// 2=tout supprimer
				// 3=migration des diffuseurs
				int mode = tvtParams.var1;
				// autre que 2 : une seule ligne a traiter
				int start = tvtParams.var2;
				// var2 selects the spreadsheet row, with 0 meaning row 2; any start other than 2
				// processes that single row only, because of the break at the end of the loop.
				if (start == 0) start = 2;

				// getting file

				configuration myConfiguration = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
				// The application directory comes from the Configuration object held in
				// application state; if that entry is missing or is not a configuration, the
				// access throws and the catch logs it.
				string rootDir = myConfiguration.applicationDir;
				string excelName = rootDir + "\\fentavan.xlsx";
				
				Workbook workbook = new Workbook();
				//load a workbook from a file
				workbook.LoadDocument(excelName);
				// Worksheets is zero-based, so index 2 is the third sheet, and every cell below is
				// read from it.
				Worksheet worksheet = workbook.Worksheets[2];
				workbook.Worksheets.ActiveWorksheet = workbook.Worksheets[2];

				// One fentavanInfo instance is passed to every row helper for the whole run, and
				// its headScheduleLevelId is read after the loop in mode 0.
				fentavanInfo pi = new fentavanInfo();

				// do immediate action
				if (mode == 2)
				{
					// delete
					return fentavanDeleteSalon(v, pi);
				}


				// Device states are fetched once and only in mode 3, then handed to each per-row
				// migration call.
				List<everyWhereDatas> ewl = null;
				if (mode == 3)
				{
					ewl = getEtatDiffuseurs(v);
				}


				string celln = "";
				// Rows run from start up to 869 inclusive, and the row number is appended to a
				// column letter to address each cell, e.g. row 5 reads B5, C5 … AA5.
				for (int i = start; i < 870; i++)
				{

					fentavanExchange pe = new fentavanExchange();

					celln = "B" + i;
					DevExpress.Spreadsheet.Cell cell = worksheet.Cells[celln];
					pe.fournisseur = cell.Value.ToString();
					pe.fournisseur = pe.fournisseur.Trim();

					celln = "C" + i;
					cell = worksheet.Cells[celln];
					pe.marque = cell.Value.ToString();
					pe.marque = pe.marque.Trim();

					celln = "D" + i;
					cell = worksheet.Cells[celln];
					pe.playlistLevel = cell.Value.ToString();
					pe.playlistLevel = pe.playlistLevel.Trim();
					// handle root
					pe.playlistLevel = pe.playlistLevel.TrimEnd('\\');
					// Trailing backslashes are removed first, then everything up to and including
					// the first backslash, so Root\Zone\Shop\ becomes Zone\Shop; a value without a
					// backslash is kept whole.
					int rootl = pe.playlistLevel.IndexOf('\\');
					if (rootl != -1) {
						pe.playlistLevel = pe.playlistLevel.Substring(rootl+1);
					}

					celln = "E" + i;
					cell = worksheet.Cells[celln];
					pe.playlistName = cell.Value.ToString();
					pe.playlistName = pe.playlistName.Trim();

					celln = "F" + i;
					cell = worksheet.Cells[celln];
					pe.nomDiffuseur = cell.Value.ToString();
					pe.nomDiffuseur = pe.nomDiffuseur.Trim();

					celln = "H" + i;
					cell = worksheet.Cells[celln];
					pe.codeSalon = cell.Value.ToString();
					pe.codeSalon = pe.codeSalon.Trim();

					celln = "T" + i;
					cell = worksheet.Cells[celln];
					pe.email = cell.Value.ToString();
					pe.email = pe.email.Trim();

					celln = "U" + i;
					cell = worksheet.Cells[celln];
					pe.telephone = cell.Value.ToString();
					pe.telephone = pe.telephone.Trim();

					celln = "V" + i;
					cell = worksheet.Cells[celln];
					pe.url = cell.Value.ToString();
					pe.url = pe.url.Trim();

					celln = "W" + i;
					cell = worksheet.Cells[celln];
					pe.domaine = cell.Value.ToString();
					pe.domaine = pe.domaine.Trim();

					celln = "X" + i;
					cell = worksheet.Cells[celln];
					pe.coordinateur = cell.Value.ToString();
					pe.coordinateur = pe.coordinateur.Trim();

					celln = "Y" + i;
					cell = worksheet.Cells[celln];
					pe.animateur = cell.Value.ToString();
					pe.animateur = pe.animateur.Trim();

					celln = "AA" + i;
					cell = worksheet.Cells[celln];
					pe.sage = cell.Value.ToString();
					pe.sage = pe.sage.Trim();

					string message = "";
					// Mode 3 migrates the row's device using the prefetched states; any other mode
					// value creates the salon and passes the mode through to the helper.
					if (mode == 3)
						message = fentavanMigreDiffuseur(v, ewl, pi, pe);
					else
						message = fentavanCreeSalon(v, pi, pe, mode);

					if (message != "")
					{
						res += message + "\r\n";
					}

					if (start != 2)
					{
						// only 1 line to do
						break;
					}
				}

				// Only mode 0 publishes after the loop, loading the schedule level whose id pi
				// holds and publishing it once for the whole import rather than once per row.
				if (mode == 0)
				{
					List<ScheduleLevels> sll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, pi.headScheduleLevelId,0,"");
					if (sll == null || sll.Count == 0)
					{
						AjouteDebug("gereFentavan cannot find scheduleLevel " + pi.headScheduleLevelId);
						return "gereFentavan cannot find scheduleLevel " + pi.headScheduleLevelId;
					}

					ScheduleLevels mySl = sll[0];
					mySl.putArgument();
					publishSchedule(v, 0, pi.headScheduleLevelId, 0, mySl, 0, 1, "", "", "", "");
				}
			}
			catch (Exception p)
			{
				// Any failure, such as a missing file or sheet, is logged and appended to res,
				// which then reaches only the debug log below.
				AjouteDebug("gereFentavan Exception error:" + p.Message.ToString());
				res += "Error: exception " + p.Message;
			}

			AjouteDebug("gereFentavan res=" + res);
			return "";
        }

		
		// Creeredmineuser
		private async Task<string> creeRedmineUser(myViewBag v, TVTAwesomiumParams tvtParams)
		{
			try
			{
			AjouteDebug("creeRedmineUser " + tvtParams.command1+" "+ tvtParams.command2 + " "+ tvtParams.command3);
			// command1, command3 and command4 must all be non-empty before any remote call is
			// made.
			if (tvtParams.command1 == "" || tvtParams.command3 == "" || tvtParams.command4 == "")
			{
				AjouteDebug("creeRedmineUser nothing in command1!");
				return "Error: nothing!";

			}

			// getRedmineDatas provides both the user lookup and the client r used for creation, so
			// nothing can be attempted without it.
			redmineDatas rd = getRedmineDatas();
			if (rd == null)
			{
				AjouteDebug("verifieRedmineUser cannot get redmineDatas");
				return "Error: cannot get redmineDatas";
			}

			// An existing account is not recreated and receives no mail; the flow continues to the
			// storing step with the user that was found.
			Redmine.User myuser = rd.getUser(tvtParams.command1);
			if (myuser != null)
			{
				AjouteDebug("verifieRedmineUser user " + tvtParams.command1 + " already exists");
			}
            else
            {
				// il faut le creer et lui envoyer un mail
				if (tvtParams.command2 == null || tvtParams.command2 == "")
					tvtParams.command2 = "A renseigner";

				// 12 random bytes from the cryptographic generator encode to exactly 16 Base64
				// characters with no '=' padding, since 12 is a multiple of 3; this is the
				// temporary password that goes out by mail.
				byte[] pwBytes = new byte[12];
				using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
				{
					rng.GetBytes(pwBytes);
				}
				string tempPassword = Convert.ToBase64String(pwBytes);

				// command1 is passed as both the first and the last argument, and the mail below
				// is addressed to myNewuser.login.
				Redmine.NewUser myNewuser = new Redmine.NewUser(tvtParams.command1, tvtParams.command3, tvtParams.command2, tempPassword,tvtParams.command1);
				myuser = rd.r.createUser(myNewuser);
				// If creation fails, there is no group association and no mail, and myuser stays
				// null, so the method ends with the cannot-create error.
				if (myuser != null)
                {
					// maintenant on l associe au groupe
					string answer1 = rd.r.associateUser(24, myuser.id);
					// The association answer is only logged, so a failed association does not
					// prevent the mail.
					AjouteDebug("verifieRedmineUser associateUser=" + answer1);

					string body = "";
					string cloudName = "BraraLin";
					if (helper.QuaviZoName != "")
						cloudName = helper.QuaviZoName;

					// New message
					string subject = "Création d'un compte pour le système de ticket de BraraLin";
					
					body = "Bonjour,<br/><br/>Merci de trouver ci-dessous les informations de connexion:<br/>";
					body = body + "Compte: " + myNewuser.login + "<br/>";
					// The password is HTML-encoded because the body is HTML assembled with <br/>
					// tags.
					body += "Mot de passe temporaire:" + HttpUtility.HtmlEncode(tempPassword) + "<br/>";
					body += "<br/>";

					body += "adresse de connexion: https://support.example/login <br/>";
					body += "<br/>";

					body += "Pour des informations complémentaires, merci de consulter https://support.example/my/account";

					// If the send throws, the catch returns the generic exception error even
					// though the account has already been created.
					await mySendMail(v.myTVTHelper.BraraLinOptionsDir, myNewuser.login, subject, body, "","", false, 0);
				}
				else
                {
					AjouteDebug("creeRedmineUser cannot create user!");
				}
			}

			// Reached for both an existing and a newly created user; the login is saved on the
			// current user only when it differs, so repeating the call does not rewrite the
			// record.
			if (myuser != null)
			{
				AjouteDebug("creeRedmineUser " + tvtParams.command1 + " found for command1");

				// on le memorise sinon change pas
				if (v.tvtUser.redmineUser != tvtParams.command1)
				{                
					AjouteDebug("creeRedmineUser cree vraiment");
					// lastModified and redmineUser are changed between putArgument and
					// faitArgument, and then the user is written back through TVTUserUpdate.
					v.tvtUser.putArgument();
					v.tvtUser.lastModified = DateTime.Now;
					v.tvtUser.redmineUser = tvtParams.command1;
					v.tvtUser.faitArgument();
					v.myTVTHelper.TVT.tvtEVW.TVTUserUpdate(v.tvtUser);
				}

				return "OK: " +   v.tvtUser.redmineUser;
				
			}

			AjouteDebug("creeRedmineUser cannot create " + tvtParams.command1 );
			return "Error: cannot create " + tvtParams.command1;
			}
			catch (Exception p)
			{
				// Every exception collapses to the same generic error string, and the details
				// appear only in the debug log.
				AjouteDebug("creRedmineUser Exception error:" + p.Message.ToString());
				return "Error: exception";
			}
		}


		/// <summary>
		/// get the cloud name from serveur name
		/// </summary>
		private string getNomCloud(myViewBag v)
        {
			string s = v.myTVTHelper.TVT.tvt.tvto.bufSX[10];
			s = s.ToLower();
			s = s.Replace("http://", "");
			s = s.Replace("https://", "");
			int p = s.IndexOf('/');
			if (p != -1)
            {
				s = s.Substring(0, p);
			}
			return s;
		}


		/// <summary>
		/// cree un ticket avec ses fichiers joints
		/// tvtParams.command3 : fichiers sous la forme nom,nomfichier separes par ;
		/// </summary>
			private string redmineReport(myViewBag v, TVTAwesomiumParams tvtParams)
		{
			try
			{
				// command1 is the subject, command2 the Base64 description, command3 the
				// attachment list, command4 the Base64 console text and command9 an optional email
				// used as the author key.
				AjouteDebug("redmineReport Subject=" + tvtParams.command1 + " description:" + tvtParams.command2 + " files=" + tvtParams.command3 +" debug:"+ tvtParams.command4);
				// handle manager
				string managerEmail = "";
				// A non-empty command9 must pass EmailAddressAttribute validation, and then it
				// takes precedence over the current user's stored login for the author lookup.
				if (tvtParams.command9 != "" && tvtParams.command9 != null)
                {
					AjouteDebug("redmineReport P1");
					EmailAddressAttribute ea = new EmailAddressAttribute();
					if (!ea.IsValid(tvtParams.command9))
					{
						AjouteDebug("redmineReport P2");
						AjouteDebug("redmineReport invalid email: " + tvtParams.command9);
						return "Error: invalid email";
					}
					// il est valide on met 
					AjouteDebug("redmineReport P3");
					managerEmail = tvtParams.command9;
				}

				// Without command9, the current user must already hold a stored login; otherwise
				// the report is refused before any remote call.
				if (managerEmail == "")
				{
					if (v.tvtUser.redmineUser == "")
					{
						AjouteDebug("redmineReport no redmine user for " + v.tvtUser.email);
						return "Error: redmineReport no redmine user";
					}
				}
				AjouteDebug("redmineReport B1");

			
			redmineDatas myrd =  getRedmineDatas();
				AjouteDebug("redmineReport B2");
				if (myrd == null)
				{
					AjouteDebug("redmineReport cannot get redmineDatas");
					return "Error: cannot get redmine Datas";
				}

                Redmine.User curuser = null;
				if (managerEmail == "")
				{
					if (v.tvtUser.redmineUser != "")
					{
						managerEmail = v.tvtUser.redmineUser;
					}
                    else
                    {
						// cas logas
						if (v.logasEmail != "")
						{
                            TVTUser tvtUserManager = v.myTVTHelper.TVT.tvtEVW.getTVTUserSQL(v.logasEmail, 0, 0);
							if (tvtUserManager != null)
							{
								tvtUserManager.putArgument();
								AjouteDebug("redmineReport case logasEmail  user.redmineUser=" + tvtUserManager.redmineUser);
								if (tvtUserManager.redmineUser != "") {
									managerEmail = tvtUserManager.redmineUser;
								}
							}
						}
					}
				}

				if (managerEmail == "")
				{
					AjouteDebug("redmineReport cannot get redmine user1");
					return "Error: cannot get redmine user1";
				}

				AjouteDebug("redmineReport P5");
				
				// getUser resolves the key to a user whose id becomes the issue author and whose
				// login is later used for the attachment updates.
				curuser = myrd.getUser(managerEmail);

				AjouteDebug("redmineReport B3");
				if (curuser == null)
				{
					// When the lookup fails, the mail of every known user is logged to help match
					// the key, and then the report stops.
					if (myrd.rus != null && myrd.rus.list != null && myrd.rus.list.Count > 0)
					{
						for (int u = 0; u < myrd.rus.list.Count;  u++)
						{
							AjouteDebug("redmineReport[" + u + "]=" + myrd.rus.list[u].mail);
						}
					}
					AjouteDebug("redmineReport cannot get redmine user");
					return "Error: cannot get redmine user";
				}

				string subject = tvtParams.command1;

				// get text2
				string text2 = "";
				// A description that is not valid Base64 leaves text2 empty instead of failing the
				// report, because the catch swallows the decoding error.
				if (tvtParams.command2 != "")
                {
					try
					{
						byte[] DatainByte = System.Convert.FromBase64String(tvtParams.command2);
						text2 = System.Text.Encoding.UTF8.GetString(DatainByte);

					}
					catch
					{
						// nothing
					}
				}

				// le cloud devant le champ mail
				string cname = getNomCloud(v);
				string newText2 = "";
				newText2 = "Cloud: " + cname;
				newText2 += "<br />De " + v.tvtUser.Name + " (" + v.tvtUser.email + ")";
				newText2 += "<br /><br />";

				// The header is prepended, so a description "Screen frozen" becomes "Cloud:
				// host.name<br />De Name (mail)<br /><br />Screen frozen".
				text2 = newText2 + text2;


				// Console text is appended after a Console: heading; if it cannot be decoded, the
				// heading is still added with nothing after it.
				if (tvtParams.command4 != "")
				{
					// in this case retrieve command4 in base64 and add it in text2
					string consuleDebug = "";
					try
					{
						byte[] DataBytes = System.Convert.FromBase64String(tvtParams.command4);
						consuleDebug = System.Text.Encoding.UTF8.GetString(DataBytes);

					}
					catch
					{
						// nothing
					}

					text2 = text2 + "<br /><br />Console:<br />" + consuleDebug;
				}

				AjouteDebug("redmineReport B5");
				// The issue is created in the project and with the tracker held by the
				// redmineDatas object, and the author is set to the resolved user.
				Redmine.NewIssue myissue = new Redmine.NewIssue(myrd.proj, myrd.tracker, subject, text2);
				AjouteDebug("redmineReport B6");
				myissue.author_id = curuser.id;
				AjouteDebug("redmineReport B7");

				Redmine.CustomFields cfs = new Redmine.CustomFields();

				AjouteDebug("redmineReport A1");
				// The issue must exist before files can be attached, so a null result ends the
				// method without uploading anything.
				Redmine.Issue issue = myrd.r.createIssue(myissue, "");
				AjouteDebug("redmineReport A2");

				if (issue != null)
				{
					AjouteDebug("redmineReport issue is not null " + issue.created_on.ToString());
				}
				else
				{
					AjouteDebug("redmineReport cannot create issue");
					return "Error: cannot create issue";
				}

				// command3 has the form label,file;label,file, e.g. "shot,a.png;log,b.txt" gives
				// two uploads; entries that do not split into exactly two parts, or whose file is
				// missing, are skipped without error.
				if (tvtParams.command3 != "")
				{
					// multiple answer separated by ;
					List<string> l1 = tvtParams.command3.Split(';').ToList();
					if (l1 != null && l1.Count > 0)
					{
						// now split with ,
						for (int i = 0; i < l1.Count; i++)
						{
							List<string> l2 = l1[i].Split(',').ToList();
							AjouteDebug("redmineReport ls2.Count=" + l2.Count);
							if (l2 != null && l2.Count == 2)
							{
								string filename2 = l2[0];
								// The second part names a file under the Uploads folder of
								// mediasDir, and the composed path goes through sanitizeFilename
								// before the existence check.
								string filename = mediasDir + "\\Uploads\\" + l2[1];
								AjouteDebug("redmineReport filename=" + filename);
								filename = sanitizeFilename(filename);

								if (File.Exists(filename))
								{
									AjouteDebug("redmineReport filename exists");

									// A label containing issuereport is attached as
									// screenCapture.png; any other label is used as the attachment
									// filename as it stands.
									if (l2[0].Contains("issuereport"))
									{
									  filename2 = "screenCapture.png";
                                    }

									AjouteDebug("redmineReport Q1");
									
									// Each file is first uploaded to obtain a token and then
									// linked to the issue by an update made under the author's
									// login; a failed upload skips only that file.
									Redmine.newUpLoad ups = myrd.r.uploadFile(filename, "matru");
                                AjouteDebug("redmineReport Q2");

                                if (ups != null)
									{
										AjouteDebug("redmineReport Q3");

										Redmine.upLoad uploaded = new Redmine.upLoad(ups.token, filename2, "", "application/octet-stream");
										AjouteDebug("redmineReport Q4");

										Redmine.NewUploadIssue niu = new Redmine.NewUploadIssue(issue, uploaded);
										AjouteDebug("redmineReport Q5");

										myrd.r.updateUplaodIssue(niu, curuser.login);
										AjouteDebug("redmineReport Q6");
									}
								}

							}

						}
					}

				}
				else
				{
					AjouteDebug("redmineReport no attached file");
				}
				// OK is returned once the issue exists, whether or not every attachment succeeded.
				return "OK";
			}
			catch (Exception p)
			{
				AjouteDebug("redmineReport Exception error:" + p.Message.ToString());
				return "Error: exception";
			}

		}


		/// <summary>
		/// Gestion des actions du type special 16
		/// com = 1 publie le master, com = 2 envoie l ordre aux diffuseurs
		/// </summary>
		private string handleCommandSpecialType16(myViewBag v, int com , int databaseID)
        {
			try
			{
				AjouteDebug("handleCommandSpecialType16 com=" + com + " databaseId=" + databaseID);
				// The database item's full name, without its trailing backslash, must pass
				// verifyIfUserCanAccessMedia before its XML file under misc\databases is opened.
				string fullname = getFullMediaItemName1(v, databaseID, "");
				fullname = fullname.TrimEnd('\\');

				MediaItems testmi = verifyIfUserCanAccessMedia(v, fullname, 5, true, null, true);
				if (testmi == null)
				{
					AjouteDebug("handleCommandSpecialType16 error0 " + fullname);
					return "Error: error0";
				}

				string filename = mediasDir + "\\misc\\databases\\" + fullname;
				AjouteDebug("handleCommandSpecialType16 filename=" + filename);
	
				if (!File.Exists(filename))
				{
					AjouteDebug("handleCommandSpecialType16 cannot find it");
					
						return "Error: error1";

				}
				

				myXML res = new myXML();
				res = res.loadMyXML(filename);
				if (res == null)
				{
					AjouteDebug("handleCommandSpecialType16 cannot load " + filename);
					return "Error: error2";
				}


				
                    // The XML must contain at least two fields, with records in the first field;
                    // otherwise the method returns error3.
                    if (res.fields == null || !(res.fields.Count >= 2) || res.fields[0].records == null || res.fields[0].records.Count == 0)
                    {
                        AjouteDebug("handleCommandSpecialType16 nothing in " + filename);
                        return "Error: error3";
                    }

				// 34 :lignes
				// 35 :nombre par ligne

				string r34 = getArgument(res.specialTypeParameter, 34);
				AjouteDebug("handleCommandSpecialType16 param34=" + r34);
				int rowNumber = 0;
				// Parameters 34 and 35 give the row count and the devices per row, with empty
				// meaning 0; a non-numeric value makes int.Parse throw into the catch, which
				// returns the generic exception error.
				if (r34 != "") {
					rowNumber = int.Parse(r34);
				}


				string r35 = getArgument(res.specialTypeParameter, 35);
				AjouteDebug("handleCommandSpecialType16 param35=" + r35);

				int numberByRow = 0;
				if (r35 != "")
				{
					numberByRow = int.Parse(r35);
				}

				// The database item's level points to the parent media item whose name prefixes
				// the master schedule name, e.g. level Lobby gives Lobby_Diffusion.
				MediaItems miMasterDB = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, databaseID);
				if (miMasterDB == null)
				{
					AjouteDebug("handleCommandSpecialType16 miMasterDB == null");
					return "Error: error4";
				}

				MediaItems miLevel = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, miMasterDB.level);
				if (miLevel == null)
				{
					AjouteDebug("handleCommandSpecialType16 miLevel == null");
					return "Error: error5";
				}

				// l id du niveau du planning

				int scheduleLevelID = 0;
				string param5 = getArgument(res.specialTypeParameter, 5);
				AjouteDebug("handleCommandSpecialType16 param5=" + r35);

				// Parameter 5 must hold exactly two comma-separated parts, and only the first,
				// parsed as an integer, is used as the schedule level id, e.g. "57,3" gives 57.
				if (param5 != "") {
					List<string> param5l = param5.Split(',').ToList();
					if (param5l == null || param5l.Count != 2)
					{
						AjouteDebug("handleCommandSpecialType16 error6");
						return "Error: error6";
					}
					scheduleLevelID = int.Parse(param5l[0]);
				}
				
		
				AjouteDebug("handleCommandSpecialType16 rowNumber=" + rowNumber + " numberByRow=" + numberByRow + " scheduleLevelID=" + scheduleLevelID);

				// If any of the three values is still 0, the method stops here, so parameters 34,
				// 35 and 5 are all required.
				if (scheduleLevelID == 0 || rowNumber == 0 || numberByRow == 0)
				{
					return "Error: error7";
				}

              List<ScheduleLevels> sls =   v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleLevelID,0,"");
				if (sls == null || sls.Count == 0)
				{
					AjouteDebug("handleCommandSpecialType16 schedule level not found");
					return "Error: error8";
				}
				ScheduleLevels mysl = sls[0];
				mysl.putArgument();
                
				// on va chercher le niveau global
				String masterScheduleName = miLevel.name + "_Diffusion";
				bool foundSL = false;
				int masterScheduleCompteur = 0;
				ScheduleLevels masterSL = null;

				List<ScheduleLevels> mysll = null;

				// on prend le master schedule
				List<ScheduleLevels> masterSLS = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleLevelID,1, "");

				// Among the levels returned with flag 1 for scheduleLevelID, the first one named
				// <level>_Diffusion, compared case-insensitively, becomes the master, and only
				// that match is examined.
				if (masterSLS != null && masterSLS.Count > 0)
				{
					for (int i = 0; i < masterSLS.Count; i++)
					{
						if (masterSLS[i].name.ToLower() == (masterScheduleName.ToLower()))
						{
							AjouteDebug("handleCommandSpecialType16 trouvé SL:" + masterScheduleName);
							
							// we get its children
							mysll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masterSLS[i].compteur, 1, "");
                            
                            if (mysll != null && mysll.Count > 0)
							{
								// check if names are the good ones
								if (numberByRow == 2)
								{
									// With two devices per row, every row needs both RowN_Left and
									// RowN_Right children, e.g. rowNumber 3 needs Row1_Left
									// through Row3_Right; j reaching rowNumber means no row broke
									// the scan. Any numberByRow other than 2 leaves foundSL false,
									// so the method ends with error9.
									int j = 0;
									for (; j < rowNumber; j++)
									{
										bool foundru = false;
										bool foundrd = false;
										int w = j + 1;
										string wleft = "Row" + w + "_Left";
										string wright = "Row" + w + "_Right";


										for (int k = 0; k < mysll.Count; k++)
										{

											if (mysll[k].name.ToLower() == (wleft.ToLower()))
											{
												// got it
												AjouteDebug("handleCommandSpecialType16 trouvé:" + wleft);
												foundrd = true;
											}
											if (mysll[k].name.ToLower() == (wright.ToLower()))
											{
												// got it
												AjouteDebug("handleCommandSpecialType16 trouvé:" + wright);
												foundru = true;
											}

										}

										if (!foundru || !foundrd)
										{
											break;
										}
									}
									// if we did not break
									if (!(j < rowNumber))
										foundSL = true;
								}
							}

							// masterSL is kept even when the child names do not match, but foundSL
							// alone decides whether processing continues.
							masterSL = masterSLS[i];
							masterSL.putArgument();
							masterScheduleCompteur = masterSL.compteur;
							break;
						}
					}
				}

				// we should have found it
				if (!foundSL)
				{
					AjouteDebug("handleCommandSpecialType16 foundSL=false");
					return "Error: error9";
				}

				// we check if we have all the schedule levels
				int total = numberByRow* rowNumber;

				// The child count must equal rows times devices per row, e.g. 3 × 2 = 6, or the
				// method returns error10; child i is later paired with device i.
				if (mysll==null || mysll.Count != total)
				{
					AjouteDebug("handleCommandSpecialType16 mysll1 problem");

					return "Error: error10";
				}

				bool continueExecute = false;
					// first get all devices
					AjouteDebug("handleCommandSpecialType16 res.specialTypeParameter=" + res.specialTypeParameter);

					// Parameter 3 holds Base64 JSON describing the devices; when it is empty,
					// decodes to null or lists no devices, nothing is published or sent, yet the
					// method still returns OK.
					string param3 = getArgument(res.specialTypeParameter, 3);
					AjouteDebug("handleCommandSpecialType16 param=" + param3);

					if (param3 != "")
					{
						// unmask
						byte[] DataBytes = System.Convert.FromBase64String(param3);
						param3 = System.Text.Encoding.UTF8.GetString(DataBytes);
						
						masterSpecialTypeParameterParam3Head objr = JsonConvert.DeserializeObject<masterSpecialTypeParameterParam3Head>(param3);

					if (objr != null)
						{
							AjouteDebug("handleCommandSpecialType16 objr=" + SerializeObject(objr));
							if (objr.devices != null && objr.devices.Count() > 0)
							{
								AjouteDebug("handleCommandSpecialType16 A1 objr.devices.Count()=" + objr.devices.Count()+"  total="+total);
								// The device list must match the level count one to one, because
								// index i links device i to child level i.
								if (objr.devices.Count() != total)
								{
									AjouteDebug("handleCommandSpecialType16 bjr.devices.Count()=" + objr.devices.Count() + " != numberByRow * rowNumber=" + total);
									return "Error: error11";
								}


								List<QuaviZo.sources.BraraLinResponseComputersEVW> computers = v.myTVTHelper.connectToEveryWhere();
								if (computers == null)
								{
									AjouteDebug("handleCommandSpecialType16 computers=null");
									return "Error: error12";
								}

								// The prefix used in log names comes from the first device's name,
								// e.g. Hall_Row1_Left gives Hall; without that suffix, searchName
								// stays empty and the logged level names are blank.
								String rowDeviceName = objr.devices[0].deviceName;
								string searchName = "";
								if (rowDeviceName != "" && rowDeviceName.Contains("_Row1_Left"))
								{
									searchName = rowDeviceName.Replace("_Row1_Left", "");
								}
								AjouteDebug("handleCommandSpecialType16 searchName=" + searchName);

								// The connection must be available for both commands, although
								// only com 2 sends through it.
								PreparationApiController.everyWhereConnection myConnection = configureEVW(v, true);
								if (!myConnection.status)
								{
									AjouteDebug("handleCommandSpecialType16 cannot get everyWhereConnection");
									return "Error: error15";
								}

								List<QuaviZo.sources.PlayerPCState> deviceStateCached = null;
								string merr = null;
								// Cached device states come from the local database; if it cannot
								// be opened, the cache stays null, no device counts as found, and
								// nothing is published or sent.
								everyWhereDatabase.BraraLinEveryWhereDatabase dataBaseDevices = v.myTVTHelper.openEveryWhereDatabase(ref merr);
								if (dataBaseDevices != null)
								{
									dataBaseDevices.ok = 1;
									deviceStateCached = dataBaseDevices.GetAllDeviceStatesSQL();
								}


								// mycomputers keeps one slot per device index, holding either the
								// matching computer or null, so the later loops can read
								// mycomputers[i] alongside mysll[i].
								List<QuaviZo.sources.BraraLinResponseComputersEVW> mycomputers = new List<QuaviZo.sources.BraraLinResponseComputersEVW>();
								int foundone = 0;
								for (int i = 0; i < total; i++)
								{
									int curdevice = 0;
									if (objr.devices[i].deviceId != "")
										curdevice = int.Parse(objr.devices[i].deviceId);


									// Index i maps to row i / numberByRow + 1 and to side i %
									// numberByRow, e.g. i = 3 with 2 per row gives row 2 with
									// remainder 1, so _Row2_Right.
									int rn = i / numberByRow;
									rn++;
									int lr = i % numberByRow;
								

									string template = "";

									if (numberByRow == 2)
									{
										if (lr == 0)
											template = "_Row" + rn + "_Left";
										else
											template = "_Row" + rn + "_Right";
									}

									string fullNameToSearch = "";
									if (searchName != "")
									{
										fullNameToSearch = searchName + template;
									}
									// An empty deviceId leaves a null slot and skips the lookups
									// for that index.
									if (curdevice == 0)
									{
										mycomputers.Add(null);
										AjouteDebug("handleCommandSpecialType16 no device is set for level " + fullNameToSearch);

										continue;
									}

									bool foundre = false;
									AjouteDebug("handleCommandSpecialType16 i=" + i + " did=" + curdevice + " fullName=" + fullNameToSearch +" computers.Count="+ computers.Count);
									for (int j = 0; j < computers.Count; j++)
									{
										if (computers[j].counterID == curdevice)
										{
											mycomputers.Add(computers[j]);

											ScheduleLevels mysl2 = mysll[i];

											// For com 2, each device must already be assigned to
											// its paired child level; a single mismatch aborts the
											// whole command with a message naming the device and
											// the level.
											if (com == 2)
											{
												if (computers[j].level != mysl2.compteur)
												{
													string mystr = "device " + objr.devices[i].deviceName +
															" not assigned to good level " + mysl2.fullName+" please save record again.";
													AjouteDebug("handleCommandSpecialType16 " + mystr);
													return "Error: " +mystr;
													
												}
											}

											// A device counts as found only if it also appears in
											// the cached state list, and foundone counts these
											// matches.
											if (deviceStateCached != null && deviceStateCached.Count > 0)
											{
												for (int k = 0; k < deviceStateCached.Count; k++)
												{
													if (deviceStateCached[k].id == curdevice)
													{
														foundre = true;
														foundone++;
														AjouteDebug("handleCommandSpecialType16 trouvé device " + objr.devices[i].deviceName + " state=" + deviceStateCached[k].state);
													}
												}
											}
										}
									}

									// A device missing from the computers or from the cache turns
									// its slot to null, either by overwriting the slot added above
									// or by adding a new one, which keeps the index alignment.
									if (!foundre)
									{
										if (mycomputers.Count > i)
											mycomputers[i] = null;
										else
											mycomputers.Add(null);
										AjouteDebug("handleCommandSpecialType16 device with id=" + curdevice  + " name="+ objr.devices[i].deviceName+ "cannot be found for level "+ fullNameToSearch);
									}
								}

								AjouteDebug("handleCommandSpecialType16 trouvé " + foundone + "devices");

								// Nothing is published or sent when no device was found in the
								// cache.
								if (foundone > 0)
								{
									// com 1 builds device,level pairs separated by ';', e.g.
									// devices 12 and 15 on levels 40 and 41 give "12,40;15,41",
									// and publishes the master level with that string.
									if (com == 1)
									{
										// liste device,niveau separee par ;
										String masterString = "";
										for (int ip = 0; ip < total; ip++)
										{
											if (mycomputers[ip] != null)
											{
												QuaviZo.sources.ScheduleLevels mysl8 = mysll[ip];
												if (masterString != "")
													masterString += ";";
												masterString = masterString + mycomputers[ip].counterID + "," + mysl8.compteur;
											}
										}
										publishSchedule(v, 1, masterSL.compteur, 0, masterSL, 0, 1, "", "", "", masterString);
									}

									if (com == 2)
									{
										// com 2 sends one command to every found device; the
										// command text names the first found device and is
										// prefixed with 1! and the connection's numeric id.
										int firstDevice = 0;
										List<int> toSend = new List<int>();
										for (int jm = 0; jm < total; jm++)
										{
											if (mycomputers[jm] != null)
											{
												if (firstDevice == 0)
												{
													firstDevice = mycomputers[jm].counterID;
												}
												toSend.Add(mycomputers[jm].counterID);
											}
										}

										String comm = "092¤websocketconfig PLAYER:" + firstDevice + " master";
										comm = "1!" + myConnection.myNumID + "!" + comm;
										AjouteDebug("handleCommandSpecialType16 send for " + foundone + " com:" + comm);
										myConnection.oserviceEVW.sendCommandPPCDebut1(toSend.ToArray(), comm, myConnection.myNumID);
									}
								}
							}
						}
					}

				AjouteDebug("handleCommandSpecialType16 all is OK");
				return "OK";
			}
			catch (Exception p4)
			{
				// Parse failures, Base64 or JSON errors and any other exception all end here and
				// return the generic exception error.
				AjouteDebug("handleCommandSpecialType16 Exception error:" + p4.Message.ToString());

				return "Error: exception";
			}
		}

	}
}
