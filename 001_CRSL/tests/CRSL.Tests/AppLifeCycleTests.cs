/*
 * Drives the lifecycle actions through the host from TestService.Start and checks the JSON
 * answers, the metadata store and the files left on disk. Each test starts its own host, and a
 * test that needs entries writes them with MetaDataHelper.SerializeToExcel. A running app is a
 * real process named AppName, so the lookup by executable name finds it.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Text.Json.Nodes;
using CRSL.Helper;
using CRSL.Helper.Artifacts;
using Xunit;

namespace CRSL.Tests
{
    public class AppLifeCycleTests
    {
        private const string AppName = "CrslTestTarget";

        /// <summary>A process whose executable name is the app's name.</summary>
        private static Process StartAppProcess()
        {
            // Copying /bin/sleep under AppName makes the process name CrslTestTarget.
            // GetExecutableName leaves that name unchanged because it has no folder and no .exe.
            // This path exists only on Unix-like systems.
            string executable = Path.Combine(TestService.WorkDir, AppName);
            File.Copy("/bin/sleep", executable, true);
            // The 300-second sleep outlives the test, so the process stays up until a Kill action
            // or the test ends it.
            return Process.Start(executable, "300");
        }

        [Fact]
        public async Task Kill_EndsTheAppProcess_OrSaysItWasNotClosed()
        {
            using var factory = TestService.Start();
            var client = factory.CreateClient();
            using var app = StartAppProcess();

            var killed = await TestService.PostAction(client, Actions.Kill, AppName);
            // The first Kill already ended the process, so the second one finds nothing running
            // and gets the not-closed answer.
            var notRunning = await TestService.PostAction(client, Actions.Kill, AppName);

            // Each answer nests a message object that holds the text and a success flag.
            Assert.Equal("Application killed successfully.", (string)killed["message"]["message"]);
            Assert.True(app.HasExited);
            Assert.Equal("Application not close, Close it manually.", (string)notRunning["message"]["message"]);
            Assert.False((bool)notRunning["message"]["success"]);
        }

        [Fact]
        public async Task Uninstall_WhileTheAppRuns_AsksToCloseItFirst()
        {
            using var factory = TestService.Start();
            using var app = StartAppProcess();
            try
            {
                var answer = await TestService.PostAction(factory.CreateClient(), Actions.Unintall, AppName);

                Assert.False((bool)answer["message"]["success"]);
                Assert.Equal("Please close the application before proceeding with the uninstallation.", (string)answer["message"]["message"]);
                // A refused uninstall leaves the process running, so it is still alive at this
                // point.
                Assert.False(app.HasExited);
            }
            finally
            {
                // Killing in finally ends the sleeper even when an assertion fails, so it does not
                // run on after the test.
                app.Kill();
            }
        }

        [Fact]
        public async Task RepairLaunchAppInfoAndPutMetadata_GiveTheirAnswers()
        {
            using var factory = TestService.Start();
            var client = factory.CreateClient();
            // One C3 TPT 1.0.0 entry is written straight into the store before the actions read
            // it.
            MetaDataHelper.SerializeToExcel([TestService.Entry("C3 TPT", "1.0.0")]);

            var repair = await TestService.PostAction(client, Actions.Repair, "C3 TPT");
            var launch = await TestService.PostAction(client, Actions.Launch, "C3 TPT");
            var putMetadata = await client.PutAsync("metadata", null);

            Assert.Equal("Repair functionality is not yet implemented.", (string)repair["message"]["message"]);
            Assert.Empty(repair["metadata"].AsArray()); // no access key
            // Off Windows no installed application is found to launch; reading the list still succeeds.
            Assert.Equal("Application launch error", (string)launch["message"]["message"]);
            Assert.Equal("true", await client.GetStringAsync("appinfo"));
            Assert.Equal("Metadata updated successfully.", await putMetadata.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Install_DownloadsExtractsAndRecordsTheExePath()
        {
            using var factory = TestService.Start();
            TestService.UseDriveStandIn();
            // The zip holds one empty CrslApp.exe entry and sits in TestService.DriveFolder. The
            // install action reaches it through TestService.DriveUrl plus the file name.
            using (var zip = ZipFile.Open(Path.Combine(TestService.DriveFolder, "CrslApp.zip"), ZipArchiveMode.Create))
                zip.CreateEntry("CrslApp.exe").Open().Dispose();
            MetaDataHelper.SerializeToExcel([TestService.Entry("C3 TPT", "1.0.0", installerPath: TestService.DriveUrl + "CrslApp.zip")]);

            var answer = await TestService.PostAction(factory.CreateClient(), Actions.Install, "C3 TPT");

            string exePath = Path.Combine(AppConstants.ExecutableFilesPath, "CrslApp.exe");
            Assert.True(File.Exists(exePath));
            Assert.False(File.Exists(Path.Combine(AppConstants.ExecutableFilesPath, "CrslApp.zip")));
            // With local set, GetInstallerPathValue returns ActualEXEPath, so this checks that the
            // path of the extracted exe was written back to the store.
            Assert.Equal(exePath, MetaDataHelper.GetInstallerPathValue("C3 TPT", "1.0.0", true));
            // Off Windows the installer itself cannot be started.
            Assert.Equal("Application Installation Error", (string)answer["message"]["message"]);
        }

        [Fact]
        public async Task Install_WhenTheDownloadFails_RaisesThePopupUntilAnswered()
        {
            using var factory = TestService.Start();
            TestService.UseDriveStandIn();
            // Missing.zip is never created, so the download fails.
            MetaDataHelper.SerializeToExcel([TestService.Entry("C3 TPT", "1.0.0", installerPath: TestService.DriveUrl + "Missing.zip")]);
            var client = factory.CreateClient();

            var answer = await TestService.PostAction(client, Actions.Install, "C3 TPT");
            var popup = JsonNode.Parse(await client.GetStringAsync("GetPolingBucketData"));
            // Answering the popup with Ok true clears its yesNo flag, which afterAnswer shows.
            await client.PutAsync("UpdatePopupResponse", TestService.JsonContent(new { Ok = true }));
            var afterAnswer = JsonNode.Parse(await client.GetStringAsync("GetPolingBucketData"));

            Assert.False((bool)answer["message"]["success"]);
            Assert.True((bool)popup["Install"]["yesNo"]);
            Assert.Equal("Unable to download the file. Please attempt the download again.", (string)popup["Install"]["displayText"]);
            Assert.False((bool)afterAnswer["Install"]["yesNo"]);
        }
    }
}
