/*
 * Receives connection-state changes; ConnectionState writes each one to a file.
 */
namespace IXVEVO.CommonTypes.CSI
{
    public interface IConnectionState
    {
        void SetState(ConnectionStatusType state);
    }
}
