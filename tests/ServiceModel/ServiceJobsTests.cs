using System;
using System.IO;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.ServiceModel
{
    public class ServiceJobsTests
    {
        [Fact]
        public void SecureAttributesTravelEncryptedAndComeBackPlain()
        {
            using (Encryption encryption = Encryption.CreateNewEncryption(AlgorithmFactory.CreateAes256Algorithm()))
            {
                var encrypted = encryption.EncryptQcAttribute(new QcAttribute("pwd", new[] { "s3cret", "other" }));

                Assert.True(encrypted.Encrypted && encrypted.Secure);
                Assert.Equal("*****", encrypted.GetStringValue());
                var decrypted = encryption.DecryptQcAttribute(encrypted);
                Assert.False(decrypted.Encrypted);
                Assert.Equal(new[] { "s3cret", "other" }, decrypted.Values.Cast<string>().ToArray());
            }
        }

        [Fact]
        public void SavingAnExtensionEncryptsOnlyItsSecureParametersOnce()
        {
            using (Encryption encryption = Encryption.CreateNewEncryption(AlgorithmFactory.CreateAes256Algorithm()))
            {
                var command = new ExtensionCommand { Id = "x" };
                command.Parameters.Add(new ExtensionParameter("user", "bob", false));
                command.DynamicParameters.Add(new ExtensionParameter("pwd", "s3cret", true));

                encryption.EncryptExtension(command);
                byte[] first = command.DynamicParameters["pwd"].EncryptedValue;
                encryption.EncryptExtension(command);

                Assert.False(command.Parameters["user"].IsEncrypted);
                Assert.Same(first, command.DynamicParameters["pwd"].EncryptedValue);
                Assert.Equal("s3cret", encryption.DecryptString(first));
            }
        }

        [Fact]
        public void AnExtensionWithAnEmptySecureParameterIsWrittenAfterEncryption()
        {
            using (Encryption encryption = Encryption.CreateNewEncryption(AlgorithmFactory.CreateAes256Algorithm()))
            {
                var command = new ExtensionCommand { Id = "x" };
                command.DynamicParameters.Add(new ExtensionParameter("pwd", "", true));

                encryption.EncryptExtension(command);
                var copy = command.Clone();

                Assert.True(copy.DynamicParameters["pwd"].IsEncrypted);
                Assert.True(copy.DynamicParameters["pwd"].IsEmpty);
            }
        }

        [Fact]
        public void PasswordHashesMatchOnlyForTheSamePassword()
        {
            using (Encryption encryption = Encryption.CreateNewEncryption(AlgorithmFactory.CreateAes256Algorithm()))
            {
                Assert.Equal(encryption.CreateMD5Hash("pass"), encryption.CreateMD5Hash("pass"));
                Assert.NotEqual(encryption.CreateMD5Hash("pass"), encryption.CreateMD5Hash("Pass"));
            }
        }

        [Fact]
        public void WorkflowKeepsItsMailNotificationsThroughXml()
        {
            var workflow = new Workflow { Name = "w" };
            workflow.EmailWorkflowNotificationConfig.EMailConfigId = Guid.NewGuid();
            workflow.EmailWorkflowNotificationConfig.EmailNotifConfigs.Add(new EmailNotificationEventConfig
            {
                EMailNotificationEvent = EMailNotificationEvents.WorkflowCompletedWithError,
                EMailRecipients = "ops@example.org",
                EMailSubject = "failed",
                NotificationStepsIndexes = "1-2"
            });
            workflow.Steps.Add(new WorkflowStep { Name = "s" });

            var copy = XmlTools.CreateFromXmlString<Workflow>(workflow.XmlRepresentation);

            Assert.Equal(workflow.EmailWorkflowNotificationConfig.EMailConfigId, copy.EmailWorkflowNotificationConfig.EMailConfigId);
            var config = copy.EmailWorkflowNotificationConfig.EmailNotifConfigs.Single();
            Assert.Equal(EMailNotificationEvents.WorkflowCompletedWithError, config.EMailNotificationEvent);
            Assert.Equal("ops@example.org", config.EMailRecipients);
            Assert.Equal("s", copy.Steps.Single().Name);
        }

        [Fact]
        public void ConnectionReadsThe5xLayoutTheMigrationHandsIt()
        {
            var parameter = new ConnectionParameter("server", "dc1", false);
            var scopeNode = new ScopeNode(new ContainerNode("OU=a"), ScopeEntryType.Exclude);
            var filter = new Filter();
            filter.ExplExcludeAnchors.Add(Guid.NewGuid());
            string xml = "<connection id=\"{6F9619FF-8B86-D011-B42D-00C04FC964FF}\" name=\"HR\" connectorId=\"ldap\" description=\"\">"
                + "<uniqueId><uniqueIdAttr>objectGUID</uniqueIdAttr></uniqueId>"
                + "<connectionParams>" + parameter.XmlRepresentation + "</connectionParams>"
                + "<scope>" + scopeNode.XmlRepresentation + "</scope>"
                + "<filters><objectTypeFilter objectType=\"user\">" + filter.XmlRepresentation + "</objectTypeFilter></filters>"
                + "<pwdSyncOptions isPwdSyncEnabled=\"true\" runScript=\"false\"><pwdSyncScript /></pwdSyncOptions></connection>";

            var connection = XmlTools.CreateFromXmlString<Connection>(xml);

            Assert.Equal(new Guid("6F9619FF-8B86-D011-B42D-00C04FC964FF"), connection.Id);
            Assert.Equal("dc1", connection.ConnectionParameters["server"].Value);
            Assert.Equal(new[] { "objectGUID" }, connection.UniqueIdAttributes.ToArray());
            Assert.Equal(ScopeEntryType.Exclude, connection.Scope.Single().Type);
            Assert.Equal(filter.ExplExcludeAnchors, connection.Filters["USER"].ExplExcludeAnchors);
            Assert.True(connection.PasswordSyncOptions.IsPasswordSyncEnabled);
            Assert.False(connection.UseRemoteConnector);
        }

        [Fact]
        public void ExtensionsManagerSkipsWhatItCannotLoad()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            try
            {
                string config = Path.Combine(folder, QcExtensionsManager.ConfigurationFileName);
                File.WriteAllText(config, "<extensions><extension assembly=\"missing.dll\" /><extension assembly=\""
                    + typeof(QcAttribute).Assembly.Location + "\" /></extensions>");

                var manager = new QcExtensionsManager(config);

                Assert.Empty(manager.ExtensionAdapters);
                Assert.Empty(manager.GetExtensionInfos(ExtensionTargets.ValueGenerationRule));
                Assert.Throws<ArgumentException>(() => manager.CreatePowerShellScriptExtensionAdapter());
                Assert.Empty(new QcExtensionsManager(Path.Combine(folder, "absent.config")).ExtensionAdapters);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
