using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.QuickConnect.Connectors.LyncConnector.UI;
using Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.Connectors.TelveDex;
using Torritix.QuickConnect.UI.Connectors.TelveDex.ViewModels;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.ConnectorPages
{
    // The page models and sorting rules of the connector pages that run without a window.
    public class ConnectorPagesTests
    {
        [Fact]
        public void LyncPageModelStoresThePasswordEncryptedAndDropsEmptiedValues()
        {
            var parameters = new ConnectionParameterCollection();
            parameters.Add("AdministratorPassword", "secret");
            parameters.Add("ServiceAPIUrl", "https://lync.example.local/ocspowershell");
            var helper = new ConnectionInfoHelper(parameters);
            var changed = new List<string>();
            helper.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            helper.LyncUrl = "";
            helper.Login = "admin";

            Assert.True(parameters["AdministratorPassword"].MustBeEncrypted);
            Assert.Equal("secret", helper.Password);
            Assert.False(parameters.Contains("ServiceAPIUrl"));
            Assert.Equal("", helper.LyncUrl);
            Assert.Equal("admin", parameters["AdministratorLogin"].Value);
            // notified under the stored parameter names, which the page's bindings rely on
            Assert.Equal(new[] { "ServiceAPIUrl", "AdministratorLogin" }, changed);
        }

        [Fact]
        public void LyncPageModelCopyLeavesOutTheNamedParametersOnly()
        {
            var parameters = new ConnectionParameterCollection();
            parameters.Add("ServiceAPIUrl", "u");
            parameters.Add("AdministratorLogin", "l");

            var copy = ConnectionInfoHelper.GetCopy(parameters, "AdministratorLogin", "Missing");

            Assert.True(copy.Contains("ServiceAPIUrl"));
            Assert.False(copy.Contains("AdministratorLogin"));
            Assert.True(parameters.Contains("AdministratorLogin"));
        }

        [Fact]
        public void SchemaColumnsSortByTheirOwnFieldIgnoringCase()
        {
            var a = new AttributeSchemaDefinition("b", "Zeta") { Type = QcAttributeType.String };
            var b = new AttributeSchemaDefinition("A", "alpha") { Type = QcAttributeType.Boolean };

            Assert.True(SchemaObjectComparer.AscendingByName.Compare(a, b) > 0);
            Assert.True(SchemaObjectComparer.DescendingByName.Compare(a, b) < 0);
            Assert.True(SchemaObjectComparer.AscendingByDisplayName.Compare(a, b) > 0);
            Assert.True(SchemaObjectComparer.AscendingByType.Compare((object)a, b) > 0);
            // classes have no type column, and mixed rows keep their order
            Assert.Equal(0, SchemaObjectComparer.AscendingByType.Compare(new ClassSchemaDefinition("x", "x"), new ClassSchemaDefinition("y", "y")));
            Assert.Equal(0, SchemaObjectComparer.AscendingByName.Compare((object)a, new ClassSchemaDefinition("c", "c")));
        }

        [Fact]
        public void PasswordAttributeColumnsSortByObjectTypeOrAttribute()
        {
            var user = new PwdAttrDef { ObjectType = "User", Attribute = "zpwd" };
            var admin = new PwdAttrDef { ObjectType = "admin", Attribute = "pwd" };

            Assert.True(PwdAttrDefComparer.AscendingByObjectType.Compare((object)user, admin) > 0);
            Assert.True(PwdAttrDefComparer.DescendingByObjectType.Compare((object)user, admin) < 0);
            Assert.True(PwdAttrDefComparer.AscendingByAttribute.Compare((object)admin, user) < 0);
        }

        [Fact]
        public void ClassFilterMatchesNameOrDisplayNameAcrossPages()
        {
            var classes = Enumerable.Range(0, 23).Select(i => new ClassSchemaDefinition("cls" + i, "Person " + i))
                .Concat(new[] { new ClassSchemaDefinition("group", "Group") }).ToList();
            var vm = new ClassSelectionDialogViewModel(classes);

            Filtered(vm._searchEnumerator, () => vm.Filter = "PERSON");
            Assert.Equal(23, vm.CurrentClasses.Count);
            Filtered(vm._searchEnumerator, () => vm.Filter = "grou");
            Assert.Equal(new[] { "group" }, vm.CurrentClasses.Select(c => c.Name));
            Assert.Equal(24, vm.AllClasses.Count);
        }

        [Fact]
        public void AttributeFilterRestartsFromTheWholeSchema()
        {
            var vm = new AttributeSelectionDialogViewModel(new List<AttributeSchemaDefinition>
            {
                new AttributeSchemaDefinition("sn", "Last Name"),
                new AttributeSchemaDefinition("givenName", "First Name"),
                new AttributeSchemaDefinition("mail", "E-mail"),
            });

            Filtered(vm._searchEnumerator, () => vm.Filter = "name");
            Assert.Equal(new[] { "sn", "givenName" }, vm.CurrentSchemaAttributes.Select(a => a.Name));
            Filtered(vm._searchEnumerator, () => vm.Filter = "MAIL");
            Assert.Equal(new[] { "mail" }, vm.CurrentSchemaAttributes.Select(a => a.Name));
        }

        // The dialogs filter on a background thread; without a UI context the results come on it.
        private static void Filtered<T>(BackgroundEnumerator<T> enumerator, Action setFilter)
        {
            var finished = new ManualResetEventSlim();
            EventHandler done = (s, e) => finished.Set();
            enumerator.WorkFinished += done;
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                setFilter();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
            Assert.True(finished.Wait(5000));
            enumerator.WorkFinished -= done;
        }
    }
}
