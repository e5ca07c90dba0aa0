/*
 * Holds one feature's display and selection flags for the setup UI.
 */
namespace IXVEVO.CommonTypes.CSI
{
    /// <summary>
    /// A feature (PDU) as the setup UI shows it.
    /// </summary>
    public class CustomerVisibleFeature
    {
        public string Name { get; set; }
        public string LocalizedName { get; set; }
        public bool IsCritical { get; set; }
        public bool IsCustomerVisibleAtInstall { get; set; }
        public bool IsCustomerVisiblePostInstall { get; set; }
        public bool IsIndividuallySelectable { get; set; }
        public bool IsSelected { get; set; }
        public bool IsInternetComponent { get; set; }
        public bool IsToolbar { get; set; }
        public bool IsVisibleOnReconfig { get; set; }

        /// <summary>
        /// MemberwiseClone gives a shallow copy, which here is independent because every property
        /// is a string or bool; setting IsSelected on the clone leaves the original unchanged.
        /// </summary>
        public CustomerVisibleFeature Clone()
        {
            return (CustomerVisibleFeature)MemberwiseClone();
        }
    }
}
