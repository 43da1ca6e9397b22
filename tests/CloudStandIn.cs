/*
 * Runs the Python cloud server from the source tree for the tests and routes the add-in through it
 * by way of its registry proxy settings. xUnit makes one instance for the "cloud" collection,
 * shares it among that collection's test classes, and disposes it after they finish. The
 * constructor waits until both ports accept connections before it writes the proxy values. Dispose
 * turns the proxy off, stops the server and deletes its state folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CloudConnect.Entity;
using CloudConnect.Utility;
using Microsoft.Win32;
using Xunit;

namespace CloudConnect.Tests
{
    /// <summary>
    /// Starts the cloud stand-in (stubs/cloud/server.py) on free ports and points the add-in's
    /// proxy setting at it; stops it at the end.
    /// </summary>
    public sealed class CloudStandIn : IDisposable
    {
        public const string AddInKey = @"Software\OBSAZA\OmniStore\OfficeAddin";
        public readonly int TlsPort = FreePort();
        public readonly int HttpPort = FreePort();
        /// <summary>
        /// A new GUID keeps each run's server state apart, and TransferTests counts the files in
        /// its "files" subfolder.
        /// </summary>
        public readonly string State = Path.Combine(Path.GetTempPath(), "cloud-standin-" + Guid.NewGuid().ToString("N"));
        private readonly Process server;

        public CloudStandIn()
        {
            // Walks up from the output folder until stubs/cloud/server.py is found. The trailing
            // '/' is trimmed because GetDirectoryName of "/a/b/" returns "/a/b", which would loop
            // on the same folder.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "cloud", "server.py"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            server = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" --state \"{1}\" --tls-port {2} --http-port {3}",
                Path.Combine(root, "stubs", "cloud", "server.py"), State, TlsPort, HttpPort)) { UseShellExecute = false });
            // Polls every 100 ms and fails once the process has exited or about 300 polls (30 s)
            // have passed.
            for (int i = 0; !Listening(TlsPort) || !Listening(HttpPort); i++)
            {
                Assert.False(server.HasExited || i > 300, "the cloud stand-in did not start");
                Thread.Sleep(100);
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddInKey))
            {
                // Sends the add-in through localhost on the HTTP port, with no proxy credentials.
                key.SetValue("UseProxy", "Y");
                key.SetValue("ProxyUrl", "localhost");
                key.SetValue("ProxyPort", HttpPort.ToString());
                key.SetValue("ProxyUID", "");
                key.SetValue("ProxyPassword", "");
            }
        }

        public string Gateway { get { return "https://localhost:" + TlsPort; } }

        /// <summary>Forgets the last sign-in, as a new add-in session would.</summary>
        public static AAA NewSession(string user, string password)
        {
            // A new ApiInfo drops any earlier token and gateway, so requests start from the user
            // and password alone.
            AAA.apiInfo = new ApiInfo();
            AAA.apiInfo.userID = user;
            AAA.apiInfo.userPassword = password;
            return new AAA(CloudConnect.Properties.Resources.SID, CloudConnect.Properties.Resources.ProgKey);
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddInKey))
                key.SetValue("UseProxy", "");
            server.Kill();
            server.WaitForExit();
            Directory.Delete(State, true);
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port, and the listener is stopped at once so the
            // server can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool Listening(int port)
        {
            try { using (new TcpClient("localhost", port)) return true; }
            catch (SocketException) { return false; }
        }
    }

    /// <summary>
    /// The name matches [Collection("cloud")] on the sign-in and transfer tests, so both share one
    /// server and xUnit does not run them side by side.
    /// </summary>
    [CollectionDefinition("cloud")]
    public class CloudCollection : ICollectionFixture<CloudStandIn> { }
}
