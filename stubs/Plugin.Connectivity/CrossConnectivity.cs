// Stand-in for the Xam.Plugin.Connectivity package (not served by NuGet here): only the member LanreDex calls; reachability is a real TCP connect to port 80 while the phone's network is on.
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation
    {
        // Set by the device driver; false means the phone's network is off and nothing is reachable.
        public bool IsConnected { get; set; } = true;

        public async Task<bool> IsReachable(string host, int msTimeout)
        {
            if (!IsConnected)
            {
                return false;
            }
            try
            {
                using var cancel = new CancellationTokenSource(msTimeout);
                using var client = new TcpClient();
                await client.ConnectAsync(host, 80, cancel.Token);
                return client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
