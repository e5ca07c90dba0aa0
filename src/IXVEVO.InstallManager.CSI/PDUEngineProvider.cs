/*
 * Builds the list of PDU engines from the installer configuration. For each configured item it
 * resolves an IPDUEngine from the DI container by class name, then copies the item's name, type ID
 * and date code onto that engine. The returned list follows configuration order.
 */
using System;
using System.Collections.Generic;
using IXVEVO.CommonTools.CSI;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.PDUObjects.CSI;

namespace IXVEVO.InstallManager.CSI
{
    public class PDUEngineProvider : IPDUEngineProvider
    {
        private ILogger m_logger;
        private IDIContainer m_diContainer;
        private IInstallerConfig m_installerConfig;

        public PDUEngineProvider(ILogger logger, IDIContainer diContainer, IInstallerConfig installerConfig)
        {
            m_logger = logger;
            m_diContainer = diContainer;
            m_installerConfig = installerConfig;
        }

        public List<IPDUEngine> ResolveAll()
        {
            List<IPDUEngine> engines = new List<IPDUEngine>();
            try
            {
                // A null item list is not an error; it yields an empty list.
                if (m_installerConfig.PDUEngineItems != null)
                {
                    foreach (PDUEngineItem pduEngine in m_installerConfig.PDUEngineItems)
                    {
                        // Resolution is keyed by the item's ClassName; the properties set below
                        // overwrite whatever the resolved engine held.
                        IPDUEngine engine = m_diContainer.Resolve<IPDUEngine>(pduEngine.ClassName);
                        engine.PDUEngineName = pduEngine.Name;
                        engine.PDUTypeID = pduEngine.PDUTypeID;
                        engine.DateCode = pduEngine.DateCode;
                        engines.Add(engine);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether in resolving or in setting properties, is logged and yields
                // an empty list, so engines resolved before the failure are discarded. Callers
                // cannot tell this result from an empty configuration.
                m_logger.LogError(ex, LogCat.INSTALL);
                return new List<IPDUEngine>();
            }
            return engines;
        }
    }
}
