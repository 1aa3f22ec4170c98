/*
 * Drives the built CRSLUpdater.exe end to end under mono. Each run copies the executable into a
 * fresh temporary folder, where it writes UpdaterLog.txt and keeps its resume flag. The scripts
 * folder named by StubsBin comes first on PATH, so the updater's msiexec and taskkill calls reach
 * those scripts. Tests create empty MSI files in per-version folders and run the updater with a
 * new MSI, an old MSI, a product code and an executable path, then assert on its log and the file
 * system. The cases cover a full update, a failed uninstall, a missing new MSI that falls back to
 * the old one, and too few arguments.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Versioning;
using Xunit;

namespace CRSLUpdater.Tests
{
    /// <summary>Runs the built CRSLUpdater.exe under mono with the msiexec and taskkill stand-ins first on PATH.</summary>
    public class UpdaterTests
    {
        /// <summary>
        /// Reads values that the test project stores as AssemblyMetadata attributes; First throws
        /// if a key is absent.
        /// </summary>
        private static string Metadata(string key) =>
            typeof(UpdaterTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value;

        private readonly string workDir = Directory.CreateTempSubdirectory("crsl-updater-").FullName;
        /// <summary>
        /// Placed ahead of the StubsBin folder on PATH, so a test can put its own msiexec before
        /// the default script.
        /// </summary>
        private string pathPrefix = "";

        /// <summary>Runs a copy of the updater from workDir, where it keeps its log and resume flag.</summary>
        private (string Output, string Log) RunUpdater(params string[] args)
        {
            string exe = Path.Combine(workDir, "CRSLUpdater.exe");
            // Copying into workDir ties the updater's log and flag files to this test's folder,
            // and overwrite allows more than one run per test.
            File.Copy(Metadata("UpdaterExe"), exe, true);
            var startInfo = new ProcessStartInfo("mono") { RedirectStandardOutput = true, RedirectStandardInput = true };
            startInfo.ArgumentList.Add(exe);
            args.ToList().ForEach(startInfo.ArgumentList.Add);
            // PATH entries are joined with colons, the Unix separator.
            startInfo.Environment["PATH"] = pathPrefix + Path.GetFullPath(Metadata("StubsBin")) + ":" + Environment.GetEnvironmentVariable("PATH");

            using var updater = Process.Start(startInfo);
            // Standard input is closed at once, so the updater sees end of input rather than
            // waiting on the console.
            updater.StandardInput.Close();
            // Output is read to the end before waiting, which keeps the child from blocking on a
            // full pipe; the wait then allows two minutes.
            string output = updater.StandardOutput.ReadToEnd();
            Assert.True(updater.WaitForExit(120000));
            string logFile = Path.Combine(workDir, "UpdaterLog.txt");
            // A missing log file yields an empty string, which the usage test relies on.
            return (output, File.Exists(logFile) ? File.ReadAllText(logFile) : "");
        }

        private string CreateMsi(string version)
        {
            string msi = Path.Combine(workDir, version, "Launcher.msi");
            Directory.CreateDirectory(Path.GetDirectoryName(msi));
            // An empty file is enough because msiexec here resolves to the script on PATH; only
            // the path and its per-version folder are used.
            File.WriteAllText(msi, "");
            return msi;
        }

        [Fact]
        [UnsupportedOSPlatform("windows")]
        public void Update_EndsTheAppReplacesTheProductCleansUpAndRelaunches()
        {
            string newMsi = CreateMsi("2.0.0"), oldMsi = CreateMsi("1.0.0");
            string running = Path.Combine(workDir, "UpdTarget");
            // A copy of /bin/sleep named UpdTarget, sleeping for 300 seconds, gives the updater a
            // live process whose name matches exePath without its extension.
            File.Copy("/bin/sleep", running);
            using var app = Process.Start(running, "300");
            string exePath = Path.Combine(workDir, "app", "UpdTarget.exe");
            string relaunched = Path.Combine(workDir, "relaunched");
            Directory.CreateDirectory(Path.GetDirectoryName(exePath));
            // The file at exePath is a shell script that only touches the relaunched marker, so a
            // relaunch shows up as that file appearing.
            File.WriteAllText(exePath, $"#!/bin/sh\ntouch '{relaunched}'\n");
            File.SetUnixFileMode(exePath, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            var (_, log) = RunUpdater(newMsi, oldMsi, "{PRODUCT-CODE}", exePath);

            Assert.True(app.HasExited);
            Assert.Contains("Executing command: msiexec /x {PRODUCT-CODE}", log);
            Assert.Contains("Uninstaller process completed. Exit code: 0", log);
            Assert.Contains("Installation attempt 1 completed successfully.", log);
            // After a successful install, both per-version folders must be gone.
            Assert.False(Directory.Exists(Path.GetDirectoryName(newMsi)));
            Assert.False(Directory.Exists(Path.GetDirectoryName(oldMsi)));
            // The relaunch is detected by polling for the marker file for up to five seconds.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(relaunched), 5000));
            Assert.Contains("Update completed successfully.", log);
        }

        [Fact]
        [UnsupportedOSPlatform("windows")]
        public void Update_WhenTheUninstallFails_StopsAndLeavesNoResumeFlag()
        {
            string failingMsiexec = Path.Combine(workDir, "failing", "msiexec");
            Directory.CreateDirectory(Path.GetDirectoryName(failingMsiexec));
            File.WriteAllText(failingMsiexec, "#!/bin/sh\nexit 1\n");
            File.SetUnixFileMode(failingMsiexec, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            // With this folder first on PATH, every msiexec call exits with 1, so the uninstall
            // step fails.
            pathPrefix = Path.GetDirectoryName(failingMsiexec) + ":";

            var (_, log) = RunUpdater(CreateMsi("2.0.0"), CreateMsi("1.0.0"), "{PRODUCT-CODE}", Path.Combine(workDir, "App.exe"));

            Assert.Contains("Uninstallation failed with exit code 1:", log);
            // The log must not reach step 3, showing that the updater stopped right after the
            // failed uninstall.
            Assert.DoesNotContain("Starting Step 3", log);
            // A flag left behind would make the next run skip the kill and the uninstall.
            Assert.False(File.Exists(Path.Combine(workDir, "update_resume.flag")));
        }

        [Fact]
        public void Update_WithTheNewMsiMissing_InstallsTheOldMsiInstead()
        {
            string oldMsi = CreateMsi("1.0.0");

            // The new MSI path points at a file that is never created.
            var (_, log) = RunUpdater(Path.Combine(workDir, "2.0.0", "Launcher.msi"), oldMsi, "{PRODUCT-CODE}", Path.Combine(workDir, "App.exe"));

            // Off Windows an exit status has 8 bits: the stand-in's 1619 arrives as 83, which is not
            // one of the fatal codes, so here the new MSI is retried before the fallback.
            Assert.Contains("Installation failed after multiple attempts with new MSI.", log);
            Assert.Contains($"Executing fallback command: msiexec /i \"{oldMsi}\"", log);
            Assert.Contains("Fallback installation attempt 1 completed successfully.", log);
            Assert.Contains("Update completed successfully.", log);
        }

        [Fact]
        public void FewerThanFourArguments_PrintTheUsageLine()
        {
            var (output, log) = RunUpdater("new.msi", "old.msi", "{PRODUCT-CODE}");

            // Three arguments are one short, so the usage line goes to standard output and no log
            // file is created.
            Assert.StartsWith("Usage: MyAppUpdater <latestMSIPath> <currentMSIPath> <productCode> <exePath>", output);
            Assert.Equal("", log);
        }
    }
}
