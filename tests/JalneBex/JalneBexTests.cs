using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using JalneBex.Common;
using JalneBex.Common.Configuration;
using JalneBex.Common.Cryptography;
using JalneBex.Common.QcAttributeConverters;
using JalneBex.ConnectorModel;
using JalneBex.ServiceModel;
using JalneBex.ServiceModelPublic;
using Xunit;

namespace Torritix.QuickConnect.Tests.JalneBex
{
    /// <summary>
    /// The 5.3 model (parts 031 and 033): configuration XML, attribute conversions, cryptography
    /// and the public contracts' data.
    /// </summary>
    public class JalneBexTests
    {
        [Fact]
        public void ConnectionXmlRoundTripKeepsEverySetting()
        {
            var connection = new Connection { Name = "HR", ConnectorId = "LdapConnector", Description = "d" };
            connection.ConnectionParameters.Add("server", "ldap.local");
            connection.ConnectionParameters.Add("password", "secret", true);
            connection.UniqueIdAttributes.Add("employeeId");
            connection.Filters.Add("user", new Filter());
            connection.PasswordSyncOptions.IsPasswordSyncEnabled = true;
            connection.PasswordSyncOptions.RunPostSyncScript = true;
            connection.PasswordSyncOptions.PostSyncScript = "$x = 1";

            Connection copy = XmlTools.CreateFromXmlString<Connection>(connection.XmlRepresentation);

            Assert.Equal(connection.Id, copy.Id);
            Assert.Equal("HR", copy.Name);
            Assert.Equal("LdapConnector", copy.ConnectorId);
            Assert.Equal(new[] { "server", "password" }, copy.ConnectionParameters.Cast<ConnectionParameter>().Select(p => p.Name));
            Assert.Equal("ldap.local", copy.ConnectionParameters["SERVER"].Value);
            Assert.True(copy.ConnectionParameters["password"].MustBeEncrypted);
            Assert.Equal(new[] { "employeeId" }, copy.UniqueIdAttributes.ToArray());
            Assert.True(copy.Filters.ContainsKey("USER"));
            Assert.True(copy.PasswordSyncOptions.IsPasswordSyncEnabled);
            Assert.True(copy.PasswordSyncOptions.RunPostSyncScript);
            Assert.Equal("$x = 1", copy.PasswordSyncOptions.PostSyncScript);
        }

        [Fact]
        public void ConnectionParameterNamesIgnoreCase()
        {
            var parameters = new ConnectionParameterCollection();
            parameters.Add("Host", "a");

            Assert.Throws<ArgumentException>(() => parameters.Add("HOST", "b"));
            IConnectionParameterCollection asInterface = parameters;
            IConnectionParameterCollection clone = asInterface.Clone();
            clone["host"].Value = "changed";
            Assert.Equal("a", parameters["Host"].Value);
        }

        [Theory]
        [InlineData(ClearSyncHistorySettingsType.AllRecords, 1)]
        [InlineData(ClearSyncHistorySettingsType.OlderThanDays, 30)]
        public void ClearSyncHistorySettingsXmlRoundTrip(ClearSyncHistorySettingsType type, int days)
        {
            var settings = new ClearSyncHistorySettings { Type = type, OlderThanDays = days };

            ClearSyncHistorySettings copy = settings.Clone();

            Assert.Equal(settings.Id, copy.Id);
            Assert.Equal(type, copy.Type);
            Assert.Equal(days, copy.OlderThanDays);
        }

        [Theory]
        [InlineData(QcAttributeType.String, "text", "text")]
        [InlineData(QcAttributeType.Integer, "42", "42")]
        [InlineData(QcAttributeType.Boolean, "True", "True")]
        [InlineData(QcAttributeType.Binary, "0A-1B", "0A-1B")]
        [InlineData(QcAttributeType.ObjectReference, "CN=a,DC=b", "CN=a,DC=b")]
        public void AttributeConverterRoundTripsEachType(QcAttributeType type, string text, string expected)
        {
            QcAttribute attr = QcAttributeConverter.CreateAttributeFromSingleString("a", text, type, QcAttributeOperation.Replace);

            Assert.Equal(type, attr.Type);
            Assert.Equal(expected, QcAttributeConverter.ConvertToSingleString(attr), StringComparer.OrdinalIgnoreCase);
        }

        [Fact]
        public void DateTimeAttributesKeepFractionsAndKindThroughXml()
        {
            var when = new DateTime(2026, 12, 14, 15, 4, 5, 123, DateTimeKind.Utc);
            var attrs = new QcAttributeCollection();
            attrs.Add(QcAttribute.Create("when", when));
            var serializer = new XmlSerializer(typeof(QcAttributeCollection));
            var writer = new StringWriter();
            serializer.Serialize(writer, attrs);

            var copy = (DateTime)((QcAttributeCollection)serializer.Deserialize(new StringReader(writer.ToString())))["when"][0];

            Assert.Equal(when, copy);
            Assert.Equal(DateTimeKind.Utc, copy.Kind);
        }

        [Fact]
        public void UnregisteringAnEntryNeverRegisteredDoesNothing()
        {
            var schedule = new global::JalneBex.Scheduling.Schedule(new global::JalneBex.Scheduling.Timetables.DailyTimetable(DateTime.Now.AddYears(1), 1));

            schedule.Unregister(new NoEntry());
        }

        private class NoEntry : global::JalneBex.Scheduling.IScheduleEntry
        {
            public void Execute() { }
        }

        [Fact]
        public void AttributeConverterKeepsEveryReferenceValue()
        {
            QcAttribute attr = QcAttributeConverter.CreateAttributeFromString("member", new[] { "CN=a", "CN=b" },
                QcAttributeType.ObjectReference, QcAttributeOperation.Add);

            Assert.Equal(new[] { "CN=a", "CN=b" }, QcAttributeConverter.ConvertToString(attr));
        }

        [Fact]
        public void AttributeConverterRejectsMalformedBinary()
        {
            Assert.ThrowsAny<Exception>(() => QcAttributeConverter.CreateAttributeFromSingleString("a", "0G", QcAttributeType.Binary, QcAttributeOperation.Replace));
        }

        public static IEnumerable<object[]> Algorithms()
        {
            yield return new object[] { "aes" };
            yield return new object[] { "rsa" };
            yield return new object[] { "rijndael" };
            yield return new object[] { "password" };
        }

        private static AlgorithmWrapper CreateAlgorithm(string kind)
        {
            switch (kind)
            {
                case "aes": return AlgorithmFactory.CreateAes256Algorithm();
                case "rsa": return AlgorithmFactory.CreateRSA1024Algorithm();
                case "rijndael": return AlgorithmFactory.CreateRijndael256Algorithm();
                default: return AlgorithmFactory.CreatePasswordBasedAes256Algorithm("shared secret");
            }
        }

        [Theory]
        [MemberData(nameof(Algorithms))]
        public void EncryptionRoundTripsThroughTheSerializedKey(string kind)
        {
            using (AlgorithmWrapper algorithm = CreateAlgorithm(kind))
            using (Encryption encryption = Encryption.CreateNewEncryption(algorithm))
            {
                string cipher = encryption.EncryptToBase64String("pässwörd");
                Assert.NotEqual("pässwörd", cipher);

                // The key travels as XML (as the shared key does between services).
                using (AlgorithmWrapper restored = AlgorithmFactory.CreateFromString(XmlTools.GetXmlRepresentation(algorithm)))
                using (Encryption other = Encryption.CreateNewEncryption(restored))
                {
                    Assert.Equal("pässwörd", other.DecryptFromBase64String(cipher));
                }
            }
        }

        [Fact]
        public void PasswordBasedKeysDependOnThePassword()
        {
            using (Encryption a = Encryption.CreateNewEncryption(AlgorithmFactory.CreatePasswordBasedAes256Algorithm("one")))
            using (Encryption b = Encryption.CreateNewEncryption(AlgorithmFactory.CreatePasswordBasedAes256Algorithm("one")))
            using (Encryption c = Encryption.CreateNewEncryption(AlgorithmFactory.CreatePasswordBasedAes256Algorithm("two")))
            {
                string cipher = a.EncryptToBase64String("data");
                Assert.Equal("data", b.DecryptFromBase64String(cipher));
                Assert.NotEqual(cipher, c.EncryptToBase64String("data"));
            }
        }

        [Fact]
        public void CreateNewEncryptionOfNoAlgorithmIsNull()
        {
            Assert.Null(Encryption.CreateNewEncryption(null));
        }

        [Fact]
        public void ConnectionParametersEncryptOnlyWhatMustBeEncryptedAndSurviveXml()
        {
            var connection = new Connection { Name = "c" };
            connection.ConnectionParameters.Add("user", "admin");
            connection.ConnectionParameters.Add("password", "secret", true);
            using (Encryption encryption = Encryption.CreateNewEncryption(AlgorithmFactory.CreateAes256Algorithm()))
            {
                encryption.EncryptConnectionParameters(connection.ConnectionParameters);
                byte[] once = connection.ConnectionParameters["password"].EncryptedValue;
                encryption.EncryptConnectionParameters(connection.ConnectionParameters);

                Assert.False(connection.ConnectionParameters["user"].IsEncrypted);
                Assert.Same(once, connection.ConnectionParameters["password"].EncryptedValue);
                Assert.DoesNotContain("secret", connection.XmlRepresentation);

                Connection stored = connection.Clone();
                encryption.DecryptConnectionParameters(stored.ConnectionParameters);
                Assert.Equal("secret", stored.ConnectionParameters["password"].Value);
                Assert.Equal("admin", stored.ConnectionParameters["user"].Value);
            }
        }

        [Fact]
        public void ConnectorPasswordConfigurationWithoutObjectTypeAppliesToEveryType()
        {
            const string xml = "<ConnectorInfo><Id>c</Id><PasswordsConfiguration>"
                + "<PasswordConfigurationEntry><ObjectType></ObjectType><PwdAttr>pwd</PwdAttr></PasswordConfigurationEntry>"
                + "<PasswordConfigurationEntry><ObjectType>user</ObjectType><PwdAttr>unicodePwd</PwdAttr></PasswordConfigurationEntry>"
                + "</PasswordsConfiguration></ConnectorInfo>";

            ConnectorInfo info = XmlTools.CreateFromXmlString<ConnectorInfo>(xml);

            PasswordConfigurationEntry entry;
            Assert.True(info.PasswordsConfiguration.TryGetValue("USER", out entry));
            Assert.Equal("unicodePwd", entry.PwdAttr);
            Assert.True(info.PasswordsConfiguration.TryGetValue("group", out entry));
            Assert.Equal("pwd", entry.PwdAttr);
            Assert.Equal("pwd", info.PasswordsConfiguration["group"].PwdAttr);
            Assert.False(info.PasswordsConfiguration.ContainsKey("group"));
            Assert.Equal(2, info.PasswordsConfiguration.Count);
        }

        [Fact]
        public void ConnectorWithoutCatchAllEntryFindsOnlyItsTypes()
        {
            const string xml = "<ConnectorInfo><PasswordsConfiguration>"
                + "<PasswordConfigurationEntry><ObjectType>user</ObjectType><PwdAttr>p</PwdAttr></PasswordConfigurationEntry>"
                + "</PasswordsConfiguration></ConnectorInfo>";

            ConnectorInfo info = XmlTools.CreateFromXmlString<ConnectorInfo>(xml);

            PasswordConfigurationEntry entry;
            Assert.False(info.PasswordsConfiguration.TryGetValue("group", out entry));
            Assert.Throws<KeyNotFoundException>(() => info.PasswordsConfiguration["group"]);
        }

        [Fact]
        public void RunFilterTravelsUnderItsContractNames()
        {
            var filter = new FilterForRuns(5, new DateTime(2020, 1, 2, 0, 0, 0, DateTimeKind.Utc));
            var serializer = new DataContractSerializer(typeof(FilterForRuns));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, filter);
            string xml = System.Text.Encoding.UTF8.GetString(stream.ToArray());
            stream.Position = 0;

            var copy = (FilterForRuns)serializer.ReadObject(stream);

            Assert.Contains("<LastN>5</LastN>", xml);
            Assert.Equal(5, copy.LastN);
            Assert.Equal(filter.StartedBefore, copy.StartedBefore);
            Assert.Equal(DateTime.MinValue, copy.StartedAfter);
            Assert.Equal(DateTime.MaxValue, copy.EndedBefore);
        }

        [Fact]
        public void PasswordStorageQueriesAreShippedWithTheAssembly()
        {
            Type resources = typeof(Connection).Assembly.GetType("JalneBex.QcProjects.Properties.PasswordServiceDbResources", true);
            var queries = resources.GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(string))
                .ToDictionary(p => p.Name, p => (string)p.GetValue(null));

            Assert.Equal(16, queries.Count);
            Assert.All(queries, q => Assert.False(string.IsNullOrWhiteSpace(q.Value), q.Key));
            Assert.Contains("$lockingGuid", queries["lockOperationsQuery"]);
        }

        [Fact]
        public void MovingTheLastRuleDownKeepsEveryRule()
        {
            AttributeGenerationRuleCollection rules = SyncSettingsFactory.CreateUpdateSyncSettings().AsUpdateSyncSettings.UpdateRules;
            rules.Add(new AttributeGenerationRule(ValueGenerationRuleFactory.CreateStringValueRule(), "cn"));
            rules.Add(new AttributeGenerationRule(ValueGenerationRuleFactory.CreateStringValueRule(), "sn"));

            Assert.Throws<ArgumentOutOfRangeException>(() => rules.MoveRuleDown(1));

            Assert.Equal(new[] { "cn", "sn" }, rules.Select(r => r.TargetAttributeName));
        }

        [Fact]
        public void DeprovisionEntriesOfAListKeepTheirOwnValues()
        {
            List<DeprovisionConfigurationEntry> entries = new[] { "user", "group" }
                .Select(type => XmlTools.CreateFromXmlString<DeprovisionConfigurationEntry>("<DeprovisionConfigurationEntry><ObjectType>" + type
                    + "</ObjectType><DeprovisionAttr>" + type + "Flag</DeprovisionAttr></DeprovisionConfigurationEntry>"))
                .ToList();
            var serializer = new XmlSerializer(typeof(List<DeprovisionConfigurationEntry>));
            var writer = new StringWriter();
            serializer.Serialize(writer, entries);

            var copy = (List<DeprovisionConfigurationEntry>)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(new[] { "user/userFlag", "group/groupFlag" }, copy.Select(e => e.ObjectType + "/" + e.DeprovisionAttr));
        }
    }
}
