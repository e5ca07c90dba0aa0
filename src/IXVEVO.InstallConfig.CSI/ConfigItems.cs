/*
 * Records read from InstallerConfig.xml by InstallerConfig's reflective reader, one attribute per
 * property; SystemCheckConditions instead holds references into the SystemConditionItems list,
 * chosen by Name.
 */
using System.Collections.Generic;
using IXVEVO.CommonTypes.CSI;

namespace IXVEVO.InstallConfig.CSI
{
    public class PDUEngineItem
    {
        public string Name { get; set; }
        public string ClassName { get; set; }
        public string PDUTypeID { get; set; }
        public string DateCode { get; set; }
    }

    public class ConnectionItem
    {
        /// <summary>
        /// Parsed with Enum.Parse, so the attribute must spell a DeviceConnectionType member
        /// exactly, such as "USB".
        /// </summary>
        public DeviceConnectionType ConnectionType { get; set; }
    }

    public class SystemConditionItem
    {
        /// <summary>
        /// The key the check lists refer to; a reference resolves to the first item with an equal,
        /// case-sensitive Name.
        /// </summary>
        public string Name { get; set; }
        /// <summary> A PlatformID name; null matches any platform. </summary>
        public string Platform { get; set; }
        public string MinOSVersion { get; set; }
        /// <summary> Null means no upper bound. </summary>
        public string MaxOSVersion { get; set; }
    }

    public class SystemCheckConditions
    {
        public List<SystemConditionItem> BlockCondtions { get; set; }
        public List<SystemConditionItem> SupportedConditions { get; set; }
        public List<SystemConditionItem> MinimumOnlyConditions { get; set; }
    }

    public class PDUEngineActionItem
    {
        public string FileName { get; set; }
        public string Arguments { get; set; }
        /// <summary>
        /// Converted through Convert.ChangeType, so "true" or "False" parse but "1" throws.
        /// </summary>
        public bool VisibleOnReconfig { get; set; }
    }
}
