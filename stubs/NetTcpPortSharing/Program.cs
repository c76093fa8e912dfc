// Stand-in for Windows' Net.TCP Port Sharing Service, which lets several WCF service hosts listen
// on one net.tcp port; Mono has no such service. It listens on the public port(s) of a host's
// application configuration, reads the .NET Message Framing preamble of each connection (version,
// mode, Via record) and hands the whole connection on to the internal port (the endpoint's
// listenUri) of the service whose address path the Via names. An unknown path gets the framing
// EndpointNotFound fault.
// Usage: mono NetTcpPortSharing.exe <host>.exe.config
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace NetTcpPortSharing
{
    internal static class Program
    {
        private const string EndpointNotFound = "http://schemas.microsoft.com/ws/2006/05/framing/faults/EndpointNotFound";

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: NetTcpPortSharing <host>.exe.config");
                return 1;
            }
            var routes = ReadRoutes(XDocument.Load(args[0]));
            foreach (var port in routes.Keys)
            {
                var listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                var table = routes[port];
                new Thread(() => Accept(listener, table)) { IsBackground = true }.Start();
                Console.WriteLine("port {0}: {1}", port, string.Join(", ", table.Select(r => r.Key + " -> " + r.Value.Port)));
            }
            Console.WriteLine("net.tcp port sharing started");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Public port -> (address path -> listen URI), from the endpoints that have a listenUri. An
        /// address without port gets appSettings' netTcpBindingPort, as the server's customizer does.
        /// </summary>
        internal static Dictionary<int, Dictionary<string, Uri>> ReadRoutes(XDocument config)
        {
            var portSetting = config.Descendants("appSettings").Elements("add")
                .Where(a => (string)a.Attribute("key") == "netTcpBindingPort").Select(a => (string)a.Attribute("value")).FirstOrDefault();
            int defaultPort;
            if (!int.TryParse(portSetting, out defaultPort))
                defaultPort = 808;
            var routes = new Dictionary<int, Dictionary<string, Uri>>();
            foreach (var endpoint in config.Descendants("services").Descendants("endpoint"))
            {
                var address = (string)endpoint.Attribute("address");
                var listenUri = (string)endpoint.Attribute("listenUri");
                if (address == null || listenUri == null || !address.StartsWith("net.tcp:", StringComparison.OrdinalIgnoreCase))
                    continue;
                var uri = new Uri(address);
                int port = uri.IsDefaultPort ? defaultPort : uri.Port;
                Dictionary<string, Uri> table;
                if (!routes.TryGetValue(port, out table))
                    routes[port] = table = new Dictionary<string, Uri>(StringComparer.OrdinalIgnoreCase);
                table[uri.AbsolutePath.TrimEnd('/')] = new Uri(listenUri);
            }
            return routes;
        }

        private static void Accept(TcpListener listener, Dictionary<string, Uri> table)
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, table)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, Dictionary<string, Uri> table)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var preamble = new MemoryStream();
                    var via = ReadVia(stream, preamble);
                    Uri target;
                    TcpClient service = null;
                    // a path that no endpoint names, or whose service host is not open (yet): as Windows'
                    // service does for a path that no host has registered
                    if (via == null || !table.TryGetValue(via.AbsolutePath.TrimEnd('/'), out target) || (service = Connect(target)) == null)
                    {
                        var fault = Encoding.UTF8.GetBytes(EndpointNotFound);
                        var record = new MemoryStream();
                        record.WriteByte(0x08);
                        WriteSize(record, fault.Length);
                        record.Write(fault, 0, fault.Length);
                        stream.Write(record.ToArray(), 0, (int)record.Length);
                        return;
                    }
                    using (service)
                    {
                        var serviceStream = service.GetStream();
                        serviceStream.Write(preamble.ToArray(), 0, (int)preamble.Length);
                        var answered = new ManualResetEvent(false);
                        var back = new Thread(() => Pump(serviceStream, stream, client.Client, answered)) { IsBackground = true };
                        back.Start();
                        // Mono's net.tcp listener now and then misses the wake-up for a connection it has accepted and
                        // leaves it unanswered until another one comes in: while the service has not answered, a
                        // connection closed at once wakes it
                        new Thread(() =>
                        {
                            for (int i = 0; i < 10 && !answered.WaitOne(2000) && back.IsAlive; i++)
                                using (Connect(target)) { }
                        }) { IsBackground = true }.Start();
                        Pump(stream, serviceStream, service.Client);
                        back.Join();
                    }
                }
                catch (IOException)
                {
                }
                catch (SocketException)
                {
                }
            }
        }

        private static readonly Random Sources = new Random();

        /// <summary>
        /// A connection to the service's port. To a service on this machine it comes from a loopback address of its
        /// own (127.x.y.z): Mono's net.tcp listener takes a new connection from the address and port of a channel it
        /// still holds for a reconnection of that channel and leaves it unanswered, and the system reuses the ports
        /// of connections from one address.
        /// </summary>
        private static TcpClient Connect(Uri target)
        {
            try
            {
                if (target.Host != "localhost" && target.Host != "127.0.0.1")
                    return new TcpClient(target.Host, target.Port);
                byte[] source;
                lock (Sources)
                    source = new byte[] { 127, (byte)Sources.Next(256), (byte)Sources.Next(256), (byte)Sources.Next(1, 255) };
                var client = new TcpClient(new IPEndPoint(new IPAddress(source), 0));
                client.Connect(IPAddress.Loopback, target.Port);
                return client;
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the version (0x00 major minor), mode (0x01 mode) and via (0x02 size uri) records,
        /// copying every byte read into preamble. Null when the records are not those.
        /// </summary>
        internal static Uri ReadVia(Stream stream, Stream preamble)
        {
            Func<int> next = () =>
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new IOException("connection closed in the preamble");
                preamble.WriteByte((byte)b);
                return b;
            };
            if (next() != 0x00)
                return null;
            next();
            next();
            if (next() != 0x01)
                return null;
            next();
            if (next() != 0x02)
                return null;
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = next();
                size |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    break;
            }
            var bytes = new byte[size];
            for (int i = 0; i < size; i++)
                bytes[i] = (byte)next();
            Uri via;
            return Uri.TryCreate(Encoding.UTF8.GetString(bytes), UriKind.Absolute, out via) ? via : null;
        }

        private static void WriteSize(Stream stream, int size)
        {
            do
            {
                int b = size & 0x7F;
                size >>= 7;
                stream.WriteByte((byte)(size > 0 ? b | 0x80 : b));
            }
            while (size > 0);
        }

        private static void Pump(Stream from, Stream to, Socket toSocket, EventWaitHandle read = null)
        {
            var buffer = new byte[65536];
            try
            {
                int n;
                while ((n = from.Read(buffer, 0, buffer.Length)) > 0)
                {
                    to.Write(buffer, 0, n);
                    read?.Set();
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            try
            {
                toSocket.Shutdown(SocketShutdown.Send);
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
