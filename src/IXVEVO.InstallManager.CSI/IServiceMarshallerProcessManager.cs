/*
 * Contract to start, stop and check the service marshaller process, and to report that its channel
 * works.
 */
namespace IXVEVO.InstallManager.CSI
{
    public interface IServiceMarshallerProcessManager
    {
        void ShutDownService();
        bool StartService(string eventName);
        bool IsRunning();
        void ReportChannelOk();
    }
}
