// Stand-in for Microsoft SQL Server, which can't be had on these machines. A small TDS endpoint on
// localhost: System.Data.SqlClient connects to it as to SQL Server (SQL login, no encryption), and each
// statement it sends is rewritten from T-SQL and run on a local PostgreSQL; the rows, counts, output
// parameters and errors go back as SQL Server would send them. A database in the connection string is
// a PostgreSQL database of the same name ("master" or none: the default one). The login's user and
// password are not checked; the stand-in uses its own PostgreSQL account. Only the T-SQL that this
// project's server sends is known to it.
//
//   dotnet stubs/SqlServerStandIn/bin/SqlServerStandIn.dll [--port 1433] [--pg "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres"]
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Npgsql;

namespace SqlServerStandIn
{
    static class Program
    {
        static string pgBase = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";
        public const string DefaultDatabase = "postgres";
        public static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") == "1";

        public static string PgConnectionString(string database) =>
            new NpgsqlConnectionStringBuilder(pgBase) { Database = database, Pooling = false, Timeout = 15, SearchPath = "public,pg_catalog" }.ConnectionString;

        static int Main(string[] args)
        {
            int port = 1433;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--pg") pgBase = args[i + 1];
                else { Console.Error.WriteLine("usage: SqlServerStandIn [--port N] [--pg NPGSQL_CONNECTION_STRING]"); return 2; }
            }
            foreach (var db in new[] { "template1", DefaultDatabase })
                using (var conn = new NpgsqlConnection(PgConnectionString(db))) { conn.Open(); Helpers.Ensure(conn, db); }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            if (Socket.OSSupportsIPv6)
            {
                // "localhost" may resolve to ::1 first
                try { var v6 = new TcpListener(IPAddress.IPv6Loopback, port); v6.Start(); new Thread(() => Accept(v6)) { IsBackground = true }.Start(); }
                catch (SocketException) { }
            }
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + port);
            Accept(listener);
            return 0;
        }

        static void Accept(TcpListener listener)
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(new Session(client).Run) { IsBackground = true }.Start();
            }
        }
    }
}
