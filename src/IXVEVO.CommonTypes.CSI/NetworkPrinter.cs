/*
 * Data carriers for a network printer's addresses and names, and for a printer port name with its
 * host address.
 */
using System.Collections.Generic;

namespace IXVEVO.CommonTypes.CSI
{
    public class Installer_NetworkPrinter
    {
        public string ModelName { get; set; }
        public string IPv4Address { get; set; }
        /// <summary>
        /// A list, where IPv4Address holds a single value.
        /// </summary>
        public List<string> IPv6Addresses { get; set; }
        public string HostName { get; set; }
        public string HardwareAddress { get; set; }
        public string DomainName { get; set; }
    }

    public class Installer_NetworkPrinterPort
    {
        public string PortName { get; set; }
        public string HostAddress { get; set; }
    }
}
