/*
 * Handles a kill request for one app, identified by name and version, and returns an HTTP 200
 * result whose Success flag and Message describe the outcome. On success it refreshes the stored
 * metadata so the app's state there stays current.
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
    /// Represents a helper class for performing kill actions on an application.
    /// </summary>
    public class KillActionHelper : Controller
    {
        public KillActionHelper() { }
        public ActionResult HandleKillAction(AppManager appManager)
        {
            ActionResult result = Ok();

            bool isKilled = AppLifecycleManager.KillApplication(appManager.AppName, appManager.SoftwareVersion);

            if (isKilled)
            {
                result = Ok(new { Success = true, Message = "Application killed successfully." });
                MetaDataHelper.UpdateCRSLMetaDataFromApplicationInfos();
            }
            else
            {
                // Failure still returns HTTP 200, so callers must read Success from the body, not
                // the status code.
                result = Ok(new { Success = false, Message = "Application not close, Close it manually." });
            }

            return result;
        }
    }
}
