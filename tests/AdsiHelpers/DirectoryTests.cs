using System;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using Interop.ActiveDs;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.AdsiHelpers.Extensions;
using Xunit;

namespace Torritix.QuickConnect.Tests.AdsiHelpers
{
    // AdsiUtility and the ADSI stand-ins (stubs/Interop.*) against the slapd that
    // stubs/ldap/start.sh starts and loads (QC_TEST_LDAP_SERVER, default localhost:389).
    public class DirectoryTests
    {
        const string Domain = "dc=example,dc=local";
        const string People = "ou=People," + Domain;
        const string John = "cn=John Smith," + People;

        static BindingInfo Binding()
        {
            return new BindingInfo(Environment.GetEnvironmentVariable("QC_TEST_LDAP_SERVER") ?? "localhost:389",
                "cn=admin," + Domain, "secret", 0);
        }

        static string NewUser(BindingInfo binding, string name)
        {
            using (var parent = AdsiUtility.CreateDirectoryEntry(binding, People))
            using (var entry = parent.AddChildEntry("cn=" + name, "user"))
            {
                entry.Properties["sn"].Value = name;
                entry.CommitChanges();
            }
            return "cn=" + name + "," + People;
        }

        static void Delete(BindingInfo binding, string dn)
        {
            if (AdsiUtility.DirectoryEntryExists(binding, dn))
            {
                using (var entry = AdsiUtility.CreateDirectoryEntry(binding, dn))
                {
                    AdsiUtility.DeleteAdObjectWithChildrenAndLinks(entry);
                }
            }
        }

        [Fact]
        public void ExistenceFollowsTheDirectoryAndBadCredentialsThrow()
        {
            var binding = Binding();
            Assert.True(AdsiUtility.DirectoryEntryExists(binding, John));
            Assert.True(AdsiUtility.IsServerAvailable(binding));
            Assert.False(AdsiUtility.DirectoryEntryExists(binding, "cn=Nobody," + People));

            binding.UserPassword = "wrong";
            var e = Assert.Throws<COMException>(() => AdsiUtility.DirectoryEntryExists(binding, John));
            Assert.Equal(unchecked((int)0x8007052E), e.ErrorCode);
        }

        [Fact]
        public void PropertiesAreReadTypedAndWrittenThroughTheCache()
        {
            var binding = Binding();
            string dn = NewUser(binding, "Prop Tester");
            try
            {
                using (var entry = AdsiUtility.CreateDirectoryEntry(binding, dn))
                {
                    AdsiUtility.SetPropertyValue(entry, "pwdLastSet", 0x0000000180000000L);
                    AdsiUtility.SetPropertyValues(entry, "mail", new object[] { "a@x", "b@x" });
                    entry.CommitChanges();
                }
                using (var entry = AdsiUtility.CreateDirectoryEntry(binding, dn))
                {
                    var large = (IADsLargeInteger)AdsiUtility.GetPropertyValue(entry, "pwdLastSet");
                    Assert.Equal(0x0000000180000000L, AdsiUtility.ConvertIADsLargeIntegerToLong(large));
                    AdsiUtility.SetPropertyValues(entry, "mail", new object[] { "a@x" }, ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_DELETE);
                    AdsiUtility.SetPropertyValues(entry, "mail", new object[] { "c@x" }, ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_APPEND);
                    entry.CommitChanges();
                }
                Assert.Equal(new object[] { "b@x", "c@x" }, AdsiUtility.LookupMultivaluedPropertyForDn(binding, dn, "mail").OrderBy(v => v).ToArray());
                using (var entry = AdsiUtility.CreateDirectoryEntry(binding, dn))
                {
                    AdsiUtility.ClearPropertyValue(entry, "mail");
                    entry.CommitChanges();
                    var missing = Assert.Throws<COMException>(() => AdsiUtility.GetPropertyValue(entry, "mail", true));
                    Assert.Equal(unchecked((int)0x8000500D), missing.ErrorCode);
                }
            }
            finally
            {
                Delete(binding, dn);
            }
        }

        [Fact]
        public void RenameMovesTheObjectInsideItsParent()
        {
            var binding = Binding();
            string dn = NewUser(binding, "Rename Me");
            try
            {
                using (var parent = AdsiUtility.CreateDirectoryEntry(binding, People))
                using (var renamed = AdsiUtility.RenameDirectoryEntry(binding, parent, "cn=Rename Me", "cn=Renamed"))
                {
                    Assert.Equal("cn=Renamed," + People, AdParser.GetDnForAdsPathS(renamed.Path), StringComparer.OrdinalIgnoreCase);
                }
                Assert.False(AdsiUtility.DirectoryEntryExists(binding, dn));
                Assert.True(AdsiUtility.DirectoryEntryExists(binding, "cn=Renamed," + People));
            }
            finally
            {
                Delete(binding, dn);
                Delete(binding, "cn=Renamed," + People);
            }
        }

        [Fact]
        public void RecreateDeletesTheSubtreeAndKeepsClassAndName()
        {
            var binding = Binding();
            string dn = NewUser(binding, "Recreate Me");
            try
            {
                using (var entry = AdsiUtility.RecreateAdObject(binding, dn))
                {
                    Assert.False(AdsiUtility.DirectoryEntryExists(binding, dn));
                    entry.Properties["sn"].Value = "Again";
                    entry.CommitChanges();
                }
                Assert.Equal("Again", AdsiUtility.LookupPropertyForDn(binding, dn, "sn"));
                using (var entry = AdsiUtility.RecreateAdObject(binding, "cn=Gone," + People, "user"))
                {
                    entry.Properties["sn"].Value = "Gone";
                    entry.CommitChanges();
                }
                Assert.True(AdsiUtility.DirectoryEntryExists(binding, "cn=Gone," + People));
            }
            finally
            {
                Delete(binding, dn);
                Delete(binding, "cn=Gone," + People);
            }
        }

        [Fact]
        public void SidAndGuidLookupsFindTheObject()
        {
            var binding = Binding();
            byte[] sid = { 1, 5, 0, 0, 0, 0, 0, 5, 21, 0, 0, 0, 1, 0, 0, 0, 2, 0, 0, 0, 3, 0, 0, 0, 0x50, 4, 0, 0 };

            Assert.Equal(John, AdsiUtility.LookupDnForSid(binding, sid), StringComparer.OrdinalIgnoreCase);
            Assert.Equal("EXAMPLE\\jsmith", AdsiUtility.LookupUserPrintableNameForSid(binding, sid));
            Assert.Equal("EXAMPLE\\jsmith", AdsiUtility.LookupUserPrintableNameForDn(binding, John));
            Assert.Equal(string.Empty, AdsiUtility.LookupDnForSid(binding, new byte[28]));

            Guid guid = AdsiUtility.LookupGuidForDn(binding, John);
            Assert.NotEqual(Guid.Empty, guid);
            Assert.Equal(John, AdsiUtility.LookupDnForGuid(binding, guid), StringComparer.OrdinalIgnoreCase);
            Assert.Equal(John, AdsiUtility.LookupDnForGuid(binding, guid.ToByteArray()), StringComparer.OrdinalIgnoreCase);
            Assert.Equal(string.Empty, AdsiUtility.LookupDnForGuid(binding, Guid.NewGuid()));
            using (var byGuid = AdsiUtility.CreateDirectoryEntry(binding, AdParser.GetDnForObjectGuidS(guid)))
            {
                Assert.Equal("jsmith", byGuid.Properties["sAMAccountName"].Value);
            }
        }

        [Fact]
        public void RootDseAndSchemaAreReadAsAdsiGivesThem()
        {
            var binding = Binding();
            Assert.Equal(Domain, Utils.GetDomainDn(binding));
            Assert.Null(Utils.GetRootDseProperty(binding, "highestCommittedUSN"));

            using (var user = AdsiUtility.CreateDirectoryEntry(binding, "schema/user"))
            {
                var cls = (IADsClass)user.GetNativeObject();
                Assert.Contains("sn", Utils.ConvertFromStringArrayOrSingleStringToIList(cls.MandatoryProperties));
                Assert.Contains("userPrincipalName", Utils.ConvertFromStringArrayOrSingleStringToIList(cls.OptionalProperties));
                Assert.False(cls.Abstract || cls.Auxiliary);
            }
            using (var schema = AdsiUtility.CreateDirectoryEntry(binding, "schema"))
            {
                var container = (IADsContainer)schema.GetNativeObject();
                container.Filter = new object[] { "property" };
                var properties = container.Cast<IADsProperty>().ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
                Assert.Equal("INTEGER8", properties["uSNChanged"].Syntax);
                Assert.Equal("DN", properties["member"].Syntax);
                Assert.True(properties["member"].MultiValued);
                Assert.False(properties["sAMAccountName"].MultiValued);
                container.Filter = new object[] { "class" };
                Assert.Contains(container.Cast<IADsClass>(), c => c.Name == "adObject" && c.Auxiliary);
            }
            Assert.Throws<COMException>(() => AdsiUtility.CreateDirectoryEntry(binding, "schema/noSuchClass"));
        }

        [Fact]
        public void ManagedDomainsAndParametersAreFoundBySearch()
        {
            var binding = Binding();
            string dn = NewUser(binding, "Param Holder");
            string child = "dc=child," + Domain;
            try
            {
                using (var root = AdsiUtility.CreateDirectoryEntry(binding, Domain))
                using (var entry = root.AddChildEntry("dc=child", "domainDNS"))
                {
                    entry.Properties["objectClass"].Add("adObject");
                    entry.Properties["distinguishedName"].Value = child;
                    entry.CommitChanges();
                }
                Assert.Equal(new[] { child }, AdsiUtility.GetManagedDomainDNs(binding));
                Assert.Equal(child, AdParser.GetDnForAdsPathS(AdsiUtility.GetAdsPathOfFirstManagedDomain(binding)), StringComparer.OrdinalIgnoreCase);

                using (var entry = AdsiUtility.CreateDirectoryEntry(binding, dn))
                {
                    entry.Properties["objectClass"].Add("adObject");
                    AdsiUtility.SetPropertyValues(entry, "edsaParameters", new object[] { "<mode>fast</mode>", "<size>3</size>", "<mode>slow</mode>" });
                    entry.CommitChanges();
                }
                using (var root = AdsiUtility.CreateDirectoryEntry(binding, People))
                using (var searcher = AdsiUtility.CreateDirectorySearcher(root, LdapFilter.CreateComparison("cn", LdapFilterOperator.Equal, "Param Holder").ToString(),
                    new[] { "edsaParameters", "cn" }, SearchScope.OneLevel))
                {
                    var result = searcher.FindOne();
                    Assert.Equal("slow", AdsiUtility.GetParameterFromSearchResult(result, "mode"));
                    Assert.Equal(string.Empty, AdsiUtility.GetParameterFromSearchResult(result, "none"));
                    Assert.Equal("Param Holder", AdsiUtility.GetStringForSearchResultProperty(result, "cn"));
                }
            }
            finally
            {
                Delete(binding, dn);
                Delete(binding, child);
            }
        }
        [Fact]
        public void CreatePathMakesOnlyTheMissingLevels()
        {
            var binding = Binding();
            string system = "cn=System," + Domain;
            var path = new[]
            {
                new PathDescriptionEntry { Name = "Torritix Software", ObjectType = "container" },
                new PathDescriptionEntry { Name = "QuickConnect", ObjectType = "container" },
                new PathDescriptionEntry { Name = "Point", ObjectType = "serviceConnectionPoint" }
            };
            try
            {
                string dn = Utils.CreatePath(binding, system, path, type => "cn");
                Assert.Equal("cn=Point,cn=QuickConnect,cn=Torritix Software," + system, dn);
                Assert.Equal("serviceConnectionPoint", AdsiUtility.LookupPropertiesForDn(binding, dn, new[] { "objectClass" })[0]);
                Assert.Equal(dn, Utils.CreatePath(binding, system, path, type => "cn"));
            }
            finally
            {
                Delete(binding, "cn=Torritix Software," + system);
            }
        }
        [Fact]
        public void SystemEntriesCarryTheRequestedAttributesThatTheObjectHas()
        {
            var binding = Binding();
            var wanted = new Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeNameCollection { "sAMAccountName", "mail", "telephoneNumber" };
            using (var root = AdsiUtility.CreateDirectoryEntry(binding, People))
            using (var searcher = AdsiUtility.CreateDirectorySearcher(root, "(sAMAccountName=jsmith)", wanted.ToArray(), SearchScope.Subtree))
            using (var entry = AdsiUtility.CreateDirectoryEntry(binding, John))
            {
                foreach (var made in new[]
                {
                    Utils.MakeSystemEntryForSearchResult("user", John, searcher.FindOne(), wanted),
                    Utils.MakeSystemEntryForDirectoryEntry("user", John, entry, wanted)
                })
                {
                    Assert.Equal("John Smith", made.Name);
                    Assert.Equal(People, made.ParentPath);
                    Assert.Equal("user", made.ObjectType);
                    Assert.Equal("jsmith", made.Attributes.GetStringValue("sAMAccountName"));
                    Assert.Equal("john.smith@example.local", made.Attributes.GetStringValue("mail"));
                    Assert.False(made.Attributes.Contains("telephoneNumber"));
                }
            }
        }
        [Theory]
        [InlineData("user", "cn")]
        [InlineData("organizationalUnit", "ou")]
        [InlineData("domainDNS", "dc")]
        [InlineData("organization", "o")]
        [InlineData("serviceConnectionPoint", "cn")]
        public void NamingAttributeOfAClassComesFromTheSchema(string objectClass, string naming)
        {
            using (var schemaEntry = AdsiUtility.CreateDirectoryEntry(Binding(), "schema/" + objectClass))
            {
                var cls = (IADsClass)schemaEntry.GetNativeObject();
                Assert.Equal(new[] { naming }, Utils.ConvertFromStringArrayOrSingleStringToIList(cls.NamingProperties));
            }
        }
    }
}
