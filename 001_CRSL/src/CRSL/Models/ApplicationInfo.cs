namespace CRSL.Models
{
    /// <summary>
    /// All text fields are nullable with no defaults. IsRunning reads false until something sets
    /// it.
    /// </summary>
    public class ApplicationInfo
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string? Name { get; set; }

        /// <summary>
        /// Gets or sets the publisher.
        /// </summary>
        /// <value>The publisher.</value>
        public string? Publisher { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public string? Version { get; set; }

        /// <summary>
        /// Gets or sets whether the application is running.
        /// </summary>
        /// <value>Whether the application is running.</value>
        public bool IsRunning { get; set; } = false;

        /// <summary>
        /// Gets or sets the install location.
        /// </summary>
        /// <value>The install location.</value>
        public string? InstallLocation { get; set; }

        /// <summary>
        /// Gets or sets the uninstall string.
        /// </summary>
        /// <value>The uninstall string.</value>
        public string? UninstallString { get; set; }
    }
}
