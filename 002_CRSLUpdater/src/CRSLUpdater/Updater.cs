/*
 * Replaces an installed MSI product with a newer package: it relaunches itself elevated if needed,
 * kills the running application, uninstalls the product by product code, installs the new package
 * with retries and a fallback to the old package, deletes the package folders and restarts the
 * application. A flag file carries the three paths across an unexpected end of the updater: it is
 * written before the uninstall, a detached batch monitor reruns the updater if the updater has
 * vanished while the flag remains, and a run that finds the flag skips straight to installation.
 * Most failures are logged to the text file and turned into a false result rather than thrown.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using System.Security.Principal;
using System.Reflection;

namespace CRSLUpdater
{
    /// <summary>
    /// Holds only static members; UpdateApp is the single public entry point and drives every
    /// private step in order.
    /// </summary>
    public class Updater
    {
        // Shows a progress indicator whenever the application is in update state.
        private static void ShowProgressWhileProcessRunning(Process process, string message, bool isLastStep = false)
        {
            // Print the initial message without a trailing newline.
            Console.Write("\r" + message);

            // The leading carriage return lets successive calls reuse one console line, so the
            // uninstall progress is overwritten by the install progress that follows.
            int counter = 0;
            while (!process.HasExited)
            {
                Console.Write(".");
                counter++;

                // The 61st dot, roughly 30 seconds at 500 ms per dot, triggers a redraw: spaces
                // blank the message plus dots, then the message is rewritten and counting
                // restarts.
                if (counter > 60)
                {
                    // Clear the printed progress and reset counter
                    Console.Write("\r" + new string(' ', message.Length + counter) + "\r" + message);
                    counter = 0;
                }

                Thread.Sleep(500);
            }

            // Move to the next line after progress indicator is done
            if (isLastStep)
            {
                // Every caller in this class passes false; the install paths print their own
                // newline only after a successful exit code.
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Same file name and directory as Logger's file, so both write into one log.
        /// </summary>
        private static readonly string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdaterLog.txt");

        // Read by the update and by the restart monitor
        private static readonly string resumeFlagPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update_resume.flag");

        /// <summary>
        /// Writes to the file only, not the console; the console shows just progress dots and final
        /// prompts.
        /// </summary>
        private static void Log(string message)
        {
            File.AppendAllText(logFile, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}");
        }
        /// <summary>
        /// Arguments arrive from Main in the order new package, old package, product code,
        /// application executable. On success the method ends the process with Environment.Exit(0)
        /// instead of returning; on a failed uninstall or install it returns after logging, and an
        /// escaping exception waits for a keypress and then returns.
        /// </summary>
        public static void UpdateApp(string newMsiPath, string oldMsiPath, string productCode, string installedAppExePath)
        {
            try
            {
                // Check if the process is running with elevated privileges. If not, relaunch as admin;
                // the elevated copy carries out the update, so this one ends either way.
                if (!IsRunAsAdministrator())
                {
                    TryElevate(newMsiPath, oldMsiPath, productCode, installedAppExePath);
                    return;
                }

                Console.Title = "Application Updater";

                // Check for resume flag file (indicates we're resuming after uninstallation)
                bool isResumingUpdate = File.Exists(resumeFlagPath);

                // A present flag means an earlier run wrote it before uninstalling and did not
                // reach its cleanup, so killing and uninstalling are not repeated and the run goes
                // to installation.
                if (isResumingUpdate)
                {
                    Log("Resuming update process after uninstallation...");
                    // Read paths from flag file (backup in case parameters aren't preserved)
                    try
                    {
                        // Line order matches the write below: new package, old package,
                        // application executable; the product code is not stored, and installation
                        // does not use it.
                        string[] lines = File.ReadAllLines(resumeFlagPath);
                        // With fewer than three lines the command-line values stay in effect.
                        if (lines.Length >= 3)
                        {
                            newMsiPath = lines[0];
                            oldMsiPath = lines[1];
                            installedAppExePath = lines[2];
                        }
                        // Deleted as soon as it is read, so if this resumed run fails later the
                        // next launch starts again from step 1.
                        File.Delete(resumeFlagPath);
                    }
                    catch (Exception ex)
                    {
                        Log("Failed to read resume flag file: " + ex.Message);
                    }
                }
                else
                {
                    Log("Starting Step 1: Killing running application processes...");
                    KillRunningProcesses(installedAppExePath);
                    Log("Step 1 completed. Waiting 5 seconds before next step...");
                    // A fresh run sleeps 15 seconds across its three fixed pauses, a resumed run 5
                    // seconds.
                    Thread.Sleep(5000);

                    Log("Starting Step 2: Creating resume flag and uninstalling the application...");

                    // Create resume flag file before uninstallation with backup paths
                    try
                    {
                        // Written before the uninstall starts so that the monitor launched inside
                        // UninstallApplicationWithRestart can find it; if writing fails the update
                        // continues without that resume path.
                        File.WriteAllLines(resumeFlagPath, new[] { newMsiPath, oldMsiPath, installedAppExePath });
                        Log("Resume flag created successfully.");
                    }
                    catch (Exception ex)
                    {
                        Log("Failed to create resume flag: " + ex.Message);
                    }

                    bool uninstallSuccess = UninstallApplicationWithRestart(productCode, newMsiPath, oldMsiPath, installedAppExePath);
                    if (!uninstallSuccess)
                    {
                        // Removing the flag stops the monitor and any later launch from skipping
                        // steps 1 and 2; File.Delete does nothing if the flag was never written.
                        File.Delete(resumeFlagPath);
                        return;
                    }
                    Log("Step 2 completed. Waiting 5 seconds before next step...");
                    Thread.Sleep(5000);
                }

                Log("Starting Step 3: Installing the new MSI...");
                // Install failure only returns; on a fresh run the flag is still on disk at this
                // point, so the next launch resumes at installation.
                if (!InstallNewMsiWithRetry(newMsiPath, oldMsiPath))
                {
                    return;
                }
                Log("Step 3 completed. Waiting 5 seconds before next step...");
                Thread.Sleep(5000);

                Log("Starting Step 4: Relaunching the application...");
                // A failed relaunch does not fail the update; it only suppresses the success line
                // printed below.
                bool launched = RelaunchApplication(installedAppExePath);
                Log("Step 4 completed.");

                // Clean up resume flag file
                try
                {
                    // A resumed run already deleted the flag when reading it, so this normally
                    // finds it only on a fresh run.
                    if (File.Exists(resumeFlagPath))
                    {
                        File.Delete(resumeFlagPath);
                        Log("Resume flag cleaned up.");
                    }
                }
                catch (Exception ex)
                {
                    Log("Failed to clean up resume flag: " + ex.Message);
                }

                Log("Update completed successfully.");
                if (launched)
                    Console.WriteLine("App launched successfully!");
                Console.WriteLine("\nPress any key to exit...");
                // Blocks until a key is pressed, keeping the console window open so the user sees
                // the outcome.
                Console.ReadKey();

                // Exit code 0 ends the process here, so nothing after UpdateApp in Main runs on
                // the success path.
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                // Only exceptions not caught inside the steps arrive here; after the keypress the
                // method returns and Main ends.
                Log($"Update failed: {ex}");
                Console.WriteLine("\nUpdate failed: " + ex.Message);
                Console.WriteLine("\nPress any key to exit...");
                Console.ReadKey();
            }
        }

        /// <summary>
        /// Starts this assembly again through the shell's runas verb with the four arguments
        /// quoted; true means only that Process.Start did not throw, not that the user accepted the
        /// prompt.
        /// </summary>
        private static bool TryElevate(string newMsiPath, string oldMsiPath, string productCode, string installedAppExePath)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = Assembly.GetExecutingAssembly().Location,
                    Arguments = $"\"{newMsiPath}\" \"{oldMsiPath}\" \"{productCode}\" \"{installedAppExePath}\"",
                    Verb = "runas",
                    UseShellExecute = true
                };
                Process.Start(startInfo);
                return true;
            }
            catch (Exception ex)
            {
                Log($"Failed to elevate: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Ends every running process named like the installed executable, skipping CRSLUpdater,
        /// with a per-process catch inside and an outer catch around the enumeration.
        /// </summary>
        private static void KillRunningProcesses(string installedAppExePath)
        {
            try
            {
                Log("Killing running processes...");
                // The extension is dropped to match process names, so a path ending in App.exe
                // looks for processes named App.
                var processName = Path.GetFileNameWithoutExtension(installedAppExePath);
                Log("Looking for processes with name: " + processName);

                var processes = Process.GetProcessesByName(processName);

                // Log the number of matching processes found
                Log($"Process {processName}, matching processes: {processes.Length}");

                foreach (var process in processes)
                {
                    try
                    {
                        // Prevents the updater from ending itself when its name matches the target
                        // name.
                        if (process.ProcessName.Equals("CRSLUpdater", StringComparison.OrdinalIgnoreCase))
                        {
                            Log($"Skipping Updater process (ID: {process.Id}).");
                            continue;
                        }
                        Log($"Attempting to kill process: {process.ProcessName} (ID: {process.Id})");
                        KillProcessAndChildren(process.Id, process.ProcessName);
                        // Written whatever taskkill reported, because KillProcessAndChildren
                        // catches its own errors; its own log lines show the actual outcome.
                        Log($"Process {process.Id} killed successfully.");
                    }
                    catch (Exception ex)
                    {
                        Log($"Error killing process {process.Id}: {ex.Message}");
                    }
                }
                Log("Process termination phase completed.");
            }
            catch (Exception ex)
            {
                Log($"Failed to kill running processes: {ex}");
            }
        }

        /// <summary>
        /// Starts the restart monitor first, then runs a silent msiexec uninstall of the product
        /// code and waits for it; returns true only for exit code 0 or 3010, and false on a start
        /// failure or exception.
        /// </summary>
        private static bool UninstallApplicationWithRestart(string productCode, string newMsiPath, string oldMsiPath, string installedAppExePath)
        {
            try
            {
                Log("Starting uninstallation process for product code: " + productCode);
                Log("Uninstallation with auto-restart capability...");

                // Start a background process that will monitor and restart the updater if needed
                StartRestartMonitor(newMsiPath, oldMsiPath, productCode, installedAppExePath);

                // /x removes the product by its code; /quiet shows no UI, /norestart and
                // REBOOT=ReallySuppress hold back any reboot, and MSIRESTARTMANAGERCONTROL=Disable
                // keeps Restart Manager out of the uninstall. With UseShellExecute true,
                // WindowStyle Hidden applies and CreateNoWindow has no effect.
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = "msiexec",
                    Arguments = "/x " + productCode + " /quiet /norestart REBOOT=ReallySuppress MSIRESTARTMANAGERCONTROL=Disable",
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                Log("Executing command: msiexec " + startInfo.Arguments);

                using (Process uninstallProcess = Process.Start(startInfo))
                {
                    if (uninstallProcess != null)
                    {
                        Log("Uninstaller process started successfully in silent mode. Waiting for completion...");
                        // Passing false leaves the cursor on the progress line, which the install
                        // step's leading carriage return later overwrites.
                        ShowProgressWhileProcessRunning(uninstallProcess,
                            "BRIVATRA Wireless Power Test Suite Launcher update is in progress", false);
                        // ExitCode is readable here because the progress loop only returns once
                        // HasExited is true.
                        Log($"Uninstaller process completed. Exit code: {uninstallProcess.ExitCode}");

                        if (!IsMsiSuccess(uninstallProcess.ExitCode))
                        {
                            string errorMessage = GetMsiErrorDescription(uninstallProcess.ExitCode);
                            Log($"Uninstallation failed with exit code {uninstallProcess.ExitCode}: {errorMessage}");
                            // The monitor started above keeps running, but UpdateApp deletes the
                            // flag on this false result, so the monitor's later check finds no
                            // flag and does not restart anything.
                            return false;
                        }
                    }
                    else
                    {
                        Log("Failed to start uninstaller process - Process.Start returned null.");
                        return false;
                    }
                }

                Log("Uninstallation completed successfully.");
                return true;
            }
            catch (Exception ex)
            {
                Log($"Failed to uninstall application: {ex}");
                return false;
            }
        }

        // Creates a simple monitor that will restart the updater if the MSI installer kills it
        private static void StartRestartMonitor(string newMsiPath, string oldMsiPath, string productCode, string installedAppExePath)
        {
            // All failures here are logged only; the uninstall proceeds without a monitor if the
            // script cannot be written or started.
            try
            {
                // Create a batch file that monitors for a resume flag file
                string monitorScript = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "restart_monitor.bat");
                // Location of this assembly, embedded in the script as the program to start again.
                string currentExePath = Assembly.GetExecutingAssembly().Location;

                // The generated script waits 30 seconds, then checks once whether a
                // CRSLUpdater.exe image is in the task list; find sets errorlevel 1 when there is
                // no match, and only then, if the flag file still exists, it reruns this
                // executable with the four original arguments. It deletes itself at the end either
                // way. Doubled quotes in this verbatim string become single quotes in the file.
                string batchContent = $@"@echo off
echo Starting update monitor...
timeout /t 30 /nobreak >nul
echo Checking if updater is still running...
tasklist /fi ""imagename eq CRSLUpdater.exe"" | find /i ""CRSLUpdater.exe"" >nul
if errorlevel 1 (
    if exist ""{resumeFlagPath}"" (
        echo Updater terminated unexpectedly. Restarting...
        ""{currentExePath}"" ""{newMsiPath}"" ""{oldMsiPath}"" ""{productCode}"" ""{installedAppExePath}""
    )
) else (
    echo Updater still running normally.
)
del ""{monitorScript}"" >nul 2>&1
";

                // Overwrites any script left from an earlier run at the same path.
                File.WriteAllText(monitorScript, batchContent);
                Log("Created restart monitor batch file: " + monitorScript);

                // Start the monitor in background
                Process.Start(new ProcessStartInfo()
                {
                    FileName = "cmd.exe",
                    Arguments = "/c \"" + monitorScript + "\"",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                });

                // The started cmd process is neither awaited nor kept, so it runs on independently
                // of this process.
                Log("Restart monitor started successfully.");
            }
            catch (Exception ex)
            {
                Log("Failed to start restart monitor: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs up to two attempts with the new package, then, if none succeeded and the old
        /// package file exists, up to two with the old one; a fatal code ends a round early. On a
        /// success from either round it deletes the package folders and returns true. Example: new
        /// attempt 1 returns 1618, not fatal, so after 3 seconds attempt 2 runs; if that returns
        /// 1619, which is fatal, the fallback round starts.
        /// </summary>
        private static bool InstallNewMsiWithRetry(string newMsiPath, string oldMsiPath)
        {
            try
            {
                Log("Starting installation process for MSI: " + newMsiPath);
                // Reports the fallback path only when it is non-empty and the file exists, the
                // same test the fallback round uses below.
                Log("Fallback MSI available: " + (!string.IsNullOrEmpty(oldMsiPath) && File.Exists(oldMsiPath) ? oldMsiPath : "None"));
                Log("Installing new version silently with restart manager disabled...");

                bool installSuccess = false;
                // The same limit applies to both the new and the fallback round.
                int maxAttempts = 2;

                for (int attempt = 1; attempt <= maxAttempts; attempt++)
                {
                    try
                    {
                        Log($"Install attempt {attempt} of {maxAttempts} starting in silent mode...");

                        // /i installs from the quoted package path with no UI and any reboot held
                        // back; unlike the uninstall, Restart Manager is not disabled here.
                        ProcessStartInfo startInfo = new ProcessStartInfo()
                        {
                            FileName = "msiexec",
                            Arguments = "/i \"" + newMsiPath + "\" /quiet /norestart REBOOT=ReallySuppress",
                            UseShellExecute = false,
                            CreateNoWindow = true
                        };

                        Log("Executing command: msiexec " + startInfo.Arguments);

                        using (Process installProcess = Process.Start(startInfo))
                        {
                            if (installProcess != null)
                            {
                                Log("Installer process started successfully in silent mode. Waiting for completion...");
                                ShowProgressWhileProcessRunning(installProcess,
                                    "BRIVATRA Wireless Power Test Suite Launcher update is in progress", false);

                                // A newline only on success; after a failure the cursor stays on
                                // the progress line and the next attempt's carriage return
                                // overwrites it.
                                if (IsMsiSuccess(installProcess.ExitCode))
                                {
                                    // Move newline after completion of progress indicator.
                                    Console.WriteLine();
                                }

                                Log($"Installer process completed. Exit code: {installProcess.ExitCode}");

                                if (IsMsiSuccess(installProcess.ExitCode))
                                {
                                    installSuccess = true;
                                    Log($"Installation attempt {attempt} completed successfully.");
                                    break;
                                }
                                else
                                {
                                    string errorMessage = GetMsiErrorDescription(installProcess.ExitCode);
                                    Log($"Installation failed with exit code {installProcess.ExitCode}: {errorMessage}");
                                    // Fatal codes end this round at once, skipping the 3-second
                                    // wait and any remaining attempt.
                                    if (IsFatalMsiError(installProcess.ExitCode))
                                        break;

                                    // No wait after the last attempt, so control goes straight on
                                    // to the fallback check.
                                    if (attempt < maxAttempts)
                                    {
                                        Log($"Waiting 3 seconds before retry attempt {attempt + 1}...");
                                        Thread.Sleep(3000);
                                    }
                                }
                            }
                            else
                            {
                                // A null process counts as a used attempt and the loop moves on
                                // without waiting.
                                Log("Failed to start installer process - Process.Start returned null.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception, such as msiexec failing to start, also uses up only this
                        // attempt.
                        Log($"Error during install attempt {attempt}: {ex}");
                    }
                }

                if (!installSuccess)
                {
                    Log("Installation failed after multiple attempts with new MSI. Attempting fallback to old MSI...");

                    // Try fallback installation with old MSI
                    if (!string.IsNullOrEmpty(oldMsiPath) && File.Exists(oldMsiPath))
                    {
                        Log("Starting fallback installation with old MSI: " + oldMsiPath);

                        // Same attempt count, fatal-code check and 3-second wait as the first
                        // round.
                        for (int attempt = 1; attempt <= maxAttempts; attempt++)
                        {
                            try
                            {
                                Log($"Fallback install attempt {attempt} of {maxAttempts} starting...");

                                ProcessStartInfo startInfo = new ProcessStartInfo()
                                {
                                    FileName = "msiexec",
                                    Arguments = "/i \"" + oldMsiPath + "\" /quiet /norestart REBOOT=ReallySuppress",
                                    UseShellExecute = false,
                                    CreateNoWindow = true
                                };

                                Log("Executing fallback command: msiexec " + startInfo.Arguments);

                                using (Process installProcess = Process.Start(startInfo))
                                {
                                    if (installProcess != null)
                                    {
                                        Log("Fallback installer process started successfully. Waiting for completion...");
                                        ShowProgressWhileProcessRunning(installProcess,
                                            "BRIVATRA Wireless Power Test Suite Launcher update is in progress", false);

                                        if (IsMsiSuccess(installProcess.ExitCode))
                                        {
                                            // Move newline after completion of progress indicator.
                                            Console.WriteLine();
                                        }

                                        Log($"Fallback installer process completed. Exit code: {installProcess.ExitCode}");

                                        if (IsMsiSuccess(installProcess.ExitCode))
                                        {
                                            installSuccess = true;
                                            Log($"Fallback installation attempt {attempt} completed successfully.");
                                            break;
                                        }
                                        else
                                        {
                                            string errorMessage = GetMsiErrorDescription(installProcess.ExitCode);
                                            Log($"Fallback installation failed with exit code {installProcess.ExitCode}: {errorMessage}");
                                            if (IsFatalMsiError(installProcess.ExitCode))
                                                break;

                                            if (attempt < maxAttempts)
                                            {
                                                Log($"Waiting 3 seconds before fallback retry attempt {attempt + 1}...");
                                                Thread.Sleep(3000);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Log("Failed to start fallback installer process - Process.Start returned null.");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log($"Error during fallback install attempt {attempt}: {ex}");
                            }
                        }
                    }
                    else
                    {
                        Log("Old MSI path is invalid or file does not exist: " + oldMsiPath);
                    }

                    if (!installSuccess)
                    {
                        Log("Both new and fallback installation attempts failed. Update aborted.");
                        // Reached only when both rounds failed or the fallback round could not
                        // run; no folders are deleted in this case.
                        return false;
                    }
                }

                // Cleanup runs after a success from either round, so both package folders are
                // removed even when the old package was the one installed.
                Log("Installation process completed successfully.");

                // Clean up old and new MSI version folders after successful installation
                CleanupMsiFolders(newMsiPath, oldMsiPath);

                return true;
            }
            catch (Exception ex)
            {
                Log($"Failed to install new MSI: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Deletes, recursively, the directory holding each package, but only if the package file
        /// still exists; the old directory is skipped when it equals the new one, compared
        /// case-insensitively. Example: packages at pkgs\2.0\app.msi and pkgs\1.0\app.msi remove
        /// both folders. Every failure is logged and swallowed.
        /// </summary>
        private static void CleanupMsiFolders(string newMsiPath, string oldMsiPath)
        {
            try
            {
                Log("Starting cleanup of MSI version folders...");

                // Delete new MSI folder (the one that was just installed)
                if (!string.IsNullOrEmpty(newMsiPath) && File.Exists(newMsiPath))
                {
                    // Everything in that folder is removed, not only the package file.
                    string? newMsiDirectory = Path.GetDirectoryName(newMsiPath);
                    if (!string.IsNullOrEmpty(newMsiDirectory))
                    {
                        if (Directory.Exists(newMsiDirectory))
                        {
                            try
                            {
                                // The folder's own name is logged as the version, for example
                                // "2.0" for pkgs\2.0\app.msi.
                                string versionName = Path.GetFileName(newMsiDirectory);
                                Log($"Deleting new MSI version folder: {newMsiDirectory} (version: {versionName})");
                                Directory.Delete(newMsiDirectory, true);
                                Log("Successfully deleted new MSI folder: " + newMsiDirectory);
                            }
                            catch (Exception ex)
                            {
                                Log("Failed to delete new MSI folder " + newMsiDirectory + ": " + ex.Message);
                            }
                        }
                    }
                }

                // Delete old MSI folder (the one that was uninstalled)
                if (!string.IsNullOrEmpty(oldMsiPath) && File.Exists(oldMsiPath))
                {
                    string? oldMsiDirectory = Path.GetDirectoryName(oldMsiPath);
                    // Recomputed here because the first block's variable is scoped inside it.
                    string? newMsiDirectory = !string.IsNullOrEmpty(newMsiPath) ? Path.GetDirectoryName(newMsiPath) : null;

                    if (!string.IsNullOrEmpty(oldMsiDirectory))
                    {
                        // An empty new path maps to "", which the non-empty old directory never
                        // equals, so the old folder is then deleted.
                        string newMsiFolderPath = newMsiDirectory ?? "";

                        // Only delete if it's not the same as the new MSI folder
                        if (Directory.Exists(oldMsiDirectory) && !string.Equals(oldMsiDirectory, newMsiFolderPath, StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                string versionName = Path.GetFileName(oldMsiDirectory);
                                Log($"Deleting old MSI version folder: {oldMsiDirectory} (version: {versionName})");
                                Directory.Delete(oldMsiDirectory, true);
                                Log("Successfully deleted old MSI folder: " + oldMsiDirectory);
                            }
                            catch (Exception ex)
                            {
                                Log("Failed to delete old MSI folder " + oldMsiDirectory + ": " + ex.Message);
                            }
                        }
                        else if (string.Equals(oldMsiDirectory, newMsiFolderPath, StringComparison.OrdinalIgnoreCase))
                        {
                            // If both packages sat in one folder and the first block already
                            // deleted it, the old file no longer exists and this block is not
                            // entered at all.
                            Log("Old MSI folder is the same as new MSI folder - skipping duplicate cleanup");
                        }
                    }
                }

                Log("MSI folder cleanup completed.");
            }
            catch (Exception ex)
            {
                Log("Error during MSI folder cleanup: " + ex.Message);
            }
        }

        // Helper method to get descriptive MSI error messages
        private static string GetMsiErrorDescription(int exitCode)
        {
            // Maps Windows Installer exit codes to fixed text for log lines; codes missing from
            // the switch, including 3010, fall to the default and just show the number.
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

        // 0, or 3010: a success whose restart REBOOT=ReallySuppress held back
        private static bool IsMsiSuccess(int exitCode) => exitCode == 0 || exitCode == 3010;

        // Helper method to determine if an MSI error is fatal (shouldn't be retried)
        private static bool IsFatalMsiError(int exitCode)
        {
            // The array is rebuilt on every call and scanned linearly; codes not listed, such as
            // 1603 or 1618, are treated as retryable.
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
        /// Starts the installed executable and reports whether a process object came back; it does
        /// not wait for or watch the application.
        /// </summary>
        private static bool RelaunchApplication(string installedAppExePath)
        {
            try
            {
                Log("Attempting to relaunch application at: " + installedAppExePath);

                // A missing file gives false without an exception, for example when the fallback
                // package installed to a different path.
                if (!File.Exists(installedAppExePath))
                {
                    Log("Application executable not found at path: " + installedAppExePath);
                    return false;
                }

                Log("Starting application process...");
                Process appProcess = Process.Start(installedAppExePath);

                if (appProcess != null)
                {
                    Log($"Application launched successfully. Process ID: {appProcess.Id}");
                }
                else
                {
                    Log("Failed to start application - Process.Start returned null");
                }
                return appProcess != null;
            }
            catch (Exception ex)
            {
                Log($"Failed to relaunch application: {ex}");
                return false;
            }
        }

        /// <summary>
        /// With UAC enabled, IsInRole is true only for an elevated token, because a filtered token
        /// lacks the active Administrators role; any failure returns false, which sends UpdateApp
        /// to TryElevate.
        /// </summary>
        private static bool IsRunAsAdministrator()
        {
            try
            {
                using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
                {
                    WindowsPrincipal principal = new WindowsPrincipal(currentIdentity);
                    return principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch (Exception ex)
            {
                Log($"Failed to check administrator status: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Two guards in the first try skip this process and any process named CRSLUpdater; if that
        /// check throws, for example because the ID no longer exists, the error is logged and the
        /// kill is still attempted.
        /// </summary>
        private static void KillProcessAndChildren(int pid, string pName)
        {
            try
            {
                Log($"Entering KillProcessAndChildren (ID: {pid}, Name: {pName}).");

                var currentProcess = Process.GetCurrentProcess();
                Log($"Getting current process (ID: {currentProcess.Id}, Name: {currentProcess.ProcessName}).");

                if (pid == currentProcess.Id)
                {
                    Log($"Skipping termination of Updater process (ID: {pid}, Name: {pName}).");
                    return;
                }

                var processToKill = Process.GetProcessById(pid);
                if (processToKill.ProcessName.Equals("CRSLUpdater", StringComparison.OrdinalIgnoreCase))
                {
                    Log($"Skipping termination of Updater process (Name: {processToKill.ProcessName}, ID: {pid}).");
                    return;
                }
            }
            catch (Exception ex)
            {
                Log($"Exception during process validation for ID: {pid}, Name: {pName}: {ex.Message}");
            }

            try
            {
                // Introduce a delay before terminating the process
                Log($"Waiting 1 second before terminating process ID: {pid}...");
                // A fixed one-second pause per process, so each match found by
                // KillRunningProcesses adds a second to step 1.
                Thread.Sleep(1000);

                Log($"Killing process ID: {pid}... process Name: {pName}");
                // /T ends the target and its child processes, /F forces it; output is redirected
                // and no window is shown so the command stays silent.
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = "taskkill",
                    Arguments = $"/PID {pid} /T /F",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                Log("Executing taskkill command: taskkill " + startInfo.Arguments);

                using (Process killProcess = Process.Start(startInfo))
                {
                    if (killProcess != null)
                    {
                        // Waits with no timeout; a non-zero taskkill exit code is logged but not
                        // raised to the caller.
                        killProcess.WaitForExit();
                        Log($"Taskkill command completed with exit code: {killProcess.ExitCode}");
                        if (killProcess.ExitCode == 0)
                        {
                            Log($"Successfully terminated process ID: {pid} ({pName})");
                        }
                        else
                        {
                            Log($"Taskkill returned non-zero exit code {killProcess.ExitCode} for process ID: {pid}");
                        }
                    }
                    else
                    {
                        Log($"Failed to start taskkill process for ID: {pid}");
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"Exception during killing process ID: {pid}, Name: {pName}: {ex}");
            }
        }
    }
}
