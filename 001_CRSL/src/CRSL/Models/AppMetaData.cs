/*
 * Holds per-application metadata records and the response that groups them with update and network
 * flags. A CRSLMetaDataInfo can be filled property by property after the empty constructor, or in
 * one call through the optional-argument constructor. MetaDataResponse carries a list of these
 * records plus two summary flags.
 */
namespace CRSL.Models
{
    public class CRSLMetaDataInfo
    {
        /// <summary>
        /// A bare new CRSLMetaDataInfo() binds here, not to the optional-argument constructor, so
        /// every string property stays null rather than empty, all flags are false and the ID is 0.
        /// </summary>
        public CRSLMetaDataInfo()
        {

        }
        /// <summary>
        /// Every argument is optional, so callers can name only the fields they know, and any
        /// string left out becomes an empty string. ReleaseDate has no parameter and stays null
        /// after this constructor.
        /// </summary>
        public CRSLMetaDataInfo(string appMode = "", string appHWType = "", string certificationVersion = "", string applicableCertificationVersion = "",
            string sWVersion = "", string crslVersion = "", string releaseType = "", string fWVersion = "",
            string pPSEload = "", string actualEXEPath = "", string installerPath = "", bool applicationInstalled = false,
            bool applicationRunning = false, bool isUpdateAvailable = false, int updateAvailableVersionID = 0, bool canRemoveFromMetaData = false, string visiblity = "")
        {
            AppMode = appMode;
            AppHWType = appHWType;
            CertificationVersion = certificationVersion;
            ApplicableCertificationVersion = applicableCertificationVersion;
            SWVersion = sWVersion;
            CRSLVersion = crslVersion;
            ReleaseType = releaseType;
            FWVersion = fWVersion;
            PPSEload = pPSEload;
            ActualEXEPath = actualEXEPath;
            InstallerPath = installerPath;
            ApplicationInstalled = applicationInstalled;
            ApplicationRunning = applicationRunning;
            IsUpdateAvailable = isUpdateAvailable;
            UpdateAvailableVersionID = updateAvailableVersionID;
            CanRemoveFromMetaData = canRemoveFromMetaData;
            Visiblity = visiblity;
        }
        public string? AppMode { get; set; }
        public string? AppHWType { get; set; }
        public string? CertificationVersion { get; set; }
        public string? ApplicableCertificationVersion { get; set; }
        public string? SWVersion { get; set; }
        public string? CRSLVersion { get; set; }
        public string? ReleaseType { get; set; }
        public string? ReleaseDate { get; set; }
        public string? FWVersion { get; set; }
        public string? PPSEload { get; set; }
        public string? ActualEXEPath { get; set; }
        public string? InstallerPath { get; set; }

        public bool ApplicationInstalled { get; set; }
        public bool ApplicationRunning { get; set; }
        public int UpdateAvailableVersionID { get; set; }
        public bool CanRemoveFromMetaData { get; set; }
        public string? Visiblity { get; set; }

        public bool IsUpdateAvailable { get; set; } = false;
    }
    public class MetaDataResponse
    {
        /// <summary>
        /// Starts as an empty list, so callers can add records without a null check.
        /// </summary>
        public List<CRSLMetaDataInfo> MetadataDetails { get; set; } = [];

        public bool IsUpdateAvailable { get; set; } = false;
        public bool IsNetworkAvailable { get; set; } = false;
    }
}
