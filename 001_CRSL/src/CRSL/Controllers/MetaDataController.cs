/*
 * Serves the client's metadata through a GET endpoint. The endpoint syncs from the cloud when the
 * shared network flag is set, refreshes and reads back the stored metadata, and clears executable
 * paths that are not in the executables folder. It then saves the list, logs statistics, and
 * returns the list filtered by access key together with the update and network flags.
 */
using CRSL.Helper.Artifacts;
using CRSL.Helper.Services;
using CRSL.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CRSL.Controllers
{
    public class MetaDataController : Controller
    {
        private readonly SellaLix.Helper.Services.CloudService _cloudSyncService;

        public MetaDataController(SellaLix.Helper.Services.CloudService cloudSyncService)
        {
            _cloudSyncService = cloudSyncService;
        }

        /// <summary>
        /// Without connectivity the cloud sync is skipped and IsUpdateAvailable stays false; the
        /// network flag is returned as read, so the client can tell the two cases apart. Any
        /// exception is logged and becomes a 500 with fixed text.
        /// </summary>
        [HttpGet("metadata")]
        public async Task<ActionResult<MetaDataResponse>> GetMetaData()
        {
            try
            {
                bool isConnected = CRSL.Helper.NetworkStatusCheck.IsConnectedStatus;
                bool isUpdateAvailable = false;

                if (isConnected)
                {
                    isUpdateAvailable = await _cloudSyncService.SyncDataFromCloudAsync();
                }
                else
                {
                    // Skip cloud sync due to no internet connectivity
                }
                // Runs before the fetch below, so the returned list reflects this refresh.
                Helper.MetaDataHelper.UpdateCRSLMetaDataFromApplicationInfos();

                var metadata = Helper.MetaDataHelper.FetchCRSLMetaDataInfo();
                // Validate and update ActualEXEPath for each metadata entry
               
                if (Directory.Exists(AppConstants.ExecutableFilesPath))
                {
                    // Lists only .exe files directly in the folder, as full paths built from
                    // ExecutableFilesPath.
                    var exeFilePaths = Directory.GetFiles(AppConstants.ExecutableFilesPath, "*.exe").ToList();
                    foreach (var meta in metadata)
                    {
                        // Compared as whole path strings, ignoring case:
                        // BaseDir\ExecutableFiles\Tool.exe matches
                        // basedir\executablefiles\tool.exe, but the same file written another way
                        // does not. A null path never matches, so such entries are cleared to an
                        // empty string.
                        if (!exeFilePaths.Contains(meta.ActualEXEPath, StringComparer.OrdinalIgnoreCase))
                        {
                            meta.ActualEXEPath = "";
                        }
                    }
                    // Saved only when the folder exists; if it is missing, no paths are cleared
                    // and nothing is written here.
                    Helper.MetaDataHelper.SerializeToExcel(metadata);
                }

                // Statistics cover the full list, before the access-key filter below narrows it.
                var metadataStats = Helper.MetaDataStatsHelper.CalculateStatistics(metadata);
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, "Metadata Statistics at Client- " + metadataStats.ToString(), SerilogLogTypes.Information);
                
                metadata = Helper.ControllerHelper.AppLifeCycleControllerHelper.HelperForActions.FilterMetadataByAccessKey(metadata);
                return Ok(new MetaDataResponse
                {
                    IsUpdateAvailable = isUpdateAvailable,
                    IsNetworkAvailable = isConnected,
                    MetadataDetails = metadata
                });
            }
            catch (Exception ex)
            {
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, ex.ToString(), SerilogLogTypes.Error);
                return StatusCode(500, "An error occurred while retrieving metadata.");
            }
        }

        [HttpPut("metadata")]
        public IActionResult PutMetaData()
        {
            try
            {
               

                return Ok("Metadata updated successfully.");

            }
            catch (Exception ex)
            {
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, ex.ToString(), SerilogLogTypes.Error);
                return StatusCode(500, "An error occurred while updating metadata.");
            }
        }
    }
}
