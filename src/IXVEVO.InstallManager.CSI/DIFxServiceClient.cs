/*
 * Calls driver-package operations in a separate marshaller process over a WCF named pipe,
 * restarting that process and rebuilding the pipe when it stops answering. StartServiceMarshaller
 * launches the process through the injected process manager, remembers the event name for later
 * restarts and builds the channel, so it must run before any operation. Each public DIFx call
 * first runs FixChannel, which polls CheckStatus and replaces a faulted proxy. If that fails, the
 * call restarts the marshaller and checks once more before calling the proxy.
 * ShutDownServiceMarshaller asks the process to stop over the pipe, then stops it through the
 * process manager.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallManager.CSI
{
  public class DIFxServiceClient : IDIFxServiceClient
  {
    private ILogger m_logger;
    private IServiceMarshallerProcessManager m_serviceMarshallerProcessManager;
    private IDIFxServiceMarshallerChannel m_difxServiceProxy;
    private ChannelFactory<IDIFxServiceMarshallerChannel> m_difxServicePipeFactory;
    private string m_eventName;
    /// <summary>
    /// Operation timeout applied to every proxy this class creates: eight minutes per call.
    /// </summary>
    TimeSpan m_timeOut = new TimeSpan(0, 8, 0);
    /// <summary>
    /// Number of one-second waits FixChannel allows. With 40, a marshaller that never answers is
    /// given up on after the 41st failed status check, roughly 41 seconds of sleeping.
    /// </summary>
    private int m_channelRetryTimeout = 40;
    
    public DIFxServiceClient(ILogger logger, IServiceMarshallerProcessManager serviceMarshallerProcessManager)
    {
      m_logger = logger;
      m_serviceMarshallerProcessManager = serviceMarshallerProcessManager;

    }

    public bool StartServiceMarshaller(string eventName)
    {
      // Stored so the DIFx calls can restart the marshaller with the same event name.
      m_eventName = eventName;
      bool ret_code = false;
      
      if(m_serviceMarshallerProcessManager.StartService(m_eventName))
      {
        ret_code = true;
        m_logger.LogInfo("Started ServiceMarshaller", LogCat.INSTALLDRIVERS);
      }
      else
      {
        m_logger.LogError("ServiceMarshaller Did not start. requesting shutdown", LogCat.INSTALLDRIVERS);
        // After a failed start, the process is shut down and started once more, and the method
        // returns the outcome of that second attempt.
        m_serviceMarshallerProcessManager.ShutDownService();
        ret_code = m_serviceMarshallerProcessManager.StartService(m_eventName);
        m_logger.LogError("ServiceMarshaller restarting returned: " + ret_code, LogCat.INSTALLDRIVERS);
      }
      // The channel is rebuilt whether or not the start succeeded.
      CreateChannel();
      return ret_code;
    }

    public void ShutDownServiceMarshaller()
    {
      ShutdownProxyService();
      m_serviceMarshallerProcessManager.ShutDownService();
    }
    
    #region PIPE WORKER METHODS

    private bool FixChannel()
    {
      int numretries;
      // A stopped process cannot answer, so polling is skipped and the caller decides whether to
      // restart it.
      bool ret_code = m_serviceMarshallerProcessManager.IsRunning();
      if (!ret_code)
      {
        m_logger.LogWarning("ServiceMarshaller is Not Running.", LogCat.INSTALLDRIVERS);
        return false;
      }

      numretries = 0;
      // On each failed check the loop waits a second. Once numretries reaches
      // m_channelRetryTimeout, it shuts the process down and returns false; otherwise it counts
      // the retry and replaces a faulted proxy.
      while(!CheckStatus())
      {
        m_logger.LogInfo("ServiceMarshaller did not respond", LogCat.INSTALLDRIVERS);
        Thread.Sleep(1000);
        if(numretries >= m_channelRetryTimeout)
        {
          m_serviceMarshallerProcessManager.ShutDownService();
          return false;
        }
        numretries += 1;
        //try to recover pipe
        if(m_difxServiceProxy.State == CommunicationState.Faulted)
        {
          m_logger.LogInfo("Oops, channel is faulted, recreating", LogCat.INSTALLDRIVERS);
          m_difxServiceProxy.Abort();
          m_difxServiceProxy = m_difxServicePipeFactory.CreateChannel();
          m_difxServiceProxy.OperationTimeout = m_timeOut;
          m_logger.LogInfo("Channel is fixed", LogCat.INSTALLDRIVERS);
        }
      }
      m_logger.LogInfo("Channel appears to be ok", LogCat.INSTALLDRIVERS);
      m_serviceMarshallerProcessManager.ReportChannelOk();
      return true;
    }

    public void CreateChannel()
    {
      // Streamed transfer mode sends message bodies as streams over the pipe instead of buffering
      // them whole.
      var binding = new NetNamedPipeBinding { TransferMode = TransferMode.Streamed };
      // Aborting the previous factory also ends any channels it created; on the first call the
      // field is null and nothing happens.
      m_difxServicePipeFactory?.Abort();
      m_difxServicePipeFactory = new ChannelFactory<IDIFxServiceMarshallerChannel>(binding,
                                                          new EndpointAddress("net.pipe://localhost/DIFxService"));

      m_logger.LogInfo("Creating Channel", LogCat.INSTALLDRIVERS);
      m_difxServiceProxy = m_difxServicePipeFactory.CreateChannel();
      m_difxServiceProxy.OperationTimeout = m_timeOut;
    }

    private void ShutdownProxyService()
    {
      // FixChannel may itself stop the process after its retries run out, in which case nothing is
      // left to notify and the method returns.
      if(!FixChannel())
      {
        //no pipe or process available
        m_logger.LogInfo("Channel not available, we are probably shutting down or shut down - returning", LogCat.INSTALLDRIVERS);
        return;
      }

      m_logger.LogInfo("Sending shutdown to Proxy Service", LogCat.INSTALLDRIVERS);
      m_logger.LogInfo("Shuting down Service", LogCat.INSTALLDRIVERS);
      try
      {
        // The shutdown request goes over the pipe before the proxy and factory are closed. Only a
        // faulted-channel error is caught, and then the factory is aborted instead of closed.
        m_difxServiceProxy.ShutdownService();
        m_logger.LogInfo("Shutdown Sent", LogCat.INSTALLDRIVERS);
        m_difxServiceProxy.Close();
        m_difxServicePipeFactory.Close();
      }
      catch(CommunicationObjectFaultedException ex)
      {
        m_logger.LogError("pipe is faulted: " + ex.Message, LogCat.INSTALLDRIVERS);
        m_logger.LogInfo("pipeFactory: " + m_difxServicePipeFactory.State, LogCat.INSTALLDRIVERS);
        m_logger.LogInfo("proxy State: " + m_difxServiceProxy.State, LogCat.INSTALLDRIVERS);
        m_difxServicePipeFactory.Abort();
      }
      
    }

    private bool CheckStatus()
    {
      bool ret_code;
      try
      {
        m_logger.LogInfo("Checking status of Service", LogCat.INSTALLDRIVERS);
        // Any exception, such as a pipe with no listener yet, counts as not ready, so FixChannel
        // keeps polling instead of throwing.
        ret_code = m_difxServiceProxy.CheckStatus();
      }
      catch(Exception ex)
      {
        m_logger.LogError("Exception: ServiceProxy was not ready: " + ex.Message, LogCat.INSTALLDRIVERS);
        return false;
      }
      return ret_code;
    }

    #endregion



    public string DIFxDriverPackageGetPath(string infName)
    {
      // If the channel cannot be fixed, the marshaller is restarted with the remembered event name
      // and checked again. The second result is only logged, and the call below is made either
      // way.
      if(!FixChannel())
      {
        m_logger.LogInfo("Could not FixChannel, will start SM & try to fix channel again", LogCat.INSTALLDRIVERS);
        StartServiceMarshaller(m_eventName);
        m_logger.LogInfo("FixChannel (2nd call) results: " + FixChannel(), LogCat.INSTALLDRIVERS);
      }
      // Returned unchanged when the service reports a fault.
      string retStr = "";
      try
      {
        retStr = m_difxServiceProxy.DIFxServiceDriverPackageGetPath(infName);
        m_logger.LogInfo("RESULTS: " + retStr, LogCat.INSTALLDRIVERS);
      }
      catch(FaultException<ExceptionDetail> fex)
      {
        m_logger.LogError("Caught Fault Exception", LogCat.INSTALLDRIVERS);
        m_logger.LogError("Exception Detail Message: " + fex.Detail.Message, LogCat.INSTALLDRIVERS);
        m_logger.LogError("Exception Message: " + fex.Message, LogCat.INSTALLDRIVERS);
        m_logger.LogError(fex, LogCat.INSTALLDRIVERS);
        m_logger.LogInfo("proxy State: " + m_difxServiceProxy.State, LogCat.INSTALLDRIVERS);
      }
      return retStr;
    }

    public int DIFxDriverPackagePreInstall(string infName)
    {
      if(!FixChannel())
      {
        m_logger.LogInfo("Could not FixChannel, will start SM & try to fix channel again", LogCat.INSTALLDRIVERS);
        StartServiceMarshaller(m_eventName);
        m_logger.LogInfo("FixChannel (2nd call) results: " + FixChannel(), LogCat.INSTALLDRIVERS);
      }
      // -1 is returned when the service reports a fault; ErrorString turns the returned code into
      // text for the log.
      int result = -1;

      try
      {
        result = m_difxServiceProxy.DIFxServiceDriverPackagePreInstall(infName);
        m_logger.LogInfo("RESULTS: " + result, LogCat.INSTALLDRIVERS);
        m_logger.LogInfo("RESULTS: " + ErrorString.GetErrorString(result), LogCat.INSTALLDRIVERS);
      }
      catch(FaultException<ExceptionDetail> fex)
      {
        m_logger.LogError("Caught Fault Exception", LogCat.INSTALLDRIVERS);
        m_logger.LogError("Exception Detail Message: " + fex.Detail.Message, LogCat.INSTALLDRIVERS);
        m_logger.LogError("Exception Message: " + fex.Message, LogCat.INSTALLDRIVERS);
        m_logger.LogError(fex, LogCat.INSTALLDRIVERS);
        m_logger.LogInfo("proxy State: " + m_difxServiceProxy.State, LogCat.INSTALLDRIVERS);

      }
      return result;
    }
    
    public int DIFxDriverPackageUninstall(string infName)
    {
      if(!FixChannel())
      {
        m_logger.LogInfo("Could not FixChannel, will start SM & try to fix channel again", LogCat.INSTALLDRIVERS);
        StartServiceMarshaller(m_eventName);
        m_logger.LogInfo("FixChannel (2nd call) results: " + FixChannel(), LogCat.INSTALLDRIVERS);
      }
      int result = -1;
      try
      {
        // Same recovery and fault handling as DIFxDriverPackagePreInstall; exceptions other than
        // FaultException<ExceptionDetail> reach the caller.
        result = m_difxServiceProxy.DIFxServiceDriverPackageUninstall(infName);
        m_logger.LogInfo("RESULTS: " + result, LogCat.INSTALLDRIVERS);
        m_logger.LogInfo("RESULTS: " + ErrorString.GetErrorString(result), LogCat.INSTALLDRIVERS);
      }
      catch(FaultException<ExceptionDetail> fex)
      {
        m_logger.LogError("Caught Fault Exception", LogCat.INSTALLDRIVERS);
        m_logger.LogError("Exception Detail Message: " + fex.Detail.Message, LogCat.INSTALLDRIVERS);
        m_logger.LogError("Exception Message: " + fex.Message, LogCat.INSTALLDRIVERS);
        m_logger.LogError(fex, LogCat.INSTALLDRIVERS);
        m_logger.LogInfo("proxy State: " + m_difxServiceProxy.State, LogCat.INSTALLDRIVERS);

      }
      return result;
    }


  }
}
