using System;
using System.IO;
using Microsoft.Win32;
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.ServiceModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.Server
{
    /// <summary>
    /// The server hosts' tool mode (any argument): database settings given on the command line
    /// land in the registry where the service reads them at start; anything else prints the usage.
    /// </summary>
    public class ServerToolsTests
    {
        private const string DbSettingsKey = @"SOFTWARE\Torritix\Quick Connect\DBConnectionStrings";

        [Fact]
        public void CommandLineSavesBothDatabasesForTheService()
        {
            DbConfig previousConfiguration = Managers.RegistrySettingsManager.ReadConfigurationDbConfig();
            DbConfig previousExecution = Managers.RegistrySettingsManager.ReadExecutionDbConfig();
            try
            {
                Tools.ProcessCommandLine(new[]
                {
                    "/DBInfoQCConfiguration:Data Source=dbhost;Initial Catalog=QCConfig;User ID=qc;Password=s3cret",
                    "-DBInfoQCExecutionData=\"Data Source=dbhost;Initial Catalog=QCExec;Integrated Security=True\""
                });

                DbConfig configuration = Managers.RegistrySettingsManager.ReadConfigurationDbConfig();
                Assert.Equal("dbhost", configuration.DataSource);
                Assert.Equal("QCConfig", configuration.Database);
                Assert.Equal("qc", configuration.UserId);
                Assert.Equal(0, configuration.IntegratedSecurity);
                Assert.Equal("s3cret", Encryption.LocalEncryption.DecryptString(configuration.EncryptedPassword));

                DbConfig execution = Managers.RegistrySettingsManager.ReadExecutionDbConfig();
                Assert.Equal("QCExec", execution.Database);
                Assert.Equal(1, execution.IntegratedSecurity);
            }
            finally
            {
                // The machine keeps the settings it had before, so a server started later is not
                // pointed at the test's database.
                Registry.LocalMachine.DeleteSubKeyTree(DbSettingsKey, false);
                if (previousConfiguration != null)
                {
                    Managers.RegistrySettingsManager.SaveConfigurationDbConfig(previousConfiguration);
                }
                if (previousExecution != null)
                {
                    Managers.RegistrySettingsManager.SaveExecutionDbConfig(previousExecution);
                }
            }
        }

        [Theory]
        [InlineData("/?")]
        [InlineData("-help")]
        [InlineData("/unknown")]
        [InlineData("/DBInfoQCConfiguration")]
        [InlineData("/DBInfoQCConfiguration:Initial Catalog=OnlyDb")]
        [InlineData("/DBInfoQCConfiguration:not a connection string")]
        public void AnythingElsePrintsTheUsage(string argument)
        {
            TextWriter console = System.Console.Out;
            var output = new StringWriter();
            System.Console.SetOut(output);
            try
            {
                Tools.ProcessCommandLine(new[] { argument });
            }
            finally
            {
                System.Console.SetOut(console);
            }

            Assert.Contains("/DBInfoQCConfiguration", output.ToString());
            Assert.Single(output.ToString().Split('\n'), l => l.StartsWith("Usage:"));
        }
    }
}
