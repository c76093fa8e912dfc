using System.Collections.Generic;
using Torritix.QuickConnect.Connectors.AdamConnector;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.Connectors.AdamConnectorUI;
using Xunit;

namespace Torritix.QuickConnect.Tests.ConnectorPages
{
    // The ADAM connection page lets the wizard finish only while its wrapper reports Configured.
    public class AdamPageTests
    {
        [Theory]
        [InlineData("", true, "", false)]
        [InlineData("adam.example.local", true, "", true)]
        [InlineData("adam.example.local", false, "", false)]
        [InlineData("adam.example.local", false, "cn=admin", true)]
        public void ConfiguredNeedsServerAndAUserUnlessTheServiceAccountIsUsed(string server, bool serviceAccount, string user, bool expected)
        {
            var wrapper = new AdamWrapper(new AdamConnectionInfoHelper(new ConnectionParameterCollection()));
            var changed = new List<string>();
            wrapper.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            wrapper.Server = server;
            wrapper.UseServiceAccount = serviceAccount;
            wrapper.User = user;

            Assert.Equal(expected, wrapper.Configured);
            Assert.Equal(new[] { "Server", "Configured", "UseServiceAccount", "Configured", "User", "Configured" }, changed);
        }
    }
}
