using CRSL.Helper;
using CRSL.Helper.Artifacts;
using CRSL.Helper.Services;
using CRSL.Models;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Download;
using Google.Apis.Drive.v3;
using Google.Apis.Services;

namespace SellaLix.Helper.Services
{
    /// <summary>
    /// Keeps the local metadata store in step with the master metadata kept on Google Drive.
    /// </summary>
    public class CloudService
    {
        /// <summary>
        /// Downloads the master and the updater workbooks, merges the master into the local store
        /// and tells whether the newest launcher release differs from the installed one. Without a
        /// credential file, or when a download fails, the store stays as it was and the answer is
        /// false.
        /// </summary>
        public async Task<bool> SyncDataFromCloudAsync()
        {
            if (!File.Exists(AppConstants.CredFilePath))
            {
                Console.Out.WriteLineWithTimestamp($"Cloud sync skipped: no credential file at {AppConstants.CredFilePath}", SerilogLogTypes.Warning);
                return false;
            }

            try
            {
                Directory.CreateDirectory(AppConstants.MasterMetadataPath);
                string masterPath = Path.Combine(AppConstants.MasterMetadataPath, AppConstants.MetaDataFileName);
                string updaterPath = Path.Combine(AppConstants.MasterMetadataPath, AppConstants.UpdaterMetadataFileName);
                string masterFileId = AppConstants.IsDevTest ? AppConstants.OneDriveLauncherFileId_Dev : AppConstants.OneDriveLauncherFileId;

                using (var driveService = CreateDriveService())
                {
                    await DownloadDriveFileAsync(driveService, masterFileId, masterPath);
                    await DownloadDriveFileAsync(driveService, AppConstants.OneDriveLauncherFileId_AutoUpdate, updaterPath);
                }

                MergeMasterIntoLocal(ExcelHelper.DeserializeFromExcel(masterPath));

                string? latestVersion = ExcelHelper.ReadInstallerMetadataInfoFromExcel(updaterPath).LastOrDefault()?.ReleaseVersion;
                return !string.IsNullOrEmpty(latestVersion) && latestVersion != AppInfoCollector.GetInstalledProductVersion();
            }
            catch (Exception ex)
            {
                Console.Out.WriteLineWithTimestamp("Cloud sync failed: " + ex.Message, SerilogLogTypes.Error);
                return false;
            }
        }

        /// <summary>
        /// A Drive client signed in with the service account at AppConstants.CredFilePath.
        /// </summary>
        internal static DriveService CreateDriveService()
        {
            var credential = CredentialFactory.FromFile<ServiceAccountCredential>(AppConstants.CredFilePath).ToGoogleCredential().CreateScoped(DriveService.Scope.DriveReadonly);
            return new DriveService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credential,
                BaseUri = string.IsNullOrEmpty(AppConstants.DriveApiBaseUri) ? null : AppConstants.DriveApiBaseUri
            });
        }

        /// <summary>
        /// Saves the Drive file at destinationPath. Throws when the download fails.
        /// </summary>
        internal static async Task DownloadDriveFileAsync(DriveService driveService, string fileId, string destinationPath)
        {
            using var stream = new MemoryStream();
            var progress = await driveService.Files.Get(fileId).DownloadAsync(stream);
            if (progress.Status != DownloadStatus.Completed)
                throw progress.Exception ?? new IOException($"Download of Drive file {fileId} did not complete.");

            await File.WriteAllBytesAsync(destinationPath, stream.ToArray());
        }

        /// <summary>
        /// Master entries keep the local installed and running state and local installer path of
        /// the same app (same AppMode and SWVersion). A local entry that the master no longer
        /// lists stays only while installed, marked as removable. An installed entry has an update
        /// when the master holds a higher SWVersion of its AppMode.
        /// </summary>
        private static void MergeMasterIntoLocal(List<CRSLMetaDataInfo> master)
        {
            var local = MetaDataHelper.FetchCRSLMetaDataInfo();
            var merged = new List<CRSLMetaDataInfo>();

            foreach (var entry in master)
            {
                var localEntry = local.Find(l => IsSameApp(l, entry));
                if (localEntry != null)
                {
                    entry.ApplicationInstalled = localEntry.ApplicationInstalled;
                    entry.ApplicationRunning = localEntry.ApplicationRunning;
                    entry.ActualEXEPath = localEntry.ActualEXEPath;
                }
                merged.Add(entry);
            }

            foreach (var localEntry in local.Where(l => l.ApplicationInstalled && !master.Any(m => IsSameApp(m, l))))
            {
                localEntry.CanRemoveFromMetaData = true;
                merged.Add(localEntry);
            }

            foreach (var entry in merged.Where(e => e.ApplicationInstalled))
            {
                entry.IsUpdateAvailable = master.Any(m => m.AppMode == entry.AppMode && CompareVersions(m.SWVersion, entry.SWVersion) > 0);
            }

            MetaDataHelper.SerializeToExcel(merged);
        }

        private static bool IsSameApp(CRSLMetaDataInfo a, CRSLMetaDataInfo b) => a.AppMode == b.AppMode && a.SWVersion == b.SWVersion;

        private static int CompareVersions(string? a, string? b)
        {
            return Version.TryParse(a?.TrimStart('V', 'v'), out var versionA) && Version.TryParse(b?.TrimStart('V', 'v'), out var versionB)
                ? versionA.CompareTo(versionB)
                : string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
