using System.Text;
using CRSL.Helper.Artifacts;

namespace BRIVATRA_Wireless_Power_Test_Suite_Launcher.Helper.SSHKeyDecoder
{
    public static class KeyConverter
    {
        /// <summary>
        /// Decodes the Base64 body of an SSH public key ("type body comment") and returns the
        /// unique id of AppConstants.UniqueIds that it holds. An empty, malformed or unknown key
        /// gives an empty string.
        /// </summary>
        public static string GetUniqueIdFromSSHKey(string sshKey)
        {
            try
            {
                var parts = (sshKey ?? string.Empty).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    return string.Empty;

                var body = parts.Length > 1 ? parts[1] : parts[0];
                var decoded = Encoding.UTF8.GetString(Convert.FromBase64String(body)).Trim();
                return AppConstants.UniqueIds.FirstOrDefault(id => id == decoded) ?? string.Empty;
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }
    }
}
