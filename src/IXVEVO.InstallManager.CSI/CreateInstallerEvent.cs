/*
 * Creates an optional named, auto-reset Windows event whose name comes from the installer
 * configuration, and lets callers close it later. The constructor does all the work: it throws
 * when the configuration has no InstallationInfo section and skips the event when the name is null
 * or empty. Otherwise it records the name and creates the event, logging instead of throwing if
 * creation fails. CloseEvent also swallows and logs errors.
 */
using System;
using System.Threading;
using IXVEVO.CommonTools.CSI;
using IXVEVO.InstallConfig.CSI;

namespace IXVEVO.InstallManager.CSI
{
  public class CreateInstallerEvent : ICreateInstallerEvent
  {
    /// <summary>
    /// Stays null when no event was created.
    /// </summary>
    private EventWaitHandle m_event = null;
    private ILogger m_logger;
    private IInstallerConfig m_installerConfig;
    private string m_eventName;
    
    public CreateInstallerEvent(ILogger logger, IInstallerConfig installerconfig)
    {
      EventName = string.Empty;
      m_logger = logger;
      m_installerConfig = installerconfig;
      if(m_installerConfig.InstallationInfo.IsNotNull())
      {
        if(m_installerConfig.InstallationInfo.InstallerEventName.IsNotNull())
        {
          string eventname = m_installerConfig.InstallationInfo.InstallerEventName;
          
          if(eventname.Length == 0)
          {
            m_logger.LogInfo("Not setting event, EventName is empty.", LogCat.INSTALLDRIVERS);
            return;
          }
          // EventName keeps the bare configured name. For example, "Setup" stays "Setup" here,
          // while on Windows Vista or later (major version 6 and up) the kernel object is named
          // "Global\Setup", placing it in the global namespace so processes in other sessions can
          // open it.
          EventName = eventname;
          if (Environment.OSVersion.Version.Major >= 6)
          {
            eventname = @"Global\" + eventname;
          }
          CreateEvent(eventname);
        }
        else
          m_logger.LogInfo("InstallerEventName is null, Not creating event", LogCat.INSTALLDRIVERS);
      }
      else throw new ApplicationException("Install Config missing InstallationInfo section");    
    }

    #region ICreateInstallerEvent implementation

    public string EventName
    {
      get
      {
        return m_eventName;
      }

      private set
      {
        m_eventName = value;
      }
    }

    public void CloseEvent()
    {
      m_logger.LogInfo("Closing Installer Event = " + EventName, LogCat.INSTALLDRIVERS);
      try
      {
        // If no event was created, m_event is null; the resulting exception is caught and logged
        // the same way, so a failed close does not reach the caller.
        m_event.Close();
      }
      catch(Exception ex)
      {
        m_logger.LogInfo("caught exception when trying to close the event " + EventName + ". will continue", LogCat.INSTALLDRIVERS);
        m_logger.LogError(ex, LogCat.INSTALLDRIVERS);
      }

    }

    #endregion

    private void CreateEvent(string eventName)
    {
      m_logger.LogInfo("Creating Installer Event = " + eventName, LogCat.INSTALLDRIVERS);
      try
      {
      // An initial state of false means nonsignaled, and AutoReset releases a single waiter per
      // signal. If an event with this name already exists, it is opened instead of created.
      m_event = new EventWaitHandle(false, EventResetMode.AutoReset, eventName);
      }
      catch(Exception ex)
      {
        m_logger.LogInfo("caught exception when trying to set the event " + eventName + ". will continue without an event", LogCat.INSTALLDRIVERS);
        m_logger.LogError(ex, LogCat.INSTALLDRIVERS);
      }
    }
  }
}
