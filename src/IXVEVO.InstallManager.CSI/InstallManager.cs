using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.ConnectManager.CSI;
using IXVEVO.DeviceCommunication.CSI;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.InstallTools.CSI;

namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// Class for interfacing with an installer application in upper layer.
    /// </summary>
    [ServiceContract]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class InstallManager : IInstallManager
    {
        #region Private Constants

        /// <summary>
        /// Ceiling for timer-driven and partial progress. Only the completion events set 100, so a
        /// running stage never shows as done.
        /// </summary>
        private const int m_maximumPercentCompleteDisplayed = 99;
        /// <summary>
        /// Must match the installed Windows service name exactly, because ServiceManipulator finds
        /// the service by it.
        /// </summary>
        private const string deviceSwitchServiceName = "IXVEVO DS Service";

        #endregion

        #region Private Members

        //Flags used to make public members available in order
        private bool m_isInitialized;

        private bool m_isConnectionComplete = false;

        //Flags used to control cancel logic.
        private bool m_isCancelInProgress;
        /// <summary>
        /// The property setters mirror these three flags into the PDU manager. Set them through the
        /// properties, or write both copies as Initialize does.
        /// </summary>
        private bool m_isReConnect;
        private bool m_isWirelessReConfig;
        private bool m_isHWFirst;

        //Reference to log file.
        private readonly ILogger m_logger;

        //Installer configuration object
        private readonly IInstallerConfig m_installerConfig;

        // Local Objects and Managers.
        private readonly ICreateInstallerEvent m_createInstallerEvent;
        private readonly IPDUManager m_pduManager;
        private readonly IConnectionManager m_connectionManager;
        private readonly IDiskSpace m_diskSpace;
        private readonly ISystemChecksManager m_systemChecksManager;
        private readonly IDIFxServiceClient m_difxServiceClient;
        private readonly IUserErrors m_userErrors;
        private readonly IStringLookup m_stringLookup;
        private readonly IInstallOptions m_installOptions;
        private readonly IInstallData m_installData;
        private readonly IDeviceSwitchMarshaller m_deviceSwitchMarshaller;
        private readonly IServiceManipulator m_serviceManipulator;
        private readonly IFileManipulator m_fileManipulator;

        //Device discovery selection object
        private DeviceDiscoverySelection m_deviceDiscoverySelection;

        //Currently selected network device
        private Installer_NetworkPrinter m_networkDeviceToInstall;

        private Installer_NetworkPrinterPort m_manuallySetPrinterPort;

        //Devices found the first time the discovered device list was requested.
        private List<Installer_NetworkPrinter> m_initialDiscoveredDevices;

        //Currently selected WiFi network
        private WiFiNetworkArchitecture m_selectedWifiNetwork = null;

        //The access point VSA codes
        private List<WirelessVSACode> m_vsaCodes = null;

        //Threads used for independent processes
        private Thread m_systemChecksThread;
        private Thread m_prepareToInstallThread;
        private Thread m_installThread;
        private Thread m_postInstallThread;
        private Thread m_cleanupThread;
        private Thread m_uninstallThread;

        //The timer used to watch candidate threads for timeout conditions.
        private Timer m_threadWatchDogTimer;
        /// <summary>
        /// The single watchdog timer guards one stage at a time. This field records the latest
        /// stage started, and both the abort callback and the status ticks read it.
        /// </summary>
        private StatusEventType m_threadType;
        /// <summary>
        /// Set by InitializeThreadObjects. It serves as the fallback watchdog timeout and sizes the
        /// status tick interval.
        /// </summary>
        private int m_defaultThreadTimeoutSeconds;

        //The timer used to update the GUI.
        private Timer m_statusUpdateTimer;

        //Status flags
        private bool m_isSystemChecksComplete;
        private bool m_isPrepareToInstallComplete;
        private bool m_isPnPStarted;
        private bool m_isPnPComplete;
        private bool m_isInstallComplete;
        private bool m_isPostInstallComplete;
        private bool m_isCleanupComplete;
        private bool m_isUninstallComplete;

        //Percentage complete status for the progress event bar (status event).
        private int m_systemChecksPercentComplete = -1;
        private int m_networkDiscoveryPercentComplete = -1;
        private int m_pnpPercentComplete = -1;
        private int m_prepareToInstallPercentComplete = -1;
        private int m_installPercentComplete = -1;
        private int m_cleanupPercentComplete = -1;
        private int m_uninstallPercentComplete = -1;

        //The drive on which the installer resides.
        private string m_installDrive;

        //"HP_InstanceID.lnk"
        private string m_recoveryShortCutName;

        //Flag that determines whether or not we are allowed to cancel an install in progress.
        private bool m_canCancel;

        //The product category
        private string m_networkModelFilter;

        /// <summary>
        /// Lowercase culture name taken from the calling thread in Initialize, for example "en-us".
        /// </summary>
        private string m_currentLocale;

        // Directory We started up in
        private readonly string m_currentDirectory = Environment.CurrentDirectory;

        /// <summary>
        /// Cached result of the smart install device probe. The second flag tells "not probed yet"
        /// apart from "probed and false".
        /// </summary>
        private bool m_isSmartInstallDeviceConnected;
        private bool m_isSmartInstallDeviceConnectedInitialized;

        #endregion

        #region Events

        /// <summary>
        /// Status event.
        /// See StatusEventData for more information.
        /// </summary>
        public event EventHandler StatusEvent;

        /// <summary>
        /// System checks complete event.
        /// </summary>
        public event EventHandler SystemChecksComplete;

        /// <summary>
        /// Prepare to install complete event.
        /// </summary>
        public event EventHandler PrepareToInstallComplete;

        /// <summary>
        /// PnP possible device connecting event.
        /// </summary>
        public event EventHandler PnPConnectStart;

        /// <summary>
        /// PnP device connect complete event.
        /// </summary>
        public event EventHandler PnPConnectComplete;

        /// <summary>
        /// PnP device disconnect event (prior to untracked unlocking of device).
        /// </summary>
        public event EventHandler PnPDisconnect;

        /// <summary>
        /// The network device discovery complete event.
        /// </summary>
        public event EventHandler NetworkDeviceDiscoveryComplete;

        /// <summary>
        /// Install complete event.
        /// </summary>
        public event EventHandler InstallComplete;

        /// <summary>
        /// Post install complete event.
        /// </summary>
        public event EventHandler PostInstallComplete;

        /// <summary>
        /// Cleanup complete event.
        /// </summary>
        public event EventHandler CleanupComplete;

        /// <summary>
        /// Uninstall complete event.
        /// </summary>
        public event EventHandler UninstallComplete;

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public InstallManager(ILogger logger,
                              IInstallerConfig installerConfig,
                              ICreateInstallerEvent createInstallerEvent,
                              IPDUManager pduManager,
                              IConnectionManager connectionManager,
                              IDiskSpace diskSpace,
                              IUserErrors userErrors,
                              ISystemChecksManager systemChecksManager,
                              IDIFxServiceClient difxServiceClient,
                              IStringLookup stringLookup,
                              IConnectionState connectionState,
                              IInstallOptions installOptions,
                              IInstallData installData,
                              IDeviceSwitchMarshaller deviceSwitchMarshaller,
                              IServiceManipulator serviceManipulator,
                              IFileManipulator fileManipulator)
        {
            // Dependencies are stored without null checks. Some members test them for null later,
            // but most dereference them directly.
            m_logger = logger;
            m_installerConfig = installerConfig;
            m_createInstallerEvent = createInstallerEvent;
            m_pduManager = pduManager;
            m_connectionManager = connectionManager;
            m_diskSpace = diskSpace;
            m_userErrors = userErrors;
            m_systemChecksManager = systemChecksManager;
            m_difxServiceClient = difxServiceClient;
            m_stringLookup = stringLookup;
            ConnectionState = connectionState;
            m_installOptions = installOptions;
            m_installData = installData;
            m_deviceSwitchMarshaller = deviceSwitchMarshaller;
            m_serviceManipulator = serviceManipulator;
            m_fileManipulator = fileManipulator;

            //Initialize objects
            DiscoveredDevices = new List<Installer_NetworkPrinter>();
            // Both lists start empty, so readers see an empty list rather than null before the
            // first discovery.
            CashedDiscoveredWifiList = new List<WiFiNetworkArchitecture>();

            m_logger.LogInfo("InstallManager started up in " + System.IO.Directory.GetCurrentDirectory(), LogCat.InstallManager);
        }

        #endregion

        #region Public Members

        #region Product Information

        /// <summary>
        /// Product information specific to the installer.
        /// </summary>
        public ProductInformationData ProductInfo
        {
            // Throws instead of returning null. Members built on it, such as
            // IsSmartInstallSupported, IsDocumentationOnlyInstall and
            // GetSmartInstallExtractionFolder, therefore throw ApplicationException when the
            // config section is missing.
            get
            {
                if (m_installerConfig != null)
                {
                    //ASSERT:  Object has been created.
                    if (m_installerConfig.ProductInfo != null)
                    {
                        return m_installerConfig.ProductInfo;
                    }
                    // ASSERT:  Product Info is null.
                    throw new ApplicationException("Product Info section of Installer Config object is null.");
                }
                //ASSERT:  Object doesn't exist.
                throw new ApplicationException("Installer Config object is null.");
            }
        }

        /// <summary>
        /// Installation information related to uninstall, help, and alerter web links, 
        /// as well as autorun parameter.
        /// </summary>
        public InstallationInfoData InstallationInfo
        {
            // Same null rules as ProductInfo.
            get
            {
                if (m_installerConfig != null)
                {
                    //ASSERT:  Object has been created.
                    if (m_installerConfig.InstallationInfo != null)
                    {
                        return m_installerConfig.InstallationInfo;
                    }
                    // ASSERT:  Product Info is null.
                    throw new ApplicationException("InstallationInfo section of Installer Config object is null.");
                }
                //ASSERT:  Object doesn't exist.
                throw new ApplicationException("Installer Config object is null.");
            }
        }

        /// <summary>
        /// The pages to navigate through during the installation.
        /// </summary>
        public List<NavigationPageItem> NavigationPages
        {
            get
            {
                // Never returns null. A config without navigation pages yields a new empty list on
                // each call.
                if (m_installerConfig.NavPageItems.IsNotNull())
                {
                    return m_installerConfig.NavPageItems;
                }

                //ASSERT: The NavigationPages portion of the config file could not be read.
                //        It is possible that this InstallerConfig.xml is a product installer change 
                //        and not a navigation installer update.  No NavPages to set.
                return new List<NavigationPageItem>();
            }
        }

        #endregion

        #region Applications Support

        /// <summary>
        /// Flag set to true when the connection selection allows pdu to make config changes.
        /// </summary>
        public bool IsRebootNeeded
        {
            get
            {
                return m_pduManager.IsRebootNeeded;
            }
        }

        /// <summary>
        /// Determine whether or not start-up has returned a relaunch status
        /// </summary>
        public bool IsReLaunch
        {
            get
            {
                // True whenever install data exists. FinishInstall writes it and Uninstall deletes
                // it, and Install passes this value to the PDU manager as its reconnect flag.
                return m_installData.Exists();
            }
        }

        /// <summary>
        /// Flag to determine if this is a reconnect install
        /// </summary>
        public bool IsReConnect
        {
            get
            {
                return m_isReConnect;
            }
            // Writes both the local flag and the PDU manager's copy.
            set
            {
                m_isReConnect = value;
                m_pduManager.IsReConnect = value;
            }
        }

        /// <summary>
        /// Flag to determine if this is a wireless reconfiguration install
        /// </summary>
        public bool IsWirelessReConfig
        {
            get
            {
                return m_isWirelessReConfig;
            }
            set
            {
                m_isWirelessReConfig = value;
                m_pduManager.IsWirelessReConfig = value;
            }
        }

        /// <summary>
        /// Determine whether or not install is being performead HWFirst (startup switch 
        /// allows installer to add print endpoint when none is present.
        /// </summary>
        public bool IsHWFirst
        {
            get
            {
                return m_isHWFirst;
            }
            set
            {
                m_isHWFirst = value;
                m_pduManager.IsHWFirst = m_isHWFirst;
            }
        }

        /// <summary>
        /// Flag whether or not the last device discovery started was stopped
        /// </summary>
        public bool LastDeviceDiscoveryStopped { get; private set; }

        /// <summary>
        /// Determine whether or not installer called with /uninstall as startup switch.
        /// </summary>
        public bool IsUninstall
        {
            get
            {
                // False when no options object exists.
                if (m_installOptions.IsNotNull())
                {
                    //Assert:  We've got a valid out of box installer.
                    if (m_installOptions.CheckOption("Uninstall"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Determine whether or not installer called with /forcedUninstall as startup switch.
        /// </summary>
        public bool IsForcedUninstall
        {
            get
            {
                // Either the ForcedUninstall option or a recovery shortcut left in the Startup
                // folder counts. Before Initialize the shortcut name is null, so only the option
                // can make this true.
                m_logger.LogInfo("Entry.", LogCat.InstallManager);
                if (m_installOptions.IsNotNull())
                {
                    //Assert:  We've got a valid out of box installer.
                    if (m_installOptions.CheckOption("ForcedUninstall"))
                    {
                        m_logger.LogWarning("Forced uninstall detected:  ForcedUninstall option set.", LogCat.InstallManager);
                        return true;
                    }
                }
                m_logger.LogWarning("Checking DoesShortCutExist().", LogCat.InstallManager);
                if (DoesRecoveryShortCutExist())
                {
                    m_logger.LogWarning("Forced uninstall detected:  ForcedUninstall option not set, but Recovery ShortCut is present.", LogCat.InstallManager);
                    return true;
                }
                m_logger.LogInfo("Returning: false.", LogCat.InstallManager);
                return false;
            }
        }

        /// <summary>
        /// Determine whether or not installer called with /upgrade as startup switch.
        /// </summary>
        public bool IsUpgrade { get; set; }

        /// <summary>
        /// Flag to determine if the Install Manager has been successfully initialized.
        /// </summary>
        public bool IsInitialized { get { return m_isInitialized; } }

        /// <summary>
        /// Flag to determine if we have completed all connections we allow (USB and/or Network).
        /// </summary>
        public bool IsConnectionComplete { get { return m_isConnectionComplete; } }

        /// <summary>
        /// Flag whether or not the launchable application has more than one connection option, 
        /// or just one connection option.
        /// </summary>
        public bool HasConnections { get; private set; }

        /// <summary>
        /// Flag whether or not the launchable application has a USB only connection option.
        /// </summary>
        public bool HasOnlyUSBConnection { get; private set; }

        #endregion

        #region System Checks Support

        /// <summary>
        /// The system check classifications that hold for the current system.
        /// </summary>
        public List<SystemCheckClassificationType> SystemChecks
        {
            get
            {
                // The three classifications are tested independently, so the list may hold several
                // or none. The manager answers from the conditions last assigned by
                // PopulateSystemChecks.
                var systemChecks = new List<SystemCheckClassificationType>();
                if (m_systemChecksManager.IsCurrentSystemBlocked())
                {
                    systemChecks.Add(SystemCheckClassificationType.Blocked);
                }
                if (m_systemChecksManager.IsCurrentSystemSupported())
                {
                    systemChecks.Add(SystemCheckClassificationType.Supported);
                }
                if (m_systemChecksManager.IsCurrentSystemMinimumOnly())
                {
                    systemChecks.Add(SystemCheckClassificationType.MinimumOnly);
                }
                return systemChecks;
            }
        }

        /// <summary>
        /// Flag to determine if the installer has determined a minimum install is required.
        /// </summary>
        public bool IsMinimumInstall
        {
            get
            {
                // Members from here on throw until Initialize has set m_isInitialized. Some throw
                // Exception and some ApplicationException, so catching Exception covers both.
                if (m_isInitialized)
                {
                    return m_pduManager.IsMinimumInstall;
                }
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
            set
            {
                if (m_isInitialized)
                {
                    m_pduManager.IsMinimumInstall = value;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Flag to determine if the installer is running a test passed a forced minimum install.
        /// </summary>
        public bool IsForcedMinimumInstall
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.IsForcedMinimumInstall;
                }
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
            set
            {
                if (m_isInitialized)
                {
                    m_pduManager.IsForcedMinimumInstall = value;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// List of customer visible features which are available for install.
        /// </summary>
        public List<CustomerVisibleFeature> InstallFeaturesAvailable
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.InstallFeaturesAvailable;
                }
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
            set
            {
                if (m_isInitialized)
                {
                    m_pduManager.InstallFeaturesAvailable = value;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// List of the customer visible features which are selected to be installed.
        /// </summary>
        public List<CustomerVisibleFeature> InstallFeaturesSelected
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.InstallFeaturesSelected;
                }
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
            set
            {
                if (m_isInitialized)
                {
                    m_pduManager.InstallFeaturesSelected = value;
                }
                else
                {
                    throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        #endregion

        #region Connection Support

        /// <summary>
        /// List of connections supported by the installer.
        /// </summary>
        public List<DeviceConnectionType> ConnectionsSupported
        {
            get { if (m_isInitialized) { return m_connectionManager.ConnectionsSupported; } throw new Exception("InstallManager not initialized.  Call Initialize() before accessing."); }
        }

        /// <summary>
        /// Value to store the user's selection when connection selection is USB.
        /// </summary>
        public DeviceConnectionType ConnectionSelection
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.CurrentConnection;
                }
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }

            set
            {
                if (m_isInitialized)
                {
                    m_connectionManager.CurrentConnection = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Value to store the user's discovery selection when doing network related connections.
        /// </summary>
        public DeviceDiscoverySelection DiscoverySelection
        {
            get
            {
                if (m_isInitialized)
                {
                    // No default is ever assigned. Callers must set this before reading it, even
                    // after Initialize.
                    if (m_deviceDiscoverySelection != null)
                    {
                        return m_deviceDiscoverySelection;
                    }
                    throw new Exception("m_deviceDiscoverySelection not initialized.  Set m_deviceDiscoverySelection before accessing.");
                }
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }

            set
            {
                if (m_isInitialized)
                {
                    m_deviceDiscoverySelection = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        #endregion

        #region Device Discovery Support

        /// <summary>
        /// Flag to determine if Connection Manager Network device discovery is complete.
        /// </summary>
        public bool IsNetworkDeviceDiscoveryDone
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsDeviceDiscoveryDone;
                }

                throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// A reference to the ConnectionState object used by InstallManager, and by CreateInstallerController.
        /// 
        /// This is used by state to store and retrieve the state of the installer in the event it is interrupted unexpectedly,
        /// and to store and retrieve the installer configuration object's location when re-launching from the product installer.
        /// </summary>
        public IConnectionState ConnectionState { get; private set; }

        /// <summary>
        /// List of discovered devices.
        /// </summary>
        public List<Installer_NetworkPrinter> DiscoveredDevices { get; private set; }

        /// <summary>
        /// Network device to install on.
        /// </summary>
        public Installer_NetworkPrinter NetworkDeviceToInstall
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_networkDeviceToInstall;
                }
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
            set
            {
                if (m_isInitialized)
                {
                    m_networkDeviceToInstall = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// List of cached WiFi networks that were previously discovered.
        /// </summary>
        public List<WiFiNetworkArchitecture> CashedDiscoveredWifiList { get; set; }
        #endregion

        #region Install Support

        /// <summary>
        /// List of customer visible features which are available for post install.
        /// </summary>
        public List<CustomerVisibleFeature> PostInstallFeaturesAvailable
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.PostInstallFeaturesAvailable;
                }
                throw new Exception("InstallManager not initialized in get() for PostInstallFeaturesAvailable.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// List of the customer visible features which are selected to be installed post install.
        /// </summary>
        public List<CustomerVisibleFeature> PostInstallFeaturesSelected
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_pduManager.PostInstallFeaturesSelected;
                }
                throw new Exception("InstallManager not initialized in get() for PostInstallFeaturesSelected.  Call Initialize() before accessing.");
            }
            set
            {
                if (m_isInitialized)
                {
                    m_pduManager.PostInstallFeaturesSelected = value;
                }
                else
                {
                    throw new Exception("InstallManager not initialized in set() for PostInstallFeaturesSelected.  Call Initialize() before accessing.");
                }
            }
        }

        #endregion

        #region System Environment Considerations Support

        /// <summary>
        /// Determine whether or not the windows firewall is enabled on the current system.
        /// </summary>
        public bool IsFireWallEnabled
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsFireWallEnabled;
                }
                throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Determine whether or not IPv4 network communications are available on the current system.
        /// </summary>
        public bool IsIPv4Available
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsIPv4Available;
                }
                throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Determine whether or not IPv6 network communications are available on the current system.
        /// </summary>
        public bool IsIPv6Available
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsIPv6Available;
                }
                throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        #endregion

        #region Network Device IP address determination support (to CLI)

        /// <summary>
        /// Returns the network printer port that the device is currently using
        /// </summary>
        public Installer_NetworkPrinterPort CurrentNetworkPrinterPort
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.CurrentNetworkPrinterPort;
                }
                throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Tracks whether a network printer port of USB printer port has been manually defined.
        /// </summary>
        public Installer_NetworkPrinterPort ManuallySetPrinterPort
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_manuallySetPrinterPort;
                }
                throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
            }
            set
            {
                if (m_isInitialized)
                {
                    m_manuallySetPrinterPort = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        #endregion

        #region Status Support

        /// <summary>
        /// Percentage of System Checks complete.
        /// </summary>
        public int SystemChecksPercentComplete
        {
            get
            {
                return m_systemChecksPercentComplete;
            }
        }

        /// <summary>
        /// Percentage of PnP connect complete.
        /// </summary>
        public int PnPPercentComplete
        {
            get
            {
                // After Initialize the connection manager's figure is returned. The local field
                // only serves before then and stays -1 unless a PnP completion has set it to 100.
                if (m_isInitialized)
                {
                    return m_connectionManager.PnPPercentComplete;
                }

                return m_pnpPercentComplete;
            }
        }

        /// <summary>
        /// Percentage of PrepareToInstall complete.
        /// </summary>
        public int PrepareToInstallPercentComplete
        {
            get
            {
                // Never moves backwards: the higher of the PDU manager's figure and the local
                // field wins, and the status timer also raises the local field. Example: if the
                // PDU reports 40 while ticks have pushed the field to 45, 45 is returned. Once the
                // completion event has fired, the 100 it set is returned.
                if (m_isInitialized && !m_isPrepareToInstallComplete)
                {
                    //ASSERT:  Object has been initialized, and Prepare To Install has been launched...and not yet completed.
                    int returnPercentComplete = m_pduManager.PrepareToInstallPercentComplete;

                    // Only return better info
                    if (returnPercentComplete > m_prepareToInstallPercentComplete)
                    {
                        m_prepareToInstallPercentComplete = returnPercentComplete;
                    }

                    m_logger.LogInfo("Prepare to install percent complete = " + m_prepareToInstallPercentComplete, LogCat.InstallManager);
                    return m_prepareToInstallPercentComplete;
                }

                return m_prepareToInstallPercentComplete;
            }
        }

        /// <summary>
        /// Percentage of Network Device Discovery complete.
        /// </summary>
        public int NetworkDeviceDiscoveryPercentComplete
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.DeviceDiscoveryPercentComplete;
                }

                return m_networkDiscoveryPercentComplete;
            }
        }

        /// <summary>
        /// Percentage of Install complete.
        /// </summary>
        public int InstallPercentComplete
        {
            get
            {
                // Same rule as PrepareToInstallPercentComplete. Install resets the field to 0
                // first.
                if (m_isInitialized && !m_isInstallComplete)
                {
                    //ASSERT:  Object has been initialized, and Install has been launched...and not yet completed.
                    int returnPercentComplete = m_pduManager.InstallPercentComplete;
                    // Only show better info.
                    if (returnPercentComplete > m_installPercentComplete)
                    {
                        m_installPercentComplete = returnPercentComplete;
                    }
                    m_logger.LogInfo("Install percent complete = " + m_installPercentComplete, LogCat.InstallManager);
                    return m_installPercentComplete;
                }

                return m_installPercentComplete;
            }
        }

        /// <summary>
        /// Percentage of Cleanup complete.
        /// </summary>
        public int CleanupPercentComplete
        {
            get
            {
                // Not smoothed like the other stages: after Initialize the PDU manager's figure is
                // returned as it is.
                if (m_isInitialized)
                {
                    return m_pduManager.CleanupPercentComplete;
                }

                return m_cleanupPercentComplete;
            }
        }

        /// <summary>
        /// Percentage of Uninstall complete.
        /// </summary>
        public int UninstallPercentComplete
        {
            get
            {
                // Same rule as PrepareToInstallPercentComplete. Uninstall resets the field to 0
                // first.
                if (m_isInitialized && !m_isUninstallComplete)
                {
                    //ASSERT:  Object has been initialized, and Uninstall has been launched...and not yet completed.
                    int returnPercentComplete = m_pduManager.UninstallPercentComplete;

                    // Only return better info
                    if (returnPercentComplete > m_uninstallPercentComplete)
                    {
                        m_uninstallPercentComplete = returnPercentComplete;
                    }

                    m_logger.LogInfo("Uninstall percent complete = " + m_uninstallPercentComplete, LogCat.InstallManager);
                    return m_uninstallPercentComplete;
                }

                return m_uninstallPercentComplete;
            }
        }

        /// <summary>
        /// Current Data Transfer Number:  much the same as a percent complete value, but 
        /// actual Data Transfered during printing.
        /// </summary>
        public double DataTransfered
        {
            get
            {
                if (m_isInitialized)
                {
                    return 0;
                }
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Flag to control whether or not a SystemChecks() has been initiated in a foreground or background context.  
        /// See bool input argument <i>launchOnSeparateThread</i> of <i>RunSystemChecks()</i> for details.
        /// </summary>
        public bool IsSystemChecksComplete { get { return m_isSystemChecksComplete; } }

        /// <summary>
        /// Flag to control whether or not a PrepareToInstall() has been initiated in a foreground or background context.  
        /// See bool input argument <i>launchOnSeparateThread</i> of <i>PrepareToInstall()</i> for details.
        /// </summary>
        public bool IsPrepareToInstallComplete { get { return m_isPrepareToInstallComplete; } }

        /// <summary>
        /// Flag to determine whether or not a PnPStart event has occurred.
        /// </summary>
        public bool IsPnPStarted { get { return m_isPnPStarted; } }

        /// <summary>
        /// Flag to determine whether or not a PnPComplete event has occurred.
        /// </summary>
        public bool IsPnPComplete { get { return m_isPnPComplete; } }

        /// <summary>
        /// Flag to control whether or not a Install() has been initiated in a foreground or background context.  
        /// See bool input argument <i>launchOnSeparateThread</i> of <i>Install()</i> for details.
        /// </summary>
        public bool IsInstallComplete { get { return m_isInstallComplete; } }

        /// <summary>
        /// Flag to control whether or not a PostInstall() has been initiated in a foreground or background context.  
        /// See bool input argument <i>launchOnSeparateThread</i> of <i>PostInstall()</i> for details.
        /// </summary>
        public bool IsPostInstallComplete { get { return m_isPostInstallComplete; } }

        /// <summary>
        /// Flag to control whether or not a Cleanup() has been initiated in a foreground or background context.  
        /// See bool input argument <i>launchOnSeparateThread</i> of <i>Cleanup()</i> for details.
        /// </summary>
        public bool IsCleanupComplete { get { return m_isCleanupComplete; } }

        /// <summary>
        /// Flag to control whether or not a Uninstall() has been initiated in a foreground or background context.  
        /// See bool input argument <i>launchOnSeparateThread</i> of <i>Uninstall()</i> for details.
        /// </summary>
        public bool IsUninstallComplete { get { return m_isUninstallComplete; } }

        /// <summary>
        /// Flag to determine when we are in an uninterruptable install phase.
        /// </summary>
        public bool CanCancel { get { return m_canCancel; } }

        /// <summary>
        /// Flag to determine if a user error is generated (starts alerter).
        /// </summary>
        public bool IsUserErrorPresent { get { return m_userErrors.IsUserErrorPresent; } }

        /// <summary>
        /// Queried when a user error is generated (alert custom error dialog).
        /// </summary>
        /// <returns> Title as string.</returns>
        [OperationContract]
        public string GetUserErrorTitle()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            return m_userErrors.GetErrorTitle();
        }

        /// <summary>
        /// Queried when a user error is generated (alert).
        /// </summary>
        /// <returns> Error text as a string array.</returns>
        [OperationContract]
        public List<string> GetUserErrors()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            return m_userErrors.GetErrorStrings();
        }

        /// <summary>
        /// Queried when a user error is generated (alert closing).
        /// </summary>
        [OperationContract]
        public void ClearUserErrors()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            m_userErrors.ClearErrors();
        }

        #endregion

        #region Per Connection Type (USB/Networking) Support Methods

        /// <summary>
        /// Network Model Name filter for wireless network device discovery.
        /// </summary>
        public string NetworkModelFilter
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_networkModelFilter;
                }
                throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
            }
            set
            {
                if (m_isInitialized)
                {
                    m_networkModelFilter = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Currently selected WiFi network SSID.
        /// </summary>
        public WiFiNetworkArchitecture SelectedWifiNetwork
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_selectedWifiNetwork;
                }
                throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
            }
            set
            {
                if (m_isInitialized)
                {
                    m_selectedWifiNetwork = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// Determine whether or not the device has a wireless capability.
        /// </summary>
        public bool DoesDeviceHaveWireless
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.DoesDeviceHaveWireless;
                }
                throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Determine whether or not the Printer LAN interface has a cable connected.
        /// </summary>
        public bool IsEthernetCableConnected
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsEthernetCableConnected;
                }
                throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// Determine whether or not the device is associated with an ip wireless network.
        /// </summary>
        public bool IsDeviceAssociatedWithWifiNetwork
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_connectionManager.IsDeviceAssociatedWithWifiNetwork;
                }
                throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
            }
        }

        /// <summary>
        /// The access point VSACodes in the system.
        /// </summary>
        public List<WirelessVSACode> VsaCodes
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_vsaCodes;
                }
                throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
            }
            set
            {
                if (m_isInitialized)
                {
                    m_vsaCodes = value;
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        public string CurrentLocale
        {
            get
            {
                if (m_isInitialized)
                {
                    return m_currentLocale;
                }
                throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
            }
            set
            {
                if (m_isInitialized)
                {
                    // Order matters here. The string lookup gets the new locale first, then the
                    // config and PDU manager rebuild their localized strings from it.
                    m_currentLocale = value;
                    m_stringLookup.NewLocale = value;
                    m_installerConfig.UpdateLocStrings();
                    m_pduManager.UpdateLocStrings();
                }
                else
                {
                    throw new ApplicationException("InstallManager not initialized.  Call Initialize() before accessing.");
                }
            }
        }

        /// <summary>
        /// True means the device switch service was not running at the last check, or no check has
        /// run. In that case Install may stop the service and set it to manual for network
        /// connections. False leaves a service that was already running alone.
        /// </summary>
        private bool m_stopDSServiceForNetwork = true;

        /// <summary>
        /// Flag whether or not the product supports smart button installs
        /// </summary>
        public bool IsSmartInstallSupported
        {
            // Reads ProductInfo, so this throws when the config or its product section is missing,
            // even before Initialize.
            get { return ProductInfo.SupportsSmartInstall; }
        }

        public bool IsDocumentationOnlyInstall
        {
            get { return ProductInfo.DocumentationOnlyInstall; }
        }

        #endregion

        #endregion

        #region External Command Server Access Methods

        #region Initialization

        /// <summary>
        /// Initialize the Install Manager.
        /// </summary>
        /// <returns> 
        /// SUCCESS:  <br/> 
        ///           -- At least one of the managers initialized and the service marshaller was started.<br/>
        ///
        /// FAILED:  <br/> 
        ///           -- One of the managers failed to initialize, both returned a warning, 
        ///              or the service marshaller could not be started.<br/>
        ///
        /// PASS:  The Initialize() method has been called previously.<br/>
        /// </returns>
        [OperationContract]
        public ReturnStatusType Initialize()
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);

            // Runs before anything else, so disk logging has a drive even when initialization
            // fails.
            SetFreeSpaceReference();
            // Updated on every call, including repeat calls.
            m_currentLocale = Thread.CurrentThread.CurrentCulture.Name.ToLowerInvariant();
            //Assume success.
            var returnType = ReturnStatusType.ReturnSuccess;

            //Check for attempt to Re-Initialize
            if (!m_isInitialized)
            {
                // ReturnInProgress stands for an absent manager. The outcome checks below treat it
                // as neither pass, warning nor failure.
                ReturnStatusType rstPDUInit = ReturnStatusType.ReturnInProgress;
                if (m_pduManager != null)
                {
                    // Initialize PDU the first time
                    rstPDUInit = m_pduManager.Initialize();

                    // Set the 'is first init' to false
                    if (rstPDUInit.Equals(ReturnStatusType.ReturnPass))
                    {
                        // Only a passing PDU initialization clears the reconnect and wireless
                        // flags and reads the HWFirst option.
                        m_isReConnect = false;
                        m_pduManager.IsReConnect = m_isReConnect;
                        m_isWirelessReConfig = false;
                        m_pduManager.IsWirelessReConfig = m_isWirelessReConfig;
                        // Runs before the connection manager's own Initialize below, and may
                        // already set that manager's connection to USB and its USB port name.
                        CheckHWFirstParam();
                    }
                }

                //Initialize the connection manager...
                ReturnStatusType rstConnectionManager = ReturnStatusType.ReturnInProgress;
                if (m_connectionManager != null)
                {
                    rstConnectionManager = m_connectionManager.Initialize();
                    // Models are assigned whatever Initialize returned. ProductInfo is
                    // dereferenced here without a null check.
                    m_connectionManager.Models = m_installerConfig.ProductInfo.Models;
                    if (rstConnectionManager.Equals(ReturnStatusType.ReturnPass))
                    {
                        // The network stack starts only when the config lists a LAN or Wireless
                        // connection item.
                        if (IsNetworkConnectionSpecified())
                        {
                            SetNetworkModelFilter();
                            //Start up the network components now.

                            //Obtain the network log level from installOptions
                            string logLevel = m_installOptions.GetOption("NetworkLogger");
                            //Set the log level.
                            SdiSdkLoggingLevel startupLogLevel;
                            // The match is exact and case-sensitive. Any other value, including a
                            // missing option, gives warning level.
                            if (logLevel == "NoLogging")
                            {
                                startupLogLevel = SdiSdkLoggingLevel.enumNetLogNone;
                            }
                            else if (logLevel == "DebugLogging")
                            {
                                startupLogLevel = SdiSdkLoggingLevel.enumNetLogDebug;
                            }
                            else
                            {
                                startupLogLevel = SdiSdkLoggingLevel.enumNetLogWarning;
                            }
                            // The Startup result replaces the Initialize result in the outcome
                            // checks below.
                            rstConnectionManager = m_connectionManager.Startup(startupLogLevel);
                        }
                    }
                }

                // A Failure from either manager fails, and a Warning from both also fails.
                // Otherwise one Pass is enough to continue. Example: PDU Pass with connection
                // Warning continues, while PDU Warning with connection Failure fails.
                if ((rstPDUInit.Equals(ReturnStatusType.ReturnFailure) || rstConnectionManager.Equals(ReturnStatusType.ReturnFailure)))
                {
                    //ASSERT:  At least one of the initialize statements returned a 'Failure'.
                    m_logger.LogInfo("One of the 'Managers' failed to initialize", LogCat.InstallManager);
                    returnType = ReturnStatusType.ReturnFailure;
                }
                else if ((rstPDUInit.Equals(ReturnStatusType.ReturnWarning) && rstConnectionManager.Equals(ReturnStatusType.ReturnWarning)))
                {
                    //ASSERT:  Both initialize statements returned a 'Warning'.
                    m_logger.LogInfo("All of the 'Managers' returned 'Warning' on initialize", LogCat.InstallManager);
                    returnType = ReturnStatusType.ReturnFailure;
                }
                else if ((rstPDUInit.Equals(ReturnStatusType.ReturnPass) || rstConnectionManager.Equals(ReturnStatusType.ReturnPass)))
                {
                    //ASSERT:  At least one initialize returned 'Success'...
                    m_logger.LogInfo("At least one of the 'Managers' returned 'Success' on initialize", LogCat.InstallManager);

                    // The marshaller result only decides Pass or Failure. The setup below still
                    // runs, and the manager is marked initialized either way.
                    if (m_difxServiceClient.StartServiceMarshaller(m_createInstallerEvent.EventName))
                    {
                        returnType = ReturnStatusType.ReturnPass;
                    }
                    else
                    {
                        //ASSERT:  Service Marshaller was not started.
                        m_logger.LogError("Could not start serviceMarshaller, returning failure", LogCat.InstallManager);
                        returnType = ReturnStatusType.ReturnFailure;
                    }

                    // Errors left from earlier attempts are dropped here.
                    m_userErrors.ClearErrors();

                    //Start the status bars at 1 instead of zero for better usability.
                    m_systemChecksPercentComplete = 1;
                    m_networkDiscoveryPercentComplete = 1;
                    m_installPercentComplete = 1;
                    m_uninstallPercentComplete = 1;

                    // Prepare the thread timeout object.
                    InitializeThreadObjects(m_installerConfig.InstallationInfo.ThreadTimeoutSeconds);

                    // InitializeThreadObjects has just created the stage threads. Every
                    // launchOnNewThread call depends on Initialize having taken this branch.
                    if (m_installerConfig.IsNotNull())
                    {
                        if (m_installerConfig.ProductInfo.IsNotNull())
                        {
                            if (m_installerConfig.ProductInfo.InstanceID.IsNotNull())
                            {
                                // The name depends on InstanceID. Without one it stays null, which
                                // turns off the later shortcut checks and deletions.
                                m_recoveryShortCutName = @"HP_" + m_installerConfig.ProductInfo.InstanceID + @".lnk";
                                m_logger.LogInfo("Recovery Shortcut name = " + m_recoveryShortCutName, LogCat.InstallManager);
                            }
                        }
                    }
                    // Set before DetermineConnectionConfiguration and the two minimum install
                    // setters below, all of which throw while it is false.
                    m_isInitialized = true;

                    DetermineConnectionConfiguration();

                    // Set default behavior.
                    IsMinimumInstall = false;
                    IsForcedMinimumInstall = false;
                    m_canCancel = true;
                }
                // Written on the first call whatever the outcome.
                ConnectionState.SetState(ConnectionStatusType.ConnectionStatusIniting);
            }
            else
            {
                // A repeat call redoes only the disk reference and locale, and reports Pass.
                m_logger.LogInfo("Install Manager already Initialized", LogCat.InstallManager);
                returnType = ReturnStatusType.ReturnPass;
            }

            m_logger.LogInfo("Flag IsHWFirst = " + IsHWFirst, LogCat.InstallManager);
            m_logger.LogInfo("Flag IsReLaunch = " + IsReLaunch, LogCat.InstallManager);

            m_logger.LogInfo("))) Returning: " + returnType, LogCat.InstallManager);
            return returnType;
        }

        /// <summary>
        /// Method for user to set the user error.
        /// </summary>
        /// <param name="userError"> UserError type.</param>
        [OperationContract]
        public void SetUserError(UserError userError)
        {
            m_userErrors.SetError(userError);
        }

        /// <summary>
        /// Create a ConnectManager object so we can suppress PnP communications for 
        /// a retry and not lose communications with the printer.
        /// </summary>
        /// <returns> Status type of task.</returns>
        /// <remarks>The returned status value from the ConnectionManager object.</remarks>
        [OperationContract]
        public ReturnStatusType SuppressPnPEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            ReturnStatusType status;
            if (m_isInitialized)
            {
                if (m_connectionManager != null)
                {
                    status = m_connectionManager.SuppressPnP();
                    m_logger.LogInfo("Returning: " + status, LogCat.InstallManager);
                    return status;
                }
                throw new ApplicationException("Connection Manager is null.  Object not created.");
            }
            m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Destroy the ConnectionManager object so we can allow PnP communications for a new retry
        /// (after we have re-established communications with the printer).
        /// </summary>
        /// <returns> Status type of task.</returns>
        /// <remarks>The returned status value from the ConnectionManager object.</remarks>
        [OperationContract]
        public ReturnStatusType UnSuppressPnPEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            ReturnStatusType status;
            if (m_isInitialized)
            {
                if (m_connectionManager != null)
                {
                    status = m_connectionManager.UnsuppressPnP();
                    m_logger.LogInfo("Returning: " + status, LogCat.InstallManager);
                    return status;
                }
                throw new ApplicationException("Connection Manager is null.  Object not created.");
            }
            m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }


        /// <summary>
        /// Determine whether or not a supported device is connected on USB.
        /// </summary>
        /// <returns> True if the connection manager reports a supported device on USB.</returns>
        [OperationContract]
        public bool IsSupportedDeviceConnectedOnUSB()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            if (m_isInitialized)
            {
                if (m_connectionManager != null)
                {
                    return m_connectionManager.IsSupportedDeviceConnectedOnUSB();
                }
                return false;
            }
            m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Returns true if smart install device is plugged in
        /// </summary>
        [OperationContract]
        public bool IsSmartInstallDeviceConnected(bool recheck)
        {
            // The probe runs once and is then cached; pass recheck to probe again. When smart
            // install is unsupported, false is cached without probing.
            if (!m_isSmartInstallDeviceConnectedInitialized || recheck)
            {
                if (IsSmartInstallSupported)
                {
                    string vidPidString = GetUniqueVidPids();
                    m_isSmartInstallDeviceConnected = m_deviceSwitchMarshaller.IsSmartInstallDeviceConnected(vidPidString);
                }

                m_isSmartInstallDeviceConnectedInitialized = true;
            }
            m_logger.LogInfo("IsSmartInstallDeviceConnected = " + m_isSmartInstallDeviceConnected, LogCat.InstallManager);
            return m_isSmartInstallDeviceConnected;
        }

        #endregion

        #region System Checks Support

        /// <summary>
        /// Run a set of system checks, either on the current activation thread, or on a separate thread.
        /// </summary>
        /// <param name="launchOnNewThread"> Set to true, to run system checks on a new thread. 
        /// Otherwise, the thread launching the system checks will block until complete.</param>
        /// <returns> 
        /// SUCCESS:  System checks have been performed successfully.<br/>
        /// FAILED:  An error condition has prevented the successful completion of the system checks.<br/>
        /// INPROGRESS:  System checks were launched in a new thread, and are currently running on a separate thread.  This return value will also call a SystemChecksComplete event.
        /// </returns>
        [OperationContract]
        public ReturnStatusType RunSystemChecks(bool launchOnNewThread)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);
            if (m_isInitialized)
            {
                m_canCancel = true;
                //Start the progress bar early...for look and feel.
                m_systemChecksPercentComplete = 1;

                // Always fire an entry event to indicate that we are initialized and ready to run.
                FireStatusEvent("SystemCheck", new StatusEventData(StatusEventType.SystemChecks, "Entry", ReturnStatusType.ReturnInProgress, false, "", "", 1, 1, 100));

                ReturnStatusType returnType;
                if (launchOnNewThread)
                {
                    // Armed before the thread starts, using the default timeout from
                    // InitializeThreadObjects.
                    StartThreadWatchDogTimer(StatusEventType.SystemChecks, m_defaultThreadTimeoutSeconds);
                    //We're only initially set when we launch the installer.  
                    //At the end of install we've become true.  
                    //Also, we're actually set to false until we 
                    //actually perform the checks on the new thread.
                    if (m_isSystemChecksComplete)
                    {
                        m_isSystemChecksComplete = false;
                        m_systemChecksThread = new Thread(ThreadedRunSystemChecks);
                    }
                    m_systemChecksThread.Start();
                    returnType = ReturnStatusType.ReturnInProgress;
                }
                else
                {
                    // With no conditions configured, the checks are skipped and Pass is reported.
                    if (PopulateSystemChecks())
                    {
                        returnType = EvaluateSystemChecks();
                    }
                    else
                    {
                        returnType = ReturnStatusType.ReturnPass;
                    }

                    // The completion event also fires on the synchronous path, on the calling
                    // thread.
                    FireSystemChecksCompleteEvent("RunSystemChecks", new CompletionEventData(StatusEventType.SystemChecks, returnType));
                }

                m_logger.LogInfo("Returning: " + returnType, LogCat.InstallManager);
                return returnType;
            }
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        #endregion

        #region Prepare To Install Support


        /// <summary>
        /// Prepare to install.
        /// </summary>
        /// <param name="launchOnNewThread"> Set to true, to run system checks on a new thread. 
        /// Otherwise, the thread launching the system checks will block until complete.</param>
        /// <returns> 
        /// SUCCESS:  System checks have been performed successfully.<br/>
        /// FAILED:  An error condition has prevented the successful completion of prepare to install tasks.<br/>
        /// WARNING:  Prepare to install has been performed, but has encountered warnings.  
        /// <remarks>
        /// Note:  Warnings may not stop the installation, but can be a representation that the system check has revealed less than robust results, and may not be a desired result to continue with..<br/>
        /// <br/>
        /// INPROGRESS:  System checks were launched in a new thread, and are currently running on a separate thread.
        /// </remarks>
        /// </returns>
        [OperationContract]
        public ReturnStatusType PrepareToInstall(bool launchOnNewThread)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);
            // Set before the initialization check, so even a call that throws leaves cancel
            // enabled.
            m_canCancel = true;
            if (m_isInitialized)
            {
                // Get the installer drive type for logging purposes.
                double freeDiskSpaceMB = m_diskSpace.GetFreeSpaceMB(m_installDrive);
                m_logger.LogInfo("Free Disk Space available (MB):  " + freeDiskSpaceMB, LogCat.InstallManager);

                ReturnStatusType ret;
                if (launchOnNewThread)
                {
                    // A zero or negative configured timeout falls back to the default in
                    // StartThreadWatchDogTimer.
                    StartThreadWatchDogTimer(StatusEventType.PrepareToInstall, m_installerConfig.InstallationInfo.PrepareToInstallThreadTimeoutSeconds);
                    m_prepareToInstallThread.Start();
                    ret = ReturnStatusType.ReturnInProgress;
                }
                else
                {
                    if (IsSmartInstallSupported)
                    {
                        // Records, before the PDU work starts, whether the device switch service
                        // was already running; see m_stopDSServiceForNetwork.
                        m_stopDSServiceForNetwork = !m_serviceManipulator.CheckForRunningService(deviceSwitchServiceName);
                    }

                    ret = m_pduManager.PrepareToInstall();

                    // Now that we are done, set the DS Service startup mode so we can drop the printer when the installer needs to
                    if (IsSmartInstallSupported)
                    {
                        m_serviceManipulator.MakeServiceAutomaticAndStarted(deviceSwitchServiceName);
                    }

                    FirePrepareToInstallCompleteEvent("PrepareToInstall", new CompletionEventData(StatusEventType.PrepareToInstall, ret));

                    m_canCancel = true;

                    m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
                    // The marshaller is shut down after prepare. Cleanup and Uninstall start it
                    // again when they need it.
                    m_difxServiceClient.ShutDownServiceMarshaller();
                }
                m_logger.LogInfo("Returning: " + ret, LogCat.InstallManager);

                return ret;

            }
            m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        #endregion

        #region Network Device Support (call all before other install methods to set up connectivity)

        /// <summary>
        /// Start listening for device PnP events... 
        /// presumably to connect to a printer
        /// with which we will install.
        /// </summary>
        /// <returns>PnP has been successfully initiated</returns>
        [OperationContract]
        public ReturnStatusType ListenForPnPEvents()
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);
            ReturnStatusType returnType;
            if (m_isInitialized)
            {
                if (m_connectionManager != null)
                {
                    // Handlers are attached before listening starts, so an early event is not
                    // missed. Each call attaches them again, so pair every call with
                    // StopListeningForPnPEvents.
                    SubscribeToPnPEvents();
                    returnType = m_connectionManager.ListenForPnPEvents();
                    m_logger.LogInfo("))) Returning: " + returnType, LogCat.InstallManager);
                    return returnType;
                }
                throw new ApplicationException("Connection Manager is null.  Object not created.");
            }
            m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Stop listening for device PnP events... 
        /// presumably because we're no longer trying to connect to a printer
        /// to install.
        /// </summary>
        /// <returns>PnP has been successfully stopped</returns>
        [OperationContract]
        public ReturnStatusType StopListeningForPnPEvents()
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);
            ReturnStatusType returnType;
            if (m_isInitialized)
            {
                if (m_connectionManager != null)
                {
                    // Handlers are detached before listening stops.
                    UnSubscribeToPnPEvents();
                    returnType = m_connectionManager.StopListeningForPnPEvents();
                    m_logger.LogInfo("))) Returning: " + returnType, LogCat.InstallManager);
                    return returnType;
                }
                throw new ApplicationException("Connection Manager is null.  Object not created.");
            }
            m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Start to search for devices as directed.  Please note that this is asynchronous.  Call
        /// GetDiscoveredNetworkDevices() to get a list of the devices found.  List will not be static, due
        /// to the nature of network communications.
        /// </summary>
        /// <param name="searchString">Search string containing keyword for which to wildcard search device list..</param>
        /// <param name="inputString">Input string passed on to the device discovery.</param>
        /// <param name="discoveryType">Type of discovery to be run.</param>
        /// <returns>The status returned by the connection manager when starting discovery.</returns>
        [OperationContract]
        public ReturnStatusType StartNetworkDeviceDiscovery(string searchString, string inputString, DeviceDiscoveryType discoveryType)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);
            if (m_isInitialized)
            {
                LastDeviceDiscoveryStopped = false;
                m_logger.LogInfo("  searchString = " + searchString, LogCat.InstallManager);
                m_logger.LogInfo("  inputString = " + inputString, LogCat.InstallManager);
                m_logger.LogInfo("  discoveryType = " + discoveryType, LogCat.InstallManager);
                // This subscription is one-shot: the completion handler removes it, so each
                // discovery needs this call to attach it again.
                SubscribeToNetworkDeviceDiscoveryCompleteEvents();
                return m_connectionManager.StartDeviceDiscovery(searchString, inputString, discoveryType);
            }
            m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Stop discovery in process, such as a hardware port search.
        /// </summary>
        /// <returns>
        /// SUCCESS:  I was able to stop any thread of execution related to discovery that I may have had running.<br/>
        /// FAILED:  Something happened, and I wasn't able to stop the thread of execution that I might have had running.<br/>
        /// WARNING:  I wasn't able to stop it, but I'm pretty sure it has stopped.<br/>
        /// INPROGRESS:  Not applicable since <remarks>StartNetworkDeviceDiscovery()</remarks> is asynchronous.
        /// </returns>
        [OperationContract]
        public ReturnStatusType StopNetworkDeviceDiscovery()
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);
            if (m_isInitialized)
            {
                // Set before the stop request, so readers see it even when stopping reports a
                // failure.
                LastDeviceDiscoveryStopped = true;
                return m_connectionManager.StopDeviceDiscovery();
            }
            m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Get the list of network devices that were last discovered by ConnectManager.
        /// </summary>
        /// <returns>The list of discovered network devices.</returns>
        [OperationContract]
        public List<Installer_NetworkPrinter> GetDiscoveredNetworkDevices()
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);
            if (m_isInitialized)
            {
                // Replaced on every call by the connection manager's current list.
                DiscoveredDevices = m_connectionManager.GetDiscoveredDevices();

                //Cache list info as first availablity for this method call after DD.
                if (m_initialDiscoveredDevices == null)
                {
                    m_initialDiscoveredDevices = new List<Installer_NetworkPrinter>(DiscoveredDevices);
                    m_logger.LogInfo("Setting m_discoveredDevices: " + m_initialDiscoveredDevices.Count, LogCat.Instdrvr);
                }
                m_logger.LogInfo("))) DiscoveredDevices.Count = " + DiscoveredDevices.Count, LogCat.Instdrvr);
                return DiscoveredDevices;
            }
            m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Collect the IPv6 addresses to go along with a device hostname.
        /// </summary>
        /// <param name="networkDevice"> networkDevice which will become fully populated with IP addresses.</param>
        /// <returns> 
        /// SUCCESS:  Addresses were resolved.<br/>
        /// FAILED:  Address resolution was unsuccessful.<br/>
        /// WARNING:  N/A.<br/>
        /// INPROGRESS:  not possible here...synchronous<br/>
        /// </returns>
        [OperationContract]
        public ReturnStatusType GetIPv6Addresses(Installer_NetworkPrinter networkDevice)
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                return m_connectionManager.GetIPv6Addresses(networkDevice);
            }

            // ASSERT:  InstallManager not initialized.
            m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Method to check the validity of an ip address.
        /// </summary>
        /// <param name="ipAddress">The ip address string.</param>
        /// <returns>True or False, the ip address is valid.</returns>
        [OperationContract]
        public bool IsValidIPAddress(string ipAddress)
        {
            // Before Initialize these validators return false instead of throwing.
            if (m_isInitialized)
            {
                return m_connectionManager.IsValidIPAddress(ipAddress);
            }
            return false;
        }

        /// <summary>
        /// Method to check the validity of an ipv6 address.
        /// </summary>
        /// <param name="ipv6Address">The ipv6 address string.</param>
        /// <returns>True or False, the ipv6 address is valid.</returns>
        [OperationContract]
        public bool IsValidIPv6Address(string ipv6Address)
        {
            if (m_isInitialized)
            {
                return m_connectionManager.IsValidIPv6Address(ipv6Address);
            }
            return false;
        }

        /// <summary>
        /// Method to check the validity of an ip address hostname.
        /// </summary>
        /// <param name="hostname">The string of the ip address hostname potential.</param>
        /// <returns>True or False, the hostname is valid.</returns>
        [OperationContract]
        public bool IsValidIPHostname(string hostname)
        {
            if (m_isInitialized)
            {
                return m_connectionManager.IsValidIPHostname(hostname);
            }
            return false;
        }

        /// <summary>
        /// Method to validate if a string represents a valid MAC Address.
        /// </summary>
        /// <param name="macAddress">The string of the Mac Address to validate.</param>
        /// <returns>True or False, the mac address is valid.</returns>
        [OperationContract]
        public bool IsValidMACAddress(string macAddress)
        {

            if (m_isInitialized)
            {
                return m_connectionManager.IsValidMACAddress(macAddress);
            }
            return false;
        }


        /// <summary>
        /// Build the network print path from either hostname or ipv6 address... we use the
        /// address in an Lprmon.dll Port.  Optimized for network IP devices.
        /// </summary>
        /// <param name="networkDevice">The network device to build the print path for.</param>
        /// <returns>
        /// PASS:  The print path was built and handed to the PDU manager.<br/>
        /// FAILED:  The print path could not be built.<br/>
        /// </returns>
        [OperationContract]
        public ReturnStatusType BuildNetworkPrintPath(Installer_NetworkPrinter networkDevice)
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                ReturnStatusType returnType = m_connectionManager.BuildIPPrintPath(networkDevice);

                // Anything but Pass, including a Warning, becomes Failure. The PDU manager learns
                // the port and printer only on Pass.
                if (returnType.Equals(ReturnStatusType.ReturnPass))
                {
                    //PDUManager needs to know about this...
                    m_pduManager.PrinterPort = m_connectionManager.CurrentNetworkPrinterPort;
                    m_pduManager.NetworkPrinter = networkDevice;
                }
                else
                {
                    //ASSERT: We don't trust this network path, we found an issue with it, we were told
                    //        to not trust this device...for whatever reason.
                    returnType = ReturnStatusType.ReturnFailure;
                }

                m_logger.LogInfo("Returning: " + returnType, LogCat.InstallManager);

                return returnType;
            }
            // ASSERT:  InstallManager not initialized.
            m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        #endregion

        #region Install and Uninstall Support Methods

        /// <summary>
        /// Perform the actual install of the print queue.
        /// </summary>
        /// <param name="launchOnNewThread"> Set to true, to run system checks on a new thread. 
        /// Otherwise, the thread launching the system checks will block until complete.</param>
        /// <param name="networkPrinter"> Networked device containing information for installation.</param>
        /// <returns>
        /// SUCCESS:  The installation succeeded with no issues.<br/> 
        /// FAILED:  The installation failed.<br/>
        /// WARNING:  The installation completed, but with some issues, such as Service was not Stopped, or USB Print Port already existed...<br/>
        /// INPROGRESS:  The installation is ongoing on a separate thread.
        /// </returns>
        [OperationContract]
        public ReturnStatusType Install(bool launchOnNewThread, Installer_NetworkPrinter networkPrinter)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);
            m_canCancel = true;
            if (m_isInitialized)
            {
                //ASSERT:  m_isInitialized = true
                var returnType = ReturnStatusType.ReturnPass;

                // Set up the progress event
                m_installPercentComplete = 0;
                FireStatusEvent("Install", new StatusEventData(StatusEventType.Install, string.Empty, ReturnStatusType.ReturnInProgress, false, string.Empty, string.Empty, 0, 0, 0));

                //Stop the service marshaller...we don't need it anymore, and we'll fail to uninstall some things
                //When we revert to native system...such as the printer driver and print port.
                m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
                // Shut down on both paths, before any connection work below.
                m_difxServiceClient.ShutDownServiceMarshaller();

                // NotSet is not copied, so the PDU manager keeps its earlier selection.
                if (!ConnectionSelection.Equals(DeviceConnectionType.NotSet))
                {
                    m_pduManager.ConnectionSelection = ConnectionSelection;
                }

                // The reconnect flag handed to the PDU manager is IsReLaunch, meaning whether
                // install data exists, not the IsReConnect property.
                m_pduManager.IsReConnect = IsReLaunch;
                m_pduManager.IsWirelessReConfig = IsWirelessReConfig;

                if (IsSmartInstallSupported)
                {
                    // Only network connections stop the device switch service, and only when it
                    // was not already running before PrepareToInstall.
                    if (ConnectionSelection.Equals(DeviceConnectionType.LAN) || ConnectionSelection.Equals(DeviceConnectionType.Wireless))
                    {
                        if (m_stopDSServiceForNetwork)
                        {
                            m_serviceManipulator.ModifyStartupMode(deviceSwitchServiceName,ServiceStartMode.Manual);
                            m_serviceManipulator.StopService(deviceSwitchServiceName, 30, 10);
                        }
                    }
                }

                // Null means no network device was given, which leads to the USB port path below.
                m_networkDeviceToInstall = networkPrinter;

                if (m_networkDeviceToInstall.IsNotNull())
                {
                    m_logger.LogInfo("Installing to Network Device: " + networkPrinter.ModelName
                                    + " IPv4Address: " + networkPrinter.IPv4Address
                                    + " HostName: " + networkPrinter.HostName
                                    + " HardwareAddress: " + networkPrinter.HardwareAddress
                                    + " DomainName: " + networkPrinter.DomainName, LogCat.VerboseIPTraffic);
                }

                if (m_manuallySetPrinterPort != null)
                {
                    m_pduManager.PrinterPort = m_manuallySetPrinterPort;
                }

                if (launchOnNewThread)
                {
                    StartThreadWatchDogTimer(StatusEventType.Install, m_installerConfig.InstallationInfo.InstallThreadTimeoutSeconds);
                    // The rest runs in ThreadedInstall, which fires the completion event.
                    m_installThread.Start();
                    returnType = ReturnStatusType.ReturnInProgress;
                }
                else
                {
                    // The exclusive lock is released before network names are re-resolved.
                    m_connectionManager.ReleaseExclusiveLock();

                    //We are going to re-resolve network names if we were given a network device 
                    //from the XML file as part of the install command.
                    if (m_networkDeviceToInstall.IsNotNull())
                    {
                        // Only a Pass here lets the PDU install run. Otherwise the completion
                        // event reports this result.
                        returnType = BuildNetworkPrintPath(m_networkDeviceToInstall);
                        var returnNetworkDevice = m_connectionManager.RetrieveDomainNameFromDiscoveredDevice(m_networkDeviceToInstall);
                        m_networkDeviceToInstall.DomainName = returnNetworkDevice.DomainName ;
                    }

                    if (returnType.Equals(ReturnStatusType.ReturnPass))
                    {
                        // The network port wins when the connection manager has one. Otherwise a
                        // new port carries only the USB port name.
                        var printerPort = new Installer_NetworkPrinterPort();

                        //Set up printerPort...
                        if (m_connectionManager.CurrentNetworkPrinterPort != null)
                        {
                            m_logger.LogInfo("Setting Up CurrentNetworkPrinterPort", LogCat.InstallManager);
                            printerPort = m_connectionManager.CurrentNetworkPrinterPort;
                        }
                        else
                        {
                            m_logger.LogInfo("Setting Up CurrentPrinterUSBPortName", LogCat.InstallManager);
                            printerPort.PortName = m_connectionManager.CurrentPrinterUSBPortName;
                        }
                        m_pduManager.PrinterPort = printerPort;

                        //Finally, Install...
                        returnType = m_pduManager.Install();

                        // Only Pass finishes the install; a Warning from the PDU manager skips
                        // FinishInstall.
                        if (returnType.Equals(ReturnStatusType.ReturnPass))
                        {
                            //ASSERT:  We successfully installed and will be storing Connection information in CIDF.
                            FinishInstall();
                        }
                    }

                    // Fires on every outcome of this path.
                    FireInstallCompleteEvent("Install", new CompletionEventData(StatusEventType.Install, returnType));
                    m_canCancel = true;
                }

                return returnType;
            }
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Finish Installation.  Separated from Install, so pre-install 
        /// can be executed when performing install or as done when the user picks up from Migration.
        /// </summary>
        /// <remarks>
        /// Note, do not use any return information from this call other than exceptions...
        /// this is currently dependent solely on <i>Install() </i> and stand-alone.
        /// </remarks>
        private void FinishInstall()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);

            if (m_isInitialized)
            {
                // Store the selected connection.
                // If we actually used the migrator (hwFirst or Not), store connection and network info, or nulls if connected via USB.
                if (m_connectionManager != null && m_pduManager != null)
                {
                    // Recorded for any connection, with the network device null for USB. From here
                    // on IsReLaunch reads true.
                    m_installData.CreateData(m_connectionManager.CurrentConnection, m_networkDeviceToInstall, m_connectionManager.CurrentPrinterUSBPortName, m_pduManager.PrinterFriendlyName);
                }

                //Stop the service marshaller...we don't need it anymore, and we'll fail to uninstallSome things
                //When we revert to native system...such as the printer driver and print port.
                if (HasConnections == false)
                {
                    m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
                    m_difxServiceClient.ShutDownServiceMarshaller();
                }
                if (m_recoveryShortCutName.IsNotNull())
                {
                    //Shut down the recovery startup item from our install...we're getting ready to revert
                    //to the native operating system.
                    var shortCut = new Shortcut(m_logger);
                    // Shortcuts in the Startup folder run at logon, so the recovery shortcut is
                    // removed once the install has finished.
                    shortCut.DeleteShortcut(Environment.GetFolderPath(Environment.SpecialFolder.Startup), m_recoveryShortCutName, 0);
                }

                if (m_pduManager != null)
                {
                    m_pduManager.FinishInstall();
                }

                if (m_connectionManager != null)
                {
                    // The connection manager is shut down after the PDU manager finishes.
                    m_connectionManager.Shutdown();
                }

                // Get the installer drive type for logging purposes.
                double freeDiskSpaceMB = m_diskSpace.GetFreeSpaceMB(m_installDrive);
                m_logger.LogInfo("Free Disk Space available (MB):  " + freeDiskSpaceMB, LogCat.InstallManager);
                return;
            }
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Install any post install features which are selected.
        /// </summary>
        /// <param name="launchOnNewThread"> Set to true, to run system checks on a new thread. 
        /// Otherwise, the thread launching the system checks will block until complete.</param>
        /// <returns></returns>
        [OperationContract]
        public ReturnStatusType PostInstall(bool launchOnNewThread)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);
            // Cleared before the initialization check. On the threaded path it stays false until
            // the thread finishes.
            m_canCancel = false;
            //ASSERT:  Pdu Manager has done its job to figure out what SOW to install.

            var returnType = ReturnStatusType.ReturnInProgress;
            if (m_isInitialized)
            {
                if (m_connectionManager.IsNotNull())
                {
                    //We negotiate the lock in order to streamline this in ViewPointDriver.
                    m_pduManager.USBPortName = m_connectionManager.CurrentPrinterUSBPortName;
                    m_pduManager.CurrentConnection = m_connectionManager.CurrentConnection;
                }
                if (launchOnNewThread)
                {
                    // No watchdog is armed for post install.
                    m_postInstallThread.Start();
                    returnType = ReturnStatusType.ReturnInProgress;
                }
                else
                {
                    m_pduManager.PostInstallFeaturesSelected = PostInstallFeaturesSelected;
                    returnType = m_pduManager.PostInstall();
                    // The completion event always reports Pass; only the return value carries the
                    // PDU manager's result.
                    FirePostInstallCompleteEvent("PostInstall", new CompletionEventData(StatusEventType.PostInstall, ReturnStatusType.ReturnPass));

                    m_canCancel = true;
                }

                m_logger.LogInfo("Returning: " + returnType, LogCat.InstallManager);
                return returnType;
            }
            m_logger.LogError("InstallManager not initialized in PostInstall().  Call Initialize() before accessing.", LogCat.InstallManager);
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Upon successfully installing, to allow the migration application to complete (i.e. show the user 
        /// that they are finished, purging artifacts of uninstaller).
        /// </summary>
        /// <param name="launchOnNewThread"> Set to true, to run system checks on a new thread. 
        /// Otherwise, the thread launching the system checks will block until complete.</param>
        /// <returns> MigrationCompletionStatus (see Manager Interface for details).</returns>
        [OperationContract]
        public ReturnStatusType Cleanup(bool launchOnNewThread)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);
            m_canCancel = false;
            if (m_isInitialized)
            {
                // The recovery shortcut is removed before the marshaller starts, so it is gone
                // even when cleanup fails.
                var shortCut = new Shortcut(m_logger);
                if (m_recoveryShortCutName.IsNotNull())
                {
                    //Shut down the recovery startup item from our install...we're getting ready to revert
                    //to the native operating system.

                    shortCut.DeleteShortcut(Environment.GetFolderPath(Environment.SpecialFolder.Startup), m_recoveryShortCutName, 0);
                }

                m_cleanupPercentComplete = 0;

                ReturnStatusType returnType;
                m_logger.LogInfo("Starting up Service Marshaller.", LogCat.InstallManager);
                // Cleanup needs the marshaller. If it cannot start, Failure is returned and the
                // completion event still fires.
                if (m_difxServiceClient.StartServiceMarshaller(m_createInstallerEvent.EventName))
                {
                    if (launchOnNewThread)
                    {
                        // Uses the install timeout, not a cleanup-specific one.
                        StartThreadWatchDogTimer(StatusEventType.Cleanup, m_installerConfig.InstallationInfo.InstallThreadTimeoutSeconds);
                        m_cleanupThread.Start();
                        returnType = ReturnStatusType.ReturnInProgress;
                    }
                    else
                    {
                        m_connectionManager.ReleaseExclusiveLock();

                        //Don't bother looking at return status from CPR->Remove USB Endpoints to uninstall
                        //because it succeeds without removing anything if not installed.
                        RemoveAllUSBEndPoints();

                        returnType = m_pduManager.Cleanup();
                        FireCleanupCompleteEvent("Cleanup", new CompletionEventData(StatusEventType.Cleanup, returnType));
                        m_canCancel = true;

                        m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
                        m_difxServiceClient.ShutDownServiceMarshaller();
                    }
                }
                else
                {
                    m_logger.LogError("Could not start serviceMarshaller, returning failure", LogCat.InstallManager);
                    returnType = ReturnStatusType.ReturnFailure;

                    FireCleanupCompleteEvent("Cleanup", new CompletionEventData(StatusEventType.Cleanup, returnType));
                }
                m_logger.LogInfo("Returning: " + returnType, LogCat.InstallManager);

                return returnType;
            }
            m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        [OperationContract]
        public ReturnStatusType UninstallUSBSOWPrintQueue()
        {
            // No initialization check. Status events bracket the two steps, each step's result is
            // only logged, and Pass is always returned.
            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallPrintQueue, string.Empty, ReturnStatusType.ReturnInProgress, false, string.Empty, string.Empty, 1, 30, 100));
            string portName = m_connectionManager.CurrentPrinterUSBPortName;
            ReturnStatusType returnType = m_pduManager.UninstallUSBSOWPrinter(portName);
            m_logger.LogInfo("))) UninstallUSBSOWPrinter: " + returnType, LogCat.InstallManager);

            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallPrintQueue, string.Empty, ReturnStatusType.ReturnInProgress, false, string.Empty, string.Empty, 1, 60, 100));

            returnType = m_connectionManager.RemoveUSBSOWIOStack();
            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallPrintQueue, string.Empty, ReturnStatusType.ReturnInProgress, false, string.Empty, string.Empty, 1, 90, 100));
            m_logger.LogInfo("))) RemoveUSBSOWIOStack: " + returnType, LogCat.InstallManager);

            return ReturnStatusType.ReturnPass;

        }

        [OperationContract]
        public ReturnStatusType UninstallPrintQueues()
        {
            // The PDU result is only logged and Pass is always returned. The last two status
            // events fire back to back.
            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallPrintQueue, string.Empty, ReturnStatusType.ReturnInProgress, false, string.Empty, string.Empty, 1, 30, 100));
            ReturnStatusType returnType = m_pduManager.UninstallPrintQueues();
            m_logger.LogInfo("))) UninstallPrintQueues: " + returnType, LogCat.InstallManager);

            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallPrintQueue, string.Empty, ReturnStatusType.ReturnInProgress, false, string.Empty, string.Empty, 1, 60, 100));

            FireStatusEvent(null, new StatusEventData(StatusEventType.UninstallPrintQueue, string.Empty, ReturnStatusType.ReturnInProgress, false, string.Empty, string.Empty, 1, 90, 100));

            return ReturnStatusType.ReturnPass;

        }

        /// <summary>
        /// Perform a post install uninstall of an install... 
        /// </summary>
        /// <param name="launchOnNewThread"> Set to true, to run system checks on a new thread.  Otherwise, the thread launching the system checks will block until complete.</param>
        /// <returns></returns>
        [OperationContract]
        public ReturnStatusType Uninstall(bool launchOnNewThread)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);
            m_canCancel = false;
            if (m_isInitialized)
            {

                // Reset so the smoothed percentage starts over for this uninstall.
                m_uninstallPercentComplete = 0;

                // Remove the install data.
                m_installData.Delete();

                // The install data is already deleted by now, so IsReLaunch reads false even if
                // the uninstall fails.
                ReturnStatusType returnType;
                if (m_difxServiceClient.StartServiceMarshaller(m_createInstallerEvent.EventName))
                {
                    if (launchOnNewThread)
                    {
                        // Uses the install timeout, not an uninstall-specific one.
                        StartThreadWatchDogTimer(StatusEventType.Uninstall, m_installerConfig.InstallationInfo.InstallThreadTimeoutSeconds);
                        m_uninstallThread.Start();
                        returnType = ReturnStatusType.ReturnInProgress;
                    }
                    else
                    {
                        returnType = m_pduManager.Uninstall();
                        // A connection Failure fails the uninstall, and PDU Pass with connection
                        // Warning gives Warning. Otherwise the PDU result stands. Example: PDU
                        // Warning with connection Pass gives Warning, and PDU Failure with
                        // connection Warning gives Failure.
                        ReturnStatusType cmReturnType = m_connectionManager.Uninstall();

                        //Make some logical decision if we can on different results for both CM and PDU.
                        if (cmReturnType == ReturnStatusType.ReturnFailure)
                        {
                            //ASSERT:  CM bombed...for whatever reason.
                            m_logger.LogWarning("ConnectEngine Uninstall returned Error, setting rst to FinishFailError", LogCat.InstallManager);
                            returnType = ReturnStatusType.ReturnFailure;
                        }
                        else 
                        {
                            if (returnType == ReturnStatusType.ReturnPass && cmReturnType == ReturnStatusType.ReturnWarning)
                            {
                                m_logger.LogWarning("ConnectEngine Uninstall returned Warning, setting rst to FinishFailWarning", LogCat.InstallManager);
                                returnType = ReturnStatusType.ReturnWarning;
                            }
                        }

                        FireUninstallCompleteEvent("Uninstall", new CompletionEventData(StatusEventType.Uninstall, returnType));
                        m_canCancel = true;

                        m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
                        m_difxServiceClient.ShutDownServiceMarshaller();
                    }
                }
                else
                {
                    m_logger.LogError("Could not start serviceMarshaller, returning failure", LogCat.InstallManager);
                    returnType = ReturnStatusType.ReturnFailure;
                    FireUninstallCompleteEvent("Uninstall", new CompletionEventData(StatusEventType.Uninstall, returnType));
                }
                m_logger.LogInfo("Returning: " + returnType, LogCat.InstallManager);

                return returnType;
            }
            m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        #endregion

        #region Other Support Methods

        /// <summary>
        /// Method to remove all USB End Points from the system.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        public ReturnStatusType RemoveAllUSBEndPoints()
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);
            ReturnStatusType returnType = m_connectionManager.RemoveAllUSBEndPoints();
            m_logger.LogInfo("))) Returning: " + returnType, LogCat.InstallManager);
            return returnType;
        }

        /// <summary>
        /// Method to remove all print spooler ports we control when uninstalling
        /// Smart Install devices.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        public ReturnStatusType RemovePrintEndPointsForSmartInstall()
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);
            ReturnStatusType returnType = m_connectionManager.RemovePrintEndPointsForSmartInstall();
            m_logger.LogInfo("))) Returning: " + returnType, LogCat.InstallManager);
            return returnType;
        }
        #endregion

        #region Activation support

        /// <summary>
        /// Request a reboot of the system.
        /// </summary>
        /// <param name="delaySeconds">Time to delay requested reboot in seconds.</param>
        /// <returns>A return status describing issues with this reboot request (success or failed).</returns>
        [OperationContract]
        public ReturnStatusType RebootNow(uint delaySeconds)
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);
            if (m_isInitialized)
            {
                try
                {
                    // Example: delaySeconds 30 gives the arguments "/r /d p:4:2 /t 30".
                    var delay = new StringBuilder("/r /d p:4:2 /t ");
                    delay.Append(delaySeconds.ToString());

                    // Just pass the arguments to shutdown.
                    System.Diagnostics.Process.Start("ShutDown", delay.ToString());

                    return ReturnStatusType.ReturnPass;
                }
                catch (Exception e)
                {
                    m_logger.LogError("Exception Caught: " + e.Message, LogCat.InstallManager);
                    return ReturnStatusType.ReturnFailure;
                }
            }
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Issue a cancel command the ongoing execution on a new thread that must be ceased or 
        /// aborted immediately due to some critical user error.
        /// </summary>
        /// <returns>A return status describing issues with this cancel request (success, failed, or success with warning).</returns>
        [OperationContract]
        public ReturnStatusType Cancel()
        {
            m_logger.LogError("))) Cancel Initiated...", LogCat.InstallManager);
            // Set before the initialization check. The next completion event that runs
            // CheckForCancel reports CommandCancel and clears it.
            m_isCancelInProgress = true;
            var returnType = ReturnStatusType.ReturnPass;
            if (m_isInitialized)
            {
                try
                {
                    // Terminate any running service marshaller objects. (service, driver installs).
                    m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
                    // Runs first, whatever stage is active.
                    m_difxServiceClient.ShutDownServiceMarshaller();
                    m_logger.LogInfo("Done shutting down the service marshaller.", LogCat.InstallManager);

                    // Don't call CancelConnect for IsUninstall or IsReLaunch, or the PnP comminications to the printer 
                    // are disabled until a restart of the system.
                    if (IsUninstall || IsReLaunch)
                    {
                        m_logger.LogInfo("Do not call Connection Manager Cancel in the IsUninstall or IsReConnect case.", LogCat.InstallManager);
                    }
                    else
                    {
                        if (m_connectionManager != null)
                        {
                            // Terminate any connection manager comm attempts.
                            m_logger.LogInfo("Issuing Cancel to Connection Manager.", LogCat.InstallManager);
                            m_connectionManager.Cancel();
                        }
                        m_logger.LogInfo("Done with Connection Manager Cancel.", LogCat.InstallManager);
                    }

                    // Both timers are stopped next, before any thread is aborted, so the watchdog
                    // cannot abort the same stage a second time.
                    m_logger.LogInfo("Starting check for active threads to stop.", LogCat.InstallManager);
                    //Cancel the status event update timer.
                    StopStatusEventUpdateTimer();

                    // Cancel the Thread Watch Dog timer.
                    StopThreadWatchDogTimer();
                    // Terminate any running thread objects.
                    if (m_systemChecksThread.IsAlive)
                    {
                        // Each abort fires a Failure completion, which CheckForCancel turns into
                        // CommandCancel.
                        AbortThread(StatusEventType.SystemChecks);
                    }
                    if (m_prepareToInstallThread.IsAlive)
                    {
                        AbortThread(StatusEventType.PrepareToInstall);
                    }
                    if (m_installThread.IsAlive)
                    {
                        AbortThread(StatusEventType.Install);
                    }
                    if (m_postInstallThread.IsAlive)
                    {
                        AbortThread(StatusEventType.PostInstall);
                    }
                    if (m_cleanupThread.IsAlive)
                    {
                        // Cleanup and uninstall threads are never aborted. Failure is returned
                        // even though stages checked earlier in this list may already have been
                        // aborted.
                        m_logger.LogInfo("Can not Cancel while cleanup thread is active.", LogCat.InstallManager);
                        return ReturnStatusType.ReturnFailure;
                    }
                    if (m_uninstallThread.IsAlive)
                    {
                        m_logger.LogInfo("Can not Cancel while uninstall thread is active.", LogCat.InstallManager);
                        return ReturnStatusType.ReturnFailure;
                    }
                    m_logger.LogInfo("Done checking for active threads.", LogCat.InstallManager);
                }
                catch (ThreadStartException tse)
                {
                    //Its ok, we've made our best attempt to clear resources.
                    m_logger.LogInfo(tse.Message, LogCat.InstallManager);
                }
                m_logger.LogInfo("))) Returning: " + returnType, LogCat.InstallManager);
                return returnType;
            }
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }
        [OperationContract]
        public ReturnStatusType ReLockPort()
        {
            if (m_isInitialized)
            {
                return m_connectionManager.ReLockPort();
            }
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        [OperationContract]
        public ReturnStatusType TurnOnRadio()
        {
            if (m_isInitialized)
            {
                return m_connectionManager.TurnOnRadio();
            }
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Get the list of all access points discovered.
        /// </summary>
        /// <returns>The list of discovered access points.</returns>
        [OperationContract]
        public List<WiFiNetworkArchitecture> GetDiscoveredWifiNetworks()
        {
            m_logger.LogInfo("))) Entry.", LogCat.InstallManager);
            if (m_isInitialized)
            {
                return m_connectionManager.GetDiscoveredWifiNetworks();
            }
            m_logger.LogError("InstallManager not initialized.  Call Initialize() before accessing.", LogCat.InstallManager);
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Gets all network architectures found that match the input string as the ssid.
        /// </summary>
        /// <param name="ssid">The ssid on which to filter</param>
        /// <returns>The list of network architectures that have a matching ssid</returns>
        [OperationContract]
        public List<WiFiNetworkArchitecture> GetWifiNetworksWithSSID(string ssid)
        {
            if (m_isInitialized)
            {
                return m_connectionManager.GetWifiNetworksWithSSID(ssid);
            }
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Method to get the current print device / licensed WLAN adapter network attributes.
        /// </summary>
        /// <returns>Network device filled in with network attributes found on the device.</returns>
        [OperationContract]
        public Installer_NetworkPrinter GetDeviceNetworkAttributes()
        {
            if (m_isInitialized)
            {
                return m_connectionManager.GetDeviceNetworkAttributes();
            }
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Set the Wireless local security credentials to allow the printing device to 
        /// communicate wirelessly with an access point.
        /// </summary>
        /// <param name="accessPointCredentials">Credentials for communicating with the access point.</param>
        /// <returns>ReturnStatusType value for failure, success, or warning.</returns>
        [OperationContract]
        public ReturnStatusType AssociateWithANetwork(WiFiNetworkArchitecture accessPointCredentials)
        {
            if (m_isInitialized)
            {
                return m_connectionManager.AssociateWithANetwork(accessPointCredentials);
            }
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Return the VSA codes currently loaded on the system.
        /// </summary>
        /// <returns>VSA Code and their desctiptions.</returns>
        [OperationContract]
        public List<WirelessVSACode> GetVSACodes()
        {
            if (m_isInitialized)
            {
                return m_connectionManager.GetVSACodes();
            }
            throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
        }

        /// <summary>
        /// Gets the (get/set) current Wi-FI network loaded from the printing device.
        /// </summary>
        public WiFiNetworkArchitecture CurrentWiFiNetwork { get; private set; }

        /// <summary>
        /// Sets the Current WiFi Network information into the Install Manager from the Connection Manager.
        /// </summary>
        [OperationContract]
        public void SetCurrentWiFiNetwork()
        {
            if (!m_isInitialized)
            {
                throw new Exception("InstallManager not initialized.  Call Initialize() before accessing.");
            }
            CurrentWiFiNetwork = m_connectionManager.GetCurrentWiFiNetwork();

        }
        #endregion

        #region Help Support

        /// <summary>
        /// Get the help launch item information by name of the launch item from the config file.
        /// </summary>
        /// <param name="name">Name of the help launch item in the InstallerConfig.</param>
        /// <returns>A help launch item object.</returns>
        [OperationContract]
        public LaunchActionItem GetHelpItem(string name)
        {
            if (m_installerConfig.InstallationInfo.IsNotNull())
            {
                if (m_installerConfig.InstallationInfo.HelpLaunchItems.IsNotNull())
                {
                    if (m_installerConfig.InstallationInfo.HelpLaunchItems.Count > 0)
                    {
                        foreach (var helpLaunchItem in m_installerConfig.InstallationInfo.HelpLaunchItems)
                        {
                            if (string.Compare(name, helpLaunchItem.Name, StringComparison.InvariantCultureIgnoreCase).Equals(0))
                            {
                                return helpLaunchItem;
                            }
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Perform the device switch to get the printer driver and connection to 
        /// the printer easier to use.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        public bool SwitchConnectedSmartInstallDevice()
        {
            // No initialization check. The VID/PID list comes from ProductInfo.Models.
            return m_deviceSwitchMarshaller.SwitchConnectedSmartInstallDevice(GetUniqueVidPids());
        }

        /// <summary>
        /// For installers that are DS only, the episode of activation of the DS service may be
        /// disconneting the printing device (Smart Install) to show the driver is installed. 
        /// When we call back to a cancel we do not want to cloud our alert for not being able 
        /// to connect to the printer with this fact that we are hot swapping... Just mark 
        /// the property, so we do not incorrectly convey the status of affairs...
        /// </summary>
        [OperationContract]
        public void DisconnectSmartInstallDevice()
        {
            // Only clears the cached flag. IsSmartInstallDeviceConnected(false) then returns false
            // until it is called with recheck.
            m_isSmartInstallDeviceConnected = false;
        }
        #endregion

        #region Internal Methods

        #region Eventing

        /// <summary>
        /// Connect to PDU for event driven integration for current OS and supported pdu difference.
        /// </summary>
        private void SubscribeToPDUMgrEvents()
        {
            // The stage threads pair this with UnSubscribeToPDUMgrEvents. An extra subscribe would
            // forward each PDU status event twice.
            m_pduManager.StatusEvent += OnStatusEvent;
        }

        /// <summary>
        /// Disconnect from PDU for event driven integration for current OS and supported pdu difference.
        /// </summary>
        private void UnSubscribeToPDUMgrEvents()
        {
            m_pduManager.StatusEvent -= OnStatusEvent;
        }

        /// <summary>
        /// Connect to connection manager for event driven integration looking for PnP communications to the
        /// selected connection (USB/Network).
        /// </summary>
        private void SubscribeToPnPEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            m_connectionManager.PnPConnectStart += OnPnPConnectStartEvent;
            // The discovery subscription also attaches OnStatusEvent. While both are attached,
            // each connection manager status event is forwarded once per attachment.
            m_connectionManager.StatusEvent += OnStatusEvent;
            m_connectionManager.PnPConnectComplete += OnPnPConnectCompleteEvent;
            m_connectionManager.PnPDisconnect += OnPnPDisconnectEvent;
        }

        /// <summary>
        /// Disconnect from connection manager for event driven integration looking for PnP 
        /// communications to the selected connection (USB/Network).
        /// </summary>
        private void UnSubscribeToPnPEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            m_connectionManager.PnPConnectStart -= OnPnPConnectStartEvent;
            m_connectionManager.StatusEvent -= OnStatusEvent;
            m_connectionManager.PnPConnectComplete -= OnPnPConnectCompleteEvent;
            m_connectionManager.PnPDisconnect -= OnPnPDisconnectEvent;
        }

        /// <summary>
        /// Connect to the Connect Engine for event driven integration looking for network connection 
        /// discovery events (search for a keyword to find all devices with the keyword).
        /// </summary>
        private void SubscribeToNetworkDeviceDiscoveryCompleteEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            m_connectionManager.StatusEvent += OnStatusEvent;
            m_connectionManager.NetworkDeviceDiscoveryComplete += OnNetworkDeviceDiscoveryCompleteEvent;
        }

        /// <summary>
        /// Disconnect from the Connect Engine for event driven integration looking for network connection 
        /// discovery events (search for a keyword to find all devices with the keyword).
        /// </summary>
        private void UnSubscribeToNetworkDeviceDiscoveryCompleteEvents()
        {
            m_logger.LogInfo("Entry.", LogCat.InstallManager);
            m_connectionManager.StatusEvent -= OnStatusEvent;
            m_connectionManager.NetworkDeviceDiscoveryComplete -= OnNetworkDeviceDiscoveryCompleteEvent;
        }

        /// <summary>
        /// Handler for any object that is performing work for us on another object but must notify us
        /// of their progress...i.e. PDU Manager and the Connection Manager.
        /// </summary>
        /// <param name="sender">The object which is notifying us of an event.</param>
        /// <param name="eArgs">The event data passed to us for publishing as our own event.</param>
        /// <remarks>This will take care of all status events published by other objects.</remarks>
        private void OnStatusEvent(object sender, EventArgs eArgs)
        {
            //GET THE DATA INTO ITS PROPER FORM...WE KEEP GETTING EVENTS WITH NO DATA...
            //This sucks, it should be more straight foward...
            var statusEventData = (StatusEventData)eArgs;

            //JUST PASS ON THE EVENT AS OUR OWN.
            FireStatusEvent(sender.ToString(), statusEventData);
        }

        /// <summary>
        /// Handler for the ConnectionManagers LaunchStarted event... the one that detects USB connections
        /// going away...PnP communication becomming possible.
        /// </summary>
        /// <param name="sender">The object which is notifying us of an event.</param>
        /// <param name="eArgs">The event data passed to us for publishing as our own event.</param>
        /// <remarks>This will take care of all PnP device connect events published by the connection manager.
        /// </remarks>
        private void OnPnPConnectStartEvent(object sender, EventArgs eArgs)
        {
            //GET THE DATA INTO ITS PROPER FORM...WE KEEP GETTING EVENTS WITH NO DATA...
            //This sucks, it should be more straight foward...
            var completionEventData = (CompletionEventData)eArgs;
            //JUST PASS ON THE EVENT AS OUR OWN.
            FirePnPConnectStartEvent(sender.ToString(), completionEventData);
        }

        /// <summary>
        /// Handler for connection manager, which has obtained communication with a device that we've 
        /// trusted for our install.
        /// </summary>
        /// <param name="sender">The object which is notifying us of an event.</param>
        /// <param name="eArgs">The event data passed to us for publishing as our own event.</param>
        /// <remarks>This will take care of all PnP device connect events published by the connection manager.
        /// </remarks>
        private void OnPnPConnectCompleteEvent(object sender, EventArgs eArgs)
        {
            m_installData.Store("USBprintDriverModelName","USBprintPortName","USBprinterFriendlyName");

            //GET THE DATA INTO ITS PROPER FORM...WE KEEP GETTING EVENTS WITH NO DATA...
            //This sucks, it should be more straight foward...
            var completionEventData = (CompletionEventData)eArgs;

            //JUST PASS ON THE EVENT AS OUR OWN.
            FirePnPConnectCompleteEvent(sender.ToString(), completionEventData);
        }

        /// <summary>
        /// Handler for connection manager, which has obtained communication with a device that we've 
        /// trusted for our install.
        /// </summary>
        /// <param name="sender">The object which is notifying us of an event.</param>
        /// <param name="eArgs">The event data passed to us for publishing as our own event.</param>
        /// <remarks>This will take care of all PnP device disconnect events published by the connection manager.
        /// </remarks>
        private void OnPnPDisconnectEvent(object sender, EventArgs eArgs)
        {
            //GET THE DATA INTO ITS PROPER FORM...WE KEEP GETTING EVENTS WITH NO DATA...
            //This sucks, it should be more straight foward...
            var completionEventData = (CompletionEventData)eArgs;
            //JUST PASS ON THE EVENT AS OUR OWN.
            FirePnPDisconnectEvent(sender.ToString(), completionEventData);
        }

        /// <summary>
        /// Handler for connection manager device discovery events.
        /// </summary>
        /// <param name="sender">The object which is notifying us of an event.</param>
        /// <param name="eArgs">The event data passed to us for publishing as our own event.</param>
        /// <remarks>This will take care of all device discovery events published by the connetion manager.
        /// </remarks>
        private void OnNetworkDeviceDiscoveryCompleteEvent(object sender, EventArgs eArgs)
        {
            //GET THE DATA INTO ITS PROPER FORM...WE KEEP GETTING EVENTS WITH NO DATA...
            //This sucks, it should be more straight foward...
            var completionEventData = (CompletionEventData)eArgs;
            //JUST PASS ON THE EVENT AS OUR OWN.
            FireNetworkDeviceDiscoveryCompleteEvent(sender.ToString(), completionEventData);
            // Detached after the first completion, which makes the discovery subscription
            // one-shot.
            UnSubscribeToNetworkDeviceDiscoveryCompleteEvents();
        }

        #endregion

        #region Event firing

        /// <summary>
        /// Method to fire events which emanate from this object. 
        /// </summary>
        /// <param name="sender">The originator of the event.</param>
        /// <param name="statusData">Status event data to pass along to the event subscribers.</param>
        private void FireStatusEvent(string sender, StatusEventData statusData)
        {
            // Dropped silently when nobody subscribes or the data is null. The sender string is
            // only logged, and subscribers receive a null sender. Raised on whatever thread calls
            // this, such as stage threads, timer callbacks or the service call thread.
            if (StatusEvent != null)
            {
                //ASSERT:  not null
                if (statusData != null)
                {
                    //ASSERT:  StatusEvent has subscribers.
                    //ASSERT:  statusData != null
                    m_logger.LogInfo("Firing Status event.  Sender = " + sender
                                        + ", Text = " + statusData.Text
                                        + ", Status = " + statusData.CurrentStatus, LogCat.InstallManager);

                    StatusEvent(null, statusData);
                }
            }
        }

        /// <summary>
        /// Method to fire the SystemChecksComplete event.
        /// </summary>
        /// <param name="sender">The originator of the event.</param>
        /// <param name="completionData">The completion event data which informs the subscribers of our event
        /// for specifics on the completion of the system checks function call.</param>
        private void FireSystemChecksCompleteEvent(object sender, CompletionEventData completionData)
        {
            // Set before the subscriber check, so the flag turns true even when nobody listens.
            m_isSystemChecksComplete = true;
            // CheckForCancel runs only when someone subscribes. With no subscriber, a pending
            // cancel carries over to the next completion.
            if (SystemChecksComplete != null)
            {
                //ASSERT:  SystemChecksComplete has subscribers.
                //ASSERT:  statusData != null
                if (completionData != null)
                {
                    //ASSERT:  We've got status data
                    // Check for Cancelling the install.
                    completionData.Status = CheckForCancel(completionData);

                    m_logger.LogInfo("))) Firing System Checks Complete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    SystemChecksComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to SystemsChecksComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
        }

        private void FirePrepareToInstallCompleteEvent(object sender, CompletionEventData completionData)
        {
            m_isPrepareToInstallComplete = true;
            // Forced to 100 whatever the result.
            m_prepareToInstallPercentComplete = 100;
            if (PrepareToInstallComplete != null)
            {
                //ASSERT:  PrepareToInstallComplete has subscribers.
                //ASSERT:  statusData != null
                if (completionData != null)
                {
                    //ASSERT:  We've got status data
                    // Check for Cancelling the install.
                    completionData.Status = CheckForCancel(completionData);

                    m_logger.LogInfo("))) Firing Prepare To Install Complete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    PrepareToInstallComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to PrepareToInstallComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
            m_logger.LogInfo("Done.", LogCat.InstallManager);
        }

        private void FirePnPConnectStartEvent(string sender, CompletionEventData completionData)
        {
            // Start events do not pass through CheckForCancel, so they never report CommandCancel.
            m_isPnPStarted = true;
            if (PnPConnectStart != null)
            {
                //ASSERT:  PnPConnectStart has subscribers.
                //ASSERT:  statusData != null
                if (completionData != null)
                {
                    //ASSERT:  We've got status data
                    m_logger.LogInfo("))) Firing PnPConnectStart event.  Status = " + completionData.Status, LogCat.InstallManager);
                    PnPConnectStart(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to PnPConnectComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
        }

        private void FirePnPConnectCompleteEvent(string sender, CompletionEventData completionData)
        {
            m_isPnPComplete = true;
            // Forced to 100 on completion.
            m_pnpPercentComplete = 100;
            if (PnPConnectComplete != null)
            {
                //ASSERT:  PnPConnectComplete has subscribers.
                //ASSERT:  statusData != null
                if (completionData != null)
                {
                    //ASSERT:  We've got status data
                    // Check for Cancelling the install.
                    completionData.Status = CheckForCancel(completionData);
                    m_logger.LogInfo("))) Firing PnPConnectComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    PnPConnectComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to PnPConnectComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
        }

        private void FirePnPDisconnectEvent(string sender, CompletionEventData completionData)
        {
            m_isPnPStarted = true;
            if (PnPDisconnect != null)
            {
                //ASSERT:  PnPDisconnect has subscribers.
                //ASSERT:  statusData != null
                if (completionData != null)
                {
                    //ASSERT:  We've got status data
                    // Check for Cancelling the install.
                    completionData.Status = CheckForCancel(completionData);

                    m_logger.LogInfo("))) Firing PnPDisconnect event.  Status = " + completionData.Status, LogCat.InstallManager);
                    PnPDisconnect(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to PnPDisconnect event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
        }

        private void FireNetworkDeviceDiscoveryCompleteEvent(string sender, CompletionEventData completionData)
        {
            // Sets no completion flag, unlike the other completion events.
            if (NetworkDeviceDiscoveryComplete != null)
            {
                //ASSERT:  NetworkDeviceDiscoveryComplete has subscribers.
                //ASSERT:  statusData != null
                if (completionData != null)
                {
                    //ASSERT:  We've got status data
                    // Check for Cancelling the install.
                    completionData.Status = CheckForCancel(completionData);

                    m_logger.LogInfo("))) Firing Network Discovery Complete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    NetworkDeviceDiscoveryComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to NetworkDiscoveryComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
        }

        private void FireInstallCompleteEvent(object sender, CompletionEventData completionData)
        {
            m_isInstallComplete = true;
            m_installPercentComplete = 100;
            if (InstallComplete != null)
            {
                //ASSERT:  InstallComplete has subscribers.
                //ASSERT:  statusData != null
                if (completionData != null)
                {
                    //ASSERT:  We've got status data
                    // Check for Cancelling the install.
                    completionData.Status = CheckForCancel(completionData);

                    m_logger.LogInfo("))) Firing Install Complete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    InstallComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to InstallComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
        }

        private void FirePostInstallCompleteEvent(object sender, CompletionEventData completionData)
        {
            m_isPostInstallComplete = true;
            if (PostInstallComplete != null)
            {
                //ASSERT:  PostInstallComplete has subscribers.
                //ASSERT:  statusData != null
                if (completionData != null)
                {
                    //ASSERT:  We've got status data
                    // Check for Cancelling the install.
                    completionData.Status = CheckForCancel(completionData);

                    m_logger.LogInfo("))) Firing Post Install Complete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    PostInstallComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to PostInstallComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
        }

        private void FireCleanupCompleteEvent(object sender, CompletionEventData completionData)
        {
            // Cleanup and uninstall completions skip CheckForCancel. They never report
            // CommandCancel and leave a pending cancel for a later event.
            m_isCleanupComplete = true;
            if (CleanupComplete != null)
            {
                //ASSERT:  CleanupComplete has subscribers.
                //ASSERT:  statusData != null
                if (completionData != null)
                {
                    m_logger.LogInfo("))) Firing Cleanup Complete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    CleanupComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to CleanupComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
            m_logger.LogInfo("))) Done.", LogCat.InstallManager);
        }

        private void FireUninstallCompleteEvent(object sender, CompletionEventData completionData)
        {
            m_isUninstallComplete = true;
            // Forced to 100 whatever the result.
            m_uninstallPercentComplete = 100;
            if (UninstallComplete != null)
            {
                //ASSERT:  UninstallComplete has subscribers.
                //ASSERT:  statusData != null
                if (completionData != null)
                {
                    m_logger.LogInfo("))) Firing Uninstall Complete event.  Status = " + completionData.Status, LogCat.InstallManager);
                    UninstallComplete(sender, completionData);
                }
            }
            else
            {
                m_logger.LogInfo("Nobody's subscribed to UninstallComplete event.  Status = " + completionData.Status, LogCat.InstallManager);
            }
            m_logger.LogInfo("Done.", LogCat.InstallManager);
        }

        #endregion

        /// <summary>
        /// Evaluate for the cancel event, and update the return type's return status as appropriate.
        /// </summary>
        /// <param name="completionData"> Object containing the information that a finishing method has completed.</param>
        /// <returns>CommandCancel if a cancel is in progress -or- the return type being evaluated in the completionData object.</returns>
        private ReturnStatusType CheckForCancel(CompletionEventData completionData)
        {
            // One-shot: the first completion checked after Cancel reports CommandCancel and clears
            // the flag, and later ones keep their own status.
            var returnType = completionData.Status;

            if (m_isCancelInProgress)
            {
                m_logger.LogInfo("Cancel has been called.  Setting completion event status to Canceled.", LogCat.InstallManager);
                returnType = ReturnStatusType.CommandCancel;
                m_isCancelInProgress = false;
            }
            return returnType;
        }

        /// <summary>
        /// Determine if we can support either USB+NW or USB Only, or NW Only.
        /// </summary>
        private void DetermineConnectionConfiguration()
        {
            // Each ConnectionsSupported read asks the connection manager again and throws until
            // m_isInitialized is true, so this must run after that flag is set. Example: [USB,
            // LAN] gives HasConnections true and HasOnlyUSBConnection false, while [USB] makes
            // both true. Neither flag is reset to false here.
            if (ConnectionsSupported != null)
            {
                if (ConnectionsSupported.Count > 0)
                {
                    m_logger.LogInfo("Connection list contains at least one connection.  HasConnections = true.", LogCat.Instdrvr);
                    HasConnections = true;
                    if (ConnectionsSupported.Count.Equals(1))
                    {
                        //ASSERT:  Only one entry in Connections...see if it is Network or USB.
                        m_logger.LogInfo("Connection list contains exactly one connection.", LogCat.Instdrvr);
                        if (ConnectionsSupported[0].Equals(DeviceConnectionType.USB))
                        {
                            //ASSERT:  Its USB only.
                            m_logger.LogInfo("Connection list contains only a USB connection.  HasOnlyUSBConnection = true.", LogCat.Instdrvr);
                            HasOnlyUSBConnection = true;
                        }
                    }
                }
                else
                {
                    m_logger.LogInfo("Connection list is empty.", LogCat.Instdrvr);
                }
            }
            else
            {
                m_logger.LogInfo("Connection list is null.", LogCat.Instdrvr);
            }
        }

        /// <summary>
        /// Set the disk information at startup...we always need to know our drive size information for
        /// our logfile when things are not installed...we need them before we install anything.
        /// </summary>
        private void SetFreeSpaceReference()
        {
            string programFiles = Environment.GetEnvironmentVariable("ProgramFiles");
            if (programFiles != null)
            {
                // Keeps the text up to and including the first colon, so "C:\Program Files" gives
                // "C:". Without a colon IndexOf returns -1 and the result is empty. When the
                // variable is unset, m_installDrive stays null.
                m_installDrive = programFiles.Substring(0, programFiles.IndexOf(@":") + 1);
                m_logger.LogInfo("Using drive " + m_installDrive + " for disk calculations.", LogCat.InstallManager);
                m_diskSpace.SetFreeSpaceReference(m_installDrive);
            }
        }

        private void SetNetworkModelFilter()
        {
            // Model names are joined with "|" in config order, duplicates kept. No models gives an
            // empty filter. Example: "A" and "B" give "A|B".
            var filterBuilder = new StringBuilder();

            foreach (var model in m_installerConfig.ProductInfo.Models)
            {
                if (filterBuilder.Length == 0)
                {
                    filterBuilder.Append(model.DeviceModelName);
                }
                else
                {
                    filterBuilder.Append("|" + model.DeviceModelName);
                }
            }
            m_networkModelFilter = filterBuilder.ToString();
        }

        private string GetUniqueVidPids()
        {
            var vidPidListBuilder = new StringBuilder();
            // Duplicates are removed by a case-sensitive match, keeping first-seen order. Example:
            // "X", "Y", "X" give "X|Y".
            var vidPidList = new List<string>();

            foreach (var model in m_installerConfig.ProductInfo.Models)
            {
                var vidPid = model.UsbID;

                if (!vidPidList.Contains(vidPid))
                {
                    vidPidList.Add(vidPid);
                }
            }

            foreach (var vidPid in vidPidList)
            {
                if (vidPidListBuilder.Length == 0)
                {
                    vidPidListBuilder.Append(vidPid);
                }
                else
                {
                    vidPidListBuilder.Append("|" + vidPid);
                }
            }
            return vidPidListBuilder.ToString();
        }

        #region Thread Support

        /// <summary>
        /// Setup all the required objects for cancellation of long running functions that 
        /// can take too long to complete with no visible evidence.
        /// </summary>
        /// <param name="defaultThreadTimeoutSeconds">Time to run each of the six threads before the watchdog signals abort.</param>
        private void InitializeThreadObjects(int defaultThreadTimeoutSeconds)
        {
            //Set the timeout field for all threads.
            if (defaultThreadTimeoutSeconds > 0)
            {
                m_defaultThreadTimeoutSeconds = defaultThreadTimeoutSeconds;
            }
            else
            {
                //ASSERT: Either from setup, or the installer config had a 'bad' value...assign a default...(20 minutes)
                m_defaultThreadTimeoutSeconds = 1200;
            }

            // Create the thread objects.
            m_systemChecksThread = new Thread(ThreadedRunSystemChecks);
            // Named so each stage can be told apart in the debugger and in thread state messages.
            m_systemChecksThread.Name = "ThreadedRunSystemChecks";
            m_prepareToInstallThread = new Thread(ThreadedPrepareToInstall);
            m_prepareToInstallThread.Name = "ThreadedPrepareToInstall";
            m_installThread = new Thread(ThreadedInstall);
            m_installThread.Name = "ThreadedInstall";
            m_postInstallThread = new Thread(ThreadedPostInstall);
            m_postInstallThread.Name = "ThreadedPostInstall";
            m_cleanupThread = new Thread(ThreadedCleanup);
            m_cleanupThread.Name = "ThreadedCleanup";
            m_uninstallThread = new Thread(ThreadedUninstall);
            m_uninstallThread.Name = "ThreadedUninstall";
        }

        /// <summary>
        /// Start the watchdog timer used with threaded methods to avoid "forever" functional stalls...
        /// Note, when debugging and breakpoints are used, the time is only running when on the thread...so single step through...
        /// </summary>
        /// <param name="threadType">Thread that is being initiated.  Use the StatusEventType class to describe.</param>
        /// <param name="timeoutSeconds">Time to watch the thread instance.</param>
        private void StartThreadWatchDogTimer(StatusEventType threadType, int timeoutSeconds)
        {
            m_logger.LogInfo("Thread watch dog timer started for: " + threadType, LogCat.InstallManager);

            //Set the timer based on the time to run before being forced to abort.
            int milliTimeout;
            if (timeoutSeconds > 0)
            {
                m_logger.LogInfo("Watch dog timeout set for " + timeoutSeconds + " seconds.", LogCat.InstallManager);
                // Example: 600 s gives 600,000 ms. This is int arithmetic, so timeoutSeconds must
                // stay below 2,147,484 for the product to fit.
                milliTimeout = (timeoutSeconds) * 1000;
            }
            else
            {
                milliTimeout = (m_defaultThreadTimeoutSeconds) * 1000;
            }
            //Set the thread type that we are going to abort for identification by the timer.
            m_threadType = threadType;
            // m_threadType is set before the timer exists, so the callback reads the right stage.
            // With an Infinite period the callback fires only once, after milliTimeout.
            m_threadWatchDogTimer = new Timer(ThreadTimeoutAbortThread, null, milliTimeout, Timeout.Infinite);

            m_logger.LogInfo("Watch dog time out set for " + milliTimeout + " milliseconds.", LogCat.InstallManager);
        }

        /// <summary>
        /// Stop the watchdog timer used with threaded sections.
        /// </summary>
        private void StopThreadWatchDogTimer()
        {
            if (m_threadWatchDogTimer.IsNotNull())
            {
                m_logger.LogInfo("Thread watch dog timer stopped for " + m_threadType, LogCat.InstallManager);
                m_threadWatchDogTimer.Dispose();
            }
        }

        /// <summary>
        /// Called on thread "time-out" (or on our controlled interval thereafter).
        /// </summary>
        /// <param name="data">Not used in this context, nulls supplied instead.</param>
        private void ThreadTimeoutAbortThread(object data)
        {
            // Runs on a thread-pool thread. The user error is set before the abort, so it is in
            // place when the Failure completion reaches subscribers.
            m_logger.LogError("Thread time-out:  " + m_threadType, LogCat.InstallManager);
            // Set a user error to tell them to restart the system.
            m_userErrors.SetError(UserError.ThreadTimeout, "strRebootAndRestart");

            AbortThread(m_threadType);
        }

        /// <summary>
        /// In the event the Cancel button is clicked, follow suit...with our dedicated thread aborting method.
        /// </summary>
        /// <param name="threadType"> The thread that need to be aborted.</param>
        private void AbortThread(StatusEventType threadType)
        {
            m_logger.LogWarning("Issuing Abort command to thread: " + threadType, LogCat.InstallManager);

            // Each case aborts the stage thread and then fires that stage's Failure completion on
            // the calling thread, not on the aborted one. Stage types without a case are ignored.
            switch (threadType)
            {
                case StatusEventType.SystemChecks :
                    m_systemChecksThread.Abort();
                    FireSystemChecksCompleteEvent("SystemCheck", new CompletionEventData(StatusEventType.SystemChecks, ReturnStatusType.ReturnFailure));
                    break;
                case StatusEventType.PrepareToInstall :
                    m_prepareToInstallThread.Abort();
                    FirePrepareToInstallCompleteEvent("PrepareToInstall", new CompletionEventData(StatusEventType.PrepareToInstall, ReturnStatusType.ReturnFailure));
                    break;
                case StatusEventType.Install :
                    m_installThread.Abort();
                    FireInstallCompleteEvent("Install", new CompletionEventData(StatusEventType.Install, ReturnStatusType.ReturnFailure));
                    break;
                case StatusEventType.PostInstall :
                    m_postInstallThread.Abort();
                    FirePostInstallCompleteEvent("PostInstall", new CompletionEventData(StatusEventType.PostInstall, ReturnStatusType.ReturnFailure));
                    break;
                case StatusEventType.Cleanup :
                    m_cleanupThread.Abort();
                    FireCleanupCompleteEvent("Cleanup", new CompletionEventData(StatusEventType.Cleanup, ReturnStatusType.ReturnFailure));
                    break;
                case StatusEventType.Uninstall :
                    m_uninstallThread.Abort();
                    FireUninstallCompleteEvent("Uninstall", new CompletionEventData(StatusEventType.Uninstall, ReturnStatusType.ReturnFailure));
                    break;
            }
            m_logger.LogInfo("Finished issuing Abort command to thread.  Thread State Exception messages may be logged...", LogCat.InstallManager);
        }

        /// <summary>
        /// Start the status event update timer (which as part of the design fires status events at a measured interval).
        /// Note, when debugging and breakpoints are used, the time is only running when on the thread...so single step through...
        /// </summary>
        private void StartStatusEventUpdateTimer()
        {
            m_logger.LogInfo("Status Event Update Timer started for: " + m_threadType, LogCat.InstallManager);

            //The interval is 1% of the thread timeout plus 3 seconds, so the GUI gets
            //regular status updates before the timer runs out.
            int milliInterval = (((m_defaultThreadTimeoutSeconds * 1000) / 100) + 3000);
            // Example with the 1200 s default: 1,200,000 / 100 + 3,000 = 15,000 ms per tick, and
            // the first tick comes after 1,500 ms. At one point per tick, climbing from 1 to 99
            // takes 98 ticks, about 24.5 minutes. The interval always uses the default timeout,
            // not the per-stage one.
            int milliInitialTime = (milliInterval / 10); // initial status after 10% of the interval has past.
            m_statusUpdateTimer = new Timer(OnStatusUpdateTick, null, milliInitialTime, (milliInterval));

            // Integer division: 15,000 ms logs as 15 seconds, and 9,500 ms would log as 9.
            int returnSeconds = milliInterval / 1000;

            m_logger.LogInfo("Status Event Timer update time set for " + returnSeconds + " seconds.", LogCat.InstallManager);
        }

        /// <summary>
        /// Stop the status event update timer.
        /// </summary>
        private void StopStatusEventUpdateTimer()
        {
            if (m_statusUpdateTimer.IsNotNull())
            {
                m_statusUpdateTimer.Dispose();
                m_logger.LogInfo("Status Event Timer has been disposed. ", LogCat.InstallManager);
            }
        }

        /// <summary>
        /// Tick tock goes the timer, on our special update interval...
        /// </summary>
        /// <param name="data">state parameter we don't need to implement.</param>
        private void OnStatusUpdateTick(object data)
        {
            // update any thread that is working without updating status events.
            if (m_prepareToInstallThread.IsNotNull())
            {
                // Ticks run on thread-pool threads. Each live stage gains one point per tick up to
                // 99, and the completion event supplies 100.
                if (m_prepareToInstallThread.IsAlive)
                {
                    if (m_prepareToInstallPercentComplete < m_maximumPercentCompleteDisplayed)
                    {
                        m_prepareToInstallPercentComplete++;
                    }
                }
            }

            if (m_installThread.IsNotNull())
            {
                if (m_installThread.IsAlive)
                {
                    if (m_installPercentComplete < m_maximumPercentCompleteDisplayed)
                    {
                        m_installPercentComplete++;
                    }
                }
            }

            if (m_uninstallThread.IsNotNull())
            {
                if (m_uninstallThread.IsAlive)
                {
                    if (m_uninstallPercentComplete < m_maximumPercentCompleteDisplayed)
                    {
                        m_uninstallPercentComplete++;
                    }
                }
            }
           
            // Fires on every tick, even when no stage thread is alive, using the last stage type
            // started.
            FireStatusEvent(m_threadType.ToString(), new StatusEventData(m_threadType, string.Empty, ReturnStatusType.ReturnInProgress, false, string.Empty, string.Empty, 0, 0, 0));
        }

        /// <summary>
        /// System Checks have been requested to complete on a new thread...to allow the GUI to update during the process.
        /// </summary>
        private void ThreadedRunSystemChecks()
        {
            m_logger.LogInfo("Running ThreadedRunSystemChecks() on new thread.", LogCat.InstallManager);

            var returnType = ReturnStatusType.ReturnPass;
            try
            {
                // move the bar a bit to indicate that we are on the thread.
                m_systemChecksPercentComplete = 25;

                var statusEventData = new StatusEventData(StatusEventType.SystemChecks, string.Empty, ReturnStatusType.ReturnPass, false, string.Empty, string.Empty, 0, 0, 0);
                FireStatusEvent("SystemChecks", statusEventData);

                if (PopulateSystemChecks())
                {
                    // Move the bar a bit more
                    m_systemChecksPercentComplete = 50;
                    FireStatusEvent("SystemChecks", statusEventData);
                    returnType = EvaluateSystemChecks();
                }
            }
            catch (Exception e)
            {
                m_logger.LogError("Exception Caught: " + e.Message, LogCat.InstallManager);
                //Throw it to generate the abort thread and status...
                throw;
            }

            // Forced to 100 here because this completion event does not set it.
            m_systemChecksPercentComplete = 100;
            FireSystemChecksCompleteEvent("SystemCheck", new CompletionEventData(StatusEventType.SystemChecks, returnType));

            // Cancel the watchdog timer to stop this thread watchdog process from timing out.
            StopThreadWatchDogTimer();
            m_canCancel = true;
            m_logger.LogInfo("ThreadedRunSystemChecks() thread is complete.", LogCat.InstallManager);
        }

        /// <summary>
        /// Prepare To Install has been requested to complete on a new thread...to allow the GUI to update during the process.
        /// </summary>
        private void ThreadedPrepareToInstall()
        {
            m_logger.LogInfo("Running PrepareToInstall() on new thread.", LogCat.InstallManager);

            // Forwards PDU status events while the stage runs. The normal path detaches them
            // before the completion event fires.
            SubscribeToPDUMgrEvents();

            ReturnStatusType returnType;
            try
            {

                // Started inside the try so the catch can stop it along with the watchdog.
                StartStatusEventUpdateTimer();

                if (IsSmartInstallSupported)
                {
                    m_stopDSServiceForNetwork = !m_serviceManipulator.CheckForRunningService(deviceSwitchServiceName);
                }

                returnType = m_pduManager.PrepareToInstall();

                // Now that we are done, set the DS Service startup mode so we can drop the printer when the installer needs to
                if (IsSmartInstallSupported)
                {
                    m_serviceManipulator.MakeServiceAutomaticAndStarted(deviceSwitchServiceName);
                }

                StopStatusEventUpdateTimer();
            }
            catch (Exception e)
            {
                m_logger.LogError("Exception Caught: " + e.Message, LogCat.InstallManager);
                StopStatusEventUpdateTimer();
                StopThreadWatchDogTimer();
                //Throw it to generate the abort thread and status...
                throw;
            }

            UnSubscribeToPDUMgrEvents();
            FirePrepareToInstallCompleteEvent("PrepareToInstall", new CompletionEventData(StatusEventType.PrepareToInstall, returnType));

            StopThreadWatchDogTimer();
            m_canCancel = true;

            m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
            m_difxServiceClient.ShutDownServiceMarshaller();
            m_logger.LogInfo("PrepareToInstall() thread is complete.", LogCat.InstallManager);
        }

        /// <summary>
        /// Install has been requested to complete on a new thread...to allow the GUI to update during the process.
        /// </summary>
        private void ThreadedInstall()
        {
            m_logger.LogInfo("Running Install() on new thread.", LogCat.InstallManager);

            SubscribeToPDUMgrEvents();
            var returnType = ReturnStatusType.ReturnPass;
            try
            {
                //Release the exclusive lock in case we didn't go straight from preparetoinstall...we need it after
                //we are back in native windows...for pnp and network reasons...
                m_connectionManager.ReleaseExclusiveLock();

                StartStatusEventUpdateTimer();

                //We are going to re-resolve network names 
                //if we were given a network device from the XML file as part of the install command.
                if (m_networkDeviceToInstall.IsNotNull())
                {
                    var statusEventData = new StatusEventData(StatusEventType.Install, string.Empty, ReturnStatusType.ReturnInProgress, false, string.Empty, string.Empty, 0, 0, 0);

                    // Steps the bar to 1, 2 and 3 around the three network steps, so the UI sees
                    // movement before the PDU install.
                    m_installPercentComplete = 1;
                    FireStatusEvent("Install", statusEventData);

                    returnType = BuildNetworkPrintPath(m_networkDeviceToInstall);

                    m_installPercentComplete = m_installPercentComplete + 1;
                    FireStatusEvent("Install", statusEventData);

                    var returnNetworkDevice = m_connectionManager.RetrieveDomainNameFromDiscoveredDevice(m_networkDeviceToInstall);
                    m_networkDeviceToInstall.DomainName = returnNetworkDevice.DomainName;

                    m_installPercentComplete = m_installPercentComplete + 1;
                    FireStatusEvent("Install", statusEventData);
                }

                if (returnType.Equals(ReturnStatusType.ReturnPass))
                {
                    var printerPort = new Installer_NetworkPrinterPort();

                    //Set up printerPort...
                    if (m_connectionManager.CurrentNetworkPrinterPort != null)
                    {
                        m_logger.LogInfo("Setting Up CurrentNetworkPrinterPort", LogCat.InstallManager);
                        printerPort = m_connectionManager.CurrentNetworkPrinterPort;
                    }
                    else
                    {
                        m_logger.LogInfo("Setting Up CurrentPrinterUSBPortName", LogCat.InstallManager);
                        printerPort.PortName = m_connectionManager.CurrentPrinterUSBPortName;
                    }
                    m_pduManager.PrinterPort = printerPort;

                    //Finally, Install...
                    returnType = m_pduManager.Install();

                    // move bar to 98 
                    var statusEventData = new StatusEventData(StatusEventType.Install, string.Empty, ReturnStatusType.ReturnInProgress, false, string.Empty, string.Empty, 0, 0, 0);
                    // Set to 98 whatever PDU Install returned. 99 follows only on Pass.
                    m_installPercentComplete = 98;
                    FireStatusEvent("Install", statusEventData);

                    if (returnType.Equals(ReturnStatusType.ReturnPass))
                    {
                        // move bar to 99.
                        m_installPercentComplete = m_maximumPercentCompleteDisplayed;
                        FireStatusEvent("Install", statusEventData);
                        
                        // FinishInstall runs on this thread before the completion event fires.
                        FinishInstall();
                    }
                }

                StopStatusEventUpdateTimer();
            }
            catch (Exception e)
            {
                m_logger.LogError("Exception Caught: " + e.Message, LogCat.InstallManager);
                StopStatusEventUpdateTimer();
                StopThreadWatchDogTimer();
                //Throw it to generate the abort thread and status...
                throw;
            }

            UnSubscribeToPDUMgrEvents();
            FireInstallCompleteEvent("Install", new CompletionEventData(StatusEventType.Install, returnType));

            StopThreadWatchDogTimer();
            m_canCancel = true;
            m_logger.LogInfo("Install() thread is complete.", LogCat.InstallManager);
        }

        /// <summary>
        /// Post install has been requested to complete on a new thread...to allow the GUI to update during the process.
        /// </summary>
        private void ThreadedPostInstall()
        {
            m_logger.LogInfo("Running PostInstall() on new thread.", LogCat.InstallManager);

            SubscribeToPDUMgrEvents();

            // Exceptions are logged and swallowed, so the completion event always fires with Pass.
            // No watchdog is armed for this stage.
            try
            {
                m_pduManager.PostInstallFeaturesSelected = PostInstallFeaturesSelected;
                m_pduManager.PostInstall();
            }
            catch (Exception ex)
            {
                m_logger.LogError("Exception caught in ThreadedPostInstall()", LogCat.InstallManager);
                m_logger.LogError(ex, LogCat.InstallManager);
            }
           

            UnSubscribeToPDUMgrEvents();
            FirePostInstallCompleteEvent("PostInstall", new CompletionEventData(StatusEventType.PostInstall, ReturnStatusType.ReturnPass));

            m_canCancel = true;
            m_logger.LogInfo("PostInstall() thread is complete.", LogCat.InstallManager);
        }

        /// <summary>
        /// Cleanup has been requested to complete on a new thread...to allow the GUI to update during the process.
        /// </summary>
        private void ThreadedCleanup()
        {
            m_logger.LogInfo("Running Cleanup() on new thread.", LogCat.InstallManager);

            SubscribeToPDUMgrEvents();
            var returnType = ReturnStatusType.ReturnPass;
            try
            {
                // Released before the USB endpoints are removed, as in the synchronous Cleanup.
                m_connectionManager.ReleaseExclusiveLock();

                //Don't bother looking at return status from CPR->Remove USB Endpoints to uninstall
                //because it succeeds without removing anything if not installed.
                RemoveAllUSBEndPoints();

                m_logger.LogInfo("Calling PDU Manager Cleanup()...", LogCat.InstallManager);
                returnType = m_pduManager.Cleanup();
            }
            catch (Exception e)
            {
                m_logger.LogError("Exception Caught: " + e.Message, LogCat.InstallManager);
                throw;
            }

            UnSubscribeToPDUMgrEvents();
            FireCleanupCompleteEvent("Cleanup", new CompletionEventData(StatusEventType.Cleanup, returnType));

            StopThreadWatchDogTimer();
            m_canCancel = true;

            m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
            m_difxServiceClient.ShutDownServiceMarshaller();
            m_logger.LogInfo("Cleanup() thread is complete.  Status = " + returnType, LogCat.InstallManager);
        }

        /// <summary>
        /// UnInstall has been requested to complete on a new thread...to allow the GUI to update during the process.
        /// </summary>
        private void ThreadedUninstall()
        {
            m_logger.LogInfo("Running Uninstall() on new thread.", LogCat.InstallManager);

            SubscribeToPDUMgrEvents();
            var threadStatus = ReturnStatusType.ReturnPass;
            try
            {
                threadStatus = m_pduManager.Uninstall();
                ReturnStatusType cmReturnType = m_connectionManager.Uninstall();
                // Same combination rule as the synchronous Uninstall.
                if (cmReturnType == ReturnStatusType.ReturnFailure)
                {
                    threadStatus = ReturnStatusType.ReturnFailure;
                }
                else if (threadStatus == ReturnStatusType.ReturnPass && cmReturnType == ReturnStatusType.ReturnWarning)
                {
                    threadStatus = ReturnStatusType.ReturnWarning;
                }
            }
            catch (Exception e)
            {
                m_logger.LogError("Exception Caught: " + e.Message, LogCat.InstallManager);
                throw;
            }

            UnSubscribeToPDUMgrEvents();
            FireUninstallCompleteEvent("Uninstall", new CompletionEventData(StatusEventType.Uninstall, threadStatus));

            StopThreadWatchDogTimer();
            m_canCancel = true;

            m_logger.LogInfo("Shutting down the service marshaller.", LogCat.InstallManager);
            m_difxServiceClient.ShutDownServiceMarshaller();
            m_logger.LogInfo("Uninstall() thread is complete.", LogCat.InstallManager);
        }

        #endregion

        private bool PopulateSystemChecks()
        {
            //Check for valid count on system condition items which should be present, if there is no installer
            //condition check...
            bool returnBool = false;
            // True only when SystemConditionItems is non-empty and SystemCheckConditions exists.
            // Otherwise callers report Pass without evaluating.
            if (m_installerConfig.SystemConditionItems != null)
            {
                if (m_installerConfig.SystemConditionItems.Count > 0)
                {

                    if (m_installerConfig.SystemCheckConditions != null)
                    {
                        returnBool = true;
                        //Create direct references for our objects to the system checks manager object.
                        m_systemChecksManager.BlockCondtions = m_installerConfig.SystemCheckConditions.BlockCondtions;
                        m_systemChecksManager.SupportedConditions = m_installerConfig.SystemCheckConditions.SupportedConditions;
                        m_systemChecksManager.MinimumOnlyCondtions = m_installerConfig.SystemCheckConditions.MinimumOnlyConditions;
                    }
                    else
                    {
                        m_logger.LogInfo("InstallerConfig doesn't call out any SystemCheckConditions.", LogCat.InstallManager);
                    }
                }
                else
                {
                    m_logger.LogInfo("InstallerConfig doesn't call out any SystemConditionItems.", LogCat.InstallManager);
                }
            }
            else
            {
                m_logger.LogInfo("InstallerConfig doesn't call out any SystemConditionItems.", LogCat.InstallManager);
            }
            return returnBool;
        }

        private ReturnStatusType EvaluateSystemChecks()
        {
            //MOST IMPORTANT CHECK:  Is this installer object we're launching...a valid one??
            ReturnStatusType rst;
            // Any validation message fails the run, sets the InvalidInstaller user error, and
            // skips every other check, including the extraction folder removal. Among the
            // remaining checks, blocked wins over supported, and minimum-only is consulted only
            // for a supported system.
            if (string.IsNullOrEmpty(m_installerConfig.ValidationErrorMessage))
            {
                //Next check:  Is the current system blocked if we were blocking condition found?
                if (m_systemChecksManager.IsCurrentSystemBlocked())
                {
                    //Yep we found a blocking condition...
                    rst = ReturnStatusType.ReturnFailure;
                    m_logger.LogInfo("A blocking condition on the current system was detected.", LogCat.InstallManager);
                }
                //Next check:  Is the current system supported?
                else if (m_systemChecksManager.IsCurrentSystemSupported())
                {
                    //Yep, we're supported.
                    rst = ReturnStatusType.ReturnPass;
                    m_logger.LogInfo("The current system is supported.", LogCat.InstallManager);

                    //Next check:  Is the current system minimum install only?
                    if (m_systemChecksManager.IsCurrentSystemMinimumOnly())
                    {
                        // Set IPM = True;
                        // Set only the configured critical SOWs to be checked:
                        HandleForcedMinimumInstall();
                        //ASSERT:  reduced profile system or a test minimum install has been forced by user options setting.
                        m_logger.LogInfo("The current system requires a minimum install.", LogCat.InstallManager);
                    }

                    // Uses the cached probe result when a probe has already run.
                    var isSmartInstallDeviceConnected = IsSmartInstallDeviceConnected(false);
                    m_logger.LogInfo("IsSmartInstallDeviceConnected = " + isSmartInstallDeviceConnected, LogCat.InstallManager);

                    // Make sure the DS service is running for a reconnect or wireless reconfiguration.
                    if (IsWirelessReConfig || IsReConnect)
                    {
                        if (IsSmartInstallSupported)
                        {
                            // For reconnect or wireless reconfiguration, the running state is
                            // recorded before the service is started, as in PrepareToInstall.
                            m_stopDSServiceForNetwork = !m_serviceManipulator.CheckForRunningService(deviceSwitchServiceName);

                            m_serviceManipulator.MakeServiceAutomaticAndStarted(deviceSwitchServiceName);
                        }
                    }
                }
                else
                {
                    //Finally, we're probably not supported...
                    m_logger.LogInfo("The current system is not supported.", LogCat.InstallManager);
                    rst = ReturnStatusType.ReturnFailure;
                }

                // Remove the extraction folder if we are on a smart install device.
                TryToRemoveSmartInstallExtractionFolder();
            }
            else
            {
                //We failed our installer validity check, our checksum against the series of files isn't correct, so we won't go any further.
                m_logger.LogInfo("The current InstallerConfig.xml is invalid.", LogCat.InstallManager);
                // Set a user error

                m_userErrors.SetError(UserError.InvalidInstaller, m_installerConfig.ValidationErrorMessage);
                rst = ReturnStatusType.ReturnFailure;
            }

            return rst;
        }


        private void TryToRemoveSmartInstallExtractionFolder()
        {
            // Remove the extraction folder if we are on a smart install device.
            if (IsSmartInstallSupported)
            {
                // See if we are on the folder itself
                string extractionFolder = GetSmartInstallExtractionFolder();
                // Both sides are lowercase and this is a substring match, so running from a folder
                // below the extraction folder also counts.
                if (m_currentDirectory.ToLowerInvariant().Contains(extractionFolder))
                {
                    m_logger.LogInfo("We are running from the SmartInstall folder on the HomePath. Lets mark it for delete", LogCat.InstallManager);
                    // Deletion waits for the next reboot because the installer's current directory
                    // lies inside the folder.
                    bool result = m_fileManipulator.RunOnceExRmDirOnReboot(extractionFolder);
                    m_logger.LogInfo("DeleteOnReboot Complete: " + result, LogCat.InstallManager);
                }
            }
        }

        /// <summary>
        /// Expand (detect) the home drive and return the location for smart install
        /// </summary>
        /// <returns></returns>
        private string GetSmartInstallExtractionFolder()
        {
            string sdSubFolder = "HP_SI_" + ProductInfo.InstanceID;
            string homeDrive = String.Empty;

            try
            {
                // GetEnvironmentVariable returns null when the variable is unset, and the fallback
                // below then uses c:.
                homeDrive = Environment.GetEnvironmentVariable("HomeDrive");
            }
            catch (Exception ex)
            {
                m_logger.LogError("Exception trying to get HomeDrive envVar: " + ex.Message, LogCat.InstallManager);
            }
            // If it is null or empty, then we don't want to detect that, override.
            if (string.IsNullOrEmpty(homeDrive))
            {
                m_logger.LogInfo("HomeDrive is null or empty", LogCat.InstallManager);
                homeDrive = @"c:";
            }

            // The backslash is added because Path.Combine("D:", x) would give the drive-relative
            // "D:x". Example: HomeDrive "D:" gives "d:\" followed by sdSubFolder, all lowercased.
            string result = Path.Combine(homeDrive + "\\", sdSubFolder).ToLowerInvariant();
            m_logger.LogInfo("SmartInstallExtractFolder: " + result, LogCat.InstallManager);

            return result;
        }

        /// <summary>
        /// Every property read and write here goes through the PDU manager and throws before
        /// Initialize. A list is replaced only when non-empty: [critical A, B] becomes [A], and a
        /// list with no critical entries becomes empty.
        /// </summary>
        private void HandleForcedMinimumInstall()
        {
            // Force a minimum install
            IsForcedMinimumInstall = true;

            // Handle the toggles
            var criticalFeatures = new List<CustomerVisibleFeature>();

            // Handle only the critical available SOWs
            if (InstallFeaturesAvailable != null)
            {
                if (InstallFeaturesAvailable.Count > 0)
                {
                    foreach (var cvf in InstallFeaturesAvailable)
                    {
                        if (cvf.IsCritical)
                        {
                            criticalFeatures.Add(cvf);
                        }
                    }
                    InstallFeaturesAvailable = criticalFeatures;
                }
            }
            // A fresh list, so the available and selected lists never share one instance.
            criticalFeatures = new List<CustomerVisibleFeature>();

            // Handle only the critical selected SOWs
            if (InstallFeaturesSelected != null)
            {
                if (InstallFeaturesSelected.Count > 0)
                {
                    foreach (var cvf in InstallFeaturesSelected)
                    {
                        if (cvf.IsCritical)
                        {
                            criticalFeatures.Add(cvf);
                        }
                    }
                    InstallFeaturesSelected = criticalFeatures;
                }
            }
        }

        /// <summary>
        /// Allow the test automation to tell the installer object that we are going into a HW FIRST case...
        /// If so, the device object will spoof IsPresent to attempt a blind lock on a USB print port...
        /// There is a negotitaion process happening in all impacted code modules to allow for this condition...
        /// The idea is to modify ViewPoint.exe to have a true BindExistingViewPoint() method to perform the 
        /// second half of the post install conversion to VPF rather than Rundll...the HW FIRST user experience 
        /// must be identical to part HW part SW reconnect user experience.
        /// </summary>
        private void CheckHWFirstParam()
        {
            //Obtain the HWFirst setting from installOptions
            if (m_installOptions != null)
            {
                string hwFirstValue = m_installOptions.GetOption("HWFirst");
                if (hwFirstValue != null)
                {
                    // Case-insensitive: "true" or "TRUE" enables it, and any other value leaves
                    // m_isHWFirst as it was.
                    if (hwFirstValue.ToUpperInvariant().Equals("TRUE"))
                    {
                        //ASSERT:  HWFirst set to true in startup switches...
                        m_isHWFirst = true;
                        //HWFirst is always USB connection.
                        m_connectionManager.CurrentConnection = DeviceConnectionType.USB;

                        // Check to see if the user specified a port to use.
                        var hwFirstPortValue = m_installOptions.GetOption("HWFirstPort");
                        // An empty port option keeps the connection manager's current port name.
                        if (!string.IsNullOrEmpty(hwFirstPortValue))
                        {
                            m_connectionManager.CurrentPrinterUSBPortName = hwFirstPortValue;
                            m_logger.LogInfo("hwFirstPortValue received and set: " + hwFirstPortValue, LogCat.InstallManager);
                        }
                    }
                }
            }
            // Written even when the option is absent, so the PDU manager always matches the local
            // flag.
            m_pduManager.IsHWFirst = m_isHWFirst;
        }


        private bool IsNetworkConnectionSpecified()
        {
            var isNetworkConnection = false;

            if (m_installerConfig.ConnectionItems.IsNotNull())
            {
                if (m_installerConfig.ConnectionItems.Count > 0)
                {
                    foreach (var connectionItem in m_installerConfig.ConnectionItems)
                    {
                        // One LAN or Wireless item is enough. A USB-only or empty list gives
                        // false.
                        if (connectionItem.ConnectionType.Equals(DeviceConnectionType.LAN) || connectionItem.ConnectionType.Equals(DeviceConnectionType.Wireless))
                        {
                            isNetworkConnection = true;
                        }
                    }
                }
            }
            m_logger.LogInfo("Returning: " + isNetworkConnection, LogCat.InstallManager);
            return isNetworkConnection;
        }

        private bool DoesRecoveryShortCutExist()
        {
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            m_logger.LogInfo("Checking folderPath = " + folderPath + " for Recovery shortcut name: = " + m_recoveryShortCutName, LogCat.InstallManager);
            if (Directory.Exists(folderPath))
            {
                var dir = new DirectoryInfo(folderPath);
                
                // A null name, as before Initialize or without an InstanceID, never matches.
                if (m_recoveryShortCutName != null)
                {

                    var files = dir.GetFiles();
                    for (int i = 0; i < files.Length; i++)
                    {
                        var fileInfo = files[i];
                        // Case-insensitive name match, checked only at the top level of the
                        // Startup folder.
                        if (fileInfo.Name.ToUpperInvariant().Equals(m_recoveryShortCutName.ToUpperInvariant()))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        #endregion
    }
}
