using CRSL.Helper.Artifacts;
using CRSL.Helper;
using System;

namespace CRSL.Models
{
    /// <summary>
    /// Model to represent the input structure
    /// </summary>
    public class AppManager
    {
        /// <summary>
        /// Gets or sets the application action.
        /// </summary>
        /// <value>The application action.</value>
        public Actions Action { get; set; }

        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// Both version fields are plain strings, and no format is checked here.
        /// </summary>
        public string CertificationVersion { get; set; }

        public string SoftwareVersion { get; set; }
    }
}
