/*
 * Holds the data of a PDU. The base keeps the name and the type ID that an engine matches on, and
 * InstallablePDU adds the selection flags, actions and driver data that InstallPDUEngine reads in
 * each phase.
 */
using System.Collections.Generic;
using IXVEVO.InstallConfig.CSI;

namespace IXVEVO.PDUObjects.CSI
{
    /// <summary>
    /// A product deliverable unit: one installable piece of the product.
    /// </summary>
    public class PDU
    {
        public string PDUName { get; set; }
        public string PDUTypeID { get; set; }
    }

    public class InstallablePDU : PDU
    {
        public string LocalizationKey { get; set; }
        public string LocalizedName { get; set; }
        public bool IsCritical { get; set; }
        public bool IsCustomerVisibleAtInstall { get; set; }
        public bool IsCustomerVisiblePostInstall { get; set; }
        public bool IsIndividuallySelectable { get; set; }
        /// <summary>
        /// PrepareToInstall, Install, PostInstall and Cleanup skip unselected PDUs, but Uninstall
        /// still processes them.
        /// </summary>
        public bool IsSelected { get; set; }
        public bool IsInternetComponent { get; set; }
        public bool IsToolbar { get; set; }
        public List<string> DependentUponPDU { get; set; }

        public PDUEngineActionItem InstallAction { get; set; }
        public PDUEngineActionItem CleanupAction { get; set; }
        public PDUEngineActionItem UninstallAction { get; set; }
        public PDUEngineActionItem UninstallPrintQueueAction { get; set; }
        public List<PDUEngineActionItem> PostInstallActions { get; set; }

        /// <summary> The driver package INF staged in PrepareToInstall. </summary>
        public string DriverInf { get; set; }
        /// <summary>
        /// Fills {Model} in this PDU's install, post-install, cleanup and uninstall arguments.
        /// </summary>
        public string PrintDriverModelName { get; set; }
    }
}
