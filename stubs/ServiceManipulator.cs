// Stand-in for Windows' service control manager (ServiceController): the services table is read from
// StandInDevices.xml and changed in memory only.
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Xml.Linq;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallTools.CSI
{
    public class ServiceManipulator : IServiceManipulator
    {
        private class StandInService
        {
            public bool Running;
            public ServiceStartMode StartMode;
        }

        private readonly ILogger m_logger;
        private readonly Dictionary<string, StandInService> m_services =
            new Dictionary<string, StandInService>(StringComparer.OrdinalIgnoreCase);

        public ServiceManipulator(ILogger logger, string devicesFile)
        {
            m_logger = logger;
            foreach (XElement service in XDocument.Load(devicesFile).Root.Elements("Service"))
            {
                m_services[(string)service.Attribute("Name")] = new StandInService
                {
                    Running = (bool?)service.Attribute("Running") ?? false,
                    StartMode = (ServiceStartMode)Enum.Parse(typeof(ServiceStartMode), (string)service.Attribute("StartMode") ?? "Manual")
                };
            }
        }

        public bool CheckForRunningService(string serviceName)
        {
            StandInService service = Find(serviceName);
            bool running = service != null && service.Running;
            m_logger.LogInfo(serviceName + " running: " + running, LogCat.InstallManager);
            return running;
        }

        public void MakeServiceAutomaticAndStarted(string serviceName)
        {
            StandInService service = Find(serviceName);
            if (service != null)
            {
                service.StartMode = ServiceStartMode.Automatic;
                service.Running = true;
                m_logger.LogInfo(serviceName + " is now automatic and started", LogCat.InstallManager);
            }
        }

        public void ModifyStartupMode(string serviceName, ServiceStartMode startMode)
        {
            StandInService service = Find(serviceName);
            if (service != null)
            {
                service.StartMode = startMode;
                m_logger.LogInfo(serviceName + " start mode: " + startMode, LogCat.InstallManager);
            }
        }

        /// <summary>
        /// This stub ignores the timeout and retries and stops the service at once;
        /// ServiceController's Stop only requests the stop, and callers wait with WaitForStatus.
        /// </summary>
        public void StopService(string serviceName, int timeoutSeconds, int retries)
        {
            StandInService service = Find(serviceName);
            if (service != null)
            {
                service.Running = false;
                m_logger.LogInfo(serviceName + " stopped", LogCat.InstallManager);
            }
        }

        /// <summary>
        /// An unknown name gives null and a warning in this stub, whereas ServiceController throws
        /// InvalidOperationException for a service that does not exist.
        /// </summary>
        private StandInService Find(string serviceName)
        {
            StandInService service;
            if (serviceName != null && m_services.TryGetValue(serviceName, out service))
            {
                return service;
            }
            m_logger.LogWarning("No service named " + serviceName, LogCat.InstallManager);
            return null;
        }
    }
}
