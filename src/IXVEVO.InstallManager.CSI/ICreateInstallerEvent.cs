/*
 * Contract that exposes an event's name and a way to close it.
 */
namespace IXVEVO.InstallManager.CSI
{
    public interface ICreateInstallerEvent
    {
        string EventName { get;}

        void CloseEvent();
    }
}
