/*
 * Keeps a record of an install in one XML file at a fixed path. CreateData writes a fresh
 * InstallData root with the connection, USB port and friendly name, plus an optional
 * NetworkPrinter child. Store reloads the file if it is there and sets three more root attributes,
 * so values written by CreateData survive a later Store. Exists and Delete work on the same path,
 * and each write or delete is logged.
 */
using System.IO;
using System.Xml.Linq;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;

namespace IXVEVO.InstallTools.CSI
{
    /// <summary>
    /// What was installed, kept in an XML file for reconfiguration and uninstall.
    /// </summary>
    public class InstallData : IInstallData
    {
        private readonly ILogger m_logger;
        /// <summary>
        /// Path of the XML file; every method reads or writes only this path.
        /// </summary>
        private readonly string m_file;

        public InstallData(ILogger logger, string file)
        {
            m_logger = logger;
            m_file = file;
        }

        public bool Exists()
        {
            return File.Exists(m_file);
        }

        /// <summary>
        /// Write a new file with the connection, the network printer, the USB port and the printer's friendly name.
        /// </summary>
        public void CreateData(DeviceConnectionType connection, Installer_NetworkPrinter networkPrinter, string usbPortName, string printerFriendlyName)
        {
            // Null strings become empty attributes, because an XAttribute cannot take a null
            // value; the connection is stored as its enum name.
            var root = new XElement("InstallData",
                new XAttribute("Connection", connection),
                new XAttribute("UsbPortName", usbPortName ?? string.Empty),
                new XAttribute("PrinterFriendlyName", printerFriendlyName ?? string.Empty));
            if (networkPrinter != null)
            {
                var printer = new XElement("NetworkPrinter",
                    new XAttribute("ModelName", networkPrinter.ModelName ?? string.Empty),
                    new XAttribute("IPv4Address", networkPrinter.IPv4Address ?? string.Empty),
                    new XAttribute("HostName", networkPrinter.HostName ?? string.Empty),
                    new XAttribute("HardwareAddress", networkPrinter.HardwareAddress ?? string.Empty),
                    new XAttribute("DomainName", networkPrinter.DomainName ?? string.Empty));
                // Each IPv6 address gets its own child element; a null list adds none.
                if (networkPrinter.IPv6Addresses != null)
                {
                    foreach (string address in networkPrinter.IPv6Addresses)
                    {
                        printer.Add(new XElement("IPv6Address", address));
                    }
                }
                root.Add(printer);
            }
            // Save overwrites any existing file, so attributes added by an earlier Store are lost.
            root.Save(m_file);
            m_logger.LogInfo("Install data written to " + m_file, LogCat.InstallManager);
        }

        /// <summary>
        /// Add or update the driver model name, port name and friendly name in the file.
        /// </summary>
        public void Store(string driverModelName, string portName, string friendlyName)
        {
            // SetAttributeValue adds or replaces the attribute, and a null value removes it.
            XElement root = Exists() ? XElement.Load(m_file) : new XElement("InstallData");
            root.SetAttributeValue("DriverModelName", driverModelName);
            root.SetAttributeValue("PortName", portName);
            root.SetAttributeValue("FriendlyName", friendlyName);
            root.Save(m_file);
            m_logger.LogInfo("Install data stored in " + m_file, LogCat.InstallManager);
        }

        public void Delete()
        {
            // File.Delete does not throw when the file is absent but its folder exists, so a
            // second call still logs.
            File.Delete(m_file);
            m_logger.LogInfo("Install data deleted: " + m_file, LogCat.InstallManager);
        }
    }
}
