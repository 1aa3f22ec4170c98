/*
 * Holds process-wide settings: fixed names, paths derived from an install base directory, name and
 * identifier lists, two writable popup fields, and values read from configuration. BaseDir and
 * InstalledAppExePath are resolved from the registry on first use and cached for the life of the
 * process. Every folder or file path property recomputes from BaseDir on each read. Initialize
 * must run before the configuration-backed properties return anything but their defaults. The
 * enums alongside give the numeric codes for lifecycle actions and log levels.
 */
using CRSL.Helper.Utils;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.IO;

namespace CRSL.Helper.Artifacts
{
    public static class AppConstants
    {
        public const string AppBaseName = "BRIVATRA Wireless Power Test Suite Launcher";
        public const string AppDisplayName = "Qi Wireless Power Test Suite Launcher";
        public const string ClientApplicationName = "Qi Wireless Power Test Suite Launcher Client";

        private static string ?_baseDir;
        private static string ?_installedAppExePath;

        public static string BaseDir
        {
            get
            {
                // Resolved once. The registry lookup receives GetSystemDrive as a delegate, and a
                // null result falls back to a folder under the system drive. Later registry
                // changes are not seen until the process restarts.
                if (_baseDir == null)
                {
                    _baseDir = RegistryHelper.GetBaseDirFromRegistry(AppBaseName, GetSystemDrive)
                              ?? Path.Combine(GetSystemDrive(), "BRIVATRA", AppBaseName);
                }
                return _baseDir;
            }
        }
        public static string InstalledAppExePath
        {
            get
            {
                // Checks the registry by display name, then by base name, and appends AppData plus
                // the exe name to the location found. With no location, or when not on Windows, it
                // uses the default folder under Program Files. The value is cached after the first
                // read.
                if (_installedAppExePath == null)
                {
                    // On Windows, try registry first
                    if (OperatingSystem.IsWindows())
                    {
                        var exeName = "BRIVATRA Wireless Power Test Suite Launcher.exe";
                        var installLocation = RegistryHelper.GetInstallLocationFromRegistry(AppDisplayName)
                                             ?? RegistryHelper.GetInstallLocationFromRegistry(AppBaseName);
                        if (!string.IsNullOrEmpty(installLocation))
                        {
                            _installedAppExePath = Path.Combine(installLocation, "AppData", exeName);
                        }
                        else
                        {
                            _installedAppExePath = Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                                "BRIVATRA", AppBaseName, "AppData", exeName);
                        }
                    }
                    else
                    {
                        // Fallback for non-Windows
                        _installedAppExePath = Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                            "BRIVATRA", AppBaseName, "AppData", "BRIVATRA Wireless Power Test Suite Launcher.exe");
                    }
                }
                return _installedAppExePath;
            }
        }

        /// <summary>
        /// Each path below is rebuilt from BaseDir on every read; segments joined inside one string
        /// literal use Windows backslashes.
        /// </summary>
        public static string CredFilePath => Path.Combine(BaseDir, @"Meta Data\GBin.json");
        public static string MetaDataFileName => $"{AppBaseName} MetaData.xlsx";
        public static string ExcelDepPath => Path.Combine(BaseDir, "Meta Data", MetaDataFileName);
        public static string AppUpdaterPath => Path.Combine(BaseDir, @"UpdateService\CRSLUpdater.exe");
        public static string LogPath => Path.Combine(BaseDir, "Logs");
        public static string ExecutableFilesPath => Path.Combine(BaseDir, "ExecutableFiles");
        public static string MasterMetadataPath => Path.Combine(BaseDir, @"Meta Data\Master Meta Data");
        public const string UpdaterMetadataFileName = "CRSL_updater_Metadata.xlsx";
        /// <summary>
        /// Passed to the installed-application scan as its publisher filter.
        /// </summary>
        public static readonly List<string> publisherFilters = new List<string>
        {
            "JalviRia",
            "JalviRia",
            "BRIVATRA Platform Solutions",
            "BRIVATRA",
        };
        public static readonly List<string> TPTAppNames = new List<string> { "BRIVATRA-C3-TPT", "BRIVATRA-C3-MP-TPT", "BRIVATRA-C3-MP-TPT-BPP" };
        public static readonly List<string> TPRAppNames = new List<string> { "BRIVATRA-WP-TPR", "BRIVATRA-C3_Browser_App" };
        public static readonly List<string> MPPTPRAppNames = new List<string> { "BRIVATRA-C3-MP-TPR", "BRIVATRA-WP-MPP-TPR", "BRIVATRA-WP-MPP-C3" };

        public static readonly string C3TPTName = "C3 TPT";
        public static readonly string C3TPRName = "C3 TPR";
        public static readonly string MPTPRName = "MPP TPR";
        public static readonly string BetaVersion = "Beta";
        public static readonly string NotAvailabel = "NA";
        /// <summary>
        /// Unlike the surrounding constants, these two are writable and shared across the whole
        /// process.
        /// </summary>
        public static bool enablePopup = false;
        public static string popupMessage = "";

        public static readonly string OneDriveLauncherFileId = "EFD4C926-E9C2-418C-BD53-376720168021";
        public static readonly string OneDriveLauncherFileId_Dev = "2C49343F-7CCA-4E53-AFB2-9DC139FDBCC1";
        public static readonly string OneDriveLauncherFileId_AutoUpdate = "6FE33608-E8EA-422B-B07A-EF8D4A4D63F4";
        public static readonly string StartMenuProgramsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
        public static readonly string[] UniqueIds = {
            "<QA_ACCESS_KEY>",
            "<WPC_ACCESS_KEY>",
            "<ATL_ACCESS_KEY>"
        };
        public const string UninstallSuccessMessage = "Application uninstalled successfully.";
        public const string UninstallFailureMessage = "Uninstallation failed. Please uninstall manually and refresh the Application.";

        /// <summary>
        /// Null until Initialize is called; the properties below use null-conditional access, so
        /// before that they return false or an empty string instead of throwing.
        /// </summary>
        private static IConfiguration _configuration;

        /// <summary>
        /// True only when the value parses as boolean true, ignoring case: "true" or "True" gives
        /// true, while a missing key, "yes" or "1" gives false.
        /// </summary>
        public static bool IsDevTest => bool.TryParse(_configuration?["IsDevTest"], out var result) && result;
        public static void Initialize(IConfiguration configuration)
        {
            _configuration = configuration;
        }
        /// <summary>
        /// Both return an empty string when the key is missing or configuration is not yet set.
        /// </summary>
        public static string SSHKey => _configuration?["Secrets:SSHKey"] ?? string.Empty;
        public static string DriveApiBaseUri => _configuration?["GoogleDrive:BaseUri"] ?? string.Empty;

        /// <summary>
        /// Takes the root of the system directory and drops its trailing backslash, so
        /// C:\Windows\System32 yields C:; a null root falls back to C:.
        /// </summary>
        private static string GetSystemDrive()
        {
            return Path.GetPathRoot(Environment.SystemDirectory)?.TrimEnd('\\') ?? "C:";
        }
    }
    /// <summary>
    /// Numeric codes the lifecycle endpoint dispatches on. No member is 0, so an unset Action
    /// matches no branch there.
    /// </summary>
    public enum Actions
    {
        Install = 1,
        Unintall = 2,
        Repair = 3,
        Launch = 4,
        Kill = 5,
        Update = 6
    }
    /// <summary>
    /// Level passed with each timestamped log line.
    /// </summary>
    public enum SerilogLogTypes
    {
        Information = 1,
        Warning = 2,
        Error = 3,
        Debug = 4,
    }
}
