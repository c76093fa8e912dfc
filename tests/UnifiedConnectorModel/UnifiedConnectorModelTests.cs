using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Xunit;
using Md5 = Torritix.QuickConnect.UnifiedConnectorModel.Md5HashGenerator.Md5HashGenerator;

namespace Torritix.QuickConnect.Tests.UnifiedConnectorModel
{
    public class UnifiedConnectorModelTests
    {
        private static QcAttributeCollection RoundTrip(QcAttributeCollection attrs)
        {
            string xml = XmlTools.GetXmlRepresentation(attrs, (w, c) => c.WriteXml(w));
            return XmlTools.ReadInOuterScope(xml, new QcAttributeCollection(), (r, c) => c.ReadXml(r));
        }

        [Fact]
        public void SystemEntrySurvivesXmlRoundTrip()
        {
            var entry = new SystemEntry { ObjectType = "user", Name = "CN=Ann", Path = "CN=Ann,DC=x", ParentPath = "DC=x" };
            entry.Attributes.Add("mail", "ann@x");
            entry.Attributes.Add("logonCount", 7);

            var copy = XmlTools.Clone(entry);

            Assert.Equal(new[] { "user", "CN=Ann", "CN=Ann,DC=x", "DC=x" }, new[] { copy.ObjectType, copy.Name, copy.Path, copy.ParentPath });
            Assert.Equal("ann@x", copy.Attributes.GetStringValue("MAIL"));
            Assert.Equal(7, copy.Attributes.GetIntegerValue("logonCount"));
        }

        [Fact]
        public void SystemEntryListSurvivesTheXmlSerializer()
        {
            var serializer = new XmlSerializer(typeof(List<SystemEntry>));
            var writer = new StringWriter();
            serializer.Serialize(writer, new List<SystemEntry> { new SystemEntry { ObjectType = "user", Name = "a" }, new SystemEntry { ObjectType = "user", Name = "b" } });

            var copy = (List<SystemEntry>)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(new[] { "a", "b" }, copy.Select(e => e.Name));
        }

        [Fact]
        public void SyncStatusSurvivesTheXmlSerializer()
        {
            var entry = new SystemEntry { ObjectType = "user", Name = "a" };
            var serializer = new XmlSerializer(typeof(ObjectSyncStatus));
            var writer = new StringWriter();
            serializer.Serialize(writer, new ObjectSyncStatus(entry, SyncStatusType.NotMapped, "no match"));

            var copy = (ObjectSyncStatus)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(SyncStatusType.NotMapped, copy.StatusType);
            Assert.Equal("no match", copy.ErrorMessage);
            Assert.Equal("a", copy.Object.Name);
        }

        [Fact]
        public void AttributesKeepTypesFlagsAndValuesThroughXml()
        {
            var attrs = new QcAttributeCollection();
            attrs.Add("flag", true);
            attrs.Add("big", 1L << 40);
            attrs.Add("bin", new byte[] { 0x0A, 0xFF });
            attrs.Add(new QcAttribute("multi", new[] { "a", "b" }));
            attrs.Add(new QcAttribute("pwd", "secret", true));
            attrs.Add("odd", " a\r\nb\u0001 ");
            attrs.Add("blank", "  ");
            var when = new DateTime(2026, 12, 14, 15, 4, 5, 123, DateTimeKind.Utc);
            attrs.Add("when", when);

            var copy = RoundTrip(attrs);

            Assert.True(copy.GetBooleanValue("flag"));
            Assert.Equal(1L << 40, copy.GetLargeIntegerValue("big"));
            Assert.Equal(new byte[] { 0x0A, 0xFF }, copy.GetBinaryValue("bin"));
            Assert.Equal(new object[] { "a", "b" }, copy["multi"].Values.Cast<object>());
            Assert.True(copy["pwd"].Secure);
            Assert.Equal(" a\r\nb\u0001 ", copy.GetStringValue("odd"));
            Assert.Equal("  ", copy.GetStringValue("blank"));
            Assert.Equal(when, copy.GetDateTimeValue("when"));
            Assert.Equal(DateTimeKind.Utc, copy.GetDateTimeValue("when").Kind);
        }

        [Fact]
        public void ModificationsKeepOperationAndMergeSourceThroughXml()
        {
            var mods = new QcAttributeModificationCollection();
            mods.Add(new QcAttributeModification("member", QcAttributeType.String, new[] { "x" }, QcAttributeOperation.Add));
            mods.Add(new QcAttributeModification("title", QcAttributeType.String, new string[0], QcAttributeOperation.Replace));
            mods.Add(new QcMergeAttributeModification("phone", QcAttributeType.String, new[] { "1" }, QcAttributeOperation.Delete, ""));

            string xml = XmlTools.GetXmlRepresentation(mods, (w, c) => c.WriteXml(w));
            var copy = XmlTools.ReadInOuterScope(xml, new QcAttributeModificationCollection(), (r, c) => c.ReadXml(r));

            Assert.Equal(QcAttributeOperation.Add, copy["member"].Operation);
            Assert.Equal(QcAttributeOperation.Replace, copy["title"].Operation);
            Assert.Empty(copy["title"].Values);
            var merge = Assert.IsType<QcMergeAttributeModification>(copy["phone"]);
            Assert.Equal(QcAttributeOperation.Delete, merge.Operation);
            Assert.Equal("", merge.SourceAttributeName);
        }

        [Fact]
        public void CollectionHoldsOneAttributePerNameIgnoringCase()
        {
            var attrs = new QcAttributeCollection();
            attrs.Add("Name", "first");
            attrs.Add("NAME", "second");

            Assert.Single(attrs);
            Assert.Equal("second", attrs.GetStringValue("name"));
            Assert.Null(attrs.GetStringValue("missing"));
            Assert.Equal(Guid.Empty, attrs.GetGuidValue("missing"));
        }

        [Fact]
        public void UntypedConstructorConvertsOneValueAndRejectsBadSets()
        {
            Assert.Equal(42, new QcAttribute("n", QcAttributeType.Integer, new[] { "42" }).GetIntegerValue());
            var guid = Guid.NewGuid();
            Assert.Equal(guid, new QcAttribute("g", QcAttributeType.Binary, new object[] { guid }).GetGuidValue());
            Assert.Throws<InvalidCastException>(() => new QcAttribute("n", QcAttributeType.Integer, new object[] { "1", "2" }));
            Assert.Throws<ArgumentOutOfRangeException>(() => new QcAttribute("n", QcAttributeType.Unspecified, new object[] { "1", "2" }));
        }

        [Fact]
        public void AnchorIgnoresCaseAndOrderAndUsesASingleGuidDirectly()
        {
            var ids = new QcAttributeNameCollection { "sn", "givenName" };
            var a = new SystemEntry();
            a.Attributes.Add("givenName", "Ann");
            a.Attributes.Add("sn", "Lee");
            var b = new SystemEntry();
            b.Attributes.Add("SN", "LEE");
            b.Attributes.Add("givenname", "ann");
            var c = new SystemEntry();
            c.Attributes.Add("sn", "Li");
            c.Attributes.Add("givenName", "Ann");

            Assert.Equal(a.CreateAnchor(ids), b.CreateAnchor(ids));
            Assert.NotEqual(a.CreateAnchor(ids), c.CreateAnchor(ids));
            Assert.False(a.HasEmptyAnchor(ids));
            Assert.True(new SystemEntry().HasEmptyAnchor(ids));

            var guid = Guid.NewGuid();
            var g = new SystemEntry();
            g.Attributes.Add("objectGuid", guid);
            Assert.Equal(guid, g.CreateAnchor(new QcAttributeNameCollection { "objectGuid" }));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(3)]
        [InlineData(55)]
        [InlineData(56)]
        [InlineData(64)]
        [InlineData(1000)]
        public void Md5MatchesTheStandardDigest(int length)
        {
            byte[] data = Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray();
            byte[] expected;
            using (var md5 = MD5.Create())
            {
                expected = md5.ComputeHash(data);
            }

            Assert.Equal(expected, Md5.GetHashBytes(data));
            Assert.Equal(Convert.ToBase64String(expected), Md5.GetHashString(data));
        }

        [Theory]
        [InlineData("plain text", true, "plain text")]
        [InlineData(@"a\u0001b", false, "ab")]
        [InlineData(@"x\uD83D\uDE00y", true, @"x\uD83D\uDE00y")]
        [InlineData(@"x\uD83Dy", false, "xy")]
        [InlineData(@"end\uDE00", false, "end")]
        [InlineData(@"\uFFFEz", false, "z")]
        public void XmlStringRules(string escaped, bool valid, string corrected)
        {
            // Escaped, because attribute strings cannot carry lone surrogates.
            string value = Regex.Unescape(escaped);
            Assert.Equal(valid, XmlTools.IsValidXmlString(value));
            Assert.Equal(Regex.Unescape(corrected), XmlTools.CorrectXmlStringToMakeValid(value));
        }

        [Theory]
        [InlineData("", false)]
        [InlineData(null, false)]
        [InlineData(" \t\n", true)]
        [InlineData(" a ", false)]
        public void WhiteSpaceXmlString(string value, bool expected)
        {
            Assert.Equal(expected, XmlTools.IsWhiteSpaceXmlString(value));
        }

        [Fact]
        public void Base64StringEncodingRoundTripsAndRejectsOddBytes()
        {
            string text = "\u00e9t\u00e9 \u4e2d\r\n";
            Assert.Equal(text, StringUtility.Base64DecodeString(StringUtility.Base64EncodeString(text)));
            Assert.Throws<ArgumentException>(() => StringUtility.Base64DecodeString(Convert.ToBase64String(new byte[] { 1, 2, 3 })));
        }
    }
}
