using System;
using System.Linq;
using Torritix.QuickConnect.Connectors.GenericLDAPConnector;
using Torritix.QuickConnect.ServiceModel.Internal;
using Xunit;
using NovellHelper = Torritix.QuickConnect.Connectors.NovellConnector.ConnectionInfoHelper;
using SunOneHelper = Torritix.QuickConnect.Connectors.SunOneConnector.ConnectionInfoHelper;

namespace Torritix.QuickConnect.Tests.LdapConnectors
{
    public class LdapParameterTests
    {
        static ConnectionParameterCollection NewParams()
        {
            return new ConnectionParameterCollection();
        }

        [Fact]
        public void EachServerKindHasItsOwnDefaultsAndStoredValuesWin()
        {
            var generic = new LdapConnectionInfoHelper().Bind(NewParams());
            var sunOne = new SunOneHelper().Bind(NewParams()).LdapConnectionInfoHelper;
            var novell = new NovellHelper().Bind(NewParams()).LdapConnectionInfoHelper;

            Assert.Equal(BindTypes.BindUsingServiceAccount, generic.BindType.ValueWithDefault);
            Assert.Equal(BindTypes.SimpleBind, sunOne.BindType.ValueWithDefault);
            Assert.Equal(BindTypes.SimpleBind, novell.BindType.ValueWithDefault);
            Assert.Equal("cn", generic.DefaultNamingAttribute.ValueWithDefault);
            Assert.Equal("uid", sunOne.DefaultNamingAttribute.ValueWithDefault);
            Assert.True(generic.UsePagedSearch.ValueWithDefault);
            Assert.False(sunOne.UsePagedSearch.ValueWithDefault);
            Assert.Equal(389, novell.Port.ValueWithDefault);
            Assert.Equal("uid", sunOne.NamingAttributes.ValueWithDefault.Single(n => n.ObjectType == "inetOrgPerson").AttributeName);
            Assert.Empty(generic.NamingAttributes.ValueWithDefault);

            sunOne.BindType.Value = BindTypes.AdvancedBind;
            Assert.Equal(BindTypes.AdvancedBind, sunOne.BindType.ValueWithDefault);
            Assert.Null(generic.Port.Value);
        }

        [Fact]
        public void UnboundHelperRefusesToReadParameters()
        {
            Assert.Throws<InvalidOperationException>(() => new LdapConnectionInfoHelper().Server.Value);
        }

        [Fact]
        public void TimeoutsAreStoredInWholeSecondsExceptPingWaitInMilliseconds()
        {
            var p = NewParams();
            var helper = new LdapConnectionInfoHelper().Bind(p);

            helper.ConnectionTimeout.Value = TimeSpan.FromSeconds(90.7);
            helper.PingWaitTimeout.Value = TimeSpan.FromMilliseconds(500);

            Assert.Equal("90", p["connection-timeout"].Value);
            Assert.Equal("500", p["ping-wait-timeout"].Value);
            p.Add("send-timeout", "3");
            Assert.Equal(TimeSpan.FromSeconds(3), helper.SendTimeout.Value);
        }

        [Fact]
        public void NullRemovesAParameterAndOnlyAMissingOneFallsBackToTheDefault()
        {
            var p = NewParams();
            var helper = new LdapConnectionInfoHelper().Bind(p);

            helper.DefaultNamingAttribute.Value = "";
            Assert.Equal("", helper.DefaultNamingAttribute.ValueWithDefault);

            helper.DefaultNamingAttribute.Value = null;
            Assert.False(p.Contains("default-naming-attribute"));
            Assert.Equal("cn", helper.DefaultNamingAttribute.ValueWithDefault);

            helper.Ssl.Value = true;
            helper.Ssl.Value = null;
            Assert.False(p.Contains("ssl"));
        }

        [Fact]
        public void PasswordIsAddedEncryptedAndMalformedValuesThrowWhenRead()
        {
            var p = NewParams();
            var helper = new LdapConnectionInfoHelper().Bind(p);

            helper.Password.Value = "secret";
            helper.User.Value = "cn=admin";
            Assert.True(p["password"].MustBeEncrypted);
            Assert.False(p["user"].MustBeEncrypted);

            p.Add("port", "not a number");
            Assert.Throws<FormatException>(() => helper.Port.ValueWithDefault);
        }

        [Fact]
        public void NamingAttributesAreStoredAsTypeAttributePairsMatchedIgnoringCase()
        {
            var p = NewParams();
            var na = new LdapConnectionInfoHelper().Bind(p).NamingAttributes;

            na.SetNamingAttribute(new NamingAttributeConfiguration { ObjectType = "user", AttributeName = "cn" });
            na.SetNamingAttribute(new NamingAttributeConfiguration { ObjectType = "group", AttributeName = "cn" });
            na.SetNamingAttribute(new NamingAttributeConfiguration { ObjectType = "USER", AttributeName = "uid" });
            Assert.Equal("user;uid;group;cn", p["naming-attributes"].Value);

            na.DeleteNamingAttribute(new NamingAttributeConfiguration { ObjectType = "Group" });
            Assert.Equal("user;uid", p["naming-attributes"].Value);

            p["naming-attributes"].Value = "user;;cn;";
            Assert.Equal("cn", na.Value.Single().AttributeName);
        }

        [Fact]
        public void NamingContextsRoundTripAsXmlAndAreMatchedByDnIgnoringCase()
        {
            var p = NewParams();
            var nc = new LdapConnectionInfoHelper().Bind(p).NamingContexts;

            Assert.True(nc.AddNamingContext(new NamingContextConfiguration { Dn = "dc=example,dc=org", IsChecked = true }));
            Assert.False(nc.AddNamingContext(new NamingContextConfiguration { Dn = "DC=EXAMPLE,DC=ORG" }));
            nc.SetNamingContext(new NamingContextConfiguration { Dn = "ou=extra,dc=example,dc=org", IsManuallyAdded = true });
            nc.SetNamingContext(new NamingContextConfiguration { Dn = "DC=Example,DC=Org", IsChecked = false, IsManuallyAdded = true });

            var read = new LdapConnectionInfoHelper().Bind(p).NamingContexts.Value;
            Assert.Equal(new[] { "dc=example,dc=org", "ou=extra,dc=example,dc=org" }, read.Select(c => c.Dn));
            Assert.False(read[0].IsChecked);
            Assert.True(read[0].IsManuallyAdded);

            nc.DeleteNamingContext(new NamingContextConfiguration { Dn = "OU=Extra,DC=example,DC=org" });
            Assert.Single(nc.Value);
        }
    }
}
