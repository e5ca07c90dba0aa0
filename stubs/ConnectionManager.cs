// Stand-in for the printer connection SDK (USB PnP listening, network discovery, wireless setup): its
// world is StandInDevices.xml, read once and changed in memory; no device or address is ever contacted.
// Network discovery runs on a thread and raises NetworkDeviceDiscoveryComplete from it; PnP listening
// is synchronous: ListenForPnPEvents raises PnPConnectStart and PnPConnectComplete before it returns;
// removing the USB end points while listening raises PnPDisconnect.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.DeviceCommunication.CSI;
using IXVEVO.InstallConfig.CSI;

namespace IXVEVO.ConnectManager.CSI
{
    public class ConnectionManager : IConnectionManager
    {
        private static readonly Regex MacAddress = new Regex(
            "^[0-9A-F]{2}(?:([:-]?)[0-9A-F]{2}(?:\\1[0-9A-F]{2}){4})$", RegexOptions.IgnoreCase);

        private readonly ILogger m_logger;
        private readonly IInstallerConfig m_installerConfig;
        private readonly object m_lock = new object();
        private readonly XElement m_world;
        private readonly XElement m_usbPrinter;
        private readonly List<Installer_NetworkPrinter> m_networkPrinters;
        private readonly List<WiFiNetworkArchitecture> m_accessPoints;

        private List<Installer_NetworkPrinter> m_discoveredDevices = new List<Installer_NetworkPrinter>();
        private Thread m_discoveryThread;
        private volatile bool m_stopDiscovery;
        private volatile bool m_isDeviceDiscoveryDone;
        private volatile int m_discoveryPercentComplete;
        private int m_pnpPercentComplete;
        private bool m_isListeningForPnP;
        private bool m_isPnPSuppressed;
        private bool m_isPortLocked;
        private bool m_isStarted;
        private SdiSdkLoggingLevel m_logLevel;
        private WiFiNetworkArchitecture m_currentWiFiNetwork;

        public ConnectionManager(ILogger logger, IInstallerConfig installerConfig, string devicesFile)
        {
            m_logger = logger;
            m_installerConfig = installerConfig;
            m_world = XDocument.Load(devicesFile).Root;
            m_usbPrinter = m_world.Element("UsbPrinter");
            m_networkPrinters = m_world.Elements("NetworkPrinter").Select(ToNetworkPrinter).ToList();
            m_accessPoints = m_world.Elements("AccessPoint").Select(ap => new WiFiNetworkArchitecture
            {
                SSID = (string)ap.Attribute("SSID"),
                Security = (string)ap.Attribute("Security") ?? "None"
            }).ToList();
            string joined = m_usbPrinter == null ? null : (string)m_usbPrinter.Attribute("JoinedNetwork");
            m_currentWiFiNetwork = m_accessPoints.FirstOrDefault(ap => !string.IsNullOrEmpty(joined) && ap.SSID == joined);
            CurrentConnection = DeviceConnectionType.NotSet;
        }

        public event EventHandler StatusEvent;
        public event EventHandler PnPConnectStart;
        public event EventHandler PnPConnectComplete;
        public event EventHandler PnPDisconnect;
        public event EventHandler NetworkDeviceDiscoveryComplete;

        public List<ModelItem> Models { get; set; }

        public List<DeviceConnectionType> ConnectionsSupported
        {
            get { return (m_installerConfig.ConnectionItems ?? new List<ConnectionItem>()).Select(item => item.ConnectionType).ToList(); }
        }

        public DeviceConnectionType CurrentConnection { get; set; }
        public string CurrentPrinterUSBPortName { get; set; }
        public Installer_NetworkPrinterPort CurrentNetworkPrinterPort { get; private set; }

        public bool IsDeviceDiscoveryDone { get { return m_isDeviceDiscoveryDone; } }
        public int DeviceDiscoveryPercentComplete { get { return m_discoveryPercentComplete; } }
        public int PnPPercentComplete { get { return m_pnpPercentComplete; } }
        public bool IsFireWallEnabled { get { return Flag(m_world, "FirewallEnabled"); } }
        public bool IsIPv4Available { get { return Flag(m_world, "IPv4Available"); } }
        public bool IsIPv6Available { get { return Flag(m_world, "IPv6Available"); } }
        public bool DoesDeviceHaveWireless { get { return Flag(m_usbPrinter, "HasWireless"); } }
        public bool IsEthernetCableConnected { get { return Flag(m_usbPrinter, "EthernetCableConnected"); } }
        public bool IsDeviceAssociatedWithWifiNetwork { get { return m_currentWiFiNetwork != null; } }

        #region Lifecycle

        public ReturnStatusType Initialize()
        {
            m_logger.LogInfo("Stand-in world: " + m_networkPrinters.Count + " network printers, USB printer: "
                             + (m_usbPrinter != null), LogCat.InstallManager);
            return ReturnStatusType.ReturnPass;
        }

        public ReturnStatusType Startup(SdiSdkLoggingLevel logLevel)
        {
            m_logLevel = logLevel;
            m_isStarted = true;
            m_logger.LogInfo("Network components started, log level " + m_logLevel, LogCat.InstallManager);
            return ReturnStatusType.ReturnPass;
        }

        public void Shutdown()
        {
            StopDeviceDiscovery();
            m_isListeningForPnP = false;
            m_isStarted = false;
            m_logger.LogInfo("Shut down", LogCat.InstallManager);
        }

        public void Cancel()
        {
            StopDeviceDiscovery();
            m_isListeningForPnP = false;
            m_logger.LogInfo("Cancelled", LogCat.InstallManager);
        }

        public ReturnStatusType Uninstall()
        {
            return ReturnStatusType.ReturnPass;
        }

        #endregion

        #region USB

        public ReturnStatusType SuppressPnP()
        {
            m_isPnPSuppressed = true;
            return ReturnStatusType.ReturnPass;
        }

        public ReturnStatusType UnsuppressPnP()
        {
            m_isPnPSuppressed = false;
            return ReturnStatusType.ReturnPass;
        }

        /// <summary> Synchronous: a supported printer on USB is reported before this returns. </summary>
        public ReturnStatusType ListenForPnPEvents()
        {
            m_isListeningForPnP = true;
            m_pnpPercentComplete = 0;
            if (!IsSupportedDeviceConnectedOnUSB())
            {
                m_logger.LogInfo("Listening; no supported printer on USB (PnP suppressed: " + m_isPnPSuppressed + ")", LogCat.InstallManager);
                return ReturnStatusType.ReturnPass;
            }
            string port = (string)m_usbPrinter.Attribute("PortName");
            Raise(PnPConnectStart, new CompletionEventData(StatusEventType.PnP, ReturnStatusType.ReturnInProgress));
            m_pnpPercentComplete = 50;
            Raise(StatusEvent, new StatusEventData(StatusEventType.PnP, (string)m_usbPrinter.Attribute("ModelName") + " on " + port,
                                                   ReturnStatusType.ReturnInProgress, false, "", "", 1, 50, 100));
            CurrentPrinterUSBPortName = port;
            CurrentConnection = DeviceConnectionType.USB;
            m_isPortLocked = true;
            m_pnpPercentComplete = 100;
            Raise(PnPConnectComplete, new CompletionEventData(StatusEventType.PnP, ReturnStatusType.ReturnPass));
            return ReturnStatusType.ReturnPass;
        }

        public ReturnStatusType StopListeningForPnPEvents()
        {
            m_isListeningForPnP = false;
            return ReturnStatusType.ReturnPass;
        }

        public bool IsSupportedDeviceConnectedOnUSB()
        {
            string usbID = m_usbPrinter == null ? null : (string)m_usbPrinter.Attribute("UsbID");
            return usbID != null && Models != null &&
                   Models.Any(model => string.Equals(model.UsbID, usbID, StringComparison.OrdinalIgnoreCase));
        }

        public void ReleaseExclusiveLock()
        {
            m_isPortLocked = false;
            m_logger.LogInfo("Port " + CurrentPrinterUSBPortName + " locked: " + m_isPortLocked, LogCat.InstallManager);
        }

        public ReturnStatusType ReLockPort()
        {
            m_isPortLocked = true;
            m_logger.LogInfo("Port " + CurrentPrinterUSBPortName + " locked: " + m_isPortLocked, LogCat.InstallManager);
            return ReturnStatusType.ReturnPass;
        }

        public ReturnStatusType RemoveAllUSBEndPoints()
        {
            return RemoveUSBPort("all USB end points");
        }

        public ReturnStatusType RemovePrintEndPointsForSmartInstall()
        {
            return RemoveUSBPort("smart install print end points");
        }

        public ReturnStatusType RemoveUSBSOWIOStack()
        {
            return RemoveUSBPort("USB IO stack");
        }

        private ReturnStatusType RemoveUSBPort(string what)
        {
            m_logger.LogInfo("Removed " + what + " of port " + CurrentPrinterUSBPortName, LogCat.InstallManager);
            bool wasConnected = CurrentPrinterUSBPortName != null;
            CurrentPrinterUSBPortName = null;
            m_isPortLocked = false;
            if (wasConnected && m_isListeningForPnP)
            {
                Raise(PnPDisconnect, new CompletionEventData(StatusEventType.PnP, ReturnStatusType.ReturnPass));
            }
            return ReturnStatusType.ReturnPass;
        }

        #endregion

        #region Network

        /// <summary> Asynchronous: answers ReturnInProgress, then raises NetworkDeviceDiscoveryComplete. Needs Startup. </summary>
        public ReturnStatusType StartDeviceDiscovery(string searchString, string inputString, DeviceDiscoveryType discoveryType)
        {
            if (!m_isStarted)
            {
                m_logger.LogError("Discovery before Startup", LogCat.InstallManager);
                return ReturnStatusType.ReturnFailure;
            }
            StopDeviceDiscovery();
            m_stopDiscovery = false;
            m_isDeviceDiscoveryDone = false;
            m_discoveryPercentComplete = 0;
            lock (m_lock)
            {
                m_discoveredDevices = new List<Installer_NetworkPrinter>();
            }
            m_discoveryThread = new Thread(() => Discover(searchString ?? "", inputString ?? "", discoveryType));
            m_discoveryThread.IsBackground = true;
            m_discoveryThread.Start();
            return ReturnStatusType.ReturnInProgress;
        }

        public ReturnStatusType StopDeviceDiscovery()
        {
            Thread discovery = m_discoveryThread;
            if (discovery != null && discovery != Thread.CurrentThread)
            {
                m_stopDiscovery = true;
                discovery.Join();
            }
            return ReturnStatusType.ReturnPass;
        }

        public List<Installer_NetworkPrinter> GetDiscoveredDevices()
        {
            lock (m_lock)
            {
                return new List<Installer_NetworkPrinter>(m_discoveredDevices);
            }
        }

        private void Discover(string searchString, string inputString, DeviceDiscoveryType discoveryType)
        {
            Raise(StatusEvent, new StatusEventData(StatusEventType.NetworkDeviceDiscovery, "Searching", ReturnStatusType.ReturnInProgress,
                                                   false, "", "", 1, 0, 100));
            for (int i = 0; i < m_networkPrinters.Count && !m_stopDiscovery; i++)
            {
                Installer_NetworkPrinter printer = m_networkPrinters[i];
                bool found = IsProductModel(printer) && (discoveryType == DeviceDiscoveryType.Direct
                                                             ? HasAddress(printer, inputString)
                                                             : Contains(printer.ModelName, searchString) || Contains(printer.HostName, searchString));
                if (found)
                {
                    lock (m_lock)
                    {
                        m_discoveredDevices.Add(Copy(printer));
                    }
                }
                Thread.Sleep(20);
                m_discoveryPercentComplete = (i + 1) * 100 / m_networkPrinters.Count;
            }
            int count = GetDiscoveredDevices().Count;
            m_logger.LogInfo(discoveryType + " discovery of '" + searchString + "'/'" + inputString + "' found " + count
                             + (m_stopDiscovery ? " (stopped)" : ""), LogCat.InstallManager);
            m_discoveryPercentComplete = 100;
            m_isDeviceDiscoveryDone = true;
            if (!m_stopDiscovery)
            {
                Raise(NetworkDeviceDiscoveryComplete, new CompletionEventData(StatusEventType.NetworkDeviceDiscovery,
                                                                              count > 0 ? ReturnStatusType.ReturnPass : ReturnStatusType.ReturnFailure));
            }
        }

        public ReturnStatusType GetIPv6Addresses(Installer_NetworkPrinter networkDevice)
        {
            Installer_NetworkPrinter known = FindKnownPrinter(networkDevice);
            if (known == null || known.IPv6Addresses.Count == 0)
            {
                return ReturnStatusType.ReturnFailure;
            }
            networkDevice.IPv6Addresses = new List<string>(known.IPv6Addresses);
            return ReturnStatusType.ReturnPass;
        }

        public bool IsValidIPAddress(string ipAddress)
        {
            IPAddress address;
            return ipAddress != null && ipAddress.Split('.').Length == 4 &&
                   IPAddress.TryParse(ipAddress, out address) && address.AddressFamily == AddressFamily.InterNetwork;
        }

        public bool IsValidIPv6Address(string ipv6Address)
        {
            IPAddress address;
            return ipv6Address != null && IPAddress.TryParse(ipv6Address, out address) &&
                   address.AddressFamily == AddressFamily.InterNetworkV6;
        }

        public bool IsValidIPHostname(string hostname)
        {
            return !string.IsNullOrEmpty(hostname) && Uri.CheckHostName(hostname) == UriHostNameType.Dns;
        }

        public bool IsValidMACAddress(string macAddress)
        {
            return macAddress != null && MacAddress.IsMatch(macAddress);
        }

        public ReturnStatusType BuildIPPrintPath(Installer_NetworkPrinter networkDevice)
        {
            string address = null;
            if (networkDevice != null && IsValidIPAddress(networkDevice.IPv4Address))
            {
                address = networkDevice.IPv4Address;
            }
            else if (networkDevice != null && IsValidIPHostname(networkDevice.HostName))
            {
                address = networkDevice.HostName;
            }
            if (address == null)
            {
                m_logger.LogWarning("No IPv4 address or host name to build a print path from", LogCat.InstallManager);
                return ReturnStatusType.ReturnFailure;
            }
            CurrentNetworkPrinterPort = new Installer_NetworkPrinterPort { PortName = "IP_" + address, HostAddress = address };
            return ReturnStatusType.ReturnPass;
        }

        public Installer_NetworkPrinter RetrieveDomainNameFromDiscoveredDevice(Installer_NetworkPrinter networkDevice)
        {
            Installer_NetworkPrinter known = FindKnownPrinter(networkDevice);
            return known != null ? Copy(known) : networkDevice;
        }

        #endregion

        #region Wireless

        public ReturnStatusType TurnOnRadio()
        {
            return DoesDeviceHaveWireless ? ReturnStatusType.ReturnPass : ReturnStatusType.ReturnFailure;
        }

        public List<WiFiNetworkArchitecture> GetDiscoveredWifiNetworks()
        {
            return m_accessPoints.Select(CopyAccessPoint).ToList();
        }

        public List<WiFiNetworkArchitecture> GetWifiNetworksWithSSID(string ssid)
        {
            return m_accessPoints.Where(ap => ap.SSID == ssid).Select(CopyAccessPoint).ToList();
        }

        public Installer_NetworkPrinter GetDeviceNetworkAttributes()
        {
            return m_usbPrinter == null ? null : ToNetworkPrinter(m_usbPrinter);
        }

        public ReturnStatusType AssociateWithANetwork(WiFiNetworkArchitecture accessPointCredentials)
        {
            WiFiNetworkArchitecture accessPoint = accessPointCredentials == null ? null
                : m_accessPoints.FirstOrDefault(ap => ap.SSID == accessPointCredentials.SSID);
            if (!DoesDeviceHaveWireless || accessPoint == null ||
                (accessPoint.Security != "None" && string.IsNullOrEmpty(accessPointCredentials.Passphrase)))
            {
                m_logger.LogWarning("Could not associate with " + (accessPointCredentials == null ? "null" : accessPointCredentials.SSID), LogCat.InstallManager);
                return ReturnStatusType.ReturnFailure;
            }
            m_currentWiFiNetwork = new WiFiNetworkArchitecture
            {
                SSID = accessPoint.SSID,
                Security = accessPoint.Security,
                Passphrase = accessPointCredentials.Passphrase
            };
            m_logger.LogInfo("Associated with " + accessPoint.SSID, LogCat.InstallManager);
            return ReturnStatusType.ReturnPass;
        }

        public List<WirelessVSACode> GetVSACodes()
        {
            return m_world.Elements("VSACode").Select(code => new WirelessVSACode
            {
                Code = (string)code.Attribute("Code"),
                Description = (string)code.Attribute("Description")
            }).ToList();
        }

        public WiFiNetworkArchitecture GetCurrentWiFiNetwork()
        {
            return m_currentWiFiNetwork;
        }

        #endregion

        #region Helpers

        private void Raise(EventHandler handler, EventArgs eventData)
        {
            if (handler != null)
            {
                handler(this, eventData);
            }
        }

        private bool IsProductModel(Installer_NetworkPrinter printer)
        {
            return Models == null || Models.Any(model => string.Equals(model.DeviceModelName, printer.ModelName, StringComparison.OrdinalIgnoreCase));
        }

        private static bool Contains(string text, string part)
        {
            return part.Length == 0 || (text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static bool HasAddress(Installer_NetworkPrinter printer, string address)
        {
            return address.Length > 0 &&
                   (string.Equals(printer.IPv4Address, address, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(printer.HostName, address, StringComparison.OrdinalIgnoreCase) ||
                    printer.IPv6Addresses.Any(ipv6 => string.Equals(ipv6, address, StringComparison.OrdinalIgnoreCase)) ||
                    (printer.HardwareAddress != null && HexDigits(printer.HardwareAddress) == HexDigits(address)));
        }

        private static string HexDigits(string macAddress)
        {
            return macAddress.Replace(":", "").Replace("-", "").ToUpperInvariant();
        }

        private Installer_NetworkPrinter FindKnownPrinter(Installer_NetworkPrinter networkDevice)
        {
            if (networkDevice == null)
            {
                return null;
            }
            return m_networkPrinters.FirstOrDefault(printer =>
                (!string.IsNullOrEmpty(networkDevice.IPv4Address) && HasAddress(printer, networkDevice.IPv4Address)) ||
                (!string.IsNullOrEmpty(networkDevice.HostName) && HasAddress(printer, networkDevice.HostName)) ||
                (!string.IsNullOrEmpty(networkDevice.HardwareAddress) && HasAddress(printer, networkDevice.HardwareAddress)));
        }

        private static bool Flag(XElement element, string name)
        {
            return element != null && ((bool?)element.Attribute(name) ?? false);
        }

        private static Installer_NetworkPrinter ToNetworkPrinter(XElement printer)
        {
            return new Installer_NetworkPrinter
            {
                ModelName = (string)printer.Attribute("ModelName"),
                IPv4Address = (string)printer.Attribute("IPv4Address"),
                IPv6Addresses = printer.Elements("IPv6Address").Select(ipv6 => ipv6.Value).ToList(),
                HostName = (string)printer.Attribute("HostName"),
                HardwareAddress = (string)printer.Attribute("HardwareAddress"),
                DomainName = (string)printer.Attribute("DomainName")
            };
        }

        private static Installer_NetworkPrinter Copy(Installer_NetworkPrinter printer)
        {
            return new Installer_NetworkPrinter
            {
                ModelName = printer.ModelName,
                IPv4Address = printer.IPv4Address,
                IPv6Addresses = new List<string>(printer.IPv6Addresses),
                HostName = printer.HostName,
                HardwareAddress = printer.HardwareAddress,
                DomainName = printer.DomainName
            };
        }

        private static WiFiNetworkArchitecture CopyAccessPoint(WiFiNetworkArchitecture accessPoint)
        {
            return new WiFiNetworkArchitecture { SSID = accessPoint.SSID, Security = accessPoint.Security };
        }

        #endregion
    }
}
