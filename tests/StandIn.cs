/*
 * Starts the server program under mono on a loopback port picked once, and can stop and restart it
 * on that same port; Connect and LoggedIn hand out clients aimed at it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AppServerBridge;

namespace Tests
{
    /// <summary>Runs the stand-in application server under mono on a free loopback port.</summary>
    public sealed class StandIn : IDisposable
    {
        private Process process;
        public string Port { get; }

        public StandIn()
        {
            // Port 0 lets the system pick a free port; the listener stops at once so the server
            // process can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        public void Start()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "AppServerBridge.slnx")))
                root = Path.GetDirectoryName(root);
            process = Process.Start(new ProcessStartInfo("mono", Path.Combine(root, "stubs/AppServer/bin/Debug/net48/AppServer.exe") + " " + Port) { RedirectStandardOutput = true });
            // The server writes its first line only after opening, so reading it makes Start wait
            // until connections can succeed; null means the process ended without writing.
            if (process.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("The stand-in server did not start");
        }

        public void Stop()
        {
            process.Kill();
            process.WaitForExit();
        }

        public AppServerClient Connect()
        {
            AppServerClient client = new AppServerClient();
            client.Set_Appserver("localhost", Port);
            return client;
        }

        public AppServerClient LoggedIn()
        {
            AppServerClient client = Connect();
            client.ProgramLogin(new object[] { "ana", "clave" }, out _, out _);
            return client;
        }

        public void Dispose()
        {
            // Skips the kill when a test has already stopped the process.
            if (!process.HasExited)
                Stop();
        }
    }
}
