/*
 * Contract for a manager of PDU install steps. It offers read-only status and progress, settable
 * feature and connection selections, and step methods that return ReturnStatusType. The file also
 * declares a parameterless SubscribeForCancel delegate type.
 */
using System;
using System.Collections.Generic;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;

namespace IXVEVO.InstallManager.CSI
{
    public delegate void SubscribeForCancel();
    public interface IPDUManager
    {
        bool IsInitialized { get; }
        bool IsRebootNeeded { get; }

        /// <summary>
        /// These three flags are set-only: callers can write them but cannot read them back through
        /// this contract.
        /// </summary>
        bool IsReConnect { set; }
        bool IsWirelessReConfig { set; }
        bool IsHWFirst { set; }

        bool IsMinimumInstall { get; set; }
        bool IsForcedMinimumInstall { get; set; }
        List<CustomerVisibleFeature> InstallFeaturesAvailable { get; set; }
        List<CustomerVisibleFeature> InstallFeaturesSelected { get; set; }
        List<CustomerVisibleFeature> PostInstallFeaturesAvailable { get; set; }
        List<CustomerVisibleFeature> PostInstallFeaturesSelected { get; set; }

        List<string> InstalledPDUs { get; }

        DeviceConnectionType ConnectionSelection { get; set; }
        Installer_NetworkPrinterPort PrinterPort { get; set; }
        Installer_NetworkPrinter NetworkPrinter { get; set; } 

        /// <summary>
        /// The driver model name and the printer friendly name are read-only to callers.
        /// </summary>
        string PrintDriverModelName { get; }
        string PrinterFriendlyName { get; }

        event EventHandler StatusEvent;

        /// <summary>
        /// Per-phase progress values, all read-only; unlike IInstallManager, this contract has no
        /// system-check, PnP or discovery percentages.
        /// </summary>
        int PrepareToInstallPercentComplete { get; }
        int InstallPercentComplete { get; }
        int CleanupPercentComplete { get; }
        int UninstallPercentComplete { get; }
        bool IncludeToolbar { get; set; }
        string USBPortName { get; set; }
        DeviceConnectionType CurrentConnection { get; set; }

        ReturnStatusType Initialize();
        ReturnStatusType PrepareToInstall();
        ReturnStatusType Install();
        /// <summary>
        /// FinishInstall returns void, so unlike the other steps it reports no ReturnStatusType.
        /// </summary>
        void FinishInstall();
        ReturnStatusType PostInstall();
        ReturnStatusType Cleanup();
        ReturnStatusType Uninstall();
        /// <summary>
        /// Takes the USB port name of the printer to remove, in contrast to UninstallPrintQueues,
        /// which takes no argument.
        /// </summary>
        ReturnStatusType UninstallUSBSOWPrinter(string portName);
        ReturnStatusType UninstallPrintQueues();

        void UpdateLocStrings();
    }
}
