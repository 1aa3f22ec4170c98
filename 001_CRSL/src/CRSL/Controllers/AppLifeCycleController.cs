/*
 * Handles one POST endpoint that runs the lifecycle action named by the request's Action value,
 * then attaches refreshed metadata to successful object results. Install goes through the injected
 * InstallActionHelper, while the uninstall, launch and kill helpers are created per request, and
 * Update chains uninstall then install.
 */
using CRSL.Helper.Artifacts;
using CRSL.Helper.ControllerHelper.AppLifeCycleControllerHelper;
using CRSL.Models;
using Helper.Models;
using Microsoft.AspNetCore.Mvc;
using System;

namespace CRSL.Controllers
{
    public class AppLifeCycleController : Controller
    {
        private readonly InstallActionHelper _installHelper;

        public AppLifeCycleController(InstallActionHelper installHelper)
        {
            _installHelper = installHelper;
        }

        /// <summary>
        /// Exceptions from any branch are logged and become a 500 with fixed text. A null body
        /// fails on the first Action read and is reported the same way. An Action matching no
        /// branch, such as 0, keeps the plain Ok() set above.
        /// </summary>
        [HttpPost("appmanager-action")]
        public ActionResult AppManager([FromBody] AppManager appManager)
        {
            ActionResult result = Ok();
            try
            {
                if (appManager.Action == Actions.Install)
                {
                    result = _installHelper.HandleInstallAction(appManager);
                }
                else if (appManager.Action == Actions.Unintall)
                {
                    UninstallActionHelper uninstallHelper = new UninstallActionHelper();
                    result = uninstallHelper.HandleUninstallAction(appManager);
                }
                else if (appManager.Action == Actions.Launch)
                {
                    LaunchActionHelper launchHelper = new LaunchActionHelper();
                    result = launchHelper.HandleLaunchAction(appManager);
                }
                else if (appManager.Action == Actions.Kill)
                {
                    KillActionHelper killHelper = new KillActionHelper();
                    result = killHelper.HandleKillAction(appManager);
                }
                else if (appManager.Action == Actions.Repair)
                {
                    result = Ok(new { success = true , message = "Repair functionality is not yet implemented." });
                }
                else if (appManager.Action == Actions.Update)
                {
                    // For update, we use the uninstall helper to remove the old version
                    // and then, once that succeeded, install the new version
                    var uninstallHelper = new UninstallActionHelper();
                    result = uninstallHelper.HandleUninstallAction(appManager);
                    // Install runs only when the uninstall result is an OkObjectResult whose value
                    // has a true Success member; otherwise the uninstall result is returned as is.
                    // The value is read through dynamic, so a value without that member throws and
                    // ends in the 500 below.
                    if (result is OkObjectResult uninstallResult && (bool)(((dynamic)uninstallResult.Value)?.Success ?? false))
                        result = _installHelper.HandleInstallAction(appManager); ;
                }
                else
                {
                    // no action specified 
                }
            }
            catch (Exception ex)
            {
                Helper.ExtensionHelpers.WriteLineWithTimestamp(Console.Out, ex.ToString(), SerilogLogTypes.Error);
                result = StatusCode(500, "An error occurred while processing the request.");
            }
            finally
            { 
                // Get updated metadata after Install/Uninstall
                var newMetadata = Helper.MetaDataHelper.FetchCRSLMetaDataInfo();
                // Metadata is fetched even when the action failed, narrowed by the access-key
                // filter, and attached only to an OkObjectResult. A plain Ok() and all error
                // results pass through unchanged.
                newMetadata = Helper.ControllerHelper.AppLifeCycleControllerHelper.HelperForActions.FilterMetadataByAccessKey(newMetadata);
                if (result is OkObjectResult okResult)
                {
                    // Wraps the helper's reply rather than replacing it: a value {success,
                    // message} becomes {message: {success, message}, metadata: [...]}, so clients
                    // find the original reply under message.
                    okResult.Value = new
                    {
                        message = okResult.Value,
                        metadata = newMetadata // <-- updated metadata
                    };
                }
            }
            return result;
        }
    }
}
