using Torritix.QuickConnect.UI.Tabs.FindUserTab.ViewModels;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.Console
{
    /// <summary>
    /// Find user tab: which class holds the users, and which objects match the typed text.
    /// </summary>
    public class FindUserTests
    {
        [Theory]
        [InlineData(new[] { "group", "inetOrgPerson", "User" }, "User")]
        [InlineData(new[] { "group", "inetOrgPerson" }, "inetOrgPerson")]
        [InlineData(new[] { "group", "container" }, null)]
        public void UsersAreTheUserClassElseAPersonLikeOne(string[] names, string expected)
        {
            var classes = System.Array.ConvertAll(names, n => new ClassSchemaDefinition(n, n));
            var found = UserSearchControlViewModel.FindUserClass(classes);
            Assert.Equal(expected, found == null ? null : found.Name);
        }

        [Theory]
        [InlineData("smi", true)]
        [InlineData(" OU=Sales ", true)]
        [InlineData("jones", false)]
        [InlineData("  ", false)]
        public void UserMatchesByNameOrPathIgnoringCase(string filter, bool expected)
        {
            var entry = new SystemEntry { Name = "John Smith", Path = "CN=John Smith,OU=Sales,DC=example,DC=local" };
            Assert.Equal(expected, UserSearchControlViewModel.IsMatch(entry, filter));
        }
    }
}
