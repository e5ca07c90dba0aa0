using System.Collections.Generic;
using IXVEVO.CommonTypes.CSI;

namespace IXVEVO.PDUObjects.CSI
{
    public interface IPDUEngine
    {
        string PDUEngineName { get; set; }
        string PDUTypeID { get; set; }
        string DateCode { get; set; }

        List<PDU> PDUList { get; }
        List<string> InstalledPDUs { get; }

        int NumStepsPrepareToInstall { get; }
        int NumStepsInstall { get; }
        int NumStepsCleanup { get; }
        int NumStepsUninstall { get; }

        /// <summary>
        /// Take this engine's PDUs from the config by PDUTypeID; Warning when there are none.
        /// </summary>
        ReturnStatusType ActivatePDUsForThisEngine();
    }
}
