using System.Runtime.Versioning;
using Microsoft.Win32;

namespace CRSL.Helper.Utils
{
    public static class RegistryHelper
    {
        /// <summary>
        /// The InstallLocation of the uninstall entry whose DisplayName is displayName, or null
        /// when it is not installed. Always null off Windows.
        /// </summary>
        public static string? GetInstallLocationFromRegistry(string displayName)
        {
            return FindUninstallValue(displayName, "InstallLocation");
        }

        /// <summary>
        /// "&lt;drive&gt;\BRIVATRA\&lt;appName&gt;" on the drive where appName is installed; the drive comes
        /// from getSystemDrive when the install location names none. Null when not installed.
        /// </summary>
        public static string? GetBaseDirFromRegistry(string appName, Func<string> getSystemDrive)
        {
            var installLocation = GetInstallLocationFromRegistry(appName);
            if (string.IsNullOrWhiteSpace(installLocation))
                return null;

            var drive = Path.GetPathRoot(installLocation)?.TrimEnd('\\');
            if (string.IsNullOrEmpty(drive))
                drive = getSystemDrive();
            return Path.Combine(drive, "BRIVATRA", appName);
        }

        /// <summary>
        /// The value (or the key name, when valueName is null) of the uninstall entry whose
        /// DisplayName is exactly displayName. Null when none is found and always off Windows.
        /// </summary>
        internal static string? FindUninstallValue(string displayName, string? valueName)
        {
            if (!OperatingSystem.IsWindows())
                return null;

            foreach (var (keyName, entry) in GetUninstallEntries())
            {
                using (entry)
                {
                    if (entry.GetValue("DisplayName") as string == displayName)
                        return valueName == null ? keyName : entry.GetValue(valueName) as string;
                }
            }
            return null;
        }

        /// <summary>
        /// Every uninstall entry of the native and the 32-bit (WOW6432Node) views, native first,
        /// with its key name. The caller disposes each entry.
        /// </summary>
        [SupportedOSPlatform("windows")]
        internal static IEnumerable<(string KeyName, RegistryKey Entry)> GetUninstallEntries()
        {
            string[] registryParents = [
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            ];

            foreach (string registryParent in registryParents)
            {
                using RegistryKey? key = Registry.LocalMachine.OpenSubKey(registryParent);
                if (key == null)
                    continue;

                foreach (string subKeyName in key.GetSubKeyNames())
                {
                    RegistryKey? subKey = key.OpenSubKey(subKeyName);
                    if (subKey != null)
                        yield return (subKeyName, subKey);
                }
            }
        }
    }
}
