using System;
using System.Collections.Generic;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.InstallManager.CSI;

namespace IXVEVO.PDUObjects.CSI
{
    public abstract class PDUEngine : IPDUEngine
    {
        public string PDUEngineName { get; set; }
        public string PDUTypeID { get; set; }
        public string DateCode { get; set; }
        public List<PDU> PDUList { get; protected set; }
        public abstract List<string> InstalledPDUs { get; }
        public int NumStepsPrepareToInstall { get; protected set; }
        public int NumStepsInstall { get; protected set; }
        public int NumStepsCleanup { get; protected set; }
        public int NumStepsUninstall { get; protected set; }
        public abstract ReturnStatusType ActivatePDUsForThisEngine();
    }

    public class InstallPDUEngine : PDUEngine
    {
        public event EventHandler StatusEvent;

        public InstallPDUEngine(ILogger logger, IInstallerConfig installerConfig, IDIFxServiceClient difxServiceClient)
        {
            throw new NotImplementedException();
        }

        public bool IsRebootNeeded { get; private set; }
        public bool IsReConnect { get; set; }
        public bool IsWirelessReConfig { get; set; }
        public bool IsHWFirst { get; set; }
        public bool IncludeToolbar { get; private set; }
        public Installer_NetworkPrinterPort PrinterPort { get; set; }
        public Installer_NetworkPrinter NetworkPrinter { get; set; }
        public DeviceConnectionType ConnectionType { get; set; }
        public DeviceConnectionType CurrentConnection { get; set; }
        public string USBPortName { get; set; }
        public string PrintDriverModelName { get { throw new NotImplementedException(); } }
        public string PrinterFriendlyName { get; set; }
        public override List<string> InstalledPDUs { get { throw new NotImplementedException(); } }

        public override ReturnStatusType ActivatePDUsForThisEngine() { throw new NotImplementedException(); }
        public ReturnStatusType PrepareToInstall() { throw new NotImplementedException(); }
        public ReturnStatusType Install(Installer_NetworkPrinterPort printerPort, bool critical) { throw new NotImplementedException(); }
        public ReturnStatusType PostInstall() { throw new NotImplementedException(); }
        public ReturnStatusType Cleanup() { throw new NotImplementedException(); }
        public ReturnStatusType Uninstall() { throw new NotImplementedException(); }
        public ReturnStatusType UninstallPrintQueues(string printDriverModelName) { throw new NotImplementedException(); }
        public ReturnStatusType UninstallUSBSOWPrinter(string printDriverModelName, string portName) { throw new NotImplementedException(); }
    }
}
