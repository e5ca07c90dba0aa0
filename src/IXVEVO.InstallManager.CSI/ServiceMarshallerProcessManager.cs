/*
 * Launches and tracks a hidden child process for the service marshaller, passing the caller's
 * event name as its only argument. The state moves from Stopped to Started in StartService, from
 * Started to Running in ReportChannelOk, from Started or Running to Stopping in ShutDownService,
 * and back to Stopped on a watch thread. Output and error lines from the process are gathered into
 * a shared buffer and logged once it exits. m_smState is read and written by both the caller's
 * thread and the watch thread without a lock.
 */
using System;
using System.Diagnostics;
using IXVEVO.CommonTools.CSI;
using System.Threading;
using System.ComponentModel;
using System.Text;

namespace IXVEVO.InstallManager.CSI
{
    public class ServiceMarshallerProcessManager : IServiceMarshallerProcessManager
    {
        /// <summary>
        /// Used both as the process name searched for when cleaning up and, with ".exe" appended,
        /// as the file that is started.
        /// </summary>
        private const string m_serviceName = "jalrevioServiceMarshaller";
        private Process m_serviceProcess;
        private readonly StringBuilder m_serviceOutput = new StringBuilder();
        private enum ServiceMarshallerState
        {
            Started,
            Stopped,
            Running,
            Stopping
        } ;

        private ILogger m_logger;
        private Thread m_shutdownWatchThread;
        private ServiceMarshallerState m_smState;
        /// <summary>
        /// With 8 and a 2-second interval, the watch loop waits at 0, 2, 4, 6 and 8 seconds, then
        /// kills at 10, so the process gets about 10 seconds to exit.
        /// </summary>
        private int m_numberOfSecondsBeforeKill = 8;
        private int m_waitInterval = 2;
        /// <summary>
        /// StartService sleeps one second per pass and gives up once the count passes 12, so a
        /// caller can block about 13 seconds while a stop is in progress.
        /// </summary>
        private int m_numberOfSecondsToWaitToStart = 12;


        public ServiceMarshallerProcessManager(ILogger logger)
        {
            m_logger = logger;
            m_smState = ServiceMarshallerState.Stopped;
        }


        public bool IsRunning()
        {
            // True only when the state is Started or Running, the process object exists, and the
            // process has not exited; before any start, the null process gives false.
            bool isRunning = (m_smState == ServiceMarshallerState.Started) ||
                             ServiceMarshallerState.Running == m_smState;

            if (null != m_serviceProcess)
            {
                return m_serviceProcess.HasExited ? false : isRunning;
            }

            return false;
        }

        public void ReportChannelOk()
        {
            // Only a Started process is promoted; calls in any other state leave the state
            // unchanged.
            if (ServiceMarshallerState.Started == m_smState)
            {
                m_smState = ServiceMarshallerState.Running;
            }
        }        


        public bool StartService(string eventName)
        {
            // A live process is reused as is, so a different eventName on this call is ignored.
            if (IsRunning())
            {
                m_logger.LogInfo("ServiceMarshaller is already running, Returning true", LogCat.INSTALL);
                return true;
            }
            else
            {
                int loop = 0;
                // Waits for the watch thread to set Stopped, so that a new process is not started
                // while the old one is still being shut down.
                while (ServiceMarshallerState.Stopping == m_smState)
                {
                    m_logger.LogInfo("ServiceMarshaller restart requested, but we are in the process of stopping. count: " + loop, LogCat.INSTALL);
                    Thread.Sleep(1000);
                    loop += 1;
                    if (loop > m_numberOfSecondsToWaitToStart)
                    {
                        m_logger.LogError("ServiceMarshaller restart requested, but it did not timeout after count. returning false", LogCat.INSTALL);
                        return false;
                    }
                } 

                //Clean
                Process[] serviceList = Process.GetProcessesByName(m_serviceName);
                // Kills every process with the service name, including ones this instance did not
                // start, so that only one copy runs.
                foreach (Process serviceProcess in serviceList)
                {
                    serviceProcess.Kill();
                    m_logger.LogError("existing Service detected, killed it",LogCat.INSTALL);
                }

                // Replaces the previous process reference; the stop logic only ever watches the
                // most recent one.
                m_serviceProcess = new Process();
                ProcessStartInfo pStartInfo = new ProcessStartInfo(m_serviceName + ".exe");

                pStartInfo.Arguments = eventName;

                //Redirect output
                pStartInfo.RedirectStandardOutput = true;
                //Make this stay hidden
                pStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Redirecting output requires UseShellExecute to be false.
                pStartInfo.UseShellExecute = false;
                pStartInfo.CreateNoWindow = true;
                pStartInfo.RedirectStandardError = true;
                m_logger.LogInfo("Starting Service with EventName: " + eventName, LogCat.INSTALL);

                m_serviceProcess.StartInfo = pStartInfo;
                bool started = false;
                try
                {    
                    started = m_serviceProcess.Start();

                    if (started)
                    {
                        // Drain both streams while it runs, so that it never blocks writing to a full pipe.
                        m_serviceProcess.OutputDataReceived += OnServiceOutput;
                        m_serviceProcess.ErrorDataReceived += OnServiceOutput;
                        m_serviceProcess.BeginOutputReadLine();
                        m_serviceProcess.BeginErrorReadLine();
                        // The state becomes Started only when Start reports success; on failure it
                        // stays as before, and IsRunning remains false.
                        m_smState = ServiceMarshallerState.Started;
                    }                   
                }
                catch (Win32Exception ex)
                {
                    m_logger.LogError(ex, LogCat.INSTALL);
                }

                return started;
            }
        }

        public void ShutDownService()
        {
            // A repeated stop request, or one made before any start, is only logged, so only one
            // watch thread is created per stop.
            if (ServiceMarshallerState.Stopping == m_smState ||
                ServiceMarshallerState.Stopped == m_smState)
            {
                m_logger.LogInfo("ShutDownServiceMarshaller Stop Requested, State: " + m_smState,  LogCat.INSTALL);
                return;
            }
            m_smState = ServiceMarshallerState.Stopping;
            // Shutdown runs on a separate thread and this method returns at once; callers learn
            // that it finished only through the state, for example via StartService's wait loop. A
            // new Thread is a foreground thread by default.
            m_shutdownWatchThread = new Thread(WatchForServiceShutDown);
            m_shutdownWatchThread.Start();
            m_logger.LogInfo("ShutDownServiceMarshaller Started with Timeout " + m_numberOfSecondsBeforeKill, LogCat.INSTALL);
        }

        /// <summary>
        /// Called on thread-pool threads for both output and error streams, so the lock keeps
        /// concurrent appends from interleaving. A null Data at the end of a stream appends an
        /// empty line.
        /// </summary>
        private void OnServiceOutput(object sender, DataReceivedEventArgs e)
        {
            lock (m_serviceOutput)
            {
                m_serviceOutput.AppendLine(e.Data);
            }
        }

        /// <summary>
        /// Sends no stop request itself. It only waits for the process to exit on its own and kills
        /// it after the limit, then logs the captured output and marks the state Stopped.
        /// </summary>
        private void WatchForServiceShutDown()
        {
            try
            {                
                int secondsWaited = 0;
                while (!m_serviceProcess.HasExited)
                {
                    if (secondsWaited > m_numberOfSecondsBeforeKill)
                    {
                        m_logger.LogWarning("Request to Stop Service, Process has not exited. Attempting to Kill.", LogCat.INSTALL);
                        if (!m_serviceProcess.HasExited)
                        {
                            m_serviceProcess.Kill();
                            m_serviceProcess.WaitForExit(m_waitInterval * 1000);
                        }
                        break;
                    }
                    else
                    {
                        m_logger.LogInfo("Waiting for service to exit " + secondsWaited, LogCat.INSTALL);
                        m_serviceProcess.WaitForExit(m_waitInterval * 1000);
                        secondsWaited += m_waitInterval;
                    }
                }
                m_logger.LogInfo("Service Output: ", LogCat.INSTALL);
                // The wait with no timeout also waits for the asynchronous output handlers to
                // finish, so the buffer is complete before it is logged.
                m_serviceProcess.WaitForExit();
                lock (m_serviceOutput)
                {
                    m_logger.LogInfo(Environment.NewLine + m_serviceOutput, LogCat.INSTALL);
                    // Cleared so that output from the next run of the process starts empty.
                    m_serviceOutput.Clear();
                }
                m_logger.LogInfo("ServiceStopped",LogCat.INSTALL);
                m_smState = ServiceMarshallerState.Stopped;
            }
            catch (Exception ex)
            {
                m_logger.LogError("Caught exception while trying to stop service. Setting state to Stopped. " + ex.Message, LogCat.INSTALL);
                m_logger.LogError(ex, LogCat.INSTALL);
                // Set to Stopped even on failure, so a later StartService does not wait on a
                // Stopping state that never ends.
                m_smState = ServiceMarshallerState.Stopped;
            }
        }
    }
}
