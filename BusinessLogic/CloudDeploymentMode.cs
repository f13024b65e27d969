namespace FenleVik.SignatureAgent.BusinessLogic
{
    /// <summary>
    /// Where a signature is synced besides this computer; the windows map their combo box's
    /// SelectedIndex + 1 onto it.
    /// </summary>
    public enum CloudDeploymentMode
    {
        None = 0,
        LocalComputerSyncOnly = None,
        Office365 = 1,
        GoogleApps = 2
    }
}
