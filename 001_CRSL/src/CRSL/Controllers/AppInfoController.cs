/*
 * Serves three client endpoints: one reports the shared network flag, one runs a scan of installed
 * applications filtered by publisher, and one performs a self-update. The update reads the updater
 * spreadsheet and downloads the installer named by its last row. When the installed version also
 * has a row, it downloads that version's installer too. It then launches the updater executable
 * elevated, passing both installer paths, the product code and the installed exe path. Progress is
 * written to the static DownloadStatusStore, and each handler catches its own exceptions,
 * answering with false or a 500.
 */
using CRSL.Helper.Artifacts;
using CRSL.Helper.Services;
using CRSL.Models;
using Google.Apis.Drive.v3.Data;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;


namespace CRSL.Controllers
{
    public class AppInfoController : Controller
    {
        private readonly SellaLix.Helper.Services.CloudService _cloudService;

        public AppInfoController(SellaLix.Helper.Services.CloudService cloudService)
        {
            _cloudService = cloudService;
        }
        /// <summary>
        /// Returns the current value of the static NetworkStatusCheck flag and logs it; this action
        /// does not probe the network itself. Any exception while reading or logging is logged and
        /// the result stays false, so to the caller a failure looks the same as being offline.
        /// </summary>
        [HttpGet("network-status")]
        public bool FetchNetworkStatus()
        {
            var isConnectedStatus = false;
            try
            {
                isConnectedStatus = Helper.NetworkStatusCheck.IsConnectedStatus;
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, $"Network Status: {isConnectedStatus}", SerilogLogTypes.Information);
            }
            catch (IOException ex)
            {
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, "IO error in FetchNetworkStatus: " + ex.Message, SerilogLogTypes.Error);
            }
            catch (UnauthorizedAccessException ex)
            {
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, "Access error in FetchNetworkStatus: " + ex.Message, SerilogLogTypes.Error);
            }
            catch (InvalidOperationException ex)
            {
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, "Invalid operation in FetchNetworkStatus: " + ex.Message, SerilogLogTypes.Error);
            }
            catch (Exception ex)
            {
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, "Unexpected error in FetchNetworkStatus: " + ex.Message, SerilogLogTypes.Error);
            }
            return isConnectedStatus;
        }

        /// <summary>
        /// Returns true once the installed-application scan finishes without throwing; whatever the
        /// scan produces is not returned, so the caller learns only that it ran. The publisher list
        /// from AppConstants is passed as its filter.
        /// </summary>
        [HttpGet("appinfo")]
        public bool FetchAppInfo()
        {
            var triggerResult = false;
            try
            {
                // An exception here skips the next line, so the result stays false.
                AppInfoCollector.GetInstalledApplications(AppConstants.publisherFilters);
                triggerResult = true;
            }
            catch (IOException ex)
            {
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, "IO error in FetchAppInfo: " + ex.Message, SerilogLogTypes.Error);
            }
            catch (UnauthorizedAccessException ex)
            {
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, "Access error in FetchAppInfo: " + ex.Message, SerilogLogTypes.Error);
            }
            catch (InvalidOperationException ex)
            {
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, "Invalid operation in FetchAppInfo: " + ex.Message, SerilogLogTypes.Error);
            }
            catch (Exception ex)
            {
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, "Unexpected error in FetchAppInfo: " + ex.Message, SerilogLogTypes.Error);
            }
            return triggerResult;
        }
        /// <summary>
        /// Runs the self-update in a fixed order: metadata checks, the latest installer download,
        /// an optional download of the installer for the installed version, the status update, the
        /// product code lookup, then the updater launch. Each early exit returns 500 with a JSON
        /// error field, except a missing product code, which returns 404. Success means only that
        /// the updater process was started; the method does not wait for it.
        /// </summary>
        [HttpPut("putAppUpdate")]
        public IActionResult PutAppUpdate()
        {
            try
            {
                // Each stays empty unless its download succeeds; when the installed version has no
                // row, localInstaller is still empty at launch and reaches the updater as an empty
                // quoted argument.
                var latestInstaller = string.Empty;
                var localInstaller = string.Empty;
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, "App update triggered.", SerilogLogTypes.Information);
                // Resolves to BaseDir\Meta Data\Master Meta Data\CRSL_updater_Metadata.xlsx.
                var metadataPath = Path.Combine(AppConstants.MasterMetadataPath, AppConstants.UpdaterMetadataFileName);
                if (!System.IO.File.Exists(metadataPath))
                    return StatusCode(500, new { error = "Updater metadata file not found." });

                // Rows come back in sheet order, and that order decides which row counts as latest
                // below.
                var updatersMetadata = Helper.ExcelHelper.ReadInstallerMetadataInfoFromExcel(metadataPath);
                if (updatersMetadata == null || updatersMetadata.Count == 0)
                    return StatusCode(500, new { error = "No update data found in metadata." });

                // The last row is taken as the newest release without comparing version strings,
                // so the sheet must list releases oldest first: for rows 1.0, 1.1 and 1.2, row 1.2
                // is chosen.
                var latest = updatersMetadata.Last();
                var latestVersion = latest.ReleaseVersion;
                // The row's DownloadLink is passed on as the download identifier; both it and the
                // version must be non-empty before anything is downloaded.
                var driveId = latest.DownloadLink;
                if (string.IsNullOrEmpty(driveId) || string.IsNullOrEmpty(latestVersion))
                    return StatusCode(500, new { error = "Invalid update metadata." });

                // Update the static property for initial status
                try
                {
                    // Set before the blocking download call, so the store shows downloading for as
                    // long as that call runs.
                    SellaLix.Helper.Services.PopupService.DownloadStatusStore.Status = "downloading";
                    SellaLix.Helper.Services.PopupService.DownloadStatusStore.Message = "Download in progress...";
                    // Downloads and extracts the latest installer under BaseDir and returns the
                    // path that the updater receives as its first argument. A failure here returns
                    // 500 straight from this inner block without writing to the log.
                    latestInstaller = AppInfoCollector.DownloadAndExtractInstaller(
                        driveId,
                        latestVersion,
                        AppConstants.BaseDir);
                }
                catch (IOException ex)
                {
                    return StatusCode(500, new { error = "IO error while downloading/extracting latest installer: " + ex.Message });
                }
                catch (UnauthorizedAccessException ex)
                {
                    return StatusCode(500, new { error = "Access error while downloading/extracting latest installer: " + ex.Message });
                }
                catch (FormatException ex)
                {
                    return StatusCode(500, new { error = "Format error while downloading/extracting latest installer: " + ex.Message });
                }
                catch (InvalidOperationException ex)
                {
                    return StatusCode(500, new { error = "Invalid operation while downloading/extracting latest installer: " + ex.Message });
                }
                catch (Exception ex)
                {
                    return StatusCode(500, new { error = "Unexpected error while downloading/extracting latest installer: " + ex.Message });
                }

                // The installed version is matched to a row by exact, case-sensitive string
                // equality, so a version written differently in the sheet finds no row. If the
                // installed version equals the last row's version, the same release is fetched a
                // second time.
                string localversion = AppInfoCollector.GetInstalledProductVersion();
                var latestJson = updatersMetadata.FirstOrDefault(x => x.ReleaseVersion == localversion);
                // With no matching row or an empty link, this block is skipped and the update goes
                // on with only the latest installer.
                if (latestJson != null && !string.IsNullOrEmpty(latestJson.DownloadLink))
                {
                    try
                    {
                        localInstaller = AppInfoCollector.DownloadAndExtractInstaller(
                            latestJson.DownloadLink,
                            localversion,
                            AppConstants.BaseDir);
                    }
                    catch (IOException ex)
                    {
                        // Each failure in this block sets the store to failed with the error text,
                        // then returns 500.
                        SellaLix.Helper.Services.PopupService.DownloadStatusStore.Status = "failed";
                        SellaLix.Helper.Services.PopupService.DownloadStatusStore.Message = "Download failed: IO error: " + ex.Message;
                        return StatusCode(500, new { error = "IO error while downloading/extracting local version installer: " + ex.Message });
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        SellaLix.Helper.Services.PopupService.DownloadStatusStore.Status = "failed";
                        SellaLix.Helper.Services.PopupService.DownloadStatusStore.Message = "Download failed: Access error: " + ex.Message;
                        return StatusCode(500, new { error = "Access error while downloading/extracting local version installer: " + ex.Message });
                    }
                    catch (FormatException ex)
                    {
                        SellaLix.Helper.Services.PopupService.DownloadStatusStore.Status = "failed";
                        SellaLix.Helper.Services.PopupService.DownloadStatusStore.Message = "Download failed: Format error: " + ex.Message;
                        return StatusCode(500, new { error = "Format error while downloading/extracting local version installer: " + ex.Message });
                    }
                    catch (InvalidOperationException ex)
                    {
                        SellaLix.Helper.Services.PopupService.DownloadStatusStore.Status = "failed";
                        SellaLix.Helper.Services.PopupService.DownloadStatusStore.Message = "Download failed: Invalid operation: " + ex.Message;
                        return StatusCode(500, new { error = "Invalid operation while downloading/extracting local version installer: " + ex.Message });
                    }
                    catch (Exception ex)
                    {
                        SellaLix.Helper.Services.PopupService.DownloadStatusStore.Status = "failed";
                        SellaLix.Helper.Services.PopupService.DownloadStatusStore.Message = "Download failed: Unexpected error: " + ex.Message;
                        return StatusCode(500, new { error = "Unexpected error while downloading/extracting local version installer: " + ex.Message });
                    }
                }
                // Mark as completed after both downloads
                SellaLix.Helper.Services.PopupService.DownloadStatusStore.Status = "completed";
                // Completed is recorded once both download steps are past; none of the steps after
                // this change the store.
                SellaLix.Helper.Services.PopupService.DownloadStatusStore.Message = "Download completed!";
                // The display name is tried first. Only a null result falls back to the base name,
                // and an empty string from either lookup ends in the 404 below.
                var productCode = AppInfoCollector.GetProductCodeByExactName(AppConstants.AppDisplayName)
                    ?? AppInfoCollector.GetProductCodeByExactName(AppConstants.AppBaseName);
                if (string.IsNullOrEmpty(productCode))
                    return NotFound(new { error = "ProductCode not found for the specified application." });

                // Four quoted arguments, in the order the updater receives them: latest installer
                // path, local installer path, product code, installed exe path. The quotes keep
                // paths with spaces as single arguments.
                var updaterArgs = $"\"{latestInstaller}\" \"{localInstaller}\" \"{productCode}\" \"{AppConstants.InstalledAppExePath}\"";
                // The runas verb with shell execute asks Windows for elevation; if the user
                // declines, Process.Start throws and the outer catch reports a 500.
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = AppConstants.AppUpdaterPath,
                    Arguments = updaterArgs,
                    Verb = "runas",
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                // The handle is released at once without waiting for exit, and the null check
                // covers Process.Start returning no process object.
                Process.Start(processStartInfo)?.Dispose();

                return Ok(new { error = "App update triggered successfully." });
            }
            catch (IOException ex)
            {
                // Catches anything the inner blocks did not, such as failures reading the sheet,
                // querying the installed version or starting the updater. It logs the error and
                // returns 500 with its message.
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, "IO error in PutAppUpdate: " + ex.Message, SerilogLogTypes.Error);
                return StatusCode(500, new { error = "IO error in PutAppUpdate: " + ex.Message });
            }
            catch (UnauthorizedAccessException ex)
            {
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, "Access error in PutAppUpdate: " + ex.Message, SerilogLogTypes.Error);
                return StatusCode(500, new { error = "Access error in PutAppUpdate: " + ex.Message });
            }
            catch (FormatException ex)
            {
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, "Format error in PutAppUpdate: " + ex.Message, SerilogLogTypes.Error);
                return StatusCode(500, new { error = "Format error in PutAppUpdate: " + ex.Message });
            }
            catch (InvalidOperationException ex)
            {
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, "Invalid operation in PutAppUpdate: " + ex.Message, SerilogLogTypes.Error);
                return StatusCode(500, new { error = "Invalid operation in PutAppUpdate: " + ex.Message });
            }
            catch (Exception ex)
            {
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, "Unexpected error in PutAppUpdate: " + ex.Message, SerilogLogTypes.Error);
                return StatusCode(500, new { error = "Unexpected error in PutAppUpdate: " + ex.Message });
            }
        }
    }
}
