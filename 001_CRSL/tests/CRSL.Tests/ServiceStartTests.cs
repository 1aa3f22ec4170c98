/*
 * Starts the CRSL service as a separate dotnet process on a free loopback port, with its own
 * working directory. The process tests check the network-status answer against this machine's own
 * state and check the lines the startup task writes to the day's log file. They also check that a
 * shutdown request ends the process with exit code 0. The last test calls the access-key filter
 * in-process and checks that an empty, malformed or unrecognised key lets no metadata through.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using CRSL.Helper.Artifacts;
using CRSL.Helper.ControllerHelper.AppLifeCycleControllerHelper;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace CRSL.Tests
{
    public class ServiceStartTests
    {
        /// <summary>Runs the built service the way the README starts it, in its own data folder.</summary>
        private static (Process Service, HttpClient Client, string DataFolder) StartServiceProcess()
        {
            // A unique folder per call keeps each process's data apart, since the returned data
            // folder is AppConstants.BaseDir resolved under this working directory.
            string dataFolder = Path.Combine(TestService.WorkDir, "process-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataFolder);
            int port = TestService.FreePort();
            var startInfo = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "CRSL.dll"),
                "--contentRoot", AppContext.BaseDirectory, "--urls", $"http://127.0.0.1:{port}"])
            {
                WorkingDirectory = dataFolder,
                RedirectStandardOutput = true
            };
            var service = Process.Start(startInfo);
            // Standard output is redirected and drained asynchronously, so the service cannot
            // stall on a full output pipe.
            service.BeginOutputReadLine();
            // Returns only once a TCP connection succeeds, so the requests that follow do not race
            // the service's startup.
            TestService.WaitForPort(port);
            return (service, new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") }, Path.Combine(dataFolder, AppConstants.BaseDir));
        }

        [Fact]
        public async Task Service_StartsRunsStartupTaskLogsDailyAndAnswersNetworkStatus()
        {
            var (service, client, dataFolder) = StartServiceProcess();
            try
            {
                string answer = await client.GetStringAsync("network-status");

                Assert.Equal(NetworkInterface.GetIsNetworkAvailable().ToString().ToLowerInvariant(), answer);
                // The log file name carries the local date as yyyyMMdd, so the test expects one
                // file per day.
                string logFile = Path.Combine(dataFolder, "Logs", $"CRSL-{DateTime.Now:yyyyMMdd}.log");
                string log = File.ReadAllText(logFile);
                Assert.Contains("Startup task is running...", log);
                Assert.Contains("Cloud sync skipped: no credential file", log);
                Assert.Contains("Error launching the application", log);
                // An interpolated bool prints as True or False, hence the case-insensitive match
                // against the lowercase HTTP answer.
                Assert.Contains($"Network Status: {answer == "true"}", log, StringComparison.OrdinalIgnoreCase);
            }
            finally
            {
                // The process is killed even when an assertion fails, so no service outlives the
                // test.
                service.Kill();
            }
        }

        [Fact]
        public async Task Shutdown_AnswersAndStopsTheService()
        {
            var (service, client, _) = StartServiceProcess();

            var response = await client.PostAsync("api/shutdown", null);

            Assert.Equal("Shutting down", await response.Content.ReadAsStringAsync());
            // Allows up to 20 seconds for the process to exit on its own after the shutdown
            // request.
            Assert.True(service.WaitForExit(20000));
            Assert.Equal(0, service.ExitCode);
        }

        [Fact]
        public void FilterMetadataByAccessKey_WithoutValidKey_ReturnsNothing()
        {
            var metadata = new List<CRSL.Models.CRSLMetaDataInfo> { TestService.Entry("C3 TPT", "1.0.0", installed: true) };
            // The keys are empty, not base64 after the prefix, and well-formed base64 of random
            // bytes, and none of them may unlock the entry.
            foreach (var key in new[] { "", "ssh-rsa not*base64 user@host", "ssh-rsa " + Convert.ToBase64String(Guid.NewGuid().ToByteArray()) })
            {
                // AppConstants is re-initialised for each key from an in-memory configuration that
                // holds only Secrets:SSHKey.
                AppConstants.Initialize(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["Secrets:SSHKey"] = key }).Build());

                Assert.Empty(HelperForActions.FilterMetadataByAccessKey(metadata));
            }
        }
    }
}
