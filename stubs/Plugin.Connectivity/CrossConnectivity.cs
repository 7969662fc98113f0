// Stand-in for the Xam.Plugin.Connectivity package (namespace Connectivity.Plugin), which no registry serves: network state read from the machine's interfaces.
using System.Linq;
using System.Net.NetworkInformation;

namespace Connectivity.Plugin
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }

    /// <summary>
    /// Connected when some interface is up. The loopback interface counts (Linux reports its state
    /// as unknown rather than up), because the app's server may be on this machine.
    /// </summary>
    internal class ConnectivityImplementation : IConnectivity
    {
        public bool IsConnected
        {
            get
            {
                return NetworkInterface.GetAllNetworkInterfaces().Any(network =>
                    network.OperationalStatus == OperationalStatus.Up
                    || (network.NetworkInterfaceType == NetworkInterfaceType.Loopback
                        && network.OperationalStatus != OperationalStatus.Down));
            }
        }
    }
}
