using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using UnityEngine;

namespace CyviLin.Util
{
    // A behaviour that asks for the device's addresses and is told them in OnIPObtained
    public class IPRequester : MonoBehaviour
    {
        public virtual void OnIPObtained(string localIp, string externalIp)
        {
        }
    }

    public static class NetworkUtil
    {
        // Tells the requester the device's own IPv4 address (null when it has none). The device
        // does not know its external address, so that is null too.
        public static void GetDeviceIp(IPRequester requester)
        {
            string localIp = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString())
                .FirstOrDefault();
            requester.OnIPObtained(localIp, null);
        }
    }
}
