/*
 * Tests the cloud sync and the launcher update. Workbooks are placed in TestService.DriveFolder
 * under their Drive ids and the local store is seeded through MetaDataHelper. The endpoints or
 * CloudService are then called, and the merged store and the extracted files are checked. The
 * expected results follow the merge rules of MergeMasterIntoLocal and the newest-last reading of
 * the updater workbook.
 */
using System.IO.Compression;
using System.Net;
using System.Text.Json.Nodes;
using ClosedXML.Excel;
using CRSL.Helper;
using CRSL.Helper.Artifacts;
using CRSL.Models;
using Microsoft.Extensions.DependencyInjection;
using SellaLix.Helper.Services;
using Xunit;

namespace CRSL.Tests
{
    public class CloudSyncTests
    {
        /// <summary>The master workbook on the Drive stand-in, whose files are named by id alone.</summary>
        private static void ServeMaster(params CRSLMetaDataInfo[] entries)
        {
            // The master is written only under OneDriveLauncherFileId, so these tests rely on
            // IsDevTest being false when SyncDataFromCloudAsync picks a file id.
            string path = Path.Combine(TestService.DriveFolder, AppConstants.OneDriveLauncherFileId);
            ExcelHelper.SerializeToExcel([.. entries], path + ".xlsx");
            File.Move(path + ".xlsx", path, true);
        }

        /// <summary>The updater workbook, one release a row, newest last.</summary>
        private static void WriteReleases(string path, params (string Version, string DriveId)[] releases)
        {
            using var workbook = new XLWorkbook();
            var sheet = workbook.Worksheets.Add("Releases");
            sheet.Cell(1, 1).Value = "ReleaseDate";
            sheet.Cell(1, 2).Value = "ReleaseVersion";
            sheet.Cell(1, 3).Value = "DownloadLink";
            // Row 1 holds the headers and release i goes to row i + 2. The last tuple therefore
            // becomes the last row, which the sync reads as the newest release.
            for (int i = 0; i < releases.Length; i++)
            {
                sheet.Cell(i + 2, 1).Value = "2026-01-0" + (i + 1);
                sheet.Cell(i + 2, 2).Value = releases[i].Version;
                sheet.Cell(i + 2, 3).Value = releases[i].DriveId;
            }
            using var file = File.Create(path);
            workbook.SaveAs(file);
        }

        [Fact]
        public async Task GetMetadata_SyncsTheMasterFromDriveAndReportsTheNewRelease()
        {
            using var factory = TestService.Start();
            TestService.UseDriveStandIn();
            ServeMaster(TestService.Entry("C3 TPT", "1.0.0"), TestService.Entry("C3 TPR", "2.0.0"));
            // The last release is 2.0.0 and differs from the installed launcher version, which is
            // empty off Windows, so the answer reports an update.
            WriteReleases(Path.Combine(TestService.DriveFolder, AppConstants.OneDriveLauncherFileId_AutoUpdate), ("1.0.0", "a"), ("2.0.0", "b"));
            // MPP TPR 0.1.0 is neither installed nor in the master, so the merge drops it.
            MetaDataHelper.SerializeToExcel([TestService.Entry("MPP TPR", "0.1.0")]);

            var answer = JsonNode.Parse(await factory.CreateClient().GetStringAsync("metadata"));

            Assert.True((bool)answer["isUpdateAvailable"]);
            var store = MetaDataHelper.FetchCRSLMetaDataInfo();
            Assert.Equal(["C3 TPT 1.0.0", "C3 TPR 2.0.0"], store.Select(e => $"{e.AppMode} {e.SWVersion}"));
        }

        [Fact]
        public async Task Sync_MergesMasterIntoLocalStoreByItsRules()
        {
            using var factory = TestService.Start();
            var cloudService = factory.Services.GetRequiredService<CloudService>();
            MetaDataHelper.SerializeToExcel([
                TestService.Entry("C3 TPT", "1.0.0", installed: true, exePath: "local/tpt.exe"),
                TestService.Entry("C3 TPR", "1.0.0"),
                TestService.Entry("MPP TPR", "1.0.0", installed: true)]);
            ServeMaster(TestService.Entry("C3 TPT", "1.0.0", exePath: "master.exe"), TestService.Entry("C3 TPT", "1.2.0"));
            WriteReleases(Path.Combine(TestService.DriveFolder, AppConstants.OneDriveLauncherFileId_AutoUpdate), ("1.0.0", "a"));

            Assert.False(await cloudService.SyncDataFromCloudAsync()); // no credential file yet
            // The skipped sync leaves all three seeded entries in place.
            Assert.Equal(3, MetaDataHelper.FetchCRSLMetaDataInfo().Count);

            TestService.UseDriveStandIn();
            Assert.True(await cloudService.SyncDataFromCloudAsync());

            var store = MetaDataHelper.FetchCRSLMetaDataInfo();
            // C3 TPT 1.0.0 keeps its local state and local/tpt.exe over master.exe. C3 TPT 1.2.0
            // comes new from the master. C3 TPR drops out because it is uninstalled and unlisted.
            // MPP TPR stays at the end only because it is installed.
            Assert.Equal(["C3 TPT 1.0.0", "C3 TPT 1.2.0", "MPP TPR 1.0.0"], store.Select(e => $"{e.AppMode} {e.SWVersion}"));
            Assert.True(store[0].ApplicationInstalled);
            Assert.Equal("local/tpt.exe", store[0].ActualEXEPath);
            // The master's 1.2.0 of the same AppMode is higher than 1.0.0, so an update shows. MPP
            // TPR has no master entry, so it shows none.
            Assert.True(store[0].IsUpdateAvailable);
            Assert.False(store[0].CanRemoveFromMetaData);
            Assert.True(store[2].CanRemoveFromMetaData);
            Assert.False(store[2].IsUpdateAvailable);
        }

        [Fact]
        public async Task PutAppUpdate_DownloadsTheNewestInstaller_OrFailsWithoutTheWorkbook()
        {
            using var factory = TestService.Start();
            var client = factory.CreateClient();

            // No updater workbook exists yet at MasterMetadataPath, so the request fails with a
            // server error.
            var withoutWorkbook = await client.PutAsync("putAppUpdate", null);

            Assert.Equal(HttpStatusCode.InternalServerError, withoutWorkbook.StatusCode);
            Assert.Equal("Updater metadata file not found.", (string)JsonNode.Parse(await withoutWorkbook.Content.ReadAsStringAsync())["error"]);

            TestService.UseDriveStandIn();
            // The zip carries release-2, the Drive id of the newest row, and holds one empty
            // Launcher.msi.
            using (var zip = ZipFile.Open(Path.Combine(TestService.DriveFolder, "release-2"), ZipArchiveMode.Create))
                zip.CreateEntry("Launcher.msi").Open().Dispose();
            Directory.CreateDirectory(AppConstants.MasterMetadataPath);
            WriteReleases(Path.Combine(AppConstants.MasterMetadataPath, AppConstants.UpdaterMetadataFileName), ("1.0.0", "release-1"), ("2.0.0", "release-2"));

            var update = await client.PutAsync("putAppUpdate", null);

            // Off Windows no product code is found, so the updater is not started.
            Assert.Equal(HttpStatusCode.NotFound, update.StatusCode);
            // The download went into BaseDir/2.0.0, named after the newest version, and was
            // extracted there. The zip was then deleted.
            Assert.True(File.Exists(Path.Combine(AppConstants.BaseDir, "2.0.0", "Launcher.msi")));
            Assert.False(File.Exists(Path.Combine(AppConstants.BaseDir, "2.0.0", "release-2.zip")));
        }
    }
}
