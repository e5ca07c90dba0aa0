/*
 * Client contract: open a channel, start or stop the marshaller under an event name, and run
 * driver package calls by INF name.
 */
namespace IXVEVO.InstallManager.CSI
{
    public interface IDIFxServiceClient
    {
        void CreateChannel();
        bool StartServiceMarshaller(string eventName);
        void ShutDownServiceMarshaller();

        string DIFxDriverPackageGetPath(string infName);
        int DIFxDriverPackagePreInstall(string infName);
        int DIFxDriverPackageUninstall(string infName);
    }
}
