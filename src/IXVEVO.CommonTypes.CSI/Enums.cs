/*
 * Enumerations shared by the installer components for connection kind, event kind, user-facing
 * error, system-check outcome and connection status.
 */
namespace IXVEVO.CommonTypes.CSI
{
    public enum DeviceConnectionType
    {
        /// <summary>
        /// NotSet is member 0, so an unassigned field of this type reads NotSet; names read from
        /// configuration must spell a member exactly.
        /// </summary>
        NotSet,
        None,
        USB,
        LAN,
        Wireless
    }

    public enum StatusEventType
    {
        SystemChecks,
        PrepareToInstall,
        Install,
        InstallAction,
        PostInstall,
        Cleanup,
        CleanupAction,
        Uninstall,
        UninstallAction,
        UninstallPrintQueue,
        Reconfig,
        PnP,
        NetworkDeviceDiscovery
    }

    public enum UserError
    {
        /// <summary>
        /// UserErrors looks up the member's name as a string key, so renaming a member changes the
        /// key it needs.
        /// </summary>
        ERR_NOT_INITIALIZED,
        ERR_INITIALIZED_WITH_WARNING,
        ERR_PDU_WARNING,
        ERR_PDU_ALLCRITICALINSTALL_FAILED,
        InvalidInstaller,
        ThreadTimeout
    }

    public enum SystemCheckClassificationType
    {
        Blocked,
        Supported,
        MinimumOnly
    }

    public enum ConnectionStatusType
    {
        ConnectionStatusIniting
    }
}
