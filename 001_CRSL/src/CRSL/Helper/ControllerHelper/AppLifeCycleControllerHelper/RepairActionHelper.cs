using CRSL.Helper;
using CRSL.Helper.Artifacts;
using CRSL.Helper.ControllerHelper;
using CRSL.Helper.Services;
using CRSL.Models;
using Microsoft.AspNetCore.Mvc;


namespace CRSL.Helper.ControllerHelper.AppLifeCycleControllerHelper
{
    /// <summary>
    /// Represents a helper class used for managing repair actions.
    /// </summary>
    public class RepairActionHelper
    {
        /// <summary>
        /// Unlike the other action helpers, this class does not derive from Controller, so Ok() and
        /// other result helpers are not available to it.
        /// </summary>
        public RepairActionHelper() { }
    }
}
