namespace Helper.Models
{
    /// <summary>
    /// One release row of the updater metadata workbook.
    /// </summary>
    public class InstallerMetadataInfo
    {
        public string? ReleaseDate { get; set; }
        public string? ReleaseVersion { get; set; }
        public string? DownloadLink { get; set; }
    }
}
