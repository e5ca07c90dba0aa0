/*
 * Contract for the installer's coordinator. It exposes the selections callers make (connection
 * type, features, Wi-Fi network, device to install), read-only progress percentages and completion
 * flags, and the steps that drive install, uninstall and device discovery. Steps return a
 * ReturnStatusType, and progress is read through the percentage and Is...Complete properties and
 * the completion events declared beside them.
 */
using System;
using System.Collections.Generic;
using IXVEVO.CommonTools.CSI;
using IXVEVO.DeviceCommunication.CSI;
using IXVEVO.CommonTypes.CSI;


namespace IXVEVO.InstallManager.CSI
{
    public interface IInstallManager
    {
        /// <summary>
        /// Get-only here: product and installation data can be read through the contract but not
        /// replaced by callers.
        /// </summary>
        ProductInformationData ProductInfo { get; }
        InstallationInfoData InstallationInfo { get; }
        List<NavigationPageItem> NavigationPages { get; }

        bool IsRebootNeeded { get; }
        bool IsReLaunch { get; }

        /// <summary>
        /// IsReConnect, IsWirelessReConfig and IsHWFirst are settable by callers, unlike the
        /// read-only Is... flags around them.
        /// </summary>
        bool IsReConnect { get; set; }
        bool IsWirelessReConfig { get; set; }
        bool IsHWFirst { get; set; }

        bool LastDeviceDiscoveryStopped { get; }
        bool IsUninstall { get; }
        bool IsForcedUninstall { get; }
        bool IsUpgrade { get; }

        bool IsInitialized { get; }
        bool IsConnectionComplete { get; }

        List<SystemCheckClassificationType> SystemChecks { get; }
        /// <summary>
        /// Callers may set both the available and the selected install feature lists, as well as
        /// the two minimum-install flags.
        /// </summary>
        bool IsMinimumInstall { get; set; }
        bool IsForcedMinimumInstall { get; set; }
        List<CustomerVisibleFeature> InstallFeaturesAvailable { get; set; }
        List<CustomerVisibleFeature> InstallFeaturesSelected { get; set; }

        /// <summary>
        /// Supported connections and ConnectionState are read-only; the caller's choice goes
        /// through the settable ConnectionSelection.
        /// </summary>
        List<DeviceConnectionType> ConnectionsSupported { get; }
        DeviceConnectionType ConnectionSelection { get; set; }
        IConnectionState ConnectionState { get; }

        WiFiNetworkArchitecture SelectedWifiNetwork { get; set; }
        WiFiNetworkArchitecture CurrentWiFiNetwork { get; }

        DeviceDiscoverySelection DiscoverySelection { get; set; }
        List<Installer_NetworkPrinter> DiscoveredDevices {get;}
        Installer_NetworkPrinter NetworkDeviceToInstall { get; set; }

        /// <summary>
        /// Settable list of Wi-Fi networks, unlike the read-only CurrentWiFiNetwork.
        /// </summary>
        List<WiFiNetworkArchitecture> CashedDiscoveredWifiList { get; set; }

        /// <summary>
        /// Only the selected post-install features can be set; the available list is read-only,
        /// unlike InstallFeaturesAvailable.
        /// </summary>
        List<CustomerVisibleFeature> PostInstallFeaturesAvailable { get;}
        List<CustomerVisibleFeature> PostInstallFeaturesSelected { get; set; }

        bool IsFireWallEnabled { get; }
        bool IsIPv4Available { get; }
        bool IsIPv6Available { get; }
        bool IsNetworkDeviceDiscoveryDone { get; }

        Installer_NetworkPrinterPort CurrentNetworkPrinterPort { get; }
        Installer_NetworkPrinterPort ManuallySetPrinterPort { get; set; }

        /// <summary>
        /// Per-phase progress values are read-only ints, and the contract itself fixes no range for
        /// them; DataTransfered is a double.
        /// </summary>
        int SystemChecksPercentComplete { get; }
        int PrepareToInstallPercentComplete { get; }
        int PnPPercentComplete { get; }
        int NetworkDeviceDiscoveryPercentComplete { get; }
        int InstallPercentComplete { get; }
        int CleanupPercentComplete { get; }
        int UninstallPercentComplete { get; }
        double DataTransfered { get; }

        bool IsSystemChecksComplete { get; }
        bool IsPrepareToInstallComplete { get; }
        bool IsPnPStarted { get; }
        bool IsPnPComplete { get; }
        bool IsInstallComplete { get; }
        bool IsPostInstallComplete { get; }
        bool IsCleanupComplete { get; }
        bool IsUninstallComplete { get; }
        bool CanCancel { get; }

        bool IsUserErrorPresent { get; }

        string NetworkModelFilter { get; set; }
        bool DoesDeviceHaveWireless { get; }
        bool IsEthernetCableConnected { get; }
        bool IsDeviceAssociatedWithWifiNetwork { get; }
        List<WirelessVSACode> VsaCodes { get; set; }
        string CurrentLocale { get; set; }
        bool IsSmartInstallSupported { get; }
        bool HasConnections { get; }
        bool HasOnlyUSBConnection { get; }
        bool IsDocumentationOnlyInstall { get; }

        /// <summary>
        /// StatusEvent and every completion event use plain EventHandler, so their signatures carry
        /// only the base EventArgs type.
        /// </summary>
        event EventHandler StatusEvent;

        event EventHandler SystemChecksComplete;
        event EventHandler PrepareToInstallComplete;
        event EventHandler PnPConnectStart;
        event EventHandler PnPConnectComplete;
        event EventHandler PnPDisconnect;
        event EventHandler NetworkDeviceDiscoveryComplete;
        event EventHandler InstallComplete;
        event EventHandler PostInstallComplete;
        event EventHandler CleanupComplete;
        event EventHandler UninstallComplete;

        ReturnStatusType Initialize();
        void SetUserError(UserError userError);
        ReturnStatusType SuppressPnPEvents();
        ReturnStatusType UnSuppressPnPEvents();
        bool IsSmartInstallDeviceConnected(bool recheck);

        ReturnStatusType RunSystemChecks(bool launchNewThread);
        ReturnStatusType PrepareToInstall(bool launchNewThread);

        ReturnStatusType ListenForPnPEvents();
        ReturnStatusType StopListeningForPnPEvents();
        /// <summary>
        /// Discovery has separate start and stop calls. Discovered devices can be read both through
        /// GetDiscoveredNetworkDevices and through the DiscoveredDevices property.
        /// </summary>
        ReturnStatusType StartNetworkDeviceDiscovery(string searchString, string inputString, DeviceDiscoveryType discoveryType);
        ReturnStatusType StopNetworkDeviceDiscovery();
        List<Installer_NetworkPrinter> GetDiscoveredNetworkDevices();
        ReturnStatusType GetIPv6Addresses(Installer_NetworkPrinter networkDevice);
        /// <summary>
        /// Address and hostname checks return bool rather than ReturnStatusType, so they report
        /// only validity, with no failure detail.
        /// </summary>
        bool IsValidIPAddress(string ipAddress);
        bool IsValidIPv6Address(string ipv6Address);
        bool IsValidIPHostname(string hostname);
        bool IsValidMACAddress(string macAddress);
        ReturnStatusType BuildNetworkPrintPath(Installer_NetworkPrinter networkDevice);

        ReturnStatusType Install(bool launchNewThread, Installer_NetworkPrinter networkPrinter);
        ReturnStatusType PostInstall(bool launchNewThread);
        ReturnStatusType Cleanup(bool launchNewThread);
        ReturnStatusType Uninstall(bool launchNewThread);
        ReturnStatusType RemoveAllUSBEndPoints();
        ReturnStatusType RemovePrintEndPointsForSmartInstall();
        ReturnStatusType UninstallUSBSOWPrintQueue();
        ReturnStatusType UninstallPrintQueues();

        /// <summary>
        /// User errors are read as a title plus a list of strings and are cleared only by an
        /// explicit ClearUserErrors call.
        /// </summary>
        string GetUserErrorTitle();
        List<string> GetUserErrors();
        void ClearUserErrors();

        /// <summary>
        /// The delay is a uint, so a negative number of seconds cannot be passed.
        /// </summary>
        ReturnStatusType RebootNow(uint delaySeconds);
        ReturnStatusType Cancel();
        ReturnStatusType ReLockPort();

        ReturnStatusType TurnOnRadio();
        List<WiFiNetworkArchitecture> GetDiscoveredWifiNetworks();
        List<WiFiNetworkArchitecture> GetWifiNetworksWithSSID(string SSID);
        Installer_NetworkPrinter GetDeviceNetworkAttributes();
        /// <summary>
        /// The access-point credentials are passed as a WiFiNetworkArchitecture, the same type used
        /// for discovered and selected networks.
        /// </summary>
        ReturnStatusType AssociateWithANetwork(WiFiNetworkArchitecture accessPointCredentials);

        List<WirelessVSACode> GetVSACodes();
        void SetCurrentWiFiNetwork();

        bool IsSupportedDeviceConnectedOnUSB();
        LaunchActionItem GetHelpItem(string name);
        bool SwitchConnectedSmartInstallDevice();
        void DisconnectSmartInstallDevice();
    }
}
