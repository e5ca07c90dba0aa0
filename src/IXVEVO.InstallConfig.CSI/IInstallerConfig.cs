using System.Collections.Generic;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.PDUObjects.CSI;

namespace IXVEVO.InstallConfig.CSI
{
    public interface IInstallerConfig
    {
        ProductInformationData ProductInfo { get; }
        InstallationInfoData InstallationInfo { get; }
        List<NavigationPageItem> NavPageItems { get; }
        List<PDUEngineItem> PDUEngineItems { get; }
        /// <summary> The PDUs of every engine; each engine takes those of its PDUTypeID. </summary>
        List<InstallablePDU> PDUItems { get; }
        List<ConnectionItem> ConnectionItems { get; }
        List<SystemConditionItem> SystemConditionItems { get; }
        SystemCheckConditions SystemCheckConditions { get; }
        /// <summary> Set when a listed file is missing or its MD5 differs; else null. </summary>
        string ValidationErrorMessage { get; }
        void UpdateLocStrings();
    }
}
