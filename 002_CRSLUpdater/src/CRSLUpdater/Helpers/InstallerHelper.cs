using System;
using System.IO;

namespace CRSLUpdater.Helpers
{
    /// <summary>
    /// Stateless helpers. Callers pass a log delegate, and every message goes through that delegate
    /// rather than a fixed file.
    /// </summary>
    public static class InstallerHelper
    {
        // Helper method to get descriptive MSI error messages
        public static string GetMsiErrorDescription(int exitCode)
        {
            switch (exitCode)
            {
                case 0: return "Success";
                case 1603: return "Fatal error during installation";
                case 1602: return "User cancelled installation";
                case 1601: return "Windows Installer service could not be accessed";
                case 1612: return "Installation source for this product is not available";
                case 1613: return "This installation package cannot be installed by the Windows Installer service";
                case 1618: return "Another installation is already in progress";
                case 1619: return "This installation package could not be opened";
                case 1620: return "This installation package could not be opened - contact the application vendor";
                case 1621: return "There was an error starting the Windows Installer service user interface";
                case 1622: return "Error opening installation log file";
                case 1623: return "The language of this installation package is not supported by your system";
                case 1624: return "Error applying transforms - verify that the specified transform paths are valid";
                case 1625: return "This installation is forbidden by system policy";
                case 1626: return "Function could not be executed";
                case 1627: return "Function failed during execution";
                case 1628: return "Invalid or unknown table specified";
                case 1629: return "Data supplied is of wrong type";
                case 1630: return "Data of this type is not supported";
                case 1631: return "The Windows Installer service failed to start";
                case 1632: return "The Temp folder is on a drive that is full or inaccessible";
                case 1633: return "This installation package is not supported by this processor type";
                case 1634: return "Component not used on this computer";
                case 1635: return "This patch package could not be opened";
                case 1636: return "This patch package could not be opened - contact the application vendor";
                case 1637: return "This patch package cannot be processed by the Windows Installer service";
                case 1638: return "Another version of this product is already installed";
                case 1639: return "Invalid command line argument";
                case 1640: return "Only administrators have permission to add, remove, or configure server software during a Terminal services remote session";
                case 1641: return "The requested operation completed successfully - system restart initiated";
                case 1642: return "The upgrade patch cannot be installed - the program to be upgraded may be missing";
                default: return $"Unknown MSI error code {exitCode}";
            }
        }

        // Helper method to determine if an MSI error is fatal (shouldn't be retried)
        public static bool IsFatalMsiError(int exitCode)
        {
            // Only these codes end a retry loop. Any other code returns false and is treated as
            // worth another attempt, 1603 and 1618 included. 0 also returns false, so test for
            // success before asking this.
            int[] fatalErrors = {
                1601, // Windows Installer service could not be accessed
                1612, // Installation source for this product is not available
                1613, // This installation package cannot be installed by the Windows Installer service
                1619, // This installation package could not be opened
                1620, // This installation package could not be opened - contact the application vendor
                1625, // Installation is forbidden by system policy
                1631, // The Windows Installer service failed to start
                1632, // The Temp folder is on a drive that is full or inaccessible
                1633, // This installation package is not supported by this processor type
                1640  // Only administrators have permission to add, remove, or configure server software during a Terminal services remote session
            };

            return Array.Exists(fatalErrors, error => error == exitCode);
        }

        /// <summary>
        /// Deletes the whole folder that holds each MSI, not just the file, so everything stored
        /// beside an MSI goes too. It never throws: failures are logged and cleanup carries on. log
        /// must be non-null because the outer catch calls it as well.
        /// </summary>
        public static void CleanupMsiFolders(string newMsiPath, string oldMsiPath, Action<string> log)
        {
            try
            {
                log("Starting cleanup of MSI version folders...");

                // Delete new MSI folder (the one that was just installed)
                if (!string.IsNullOrEmpty(newMsiPath) && File.Exists(newMsiPath))
                {
                    // A path whose file no longer exists is skipped entirely, so a second run of
                    // cleanup only logs.
                    string? newMsiDirectory = Path.GetDirectoryName(newMsiPath);
                    if (!string.IsNullOrEmpty(newMsiDirectory))
                    {
                        if (Directory.Exists(newMsiDirectory))
                        {
                            // Each folder has its own try, so a locked file in the new folder does
                            // not stop the old folder from being removed.
                            try
                            {
                                string versionName = Path.GetFileName(newMsiDirectory);
                                log($"Deleting new MSI version folder: {newMsiDirectory} (version: {versionName})");
                                Directory.Delete(newMsiDirectory, true);
                                log("Successfully deleted new MSI folder: " + newMsiDirectory);
                            }
                            catch (Exception ex)
                            {
                                log("Failed to delete new MSI folder " + newMsiDirectory + ": " + ex.Message);
                            }
                        }
                    }
                }

                // Delete old MSI folder (the one that was uninstalled)
                if (!string.IsNullOrEmpty(oldMsiPath) && File.Exists(oldMsiPath))
                {
                    string? oldMsiDirectory = Path.GetDirectoryName(oldMsiPath);
                    // The new folder is recomputed here because the block above may have been
                    // skipped. A null becomes an empty string, which never equals the non-empty
                    // old folder.
                    string? newMsiDirectory = !string.IsNullOrEmpty(newMsiPath) ? Path.GetDirectoryName(newMsiPath) : null;

                    if (!string.IsNullOrEmpty(oldMsiDirectory))
                    {
                        string newMsiFolderPath = newMsiDirectory ?? "";

                        // Only delete if it's not the same as the new MSI folder
                        if (Directory.Exists(oldMsiDirectory) && !string.Equals(oldMsiDirectory, newMsiFolderPath, StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                string versionName = Path.GetFileName(oldMsiDirectory);
                                log($"Deleting old MSI version folder: {oldMsiDirectory} (version: {versionName})");
                                Directory.Delete(oldMsiDirectory, true);
                                log("Successfully deleted old MSI folder: " + oldMsiDirectory);
                            }
                            catch (Exception ex)
                            {
                                log("Failed to delete old MSI folder " + oldMsiDirectory + ": " + ex.Message);
                            }
                        }
                        else if (string.Equals(oldMsiDirectory, newMsiFolderPath, StringComparison.OrdinalIgnoreCase))
                        {
                            log("Old MSI folder is the same as new MSI folder - skipping duplicate cleanup");
                        }
                    }
                }

                log("MSI folder cleanup completed.");
            }
            catch (Exception ex)
            {
                log("Error during MSI folder cleanup: " + ex.Message);
            }
        }
    }
}
