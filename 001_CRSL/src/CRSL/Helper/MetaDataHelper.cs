using CRSL.Helper.Artifacts;
using CRSL.Helper.ControllerHelper.AppLifeCycleControllerHelper;
using CRSL.Helper.Services;
using CRSL.Models;

namespace CRSL.Helper
{
    /// <summary>
    /// The local metadata store: the workbook at AppConstants.ExcelDepPath, read and written
    /// through ExcelHelper.
    /// </summary>
    public static class MetaDataHelper
    {
        /// <summary>
        /// The stored entries, or an empty list when the store does not exist yet.
        /// </summary>
        public static List<CRSLMetaDataInfo> FetchCRSLMetaDataInfo()
        {
            if (!File.Exists(AppConstants.ExcelDepPath))
                return new List<CRSLMetaDataInfo>();

            return ExcelHelper.DeserializeFromExcel(AppConstants.ExcelDepPath);
        }

        public static void SerializeToExcel(List<CRSLMetaDataInfo> metadataList)
        {
            FileHandler.HandleDirectory(Path.GetDirectoryName(AppConstants.ExcelDepPath)!, false);
            ExcelHelper.SerializeToExcel(metadataList, AppConstants.ExcelDepPath);
        }

        /// <summary>
        /// Sets each entry's installed and running state from the installed applications and
        /// writes the store back. An application matches an entry when its version is the
        /// entry's SWVersion and its name holds the AppMode or one of the old executable names.
        /// </summary>
        public static void UpdateCRSLMetaDataFromApplicationInfos()
        {
            var metadata = FetchCRSLMetaDataInfo();
            var installedApps = AppInfoCollector.GetInstalledApplications(AppConstants.publisherFilters);

            foreach (var entry in metadata)
            {
                var appManager = new AppManager { AppName = entry.AppMode, SoftwareVersion = entry.SWVersion };
                var app = installedApps.FirstOrDefault(a => a.Version == entry.SWVersion &&
                    (a.Name!.Contains(entry.AppMode!) || HelperForActions.FetchVerifyOverOLDApplicationEXENames(appManager, a)));

                entry.ApplicationInstalled = app != null;
                entry.ApplicationRunning = app?.IsRunning ?? false;
            }

            SerializeToExcel(metadata);
        }

        /// <summary>
        /// The local installer path (ActualEXEPath) when local, else the download URL
        /// (InstallerPath), of the entry with that AppMode and SWVersion; "" when there is none.
        /// </summary>
        public static string GetInstallerPathValue(string appName, string version, bool local)
        {
            var entry = FetchCRSLMetaDataInfo().Find(x => x.AppMode == appName && x.SWVersion == version);
            if (entry == null)
                return string.Empty;

            return (local ? entry.ActualEXEPath : entry.InstallerPath) ?? string.Empty;
        }

        public static void UpdateActualInstallerPath(string appName, string version, string actualExePath)
        {
            var metadata = FetchCRSLMetaDataInfo();
            var entry = metadata.Find(x => x.AppMode == appName && x.SWVersion == version);
            if (entry == null)
                return;

            entry.ActualEXEPath = actualExePath;
            SerializeToExcel(metadata);
        }

        public static string GetAppHWType(string version)
        {
            return FetchCRSLMetaDataInfo().Find(x => x.SWVersion == version)?.AppHWType ?? string.Empty;
        }
    }
}
