// Stand-in for the vendor's web servers (download mirror, installer downloads): a small HTTP server on
// localhost that serves a data folder by host and path, <data folder>/<host>/<path>. Programs reach it
// as their HTTP proxy (http_proxy=http://127.0.0.1:<port>/), so it answers absolute request URLs.
// It sends Content-Length and streams files in chunks, at most <bytes per second> when that is given.
//
//   mono WebStandIn.exe <data folder> <port> [<bytes per second>]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebStandIn
{
    internal static class Program
    {
        private const int ChunkSize = 16 * 1024;

        private static string _root;
        private static long _bytesPerSecond;

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: WebStandIn.exe <data folder> <port> [<bytes per second>]");
                return 2;
            }

            _root = Path.GetFullPath(args[0]);
            _bytesPerSecond = args.Length > 2 ? long.Parse(args[2]) : 0;
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
            listener.Start();
            Console.WriteLine($"Serving {_root} on {listener.LocalEndpoint}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client));
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var requestLine = reader.ReadLine() ?? "";
                    string host = null, line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    {
                        if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                        {
                            host = line.Substring(5).Trim();
                        }
                    }

                    var parts = requestLine.Split(' ');
                    var target = parts.Length > 1 ? parts[1] : "/";
                    var uri = Uri.IsWellFormedUriString(target, UriKind.Absolute) ? new Uri(target) : new Uri($"http://{host ?? "localhost"}{target}");
                    var path = Path.GetFullPath(Path.Combine(_root, uri.Host, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/')));
                    if (parts[0] != "GET" || !path.StartsWith(_root + Path.DirectorySeparatorChar) || !File.Exists(path))
                    {
                        Write(stream, "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n");
                        Console.WriteLine($"404 {uri}");
                        return;
                    }

                    using (var file = File.OpenRead(path))
                    {
                        Write(stream, $"HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\nContent-Length: {file.Length}\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n");
                        var buffer = new byte[ChunkSize];
                        int read;
                        while ((read = file.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, read);
                            if (_bytesPerSecond > 0)
                            {
                                Thread.Sleep((int)(read * 1000L / _bytesPerSecond));
                            }
                        }
                    }

                    Console.WriteLine($"200 {uri}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Failed: {ex.Message}");
                }

                CloseGracefully(client);
            }
        }

        /// <summary>
        /// Ends the response and waits for the client to close, so that the connection is not reset under it.
        /// </summary>
        private static void CloseGracefully(TcpClient client)
        {
            try
            {
                client.Client.Shutdown(SocketShutdown.Send);
                client.Client.ReceiveTimeout = 5000;
                var buffer = new byte[1024];
                while (client.Client.Receive(buffer) > 0)
                {
                }
            }
            catch (SocketException)
            {
                // the client has gone
            }
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
