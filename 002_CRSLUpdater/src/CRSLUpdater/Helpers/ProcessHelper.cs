/*
 * Finds and force-terminates processes whose name matches the installed executable, and draws a
 * console progress line while another process runs. KillRunningProcesses enumerates matches by
 * name and hands each process ID to a caller-supplied kill action, which KillProcessAndChildren
 * can serve once bound to a logger. Logging is injected through delegates rather than written
 * here. Processes named CRSLUpdater, and in KillProcessAndChildren the calling process itself, are
 * skipped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace CRSLUpdater.Helpers
{
    public static class ProcessHelper
    {
        public static void KillRunningProcesses(string installedAppExePath, Action<string> log, Action<int, string> killProcessAndChildren)
        {
            log("Killing running processes...");
            // Process names carry no directory or extension, so a path ending in Tool.exe is
            // searched as Tool.
            var processName = Path.GetFileNameWithoutExtension(installedAppExePath);
            log("Looking for processes with name: " + processName);

            var processes = Process.GetProcessesByName(processName);

            // Log the number of matching processes found
            log($"Process {processName}, matching processes: {processes.Length}");

            foreach (var process in processes)
            {
                try
                {
                    // Guards the case where the updater itself matches the target name, so it is
                    // not handed to the kill action.
                    if (process.ProcessName.Equals("CRSLUpdater", StringComparison.OrdinalIgnoreCase))
                    {
                        log($"Skipping Updater process (ID: {process.Id}).");
                        continue;
                    }
                    log($"Attempting to kill process: {process.ProcessName} (ID: {process.Id})");
                    // Errors are caught per process so one failure does not stop the remaining
                    // matches.
                    killProcessAndChildren(process.Id, process.ProcessName);
                    log($"Process {process.Id} killed successfully.");
                }
                catch (Exception ex)
                {
                    log($"Error killing process {process.Id}: {ex.Message}");
                }
            }
            log("Process termination phase completed.");
        }

        public static void KillProcessAndChildren(int pid, string pName, Action<string> log)
        {
            try
            {
                log($"Entering KillProcessAndChildren (ID: {pid}, Name: {pName}).");

                var currentProcess = Process.GetCurrentProcess();
                log($"Getting current process (ID: {currentProcess.Id}, Name: {currentProcess.ProcessName}).");

                // First guard compares against this process's own ID, independent of its name.
                if (pid == currentProcess.Id)
                {
                    log($"Skipping termination of Updater process (ID: {pid}, Name: {pName}).");
                    return;
                }

                // GetProcessById throws if the process has already exited; the catch below logs
                // that and execution still continues into the taskkill step.
                var processToKill = Process.GetProcessById(pid);
                if (processToKill.ProcessName.Equals("CRSLUpdater", StringComparison.OrdinalIgnoreCase))
                {
                    log($"Skipping termination of Updater process (Name: {processToKill.ProcessName}, ID: {pid}).");
                    return;
                }
            }
            catch (Exception ex)
            {
                log($"Exception during process validation for ID: {pid}, Name: {pName}: {ex.Message}");
            }

            try
            {
                // Introduce a delay before terminating the process
                log($"Waiting 1 second before terminating process ID: {pid}...");
                // A fixed one-second pause per process, so killing three matches adds three
                // seconds.
                Thread.Sleep(1000);

                log($"Killing process ID: {pid}... process Name: {pName}");
                // /T also ends the target's child processes and /F forces termination; output is
                // redirected and no window is created so the command runs silently.
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = "taskkill",
                    Arguments = $"/PID {pid} /T /F",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                log("Executing taskkill command: taskkill " + startInfo.Arguments);

                using (Process killProcess = Process.Start(startInfo))
                {
                    if (killProcess != null)
                    {
                        // Waits with no timeout; exit code 0 means taskkill succeeded, any other
                        // code is only logged.
                        killProcess.WaitForExit();
                        log($"Taskkill command completed with exit code: {killProcess.ExitCode}");
                        if (killProcess.ExitCode == 0)
                        {
                            log($"Successfully terminated process ID: {pid} ({pName})");
                        }
                        else
                        {
                            log($"Taskkill returned non-zero exit code {killProcess.ExitCode} for process ID: {pid}");
                        }
                    }
                    else
                    {
                        log($"Failed to start taskkill process for ID: {pid}");
                    }
                }
            }
            catch (Exception ex)
            {
                log($"Exception during killing process ID: {pid}, Name: {pName}: {ex}");
            }
        }

        /// <summary>
        /// Prints one dot every 500 ms until the process exits, then ends the line.
        /// </summary>
        public static void ShowProgressWhileProcessRunning(Process process, string message)
        {
            // Print the initial message without a trailing newline.
            Console.Write(message);

            int counter = 0;
            while (!process.HasExited)
            {
                Console.Write(".");
                counter++;

                // The 61st dot, about 30 seconds in, triggers a redraw: spaces cover the message
                // plus the dots, then the message is printed again so the line stays bounded.
                if (counter > 60)
                {
                    // Clear the printed progress and reset counter
                    Console.Write("\r" + new string(' ', message.Length + counter) + "\r" + message);
                    counter = 0;
                }

                Thread.Sleep(500);
            }
            Console.WriteLine();
        }
    }
}
