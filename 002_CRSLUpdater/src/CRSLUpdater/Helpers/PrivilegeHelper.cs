/*
 * Checks whether the current Windows identity holds the built-in Administrators role and, if not,
 * starts this executable again through the shell's "runas" verb with the same four arguments. Both
 * methods catch every exception, log it through the supplied delegate and return false.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;

namespace CRSLUpdater.Helpers
{
    public static class PrivilegeHelper
    {
        public static bool IsRunAsAdministrator(Action<string> log)
        {
            try
            {
                using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
                {
                    WindowsPrincipal principal = new WindowsPrincipal(currentIdentity);
                    // Any failure reading the identity is treated as not elevated, which leads
                    // callers to try elevation.
                    return principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch (Exception ex)
            {
                log($"Failed to check administrator status: {ex}");
                return false;
            }
        }

        public static bool TryElevate(string newMsiPath, string oldMsiPath, string productCode, string installedAppExePath, Action<string> log)
        {
            try
            {
                // Each argument is wrapped in double quotes so paths with spaces stay single
                // arguments; Verb only takes effect because UseShellExecute is true.
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = Assembly.GetExecutingAssembly().Location,
                    Arguments = $"\"{newMsiPath}\" \"{oldMsiPath}\" \"{productCode}\" \"{installedAppExePath}\"",
                    Verb = "runas",
                    UseShellExecute = true
                };
                Process.Start(startInfo);
                // True means only that the launch request did not throw; the new process is not
                // awaited, and a declined elevation prompt surfaces as an exception, giving false.
                return true;
            }
            catch (Exception ex)
            {
                log($"Failed to elevate: {ex}");
                return false;
            }
        }
    }
}
