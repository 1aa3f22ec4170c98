using System.Runtime.CompilerServices;
using System.Transactions;
using CRSL.Helper;
using CRSL.Helper.Artifacts;
using CRSL.Helper.Services;
using CRSL.Models;
using SellaLix.Helper;
using BRIVATRA_Wireless_Power_Test_Suite_Launcher.Helper.SSHKeyDecoder;
using Helper.Models;
using Microsoft.AspNetCore.Http;

namespace CRSL.Helper.ControllerHelper.AppLifeCycleControllerHelper
{
    /// <summary>
    /// Provides helper methods for various actions performed on applications.
    /// </summary>
    public static class HelperForActions
    {
        /// <summary>
        /// Verifies if the application with the specified name is already installed.
        /// </summary>
        /// <param name="appManager"> - Application model contains meta data about application.</param>
        /// <param name="SimilarInstalledApplications">List of Similar Installed Applications</param>
        /// <returns>True if the application is already installed, otherwise false.</returns>
        public static bool VerifySimilarAppMode(AppManager appManager, out List<ApplicationInfo> SimilarInstalledApplications)
        {
            // Stays false and the out list stays empty when the lookup throws, so callers then
            // behave as if no similar app is installed.
            bool isAppInstalled = false;
            SimilarInstalledApplications = new List<ApplicationInfo>(); // Ensure it's initialized

            // Any exception while collecting installed apps is logged and swallowed here, never
            // passed on to the caller.
            try
            {
                // Get the list of installed applications with the specified publisher filters
                List<ApplicationInfo> installedApps = AppInfoCollector.GetInstalledApplications(AppConstants.publisherFilters);

                // Check if any installed application matches the one specified by the app manager
                foreach (var app in installedApps)
                {
                    // A match is either a case-sensitive substring of the requested name or a
                    // case-insensitive legacy name for that type. The loop stops at the first
                    // match, so the out list holds at most one entry.
                    if (app.Name.Contains(appManager.AppName) || FetchVerifyOverOLDApplicationEXENames(appManager, app))
                    {
                        isAppInstalled = true;
                        SimilarInstalledApplications.Add(app);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Out.WriteLineWithTimestamp(ex.ToString(), SerilogLogTypes.Error);
            }

            return isAppInstalled;
        }

        /// <summary>
        /// Update Android Application Types (MPPTPR to MPTPR or TPT to C_3_TPT or TPR to C_3_TPR)
        /// </summary>
        /// <param name="appName">Android Application Name</param>
        /// <returns> Updated Application Type</returns>
        public static string UpdateAppType(string appName)
        {
            var AppType = appName;

            // Names already equal to a current type name pass through unchanged, and a name that
            // matches no list is also returned as given.
            if (appName == AppConstants.C3TPTName || appName == AppConstants.C3TPRName || appName == AppConstants.MPTPRName)
            {
                AppType = appName;
            }
            else
            {
                // The lists are tried in this order (MPPTPR, then TPT, then TPR), so a name
                // containing entries from more than one list gets the first matching type.
                if (AppConstants.MPPTPRAppNames.Any(name => appName.Contains(name, StringComparison.OrdinalIgnoreCase)))
                {
                    AppType = AppConstants.MPTPRName;
                }
                else if (AppConstants.TPTAppNames.Any(name => appName.Contains(name, StringComparison.OrdinalIgnoreCase)))
                {
                    AppType = AppConstants.C3TPTName;
                }
                else if (AppConstants.TPRAppNames.Any(name => appName.Contains(name, StringComparison.OrdinalIgnoreCase)))
                {
                    AppType = AppConstants.C3TPRName;
                }
            }
            return AppType;
        }
        
        /// <summary>
        /// Handles fetch verify the application installed of OLD App Name types in the system 
        /// </summary>
        /// <param name="appManager"> - Application model contains meta data about application.</param>
        /// <param name="app">List of Installed applications</param>
        /// <returns>True if the application is already installed, otherwise false.</returns>
        public static bool FetchVerifyOverOLDApplicationEXENames(AppManager appManager, ApplicationInfo app)
        {
            bool isAppInstalled = false;

            // Compares AppName by exact, case-sensitive equality, so any name other than the three
            // current type names returns false.
            if (appManager.AppName == AppConstants.C3TPTName)
            {
                if (AppConstants.TPTAppNames.Any(name => app.Name.Contains(name, StringComparison.OrdinalIgnoreCase)))
                {
                    isAppInstalled = true;
                }
            }
            else if (appManager.AppName == AppConstants.C3TPRName)
            {
                if (AppConstants.TPRAppNames.Any(name => app.Name.Contains(name, StringComparison.OrdinalIgnoreCase)))
                {
                    isAppInstalled = true;
                }
            }
            else if (appManager.AppName == AppConstants.MPTPRName)
            {
                if (AppConstants.MPPTPRAppNames.Any(name => app.Name.Contains(name, StringComparison.OrdinalIgnoreCase)))
                {
                    isAppInstalled = true;
                }
            }
            else{}

            return isAppInstalled;
        }

        /// <summary>
        /// Filters CRSLMetaDataInfo list based on channel and dynamic access level
        /// </summary>
        /// <param name="metadata">List of CRSLMetaDataInfo from storage</param>
        /// <returns>Filtered list of CRSLMetaDataInfo</returns>
        public static List<CRSLMetaDataInfo> FilterMetadataByAccessKey(List<CRSLMetaDataInfo> metadata)
        {
            try
            {
                // Null or empty input, an empty key, or a key with no known marker all give an
                // empty list, never null.
                if (metadata == null || metadata.Count == 0)
                    return new List<CRSLMetaDataInfo>();

                // Retrieve the decoded public key
                string fileContent = KeyConverter.GetUniqueIdFromSSHKey(AppConstants.SSHKey);
                if (string.IsNullOrEmpty(fileContent))
                    return new List<CRSLMetaDataInfo>();

                // Determine access level dynamically based on key content
                var accessLevel = fileContent.Contains("QA") ? AccessLevel.QA : fileContent.Contains("WPC") ? AccessLevel.WPC : fileContent.Contains("ATL") ? AccessLevel.ATL: AccessLevel.None;

                // The key content was tested for QA, then WPC, then ATL, so a key holding several
                // markers gets the first one found.
                if (accessLevel == AccessLevel.None)
                    return new List<CRSLMetaDataInfo>();

                var filteredList = new List<CRSLMetaDataInfo>();

                foreach (var data in metadata)
                {
                    // Normalises the comma list, e.g. "QA,WPC " becomes "QA, WPC"; the check below
                    // is still a substring match on the joined text.
                    var visibilities = string.Join(", ", data.Visiblity.Split(',').Select(v => v.Trim()));

                    // Installed entries are kept even when not visible to this level. For non-QA
                    // levels their certification, release type and date are masked in place, which
                    // changes the objects in the caller's list.
                    if (data.ApplicationInstalled && !data.Visiblity.Contains(accessLevel.ToString()))
                    {
                        if (accessLevel != AccessLevel.QA)
                        {
                            data.ApplicableCertificationVersion = AppConstants.BetaVersion;
                            data.ReleaseType = AppConstants.BetaVersion;
                            data.ReleaseDate = "";
                        }

                        filteredList.Add(data);
                    }
                    else if (visibilities.Contains(accessLevel.ToString()))
                        filteredList.Add(data);
                }

                return filteredList;
            }
            catch (Exception ex)
            {
                // Any failure returns an empty list, so the caller gets no entries instead of a
                // partial result.
                Console.Out.WriteLineWithTimestamp($"[FilterMetadataByAccessKey] Exception: {ex}", SerilogLogTypes.Error);
                return new List<CRSLMetaDataInfo>();
            }
        }
    }
}
