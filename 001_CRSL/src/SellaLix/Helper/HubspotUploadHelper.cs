namespace SellaLix.Helper
{
    /// <summary>
    /// Upload side of the installer transfers. InstallActionHelper only creates it.
    /// </summary>
    public class HubspotUploadHelper
    {
    }
}
