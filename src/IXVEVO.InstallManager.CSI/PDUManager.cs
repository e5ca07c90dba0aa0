/*
 * Coordinates a set of PDU engines through the install lifecycle and turns their PDUs into
 * customer-facing feature lists. Initialize activates each engine, drops those that answer
 * Warning, sums their step counts and builds the install and post-install feature lists. Setting
 * InstallFeaturesSelected then recomputes the PDU list and its selection flags, so Initialize has
 * to run first, because that setter reads the PDU list it builds. The phase methods loop over the
 * engines in list order, attach the status handler only around each engine call, and merge the
 * per-engine results into one status. Engine status events advance per-phase step counters that
 * the percent getters turn into progress, and are re-raised through StatusEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.PDUObjects.CSI;

namespace IXVEVO.InstallManager.CSI
{
    public class PDUManager : IPDUManager
    {
        /// <summary>
        /// Becomes true only when ActivateAllPDUs reports OK inside Initialize; nothing in this
        /// class sets it back to false.
        /// </summary>
        private bool m_isInitialized = false;
        private ILogger m_logger;
        private IInstallerConfig m_installerConfig;
        private IUserErrors m_userErrors;
        private readonly IStringLookup m_stringLookup;

        /// <summary>
        /// Filled once from the provider in the constructor and shrunk by ActivateAllPDUs, which
        /// removes engines whose activation returned Warning. Most loops read the entries as
        /// InstallPDUEngine, so every resolved engine has to be of that type.
        /// </summary>
        private List<IPDUEngine> m_installablePDUEngineList;
        /// <summary>
        /// Starts as the concatenation of every active engine's PDUList, built by BuildFeatureList.
        /// It is replaced by the reordered list from SetPDUsToInstall each time
        /// InstallFeaturesSelected is set. Entries are read back as InstallablePDU.
        /// </summary>
        private ArrayList m_installablePDUList;
        /// <summary>
        /// The four feature lists are created and filled by BuildFeatureList. Each selected list
        /// receives Clone() results of its available entries, so a flag changed on one list's entry
        /// has to be set on the other list's matching entry separately, as UpdateLocStrings and
        /// HandleRecommendedInstall do.
        /// </summary>
        private List<CustomerVisibleFeature> m_installFeaturesAvailable;
        private List<CustomerVisibleFeature> m_installFeaturesSelected;
        private List<CustomerVisibleFeature> m_postInstallFeaturesAvailable;
        private List<CustomerVisibleFeature> m_postInstallFeaturesSelected;
        /// <summary>
        /// Rebuilt from scratch on every read of InstalledPDUs; its contents are only meaningful
        /// right after that getter runs.
        /// </summary>
        private List<string> m_installedPDUs;

        /// <summary>
        /// For each phase, the NumSteps field is a total summed by UpdateNumSteps from engines that
        /// activated OK, and the StepCount field is advanced by UpdateStepCount on engine status
        /// events. The Started flag is set when the phase method begins and keeps the percent
        /// getter at 0 until then.
        /// </summary>
        private int m_numStepsPrepareToInstall;
        private int m_stepCountPrepareToInstall;
        private bool m_prepareToInstallStarted;
        private int m_numStepsInstall;
        private int m_stepCountInstall;
        private bool m_installStarted;

        /// <summary>
        /// Same scheme as the prepare and install counters: the total comes from activation and the
        /// count comes from CleanupAction events.
        /// </summary>
        private int m_numStepsCleanup;
        private int m_stepCountCleanup;
        private bool m_cleanupStarted;

        /// <summary>
        /// Same scheme, fed by UninstallAction events.
        /// </summary>
        private int m_numStepsUninstall;
        private int m_stepCountUninstall;
        private bool m_uninstallStarted;

        /// <summary>
        /// Re-raises every status event an engine fires while this manager has it subscribed, with
        /// the sender replaced by its ToString() text.
        /// </summary>
        public event EventHandler StatusEvent;

        /// <summary>
        /// Both flags are read only inside the InstallFeaturesSelected setter, so they have to be
        /// set before the selection is assigned to have any effect.
        /// </summary>
        private bool isMinimumInstall;
        private bool isForcedMinimumInstall;

        /// <summary>
        /// Connection type, port and network printer are pushed onto each engine by EngineInstall
        /// and Install just before the engine's Install call.
        /// </summary>
        private DeviceConnectionType connectionSelection;
        private Installer_NetworkPrinterPort printerPort;
        private Installer_NetworkPrinter networkPrinter;

        #region IPDUManager properties
        /// <summary>
        /// Set to true by PrepareToInstall or Install when any engine reports a toolbar; neither
        /// phase sets it back to false.
        /// </summary>
        private bool includeToolbar;
        /// <summary>
        /// Copied onto every engine, together with CurrentConnection, just before each engine's
        /// PostInstall call.
        /// </summary>
        private string usbPortName;
        private DeviceConnectionType currentConnection;
        #endregion

        /// <summary>
        /// The engine list is resolved here, once per manager; no later call asks the provider
        /// again.
        /// </summary>
        public PDUManager(ILogger logger, IInstallerConfig installerConfig, IUserErrors userErrors, IPDUEngineProvider pduEngineProvider, IStringLookup stringLookup)
        {
            m_logger = logger;
            m_installerConfig = installerConfig;
            m_userErrors = userErrors;
            m_installablePDUEngineList = pduEngineProvider.ResolveAll();
            m_stringLookup = stringLookup;
            m_installedPDUs = new List<string>();

            ConnectionSelection = DeviceConnectionType.None;
        }

        #region PDUManager Properties
        public bool IsInitialized
        {
            get { return m_isInitialized; }
        }

        /// <summary>
        /// Answers true as soon as one engine reports that a reboot is needed, and answers false
        /// for an empty or null engine list.
        /// </summary>
        public bool IsRebootNeeded
        {
            get
            {
                if (m_installablePDUEngineList.IsNotNull())
                {
                    foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
                    {
                        if (instPDUEngine.IsRebootNeeded)
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Write-only switch that is broadcast to every engine currently in the list. An engine
        /// removed during activation no longer receives later settings.
        /// </summary>
        public bool IsReConnect
        {
            set
            {
                if (m_installablePDUEngineList.IsNotNull())
                {
                    foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
                        instPDUEngine.IsReConnect = value;
                }
            }
        }

        /// <summary>
        /// Broadcast to the engines in the same way as IsReConnect.
        /// </summary>
        public bool IsWirelessReConfig
        {
            set
            {
                if (m_installablePDUEngineList.IsNotNull())
                {
                    foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
                        instPDUEngine.IsWirelessReConfig = value;
                }
            }
        }
        public bool IsHWFirst
        {
            set
            {
                if (m_installablePDUEngineList.IsNotNull())
                {
                    foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
                        instPDUEngine.IsHWFirst = value;
                }
            }
        }

        public bool IsMinimumInstall
        {
            get { return isMinimumInstall; }
            set { isMinimumInstall = value; }
        }

        public bool IsForcedMinimumInstall
        {
            get { return isForcedMinimumInstall; }
            set { isForcedMinimumInstall = value; }
        }

        public List<CustomerVisibleFeature> InstallFeaturesAvailable
        {
            get { return m_installFeaturesAvailable; }
            set { m_installFeaturesAvailable = value; }
        }

        /// <summary>
        /// The setter runs its steps in a fixed order. The selection is stored first, because
        /// SetPDUsToInstall reads it. The PDU flags are then recomputed, and only after that does
        /// the minimum or recommended pass adjust them. Example: in a minimum install,
        /// SetPDUsToInstall may mark a selected optional PDU as selected, and HandleMinimumInstall
        /// then clears that flag again for every non-critical PDU.
        /// </summary>
        public List<CustomerVisibleFeature> InstallFeaturesSelected
        {
            get { return m_installFeaturesSelected; }
            set
            {
                m_installFeaturesSelected = value;
                m_installablePDUList = SetPDUsToInstall();

                if (IsMinimumInstall || IsForcedMinimumInstall)
                    HandleMinimumInstall();
                else
                    HandleRecommendedInstall();
            }
        }

        public List<CustomerVisibleFeature> PostInstallFeaturesAvailable
        {
            get { return m_postInstallFeaturesAvailable; }
            set { m_postInstallFeaturesAvailable = value; }
        }

        public List<CustomerVisibleFeature> PostInstallFeaturesSelected
        {
            get { return m_postInstallFeaturesSelected; }
            set { m_postInstallFeaturesSelected = value; }
        }

        /// <summary>
        /// Joins each engine's InstalledPDUs in engine order. A name reported by two engines
        /// appears twice. Each read assigns a fresh list to the field and returns it, so a list
        /// obtained earlier is not updated by later reads.
        /// </summary>
        public List<string> InstalledPDUs
        {
            get
            {
                // Bugfix 36236 This InstalledPDUs getter was called multiple times for each PDEngine, this way we guarantee the list won't be repeated
                m_installedPDUs = new List<string>();
                foreach (IPDUEngine instPDUEngine in m_installablePDUEngineList)
                {
                    if (instPDUEngine.InstalledPDUs != null && instPDUEngine.InstalledPDUs.Count > 0)
                    {
                        foreach (string name in instPDUEngine.InstalledPDUs)
                            m_installedPDUs.Add(name);
                    }
                }

                return m_installedPDUs;
            }
        }

        public DeviceConnectionType ConnectionSelection
        {
            get { return connectionSelection; }
            set { connectionSelection = value; }
        }

        public Installer_NetworkPrinterPort PrinterPort
        {
            get { return printerPort; }
            set { printerPort = value; }
        }

        public Installer_NetworkPrinter NetworkPrinter
        {
            get { return networkPrinter; }
            set { networkPrinter = value; }
        }

        /// <summary>
        /// Returns the first non-null model name in engine order, or null when no engine has one.
        /// The engines are scanned again on each read.
        /// </summary>
        public string PrintDriverModelName
        {
            get
            {
                if (m_installablePDUEngineList != null)
                {
                    foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
                    {
                        string name = instPDUEngine.PrintDriverModelName;
                        if (name != null)
                            return name;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Same first-non-null rule as PrintDriverModelName. FinishInstall relies on it to spread
        /// one engine's name to the others.
        /// </summary>
        public string PrinterFriendlyName
        {
            get
            {
                if (m_installablePDUEngineList != null)
                {
                    foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
                    {
                        string name = instPDUEngine.PrinterFriendlyName;
                        if (name != null)
                            return name;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Stays at 0 until PrepareToInstall has started. After that, ComputePercentComplete never
        /// reports below 5, and a successful PrepareToInstall snaps the counter to the total so
        /// that this getter reads 100.
        /// </summary>
        public int PrepareToInstallPercentComplete
        {
            get
            {
                int percentComplete = 0;
                if (m_prepareToInstallStarted)
                {
                    m_logger.LogInfo("m_stepCountPrepareToInstall = " + m_stepCountPrepareToInstall + ", m_numStepsPrepareToInstall = " + m_numStepsPrepareToInstall, LogCat.Progress);
                    percentComplete = ComputePercentComplete(m_stepCountPrepareToInstall, m_numStepsPrepareToInstall);
                }

                return percentComplete;
            }
        }

        public int InstallPercentComplete
        {
            get
            {
                int percentComplete = 0;
                if (m_installStarted)
                {
                    m_logger.LogInfo("m_stepCountInstall = " + m_stepCountInstall + ", m_numStepsInstall = " + m_numStepsInstall, LogCat.Progress);
                    percentComplete = ComputePercentComplete(m_stepCountInstall, m_numStepsInstall);
                }

                return percentComplete;
            }
        }

        /// <summary>
        /// Unlike the prepare and install getters, this one does not log on each read.
        /// </summary>
        public int CleanupPercentComplete
        {
            get
            {
                int percentComplete = 0;
                if (m_cleanupStarted)
                {
                    percentComplete = ComputePercentComplete(m_stepCountCleanup, m_numStepsCleanup);
                }

                return percentComplete;
            }
        }

        public int UninstallPercentComplete
        {
            get
            {
                int percentComplete = 0;
                if (m_uninstallStarted)
                {
                    percentComplete = ComputePercentComplete(m_stepCountUninstall, m_numStepsUninstall);
                }

                return percentComplete;
            }
        }
        #endregion

        #region IPDUManager properties

        /// <summary>
        /// Indicates if Toolbar should be included
        /// </summary>
        public bool IncludeToolbar
        {
            get { return includeToolbar; }
            set { includeToolbar = value; }
        }

        public string USBPortName
        {
            get { return usbPortName; }
            set { usbPortName = value; }
        }

        public DeviceConnectionType CurrentConnection
        {
            get { return currentConnection; }
            set { currentConnection = value; }
        }
        #endregion

        /// <summary>
        /// Has to be called once before feature selection or any phase. A second successful call
        /// adds the step totals again and appends every feature a second time, because
        /// BuildFeatureList does not clear the feature lists.
        /// </summary>
        public ReturnStatusType Initialize()
        {
            m_logger.LogInfo("Entry.", LogCat.Startup);

            ReturnStatusType status = ReturnStatusType.NotOK;

            // A null config or an empty engine list skips activation entirely, so the result is
            // NotOK and m_isInitialized stays false.
            if ((m_installerConfig != null) && (m_installablePDUEngineList.Count > 0))
            {
                status = ActivateAllPDUs();
                if (status.Equals(ReturnStatusType.OK))
                {
                    m_isInitialized = true;
                }
            }
            else
            {
                status = ReturnStatusType.NotOK;
            }

            // A NotOK result records ERR_NOT_INITIALIZED with the user-error store before
            // returning, whichever of the two failure paths produced it.
            switch (status)
            {
                case ReturnStatusType.NotOK:
                    m_userErrors.SetError(UserError.ERR_NOT_INITIALIZED);
                    break;
                case ReturnStatusType.Warning:
                    m_userErrors.SetError(UserError.ERR_INITIALIZED_WITH_WARNING);
                    break;
            }

            m_logger.LogInfo("returning " + status, LogCat.Lifecycle);
            return status;
        }

        /// <summary>
        /// Engines run in list order, and the first NotOK stops the loop. A Warning does not stop
        /// the loop but still makes the whole phase NotOK. Example: engine A returns Warning and
        /// engine B returns OK, so the phase result is NotOK, ERR_PDU_WARNING is recorded unless
        /// another user error already exists, and the step counter is not snapped to its total.
        /// </summary>
        public ReturnStatusType PrepareToInstall()
        {
            m_logger.LogInfo("Entry.", LogCat.Lifecycle);
            m_prepareToInstallStarted = true;
            ReturnStatusType status;
            bool anyWarnings = false;
            bool anyErrors = false;
            bool toolbarSeen = false;

            foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
            {
                SubscribeToPDUEngineEvents(instPDUEngine);
                m_logger.LogInfo("Calling PrepareToInstall() for PDU Engine: " + instPDUEngine.PDUEngineName, LogCat.Lifecycle);
                ReturnStatusType engineStatus = instPDUEngine.PrepareToInstall();
                // The handler is detached right after the call, so status events the engine fires
                // outside this call are neither counted nor forwarded.
                UnSubscribeToPDUEngineEvents(instPDUEngine);

                // Only engines reached before an error break are asked about the toolbar. An error
                // in the first engine therefore leaves the toolbar flag unseen for all later
                // engines.
                if (instPDUEngine.IncludeToolbar)
                {
                    toolbarSeen = true;
                }

                if (engineStatus.Equals(ReturnStatusType.NotOK))
                {
                    anyErrors = true;
                    m_logger.LogInfo("Error encountered during PrepareToInstall phase.", LogCat.Lifecycle);
                    break;
                }
                else if (engineStatus.Equals(ReturnStatusType.Warning))
                {
                    anyWarnings = true;
                    m_logger.LogInfo("Warning encountered during PrepareToInstall phase.  This will be reported as an error.", LogCat.Lifecycle);
                }
            }

            if (anyErrors || anyWarnings)
            {
                status = ReturnStatusType.NotOK;
                // Keeps an error that an engine or an earlier step already recorded rather than
                // overwriting it with the generic warning.
                if (!m_userErrors.IsUserErrorPresent)
                {
                    m_userErrors.SetError(UserError.ERR_PDU_WARNING, "strErrorDetailClickCancelToCancel");
                }
            }
            else
            {
                // Forces the progress to 100% even if engines fired fewer counted events than
                // their declared step totals.
                m_stepCountPrepareToInstall = m_numStepsPrepareToInstall;
                status = ReturnStatusType.OK;
            }

            // Without a toolbar-reporting engine, toolbar entries are stripped from both
            // post-install lists. IncludeToolbar is not changed in that case, so a true value from
            // an earlier call remains.
            if (toolbarSeen)
            {
                IncludeToolbar = true;
                m_logger.LogInfo("Toolbar will be included.", LogCat.Lifecycle);
            }
            else
            {
                RemoveToolbarFromPostInstallFeatures();
                m_logger.LogInfo("Toolbar will *not* be included.", LogCat.Lifecycle);
            }

            m_logger.LogInfo("returning " + status, LogCat.Lifecycle);
            return status;
        }

        /// <summary>
        /// Runs two passes over the engines. The critical pass must succeed for every engine, or
        /// the method stops and skips the non-critical pass. The non-critical pass runs every
        /// engine and ignores their results, so the returned status reflects the critical pass
        /// only.
        /// </summary>
        public ReturnStatusType Install()
        {
            m_logger.LogInfo("Entry.", LogCat.Install);
            m_installStarted = true;
            bool toolbarSeen = false;

            ReturnStatusType cStatus = ReturnStatusType.OK;
            m_logger.LogInfo("Calling Install() for Critial PDUs", LogCat.Lifecycle);
            foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
            {
                cStatus = EngineInstall(instPDUEngine, true);
                // Any result other than OK, including Warning, counts as a failure of the critical
                // pass.
                if (!cStatus.Equals(ReturnStatusType.OK))
                {
                    // Normalises Warning to NotOK so that the caller sees a single failure value.
                    cStatus = ReturnStatusType.NotOK;
                    m_userErrors.SetError(UserError.ERR_PDU_ALLCRITICALINSTALL_FAILED, "strErrorDetailClickCancelToCancel");
                    break;
                }
                if (instPDUEngine.IncludeToolbar)
                {
                    toolbarSeen = true;
                }

            }

            if (cStatus.Equals(ReturnStatusType.OK))
            {
                m_logger.LogInfo("Calling Install() for Non-Critial PDUs", LogCat.Lifecycle);
                foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
                {
                    // The port is assigned to the engine only when one is set. EngineInstall also
                    // passes the same port to the engine's Install call.
                    if (PrinterPort != null)
                    {
                        m_logger.LogInfo("Setting Up instPDUEngine Port to: " + PrinterPort.PortName, LogCat.Lifecycle);
                        instPDUEngine.PrinterPort = PrinterPort;
                    }

                    // The return value is dropped here, so a failing non-critical install does not
                    // change what Install returns.
                    EngineInstall(instPDUEngine, false);
                    if (instPDUEngine.IncludeToolbar)
                    {
                        toolbarSeen = true;
                    }
                }
            }

            // Engines from both passes count toward the toolbar flag, but after a critical failure
            // only the engines before the failing one were checked.
            if (toolbarSeen)
            {
                IncludeToolbar = true;
                m_logger.LogInfo("Toolbar will be included.", LogCat.Lifecycle);
            }
            else
            {
                RemoveToolbarFromPostInstallFeatures();
                m_logger.LogInfo("Toolbar will *not* be included.", LogCat.Lifecycle);
            }


            m_logger.LogInfo("returning " + cStatus, LogCat.Lifecycle);
            return cStatus;
        }

        /// <summary>
        /// Has two jobs. First it copies the shared friendly name onto engines that lack one. Then
        /// it rebuilds both post-install lists, keeping only features whose PDU has every
        /// dependency among InstalledPDUs and whose name matches an available post-install feature.
        /// </summary>
        public void FinishInstall()
        {
            m_logger.LogInfo("Entry.", LogCat.Install);
            //      update the printer friendly name in the instPDUEngine if it is null
            if (PrinterFriendlyName != null)
            {
                // Each read of PrinterFriendlyName rescans the engines; the value stays the same
                // while the engine names are unchanged.
                m_logger.LogInfo(String.Format("In FinishInstall(), PrinterFriendlyName is {0}", PrinterFriendlyName), LogCat.Lifecycle);
                // Engines that already have a name keep it, even if it differs from the first name
                // found.
                foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
                {
                    if (instPDUEngine.PrinterFriendlyName.IsNull())
                    {
                        m_logger.LogInfo(String.Format("In FinishInstall(), PrinterFriendlyName for instPDUEngine, {0}, null", instPDUEngine.PDUEngineName), LogCat.Lifecycle);
                        instPDUEngine.PrinterFriendlyName = PrinterFriendlyName;
                    }
                    else
                    {
                        m_logger.LogInfo(String.Format("In FinishInstall(), PrinterFriendlyName for instPDUEngine, {0}, is not null", instPDUEngine.PDUEngineName), LogCat.Lifecycle);
                    }
                }
            }
            else
            {
                m_logger.LogInfo("In FinishInstall(), PrinterFriendlyName is null", LogCat.Lifecycle);
            }
            //Recalculate PostInstall List

            // Make a map of the POstInstall CVFs.  Worst case, each PDU has a Post-Install CVF, and the older
            // list we were using had 2 elements per PDU, so we'll say that the dictionary will have a total
            // of max m_installablePDUList.Count elements.
            // We're using a special comparer that ignores case.
            Dictionary<string, CustomerVisibleFeature> postinstallDict = new Dictionary<string, CustomerVisibleFeature>(
                StringComparer.OrdinalIgnoreCase);

            // First add a mapping from name -> PI Feature.  Note that if somehow there are multiple PI features
            // with the same name, the last one will win, as we don't expect this to ever happen.
            foreach (CustomerVisibleFeature cvf in m_postInstallFeaturesAvailable)
            {
                postinstallDict[cvf.Name] = cvf;
                m_logger.LogInfo("In FinishInstall(), added Post Install CVF to dictionary: " + cvf.Name, LogCat.Lifecycle);
            }

            // The new lists are built separately and swapped in at the end, so the old available
            // list can still be looked up while the loop runs.
            List<CustomerVisibleFeature> newAvailableList = new List<CustomerVisibleFeature>();
            List<CustomerVisibleFeature> newSelectedList = new List<CustomerVisibleFeature>();

            // iterate the PDU list. If the PDU has a Post Install CVF, check if it had dependencies and they were
            // successfully installed. If the PDU has no PI CVF or had dependency failure, ignore it for the PI list.
            // If the PDU has a PI cVF and no/satisfied dependencies, look up its CVF based on its name, add it
            // to the new list, and if it was selected, add it to the new selected list. If there is no CVF by that
            // name, just ignore this PDU for the PI lists - this shouldn't be possible.
            foreach (InstallablePDU inspdu in m_installablePDUList)
            {
                // Only PDUs still in m_installablePDUList are considered, in that list's order. A
                // post-install feature whose PDU is absent from the list is dropped.
                bool skip = false;
                if (inspdu.IsCustomerVisiblePostInstall)
                {
                    // if any of our dependencies did not install successfully, we don't need to show/run
                    // this install
                    if (inspdu.DependentUponPDU.IsNotNull() && inspdu.DependentUponPDU.Count > 0)
                    {
                        foreach (String name in inspdu.DependentUponPDU)
                        {
                            // This lookup compares case-sensitively, unlike the dictionary
                            // lookups, and reading InstalledPDUs rebuilds that list on every
                            // check. Example: X depends on Y and Z, and only Y was installed, so
                            // the loop logs Y, stops at Z, and X gets no post-install entry.
                            if (!InstalledPDUs.Contains(name))
                            {
                                skip = true;
                                m_logger.LogWarning("A required dependency " + name + " was not installed for " + inspdu.PDUName, LogCat.Lifecycle);
                                break;
                            }

                            m_logger.LogInfo("A required dependency " + name + " was successfully installed for " + inspdu.PDUName, LogCat.Lifecycle);
                        }
                    }

                    if (!skip)
                    {
                        // we consider a PI featuer to be a PDU match if the name matches. Ideally we'd track the CVF name
                        // instead of the PDU name, but that requires non-trivial refactoring.
                        if (postinstallDict.ContainsKey(inspdu.PDUName))
                        {
                            // Note that we add a clone of the CVF object to handle other cruft doing side effect
                            // evil stuff that could mess up what we save.
                            CustomerVisibleFeature cvf = postinstallDict[inspdu.PDUName];
                            // The selection flag is carried over from the old available entry, not
                            // from the old selected list.
                            newAvailableList.Add(cvf.Clone());
                            m_logger.LogInfo("Added Post Install CVF to new m_postInstallFeaturesAvailable list: " + cvf.Name, LogCat.Lifecycle);
                            if (cvf.IsSelected)
                            {
                                newSelectedList.Add(cvf.Clone());
                                m_logger.LogInfo("Post Install CVF was selected, so added to new m_postInstallFeaturesSelected list: " + cvf.Name, LogCat.Lifecycle);
                            }
                        }
                    }
                }
            }

            //now reset the available/selected lists
            m_postInstallFeaturesAvailable = newAvailableList;
            // Lists returned by the getters before this point still refer to the old list objects.
            m_postInstallFeaturesSelected = newSelectedList;

            m_logger.LogInfo("Returning ", LogCat.Lifecycle);
        }

        /// <summary>
        /// Unlike PrepareToInstall, every engine runs even after one fails. The combined status
        /// gives NotOK priority over Warning, and Warning priority over OK.
        /// </summary>
        public ReturnStatusType PostInstall()
        {
            m_logger.LogInfo("Entry.", LogCat.Install);
            ReturnStatusType status;
            bool anyErrors = false;
            bool anyWarnings = false;

            // Brings each post-install PDU's IsSelected flag in line with
            // PostInstallFeaturesSelected before any engine runs.
            UpdatePostInstallFeaturesSelected();
            foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
            {
                SubscribeToPDUEngineEvents(instPDUEngine);
                instPDUEngine.USBPortName = USBPortName;
                instPDUEngine.CurrentConnection = CurrentConnection;

                ReturnStatusType engineStatus = instPDUEngine.PostInstall();
                UnSubscribeToPDUEngineEvents(instPDUEngine);

                if (engineStatus.Equals(ReturnStatusType.NotOK))
                {
                    anyErrors = true;
                }
                else if (engineStatus.Equals(ReturnStatusType.Warning))
                {
                    anyWarnings = true;
                }
            }

            // Example: engines return OK, Warning and OK, so the phase returns Warning; if any one
            // of them returns NotOK, the phase returns NotOK.
            if (anyErrors)
            {
                status = ReturnStatusType.NotOK;
            }
            else if (anyWarnings)
            {
                status = ReturnStatusType.Warning;
            }
            else
            {
                status = ReturnStatusType.OK;
            }

            m_logger.LogInfo("returning " + status, LogCat.Lifecycle);
            return status;
        }

        /// <summary>
        /// Uses the same run-every-engine loop and NotOK-over-Warning-over-OK merge as PostInstall.
        /// The events it receives advance the cleanup counter.
        /// </summary>
        public ReturnStatusType Cleanup()
        {
            m_logger.LogInfo("Entry.", LogCat.Lifecycle);
            m_cleanupStarted = true;
            ReturnStatusType status;
            bool anyErrors = false;
            bool anyWarnings = false;

            foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
            {
                SubscribeToPDUEngineEvents(instPDUEngine);
                ReturnStatusType engineStatus = instPDUEngine.Cleanup();
                UnSubscribeToPDUEngineEvents(instPDUEngine);

                if (engineStatus.Equals(ReturnStatusType.NotOK))
                {
                    anyErrors = true;
                }
                else if (engineStatus.Equals(ReturnStatusType.Warning))
                {
                    anyWarnings = true;
                }
            }

            if (anyErrors)
            {
                status = ReturnStatusType.NotOK;
            }
            else if (anyWarnings)
            {
                status = ReturnStatusType.Warning;
            }
            else
            {
                status = ReturnStatusType.OK;
            }

            m_logger.LogInfo("returning " + status, LogCat.Lifecycle);
            return status;
        }

        /// <summary>
        /// Same loop and status merge as Cleanup, with events advancing the uninstall counter.
        /// </summary>
        public ReturnStatusType Uninstall()
        {
            m_logger.LogInfo("Entry.", LogCat.Lifecycle);
            m_uninstallStarted = true;
            ReturnStatusType status;
            bool anyErrors = false;
            bool anyWarnings = false;

            foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
            {
                SubscribeToPDUEngineEvents(instPDUEngine);
                ReturnStatusType engineStatus = instPDUEngine.Uninstall();
                UnSubscribeToPDUEngineEvents(instPDUEngine);

                if (engineStatus.Equals(ReturnStatusType.NotOK))
                {
                    anyErrors = true;
                }
                else if (engineStatus.Equals(ReturnStatusType.Warning))
                {
                    anyWarnings = true;
                }
            }

            if (anyErrors)
            {
                status = ReturnStatusType.NotOK;
            }
            else if (anyWarnings)
            {
                status = ReturnStatusType.Warning;
            }
            else
            {
                status = ReturnStatusType.OK;
            }

            m_logger.LogInfo("returning " + status, LogCat.Lifecycle);
            return status;
        }

        /// <summary>
        /// Every engine is asked to remove the printer with the same model name and port. The
        /// result is OK if at least one engine answers OK and NotOK otherwise, including for an
        /// empty engine list. No status handler is attached here, so no progress is counted.
        /// </summary>
        public ReturnStatusType UninstallUSBSOWPrinter(string portName)
        {

            ReturnStatusType status = ReturnStatusType.NotOK;
            m_logger.LogInfo("starting to UninstallUSBSOWPrinter ", LogCat.Lifecycle);
            // Bugfix 36236 PrintDriverModelName getter has a foreach loop certain iterations miss, therefore I save the returned value in a variable
            string strPrintDriverModel = this.PrintDriverModelName;
            foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
            {
                ReturnStatusType engineStatus = instPDUEngine.UninstallUSBSOWPrinter(strPrintDriverModel, portName);
                m_logger.LogInfo("UninstallUSBSOWPrinter returned " + engineStatus, LogCat.Lifecycle);
                // Failures from other engines do not lower an OK that has already been seen, and a
                // Warning alone leaves the result at NotOK.
                if (ReturnStatusType.OK == engineStatus)
                {
                    m_logger.LogInfo("UninstallUSBSOWPrinter saw success" + engineStatus, LogCat.Lifecycle);
                    status = engineStatus;
                }

            }

            m_logger.LogInfo("UninstallUSBSOWPrinter returning " + status, LogCat.Lifecycle);
            return status;
        }

        /// <summary>
        /// Follows the same any-engine-OK rule as UninstallUSBSOWPrinter, passing only the model
        /// name.
        /// </summary>
        public ReturnStatusType UninstallPrintQueues()
        {

            ReturnStatusType status = ReturnStatusType.NotOK;
            m_logger.LogInfo("starting to UninstallPrintQueues ", LogCat.Lifecycle);
            // Bugfix 36236 PrintDriverModelName getter has a foreach loop certain iterations miss, therefore I save the returned value in a variable
            string strPrintDriverModel = this.PrintDriverModelName;

            foreach (InstallPDUEngine instPDUEngine in m_installablePDUEngineList)
            {

                ReturnStatusType engineStatus = instPDUEngine.UninstallPrintQueues(strPrintDriverModel);
                m_logger.LogInfo("UninstallPrintQueues returned " + engineStatus, LogCat.Lifecycle);
                if (ReturnStatusType.OK == engineStatus)
                {
                    m_logger.LogInfo("UninstallPrintQueues saw success" + engineStatus, LogCat.Lifecycle);
                    status = engineStatus;
                }

            }

            m_logger.LogInfo("UninstallPrintQueues returning " + status, LogCat.Lifecycle);
            return status;
        }

        /// <summary>
        /// Re-resolves each PDU's localized name. When the name changes, it is pushed to the
        /// feature entries with exactly the same name in all four lists, because the selected lists
        /// hold separate clones that would otherwise keep the old text. PDUs whose name stays the
        /// same leave the lists untouched.
        /// </summary>
        public void UpdateLocStrings()
        {
            if (m_installablePDUList != null)
            {
                foreach (InstallablePDU instPDU in m_installablePDUList)
                {
                    string origLocalizedName = instPDU.LocalizedName;
                    // An empty key or a missing lookup result falls back to the PDU's internal
                    // name.
                    instPDU.LocalizedName = GetLocStringIfAvailable(instPDU.LocalizationKey, instPDU.PDUName);
                    if (!instPDU.LocalizedName.Equals(origLocalizedName))
                    {
                        if (InstallFeaturesAvailable != null)
                        {
                            foreach (CustomerVisibleFeature cvf in InstallFeaturesAvailable)
                            {
                                if (cvf.Name.Equals(instPDU.PDUName))
                                {
                                    cvf.LocalizedName = instPDU.LocalizedName;
                                }
                            }
                        }
                        if (InstallFeaturesSelected != null)
                        {
                            foreach (CustomerVisibleFeature cvf in InstallFeaturesSelected)
                            {
                                if (cvf.Name.Equals(instPDU.PDUName))
                                {
                                    cvf.LocalizedName = instPDU.LocalizedName;
                                }
                            }
                        }
                        if (PostInstallFeaturesAvailable != null)
                        {
                            foreach (CustomerVisibleFeature cvf in PostInstallFeaturesAvailable)
                            {
                                if (cvf.Name.Equals(instPDU.PDUName))
                                {
                                    cvf.LocalizedName = instPDU.LocalizedName;
                                }
                            }
                        }
                        if (PostInstallFeaturesSelected != null)
                        {
                            foreach (CustomerVisibleFeature cvf in PostInstallFeaturesSelected)
                            {
                                if (cvf.Name.Equals(instPDU.PDUName))
                                {
                                    cvf.LocalizedName = instPDU.LocalizedName;
                                }
                            }
                        }

                    }
                }
            }
        }

        #region Internal methods

        /// <summary>
        /// Pushes the manager's connection choice and network printer onto the engine before the
        /// call. The handler is attached only for the duration of the call, so only this install's
        /// events are counted.
        /// </summary>
        private ReturnStatusType EngineInstall(InstallPDUEngine instPDUEngine, bool criticalInstall)
        {
            instPDUEngine.ConnectionType = ConnectionSelection;
            instPDUEngine.NetworkPrinter = NetworkPrinter;
            SubscribeToPDUEngineEvents(instPDUEngine);
            ReturnStatusType status = instPDUEngine.Install(PrinterPort, criticalInstall);
            UnSubscribeToPDUEngineEvents(instPDUEngine);
            return status;
        }

        /// <summary>
        /// Copies the engines into a separate list, so the loop in ActivateAllPDUs walks a fixed
        /// snapshot while removals are applied afterwards to the real list.
        /// </summary>
        private ArrayList GetFullPDUEngineList()
        {
            ArrayList pduList = new ArrayList();

            if (m_installablePDUEngineList != null)
            {
                foreach (IPDUEngine pduEngine in m_installablePDUEngineList)
                {
                    pduList.Add(pduEngine);
                }
            }

            return pduList;
        }

        /// <summary>
        /// Activates engines in order and sorts them by their answer. NotOK stops everything.
        /// Warning marks the engine for removal without counting its steps. OK adds its step
        /// totals. Other status values do neither. Example: A OK, B Warning and C OK leave engines
        /// A and C, with feature lists built from their PDUs.
        /// </summary>
        private ReturnStatusType ActivateAllPDUs()
        {
            ReturnStatusType actStatus = ReturnStatusType.Unknown;
            ArrayList pduEnginesToRemove = new ArrayList();
            bool foundError = false;
            ArrayList pduEngineList = GetFullPDUEngineList();

            foreach (IPDUEngine pduEngine in pduEngineList)
            {
                // Call activate, and operate off of the result.
                actStatus = pduEngine.ActivatePDUsForThisEngine();
                // Any value not listed here leaves the engine in place without adding its steps.
                switch (actStatus)
                {
                    case ReturnStatusType.NotOK:
                        foundError = true;
                        break;
                    case ReturnStatusType.Warning:
                        pduEnginesToRemove.Add(pduEngine);
                        break;
                    case ReturnStatusType.OK:
                        UpdateNumSteps(pduEngine);
                        break;
                }

                // PDU Engine has an error, can not continue, break loop.
                if (foundError)
                {
                    break;
                }
            }

            // If there is an error, return NotOK, if there is an warning, remove 
            // any PDU engines not needed, create PDU list and return OK
            if (foundError)
            {
                // On an error, nothing is removed and no feature lists are built, but engines that
                // answered OK earlier in the loop have already added their steps.
                actStatus = ReturnStatusType.NotOK;
            }
            else
            {
                // Removal happens before BuildFeatureList so that engines answering Warning
                // contribute no PDUs or features.
                CleanUpUnusedPDUEngines(pduEnginesToRemove);
                BuildFeatureList();
                actStatus = ReturnStatusType.OK;
            }

            return actStatus;
        }

        /// <summary>
        /// Removes each marked engine from the live list by equality. The entries are read as
        /// PDUEngine.
        /// </summary>
        private void CleanUpUnusedPDUEngines(ArrayList unusedPDUEngines)
        {
            foreach (PDUEngine pduEngine in unusedPDUEngines)
            {
                m_installablePDUEngineList.Remove(pduEngine);
            }
        }

        /// <summary>
        /// Turns each PDU into at most two feature entries: one for the install screen if it is
        /// visible at install, and one for post-install if it is visible there. A PDU that is
        /// visible in both gets two independent objects. When a PDU has no localized name, its PDU
        /// name is shown instead.
        /// </summary>
        private void BuildFeatureList()
        {
            //build the PDU list
            if (m_installablePDUList == null)
            {
                m_installablePDUList = new ArrayList();
            }

            // The PDU list is filled only when it is empty, so repeated calls do not duplicate
            // PDUs, while the feature lists below are still appended to.
            if (m_installablePDUList.Count.Equals(0))
            {
                foreach (IPDUEngine pduEngine in m_installablePDUEngineList)
                {
                    if (pduEngine.PDUList.IsNotNull())
                    {
                        foreach (PDU pdu in pduEngine.PDUList)
                        {
                            m_installablePDUList.Add(pdu);
                        }
                    }
                }
            }

            //now build the install & post install feature lists
            if (m_installFeaturesAvailable == null)
            {
                m_installFeaturesAvailable = new List<CustomerVisibleFeature>();
            }

            if (m_installFeaturesSelected == null)
            {
                m_installFeaturesSelected = new List<CustomerVisibleFeature>();
            }

            if (m_postInstallFeaturesAvailable == null)
            {
                m_postInstallFeaturesAvailable = new List<CustomerVisibleFeature>();
            }

            if (m_postInstallFeaturesSelected == null)
            {
                m_postInstallFeaturesSelected = new List<CustomerVisibleFeature>();
            }

            foreach (InstallablePDU instPDU in m_installablePDUList)
            {
                CustomerVisibleFeature newCVF = new CustomerVisibleFeature();
                CustomerVisibleFeature postInstallCVF = new CustomerVisibleFeature();

                if (instPDU.IsCustomerVisibleAtInstall)
                {
                    newCVF.Name = instPDU.PDUName;
                    if (instPDU.LocalizedName == null)
                    {
                        newCVF.LocalizedName = instPDU.PDUName;
                    }
                    else
                    {
                        newCVF.LocalizedName = instPDU.LocalizedName;
                    }

                    newCVF.IsCritical = instPDU.IsCritical;
                    newCVF.IsCustomerVisibleAtInstall = instPDU.IsCustomerVisibleAtInstall;
                    newCVF.IsCustomerVisiblePostInstall = instPDU.IsCustomerVisiblePostInstall;
                    newCVF.IsIndividuallySelectable = instPDU.IsIndividuallySelectable;
                    newCVF.IsSelected = instPDU.IsSelected;
                    newCVF.IsInternetComponent = instPDU.IsInternetComponent;
                    newCVF.IsToolbar = instPDU.IsToolbar;

                    m_installFeaturesAvailable.Add(newCVF);
                    if (newCVF.IsSelected)
                    {
                        CustomerVisibleFeature installCVF = newCVF.Clone();
                        m_installFeaturesSelected.Add(installCVF);
                    }
                }

                if (instPDU.IsCustomerVisiblePostInstall)
                {
                    postInstallCVF.Name = instPDU.PDUName;
                    if (instPDU.LocalizedName == null)
                    {
                        postInstallCVF.LocalizedName = instPDU.PDUName;
                    }
                    else
                    {
                        postInstallCVF.LocalizedName = instPDU.LocalizedName;
                    }

                    postInstallCVF.IsCritical = instPDU.IsCritical;
                    postInstallCVF.IsCustomerVisibleAtInstall = instPDU.IsCustomerVisibleAtInstall;
                    postInstallCVF.IsCustomerVisiblePostInstall = instPDU.IsCustomerVisiblePostInstall;
                    postInstallCVF.IsIndividuallySelectable = instPDU.IsIndividuallySelectable;
                    postInstallCVF.IsSelected = instPDU.IsSelected;
                    postInstallCVF.IsInternetComponent = instPDU.IsInternetComponent;
                    postInstallCVF.IsToolbar = instPDU.IsToolbar;

                    // The post-install entry is marked visible on reconfig if any single action
                    // has that flag. With no actions, the entry keeps the object's default for
                    // this flag.
                    if (instPDU.PostInstallActions != null && instPDU.PostInstallActions.Count > 0)
                    {
                        foreach (PDUEngineActionItem actionItem in instPDU.PostInstallActions)
                        {
                            if (actionItem.VisibleOnReconfig)
                            {
                                postInstallCVF.IsVisibleOnReconfig = true;
                            }
                        }
                    }

                    // Selected entries are added as clones, so later changes to an available
                    // entry's flag do not show in the selected copy.
                    m_postInstallFeaturesAvailable.Add(postInstallCVF);
                    if (postInstallCVF.IsSelected)
                    {
                        CustomerVisibleFeature postCVF = postInstallCVF.Clone();
                        m_postInstallFeaturesSelected.Add(postCVF);
                    }
                }
            }
        }

        /// <summary>
        /// Resets IsSelected to false on every post-install-visible PDU, then sets it back to true
        /// when a selected feature has exactly the same name (case-sensitive). PDUs that are not
        /// visible after install keep their flags. Null entries are only logged.
        /// </summary>
        private void UpdatePostInstallFeaturesSelected()
        {
            if (m_installablePDUEngineList.IsNotNull())
            {
                // Although the check above is on the engine list, this loop walks the PDU list.
                foreach (InstallablePDU instPDU in m_installablePDUList)
                {
                    if (instPDU.IsNotNull())
                    {
                        if (instPDU.IsCustomerVisiblePostInstall)
                        {
                            instPDU.IsSelected = false;
                            if (PostInstallFeaturesSelected.IsNotNull())
                            {
                                foreach (CustomerVisibleFeature cvf in PostInstallFeaturesSelected)
                                {
                                    if (cvf.IsNotNull())
                                    {
                                        if (cvf.Name.Equals(instPDU.PDUName))
                                        {
                                            instPDU.IsSelected = true;
                                        }
                                    }
                                    else
                                    {
                                        m_logger.LogInfo("Null found cvf", LogCat.Lifecycle);
                                    }
                                }
                            }
                            else
                            {
                                m_logger.LogInfo("Null found PostInstallFeaturesSelected", LogCat.Lifecycle);
                            }
                        }
                    }
                    else
                    {
                        m_logger.LogInfo("Null found instPDU", LogCat.Lifecycle);
                    }
                }
            }
            else
            {
                m_logger.LogInfo("Null found m_installablePDUEngineList", LogCat.Lifecycle);
            }
        }

        /// <summary>
        /// Returns every PDU, reordered, and sets each PDU's IsSelected flag. Critical PDUs are
        /// left out of the name map, so they are never deselected here and cannot satisfy a
        /// dependency. Pass one deselects unchosen features and their dependencies. Pass two adds
        /// chosen features after their dependencies. Pass three appends everything else. Example:
        /// available {A, B}, selected {A}, A depends on non-critical C, and D is critical, so B is
        /// deselected, and the result is [C, A, B, D] with C and A selected.
        /// </summary>
        private ArrayList SetPDUsToInstall()
        {
            //ArrayList of PDUs you should actually install ***** Note ******
            ArrayList finalListOfPDUsToInstall = new ArrayList();

            // Throws if Initialize has not built the PDU list yet.
            m_logger.LogInfo("In SetPDUsToInstall(), # items in m_installablePDUList = " + m_installablePDUList.Count, LogCat.Lifecycle);

            // Create a dictionary of PDUs mapping name to PDU. Note that the defn of dictionary
            // says if multiple coming in, the last one "wins", but we don't expect this to happen
            // since presumably all the PDU names are very unique.

            // We actually expect most PDUs to be in the map, so the only reason we use this data structure is for
            // faster lookup.

            // Exclude any CRITICAL PDUs.  Presumably clients can't uncheck these particular PDUs, and if
            // they did, the router would automatically include them anyway.

            Dictionary<string, InstallablePDU> installablePDUNameMap = new Dictionary<string, InstallablePDU>(
                StringComparer.OrdinalIgnoreCase);

            foreach (InstallablePDU instPDU in m_installablePDUList)
            {
                // A duplicate name among non-critical PDUs keeps the last one, and names that
                // differ only in case collide because of the comparer.
                if (instPDU.IsCritical == false)
                {
                    installablePDUNameMap[instPDU.PDUName] = instPDU;
                }
                else
                {
                    m_logger.LogInfo("In SetPDUsToInstall(), skipping over Critical PDU: " + instPDU.PDUName,
                        LogCat.Lifecycle);
                }
            }

            // Iterate over the CVFs available and where present, see if they are in our PDU list and fix the settings

            foreach (CustomerVisibleFeature cvf in m_installFeaturesAvailable)
            {
                // Membership in the selected list is tested with case-sensitive Equals, while the
                // map lookup below ignores case.
                bool isInFeatureSelected = false;

                // is CVF in MISelected
                foreach (CustomerVisibleFeature selCVF in m_installFeaturesSelected)
                {
                    if (cvf.Name.Equals(selCVF.Name))
                    {
                        isInFeatureSelected = true;
                        break;
                    }
                }

                if (isInFeatureSelected == false)
                {
                    // this entry needs to be marked not-selected, along with any dependencies

                    // see if we find the feature, and if so, set its IsSelected to False
                    if (installablePDUNameMap.ContainsKey(cvf.Name))
                    {
                        InstallablePDU inspdu = installablePDUNameMap[cvf.Name];
                        // A dependency shared with a feature that is still selected may be
                        // deselected here; pass two runs later and selects it again, which is why
                        // the passes must stay in this order.
                        inspdu.IsSelected = false;

                        m_logger.LogInfo("Setting IsSelected to false for unselected CVF:" + inspdu.PDUName, LogCat.Lifecycle);
                        // now handle dependencies, set the IsSelected for those as well
                        if (inspdu.DependentUponPDU.IsNotNull() && inspdu.DependentUponPDU.Count > 0)
                        {
                            foreach (string name in inspdu.DependentUponPDU)
                            {
                                if (installablePDUNameMap.ContainsKey(name))
                                {
                                    InstallablePDU dependencyPDU = installablePDUNameMap[name];
                                    dependencyPDU.IsSelected = false;
                                    m_logger.LogInfo("Setting IsSelected to false for dependency:" + name, LogCat.Lifecycle);
                                }
                            }
                        }
                    }
                }

            }

            // Iterate over selected CVFs and where present in our PDU list, add them

            foreach (CustomerVisibleFeature cvf in m_installFeaturesSelected)
            {
                // Selected features with no matching non-critical PDU, such as critical ones, are
                // skipped; critical PDUs are still included by the final pass.
                if (installablePDUNameMap.ContainsKey(cvf.Name))
                {
                    InstallablePDU inspdu = installablePDUNameMap[cvf.Name];

                    // Do we have dependencies? Some CVFs have dependencies, for those we want to include
                    // them and their dependencies, but pay attention to errors in the install config
                    // where for some reason we can't find a dependency. In this case, just don't install
                    // the customer selected object. Otherwise, include the CVF PDU and all its dependencies
                    // if they were found.

                    if (inspdu.DependentUponPDU.IsNotNull() && inspdu.DependentUponPDU.Count > 0)
                    {
                        m_logger.LogInfo("In SetPDUsToInstall(), found a dependency for " + inspdu.PDUName,
                            LogCat.Lifecycle);
                        // make sure PDU is not already in list; add it to list and set selected status
                        if (!finalListOfPDUsToInstall.Contains(inspdu))
                        {
                            // One goal of this code is to only install a PDU if all its dependencies are
                            // found.  So we'll first verify that all dependencies are found and only do
                            // the adds if they are,

                            bool okToAdd = inspdu.DependentUponPDU.TrueForAll(installablePDUNameMap.ContainsKey);

                            // TrueForAll decides before any add. If even one dependency is missing
                            // from the map, including a dependency on a critical PDU, neither the
                            // feature nor any of its dependencies is added or selected in this
                            // pass.
                            foreach (string name in inspdu.DependentUponPDU)
                            {
                                if (installablePDUNameMap.ContainsKey(name))
                                {
                                    InstallablePDU dependencyPDU = installablePDUNameMap[name];
                                    // A dependency already placed by an earlier feature is not
                                    // added a second time, so the list stays free of duplicates.
                                    if (okToAdd && !finalListOfPDUsToInstall.Contains(dependencyPDU))
                                    {
                                        dependencyPDU.IsSelected = true;
                                        finalListOfPDUsToInstall.Add(dependencyPDU);
                                        m_logger.LogInfo("In SetPDUsToInstall(), added dependency " + name + " to list of PDUs to install and set IsSelected",
                                                        LogCat.Lifecycle);
                                    }
                                }
                                else
                                {
                                    // Runs once for each missing dependency, logging every name
                                    // that was not found and keeping the feature deselected.
                                    okToAdd = false;
                                    inspdu.IsSelected = false;
                                    m_logger.LogError("In SetPDUsToInstall(), error in InstallerConfig.xml, PDU " + name + " in dependency list for " +
                                                inspdu.PDUName + " was not found .", LogCat.Lifecycle);
                                }
                            }

                            // A feature that fails here is still appended by the final pass, with
                            // IsSelected left false.
                            if (okToAdd)
                            {
                                finalListOfPDUsToInstall.Add(inspdu);
                                inspdu.IsSelected = true;
                                m_logger.LogInfo("In SetPDUsToInstall(), added PDU with dependency " + inspdu.PDUName + " to list of PDUs to install and set IsSelected",
                                                LogCat.Lifecycle);
                            }
                        }
                    }
                    else
                    {
                        if (!finalListOfPDUsToInstall.Contains(inspdu))
                        {
                            finalListOfPDUsToInstall.Add(inspdu);
                            inspdu.IsSelected = true;
                            m_logger.LogInfo("In SetPDUsToInstall(), added PDU without any dependencies " + inspdu.PDUName + " to list of PDUs to install and set IsSelected",
                                            LogCat.Lifecycle);
                        }
                    }
                }
            }

            // Now if any PDUs remain, just include them too.  These PDUs are not visible to customer because of some
            // property setting in InstallerConfig.xml such as IsCustomerVisibleAtInstall = false

            foreach (InstallablePDU inspdu in m_installablePDUList)
            {
                // Covers critical PDUs, deselected ones and PDUs hidden from the customer, keeping
                // their original relative order. Contains compares by reference here because the
                // list is an ArrayList of objects.
                if (!finalListOfPDUsToInstall.Contains(inspdu))
                {
                    finalListOfPDUsToInstall.Add(inspdu);
                }
            }

            m_logger.LogInfo("In SetPDUsToInstall(), # items in *new* m_installablePDUList = " + finalListOfPDUsToInstall.Count, LogCat.Lifecycle);
            return finalListOfPDUsToInstall;
        }

        /// <summary>
        /// Applies after SetPDUsToInstall and overrides it. Every non-critical PDU ends up
        /// deselected, and the post-install selection is emptied, whatever the customer chose.
        /// </summary>
        private void HandleMinimumInstall()
        {
            // Don't install any of the optional features, but do install
            // Critical PDUs.  Clear the post-install feature lists since
            // they won't be included in minimum install.
            foreach (CustomerVisibleFeature cvf in PostInstallFeaturesAvailable)
            {
                cvf.IsSelected = false;
            }

            // The setter replaces the list object, so references to the old selected list obtained
            // earlier are left unchanged.
            PostInstallFeaturesSelected = new List<CustomerVisibleFeature>();
            foreach (InstallablePDU instPDU in m_installablePDUList)
            {
                if (!instPDU.IsCritical)
                {
                    instPDU.IsSelected = false;
                    m_logger.LogInfo("In HandleMinimumInstall(), deselecting non-critical PDU: " + instPDU.LocalizedName, LogCat.Lifecycle);
                }
                else
                {
                    m_logger.LogInfo("In HandleMinimumInstall(), critical PDU will be installed: " + instPDU.LocalizedName, LogCat.Lifecycle);
                }
            }
        }

        /// <summary>
        /// Only ever adds or sets selections; it never deselects. Because it runs after
        /// SetPDUsToInstall, a hidden dependency selected there also gets its post-install feature
        /// selected here.
        /// </summary>
        private void HandleRecommendedInstall()
        {
            m_logger.LogInfo("In HandleRecommendedInstall()", LogCat.Lifecycle);

            // Installables may have been configured as individually INVISIBLE on PostInstallFeatures screen as a 
            // dependency item only. However, as soon as customer checks one of the visible items, we need to install
            // the invisible items as well

            // Code below logically works as follows:
            // for each installable PDU
            //     if that installable is visible as PostInstall CVF
            //         and that installable is on our preselected list from earlier passes thru the config file
            //         get the postinstall CVF 
            //         set CVF.Selected = true;
            //         if CVF is not already part of Selected PostInstall list,
            //             clone it, and add it to selected PostInstall list
            //         endif
            //     endif
            // endfor

            foreach (InstallablePDU instPDU in m_installablePDUList)
            {
                if (instPDU.IsCustomerVisiblePostInstall)
                {
                    foreach (CustomerVisibleFeature postInstallCVF in PostInstallFeaturesAvailable)
                    {
                        if (instPDU.PDUName.Equals(postInstallCVF.Name))
                        {
                            if (instPDU.IsSelected)
                            {
                                postInstallCVF.IsSelected = true;
                                bool isInFeatureSelected = false;
                                //is CVF in postInstallFeaturesSelected
                                foreach (CustomerVisibleFeature selectedCVF in PostInstallFeaturesSelected)
                                {
                                    if (instPDU.PDUName.Equals(selectedCVF.Name))
                                    {
                                        selectedCVF.IsSelected = true;
                                        isInFeatureSelected = true;
                                        break;
                                    }
                                }
                                // A clone is added so that the selected list never shares an
                                // object with the available list.
                                if (!isInFeatureSelected)
                                {
                                    CustomerVisibleFeature cvfClone = postInstallCVF.Clone();
                                    PostInstallFeaturesSelected.Add(cvfClone);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops every entry flagged as a toolbar from both post-install lists.
        /// </summary>
        private void RemoveToolbarFromPostInstallFeatures()
        {
            PostInstallFeaturesAvailable.RemoveAll(IsAToolbar);
            PostInstallFeaturesSelected.RemoveAll(IsAToolbar);
        }

        private static bool IsAToolbar(CustomerVisibleFeature cvf)
        {
            if (cvf.IsToolbar)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Falls back to defaultString when the key is null or empty, or when the lookup returns
        /// nothing for it.
        /// </summary>
        private string GetLocStringIfAvailable(string key, string defaultString)
        {
            if (String.IsNullOrEmpty(key))
            {
                return defaultString;
            }

            string outputString = m_stringLookup.GetString(key);

            if (outputString.IsNull())
            {
                outputString = defaultString;
            }

            return outputString;
        }

        private void SubscribeToPDUEngineEvents(InstallPDUEngine instPDUEng)
        {
            instPDUEng.StatusEvent += OnStatusEvent;
        }

        private void UnSubscribeToPDUEngineEvents(InstallPDUEngine instPDUEng)
        {
            instPDUEng.StatusEvent -= OnStatusEvent;
        }

        /// <summary>
        /// Every event is forwarded, but only events carrying OK, Warning or NotOK advance a step
        /// counter. Any other status value is passed on without counting.
        /// </summary>
        private void OnStatusEvent(object sender, EventArgs eArgs)
        {
            // The cast assumes engines send StatusEventData; other EventArgs types would throw
            // InvalidCastException here.
            StatusEventData data = (StatusEventData)eArgs;

            if (data.CurrentStatus.Equals(ReturnStatusType.OK) ||
                data.CurrentStatus.Equals(ReturnStatusType.Warning) ||
                data.CurrentStatus.Equals(ReturnStatusType.NotOK))
            {
                UpdateStepCount(data.EventType);
            }

            PDUMgrFireStatusEvent(sender.ToString(), data);
        }

        /// <summary>
        /// Raises nothing when no one has subscribed to StatusEvent.
        /// </summary>
        private void PDUMgrFireStatusEvent(string sender, StatusEventData statusData)
        {
            if (StatusEvent != null)
            {
                StatusEvent(sender, statusData);
            }
        }

        /// <summary>
        /// Uses integer division, with a floor of 5 for a started phase and a ceiling of 100.
        /// Examples: 3 of 40 steps gives 7; 1 of 40 gives 2, which is raised to 5; 45 of 40 gives
        /// 112, which is capped at 100; a total of 0 steps gives 100.
        /// </summary>
        private int ComputePercentComplete(int stepsComplete, int numSteps)
        {
            int percentComplete = 5;
            int raw = numSteps > 0 ? (100 * stepsComplete) / numSteps : 100;

            if (raw > 100)
            {
                percentComplete = 100;
            }
            else if (raw > percentComplete)
            {
                percentComplete = raw;
            }

            return percentComplete;
        }

        /// <summary>
        /// Update the counter that keeps track of how far along in the current
        /// progress stage we are.
        /// </summary>
        /// <param name="eventType"> StatusEventType representing the current progress stage. </param>
        private void UpdateStepCount(StatusEventType eventType)
        {
            switch (eventType)
            {
                case StatusEventType.PrepareToInstall:
                    m_stepCountPrepareToInstall++;
                    break;
                case StatusEventType.InstallAction:
                    m_stepCountInstall++;
                    break;
                case StatusEventType.CleanupAction:
                    m_stepCountCleanup++;
                    break;
                case StatusEventType.UninstallAction:
                    m_stepCountUninstall++;
                    break;
                // PostInstall and Reconfig events are forwarded but counted nowhere, so those
                // phases have no percent getter.
                case StatusEventType.PostInstall:
                    break;
                case StatusEventType.Reconfig:
                    break;
            }
        }

        /// <summary>
        /// Called only for engines whose activation returned OK, so engines that are later removed
        /// never add to the totals.
        /// </summary>
        private void UpdateNumSteps(IPDUEngine engine)
        {
            m_numStepsPrepareToInstall += engine.NumStepsPrepareToInstall;
            m_numStepsInstall += engine.NumStepsInstall;

            m_numStepsCleanup += engine.NumStepsCleanup;
            m_numStepsUninstall += engine.NumStepsUninstall;
            m_logger.LogInfo("Num Steps  updated.  m_numStepsPrepareToInstall = " + m_numStepsPrepareToInstall, LogCat.Progress);
        }

        #endregion
    }
}
