/*
 * Uninstalls an application only when it is not running. CheckAppState decides whether to refuse
 * with a notice or to go on to AppLifecycleManager.UninstallApplication. Every outcome, exceptions
 * included, comes back as HTTP 200 with Success and Message, so callers must read Success from the
 * body.
 */
using CRSL.Helper;
using CRSL.Helper.Artifacts;
using CRSL.Helper.ControllerHelper;
using CRSL.Helper.Services;
using CRSL.Models;
using SellaLix.Helper;
using SellaLix.Helper.Services;
using Microsoft.AspNetCore.Mvc;

namespace CRSL.Helper.ControllerHelper.AppLifeCycleControllerHelper
{
    /// <summary>
    /// Represents a controller helper class responsible for handling uninstallation actions.
    /// </summary>
    public class UninstallActionHelper : Controller
    {
        /// <summary>
        /// Handles the uninstallation action for the specified application.
        /// </summary>
        /// <param name="appManager"></param>
        /// <returns></returns>
        public ActionResult HandleUninstallAction(AppManager appManager)
        {
            ActionResult result = Ok(new { state = false });
            try
            {
                // A true result is treated as the app being open, and the uninstall is then
                // refused rather than attempted.
                if (AppInfoCollector.CheckAppState(appManager.AppName, appManager.SoftwareVersion))
                {
                    result = UserNotification("Please close the application before proceeding with the uninstallation.");
                }
                else
                {
                    result = PerformUninstall(appManager);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, not the stack trace.
                Console.Out.WriteLineWithTimestamp(ex.Message, SerilogLogTypes.Error);
                result = Ok(new { Success = false, Message = AppConstants.UninstallFailureMessage });
            }
            return result;
        }

        private ActionResult PerformUninstall(AppManager appManager)
        {
            bool isUninstalled = AppLifecycleManager.UninstallApplication(appManager);
            return Ok(new
            {
                Success = isUninstalled,
                Message = isUninstalled
                    ? AppConstants.UninstallSuccessMessage
                    : AppConstants.UninstallFailureMessage
            });
        }

        /// <summary>
        /// Builds a refusal response. Success is kept false so the client treats the notice as an
        /// uninstall that did not happen.
        /// </summary>
        private ActionResult UserNotification(string message)
        {
            return Ok(new
            {
                Success = false,//should false not remove
                Message = message,
            });
        }
    }

}
