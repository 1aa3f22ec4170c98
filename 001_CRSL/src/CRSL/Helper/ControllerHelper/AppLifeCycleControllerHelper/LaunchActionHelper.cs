/*
 * Launches an installed app by name and version and wraps the outcome in an HTTP 200 result whose
 * Success flag and Message tell the caller what happened. LaunchApplication reports two things:
 * its return value says whether the call worked, and its out flag says whether this is the only
 * running instance. Only when both are true does the launch count as a success and refresh the
 * metadata.
 */
using System.Diagnostics;
using CRSL.Helper;
using CRSL.Helper.Artifacts;
using CRSL.Helper.ControllerHelper;
using CRSL.Helper.Services;
using CRSL.Models;
using Microsoft.AspNetCore.Mvc;

namespace CRSL.Helper.ControllerHelper.AppLifeCycleControllerHelper
{
    /// <summary>
    /// Represents a helper class used for initiating launch actions within the application.
    /// </summary>
    public  class LaunchActionHelper : Controller
    {
        public LaunchActionHelper() { }

        /// <summary>
        /// Handles the launch action for the specified application.
        /// </summary>
        /// <param name="appManager"></param>
        /// <returns></returns>
        public ActionResult HandleLaunchAction(AppManager appManager)
        {
            ActionResult result = Ok();
            try
            {
                bool singleInstance = false;
                // The singleInstance value is read only when LaunchApplication returns true; a
                // false return goes to the launch-error branch whatever the flag holds.
                if (AppLifecycleManager.LaunchApplication(appManager.AppName, appManager.SoftwareVersion, out singleInstance))
                {
                    if (singleInstance)
                    {
                        Console.Out.WriteLineWithTimestamp("Application Launched", SerilogLogTypes.Information);
                        result = Ok(new { Success = true, Message = "Application launched successfully" });
                        MetaDataHelper.UpdateCRSLMetaDataFromApplicationInfos();
                    }
                    else
                    {
                        // UpdateAppType turns a legacy or variant name into the current type name
                        // for the message. For example, a name containing one of the TPT legacy
                        // names becomes the C3TPT constant, and a name that already equals one of
                        // the current constants is kept as it is.
                        string AppType = HelperForActions.UpdateAppType(appManager.AppName);
                        result = Ok(new { Success = false, Message = $"An instance of the {AppType} application is already running. Please close the application and try launching again." });
                    }
                }
                else
                {
                    Console.Out.WriteLineWithTimestamp("Application Launch Error", SerilogLogTypes.Information);
                    result = Ok(new { Success = false, Message = "Application launch error" });
                }
            }
            catch (Exception ex)
            {
                // Any exception from the lifecycle or metadata calls is logged here and turned
                // into a failure response, so the caller never receives a thrown error.
                Console.Out.WriteLineWithTimestamp(ex.ToString(), SerilogLogTypes.Error);
                result = Ok(new { Success = false, Message = "An unexpected error occurred while launching the application" });
            }
            return result;
        }

        /// <summary>
        /// Process to kill the launched application which is similar to to existing application and instance is closed to relaunch the newlly updated application.
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="appVersion"></param>
        /// <returns></returns>
        static bool KillProcessForSimilarAppMode(string appName, string appVersion)
        {
            bool response = false;
            try
            {
                bool killCheck = true;

                if (killCheck)
                {
                    bool isKilled = AppLifecycleManager.KillApplication(appName, appVersion);
                    if (isKilled)
                    {
                        response = true;
                    }else
                        response = false;
                }
                else
                    response = false;
            }
            catch (Exception ex)
            {
                Console.Out.WriteLineWithTimestamp(ex.ToString(), SerilogLogTypes.Error);
            }
            return response;
        }
    }
}
