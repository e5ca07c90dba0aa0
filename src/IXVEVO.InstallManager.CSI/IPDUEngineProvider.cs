/*
 * Contract that returns all PDU engines as one list.
 */
using System.Collections.Generic;
using IXVEVO.PDUObjects.CSI;

namespace IXVEVO.InstallManager.CSI
{
    public interface IPDUEngineProvider
    {
        List<IPDUEngine> ResolveAll();
    }
}
