/*
 * Declares a connection manager's contract: lifecycle calls, USB plug-and-play control, network
 * discovery and address checks, and wireless setup. The events use plain EventHandler, so
 * subscribers must cast the EventArgs to the type the comments name. Most operations report a
 * ReturnStatusType, whose aliases let OK and ReturnPass compare equal, while the address
 * validators answer with a bool.
 */
using System;
using System.Collections.Generic;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.DeviceCommunication.CSI;

namespace IXVEVO.ConnectManager.CSI
{
    /// <summary>
    /// Passed to Startup; the members take the values 0, 1 and 2 in declaration order.
    /// </summary>
    public enum SdiSdkLoggingLevel
    {
        enumNetLogNone,
        enumNetLogWarning,
        enumNetLogDebug
    }

    public interface IConnectionManager
    {
        /// <summary> StatusEventData. </summary>
        event EventHandler StatusEvent;
        /// <summary> CompletionEventData, as the next four. </summary>
        event EventHandler PnPConnectStart;
        event EventHandler PnPConnectComplete;
        event EventHandler PnPDisconnect;
        event EventHandler NetworkDeviceDiscoveryComplete;

        /// <summary>
        /// Uses the same ModelItem type that ProductInformationData carries, each pairing a model
        /// name with a VID:PID string.
        /// </summary>
        List<ModelItem> Models { get; set; }
        List<DeviceConnectionType> ConnectionsSupported { get; }
        /// <summary>
        /// Settable, with NotSet as the type's default member.
        /// </summary>
        DeviceConnectionType CurrentConnection { get; set; }
        string CurrentPrinterUSBPortName { get; set; }
        Installer_NetworkPrinterPort CurrentNetworkPrinterPort { get; }

        bool IsDeviceDiscoveryDone { get; }
        int DeviceDiscoveryPercentComplete { get; }
        int PnPPercentComplete { get; }
        bool IsFireWallEnabled { get; }
        bool IsIPv4Available { get; }
        bool IsIPv6Available { get; }
        bool DoesDeviceHaveWireless { get; }
        bool IsEthernetCableConnected { get; }
        bool IsDeviceAssociatedWithWifiNetwork { get; }

        ReturnStatusType Initialize();
        ReturnStatusType Startup(SdiSdkLoggingLevel logLevel);
        void Shutdown();
        void Cancel();
        ReturnStatusType Uninstall();

        ReturnStatusType SuppressPnP();
        ReturnStatusType UnsuppressPnP();
        ReturnStatusType ListenForPnPEvents();
        ReturnStatusType StopListeningForPnPEvents();
        bool IsSupportedDeviceConnectedOnUSB();
        void ReleaseExclusiveLock();
        ReturnStatusType ReLockPort();
        ReturnStatusType RemoveAllUSBEndPoints();
        ReturnStatusType RemovePrintEndPointsForSmartInstall();
        ReturnStatusType RemoveUSBSOWIOStack();

        ReturnStatusType StartDeviceDiscovery(string searchString, string inputString, DeviceDiscoveryType discoveryType);
        ReturnStatusType StopDeviceDiscovery();
        List<Installer_NetworkPrinter> GetDiscoveredDevices();
        /// <summary>
        /// These two take the printer object and return only a status, so any results they produce
        /// can come back only through that object or the manager's own state.
        /// </summary>
        ReturnStatusType GetIPv6Addresses(Installer_NetworkPrinter networkDevice);
        bool IsValidIPAddress(string ipAddress);
        bool IsValidIPv6Address(string ipv6Address);
        bool IsValidIPHostname(string hostname);
        bool IsValidMACAddress(string macAddress);
        ReturnStatusType BuildIPPrintPath(Installer_NetworkPrinter networkDevice);
        Installer_NetworkPrinter RetrieveDomainNameFromDiscoveredDevice(Installer_NetworkPrinter networkDevice);

        ReturnStatusType TurnOnRadio();
        List<WiFiNetworkArchitecture> GetDiscoveredWifiNetworks();
        List<WiFiNetworkArchitecture> GetWifiNetworksWithSSID(string ssid);
        Installer_NetworkPrinter GetDeviceNetworkAttributes();
        ReturnStatusType AssociateWithANetwork(WiFiNetworkArchitecture accessPointCredentials);
        List<WirelessVSACode> GetVSACodes();
        WiFiNetworkArchitecture GetCurrentWiFiNetwork();
    }
}
