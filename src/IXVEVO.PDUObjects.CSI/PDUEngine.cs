/*
 * Shared shape of a PDU engine: its name, its type ID, the PDU list and the step count for each
 * phase, which subclasses set in ActivatePDUsForThisEngine through protected setters.
 */
using System.Collections.Generic;
using IXVEVO.CommonTypes.CSI;

namespace IXVEVO.PDUObjects.CSI
{
    /// <summary>
    /// Base of the engines that PDUEngineProvider resolves from the config's PDUEngineItems.
    /// </summary>
    public abstract class PDUEngine : IPDUEngine
    {
        public string PDUEngineName { get; set; }
        public string PDUTypeID { get; set; }
        public string DateCode { get; set; }

        public List<PDU> PDUList { get; protected set; }
        /// <summary>
        /// Abstract, so each engine supplies its own list of installed PDU names.
        /// </summary>
        public abstract List<string> InstalledPDUs { get; }

        public int NumStepsPrepareToInstall { get; protected set; }
        public int NumStepsInstall { get; protected set; }
        public int NumStepsCleanup { get; protected set; }
        public int NumStepsUninstall { get; protected set; }

        public abstract ReturnStatusType ActivatePDUsForThisEngine();
    }
}
