/*
 * Data holders for the product, installation, navigation and help sections; InstallerConfig sets
 * their scalar properties from same-named XML attributes and attaches their lists from child
 * elements.
 */
using System.Collections.Generic;

namespace IXVEVO.CommonTypes.CSI
{
    public class ProductInformationData
    {
        public string InstanceID { get; set; }
        public bool SupportsSmartInstall { get; set; }
        public bool DocumentationOnlyInstall { get; set; }
        /// <summary>
        /// Filled from the Model children of ProductInfo in document order; an empty list, not
        /// null, when there are none.
        /// </summary>
        public List<ModelItem> Models { get; set; }
    }

    public class ModelItem
    {
        public string DeviceModelName { get; set; }
        /// <summary> "VID:PID", e.g. 03F0:1234. </summary>
        public string UsbID { get; set; }
    }

    public class InstallationInfoData
    {
        public string InstallerEventName { get; set; }
        /// <summary>
        /// Parsed as invariant-culture integers; an absent attribute leaves 0.
        /// </summary>
        public int ThreadTimeoutSeconds { get; set; }
        public int PrepareToInstallThreadTimeoutSeconds { get; set; }
        public int InstallThreadTimeoutSeconds { get; set; }
        public List<LaunchActionItem> HelpLaunchItems { get; set; }
    }

    public class NavigationPageItem
    {
        public string Name { get; set; }
        public string LocalizationKey { get; set; }
        /// <summary>
        /// Derived from LocalizationKey by UpdateLocStrings; null when the key is absent or found
        /// in neither locale.
        /// </summary>
        public string LocalizedName { get; set; }
    }

    public class LaunchActionItem
    {
        public string Name { get; set; }
        public string LocalizationKey { get; set; }
        /// <summary>
        /// Derived from LocalizationKey in the same way as the navigation page name.
        /// </summary>
        public string LocalizedName { get; set; }
        /// <summary> What the UI opens. </summary>
        public string Target { get; set; }
    }
}
