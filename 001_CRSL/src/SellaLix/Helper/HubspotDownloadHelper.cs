using System.IO.Compression;
using CRSL.Helper;
using CRSL.Helper.Artifacts;

namespace SellaLix.Helper
{
    /// <summary>
    /// Downloads installer packages over plain HTTP(S) and extracts them.
    /// </summary>
    public class HubspotDownloadHelper
    {
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// False only when the size of the download is known and larger than the free space of
        /// the folder's drive.
        /// </summary>
        public static bool HasEnoughDiskSpace(string url, string folderPath)
        {
            try
            {
                using var response = httpClient.Send(new HttpRequestMessage(HttpMethod.Head, url));
                long? size = response.IsSuccessStatusCode ? response.Content.Headers.ContentLength : null;
                if (size == null)
                    return true;

                var drive = new DriveInfo(Path.GetFullPath(folderPath));
                return size.Value <= drive.AvailableFreeSpace;
            }
            catch (Exception ex)
            {
                Console.Out.WriteLineWithTimestamp("Disk space check skipped: " + ex.Message, SerilogLogTypes.Warning);
                return true;
            }
        }

        /// <summary>
        /// Saves the download at filePath; true when it was saved.
        /// </summary>
        public static async Task<bool> DownloadFileAsync(string url, string filePath)
        {
            try
            {
                using var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                if (!response.IsSuccessStatusCode)
                {
                    Console.Out.WriteLineWithTimestamp($"Download of {url} failed: {(int)response.StatusCode} {response.ReasonPhrase}", SerilogLogTypes.Error);
                    return false;
                }

                await using var file = File.Create(filePath);
                await response.Content.CopyToAsync(file);
                return true;
            }
            catch (Exception ex)
            {
                Console.Out.WriteLineWithTimestamp($"Download of {url} failed: {ex.Message}", SerilogLogTypes.Error);
                return false;
            }
        }

        /// <summary>
        /// Extracts the zip into its own folder and returns that folder, or "" on failure.
        /// </summary>
        public static async Task<string> ExtractZipFileAsync(string zipFilePath)
        {
            try
            {
                string folder = Path.GetDirectoryName(zipFilePath) ?? string.Empty;
                await Task.Run(() => ZipFile.ExtractToDirectory(zipFilePath, folder, true));
                return folder;
            }
            catch (Exception ex)
            {
                Console.Out.WriteLineWithTimestamp($"Extraction of {zipFilePath} failed: {ex.Message}", SerilogLogTypes.Error);
                return string.Empty;
            }
        }
    }
}
