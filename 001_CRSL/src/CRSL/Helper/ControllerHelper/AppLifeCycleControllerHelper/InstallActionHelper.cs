using System.Text.RegularExpressions;
using CRSL.Helper;
using CRSL.Helper.Artifacts;
using CRSL.Helper.Services;
using CRSL.Models;
using SellaLix.Helper;
using SellaLix.Helper.Services;
using Microsoft.AspNetCore.Mvc;

namespace CRSL.Helper.ControllerHelper.AppLifeCycleControllerHelper
{
    /// <summary>
    /// Represents a helper class used in an action to handle installation operations.
    /// </summary>
    public class InstallActionHelper : Controller
    {
        readonly HubspotUploadHelper _uploadHelper;
        readonly HubspotDownloadHelper _downloadHelper;
        public bool proceedInstallAction = false;
        public InstallActionHelper()
        {
            _uploadHelper = new HubspotUploadHelper();
            _downloadHelper = new HubspotDownloadHelper();
        }

        /// <summary>
        /// Method to handle the installation action.
        /// </summary>
        /// <param name="appManager">The AppManager instance containing installation information.</param>
        /// <returns>An ActionResult representing the outcome of the installation action.</returns>
        public ActionResult HandleInstallAction(AppManager appManager)
        {
            ActionResult result = Ok();
            bool validDownLoadInstall = false;
            List<CRSLMetaDataInfo> installMetadataList = MetaDataHelper.FetchCRSLMetaDataInfo();

            // The false lookup gives the download URL and the true lookup gives the local
            // installer path. An empty or whitespace local path means no installer is on disk yet.
            string packageUrl = MetaDataHelper.GetInstallerPathValue(appManager.AppName, appManager.SoftwareVersion, false);
            string packageLocation = MetaDataHelper.GetInstallerPathValue(appManager.AppName, appManager.SoftwareVersion, true);

            // With a local installer present, the similar-app check runs here and the download is
            // skipped.
            if (!string.IsNullOrWhiteSpace(packageLocation))
            {
                //check similar applications installed in the system
                if (HelperForActions.VerifySimilarAppMode(appManager, out List<ApplicationInfo> similarInstalledApps))
                {
                    return GetSimilarAppInstalledResponse(similarInstalledApps, appManager);
                }
                else
                {
                    validDownLoadInstall = true; // if local_installer.path is available, no need to download the application
                }
            }
               
            var connected = NetworkStatusCheck.IsConnectedStatus;
            // When offline with no local installer, the else branch sets the no-connection
            // response. The similar-app check is repeated here because the first one ran only when
            // a local path existed.
            if (connected && !validDownLoadInstall) // connected to the internet and no local installer path is available
            {
                //check similar applications installed in the system
                if (HelperForActions.VerifySimilarAppMode(appManager, out List<ApplicationInfo> similarInstalledApps))
                {
                    return GetSimilarAppInstalledResponse(similarInstalledApps, appManager);
                }

                // Blocks the request thread on the async download. The second item is the path of
                // the expected .exe inside the extracted folder.
                var (success, extractedPath) = InstallAfterDownload(packageUrl).GetAwaiter().GetResult();


                //fill local installer path value in the metadata store
                if (success)
                    MetaDataHelper.UpdateActualInstallerPath(appManager.AppName, appManager.SoftwareVersion, extractedPath);

                // Set even when the download failed. The install step then finds no stored path
                // and returns the manual-install message.
                validDownLoadInstall = true;
            }
            else
            {
                if (validDownLoadInstall){}
                else
                    result = Ok(new { Success = false, Message = "error", Image = "No Internet Connection", Title = "Please check your network connection and try again.", Color = "#3085d6", BtnLabel = "OK" });
            }

            if (validDownLoadInstall)
            {
                try
                {
                    proceedInstallAction = true;

                    if (proceedInstallAction)
                    {
                        // Read again because the download branch may have just stored a path that
                        // the value read before it lacks.
                        packageLocation = MetaDataHelper.GetInstallerPathValue(appManager.AppName, appManager.SoftwareVersion, true); //update new path
                        if (packageLocation == string.Empty)
                        {
                            Console.Out.WriteLineWithTimestamp("Application Installation Error, Install the Application Manually", SerilogLogTypes.Information);
                            result = Ok(new { Success = false, Message = "Application installation failed. Please install the application manually" });
                        }
                        else
                        {
                            if (AppLifecycleManager.InstallApplication(packageLocation))
                            {
                                Console.Out.WriteLineWithTimestamp("Application Installed", SerilogLogTypes.Information);
                                result = Ok(new { Success = true, Message = "Application Installed Successfully" });
                                // Metadata is refreshed only after a successful install, so the
                                // stored installed state follows the machine.
                                MetaDataHelper.UpdateCRSLMetaDataFromApplicationInfos();
                            }
                            else
                            {
                                Console.Out.WriteLineWithTimestamp("Application Installation Error", SerilogLogTypes.Information);
                                result = Ok(new { Success = false, Message = "Application Installation Error" });
                            }
                        }
                    }
                    else
                    {
                        Console.Out.WriteLineWithTimestamp("Application Installation Error", SerilogLogTypes.Information);
                        result = Ok(new { Success = false, Message = "Application Installation Error" });
                    }
                }
                catch (Exception ex)
                {
                    Console.Out.WriteLineWithTimestamp(ex.ToString(), SerilogLogTypes.Error);
                    result = Ok(new { Success = false, Message = "Application Installation Error" });
                }
            }

            return result;
        }

        /// <summary>
        /// Process to uninstall the installed application which is similar to to existing application. Reterive the uninstaller path from metadata and launch the unistallation.
        /// </summary>
        /// <param name="appManager"></param>
        /// <returns></returns>
        static bool UninstallProcessForSimilarAppMode(AppManager appManager)
        {
            bool response = false;
            try
            {
                 bool uninstallSuccess = false;
                if (uninstallSuccess)
                {
                    var uninstallResult = new UninstallActionHelper().HandleUninstallAction(appManager);

                    if (uninstallResult is OkObjectResult okObjectResult && (bool)(((dynamic)okObjectResult.Value)?.Success ?? false))
                    {
                        response = true;
                    }else
                        response = false;
                }
                else
                    response = false;
            }
            catch (Exception ex)
            {
                Console.Out.WriteLineWithTimestamp(ex.ToString(), SerilogLogTypes.Error);
            }
            return response;
        }

        /// <summary>
        /// Downloads a file from the specified URL, extracts it if it's a ZIP file, and processes the extracted content.
        /// </summary>
        /// <param name="executableUrl">The URL of the file to be downloaded</param>
        /// <returns>
        /// A tuple containing:
        /// - bool: Indicates if the installation was successful (true) or not (false).
        /// - string: Returns the extracted folder path if successful, otherwise an empty string.
        /// </returns>

        public async Task<(bool, string)> InstallAfterDownload(string executableUrl)
        {
            // Takes the first run of non-slash characters ending in .zip, e.g.
            // ".../pkg/Tool_1.2.zip" gives "Tool_1.2.zip". With no match the name is empty and
            // filePath equals the folder path.
            string zipFileName = Regex.Match(executableUrl, @"[^/]+\.zip").Value;
            bool result = false;
            string extractedPath = "";

            try
            {
                // Ensure directory exists
                if (!Directory.Exists(AppConstants.ExecutableFilesPath))
                {
                    Directory.CreateDirectory(AppConstants.ExecutableFilesPath);
                }

                // Define the local path where the file will be saved
                string filePath = Path.Combine(AppConstants.ExecutableFilesPath, zipFileName);

                //Check Disk Space Before Downloading
                if (!HubspotDownloadHelper.HasEnoughDiskSpace(executableUrl, AppConstants.ExecutableFilesPath))
                {
                    // Each failure path below sets the static popup text and flag, then returns
                    // (false, "").
                    AppConstants.popupMessage = "Download failed due to low disk space. Please free up some storage and try again..";
                    AppConstants.enablePopup = true;
                    Console.Out.WriteLineWithTimestamp("Error: Download failed due to low disk space. Please free up some storage and try again.", SerilogLogTypes.Error);
                    return (false, "");
                }

                Console.Out.WriteLineWithTimestamp($"Downloading file from {executableUrl}...", SerilogLogTypes.Information);

                // Download the file
                result = await HubspotDownloadHelper.DownloadFileAsync(executableUrl, filePath);

                if (!result)
                {
                    AppConstants.popupMessage = "Unable to download the file. Please attempt the download again.";
                    AppConstants.enablePopup = true;
                    return (false, "");
                }
                Console.Out.WriteLineWithTimestamp($"File successfully downloaded to {filePath}", SerilogLogTypes.Information);

                // Extract the ZIP file
                extractedPath = await HubspotDownloadHelper.ExtractZipFileAsync(filePath);

                if (string.IsNullOrEmpty(extractedPath))
                {
                    AppConstants.popupMessage = "Failed to extract the downloaded file. Please try again.";
                    AppConstants.enablePopup = true;
                    Console.Out.WriteLineWithTimestamp("Error: Failed to extract the ZIP file", SerilogLogTypes.Error);
                    return (false, "");
                }


                Console.Out.WriteLineWithTimestamp($"File successfully extracted to: {extractedPath}", SerilogLogTypes.Information);

                // Get fileName dynamically 
                string fileName = Regex.Match(executableUrl, @"[^/\\]+\.zip", RegexOptions.IgnoreCase).Value;

                // Get directory path of filePath 
                string directoryPath = Path.GetDirectoryName(filePath);
                if (string.IsNullOrEmpty(directoryPath))
                {
                    Console.Out.WriteLineWithTimestamp("Error: Could not determine directory path for ZIP file", SerilogLogTypes.Error);
                    return (false, "");
                }

                // Construct full path of ZIP file to be deleted
                string zipFilePath = Path.Combine(directoryPath, fileName);

                // Delete the ZIP file
                var source = new FileInfo(zipFilePath);
                // The archive is removed once extracted; if the file is already gone, this step
                // does nothing.
                if (source.Exists)
                    source.Delete();

                // Construct expected .exe filename based on zipFileName
                string exeFileName = Path.ChangeExtension(fileName, ".exe");

                // The archive must contain an executable with its own base name, e.g.
                // "Tool_1.2.zip" extracted to folder X gives "X/Tool_1.2.exe".
                if (!string.IsNullOrWhiteSpace(extractedPath))
                    extractedPath = Path.Combine(extractedPath, exeFileName);

            }
            catch (Exception ex)
            {
                // On an exception the flag is false while extractedPath may already be set, so
                // callers must check the flag first.
                Console.Out.WriteLineWithTimestamp($"An error occurred: {ex.Message}", SerilogLogTypes.Information);
                result = false;
            }
            return (result, extractedPath);
        }

        /// <summary>
        /// Formats a version string by ensuring it starts with "V" and trimming whitespace.
        /// Example: "v1.4.2" becomes "V1.4.2"
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private string FormatVersion(string version)
        {
            try
            {
                // Blank input or "unknown" in any case maps to the literal "unknown", which
                // GetSimilarAppInstalledResponse compares against.
                if (string.IsNullOrWhiteSpace(version) || string.Equals(version.Trim(), "unknown", StringComparison.OrdinalIgnoreCase))
                {
                    return "unknown";
                }

                string trimmed = version.Trim();

                // Only a leading v is replaced, e.g. " v1.4.2 " gives "V1.4.2" and "2.0" gives
                // "V2.0".
                if (trimmed.StartsWith("v", StringComparison.OrdinalIgnoreCase))
                {
                    return "V" + trimmed.Substring(1);
                }

                return "V" + trimmed;
            }
            catch (Exception ex)
            {
                Console.Out.WriteLineWithTimestamp(ex.ToString(), SerilogLogTypes.Error);
                return "unknown";
            }
        }

        /// <summary>
        /// Retrieves the response for a similar application that is already installed.
        /// </summary>
        /// <param name="similarApps">The list of similar installed applications.</param>
        /// <param name="appManager">The application manager instance containing metadata about the new version being installed.</param>
        /// <returns>An ActionResult representing a failure message indicating the presence of an existing installation.</returns>
        private ActionResult GetSimilarAppInstalledResponse(List<ApplicationInfo> similarApps, AppManager appManager)
        {
            try
            {
                Console.Out.WriteLineWithTimestamp("Application Installation Error", SerilogLogTypes.Information);
                // Only the first similar app is reported, and VerifySimilarAppMode never returns
                // more than one. A null entry or version becomes "unknown".
                string existingVersion = FormatVersion(similarApps.Count > 0 ? similarApps[0]?.Version : null);
                string installingVersion = FormatVersion(appManager?.SoftwareVersion);

                // The wording depends on FormatVersion's exact "unknown" value, so the two must
                // change together.
                string message = existingVersion == "unknown"
                    ? $"An existing version of this software is already installed in this setup. Please uninstall it before attempting to install {installingVersion}."
                    : $"Software version {existingVersion} is already installed in this setup. Please uninstall {existingVersion} before attempting to install {installingVersion}.";

                return Ok(new { Success = false, Message = message });
            }
            catch (Exception ex)
            {
                Console.Out.WriteLineWithTimestamp(ex.ToString(), SerilogLogTypes.Error);
                return Ok(new { Success = false, Message = $"An error occurred while generating the installation error response." });
            }
        }
    }
}
