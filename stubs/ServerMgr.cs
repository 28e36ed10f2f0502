/*
 * Stand-in for the DLib server, which is not part of this project and whose protocol is unknown.
 * StartListening opens a TCP listener on the loopback address, its port from the environment
 * variable DLIB_SERVER_PORT (default 5700), and on a background thread accepts each connection,
 * logs it and closes it. Nothing more.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UpdaterLib;

namespace DLib.Server
{
    public static class ServerMgr
    {
        public static void StartListening()
        {
            string port = Environment.GetEnvironmentVariable("DLIB_SERVER_PORT");
            var listener = new TcpListener(IPAddress.Loopback, string.IsNullOrEmpty(port) ? 5700 : int.Parse(port));
            listener.Start();
            LANDETROLog.LogInfo("DLib server listening on port {0}.", ((IPEndPoint)listener.LocalEndpoint).Port);

            var acceptThread = new Thread(() =>
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        LANDETROLog.LogInfo("DLib server accepted a connection from {0}.", client.Client.RemoteEndPoint);
                    }
                }
            });
            acceptThread.IsBackground = true;
            acceptThread.Start();
        }
    }
}
