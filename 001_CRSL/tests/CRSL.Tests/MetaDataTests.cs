/*
 * Exercises the metadata store through the in-process service. Each test starts the service on an
 * empty data folder with TestService.Start and writes entries with
 * MetaDataHelper.SerializeToExcel. The entries are then read back through the HTTP metadata
 * endpoint or directly through MetaDataHelper. The first test checks that a metadata request
 * rewrites the store, keeping an executable path whose file exists and blanking one whose file
 * does not. The second checks that every property survives a write and a read, and that path
 * lookups match on both app mode and version.
 */
using System.Net.NetworkInformation;
using System.Text.Json.Nodes;
using CRSL.Helper;
using CRSL.Helper.Artifacts;
using CRSL.Models;
using Xunit;

namespace CRSL.Tests
{
    public class MetaDataTests
    {
        [Fact]
        public async Task GetMetadata_RewritesStoreAndClearsLocalPathsThatAreGone()
        {
            using var factory = TestService.Start();
            Directory.CreateDirectory(AppConstants.ExecutableFilesPath);
            string presentExe = Path.Combine(AppConstants.ExecutableFilesPath, "Present.exe");
            // An empty file is enough, because the test depends only on the file existing at this
            // path.
            File.WriteAllText(presentExe, "");
            MetaDataHelper.SerializeToExcel([
                TestService.Entry("C3 TPT", "1.0.0", installed: true, exePath: presentExe),
                TestService.Entry("C3 TPR", "2.0.0", installed: true, exePath: Path.Combine(AppConstants.ExecutableFilesPath, "Gone.exe"))]);

            var answer = JsonNode.Parse(await factory.CreateClient().GetStringAsync("metadata"));

            Assert.Equal(NetworkInterface.GetIsNetworkAvailable(), (bool)answer["isNetworkAvailable"]);
            Assert.False((bool)answer["isUpdateAvailable"]);
            Assert.Empty(answer["metadataDetails"].AsArray());
            var store = MetaDataHelper.FetchCRSLMetaDataInfo();
            Assert.Equal(presentExe, store[0].ActualEXEPath);
            // Gone.exe is never created, so after the metadata request its stored path is expected
            // back as an empty string.
            Assert.Equal("", store[1].ActualEXEPath);
            Assert.All(store, entry => Assert.False(entry.ApplicationInstalled)); // no installed apps off Windows
        }

        [Fact]
        public void Store_RoundTripsEntriesAndLooksUpInstallerPaths()
        {
            using var factory = TestService.Start();
            var first = new CRSLMetaDataInfo("C3 TPT", "Type A", "v2.0", "", "1.0.0", "3.1", "Beta", "F1", "15W",
                "local/first.exe", "http://host/first.zip", true, false, true, 7, true, "QA, WPC") { ReleaseDate = "2026-01-02" };
            var second = TestService.Entry("C3 TPT", "1.1.0", installerPath: "http://host/second.zip");

            MetaDataHelper.SerializeToExcel([first, second]);
            MetaDataHelper.UpdateActualInstallerPath("C3 TPT", "1.1.0", "local/second.exe");

            var store = MetaDataHelper.FetchCRSLMetaDataInfo();
            // Comparing through reflection covers every public property, so any property that
            // fails to round-trip breaks this test without the test being edited.
            foreach (var property in typeof(CRSLMetaDataInfo).GetProperties())
                Assert.Equal(property.GetValue(first), property.GetValue(store[0]));
            Assert.Equal("local/second.exe", store[1].ActualEXEPath);
            // The boolean chooses the column: true returns the stored executable path of the first
            // entry, and false returns the installer URL of the second.
            Assert.Equal("local/first.exe", MetaDataHelper.GetInstallerPathValue("C3 TPT", "1.0.0", true));
            Assert.Equal("http://host/second.zip", MetaDataHelper.GetInstallerPathValue("C3 TPT", "1.1.0", false));
            // An unknown app mode, or a known mode with an unknown version, yields an empty
            // string.
            Assert.Equal("", MetaDataHelper.GetInstallerPathValue("C3 TPR", "1.0.0", true));
            Assert.Equal("", MetaDataHelper.GetInstallerPathValue("C3 TPT", "9.9.9", false));
            Assert.Equal("Type A", MetaDataHelper.GetAppHWType("1.0.0"));
        }
    }
}
