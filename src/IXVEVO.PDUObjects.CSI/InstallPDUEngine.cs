/*
 * Runs the install phases for the PDUs of one type ID. ActivatePDUsForThisEngine must come first,
 * because it fills PDUList and the step counts. Each phase passes a filter and a per-PDU action to
 * RunStep, which combines their statuses so that NotOK outranks Warning and Warning outranks OK.
 * Install records the names of the PDUs whose action succeeded, Uninstall removes them, and
 * PrintDriverModelName reads that shared list. An action that exits with the reboot code sets
 * IsRebootNeeded, and nothing here clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.InstallManager.CSI;

namespace IXVEVO.PDUObjects.CSI
{
    /// <summary>
    /// Installs the PDUs of one PDUTypeID: stages their driver packages through the service marshaller
    /// and runs their actions as processes from the installer folder (the current directory).
    /// Each PDU handled in a step raises one StatusEvent of that step's type.
    /// </summary>
    public class InstallPDUEngine : PDUEngine
    {
        private const int m_rebootRequiredExitCode = 3010;

        private readonly ILogger m_logger;
        private readonly IInstallerConfig m_installerConfig;
        private readonly IDIFxServiceClient m_difxServiceClient;
        /// <summary>
        /// Names of the PDUs this instance has installed, with no duplicates; only Install adds
        /// names and only Uninstall removes them.
        /// </summary>
        private readonly List<string> m_installedPDUs = new List<string>();
        private string m_printerFriendlyName;

        /// <summary>
        /// Raised once for each PDU a step takes, carrying the step type, the PDU name and that
        /// PDU's own status; with no subscriber, nothing is raised.
        /// </summary>
        public event EventHandler StatusEvent;

        public InstallPDUEngine(ILogger logger, IInstallerConfig installerConfig, IDIFxServiceClient difxServiceClient)
        {
            m_logger = logger;
            m_installerConfig = installerConfig;
            m_difxServiceClient = difxServiceClient;
            // Stays empty until ActivatePDUsForThisEngine replaces it, so a step run before that
            // does nothing and returns OK.
            PDUList = new List<PDU>();
        }

        /// <summary>
        /// Stays true once any action has returned the reboot code.
        /// </summary>
        public bool IsRebootNeeded { get; private set; }
        /// <summary>
        /// When this or IsWirelessReConfig is set, PostInstall runs only actions that are visible
        /// on reconfig.
        /// </summary>
        public bool IsReConnect { get; set; }
        public bool IsWirelessReConfig { get; set; }
        public bool IsHWFirst { get; set; }
        public bool IncludeToolbar { get; private set; }

        public Installer_NetworkPrinterPort PrinterPort { get; set; }
        public Installer_NetworkPrinter NetworkPrinter { get; set; }
        /// <summary>
        /// Fills {Connection} only in install actions; all other steps use CurrentConnection.
        /// </summary>
        public DeviceConnectionType ConnectionType { get; set; }
        public DeviceConnectionType CurrentConnection { get; set; }
        /// <summary>
        /// Fills {Port} in post-install, cleanup and uninstall actions; Install uses the port
        /// passed to it instead.
        /// </summary>
        public string USBPortName { get; set; }

        public override List<string> InstalledPDUs
        {
            get { return m_installedPDUs; }
        }

        /// <summary>
        /// The driver model of an installed PDU that names one.
        /// </summary>
        public string PrintDriverModelName
        {
            get
            {
                // Walks PDUList in order and returns the first installed PDU that names a model.
                // For example, if installed A has no model and installed B has "X", the result is
                // "X"; with no such PDU the result is null.
                foreach (InstallablePDU pdu in PDUList)
                {
                    if (m_installedPDUs.Contains(pdu.PDUName) && !string.IsNullOrEmpty(pdu.PrintDriverModelName))
                    {
                        return pdu.PrintDriverModelName;
                    }
                }
                return null;
            }
        }

        public string PrinterFriendlyName
        {
            get { return m_printerFriendlyName ?? PrintDriverModelName; }
            set { m_printerFriendlyName = value; }
        }

        public override ReturnStatusType ActivatePDUsForThisEngine()
        {
            // Starts from a fresh list, so calling this again does not add the same PDUs twice.
            PDUList = new List<PDU>();
            foreach (InstallablePDU pdu in m_installerConfig.PDUItems)
            {
                if (pdu.PDUTypeID == PDUTypeID)
                {
                    PDUList.Add(pdu);
                }
            }

            m_logger.LogInfo(PDUEngineName + " activated " + PDUList.Count + " PDUs of type " + PDUTypeID, LogCat.Startup);
            // With no PDUs, the step counts keep their earlier values (zero on a new engine).
            if (PDUList.Count == 0)
            {
                return ReturnStatusType.Warning;
            }

            // One step per PDU in each phase. For example, 3 PDUs give 3 in every count, although
            // a filtered phase such as Install may fire fewer events in one call.
            NumStepsPrepareToInstall = PDUList.Count;
            NumStepsInstall = PDUList.Count;
            NumStepsCleanup = PDUList.Count;
            NumStepsUninstall = PDUList.Count;
            return ReturnStatusType.OK;
        }

        public ReturnStatusType PrepareToInstall()
        {
            // Reset before the step, so the flag reflects only the PDUs selected now.
            IncludeToolbar = false;
            // Every PDU is taken, so an unselected PDU still fires an OK event.
            return RunStep(StatusEventType.PrepareToInstall, pdu => true, pdu =>
            {
                if (!pdu.IsSelected)
                {
                    return ReturnStatusType.OK;
                }
                IncludeToolbar |= pdu.IsToolbar;
                if (string.IsNullOrEmpty(pdu.DriverInf))
                {
                    return ReturnStatusType.OK;
                }
                // The INF path is made absolute against the current directory before the package
                // is staged; any nonzero result is NotOK.
                int result = m_difxServiceClient.DIFxDriverPackagePreInstall(Path.GetFullPath(pdu.DriverInf));
                return result == 0 ? ReturnStatusType.OK : ReturnStatusType.NotOK;
            });
        }

        /// <summary>
        /// Install the selected PDUs whose IsCritical equals critical.
        /// </summary>
        public ReturnStatusType Install(Installer_NetworkPrinterPort printerPort, bool critical)
        {
            string portName = printerPort == null ? null : printerPort.PortName;
            // Only PDUs of the given criticality are visited, so covering every PDU takes one call
            // with true and one with false.
            return RunStep(StatusEventType.InstallAction, pdu => pdu.IsCritical == critical, pdu =>
            {
                if (!pdu.IsSelected || pdu.InstallAction == null)
                {
                    return ReturnStatusType.OK;
                }
                ReturnStatusType status = RunAction(pdu.InstallAction, portName, pdu.PrintDriverModelName, ConnectionType);
                // Only a successful action records the PDU, and the Contains check stops a
                // repeated install from adding a duplicate name.
                if (status == ReturnStatusType.OK && !m_installedPDUs.Contains(pdu.PDUName))
                {
                    m_installedPDUs.Add(pdu.PDUName);
                }
                return status;
            });
        }

        /// <summary>
        /// Run the post install actions of the selected post install PDUs; on a reconnect or a
        /// wireless reconfiguration only those visible on reconfig.
        /// </summary>
        public ReturnStatusType PostInstall()
        {
            // The filter drops unselected PDUs and those with no post-install list, so they fire
            // no event, unlike in Cleanup.
            return RunStep(StatusEventType.PostInstall,
                           pdu => pdu.IsCustomerVisiblePostInstall && pdu.IsSelected && pdu.PostInstallActions != null, pdu =>
            {
                ReturnStatusType status = ReturnStatusType.OK;
                foreach (PDUEngineActionItem action in pdu.PostInstallActions)
                {
                    // An action runs when it is visible on reconfig or when neither reconnect nor
                    // wireless reconfig is set. For example, on a reconnect an action with
                    // VisibleOnReconfig false is skipped.
                    if (action.VisibleOnReconfig || !(IsReConnect || IsWirelessReConfig))
                    {
                        status = Worst(status, RunAction(action, USBPortName, pdu.PrintDriverModelName, CurrentConnection));
                    }
                }
                return status;
            });
        }

        public ReturnStatusType Cleanup()
        {
            return RunStep(StatusEventType.CleanupAction, pdu => true, pdu =>
                pdu.IsSelected && pdu.CleanupAction != null
                    ? RunAction(pdu.CleanupAction, USBPortName, pdu.PrintDriverModelName, CurrentConnection)
                    : ReturnStatusType.OK);
        }

        /// <summary>
        /// Run the uninstall actions and remove the staged driver packages of every PDU.
        /// </summary>
        public ReturnStatusType Uninstall()
        {
            // IsSelected is not checked here, so every PDU of the engine is processed.
            return RunStep(StatusEventType.UninstallAction, pdu => true, pdu =>
            {
                ReturnStatusType status = ReturnStatusType.OK;
                if (pdu.UninstallAction != null)
                {
                    status = RunAction(pdu.UninstallAction, USBPortName, pdu.PrintDriverModelName, CurrentConnection);
                }
                // The driver package is removed even if the uninstall action failed, and the worse
                // of the two results is reported.
                if (!string.IsNullOrEmpty(pdu.DriverInf))
                {
                    int result = m_difxServiceClient.DIFxDriverPackageUninstall(Path.GetFullPath(pdu.DriverInf));
                    status = Worst(status, result == 0 ? ReturnStatusType.OK : ReturnStatusType.NotOK);
                }
                // The name is removed whatever the status, so a failed uninstall still drops the
                // PDU from InstalledPDUs.
                m_installedPDUs.Remove(pdu.PDUName);
                return status;
            });
        }

        public ReturnStatusType UninstallPrintQueues(string printDriverModelName)
        {
            return RunUninstallPrintQueueActions(printDriverModelName, null);
        }

        public ReturnStatusType UninstallUSBSOWPrinter(string printDriverModelName, string portName)
        {
            return RunUninstallPrintQueueActions(printDriverModelName, portName);
        }

        /// <summary>
        /// Warning when no PDU of this engine has an UninstallPrintQueueAction.
        /// </summary>
        private ReturnStatusType RunUninstallPrintQueueActions(string printDriverModelName, string portName)
        {
            bool anyAction = false;
            ReturnStatusType status = ReturnStatusType.OK;
            foreach (InstallablePDU pdu in PDUList)
            {
                if (pdu.UninstallPrintQueueAction != null)
                {
                    anyAction = true;
                    // Each action uses the caller's model and port, not the PDU's own, and runs
                    // outside RunStep, so no StatusEvent is fired.
                    status = Worst(status, RunAction(pdu.UninstallPrintQueueAction, portName, printDriverModelName, CurrentConnection));
                }
            }
            // For example, two actions that return OK and NotOK give NotOK.
            return anyAction ? status : ReturnStatusType.Warning;
        }

        /// <summary>
        /// Run an action with {Port}, {Model} and {Connection} replaced in its arguments.
        /// Exit code 0 is OK, 3010 is OK and asks for a reboot, anything else is NotOK.
        /// </summary>
        private ReturnStatusType RunAction(PDUEngineActionItem action, string port, string model, DeviceConnectionType connection)
        {
            // Placeholders are replaced literally and case-sensitively. For example, "/p {Port} /m
            // {Model}" with port USB001 and a null model becomes "/p USB001 /m ".
            string arguments = (action.Arguments ?? string.Empty)
                .Replace("{Port}", port ?? string.Empty)
                .Replace("{Model}", model ?? string.Empty)
                .Replace("{Connection}", connection.ToString());
            // The file is resolved against the current directory, which is also the working
            // directory; without the shell it must be an executable.
            var startInfo = new ProcessStartInfo(Path.GetFullPath(action.FileName), arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = Environment.CurrentDirectory
            };

            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    // Waits with no timeout, so a hanging action blocks the whole step.
                    process.WaitForExit();
                    m_logger.LogInfo(action.FileName + " " + arguments + " exited with " + process.ExitCode, LogCat.Install);
                    if (process.ExitCode == m_rebootRequiredExitCode)
                    {
                        IsRebootNeeded = true;
                        return ReturnStatusType.OK;
                    }
                    return process.ExitCode == 0 ? ReturnStatusType.OK : ReturnStatusType.NotOK;
                }
            }
            catch (Win32Exception ex)
            {
                // A start failure, such as a missing file, arrives as Win32Exception and becomes
                // NotOK; other exceptions propagate.
                m_logger.LogError("Could not run " + action.FileName + ": " + ex.Message, LogCat.Install);
                return ReturnStatusType.NotOK;
            }
        }

        /// <summary>
        /// Run a step over the PDUs it takes, raising a StatusEvent of eventType for each; the worst status wins.
        /// </summary>
        private ReturnStatusType RunStep(StatusEventType eventType, Func<InstallablePDU, bool> takes, Func<InstallablePDU, ReturnStatusType> step)
        {
            ReturnStatusType status = ReturnStatusType.OK;
            foreach (InstallablePDU pdu in PDUList)
            {
                if (takes(pdu))
                {
                    // The event gets this PDU's own status, not the combined status so far.
                    ReturnStatusType pduStatus = step(pdu);
                    status = Worst(status, pduStatus);
                    FireStatusEvent(eventType, pdu, pduStatus);
                }
            }
            return status;
        }

        private static ReturnStatusType Worst(ReturnStatusType first, ReturnStatusType second)
        {
            if (first == ReturnStatusType.NotOK || second == ReturnStatusType.NotOK)
            {
                return ReturnStatusType.NotOK;
            }
            if (first == ReturnStatusType.Warning || second == ReturnStatusType.Warning)
            {
                return ReturnStatusType.Warning;
            }
            return ReturnStatusType.OK;
        }

        private void FireStatusEvent(StatusEventType eventType, InstallablePDU pdu, ReturnStatusType status)
        {
            if (StatusEvent != null)
            {
                StatusEvent(this, new StatusEventData(eventType, pdu.PDUName, status, false, string.Empty, string.Empty, 0, 0, 0));
            }
        }
    }
}
