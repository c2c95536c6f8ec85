/*
 * Starts a separate test server process and shares it across the tests of the "cloud" collection.
 * It finds a free loopback port by binding a TcpListener to port 0 and releasing it, then climbs
 * from the test binaries to the folder holding stubs and locates CloudServer.dll. It runs that DLL
 * under dotnet with the port, a fresh temp folder and one "name:password" pair, and polls
 * /status.php until it answers. Only then is the add-in's CloudUrl setting written; Dispose kills
 * the process and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace BelleLia.Tests
{
    /// <summary>
    /// Starts the cloud server stand-in (stubs/CloudServer) on a free loopback port with one user,
    /// and points the add-in's CloudUrl at it.
    /// </summary>
    public sealed class CloudServerFixture : IDisposable
    {
        public const string UserName = "ann";
        public const string Password = "s3cret pw";
        private readonly Process server;
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "cloud-" + Guid.NewGuid().ToString("N"));
        public string Url { get; }

        public CloudServerFixture()
        {
            // Port 0 lets the OS pick any free port; the listener is stopped at once so that the
            // server can bind the same number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            string repository = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(repository, "stubs"))) repository = Path.GetDirectoryName(repository.TrimEnd('/'));
            string dll = Directory.GetFiles(Path.Combine(repository, "stubs", "CloudServer", "bin"), "CloudServer.dll", SearchOption.AllDirectories).First();
            server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {port} \"{Folder}\" \"{UserName}:{Password}\"") { UseShellExecute = false });
            // Polls up to 100 times, 200 ms apart, so about 20 seconds. If the server never
            // answers, the loop still ends and the constructor returns normally.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new WebClient().OpenRead(Url + "/status.php")) break;
                }
                catch (WebException)
                {
                    Thread.Sleep(200);
                }
            }
            Properties.Settings.Default["CloudUrl"] = Url;
        }

        public string WebDav => Url + "/remote.php/webdav";

        public void Dispose()
        {
            // The process is stopped before its data folder is deleted.
            server.Kill();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Every class marked [Collection("cloud")] gets this one fixture instance, and xUnit runs the
    /// tests of one collection one after another, not in parallel.
    /// </summary>
    [CollectionDefinition("cloud")]
    public class CloudCollection : ICollectionFixture<CloudServerFixture>
    {
    }
}
