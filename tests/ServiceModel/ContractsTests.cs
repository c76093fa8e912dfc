using System;
using System.IO;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModel.Internal.Cert;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.ServiceModel
{
    public class ContractsTests
    {
        [Fact]
        public void AProvisioningStepKeepsItsTargetContainerThroughXml()
        {
            var settings = SyncSettingsFactory.CreateProvisionSyncSettings();
            ((ProvisionSyncSettings)settings.InnerSettings).TargetContainer = new ContainerRule(new ContainerNode("ou=Target,dc=example,dc=local"));
            var step = new WorkflowStep { Name = "p", StepSyncSettings = settings };

            var copy = XmlTools.CreateFromXmlString<WorkflowStep>(step.GetXmlRepresentation());

            Assert.Equal("ou=Target,dc=example,dc=local", ((ProvisionSyncSettings)copy.StepSyncSettings.InnerSettings).TargetContainer.FixedContainer.ContainerId);
        }

        [Fact]
        public void RequestsKeepTheirKindAndContentThroughXml()
        {
            var provision = RequestFactory.CreateProvisionRequest();
            var inner = provision.AsProvisionRequest();
            inner.ObjectType = "user";
            inner.Name = "CN=a";
            inner.Attributes.Add(new QcAttribute("mail", "a@b"));
            inner.NestedOperations.Add(new NestedOperationsDescriptor { Cookie = "c", OperationsCount = 2 });
            var deprovision = RequestFactory.CreateDeprovisionRequest();
            deprovision.AsDeprovisionRequest().DeprovisionActionType = DeprovisionAction.Modify;

            var p = XmlTools.CreateFromXmlString<Request>(provision.GetXmlRepresentation());
            var d = XmlTools.CreateFromXmlString<Request>(deprovision.GetXmlRepresentation());

            Assert.Equal(provision.RequestId, p.RequestId);
            Assert.Equal("user", p.AsProvisionRequest().ObjectType);
            Assert.Equal("a@b", p.AsProvisionRequest().Attributes["mail"].Values.Cast<object>().Single());
            Assert.Equal(2, p.AsProvisionRequest().NestedOperations.Single().OperationsCount);
            Assert.Null(p.AsUpdateRequest());
            Assert.Equal(DeprovisionAction.Modify, d.AsDeprovisionRequest().DeprovisionActionType);
        }

        [Fact]
        public void UnknownRequestTypeIsRejected()
        {
            Assert.Throws<InvalidOperationException>(() => XmlTools.CreateFromXmlString<Request>("<request requestType=\"Other\" />"));
        }

        [Theory]
        [InlineData(ExecutionStage.Finished, null, true, RunStatus.Success)]
        [InlineData(ExecutionStage.Stopped, null, true, RunStatus.PartialSuccess)]
        [InlineData(ExecutionStage.Finished, "one object failed", true, RunStatus.PartialSuccess)]
        [InlineData(ExecutionStage.Failed, "broken", true, RunStatus.Failed)]
        [InlineData(ExecutionStage.InProgress, null, false, RunStatus.Success)]
        public void RunStatusFollowsStageErrorAndEndTime(ExecutionStage stage, string error, bool ended, RunStatus expected)
        {
            var end = ended ? DateTime.Now : DateTime.MinValue;
            var status = new MappingStatus(1, false, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, "a", "b", "u", "u",
                ExecutionMode.ApplyChanges, stage, new QcCounterCollection(), error, Guid.Empty, "svc", false, DateTime.Now, end);

            Assert.Equal(expected, status.Status);
            Assert.Equal(ended, status.IsFinished);
        }

        [Fact]
        public void WorkflowIsPartlySuccessfulWhenAStepFailed()
        {
            var failedStep = new WorkflowStepStatus(1, Guid.NewGuid(), "s", SyncSettingsType.Update, Guid.Empty, "a", Guid.Empty, "b",
                ExecutionStage.Failed, new QcCounterCollection(), "x", DateTime.Now, DateTime.Now);
            var workflow = new WorkflowStatus(1, Guid.NewGuid(), "w", ExecutionMode.ApplyChanges, ExecutionStage.Finished, null, new[] { failedStep }, null,
                Guid.Empty, "svc", true, DateTime.Now, DateTime.Now);

            Assert.Equal(RunStatus.Failed, failedStep.Status);
            Assert.Equal(RunStatus.PartialSuccess, workflow.Status);
        }

        [Fact]
        public void ConnectorInfoReadsFlagsWithTheirFallbacks()
        {
            var info = XmlTools.CreateFromXmlString<QcConnectorInfo>(
                "<ConnectorInfo><Id>ad</Id><ImplementationDll>ad.dll</ImplementationDll><DefaultAnchor>objectGUID;;sid;</DefaultAnchor>" +
                "<SupportsContainers>True</SupportsContainers><SupportsRename>False</SupportsRename><SupportsNamesExceptObjectTypes>a;b</SupportsNamesExceptObjectTypes>" +
                "<UIConfiguration><ImplementationDll>ui.dll</ImplementationDll></UIConfiguration></ConnectorInfo>");

            Assert.Equal("ad.dll", info.ImplementationDll);
            Assert.Equal("ui.dll", info.UIConfiguration.ImplementationDll);
            Assert.Equal(new[] { "objectGUID", "sid" }, info.UniqueID);
            Assert.True(info.SupportsMove);
            Assert.False(info.SupportsRename);
            Assert.Equal(new[] { "a", "b" }, info.SupportsNamesExceptObjectTypes);
            Assert.True(info.IsNotLicensed);
            Assert.Equal(info.UniqueID, XmlTools.CreateFromXmlString<QcConnectorInfo>(info.GetXmlRepresentation()).UniqueID);
        }

        [Fact]
        public void EntryFiltersBecomePropertyAndAttributeFilters()
        {
            var filter = new QcEntryFilter { Name = "a*" };
            filter["mail"] = "x";

            var result = ToolsForPropertyFilters.GetPropertyFilters(filter);

            Assert.Equal(new[] { "Name", "mail" }, result.Select(f => f.PropertyDescriptor.PropertyName));
            Assert.Equal(new[] { QcPropertySource.Property, QcPropertySource.Attribute }, result.Select(f => f.PropertyDescriptor.PropertySource).ToArray());
            Assert.Empty(ToolsForPropertyFilters.GetPropertyFilters(null));
        }

        [Fact]
        public void NestedOperationsAndParentDescriptorsTravelAsTheBaseType()
        {
            var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(QcPropertyDescriptor[]));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, new QcPropertyDescriptor[] { new QcNestedOperationsPropertyDescriptor("cookie", "Members"), new QcParentObjectPropertyDescriptor("Name") });
            stream.Position = 0;

            var read = (QcPropertyDescriptor[])serializer.ReadObject(stream);

            Assert.Equal(new[] { QcPropertySource.NestedOperations, QcPropertySource.ParentObject }, read.Select(d => d.PropertySource).ToArray());
        }

        [Fact]
        public void HistoryFiltersAreConvertedFieldByField()
        {
            var converter = new ConverterForSyncHistoryFilters();

            var mapping = converter.Convert(new QcMappingSyncHistoryQueryFilter { ConnectionName1 = "a", ConnectionName2 = "b", ObjectType2 = "u", ServiceNameFilter = "s" });
            var workflow = converter.Convert(new QcWorkflowSyncHistoryQueryFilter { WorkflowNameFilter = "w" });

            Assert.Equal(new[] { "a", "b", "u", "s" }, new[] { mapping.Connection1, mapping.Connection2, mapping.ObjectType2, mapping.ServiceNameFilter });
            Assert.Equal("w", workflow.WorkflowNameFilter);
            Assert.Null(converter.Convert((QcMappingSyncHistoryQueryFilter)null));
        }

        [Fact]
        public void CodeFilesOpenOnlyWithTheirPassword()
        {
            string file = Path.GetTempFileName();
            try
            {
                var codeFile = new CodeFile { DataSource = "sql", ConfigurationDb = "cfg", ExecutionDb = "exe", EncryptionKey = DbWizardUtils.CreateSharedKey() };
                DbWizardUtils.SaveCodeFile(file, "secret", codeFile);

                CodeFile read;
                string title, message;
                Assert.True(DbWizardUtils.TryReadCodeFile(file, "secret", out read, out title, out message));
                Assert.Equal(codeFile.EncryptionKey, read.EncryptionKey);
                Assert.False(DbWizardUtils.TryReadCodeFile(file, "other", out read, out title, out message));
                Assert.Equal("Wrong password", title);
                Assert.False(DbWizardUtils.TryReadCodeFile(file, null, out read, out title, out message));

                DbWizardUtils.SaveCodeFile(file, null, codeFile);
                Assert.True(DbWizardUtils.TryReadCodeFile(file, null, out read, out title, out message));
                Assert.Equal("exe", read.ExecutionDb);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ExchangeMailConfigurationRoundTrips()
        {
            var config = new EmailConfig { ConfigName = "ex", ConfigType = EmailConfigType.Exchange, Config = new EmailExchangeConfig() };

            var copy = config.Clone();

            Assert.IsType<EmailExchangeConfig>(copy.Config);
            Assert.Empty(copy.Config.GetSecureParameters());
        }

        [Fact]
        public void EmbeddedClientCertificateChainsToTheEmbeddedRoot()
        {
            var validator = new CustomCertificateValidator();

            Assert.True(CertificateStore.ClientCertificate.HasPrivateKey);
            validator.Validate(CertificateStore.ClientCertificate);
            validator.Validate(CertificateStore.ServiceCertificate);
            Assert.ThrowsAny<Exception>(() => validator.Validate(CertificateStore.CACertificate));
        }
    }
}
