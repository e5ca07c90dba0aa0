// Stand-in for the smart-install device switch (the driver that flips a printer showing itself as a
// CD-ROM with its installer into a printer): the USB printer of StandInDevices.xml, changed in memory.
using System;
using System.Linq;
using System.Xml.Linq;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallTools.CSI
{
    public class DeviceSwitchMarshaller : IDeviceSwitchMarshaller
    {
        private readonly ILogger m_logger;
        private readonly string m_usbID;
        private bool m_isInSmartInstallMode;

        public DeviceSwitchMarshaller(ILogger logger, string devicesFile)
        {
            m_logger = logger;
            XElement printer = XDocument.Load(devicesFile).Root.Element("UsbPrinter");
            if (printer != null)
            {
                m_usbID = (string)printer.Attribute("UsbID");
                m_isInSmartInstallMode = (bool?)printer.Attribute("SmartInstallMode") ?? false;
            }
        }

        public bool IsSmartInstallDeviceConnected(string vidPids)
        {
            bool connected = m_isInSmartInstallMode && Matches(vidPids);
            m_logger.LogInfo("Smart install device for " + vidPids + ": " + connected, LogCat.InstallManager);
            return connected;
        }

        public bool SwitchConnectedSmartInstallDevice(string vidPids)
        {
            if (!IsSmartInstallDeviceConnected(vidPids))
            {
                return false;
            }
            m_isInSmartInstallMode = false;
            m_logger.LogInfo("Switched " + m_usbID + " out of smart install mode", LogCat.InstallManager);
            return true;
        }

        private bool Matches(string vidPids)
        {
            return m_usbID != null && (vidPids ?? "").Split('|')
                .Any(vidPid => string.Equals(vidPid.Trim(), m_usbID, StringComparison.OrdinalIgnoreCase));
        }
    }
}
