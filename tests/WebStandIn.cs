/*
 * Starts the WebStandIn program under mono to serve a folder on a free loopback port, and blocks
 * until that port accepts a connection. It then exposes the port and a matching http URL for use
 * as a proxy. The parameterless constructor serves TestSetup's run web folder. Dispose kills and
 * releases the child process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DSA.Tests
{
    /// <summary>
    /// Runs the web stand-in (stubs/WebStandIn) over the prepared run's web folder on a free loopback port.
    /// </summary>
    public sealed class WebStandIn : IDisposable
    {
        private readonly Process _process;

        public WebStandIn() : this(TestSetup.RunWeb)
        {
        }

        internal WebStandIn(string folder)
        {
            // Port 0 gets a free port from the system. It is released before the child binds it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The arguments are the folder, the port, and 2 * 1024 * 1024 = 2097152.
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(TestSetup.OutFolder, "WebStandIn.exe")}\" \"{folder}\" {Port} {2 * 1024 * 1024}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Draining the redirected output keeps the pipe from filling and stalling the child.
            _process.OutputDataReceived += (sender, e) => { };
            _process.BeginOutputReadLine();
            // Up to 100 refused connections are retried 100 ms apart, about 10 seconds in all. The
            // next failure escapes the filter and fails the constructor.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                    {
                        break;
                    }
                }
                catch (SocketException) when (attempt < 100)
                {
                    Thread.Sleep(100);
                }
            }

            ProxyUrl = $"http://127.0.0.1:{Port}/";
        }

        public int Port { get; }

        public string ProxyUrl { get; }

        public void Dispose()
        {
            _process.Kill();
            _process.Dispose();
        }
    }
}
