/*
 * Installs, uninstalls, stops and launches desktop applications on Windows. Installs run elevated
 * and block until the installer exits. Uninstalls look up the uninstall string in the registry and
 * run it, then follow the spawned child process until it is gone. A re-scan of installed
 * applications then decides whether the metadata list is updated and saved. Launches find the
 * installed entry, choose an executable or a Start Menu shortcut and start it elevated.
 * LaunchElectron restarts one client program at a fixed path through the same kill routine.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using CRSL.Models;
using CRSL.Helper.Artifacts;

namespace CRSL.Helper.Services;

public static class AppLifecycleManager
{
    /// <summary>
    /// Builds an elevated shell-execute process for the installer and waits for it synchronously.
    /// Only .msi files get arguments: they are run through msiexec quietly with no restart and an
    /// optional log. Any other file is started as is, with no arguments.
    /// </summary>
    public static bool InstallApplication(string installerPath, string logFilePath = null)
    {
        try
        {
            // This check only writes messages and never throws. A blank or missing path goes on to
            // Start, fails there, and ends in the catch below with false.
            ValidateFilePath(installerPath);

            using Process process = InitializeProcess(installerPath);

            // The extension test ignores case, so "Setup.MSI" also takes the msiexec route.
            if (installerPath.EndsWith(".msi", StringComparison.OrdinalIgnoreCase))
            {
                process.StartInfo.FileName = "msiexec";
                process.StartInfo.Arguments = $"/i \"{installerPath}\" /quiet /norestart";

                // The /log switch is added only when a log path is given; without one msiexec
                // writes no log.
                if (!string.IsNullOrEmpty(logFilePath))
                {
                    process.StartInfo.Arguments += $" /log \"{logFilePath}\"";
                }
            }

            // Start and WaitForExit block the caller until the installer ends, however long that
            // takes.
            process.Start();
            process.WaitForExit();
            // Exit code 0 counts as success, and so does 3010, a success whose restart /norestart
            // held back. Any other result is reported as a failure.
            return (process.ExitCode == 0 || process.ExitCode == 3010);
        }
        catch (Exception ex)
        {
            // Any exception from building, starting or waiting, such as a refused elevation
            // prompt, is logged and reported as false.
            Console.Out.WriteLineWithTimestamp("Error during installation: " + ex.Message, SerilogLogTypes.Error);
            return false;
        }
    }

    /// <summary>
    /// Runs the registry uninstall string, waits five seconds, then re-reads the installed
    /// applications. If an entry with the same version still passes the helper check, the uninstall
    /// counts as failed and metadata is left alone. Otherwise the metadata row is updated and
    /// saved.
    /// </summary>
    public static bool UninstallApplication(AppManager appManager)
    {
        try
        {
            string uninstallCommand = GetUninstallCommand(appManager.AppName, appManager.SoftwareVersion);
            // Null means no registry entry passed the name, publisher and version checks, so
            // nothing is run.
            if (uninstallCommand == null)
            {
                Console.Out.WriteLineWithTimestamp($"No application found matching Name: {appManager.AppName}," +
                    $" Version: {appManager.SoftwareVersion}.", SerilogLogTypes.Information);
                return false;
            }

            bool success = ExecuteCommand(uninstallCommand);
            if (success)
            {
                // Fixed five-second pause so the installed-application list is read after the
                // uninstaller's last changes.
                Thread.Sleep(5000);

                // Stays true unless a leftover entry is confirmed below; a null or empty list
                // keeps it true.
                bool allowAddToMetaData = true;
                List<ApplicationInfo> apps = AppInfoCollector.GetInstalledApplications(AppConstants.publisherFilters);

                if (apps != null)
                {
                    if (apps.Count > 0)
                    {
                        foreach (ApplicationInfo app in apps)
                        {
                            // Versions are compared as exact, case-sensitive strings.
                            if(app.Version == appManager.SoftwareVersion)
                            {
                                // A true result from this helper is taken to mean the application
                                // is still present, which stops the scan.
                                if (ControllerHelper.AppLifeCycleControllerHelper.HelperForActions.
                                    FetchVerifyOverOLDApplicationEXENames(appManager, app))
                                {
                                    allowAddToMetaData = false;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Only this branch touches the metadata; a leftover entry turns the earlier
                // success into false instead.
                if (allowAddToMetaData)
                {
                    UpdateAfterUninstall(appManager);
                }
                else
                {
                    success = false;
                }
            }

            return success;
        }
        catch (Exception ex)
        {
            Console.Out.WriteLineWithTimestamp("Error during uninstallation: " + ex.Message, SerilogLogTypes.Error);
            return false;
        }
    }



    /// <summary>
    /// Loads the metadata list and looks for the row matching both mode and version, then falls
    /// back to version alone. At most one row is changed, and the whole list is written back even
    /// when nothing matched.
    /// </summary>
    private static void UpdateAfterUninstall(AppManager appManager)
    {
        List<CRSLMetaDataInfo> CRSLApplicationInfo = MetaDataHelper.FetchCRSLMetaDataInfo();

        int currentAppIndexMetadata = CRSLApplicationInfo.FindIndex(x => x.AppMode == appManager.AppName
        && x.SWVersion == appManager.SoftwareVersion);

        if (currentAppIndexMetadata != -1)
        {
            HandleApplicationMetadataUpdateForUninstallAction(CRSLApplicationInfo, currentAppIndexMetadata);
        }
        else
        {
            // The fallback takes the first row with this version, whatever its mode, so two apps
            // sharing a version would hit the first one listed.
            currentAppIndexMetadata = CRSLApplicationInfo.FindIndex(x => x.SWVersion == appManager.SoftwareVersion);
            if (currentAppIndexMetadata != -1)
            {
                HandleApplicationMetadataUpdateForUninstallAction(CRSLApplicationInfo, currentAppIndexMetadata);
            }
        }

        // Runs on every path, so the list is rewritten even when no row was found.
        MetaDataHelper.SerializeToExcel(CRSLApplicationInfo);
    }

    /// <summary>
    /// Marks the row as not installed, not running and without an update, and removes it when
    /// CanRemoveFromMetaData is set. Errors are logged and swallowed, so the caller still saves
    /// whatever state the list reached.
    /// </summary>
    private static void HandleApplicationMetadataUpdateForUninstallAction(List<CRSLMetaDataInfo> CRSLApplicationInfo, int currentIndex)
    {
        try
        {
            CRSLApplicationInfo[currentIndex].ApplicationInstalled = false;
            CRSLApplicationInfo[currentIndex].ApplicationRunning = false;
            CRSLApplicationInfo[currentIndex].IsUpdateAvailable = false;
            if (CRSLApplicationInfo[currentIndex].CanRemoveFromMetaData)
            {
                CRSLApplicationInfo.RemoveAt(currentIndex);
            }
        }
        catch (Exception ex)
        {
            Console.Out.WriteLineWithTimestamp("HandleApplicationMetadataUpdateForUninstallAction: " + ex.Message, SerilogLogTypes.Error);
        }
    }

    /// <summary>
    /// Kills every process named after the app's executable. When none run, it checks the shared
    /// host process by its window title and kills that instead if it belongs to this app.
    /// </summary>
    public static bool KillApplication(string appName, string version)
    {
        try
        {
            string executableName = AppInfoCollector.GetExecutableName(appName);
            Process[] processes = Process.GetProcessesByName(executableName);

            if (processes.Length == 0)
            {

                // The result of the fallback attempt is passed straight back; false means nothing
                // was killed.
                if(TryKillWithTempName(executableName, "C3BrowserApp"))
                    return true;
                else
                    return false;
            }

            return KillProcesses(processes, executableName);
        }
        catch (Exception ex)
        {
            Console.Out.WriteLineWithTimestamp("Error: " + ex.Message, SerilogLogTypes.Error);
            return false;
        }

    }

    /// <summary>
    /// Only the first process with the fallback name is inspected. Its window title is split on
    /// backslashes with empty parts dropped. For example, "C:\A\B\App.exe" gives four parts, and
    /// part 3, "App.exe", is turned into an executable name and compared. On a match, every process
    /// with the fallback name is killed.
    /// </summary>
    private static bool TryKillWithTempName(string expectedProcessName, string fallbackName)
    {

        Process[] processes = Process.GetProcessesByName(fallbackName);

        if (processes.Length == 0)
            return false;

        string mainWindowTitle = processes[0].MainWindowTitle;

        string[] processBrowserTitleSplits = mainWindowTitle.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

        // A title with fewer than four segments cannot be matched, so the result is false.
        if (processBrowserTitleSplits.Length >= 4)
        {
            string inspectPath = processBrowserTitleSplits[3];
            string inspectName = AppInfoCollector.GetExecutableName(inspectPath);

            if (expectedProcessName == inspectName)
            {
                return KillProcesses(processes, expectedProcessName);
            }
        }

        return false;

    }

    /// <summary>
    /// Kills and waits for each process in order. The first exception stops the loop and returns
    /// false, and processes already killed stay killed.
    /// </summary>
    private static bool KillProcesses(Process[] processes, string processName)
    {
        try
        {
            foreach (Process process in processes)
            {
                process.Kill();
                process.WaitForExit();
                Console.Out.WriteLineWithTimestamp($"Killed process ID {process.Id} ({process.ProcessName}).", SerilogLogTypes.Information);
            }

            return true;
        }
        catch (Exception ex)
        {
            Console.Out.WriteLineWithTimestamp("Failed to kill process: " + ex.Message, SerilogLogTypes.Error);
            return false;
        }
    }

    /// <summary>
    /// Returns true when a launch was started or the app was found already running. launchActivity
    /// is cleared only in the already-running case, so callers can tell it apart from a fresh
    /// start.
    /// </summary>
    public static bool LaunchApplication(string appName, string version, out bool launchActivity)
    {

        launchActivity = true;
        try
        {
            var apps = AppInfoCollector.GetInstalledApplications(AppConstants.publisherFilters);
            // Find returns the first entry that passes all three checks. The name must equal
            // appName or contain the version when one is given. The publisher must be blank or
            // contain a filter. The version must equal the given one unless none is given.
            var app = apps.Find(app => (app.Name.Equals(appName, StringComparison.OrdinalIgnoreCase) ||
             (!string.IsNullOrEmpty(version) && app.Name.Contains(version, StringComparison.OrdinalIgnoreCase))) &&
                (string.IsNullOrEmpty(app.Publisher) || AppConstants.publisherFilters.Any(filter => app.Publisher.Contains(filter,
        StringComparison.OrdinalIgnoreCase))) &&
                (string.IsNullOrEmpty(version) || app.Version?.Equals(version, StringComparison.OrdinalIgnoreCase) == true));

            if (app != null)
            {
                // Get install location, fall back to extracting from uninstall string if null
                string installLocation = app.InstallLocation ?? "";
                // Blank install locations fall back to a path built from the uninstall string.
                if (string.IsNullOrWhiteSpace(installLocation) && !string.IsNullOrWhiteSpace(app.UninstallString))
                {
                    installLocation = GetExecutablePathFromUninstallString(app.UninstallString);
                }

                // The hardware type is added before the extension with spaces replaced by
                // underscores. For example, "D:\App\run.exe" with type "X Y" becomes
                // "D:\App\run_X_Y.exe".
                string appType = MetaDataHelper.GetAppHWType(app.Version);
                string suffixedPath = Path.Combine(
                     Path.GetDirectoryName(installLocation),
                     Path.GetFileNameWithoutExtension(installLocation) + "_" + appType.Replace(" ", "_") + Path.GetExtension(installLocation)
                 );

                // Determine which path to use (generic fallback)
                string selectedExecutablePath = GetFirstValidPath(suffixedPath, installLocation);

                if (selectedExecutablePath != null)
                {
                    try
                    {
                        // A wwwroot folder beside the executable selects a direct launch; without
                        // it a Start Menu shortcut is used.
                        bool result = IsWwwrootFolderPresent(selectedExecutablePath);

                        if (result)
                        {
                            var workingDirectory = Path.GetDirectoryName(selectedExecutablePath);

                            string executableName = AppInfoCollector.GetExecutableName(appName);
                            // Candidates are the host process, the app's own executable, and any
                            // process whose name starts with "C3".
                            var matchingProcesses = Process.GetProcesses()
                                          .Where(p => p.ProcessName == "C3BrowserApp" || p.ProcessName == executableName
                                          || p.ProcessName.StartsWith("C3"))
                                          .ToList();

                            // The app counts as running only if a candidate's window title equals
                            // the selected path exactly. In that case nothing is started, yet the
                            // method still returns true.
                            launchActivity = !matchingProcesses.Any(p => p.MainWindowTitle == selectedExecutablePath);

                            if (launchActivity)
                            {
                                // Starts elevated from the executable's own folder, so relative
                                // file lookups resolve there.
                                Process.Start(new ProcessStartInfo
                                {
                                    FileName = selectedExecutablePath,
                                    Verb = "runas",
                                    WorkingDirectory = workingDirectory, 
                                    UseShellExecute = true
                                });
                                return true;
                            }

                            return true;
                        }

                        // The shortcut folder is named after the parent of the executable's
                        // folder. An empty result makes EnumerateFiles throw, which the catch
                        // below turns into false.
                        string startMenuPath = GetStartMenuProgramPath(selectedExecutablePath);
                        var shortcutFile = Directory.EnumerateFiles(startMenuPath, "*.lnk").FirstOrDefault();

                        if (!string.IsNullOrEmpty(shortcutFile))
                        {
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = shortcutFile,
                                UseShellExecute = true,
                                Verb = "runas"
                            });
                            return true;
                        }
                        else
                        {
                            // With no shortcut the code falls through to the not-found message and
                            // returns false.
                            Console.Out.WriteLineWithTimestamp("No shortcut found in " + startMenuPath, SerilogLogTypes.Information);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.Out.WriteLineWithTimestamp("Error launching executable: " + ex.Message + "...", SerilogLogTypes.Information);
                        return false;
                    }
                }
            }

            Console.Out.WriteLineWithTimestamp("Application not found or executable path is invalid.", SerilogLogTypes.Information);
            return false;
        }
        catch (Exception ex)
        {
            Console.Out.WriteLineWithTimestamp("Error launching application: " + ex.Message, SerilogLogTypes.Error);
            return false;
        }
    }


    /// <summary>
    /// Scans the 64-bit and 32-bit uninstall keys under HKEY_LOCAL_MACHINE, in that order. The
    /// first subkey passing the name, publisher and version checks supplies its UninstallString.
    /// </summary>
    private static string GetUninstallCommand(string appName, string version)
    {
        string[] registryParents = [
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        ];

        foreach (string registryParent in registryParents)
        {
            // Access the registry key for installed programs
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryParent))
            {
                // A missing parent key is skipped rather than treated as an error.
                if (key != null)
                {
                    foreach (string subKeyName in key.GetSubKeyNames())
                    {
                        using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                        {
                            if (subKey != null)
                            {
                                string displayName = subKey.GetValue("DisplayName") as string;
                                string displayPublisher = subKey.GetValue("Publisher") as string;
                                string displayVersion = subKey.GetValue("DisplayVersion") as string;

                                // The display name may match by app name or by containing the
                                // version, when one is given. The publisher and exact version checks below narrow the
                                // match.
                                if (!string.IsNullOrEmpty(displayName) && (displayName.Contains(appName, StringComparison.OrdinalIgnoreCase)
                                    || (!string.IsNullOrEmpty(version) && displayName.Contains(version))))
                                {
                                    // Entries without a Publisher value never match, even when the
                                    // name and version fit.
                                    if (displayPublisher != null && AppConstants.publisherFilters.Any(filter => displayPublisher.Contains(filter, StringComparison.OrdinalIgnoreCase)))
                                    {
                                        if (string.IsNullOrEmpty(version) || (displayVersion != null && displayVersion.Equals(version, StringComparison.OrdinalIgnoreCase)))
                                        {
                                            // An entry without an UninstallString value returns
                                            // null here, which the caller treats the same as no
                                            // match.
                                            return subKey.GetValue("UninstallString") as string;
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return null;
    }



    /// <summary>
    /// Writes messages for a blank or missing path but lets the caller continue.
    /// </summary>
    private static void ValidateFilePath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            Console.Out.WriteLineWithTimestamp("File path cannot be null or empty.", SerilogLogTypes.Information);

        if (!File.Exists(path))
            Console.Out.WriteLineWithTimestamp($"File not found. Path: {path}", SerilogLogTypes.Information);
    }

    /// <summary>
    /// Verb "runas" takes effect only with UseShellExecute, and it asks Windows for elevation.
    /// </summary>
    private static Process InitializeProcess(string filePath)
    {
        return new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true,
                Verb = "runas"
            }
        };
    }

    /// <summary>
    /// Starts the uninstaller elevated and, after two seconds, looks up its first child process. It
    /// then polls once a second until that child is gone. It returns true once the process started,
    /// whatever the uninstaller's exit code.
    /// </summary>
    private static bool ExecuteCommand(string command)
    {
        try
        {
            // An uninstall string names the program, quoted or ending in ".exe", and may go on with
            // its arguments, as in MsiExec.exe /X{product code}. The two are handed on apart.
            Match program = Regex.Match(command, "^(\"[^\"]*\"|.*?\\.exe\\b)", RegexOptions.IgnoreCase);
            string fileName = program.Success ? program.Value : command;

            // Start the uninstaller process
            using Process process = new()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = fileName.Trim('"'),
                    Arguments = command.Substring(fileName.Length).Trim(),
                    UseShellExecute = true,  // Required for launching EXE
                    Verb = "runas"       // triggers admin rights
                }
            };
            // Starting the process before the sleep gives the child time to appear under this
            // parent id.
            process.Start();

            // Wait briefly to let child process spawn
            Thread.Sleep(2000);

            // Get the child process ID (if any)
            (int childProcessId, string childProcessName) = GetChildProcessInfo(process.Id);

            // With no child found, the id stays -1 and the wait loop below ends at once, so the
            // uninstaller itself, which may do the work on its own, is waited for here.
            if (childProcessId == -1)
            {
                Console.Out.WriteLineWithTimestamp("Could not find child process. Uninstaller may have exited immediately.", SerilogLogTypes.Warning);
                process.WaitForExit();
            }

            // Logged even when no child was found, in which case it shows PID -1.
            Console.Out.WriteLineWithTimestamp($"Tracking process: {childProcessName} (PID: {childProcessId})", SerilogLogTypes.Information);

            // Wait until the child process exits
            while (IsProcessRunningById(childProcessId))
            {
                Thread.Sleep(1000);
            }

            // Reached once the tracked process is gone; the outcome is verified later by the
            // caller's re-scan.
            Console.Out.WriteLineWithTimestamp("Uninstallation completed.", SerilogLogTypes.Information);
            return true;
        }
        catch (Exception ex)
        {
            Console.Out.WriteLineWithTimestamp("Error executing command: " + ex.Message, SerilogLogTypes.Error);
            return false;
        }
    }

    /// <summary>
    /// Queries WMI for processes whose parent is the given id. Only the first row is returned, and
    /// (-1, "") means none was found or the query failed.
    /// </summary>
    private static (int processId, string processName) GetChildProcessInfo(int parentId)
    {
        try
        {
            string query = $"SELECT ProcessId, Name FROM Win32_Process WHERE ParentProcessId = {parentId}";
            using (var searcher = new ManagementObjectSearcher(query))
            using (var results = searcher.Get())
            {
                foreach (ManagementBaseObject mo in results)
                {
                    int pid = Convert.ToInt32(mo["ProcessId"]);
                    string name = mo["Name"].ToString();
                    return (pid, name);
                }
            }
        }
        catch (Exception ex)
        {
            Console.Out.WriteLineWithTimestamp("Error querying child process: " + ex.Message, SerilogLogTypes.Warning);
            return (-1, string.Empty);
        }

        return (-1, string.Empty);
    }

    /// <summary>
    /// Takes a fresh snapshot of all processes on each call, so a reused id would also count as
    /// running.
    /// </summary>
    private static bool IsProcessRunningById(int processId)
    {
        return Process.GetProcesses().Any(p => p.Id == processId);
    }

    private static string GetExecutablePathFromUninstallString(string uninstallString)
    {
        string executablePath = "";
        string exeName = $@"AppFiles\C3BrowserApp.exe";

        try
        {
            if (uninstallString.StartsWith("\""))
            {
                // The quoted part is the uninstaller's path; the app lies in the same folder
                int endQuoteIndex = uninstallString.IndexOf('\"', 1);
                if (endQuoteIndex > 0)
                {
                    executablePath = Path.Combine(Path.GetDirectoryName(uninstallString.Substring(1, endQuoteIndex - 1)), exeName);
                }
            }
            else
            {
                // Unquoted strings are taken whole as a path, and their folder is used.
                string InstallationLocation = Path.GetDirectoryName(uninstallString);

                return Path.Combine(InstallationLocation, exeName);

            }
        }
        catch (Exception ex)
        {
            Console.Out.WriteLineWithTimestamp("Error parsing uninstall string: " + ex.Message, SerilogLogTypes.Error);
        }

        return executablePath;
    }

    /// <summary>
    /// Checks the paths in the order given and returns the first non-blank one that exists as a
    /// file, or null.
    /// </summary>
    internal static string GetFirstValidPath(params string[] paths) =>
        paths.FirstOrDefault(p => !string.IsNullOrWhiteSpace(p) && File.Exists(p));

    /// <summary>
    /// Returns true only when a wwwroot folder sits beside the executable; any path error gives
    /// false.
    /// </summary>
    private static bool IsWwwrootFolderPresent(string selectedExecutablePath)
    {
        try
        {
            // Get directory containing the executable
            var executableDirectory = Path.GetDirectoryName(selectedExecutablePath);

            // Combine with wwwroot folder
            var wwwrootFolderPath = Path.Combine(executableDirectory, "wwwroot");

            return Directory.Exists(wwwrootFolderPath);
        }
        catch (Exception ex)
        {
            Console.Out.WriteLineWithTimestamp("Error checking wwwroot folder: " + ex.Message, SerilogLogTypes.Error);
            return false;
        }
    }

    /// <summary>
    /// For example, "C:\P\Vendor\App\run.exe" has the folder "C:\P\Vendor\App" and the parent
    /// "Vendor", so the result is the Start Menu programs path plus "Vendor". An executable in a
    /// folder with no parent, or any error, gives "".
    /// </summary>
    private static string GetStartMenuProgramPath(string selectedExecutablePath)
    {
        try
        {
            var executableDirectory = Path.GetDirectoryName(selectedExecutablePath);
            var parentDirectory = new DirectoryInfo(executableDirectory).Parent;

            if (parentDirectory == null)
            {
                Console.Out.WriteLineWithTimestamp("Parent directory is null for path: " + executableDirectory, SerilogLogTypes.Error);
                return string.Empty;
            }

            var folderName = parentDirectory.Name;
            var startMenuPath = Path.Combine(AppConstants.StartMenuProgramsPath, folderName);

            return startMenuPath;
        }
        catch (Exception ex)
        {
            Console.Out.WriteLineWithTimestamp("Error building Start Menu path: " + ex.Message, SerilogLogTypes.Error);
            return string.Empty;
        }
    }

}

/// <summary>
/// Stops the client program if it is running, then starts it from a fixed folder under Program
/// Files with shell execute and no elevation. Launch errors are logged and not returned.
/// </summary>
public static class LaunchElectron
{
    public static void LaunchElectronApp()
    {
        //Kill the application then relaunch.
        if (AppInfoCollector.CheckAppState(AppConstants.ClientApplicationName, null))
        {
            // The kill result is ignored, so the launch below runs even if the kill failed.
            AppLifecycleManager.KillApplication(AppConstants.ClientApplicationName,"0.1.0.0");
        }

        try
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(@"C:\Program Files\BRIVATRA",AppConstants.AppBaseName,
                       "rootData",AppConstants.ClientApplicationName),
                    UseShellExecute = true,
                    CreateNoWindow = false
                }
            };

            process.Start();
        }
        catch (Exception ex)
        {
            Console.Out.WriteLineWithTimestamp("Error launching the application: " + ex.Message, SerilogLogTypes.Information);
        }
    }
}
