using System.Diagnostics;
using System.IO.Compression;
using CRSL.Helper.Artifacts;
using CRSL.Helper.Utils;
using CRSL.Models;
using SellaLix.Helper.Services;

namespace CRSL.Helper.Services
{
    /// <summary>
    /// Reads the installed applications from the registry's uninstall entries and the running
    /// processes. Off Windows the registry members return their not-found value.
    /// </summary>
    public static class AppInfoCollector
    {
        /// <summary>
        /// The uninstall entries of both registry views whose publisher contains one of the
        /// filters. Empty off Windows.
        /// </summary>
        public static List<ApplicationInfo> GetInstalledApplications(List<string> publisherFilters)
        {
            var applications = new List<ApplicationInfo>();
            if (!OperatingSystem.IsWindows())
                return applications;

            foreach (var (_, entry) in RegistryHelper.GetUninstallEntries())
            {
                using (entry)
                {
                    string? name = entry.GetValue("DisplayName") as string;
                    string? publisher = entry.GetValue("Publisher") as string;
                    if (string.IsNullOrEmpty(name) || publisher == null ||
                        !publisherFilters.Any(filter => publisher.Contains(filter, StringComparison.OrdinalIgnoreCase)))
                        continue;

                    string? version = entry.GetValue("DisplayVersion") as string;
                    applications.Add(new ApplicationInfo
                    {
                        Name = name,
                        Publisher = publisher,
                        Version = version,
                        InstallLocation = entry.GetValue("InstallLocation") as string,
                        UninstallString = entry.GetValue("UninstallString") as string,
                        IsRunning = CheckAppState(name, version)
                    });
                }
            }
            return applications;
        }

        /// <summary>
        /// True when a process of the application's executable name runs.
        /// </summary>
        public static bool CheckAppState(string appName, string? version)
        {
            return Process.GetProcessesByName(GetExecutableName(appName)).Length > 0;
        }

        /// <summary>
        /// The name without its folder and without ".exe": "C:\Apps\Tool.exe" gives "Tool".
        /// </summary>
        public static string GetExecutableName(string name)
        {
            string fileName = name.Substring(name.LastIndexOfAny(['\\', '/']) + 1);
            return fileName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? fileName[..^4] : fileName;
        }

        /// <summary>
        /// The DisplayVersion of the installed launcher, "" when it is not found.
        /// </summary>
        public static string GetInstalledProductVersion()
        {
            return RegistryHelper.FindUninstallValue(AppConstants.AppDisplayName, "DisplayVersion")
                ?? RegistryHelper.FindUninstallValue(AppConstants.AppBaseName, "DisplayVersion")
                ?? string.Empty;
        }

        /// <summary>
        /// The uninstall key name (the MSI product code) whose DisplayName is exactly name, or null.
        /// </summary>
        public static string? GetProductCodeByExactName(string name)
        {
            return RegistryHelper.FindUninstallValue(name, null);
        }

        /// <summary>
        /// Downloads the Drive file (a zip) into "&lt;baseDir&gt;/&lt;version&gt;/", extracts it there, removes
        /// the zip and returns the path of the extracted .msi. Throws when any step fails.
        /// </summary>
        public static string DownloadAndExtractInstaller(string driveFileId, string version, string baseDir)
        {
            string versionFolder = Path.Combine(baseDir, version);
            Directory.CreateDirectory(versionFolder);
            string zipPath = Path.Combine(versionFolder, driveFileId + ".zip");

            using (var driveService = CloudService.CreateDriveService())
                CloudService.DownloadDriveFileAsync(driveService, driveFileId, zipPath).GetAwaiter().GetResult();
            ZipFile.ExtractToDirectory(zipPath, versionFolder, true);
            File.Delete(zipPath);

            return Directory.GetFiles(versionFolder, "*.msi", SearchOption.AllDirectories).FirstOrDefault()
                ?? throw new FileNotFoundException($"No .msi file in the installer of version {version}.");
        }
    }
}
