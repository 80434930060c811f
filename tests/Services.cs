using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Phone.StandIn;
using Server;

namespace Tests
{
    /// <summary>The server stand-in with the README's example data, on a free loopback port.</summary>
    public static class Services
    {
        static Services()
        {
            // The tests wait on the phone's console while the server runs in this process: it
            // gets threads of its own instead of waiting for the pool to grow.
            System.Threading.ThreadPool.SetMinThreads(32, 32);
        }

        public static async Task<StandInServer> StartAsync(int port = 0)
        {
            if (port == 0)
            {
                var socket = new TcpListener(IPAddress.Loopback, 0);
                socket.Start();
                port = ((IPEndPoint)socket.LocalEndpoint).Port;
                socket.Stop();
            }
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "Server", "users.json")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return await StandInServer.StartAsync("http://127.0.0.1:" + port, Store.Load(Path.Combine(dir, "stubs", "Server", "users.json")), false);
        }

        public static Uri Url(this StandInServer server)
        {
            return new Uri(server.Address + "/");
        }

        /// <summary>Points this process's phone network at the server (for the library parts used directly).</summary>
        public static void RouteHere(this StandInServer server)
        {
            PhoneNetwork.RouteTo(server.Url());
        }
    }
}
