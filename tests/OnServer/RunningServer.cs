using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>
    /// The console server (part 028) as README starts it, behind the net.tcp port-sharing stand-in, with a registry of
    /// its own (MONO_REGISTRY_PATH) and new configuration and execution databases on the SQL Server stand-in, made by
    /// the server itself (CreateDbs through the project's own client). One server for every test of the collection.
    /// </summary>
    public sealed class RunningServer : IDisposable
    {
        public const string Name = "the running server";

        public static readonly string SqlServer = Environment.GetEnvironmentVariable("QC_SQLSERVER") ?? "127.0.0.1,1433";

        public readonly string Tag = "qcsrv" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly string Root, ServerExe, Work;
        public readonly DbConfig ConfigurationDb, ExecutionDb;
        internal readonly QcClientManagersFactory Clients = new QcClientManagersFactory(new QcServiceConnectionParameters("localhost", 8733));

        private Process portSharing, server;
        private static RunningServer current;

        public RunningServer()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (root != null && !Directory.Exists(Path.Combine(root.FullName, "028_TorritixQuickConnect"))) root = root.Parent;
            // a test build outside the repository names it in QC_ROOT
            Root = root?.FullName ?? Environment.GetEnvironmentVariable("QC_ROOT");
            ServerExe = Path.Combine(Root, "028_TorritixQuickConnect", "bin", "Debug", "Torritix.QuickConnect.ServerHosts.Console.exe");
            Work = Path.Combine(Path.GetTempPath(), Tag);
            Directory.CreateDirectory(Work);
            ConfigurationDb = Db(Tag + "config");
            ExecutionDb = Db(Tag + "exec");
            current = this;

            try
            {
                portSharing = Start(Path.Combine(Root, "stubs", "NetTcpPortSharing", "bin", "Debug", "NetTcpPortSharing.exe"), "\"" + ServerExe + ".config\"");
                WaitFor(portSharing, "started");
                StartServer();
                Call(() => { using (var client = Clients.CreateQcServiceConfigurationClient()) client.Client.CreateDbs(ConfigurationDb, ExecutionDb); });
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public static DbConfig Db(string name) => new DbConfig { DataSource = SqlServer, Database = name, UserId = "sa", ClearTextPassword = "x" };

        /// <summary>
        /// Under Mono a thread that opened a WCF channel keeps an ambient transaction (tests/SqlServerStandIn): client calls run on a
        /// thread of their own. A call that gets no answer in five minutes (Mono's listener now and then leaves a connection
        /// unanswered, and the client then waits for ever) fails the test instead of holding up the run.
        /// </summary>
        public static void OnOwnThread(Action work)
        {
            var task = Task.Factory.StartNew(work, TaskCreationOptions.LongRunning);
            if (Task.WaitAny(new Task[] { task }, TimeSpan.FromMinutes(5)) < 0) throw new TimeoutException("no answer from the server in five minutes");
            task.GetAwaiter().GetResult();
        }

        /// <summary>A client call on its own thread, tried again while the server's hosts are still opening.</summary>
        public static void Call(Action call)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    OnOwnThread(call);
                    return;
                }
                catch (Exception e) when (i < 60 && (e is EndpointNotFoundException || e.Message.EndsWith("/EndpointNotFound")))
                {
                    current?.StartAgainIfEnded();
                    Thread.Sleep(500);
                }
            }
        }

        public static T Call<T>(Func<T> call)
        {
            T result = default(T);
            Call(() => { result = call(); });
            return result;
        }

        /// <summary>Enter stops the server; it is started again on the same databases and registry.</summary>
        public void Restart()
        {
            StopServer();
            StartServer();
            Call(() => { using (var client = Clients.CreateQcServiceConfigurationClient()) client.Client.GetCurrentConfigurationDb(); });
        }

        /// <summary>
        /// The Windows service host (036) in place of the console server while the calls run, under mono-service as
        /// README starts it, on the same databases and registry; kill stops it, and the console server starts again.
        /// </summary>
        public void AsService(Action calls)
        {
            StopServer();
            server = null;  // not the console server to start again while the service's hosts open
            try
            {
                MonoService(Path.Combine(Root, "036_TorritixQuickConnect", "bin", "Debug", "Torritix.QuickConnect.ServerHosts.Service.exe"), new Dictionary<string, string>(), calls);
            }
            finally
            {
                StartServer();
            }
        }

        /// <summary>A service program of the build under mono-service as README starts it (the server's registry, the given environment) while the calls run; kill stops it.</summary>
        public void MonoService(string exe, IDictionary<string, string> environment, Action calls)
        {
            string lockFile = Path.Combine(Work, Path.GetFileNameWithoutExtension(exe) + ".lock"), pid = null;
            var start = new ProcessStartInfo("mono-service", string.Format("-l:{0} -d:{1} {2}", lockFile, Path.GetDirectoryName(exe), Path.GetFileName(exe))) { UseShellExecute = false };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Work;
            foreach (var variable in environment) start.EnvironmentVariables[variable.Key] = variable.Value;
            Process.Start(start).WaitForExit();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => File.Exists(lockFile) && (pid = File.ReadAllText(lockFile).Trim()).Length > 0, 30000), "mono-service wrote no pid");
                calls();
                Process.Start("kill", pid).WaitForExit();
                Assert.True(SpinWait.SpinUntil(() => !Directory.Exists("/proc/" + pid), 30000), "the service did not stop");
            }
            finally
            {
                if (pid != null && Directory.Exists("/proc/" + pid)) Process.Start("kill", "-9 " + pid).WaitForExit();
            }
        }

        /// <summary>
        /// Under Mono the server process now and then ends on the runtime's own assertion (the abort of Novell LDAP's
        /// reader thread when a connection closes): it is started again on the same databases and registry.
        /// </summary>
        private void StartAgainIfEnded()
        {
            if (server == null || !server.HasExited) return;
            System.Console.WriteLine("the server ended (exit code {0}); started again", server.ExitCode);
            StartServer();
        }

        private void StartServer()
        {
            server = Start(ServerExe, "");
            WaitFor(server, "server started");
        }

        private void StopServer()
        {
            if (server == null || server.HasExited) return;
            server.StandardInput.WriteLine();
            if (!server.WaitForExit(30000)) server.Kill();
        }

        public void Dispose()
        {
            StopServer();
            if (portSharing != null && !portSharing.HasExited) portSharing.Kill();
            OnOwnThread(() =>
            {
                foreach (var db in new[] { ConfigurationDb, ExecutionDb })
                    if (ConfigurationManagers.ConfigManagers.DbConfigurationManager.IsDbExists(db)) ConfigurationManagers.ConfigManagers.DbConfigurationManager.DropDb(db);
            });
            Directory.Delete(Work, true);
        }

        private Process Start(string exe, string arguments) => Start(exe, arguments, Work);

        /// <summary>A program under mono, with its input and output redirected and the given Mono registry.</summary>
        internal static Process Start(string exe, string arguments, string registry)
        {
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            return Process.Start(start);
        }

        internal static void WaitFor(Process process, string text)
        {
            string line;
            do
            {
                var read = process.StandardOutput.ReadLineAsync();
                Assert.True(read.Wait(60000), "no output from " + process.StartInfo.Arguments);
                line = read.Result;
                Assert.NotNull(line);
            }
            while (!line.Contains(text));
            // the rest of the output is read on, so that the process never waits on a full pipe
            Task.Run(() => { while (process.StandardOutput.ReadLine() != null) { } });
        }
    }

    [CollectionDefinition(RunningServer.Name)]
    public class RunningServerCollection : ICollectionFixture<RunningServer>
    {
    }
}
