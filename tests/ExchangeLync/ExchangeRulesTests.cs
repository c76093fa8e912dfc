using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Torritix.QuickConnect.Connectors.ExchangeConnector;
using Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.ExchangeLync
{
    /// <summary>The rules the Exchange jobs rest on: parameter conversion, command building, permissions.</summary>
    public class ExchangeRulesTests
    {
        public static IEnumerable<object[]> Conversions()
        {
            yield return new object[] { new QcAttribute("Flag", "TRUE"), "TRUE" };
            yield return new object[] { new QcAttribute("Flag", true), true };
            yield return new object[] { new QcAttribute("Count", 42), 42 };
            yield return new object[] { new QcAttribute("Size", 3000000000L), 3000000000L };
            yield return new object[] { new QcAttribute("When", new DateTime(2020, 1, 2, 3, 4, 5)), new DateTime(2020, 1, 2, 3, 4, 5) };
            yield return new object[] { new QcAttribute("Alias", (ICollection<string>)new[] { "a", "b" }), new object[] { "a", "b" } };
            yield return new object[] { new QcAttribute("Alias", QcAttributeType.String, new string[0]), null };
        }

        [Theory]
        [MemberData(nameof(Conversions))]
        public void AttributeValues_BecomeTypedParameterValues(QcAttribute attribute, object expected)
        {
            // A parameter carries one value as itself, several as an array, none as null.
            Assert.Equal(expected, ConverHelprer.ConvertArrayToObject(ConverHelprer.ConvertQCAttributeToArray(attribute)));
        }

        [Theory]
        [InlineData("Version 14.3 (Build 123.4)", ExchangeVersion.Exchange_2010)]
        [InlineData("Version 15.0 (Build 1130.7)", ExchangeVersion.Exchange_2013)]
        [InlineData("Version 8.3 (Build 83.6)", ExchangeVersion.Exchange_2007)]
        [InlineData("Version 6.5", ExchangeVersion.None)]
        [InlineData("", ExchangeVersion.None)]
        public void ServerVersion_IsReadFromTheMajorNumber(string adminDisplayVersion, ExchangeVersion expected)
        {
            Assert.Equal(expected, ExchangeServerDefinition.ParseExchangeVersion(adminDisplayVersion));
        }

        [Theory]
        [InlineData("SharedMailbox", "Shared", "Shared")]
        [InlineData("RoomMailbox", "Room", "Room")]
        [InlineData("UserMailbox", null, "Regular")]
        [InlineData("DiscoveryMailbox", "Discovery", null)]
        [InlineData("LinkedMailbox", null, null)]
        public void RecipientTypeDetails_BecomesASwitchOnCreateAndATypeOnUpdate(string details, string createSwitch, string updateType)
        {
            var input = new ECParameters { { "RecipientTypeDetails", details } };
            var create = new Command("Enable-Mailbox");
            create.Parameters.Add("RecipientTypeDetails", details);

            ECConnectorHelper.AddRecipientTypeDetailsForCreate(create, input);

            Assert.Equal(createSwitch == null ? new string[0] : new[] { createSwitch }, create.Parameters.Select(p => p.Name).ToArray());
            var update = new Command("Set-Mailbox");
            if (updateType == null)
            {
                Assert.ThrowsAny<Exception>(() => ECConnectorHelper.AddRecipientTypeDetailsForUpdate(update, input));
                return;
            }
            ECConnectorHelper.AddRecipientTypeDetailsForUpdate(update, input);
            Assert.Equal(updateType, update.Parameters.Single(p => p.Name == "Type").Value);
        }

        [Fact]
        public void LinkedCredential_IsBuiltFromLoginAndPasswordTogether()
        {
            var command = new Command("Enable-Mailbox");
            command.Parameters.Add("LinkedCredentialLogin", "FOREST\\admin");
            command.Parameters.Add("LinkedCredentialPassword", "secret");

            ECConnectorHelper.UpdateLinkedCredential(command, new ECParameters { { "LinkedCredentialLogin", "FOREST\\admin" }, { "LinkedCredentialPassword", "secret" } });

            var credential = (PSCredential)command.Parameters.Single().Value;
            Assert.Equal("FOREST\\admin", credential.UserName);
            Assert.ThrowsAny<Exception>(() => ECConnectorHelper.UpdateLinkedCredential(new Command("Enable-Mailbox"), new ECParameters { { "LinkedCredentialLogin", "FOREST\\admin" } }));
        }

        static PSObject Permission(string user, string right, object deny, object inherited)
        {
            var entry = new PSObject();
            entry.Properties.Add(new PSNoteProperty("User", user));
            entry.Properties.Add(new PSNoteProperty("AccessRights", new List<string> { right }));
            entry.Properties.Add(new PSNoteProperty("Deny", deny));
            entry.Properties.Add(new PSNoteProperty("IsInherited", inherited));
            return entry;
        }

        static Dictionary<string, object> Lists(ExchangeVersion version, params PSObject[] entries)
        {
            var rows = new Collection<PSObject>(entries);
            return PermissionHelper.GetMailboxPermissionAttributes(rows, new ECOutputContext { OutputValue = rows }, new ECInputContext(), version)
                .ToDictionary(p => p.Key, p => p.Value);
        }

        [Theory]
        [InlineData("FullAccess", false, false, "FullAccessUsers")]
        [InlineData("FullAccess", true, false, "FullAccessDenyUsers")]
        [InlineData("ReadPermission", false, true, "ReadPermissionInheritedUsers")]
        [InlineData("ChangeOwner", true, true, "ChangeOwnerDenyInheritedUsers")]
        public void Permissions_AreListedByRightDenyAndInheritance(string right, bool deny, bool inherited, string list)
        {
            var lists = Lists(ExchangeVersion.Exchange_2010, Permission("EXAMPLE\\carol", right, deny, inherited));

            Assert.Equal(new[] { list }, lists.Keys.ToArray());
            Assert.Equal(new[] { "EXAMPLE\\carol" }, (string[])lists[list]);
        }

        [Fact]
        public void Permissions_SendAsOnlyOn2007_AndAnUnreadableEntryListsNothing()
        {
            Assert.Empty(Lists(ExchangeVersion.Exchange_2010, Permission("EXAMPLE\\carol", "SendAs", false, false)));
            Assert.Contains("SendAsUsers", Lists(ExchangeVersion.Exchange_2007, Permission("EXAMPLE\\carol", "SendAs", false, false)).Keys);
            Assert.Empty(Lists(ExchangeVersion.Exchange_2010, Permission("EXAMPLE\\carol", "FullAccess", false, false), Permission("EXAMPLE\\dave", "FullAccess", "maybe", false)));
        }
    }
}
