using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using JalneBex.ServiceModel;
using Xunit;
using Objects53 = JalneBex.ServiceModelPublic;
using Current = Torritix.QuickConnect.ServiceModel.Internal;
using CurrentXml = Torritix.QuickConnect.UnifiedConnectorModel.Internal.XmlTools;
using Qc53Xml = JalneBex.Common.XmlTools;

namespace Torritix.QuickConnect.Tests.JalneBex
{
    /// <summary>
    /// The 5.3 contracts that the server answers (IQcService, IQcSyncHistory, IConnectorProxy,
    /// IQcServiceConfiguration) and the data that its 5.3 layer converts to and from the current
    /// model through XML.
    /// </summary>
    public class Contracts53Tests
    {
        [Theory]
        [InlineData(typeof(IQcService))]
        [InlineData(typeof(IQcSyncHistory))]
        [InlineData(typeof(IConnectorProxy))]
        [InlineData(typeof(IQcServiceConfiguration))]
        public void ContractsLoadWithDistinctOperationNames(Type contract)
        {
            // a service host describes each contract the same way; two overloads under one wire
            // name would keep the server's 5.3 endpoints from opening
            var description = ContractDescription.GetContract(contract);
            Assert.NotEmpty(description.Operations);
        }

        [Fact]
        public void ConnectionCrossesBetweenTheModelsThroughItsXml()
        {
            // the server saves and lists a 5.3 client's connections by this XML round trip
            var old = new global::JalneBex.Common.Configuration.Connection { Name = "HR", ConnectorId = "LdapConnector", Description = "d" };
            old.ConnectionParameters.Add("server", "ldap.local");
            old.UniqueIdAttributes.Add("employeeId");
            old.Filters.Add("user", new global::JalneBex.Common.Configuration.Filter());
            old.PasswordSyncOptions.IsPasswordSyncEnabled = true;

            var current = CurrentXml.CreateFromXmlString<Current.Connection>(Qc53Xml.GetXmlRepresentation(old));
            Assert.Equal(new object[] { old.Id, "HR", "LdapConnector", "d", "ldap.local" },
                         new object[] { current.Id, current.Name, current.ConnectorId, current.Description, current.ConnectionParameters["server"].Value });
            Assert.Equal(new[] { "employeeId" }, current.UniqueIdAttributes.ToArray());

            var back = Qc53Xml.CreateFromXmlString<global::JalneBex.Common.Configuration.Connection>(CurrentXml.GetXmlRepresentation(current));
            Assert.Equal(new object[] { old.Id, "HR", "LdapConnector", "ldap.local", "employeeId", true, true },
                         new object[] { back.Id, back.Name, back.ConnectorId, back.ConnectionParameters["server"].Value, back.UniqueIdAttributes.Single(),
                                        back.Filters.ContainsKey("user"), back.PasswordSyncOptions.IsPasswordSyncEnabled });
        }

        [Fact]
        public void A53SharedKeyDecryptsItsConnectionsInTheCurrentModel()
        {
            // the migration hands the 5.x key string to the current AlgorithmFactory and decrypts the 5.x connections' parameters with it
            var old = new global::JalneBex.Common.Configuration.Connection { Name = "HR" };
            old.ConnectionParameters.Add("password", "pässwörd", true);
            using (var key = global::JalneBex.Common.Cryptography.AlgorithmFactory.CreateAes256Algorithm())
            using (var encryption = global::JalneBex.Common.Cryptography.Encryption.CreateNewEncryption(key))
            {
                encryption.EncryptConnectionParameters(old.ConnectionParameters);
                var current = CurrentXml.CreateFromXmlString<Current.Connection>(Qc53Xml.GetXmlRepresentation(old));
                using (var restored = Current.AlgorithmFactory.CreateFromString(Qc53Xml.GetXmlRepresentation(key)))
                using (var decryption = Current.Encryption.CreateNewEncryption(restored))
                {
                    decryption.DecryptConnectionParameters(current.ConnectionParameters);
                    Assert.Equal("pässwörd", current.ConnectionParameters["password"].Value);
                }
            }
        }

        [Fact]
        public void ConnectorInfoKeepsTheConnectorsImplementationBesideTheConsolesPages()
        {
            // the current model writes the console's page settings among the connector's own; a 5.3 client gets the connector's
            var current = CurrentXml.CreateFromXmlString<Torritix.QuickConnect.ServiceModel.QcConnectorInfo>(
                "<ConnectorInfo><Id>AD</Id><ImplementationDll>Ad.dll</ImplementationDll><ImplementationType>Ad.Impl</ImplementationType><SupportsContainers>true</SupportsContainers>" +
                "<UIConfiguration><ImplementationDll>AdUI</ImplementationDll><ImplementationType>AdUI.Pages</ImplementationType></UIConfiguration></ConnectorInfo>");
            var old = Qc53Xml.CreateFromXmlString<ConnectorInfo>(CurrentXml.GetXmlRepresentation(current));
            Assert.Equal(new object[] { "AD", "Ad.dll", "Ad.Impl", true }, new object[] { old.Id, old.ImplementationDll, old.ImplementationType, old.SupportsContainers });
        }

        [Fact]
        public void MailConfigCrossesBetweenTheModelsWithItsEncryptedPassword()
        {
            var password = new Current.SecureParameter { EncryptedValue = new byte[] { 1, 2, 3, 250 } };
            var current = new Current.EmailConfig(Guid.NewGuid())
            {
                ConfigName = "mail",
                ConfigType = Current.EmailConfigType.Smtp,
                IsDefault = true,
                Config = new Current.EmailSmtpConfig
                {
                    SmtpServer = "smtp.example.local", SmtpPort = 587, UseSSL = true, UseCredentials = true,
                    UserName = "qc", SenderName = "Sync", SenderEmail = "qc@example.local", UserPassword = password
                }
            };

            var old = Qc53Xml.CreateFromXmlString<EmailConfig>(CurrentXml.GetXmlRepresentation(current));
            Assert.Equal(current.Id, old.Id);
            Assert.Equal(EmailConfigType.Smtp, old.ConfigType);
            Assert.Equal("smtp.example.local", old.Config.SmtpServer);
            Assert.Equal(587, old.Config.SmtpPort);

            var back = CurrentXml.CreateFromXmlString<Current.EmailConfig>(Qc53Xml.GetXmlRepresentation(old));
            var smtp = (Current.EmailSmtpConfig)back.Config;
            Assert.Equal(new object[] { "mail", true, "smtp.example.local", 587, true, "qc", "Sync", "qc@example.local" },
                         new object[] { back.ConfigName, back.IsDefault, smtp.SmtpServer, smtp.SmtpPort, smtp.UseSSL, smtp.UserName, smtp.SenderName, smtp.SenderEmail });
            Assert.True(smtp.UserPassword.IsEncrypted);
            Assert.Equal(password.EncryptedValue, smtp.UserPassword.EncryptedValue);
        }

        [Fact]
        public void PasswordRuleKeepsItsTransformationExtensionAcrossTheModels()
        {
            var extension = new Torritix.QuickConnect.ServiceModel.ExtensionCommand { Id = "ScriptExtension" };
            extension.Parameters.Add(new Torritix.QuickConnect.ServiceModel.ExtensionParameter("script", "$p.ToUpper()", false));
            var current = new Current.PasswordSynchronizationRule { SourceObjectType = "user", RetryCount = 3, PasswordTransformationExtension = extension };

            var old = Qc53Xml.CreateFromXmlString<global::JalneBex.Common.Configuration.PasswordSynchronizationRule>(CurrentXml.GetXmlRepresentation(current));
            Assert.Equal(current.Id, old.Id);
            Assert.Equal(3, old.RetryCount);
            Assert.NotNull(old.PasswordTransformationExtension);

            var back = CurrentXml.CreateFromXmlString<Current.PasswordSynchronizationRule>(Qc53Xml.GetXmlRepresentation(old));
            Assert.Equal("user", back.SourceObjectType);
            Assert.Equal("ScriptExtension", back.PasswordTransformationExtension.Id);
            Assert.Equal("$p.ToUpper()", back.PasswordTransformationExtension.Parameters["script"].Value);
        }

        [Fact]
        public void ExchangeMailConfigHasNoSmtpSettings()
        {
            var current = new Current.EmailConfig(Guid.NewGuid()) { ConfigName = "ex", ConfigType = Current.EmailConfigType.Exchange, Config = new Current.EmailExchangeConfig() };

            var old = Qc53Xml.CreateFromXmlString<EmailConfig>(CurrentXml.GetXmlRepresentation(current));
            Assert.Equal(EmailConfigType.Exchange, old.ConfigType);
            Assert.Null(old.Config);
            // the empty id alone makes a configuration the default one
            Assert.False(old.IsDefault);
            Assert.True(new EmailConfig(Guid.Empty).IsDefault);

            var back = CurrentXml.CreateFromXmlString<Current.EmailConfig>(Qc53Xml.GetXmlRepresentation(old));
            Assert.Equal(Current.EmailConfigType.Exchange, back.ConfigType);
            Assert.IsType<Current.EmailExchangeConfig>(back.Config);
        }

        [Fact]
        public void SyncHistoryFilterDescriptorsTravelAsKnownTypes()
        {
            var inner = new QcPropertyDescriptor[] { new QcAttributePropertyDescriptor("cn"), new QcParentObjectPropertyDescriptor("parent") };
            var filters = new[]
            {
                new PropertyFilter(new MultiplePropertyDescriptor("name", inner, "{0} ({1})"), "a*"),
                new PropertyFilter(new QcNestedOperationsPropertyDescriptor("cookie", "Nested"), "b")
            };
            var serializer = new DataContractSerializer(typeof(PropertyFilter[]));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, filters);
            stream.Position = 0;
            var read = (PropertyFilter[])serializer.ReadObject(stream);

            var multiple = Assert.IsType<MultiplePropertyDescriptor>(read[0].PropertyDescriptor);
            Assert.Equal("{0} ({1})", multiple.Format);
            Assert.IsType<QcParentObjectPropertyDescriptor>(multiple.InnerDescriptors[1]);
            Assert.Equal(QcPropertySource.ParentObject, multiple.InnerDescriptors[1].PropertySource);
            Assert.Equal("Nested", read[1].PropertyDescriptor.PropertyDisplayName);
            Assert.Equal("cookie", read[1].PropertyDescriptor.PropertyName);
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class ObjectsReader53 : Objects53.IQCObjectsReaderContract
        {
            public Guid CreateObjectsChannel(string connectionName, string objectType, Objects53.FilterForObjects filter) { return Guid.Empty; }
            public Guid CreateMappedObjectsChannel(Objects53.QCObjectEntry qcObjectEntry) { return Guid.Empty; }
            public IList<Objects53.QCObjectEntry> GetObjectsPage(Guid channelId, int pageSize) { return new List<Objects53.QCObjectEntry>(); }
            public IList<Objects53.QCObjectEntry> GetMappedObjectsPage(Guid channelId, int pageSize) { return new List<Objects53.QCObjectEntry> { new Objects53.QCObjectEntry("mapped", channelId, null) }; }
            public bool MapObjects(Objects53.QCObjectEntry obj1, Objects53.QCObjectEntry obj2, out string errorMessage) { errorMessage = null; return true; }
            public bool UnmapObjects(Objects53.QCObjectEntry obj1, Objects53.QCObjectEntry obj2, out string errorMessage) { errorMessage = null; return true; }
            public bool CloseSyncHistoryChannel(Guid channelId) { return true; }
        }

        [Fact]
        public void ObjectsReaderClientPagesAMappedChannelThroughTheMappedOperation()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress("net.tcp://localhost:" + port + "/objects53");
            var host = new ServiceHost(new ObjectsReader53());
            host.AddServiceEndpoint(typeof(Objects53.IQCObjectsReaderContract), binding, address.Uri);
            host.Open();
            try
            {
                var client = new Objects53.QCObjectsReaderClient(binding, address);
                Assert.Equal("mapped", Assert.Single(client.GetMappedObjectsPage(Guid.NewGuid(), 10)).ConnectionName);
                client.Close();
            }
            finally
            {
                host.Abort();
            }
        }
    }
}
