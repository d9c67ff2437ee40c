using System.Linq;
using System.Net.NetworkInformation;

namespace SynoRo.Droid
{
    // The device's network state: this machine's network interfaces other than loopback.
    public class NetworkInfoClass : NetworkInfo.INetworkInfo
    {
        public bool NetworkIsAvailable()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Any(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        public bool NetworkIsConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
