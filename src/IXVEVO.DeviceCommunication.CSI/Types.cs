/*
 * Device-communication data: a Wi-Fi network's SSID, security and passphrase, a wireless code with
 * its description, an empty discovery selection and the discovery kind.
 */
namespace IXVEVO.DeviceCommunication.CSI
{
    public class WiFiNetworkArchitecture
    {
        public string SSID { get; set; }
        public string Security { get; set; }
        public string Passphrase { get; set; }
    }

    public class WirelessVSACode
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// The user's discovery selection; InstallManager only stores it.
    /// </summary>
    public class DeviceDiscoverySelection
    {
    }

    /// <summary>
    /// Broadcast is member 0 and so the default value.
    /// </summary>
    public enum DeviceDiscoveryType
    {
        Broadcast,
        Direct
    }
}
