using System;
using Interop.ActiveDs;
using Torritix.QuickConnect.AdsiHelpers;
using Xunit;

namespace Torritix.QuickConnect.Tests.AdsiHelpers
{
    // Rules that the directory connectors rest on, no server needed: filters, DNs and paths,
    // container ids and the 64-bit value split.
    public class LdapRulesTests
    {
        [Theory]
        [InlineData(LdapFilterOperator.EqualsTo, "(cn=a\\2ab\\28c\\29\\5c)")]
        [InlineData(LdapFilterOperator.GreaterOrEqualThen, "(cn>=a\\2ab\\28c\\29\\5c)")]
        [InlineData(LdapFilterOperator.LessOrEqual, "(cn<=a\\2ab\\28c\\29\\5c)")]
        [InlineData(LdapFilterOperator.GreaterThan, "(!(cn<=a\\2ab\\28c\\29\\5c))")]
        [InlineData(LdapFilterOperator.LessThan, "(!(cn>=a\\2ab\\28c\\29\\5c))")]
        public void ComparisonEscapesValueAndWritesOperator(LdapFilterOperator op, string expected)
        {
            Assert.Equal(expected, LdapFilter.CreateComparison("cn", op, "a*b(c)\\").ToString());
        }

        [Fact]
        public void CompositeSkipsNullMembersAndUnwrapsSingleOne()
        {
            var type = LdapFilter.CreateComparison("objectClass", LdapFilterOperator.Equal, "user");
            var usn = LdapFilter.CreateComparison("uSNChanged", LdapFilterOperator.GreaterOrEqual, "5");

            Assert.Same(type, LdapFilter.CreateComposite(LdapFilterOperator.And, null, type));
            Assert.Equal("(|(&(objectClass=user)(uSNChanged>=5))(objectClass=*))",
                LdapFilter.CreateComposite(LdapFilterOperator.Or,
                    LdapFilter.CreateComposite(LdapFilterOperator.And, type, usn), LdapFilter.CreatePresent("objectClass")).ToString());
            Assert.Throws<ArgumentException>(() => LdapFilter.CreateComposite(LdapFilterOperator.Or, null, null));
            Assert.Throws<ArgumentException>(() => LdapFilter.CreateComposite(LdapFilterOperator.Not, type, usn));
            Assert.Throws<ArgumentException>(() => LdapFilter.CreateComparison("cn", LdapFilterOperator.And, "x"));
        }

        [Theory]
        [InlineData("(&(objectCategory=person)(objectClass=user))", "(&(objectCategory=person)(objectClass=user))")]
        [InlineData("objectCategory=group", "(objectCategory=group)")]
        [InlineData(" (|(cn=J*)(!(sn~=doe))(uid>=3)) ", "(|(cn=J*)(!(sn~=doe))(uid>=3))")]
        public void ParseReadsFilterAndWritesItBack(string text, string expected)
        {
            var filter = LdapFilter.Parse(text);
            Assert.Equal(expected, filter.ToString());
            Assert.Equal(expected, LdapFilter.CreateComposite(LdapFilterOperator.And, filter).ToString());
        }

        [Theory]
        [InlineData("(&(cn=a)")]
        [InlineData("(cn=a))")]
        [InlineData("(&)")]
        [InlineData("(!(a=1)(b=2))")]
        [InlineData("(=x)")]
        [InlineData("(cn)")]
        public void ParseRejectsMalformedFilters(string text)
        {
            Assert.Throws<FormatException>(() => LdapFilter.Parse(text));
        }

        [Fact]
        public void DnsAreBuiltEscapedAndTakenApart()
        {
            string dn = AdParser.BuildDnS("cn", "Smith, John", "ou=People,dc=example,dc=local");

            Assert.Equal("cn=Smith\\, John,ou=People,dc=example,dc=local", dn);
            Assert.Equal("cn=Smith\\, John", AdParser.GetRdnForDnS(dn));
            Assert.Equal("Smith, John", AdParser.GetNameForDnS(dn));
            Assert.Equal("ou=People,dc=example,dc=local", AdParser.GetParentDnForDnS(dn));
            Assert.Equal("example.local", AdParser.GetDomainDnsNameS(dn));
            Assert.Equal("EXAMPLE", AdParser.GetNetbiosDomainNameS(dn));
            Assert.Equal("example.local/People/Smith, John", AdParser.GetCanonicalNameForDnS(dn));
            Assert.Equal("example.local/", AdParser.GetCanonicalNameForDnS("dc=example,dc=local"));
            Assert.Equal("cn=\\#lead\\ ", AdParser.BuildRdnS("cn", "#lead "));
            Assert.Equal(string.Empty, AdParser.GetParentDnForDnS("dc=local"));
        }

        [Theory]
        [InlineData("LDAP:", "srv:389", "cn=a/b,dc=x", "LDAP://srv:389/cn=a\\/b,dc=x")]
        [InlineData("EDMS:", null, "cn=a,dc=x", "EDMS://cn=a,dc=x")]
        [InlineData("LDAP:", "srv", "", "LDAP://srv")]
        [InlineData("LDAP:", "srv", "schema/user", "LDAP://srv/schema/user")]
        public void AdsPathsCarryTheDn(string prefix, string server, string dn, string path)
        {
            Assert.Equal(path, AdParser.GetAdsPathForDnS(prefix, server, dn));
            Assert.Equal(dn, AdParser.GetDnForAdsPathS(path));
        }

        [Fact]
        public void ContainerIdPacksGuidAndNamingContextDn()
        {
            var guid = Guid.NewGuid();
            string id = Utils.MakeContainerEntryId(guid, "ou=People,dc=example,dc=local",
                dn => new Torritix.QuickConnect.UnifiedConnectorModel.ContainerEntry { Path = "dc=example,dc=local" });

            Assert.Equal(guid, Utils.GetGuidFromContainerEntryId(id));
            Assert.Equal("dc=example,dc=local", Utils.GetDnFromContainerEntryId(id));
            Assert.Equal(string.Empty, Utils.GetDnFromContainerEntryId(Utils.MakeContainerEntryId(guid, "cn=x", dn => null)));
            Assert.Equal(guid, Utils.GetGuidFromContainerEntryId(guid.ToString()));
            Assert.Equal("<GUID=" + BitConverter.ToString(guid.ToByteArray()).Replace("-", "").ToLowerInvariant() + ">",
                AdParser.GetDnForObjectGuidS(id.Split(';')[0]));
        }

        [Theory]
        [InlineData(0x0000000180000000L, 1, int.MinValue)]
        [InlineData(-1L, -1, -1)]
        [InlineData(0x7FFFFFFF00000001L, int.MaxValue, 1)]
        public void LargeIntegerSplitsIntoHalvesAndBack(long value, int high, int low)
        {
            IADsLargeInteger large = AdsiUtility.ConvertLongToIADsLargeInteger(value);
            Assert.Equal(high, large.HighPart);
            Assert.Equal(low, large.LowPart);
            Assert.Equal(value, AdsiUtility.ConvertIADsLargeIntegerToLong(large));
        }
    }
}
