/*
 * Declares the contracts the install tools work through: OS condition checks, free space, the
 * install record file, folder removal on reboot, Windows service control and switching connected
 * devices.
 */
using System.Collections.Generic;
using System.ServiceProcess;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.InstallConfig.CSI;

namespace IXVEVO.InstallTools.CSI
{
    public interface ISystemChecksManager
    {
        /// <summary>
        /// In SystemChecksManager each list counts as holding when any of its items matches the
        /// running OS, and a null list never holds.
        /// </summary>
        List<SystemConditionItem> BlockCondtions { get; set; }
        List<SystemConditionItem> SupportedConditions { get; set; }
        List<SystemConditionItem> MinimumOnlyCondtions { get; set; }
        bool IsCurrentSystemBlocked();
        bool IsCurrentSystemSupported();
        bool IsCurrentSystemMinimumOnly();
    }

    public interface IDiskSpace
    {
        /// <summary> A null drive means the current directory's. </summary>
        void SetFreeSpaceReference(string drive);
        double GetFreeSpaceMB(string drive);
    }

    public interface IInstallData
    {
        bool Exists();
        /// <summary>
        /// networkPrinter and the strings may be null; InstallData then stores empty values.
        /// </summary>
        void CreateData(DeviceConnectionType connection, Installer_NetworkPrinter networkPrinter, string usbPortName, string printerFriendlyName);
        void Store(string driverModelName, string portName, string friendlyName);
        void Delete();
    }

    public interface IFileManipulator
    {
        bool RunOnceExRmDirOnReboot(string directory);
    }

    public interface IServiceManipulator
    {
        bool CheckForRunningService(string serviceName);
        void MakeServiceAutomaticAndStarted(string serviceName);
        void ModifyStartupMode(string serviceName, ServiceStartMode startMode);
        void StopService(string serviceName, int timeoutSeconds, int retries);
    }

    public interface IDeviceSwitchMarshaller
    {
        /// <summary> vidPids: "vid:pid|vid:pid". </summary>
        bool IsSmartInstallDeviceConnected(string vidPids);
        bool SwitchConnectedSmartInstallDevice(string vidPids);
    }
}
