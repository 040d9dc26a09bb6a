/*
 * Receives authenticated POST requests whose TVTAwesomiumParams carry a numeric command code in
 * com, plus generic var and command slots, and sends each code to a handler; most handlers live in
 * other parts of this partial controller. genericCommand first resolves the caller's view bag and
 * returns null when there is none or its email is empty. It then trims command1 to command4 and
 * switches on com, handling a few codes inline. genericCommand2 applies the same checks but
 * accepts only code 85. The file also holds a two-step Power BI embed-token flow, a base64 upload
 * writer confined to a media item's folder, and an editor for the generalSwitchOff line of a text
 * file.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using DorvoMex.Models;
using QuaviZo.Helper;
using QuaviZo.sources;
using Newtonsoft.Json;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Results come back either by filling slots of the incoming object (command1 often carries
        /// "OK" or an error text) or as the object a handler returns. Null means one of four
        /// things: the caller was rejected, the code is unknown, a sub-code matched nothing, or the
        /// command is 98.
        /// </summary>
        [Authorize, HttpPost]
        public async Task<TVTAwesomiumParams> genericCommand(TVTAwesomiumParams tvtParams)
        {
            // This check runs before getViewBag, so a missing body is logged without resolving the
            // user.
            if (tvtParams == null)
            {
                AjouteDebug("genericCommand no tvtParams!");
                return null;
            }
            // A null view bag or an empty userEmail ends the request with null before any command
            // runs.
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;

            if (tvtParams == null)
            {
                AjouteDebug("genericCommand: tvtParam=null");
                return null;
            }
            // Only command1 to command4 are trimmed; command5 to command7 reach handlers as sent.
            // The non-empty test keeps null from reaching Trim.
            if (tvtParams.command1 != null && tvtParams.command1 != "") tvtParams.command1 = tvtParams.command1.Trim();
            if (tvtParams.command2 != null && tvtParams.command2 != "") tvtParams.command2 = tvtParams.command2.Trim();
            if (tvtParams.command3 != null && tvtParams.command3 != "") tvtParams.command3 = tvtParams.command3.Trim();
            if (tvtParams.command4 != null && tvtParams.command4 != "") tvtParams.command4 = tvtParams.command4.Trim();
            // Codes that are not listed here, such as 13, 44 or 97, fall out of the switch and
            // return null.
            switch (tvtParams.com)
            {
                case 1:
                    return AddMediasToPlayList(v, tvtParams);
                   
                case 2:
                    return getImportCertificate(v, tvtParams);

                case 3:
                    return gereConsent(v, tvtParams);

                case 4:
                    return createPlaylistFromUser(v, tvtParams);

                case 5:
                    return getLevelsFromId(v, tvtParams);

                case 6:
                    return setUserRights2(v, tvtParams);

                case 7:
                    return scheduleLevelsAddSubLevel(v, tvtParams);

                case 8:
                    return scheduleLevelsRenameLevel(v, tvtParams);

                case 9:
                    return scheduleLevelsDeleteLevel(v, tvtParams);

                case 11:
                    return scheduleCleanPublish(v, tvtParams);

                // Codes 10 and 12 share the same handler.
                case 10:
                case 12:
                    return scheduleRaz(v, tvtParams);

                // This is a side-effect-only command. The request object is echoed back, changed
                // only by the trimming above.
                case 14:
                    addNewTownInWantedMeteo(v, tvtParams.command1);
                    return tvtParams;

                case 20:
                    return addNewBookingSite(v, tvtParams.var1, tvtParams.command1);

                case 21:
                    return pasteBookingSite(v, tvtParams.var1, tvtParams.var2, tvtParams.command1);

                case 22:
                    return deleteBookingSite(v, tvtParams.var1, tvtParams.var2);

                case 23:
                    return addBookingRoom(v, tvtParams);

                case 24:
                    return pasteBookingRoom(v, tvtParams.var1, tvtParams.var2, tvtParams.var3, tvtParams.command1);

                case 25:
                    return deleteBookingRoom(v, tvtParams.var1, tvtParams.var2, tvtParams.var3);

                case 26:
                    return getBookingParameters1(v, tvtParams.var1);

                case 27:
                    return saveBookingParameters1(v, tvtParams);

                case 28:
                    return changeBookingPassword(v, tvtParams);

                case 29:
                    return saveBookingToken(v, tvtParams);

                // The awaited handlers (30, 37, 64, 74, 88, 92, 93, 100, 106 and 111) are the
                // asynchronous paths; every other case returns synchronously from within this
                // async method.
                case 30:
                    return await testBookingRoom(v, tvtParams.var1, tvtParams.var2, tvtParams.var3);

                case 31:
                    return getBookingDatasRoom(v, tvtParams.var1, tvtParams.var2, tvtParams.var3);
                case 32:
                    return getlonglifeToken(v, tvtParams.var1, tvtParams.command1);

                case 33:
                    // A fresh result object is built instead of reusing tvtParams. Only command1,
                    // holding the string from pasteTimeBlockContent, is set; every other slot
                    // stays at its default.
                    TVTAwesomiumParams res = new TVTAwesomiumParams();
                    res.command1 = pasteTimeBlockContent(v, tvtParams.var1, tvtParams.var2, tvtParams.var3, tvtParams.var4);
                    return res;
                case 34:
                    return saveRecordAsModel(v,tvtParams);

                case 35:
                    return findDatabaseID(v, tvtParams);

                case 36:
                    return createNewModel(v, tvtParams);

                case 37:
                    // Only var3, command1 and command2 come from the request; the two trailing
                    // flags are fixed to true and false for this code.
                    return await deleteBookingEvent(v, tvtParams.var3, tvtParams.command1, tvtParams.command2, true, false);

                case 38:
                    return googleAuthenticator(v, tvtParams);

                case 39:
                    return googleAuthenticator2(v, tvtParams);

                case 40:
                    return googleAuthenticator3(v, tvtParams);
                    
                case 41:
                    return googleAuthenticator4(v, tvtParams);

                case 42:
                    return saveUserProfile(v, tvtParams);

                case 43:
                    return findIfScheduleLevelIsUsedByPlayer(v, tvtParams);

                case 45:
                    return googleAuthenticator5(v, tvtParams);

                case 46:
                    return changeUserParents(v, tvtParams);

                case 47:
                    return getOffDaysDatabaseName(v, tvtParams);

                case 48:
                    return createOffDaysDatabaseFromDefault(v, tvtParams);

                case 49:
                    return deleteOffDaysDatabase(v, tvtParams);

                case 50:
                    return moveScheduleLevel(v, tvtParams);

                case 51:
                    return movePlaylist(v,tvtParams);
                    
                case 52:
                    return verifyLicence(v, tvtParams);

                case 53:
                    return getSSOList(v, tvtParams);

                case 54:
                    return generalSwitchOn(v, tvtParams);

                case 55:
                    // Returns the current user's Compteur in var1; nothing else in the request is
                    // changed.
                    tvtParams.var1 = v.tvtUser.Compteur;
                    return tvtParams;


                case 56:
                    return returnLegalSolutionNames(v, tvtParams);

                case 57:
                    return createLegalSolution(v, tvtParams,false);

                case 58:
                    return pasteScheduleLevel(v, tvtParams);

                case 59:
                    return createZenbetecStore(v, tvtParams);

                case 60:
                    return deleteZenbetecStore(v, tvtParams);
                
                case 61:
                    return getZenbetecCustomerDatas(v, tvtParams);

                case 62:
                    return pasteSchedule(v, tvtParams);

                case 63:
                    return getZenbetecStoreDatas(v, tvtParams);

                case 64:
                    return await handleZenbetecLicence(v, tvtParams);

                case 65:
                    return deleteMulticastRecordsNotSelectedAnymore(v, tvtParams);

                case 66: return getLicenceTypes(v, tvtParams);

                case 67: return deleteDevices(v, tvtParams);

                case 68: return saveDateConditionsForMediaInLegalDir(v, tvtParams);
                    

                case 69: return getBookingEventList(v, tvtParams);

                case 70:
                    return returnNORVANIXSpecificProject(v, tvtParams);

                case 71:
                    
                    return createNORVANIXSpecificProject(v, tvtParams,false);

                case 72: return configureDeviceFromDatabase(v, tvtParams);

                case 74: return await sendSwitchONOff(v, tvtParams);

                case 75: return createNORVANIXScheduleLevel(v, tvtParams);

                case 76:
                    addNewTownInWantedTrain(v, tvtParams.command1);
                    return tvtParams;


                case 77: return searchLevel(v, tvtParams);

                case 78: return getFTPFileList(v, tvtParams);

                case 79: return getInfosFromClouds(v, tvtParams);

                case 80: return importeUtilisateurs(v, tvtParams);

                case 81: return returnNORVANIXUserType(v, tvtParams);

                case 82: return createNORVANIXUserType(v, tvtParams);

                case 83:
                    return handleSelectedLevelsForVS(v, tvtParams);
                
                case 84:
                    return returnNORVANIXLevels(v, tvtParams);

                case 85:
                    return norvanixExportDatas(v, tvtParams);

                case 86:

                    // command1 is passed to getFacebookDatas and its string result comes back in
                    // command2, leaving command1 as sent.
                    tvtParams.command2 = getFacebookDatas(tvtParams.command1, null, false);
                    return tvtParams;


                case 87:
                    // Looks up a computer by the id in var1. On success command1 becomes "OK" and
                    // var2 carries its level; otherwise command1 is "error" and var2 keeps the
                    // value from the request.
                    BraraLinResponseComputersEVW computer = v.myTVTHelper.getComputer(tvtParams.var1);
                    if (computer != null)
                    {
                        tvtParams.command1 = "OK";
                        tvtParams.var2 = computer.level;
                    }
                    else tvtParams.command1 = "error";
                    return tvtParams;


                case 88:
                    // valide ou non la commande addFixWindowsUpdate
                    string body = "";
                    // The subject prefix defaults to BraraLin and is replaced by
                    // helper.QuaviZoName only when that name is non-empty.
                    string cloudName = "BraraLin";
                    if (helper.QuaviZoName != "") cloudName = helper.QuaviZoName;
                    string subject = cloudName + ": UpdateOrder4 problem";
                    // command1 to command3 are joined as HTML lines separated by <br/> and
                    // inserted as received.
                    body = "Bonjour,<br/>";
                    body = body + tvtParams.command1 + "<br/>";
                    body = body + tvtParams.command2 + "<br/>";
                    body = body + tvtParams.command3 + "<br/>";
                    await mySendMail(v.myTVTHelper.BraraLinOptionsDir, "admin@cloud.example;support@cloud.example", subject, body, "","", false, 0);
                    // OK is set once the awaited send returns; its outcome is not inspected, and
                    // any exception it throws is not caught here.
                    tvtParams.command1 = "OK";
                   
                    return tvtParams;

                case 89: return searchLevel2(v, tvtParams);

                case 90: return replaceMedia(v, tvtParams);

                case 91:
                    // The SpecialAdminCV right is only logged. The branch below is decided solely
                    // by the user's email matching one of two fixed accounts; any other caller
                    // reaches the break and gets null.
                    AjouteDebug("genericCommand91: " + v.tvtUser.R.rights[(int)UsersEVW.RIGHTS.SpecialAdminCV] + " email=" +v.tvtUser.email);

                    if (v.tvtUser.email == "admin@cloud.example" || v.tvtUser.email == "service@cloud.example")
                    {
                        AjouteDebug("genericCommand91:ici1");


                        // var1 101 is only logged and then breaks to a null result. Every other
                        // var1 value is queued as a job file for another cloud.
                        switch (tvtParams.var1)
                        {
                            case 101:
                                AjouteDebug("case 101 received!" + SerializeObject(tvtParams)) ;
                                break;

                            default:
                                // commande pour une autre cloud
                                string configFile = "";
                                // Probes commandFromOtherCloud_1.xml, _2.xml and so on in the jobs
                                // folder and stops at the first one that does not exist. If _1 and
                                // _2 exist, n becomes 3. Only the jobs folder decides n.
                                int n = 1;
                                while (true)
                                {
                                    configFile = BraraLinDir + "\\prive\\dotNET\\QuaviZoScanner\\jobs\\commandFromOtherCloud_" + n + ".xml";
                                    if (!System.IO.File.Exists(configFile)) break;
                                    n++;
                                }
                                string answerFile = BraraLinDir + "\\prive\\dotNET\\QuaviZoScanner\\jobs\\answerFromOtherCloud_" + n + ".xml";
                                // Any existing answer file with the same number is deleted first,
                                // so a file left at that path cannot be taken for the answer to
                                // this job.
                                if (System.IO.File.Exists(answerFile)) System.IO.File.Delete(answerFile);
                                GeneralParams gp = new GeneralParams();
                                gp.var1 = tvtParams.var1;
                                gp.var2 = tvtParams.var2;
                                gp.var3 = tvtParams.var3;
                                gp.var4 = tvtParams.var4;
                                gp.var5 = tvtParams.var5;
                                gp.command1 = tvtParams.command1;
                                gp.command2 = tvtParams.command2;
                                gp.command3 = tvtParams.command3;
                                gp.command4 = tvtParams.command4;
                                gp.command5 = tvtParams.command5;
                                // command6 is replaced by the answer file path; the caller's own
                                // command6 is not forwarded.
                                gp.command6 = answerFile;
                                gp.command7 = tvtParams.command7;

                                // creeTousDirectory is given the jobs file path before the first
                                // write.
                                creeTousDirectory(configFile);
                                gp.write(configFile);
                                // The same job is written a second time under jobs2, using the
                                // same number n.
                                configFile = BraraLinDir + "\\prive\\dotNET\\QuaviZoScanner\\jobs2\\commandFromOtherCloud_" + n + ".xml";
                                gp.write(configFile);

                                // Only the answer file path is returned, in command1; this call
                                // does not wait for the answer itself.
                                tvtParams.command1 = answerFile;
                                AjouteDebug("genericCommand91:ici2");
                                return tvtParams;
                        }
                    }
                    break;

                case 92: // getDistributorsAD
                    // on rajoute le distributeur pour l'affichage en ereader
                    tvtParams.var3 = tvtParams.var3; // invertedAndPrinterName
                    // on force ici l'envoi en var1 (affichage de tous les users qui correspondent a distributeurs, template, level)
                    tvtParams.var2 = tvtParams.var1;
                    // Code 92 moves the caller's var1 into var2 and forces var1 to 7 before
                    // delegating. For example, a request with var1=3 reaches ADGetDistributors
                    // with var1=7 and var2=3. Code 93 passes the values unchanged.
                    tvtParams.var1 = 7;
                    return await ADGetDistributors(v,tvtParams);
                    
                case 93: // getDistributorsAD
                    return await ADGetDistributors(v, tvtParams);
                    

                case 94:
                    // var2 selects a sub-command. For 1, 2, 3, 4, 6 and 7, com is overwritten with
                    // 26, 29, 32, 33, 28 or 27 before getLCommandes receives the object, so the
                    // incoming 94 is not what it sees. Value 8 runs verifieADUser for the current
                    // user. Any other value, including 5, breaks and returns null.
                    switch (tvtParams.var2)
                    {
                        case 1:
                            tvtParams.com = 26;
                            getLCommandes(tvtParams);
                            tvtParams.command1 = "OK";
                            return tvtParams;

                        case 2:
                            tvtParams.com = 29;
                            getLCommandes(tvtParams);
                            tvtParams.command1 = "OK";
                            return tvtParams;

                        case 3:
                            //nouvel utilisateur via parents : sendWelcomeRTDBEmail4="Demande de MP pour nouvel utilisateur a partir de nouvel utilisateur via usersSubscribedName" 
                            tvtParams.com = 32;
                            getLCommandes(tvtParams);
                            tvtParams.command1 = "OK";
                            return tvtParams;

                        case 4:
                            // sendWelcomeRTDBEmail4="Demande de MP pour création nouvel utilisateur
                            // via createNewUserFromExternalRequestEVW sortie avec nom parent et son email dans  answerCommand2
                            tvtParams.com = 33;
                            getLCommandes(tvtParams);
                            tvtParams.command1 = "OK";
                            return tvtParams;

                        case 6:
                            // sendWelcomeRTDBEmail4="Demande de MP forgotten password"
                            // via changeUserParents
                            tvtParams.com = 28;
                            getLCommandes(tvtParams);
                            tvtParams.command1 = "OK";
                            return tvtParams;

                        case 7:
                            // sendWelcomeRTDBEmail4="Demande de MP user login"
                            // via ManageUserController
                            tvtParams.com = 27;
                            getLCommandes(tvtParams);
                            tvtParams.command1 = "OK";
                            return tvtParams;

                        case 8:
                            // forcage a la main
                            verifieADUser(v);
                            tvtParams.command1 = "OK";
                            return tvtParams;
                    }
                    break;


                case 95:
                    return playlistUsedBy(v, tvtParams);

                case 96:
                    return saveMultizoneCommand(v, tvtParams);

                // Code 98 is accepted but yields null, the same result as an unknown code.
                case 98:
                    // ne pas supprimer 
                    
                    return null;

                case 99:
                    return sendThumbnailForReglette(v, tvtParams);

                case 100:
                    return await commandFromOtherCloud(v, tvtParams);

                case 101:
                    // Runs legalDocVerifeSiDoitMettreAJourFichier for the id in var1 and replies
                    // OK without reporting the outcome.
                    legalDocVerifeSiDoitMettreAJourFichier(v, tvtParams.var1);
                    tvtParams.command1 = "OK";
                    return tvtParams;

                case 102:
                    // command1 is replaced by the string from handleCommandSpecialType16, computed
                    // from var1 and var2.
                    tvtParams.command1 = handleCommandSpecialType16(v, tvtParams.var1, tvtParams.var2);
                    return tvtParams;

                case 103:
                    // ajoute publications logs sur cloud bootstrap
                    return AdPublishLogs(v, tvtParams);


                case 104:
                    // redmineReport reads the request before anything is cleared. command2 to
                    // command5 are then blanked, so the response carries only the report string
                    // and none of the request's other text.
                    tvtParams.command1 = redmineReport(v, tvtParams);
                    tvtParams.command2 = "";
                    tvtParams.command3 = "";
                    tvtParams.command4 = "";
                    tvtParams.command5 = "";
                    return tvtParams;

                case 105:
                    // command1 is overwritten by the result, but only after verifieRedmineUser has
                    // read the full request.
                    tvtParams.command1 = verifieRedmineUser(v, tvtParams);
                    return tvtParams;

                case 106:
                    tvtParams.command1 = await creeRedmineUser(v, tvtParams);
                    return tvtParams;

                case 107:
                    return handleCustomFonts(v, tvtParams);

                case 108:
                    return getAllMediasFromLevel(v, tvtParams);

                case 109:
                    // cas special pour un client
                    string nomCloud = getNomCloud(v);
                    // The sub-commands below run only when getNomCloud returns one fixed host
                    // name. On any other cloud, or for var1 outside 1 to 6, the case breaks and
                    // returns null. var1 values 1, 2, 4, 5 and 6 map to fentavanPublishPlaylist
                    // modes 0, 1, 2, 3 and 4; value 3 imports an Excel file.
                    if (nomCloud == "prod12.cloud.example")
                    {
                        switch (tvtParams.var1)
                        {
                            case 1: return fentavanPublishPlaylist(v, tvtParams, 0);
                            case 2: return fentavanPublishPlaylist(v, tvtParams, 1);
                            case 3: return fentavanImportExcelFile(v, tvtParams);
                            case 4: return fentavanPublishPlaylist(v, tvtParams,2);
                            case 5: return fentavanPublishPlaylist(v, tvtParams,3);
                            case 6: return fentavanPublishPlaylist(v, tvtParams,4);
                        }
                    }
                    break;

                case 110:
                    return visioscreenPlaylistPieChart(v, tvtParams);

                case 111:
                    return await visioscreenDemand(v, tvtParams);
                
                case 112:
                    return getUserMediaDirectoryID(v, tvtParams);
                
                case 114:
                    return saveBase64AsFile(v, tvtParams);

                case 115:
                    return visioscreenTechniciens(v, tvtParams);

                case 116:
                    return importZipFile(v, tvtParams);

                case 117:
                    return storeAPIKey(v, tvtParams);

                case 118:
                    return pasteScheduleStartAndEndHours(v, tvtParams);
                case 119:
                    // on a modifié saveMediaPropertiesFromId en modifiant les collections mais ceci ne fonctionne pas pour un media in classicMediasPartial
                    // on a donc crée cette commande qui verifie si media est dans classicMediasPartial ou pas
                    
                    // verifie si le media a déjà une sharedByMainCloudID de la master cloud avec celle envoyé par cet otherClouds,
                    // sinon on associe le media (si il y en a plusieurs on prend le dernier qui correspond) ou on crée un new media
                    return saveMediaPropertiesFromIdPartial(v, tvtParams);
                    
                case 120:
                    return copyAttachedDirectories(v, tvtParams);




            }
            // Reached by unknown codes and by sub-code branches that break instead of returning.
            return null;
        }


        /// <summary>
        /// genereate embedToken pour Power BI
        /// </summary>
        /// <param name="tvtParams"></param>
        /// <returns></returns>
        private async Task<QuaviZo.sources.TVTAwesomiumParams> GenerateEmbedTokenForPowerBi(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            // Runs the two-step app-only flow. command1 to command3 supply tenant, client id and
            // secret for the access token; command4 and command5 name the workspace group and
            // report for the embed token. On success command1 becomes OK and command2 holds the
            // raw JSON response. A failure in either step is caught and reported in command1 as
            // "Error : " plus the message.
            AjouteDebug("GenerateEmbedTokenForPowerBi");
            try
            {
                string tenantId = tvtParams.command1;
                string clientId = tvtParams.command2;
                string clientSecret = tvtParams.command3;
                string groupId = tvtParams.command4;
                string reportId = tvtParams.command5;

                // The access token must be obtained first, because it is the bearer credential for
                // the GenerateToken call.
                string accessToken = await GetAccessTokenForPowerBIAsync(tvtParams);
                AjouteDebug("GenerateEmbedTokenForPowerBi accessToken received");
                string embedTokenJson = await GenerateEmbedTokenForPowerBIAsync(accessToken, groupId, reportId);
                tvtParams.command1 = "OK";

                tvtParams.command2 = embedTokenJson;
                AjouteDebug("GenerateEmbedTokenForPowerBi embedToken received");
            }
            catch (Exception ex)
            {
                tvtParams.command1 = "Error : " + ex.Message;
            }
            return tvtParams;


        }

        /// <summary>
        /// // Get the access token to use to generate Embed Token
        /// </summary>
        /// <param name="tvtParams"></param>
        /// <returns></returns>
        private async Task<string> GetAccessTokenForPowerBIAsync(TVTAwesomiumParams tvtParams)
        {
            string tenantId = tvtParams.command1;
            string clientId = tvtParams.command2;
            string clientSecret = tvtParams.command3;
            string groupId = tvtParams.command4;
            string reportId = tvtParams.command5;

            // The authority is the tenant-specific v2.0 endpoint of the Microsoft identity
            // platform, so the token is issued by the tenant given in command1.
            string authority = $"https://login.microsoftonline.com/{tenantId}/v2.0";

            // Builds an MSAL confidential client for the client-credentials flow. A new instance
            // is built on each call, so its in-memory token cache does not carry over between
            // calls.
            var app = Microsoft.Identity.Client.ConfidentialClientApplicationBuilder.Create(clientId)
                .WithClientSecret(clientSecret)
                .WithAuthority(new Uri(authority))
                .Build();

            // The scope(s) for which the access token is requested
            // https://analysis.windows.net/powerbi/api/Tenant.ReadWrite.All    Permission to read the tenant information
            // https://analysis.windows.net/powerbi/api/Workspace.ReadWrite.All	Permission to read workspaces
            // https://analysis.windows.net/powerbi/api/Dataset.ReadWrite.All	Permission to read datasets
            string[] scopes = new string[] { "https://analysis.windows.net/powerbi/api/.default" };

            // The .default scope asks for the application permissions already granted to the app
            // registration for the Power BI API. AcquireTokenForClient is app-only, so no user
            // signs in.
            var result = await app.AcquireTokenForClient(scopes).ExecuteAsync();
            return result.AccessToken;
        }


        /// <summary>
        /// Generate Embed Token using the access token
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="groupId"></param>
        /// <param name="reportId"></param>
        /// <returns></returns>
        private async Task<string> GenerateEmbedTokenForPowerBIAsync(string accessToken, string groupId, string reportId)
        {
            // Targets the report-level GenerateToken endpoint within the workspace identified by
            // groupId.
            string generateTokenUrl = $"https://api.powerbi.com/v1.0/myorg/groups/{groupId}/reports/{reportId}/GenerateToken";

            // Requests a view-only embed token; allowSaveAs false prevents embedded users from
            // saving a copy of the report.
            var payload = new
            {
                accessLevel = "View",
                allowSaveAs = false // disable save a copy function for embed users
            };
            

            string jsonPayload = JsonConvert.SerializeObject(payload);
            var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

            // A new HttpClient carries the bearer token in its default Authorization header for
            // this single POST.
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                var response = await client.PostAsync(generateTokenUrl, content);
                var responseBody = await response.Content.ReadAsStringAsync();

                // A non-success status throws with both the status code and the response body in
                // the message. GenerateEmbedTokenForPowerBi catches it and returns that message in
                // command1.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Erreur lors de la génération du token : {response.StatusCode}\nDétails : {responseBody}");
                }

                // The body is returned as raw JSON text, without parsing.
                return responseBody;
            }
        }



        /// <summary>
        /// Sends the same request as the report variant, but to a dashboard's GenerateToken
        /// endpoint and with only accessLevel View in the payload. Errors throw the same way, and
        /// success returns the raw JSON body.
        /// </summary>
        private async Task<string> GenerateEmbedTokenForDashboardAsync(string accessToken, string groupId, string dashboardId)
        {
            string generateTokenUrl = $"https://api.powerbi.com/v1.0/myorg/groups/{groupId}/dashboards/{dashboardId}/GenerateToken";

            var payload = new
            {
                accessLevel = "View"
            };

            string jsonPayload = JsonConvert.SerializeObject(payload);
            var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                var response = await client.PostAsync(generateTokenUrl, content);
                var responseBody = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Erreur lors de la génération du token : {response.StatusCode}\nDétails : {responseBody}");
                }

                return responseBody;
            }
        }




        /// <summary>
        /// sauvegarde une image base 64 en image dans le local EVWS/misc/Databases
        /// appelé par Components/Controls/Misc/HttpUploadImage.vue et 
        /// par Components/Controls/Misc/HttpUploadVideo.vue
        /// </summary>
        /// <param name="v"></param>
        /// <param name="tvtParams"></param>
        private TVTAwesomiumParams saveBase64AsFile(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            // Writes a decoded base64 payload as a file inside an existing media item's folder:
            // command1 is the file name, command2 the base64 data and var2 the media item id. Each
            // rejection returns its own "bad parameters" suffix in command1, so the failing check
            // can be told apart from the response. A successful write sets OK.
            try
            {
                string filename = tvtParams.command1;
                string base64Image = tvtParams.command2;
                int newMediaItemID = tvtParams.var2;
                // An empty name or payload, or an id of zero or below, stops before any lookup.
                if (filename == "" || base64Image == "" || newMediaItemID <= 0)
                {
                    tvtParams.command1 = "Error: bad parameters";
                    return tvtParams;
                }
                // The lookup is made with the current company id alongside the item id.
                MediaItems mediaItem = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, newMediaItemID);
                if (mediaItem == null)
                {
                    tvtParams.command1 = "Error: bad parameters1";
                    return tvtParams;
                }
                // Only items outside the TVT_STANDARD directory type and of type 1 or 5 are
                // accepted.
                if (mediaItem.dirType == (int)TVT.MEDIAITEM_DIRECTORY.TVT_STANDARD || (mediaItem.type != 1 && mediaItem.type != 5))
                {
                    tvtParams.command1 = "Error: bad parameters2";
                    return tvtParams;
                }

                // type becomes 5 for type-5 items and 0 otherwise; it is the kind passed to the
                // access check below.
                int type = 0;
                if (mediaItem.type == 5) type = 5;

                string name = getFullMediaItemName1(v, newMediaItemID, "");
                // Trailing backslashes are removed so the name joins the base folder with a single
                // separator.
                name = name.TrimEnd(new char[] { '\\' });

                AjouteDebug("saveBase64AsFile name=" + name + " type=" + mediaItem.type);
                // A null result from verifyIfUserCanAccessMedia means the current user may not use
                // this item's name, so nothing is written.
                if (verifyIfUserCanAccessMedia(v, name, type, true, null, false) == null)
                {
                    tvtParams.command1 = "Error: bad parameters3";
                    return tvtParams;
                }
                // Files go under misc\Databases unless the item has the video type, which uses the
                // videos folder instead.
                string baseDir = mediasDir + "\\misc\\Databases\\" + name;
                if (mediaItem.type == (int)TVT.MEDIAITEM_TYPE.TVT_MEDIA_VIDEO)
                    baseDir = mediasDir + "\\videos\\" + name;
                string destFile = baseDir + "\\" + filename;
                destFile = sanitizeFilename(destFile);

                // Both paths are normalised with Path.GetFullPath, and the base gets exactly one
                // trailing backslash. With base C:\m\misc\Databases\A\ and file name ..\B\x.png,
                // the destination resolves to C:\m\misc\Databases\B\x.png, which fails the prefix
                // test. The length test rejects a destination no longer than the base itself. The
                // comparison ignores case, as Windows paths do.
                string fullBaseDir = Path.GetFullPath(sanitizeFilename(baseDir + "\\")).TrimEnd(new char[] { '\\' }) + "\\";
                string fullDestFile = Path.GetFullPath(destFile);
                if (!fullDestFile.StartsWith(fullBaseDir, StringComparison.OrdinalIgnoreCase) || fullDestFile.Length <= fullBaseDir.Length)
                {
                    tvtParams.command1 = "Error: bad parameters4";
                    return tvtParams;
                }
                // The normalised path, not the raw joined one, is what gets written.
                destFile = fullDestFile;

                AjouteDebug("saveBase64AsFile dest="+ destFile);
                // Any missing folders on the way to the destination are created before writing.
                creeTousDirectory(destFile);
                byte[] imageBytes = null;
                // Invalid base64 throws FormatException, which the catch turns into an "Error:
                // Exception" reply. WriteAllBytes overwrites an existing file with the same name.
                imageBytes = System.Convert.FromBase64String(base64Image);
                if ( imageBytes != null)
                {
                    System.IO.File.WriteAllBytes(destFile, imageBytes);
                    AjouteDebug("saveBase64AsFile imageBytes.Length=" + imageBytes.Length);
                    tvtParams.command1 = "OK";
                }
                else tvtParams.command1 = "Error: Unknown error";
            }
            catch(Exception ex)
            {
                tvtParams.command1 = "Error: Exception "+ex.Message;
            }
            return tvtParams;
        }


        /// <summary>
        /// traitement des appels ajax envoyé par http post venant du serveur
        /// </summary>
        /// <param name="tvtParams"></param>
        /// <returns></returns>
        [Authorize, HttpPost]
        public TVTAwesomiumParams genericCommand2(TVTAwesomiumParams tvtParams)
        {
            // Applies the same caller and trimming checks as genericCommand, but only code 85 is
            // accepted; any other code returns null.
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;

            if (tvtParams == null)
            {
                AjouteDebug("genericCommand2: tvtParam=null");
                return null;
            }
            if (tvtParams.command1 != null && tvtParams.command1 != "") tvtParams.command1 = tvtParams.command1.Trim();
            if (tvtParams.command2 != null && tvtParams.command2 != "") tvtParams.command2 = tvtParams.command2.Trim();
            if (tvtParams.command3 != null && tvtParams.command3 != "") tvtParams.command3 = tvtParams.command3.Trim();
            if (tvtParams.command4 != null && tvtParams.command4 != "") tvtParams.command4 = tvtParams.command4.Trim();
            switch (tvtParams.com)
            {
                
                case 85:
                    return norvanixExportDatas(v, tvtParams);

            }
            return null;

        }

        /// <summary>
        /// change dans ce fichier txt la ligne generalSwitchOff= pour switch a 1 ou a 0
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="mode">1: switch on, 0: switch off</param>
        private void modifieFlagTXT(myViewBag v, string filename, int mode)
        {
            // Reads the whole file as UTF-8 and edits only the generalSwitchOff entry: mode 1 aims
            // for generalSwitchOff=1, and any other mode for generalSwitchOff=0. A missing file is
            // logged and left alone, and a file that reads as empty is not touched. Exceptions are
            // logged and swallowed, so the caller gets no sign of failure.
            try
            {
                if (!System.IO.File.Exists(filename))
                {
                    AjouteDebug("modifieFlagTXT " + filename + " doesn't exist!!");
                    return;
                }

                // on modifie le fichier globalSwitchOff
                System.IO.StreamReader fileR = new System.IO.StreamReader(filename, Encoding.UTF8);
                string text = fileR.ReadToEnd();
                fileR.Close();
                fileR.Dispose();
                if (text != "")
                {
                    System.IO.StreamWriter fileW;
                    if (mode == 1)
                    {
                        // When the key is present and =1 already appears, nothing is written.
                        // Otherwise every generalSwitchOff=0 becomes generalSwitchOff=1 and the
                        // whole file is rewritten; a key with any other value stays as it is.
                        if (text.Contains("generalSwitchOff="))
                        {
                            if (text.Contains("generalSwitchOff=1"))
                            {
                                AjouteDebug("modifieFlagTXT " + filename + " allready set");
                                return;
                            }
                            //on remplace 
                            text = text.Replace("generalSwitchOff=0", "generalSwitchOff=1");
                            // CreateText truncates the file, so the full edited text has to be
                            // written back.
                            fileW = System.IO.File.CreateText(filename);
                            fileW.Write(text);
                            fileW.Flush();
                            fileW.Close();
                            AjouteDebug("modifieFlagTXT " + filename + " replace 0 by 1");
                        }
                        else
                        {
                            // on rajoute
                            AjouteDebug("modifieFlagTXT  " + filename + " ajoute generalSwitchOff=1");
                            // When the key is absent, text is reassigned to just the new entry and
                            // appended as a line, leaving the existing content as it was.
                            text = "generalSwitchOff=1";
                            fileW = System.IO.File.AppendText(filename);
                            fileW.WriteLine(text);
                            fileW.Flush();
                            fileW.Close();
                        }

                    }
                    else
                    {
                        // Mirrors the branch above: an existing =0 means no write; otherwise =1
                        // becomes =0 and the file is rewritten. A missing key gets
                        // generalSwitchOff=0 appended.
                        if (text.Contains("generalSwitchOff="))
                        {
                            if (text.Contains("generalSwitchOff=0"))
                            {
                                AjouteDebug("modifieFlagTXT " + filename + " allready cleard");
                                return;
                            }
                            //on remplace 
                            text = text.Replace("generalSwitchOff=1", "generalSwitchOff=0");
                            fileW = System.IO.File.CreateText(filename);
                            fileW.Write(text);
                            fileW.Flush();
                            fileW.Close();

                            AjouteDebug("modifieFlagTXT " + filename + " replace 1 by 0");
                        }
                        else
                        {
                            // on rajoute
                            AjouteDebug("modifieFlagTXT  " + filename + " ajoute generalSwitchOff=0");
                            text = "generalSwitchOff=0";
                            fileW = System.IO.File.AppendText(filename);
                            fileW.WriteLine(text);
                            fileW.Flush();
                            fileW.Close();
                        }
                    }
                }
            }
            catch (Exception except)
            {
                AjouteDebug("modifieFlagTXT Exception error:" + except.Message);
            }

        }

    }
}
