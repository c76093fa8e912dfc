using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.Server
{
    /// <summary>
    /// The console server (part 028) as README starts it, behind the net.tcp port-sharing stand-in:
    /// its tool mode saves the database settings, the server reads them at start and answers the
    /// project's own client on the shared port, creates the databases it is asked for through its
    /// DB layer (on the SQL Server stand-in, QC_SQLSERVER), and Enter stops it.
    /// </summary>
    public class ServerHostTests
    {
        private const string DbSettingsKey = @"SOFTWARE\Torritix\Quick Connect\DBConnectionStrings";

        [Fact]
        public void ConsoleServerServesSavedDbSettingsAndCreatesDbsUntilEnter()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, "028_TorritixQuickConnect"))) root = root.Parent;
            var exe = Path.Combine(root.FullName, "028_TorritixQuickConnect", "bin", "Debug", "Torritix.QuickConnect.ServerHosts.Console.exe");
            var sharing = Path.Combine(root.FullName, "stubs", "NetTcpPortSharing", "bin", "Debug", "NetTcpPortSharing.exe");

            DbConfig previous = Managers.RegistrySettingsManager.ReadConfigurationDbConfig();
            DbConfig previousExecution = Managers.RegistrySettingsManager.ReadExecutionDbConfig();
            Process portSharing = null, server = null;
            try
            {
                Process.Start("mono", string.Format("\"{0}\" \"/DBInfoQCConfiguration:Data Source=127.0.0.1,1;Initial Catalog=QCHostTest;User ID=qc;Password=x\"", exe)).WaitForExit();

                portSharing = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}.config\"", sharing, exe)) { RedirectStandardOutput = true, UseShellExecute = false });
                WaitFor(portSharing, "started");
                server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false });
                WaitFor(server, "server started");

                var clients = new QcClientManagersFactory(new QcServiceConnectionParameters("localhost", 8733));
                DbConfig served = null;
                for (int i = 0; served == null; i++)
                {
                    try
                    {
                        using (var client = clients.CreateQcServiceConfigurationClient())
                        {
                            served = client.Client.GetCurrentConfigurationDb();
                        }
                    }
                    catch (System.ServiceModel.CommunicationException) when (i < 60)
                    {
                        Thread.Sleep(500);
                    }
                }
                Assert.Equal("127.0.0.1,1", served.DataSource);
                Assert.Equal("QCHostTest", served.Database);

                string sqlServer = Environment.GetEnvironmentVariable("QC_SQLSERVER") ?? "127.0.0.1,1433";
                string name = "qchost" + Guid.NewGuid().ToString("N").Substring(0, 8);
                using (var client = clients.CreateQcServiceConfigurationClient())
                {
                    client.Client.CreateDbs(new DbConfig { DataSource = sqlServer, Database = name + "config", UserId = "sa", ClearTextPassword = "x" },
                                            new DbConfig { DataSource = sqlServer, Database = name + "exec", UserId = "sa", ClearTextPassword = "x" });
                    // the settings are switched only after both databases and their content exist
                    Assert.Equal(name + "config", client.Client.GetCurrentConfigurationDb().Database);
                }

                server.StandardInput.WriteLine();
                Assert.True(server.WaitForExit(30000));
            }
            finally
            {
                if (server != null && !server.HasExited) server.Kill();
                if (portSharing != null && !portSharing.HasExited) portSharing.Kill();
                Registry.LocalMachine.DeleteSubKeyTree(DbSettingsKey, false);
                if (previous != null) Managers.RegistrySettingsManager.SaveConfigurationDbConfig(previous);
                if (previousExecution != null) Managers.RegistrySettingsManager.SaveExecutionDbConfig(previousExecution);
            }
        }

        private static void WaitFor(Process process, string text)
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
        }
    }
}
