/*
 * Defines the WCF service contract for driver package calls made over a channel. The three driver
 * operations declare ExceptionDetail faults, so service-side exceptions can reach the client as
 * typed faults; ShutdownService and CheckStatus declare none.
 */
using System.ServiceModel;


namespace IXVEVO.InstallManager.CSI
{
    [ServiceContract]
    public interface IDIFxServiceMarshaller
    {
        [OperationContract]
        [FaultContract(typeof(ExceptionDetail))]
        string DIFxServiceDriverPackageGetPath(string infName);

        [OperationContract]
        [FaultContract(typeof(ExceptionDetail))]
        int DIFxServiceDriverPackagePreInstall(string infName);

        [OperationContract]
        [FaultContract(typeof(ExceptionDetail))]
        int DIFxServiceDriverPackageUninstall(string infName);

        [OperationContract]
        void ShutdownService();

        [OperationContract]
        bool CheckStatus();   
    }

    public interface IDIFxServiceMarshallerChannel : IDIFxServiceMarshaller, IClientChannel
    {
    }
}
