using System;
using System.IO;
using System.Linq;
using System.Xml;
using Torritix.QuickConnect.Migration;
using Torritix.QuickConnect.Migration.XmlConvertation;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.ValbeRia.Migration.XmlConvertation;
using Xunit;

namespace Torritix.QuickConnect.Tests.Migration
{
    public class ConnectionMigrationTests
    {
        static Connection52 OldConnection(string connectorId, params string[] nameValues)
        {
            var conn = new Connection52(Guid.NewGuid()) { Name = "old " + connectorId, ConnectorId = connectorId };
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                conn.ConnectionParameters.Add(nameValues[i], nameValues[i + 1]);
            }
            return conn;
        }

        [Fact]
        public void GenericLdapConnectionOf51IsRebuiltWithTheCurrentParameters()
        {
            var old = OldConnection("GenericLDAPConnector",
                "server", "ldap.example.org", "port", "1389", "user", "cn=admin", "password", "pw",
                "use-service-account", "false", "secure-sockets-layer", "true",
                "naming-attributes", "inetOrgPerson;uid;organizationalUnit;ou",
                "naming-contexts", "<namingContexts><namingContext dn=\"dc=example,dc=org\" isManuallyAdded=\"true\" isChecked=\"false\"/></namingContexts>",
                "delegation", "true");
            old.UniqueIdAttributes.Add("entryUUID");
            old.PasswordSyncOptions.PostSyncScript = "Write-Host done";
            old.PasswordSyncOptions.RunPostSyncScript = true;

            Connection conn = MigrationUtils.FixConnection50(old, false);
            var p = conn.ConnectionParameters;

            Assert.Equal(old.Id, conn.Id);
            Assert.Equal("ldap.example.org", p["server"].Value);
            Assert.Equal("1389", p["port"].Value);
            Assert.Equal("cn=admin", p["user"].Value);
            Assert.Equal("BindWithCredentials", p["bind-type"].Value);
            Assert.Equal("True", p["ssl"].Value);
            Assert.Equal("inetOrgPerson;uid;organizationalUnit;ou", p["naming-attributes"].Value);
            Assert.Contains("<dn>dc=example,dc=org</dn><isChecked>False</isChecked><isManuallyAdded>True</isManuallyAdded>", p["naming-contexts"].Value);
            Assert.False(p.Contains("delegation"));
            Assert.Equal("entryUUID", conn.UniqueIdAttributes.Single());

            var handler = conn.ExtensionHandlers.Single();
            Assert.True(handler.IsEnabled);
            Assert.Equal("Write-Host done", handler.ExtensionCommand.Parameters["ScriptText"].Value);
        }

        [Theory]
        [InlineData("true", "false", "BindUsingServiceAccount", true)]
        [InlineData("false", "false", "BindWithCredentials", true)]
        [InlineData("true", "true", "BindWithCredentials", false)]
        public void ServiceAccountAndAnonymousFlagsBecomeABindType(string useServiceAccount, string anonymous, string bindType, bool keepsUser)
        {
            var old = OldConnection("GenericLDAPConnector", "user", "cn=admin", "use-service-account", useServiceAccount, "anonymous", anonymous);

            var p = MigrationUtils.FixConnection50(old, false).ConnectionParameters;

            Assert.Equal(bindType, p["bind-type"].Value);
            Assert.Equal(keepsUser, p.Contains("user"));
        }

        [Fact]
        public void SunOneAndNovellConnectionsKeepTheirServerKindSettings()
        {
            var sunOne = MigrationUtils.FixConnection50(OldConnection("SunOneConnector",
                "server", "sun", "naming-attributes", "person;cn", "use-paging-search", "true"), false).ConnectionParameters;
            var novell = MigrationUtils.FixConnection50(OldConnection("NovellConnector",
                "server", "edir", "use-paging-search", "true", "search-page-size", "250", "naming-attributes", "person;cn"), false).ConnectionParameters;

            Assert.Equal("sun", sunOne["server"].Value);
            Assert.Equal("person;cn", sunOne["naming-attributes"].Value);
            Assert.False(sunOne.Contains("use-paging-search"));
            Assert.Equal("edir", novell["server"].Value);
            Assert.Equal("True", novell["use-paging-search"].Value);
            Assert.Equal("250", novell["search-page-size"].Value);
            Assert.False(novell.Contains("naming-attributes"));
        }

        [Fact]
        public void OtherConnectorsKeepTheirParametersAndGetADefaultAnchor()
        {
            var old = OldConnection("ArsConnector", "server", "ars", "password", "pw");

            var conn = MigrationUtils.FixConnection50(old, false);

            Assert.Equal(new[] { "server", "password" }, ((IConnectionParameterCollection)conn.ConnectionParameters).Select(c => c.Name));
            Assert.Equal("objectGuid", conn.UniqueIdAttributes.Single());
            Assert.Empty(conn.ExtensionHandlers);
        }
    }

    public class EitherTests
    {
        [Fact]
        public void TheFirstFailureIsKeptAndAThrowingStepBecomesAFailure()
        {
            var ok = 2.ToEither<string, int>();
            var failed = EitherExtensions.ToCheckExceptionEither<string, int>(() => { throw new InvalidOperationException("no anchor"); }, ex => ex.Message);
            var missing = ((string)null).ToCheckNullEither("not found");

            string error = null;
            (from a in ok from b in failed select a + b).OnError(e => error = e);
            Assert.Equal("no anchor", error);
            (from a in missing from b in failed select a + b).OnError(e => error = e);
            Assert.Equal("not found", error);

            int sum = 0;
            (from a in ok from b in 3.ToEither<string, int>() select a + b).OnSuccess(v => sum = v);
            Assert.Equal(5, sum);
        }
    }

    public class Pre51XmlConversionTests
    {
        static SystemEntry ReadEntry(string xml)
        {
            return XmlTools.ReadInOuterScope(xml, new SystemEntry(), SystemEntryPre51XmlConverter.Convert);
        }

        [Fact]
        public void OldEntryValuesAreReadByTheirType()
        {
            string encoded = Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes("Zoë"));
            var entry = ReadEntry(
                "<systemEntry ObjectType='user' ParentPath='ou=people' Name='cn=zoe'>" +
                "<qcObjectIdentifier><qcAttribute name='uid' type='UnicodeString'><value>zoe</value></qcAttribute></qcObjectIdentifier>" +
                "<qcAttributeCollection>" +
                "<qcAttribute name='displayName'><value encodedValue='" + encoded + "'>ignored</value></qcAttribute>" +
                "<qcAttribute name='manager' type='ObjectReference'><value>cn=boss</value></qcAttribute>" +
                "<qcAttribute name='enabled' type='Boolean'><value>true</value></qcAttribute>" +
                "<qcAttribute name='logons' type='Integer'><value>3</value><value>4</value></qcAttribute>" +
                "<qcAttribute name='photo' type='Binary'><value>0A-FF</value></qcAttribute>" +
                "</qcAttributeCollection></systemEntry>");

            Assert.Equal("user", entry.ObjectType);
            Assert.Equal("ou=people", entry.ParentPath);
            Assert.Equal("cn=zoe", entry.Name);
            Assert.Equal("zoe", entry.Attributes["uid"].Values.Cast<string>().Single());
            Assert.Equal("Zoë", entry.Attributes["displayName"].Values.Cast<string>().Single());
            Assert.Equal(QcAttributeType.String, entry.Attributes["manager"].Type);
            Assert.True(entry.Attributes["enabled"].Values.Cast<bool>().Single());
            Assert.Equal(new[] { 3, 4 }, entry.Attributes["logons"].Values.Cast<int>());
            Assert.Equal(new byte[] { 0x0A, 0xFF }, entry.Attributes["photo"].Values.Cast<byte[]>().Single());
        }

        [Fact]
        public void BrokenOldAttributesThrow()
        {
            Assert.Throws<InvalidOperationException>(() => ReadEntry("<systemEntry><qcAttributeCollection><qcAttribute><value>x</value></qcAttribute></qcAttributeCollection></systemEntry>"));
            Assert.Throws<ArgumentException>(() => ReadEntry("<systemEntry><qcAttributeCollection><qcAttribute name='a' type='Number'/></qcAttributeCollection></systemEntry>"));
            Assert.Throws<FormatException>(() => ReadEntry("<systemEntry><qcAttributeCollection><qcAttribute name='a' type='Integer'><value>x</value></qcAttribute></qcAttributeCollection></systemEntry>"));
        }

        [Fact]
        public void AnAttributeWithoutValuesKeepsTheNextAttributeApart()
        {
            var entry = ReadEntry("<systemEntry><qcAttributeCollection><qcAttribute name='mail'/><qcAttribute name='sn'><value>B</value></qcAttribute></qcAttributeCollection></systemEntry>");

            Assert.Empty(entry.Attributes["mail"].Values);
            Assert.Equal("B", entry.Attributes["sn"].Values.Cast<string>().Single());
        }

        [Fact]
        public void ModificationsKeepTheirOperation()
        {
            var mods = XmlTools.ReadInOuterScope(
                "<qcAttributeCollection><qcAttribute name='member' operation='Delete'><value>cn=a</value></qcAttribute><qcAttribute name='sn'><value>B</value></qcAttribute></qcAttributeCollection>",
                new QcAttributeModificationCollection(), QcAttributeCollectionPre51XmlConverter.Convert);

            Assert.Equal(QcAttributeOperation.Delete, mods["member"].Operation);
            Assert.Equal(QcAttributeOperation.Add, mods["sn"].Operation);
        }

        [Fact]
        public void OldRequestsAreRebuiltByTheirType()
        {
            var request = XmlTools.ReadInOuterScope(
                "<request requestType='ProvisionRequest' requestId='" + Guid.NewGuid() + "' ObjectType='user' ParentPath='ou=people' Name='cn=new'>" +
                "<qcAttributeCollection><qcAttribute name='sn'><value>New</value></qcAttribute></qcAttributeCollection></request>",
                Request50XmlConverter.Convert);

            Assert.Equal(RequestType.Provision, request.Type);
            Assert.Equal("New", request.AsProvisionRequest().Attributes["sn"].Values.Cast<string>().Single());
        }
    }
}
