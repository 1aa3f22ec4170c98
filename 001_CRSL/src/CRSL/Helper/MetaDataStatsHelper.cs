using CRSL.Models;

namespace CRSL.Helper
{
    /// <summary>
    /// Counts of the metadata entries; its ToString is what gets logged.
    /// </summary>
    public record MetaDataStatistics(int TotalEntries, int Installed, int Running, int UpdateAvailable);

    public static class MetaDataStatsHelper
    {
        public static MetaDataStatistics CalculateStatistics(List<CRSLMetaDataInfo> metadata)
        {
            return new MetaDataStatistics(
                metadata.Count,
                metadata.Count(m => m.ApplicationInstalled),
                metadata.Count(m => m.ApplicationRunning),
                metadata.Count(m => m.IsUpdateAvailable));
        }
    }
}
