using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.Tabs.ConnectionsTab;
using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Models;
using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels;
using Torritix.QuickConnect.UI.ToolsAndSettingsMenu.ViewModels;
using Xunit;

namespace Torritix.QuickConnect.Tests.Console
{
    /// <summary>
    /// Tools and settings (service port), the database wizard's profile password, and the
    /// connections tab's add and edit dialogs: what the user types reaches the view-model and
    /// the service call, through the bindings and handlers the views name.
    /// </summary>
    public class SettingsAndConnectionsTests
    {
        private const string Views = "034_TorritixQuickConnectUI/src/";

        [Fact]
        public void TypedPortReachesTheDialogsViewModel()
        {
            // the text box writes back what the user types, so it binds the settable string, which
            // sets the ServicePort that UIClientFactory reads after OK (its check, a WPF
            // ValidationRule, does not run here)
            var view = Xaml.Load(Views + "ToolsAndSettingsMenu/ServicePortSelectionDialog.xaml");
            Assert.Equal("{Binding ServicePortString, UpdateSourceTrigger=PropertyChanged}", Xaml.Attribute(view, "txtPort", "Text"));
            Assert.NotNull(typeof(ServicePortSelectionDialogViewModel).GetProperty("ServicePortString").GetSetMethod());

            var vm = new ServicePortSelectionDialogViewModel(new HostConfiguration(), needRestart: false);
            Assert.Equal(8080, vm.ServicePort);
            Assert.Equal("8080", vm.ServicePortString);
        }

        [Fact]
        public void ProtectedProfileAsksForThePasswordOnceChosen()
        {
            var view = Xaml.Load(Views + "Tabs/HomeTab/ConfigurateServiceDbWizard/Pages/SelectCodeFileControl.xaml");
            Assert.Equal("{Binding UseCodeFilePassword}", Xaml.Attribute(view, "codeFilePasswordBox", "IsEnabled"));

            var model = new Model();
            var vm = new SelectCodeFileViewModel(model) { CodeFileName = "profile.qcp" };
            var changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            vm.UseCodeFilePassword = true;
            Assert.Contains("UseCodeFilePassword", changed);
            Assert.False(vm.IsValid());

            // what the password box's handler sets; ReadCodeFile opens the file with it
            vm.CodeFilePassword = "secret";
            Assert.True(vm.IsValid());
            Assert.Equal("secret", model.CodeFilePassword);
        }

        [Fact]
        public void NewConnectionIsSavedWithItsNameAndRemoteSettings()
        {
            var view = Xaml.Load(Views + "Tabs/ConnectionsTab/AddConnectionPage.xaml");
            Assert.Equal("{Binding Connection.Name, UpdateSourceTrigger=PropertyChanged}", Xaml.Attribute(view, "txtConnectionName", "Text"));
            var remote = new Dictionary<string, string>
            {
                { "chkRemote", "IsChecked" }, { "txtServiceUrl", "Text" }, { "txtServicePort", "Text" },
                { "radServiceAcc", "IsChecked" }, { "radWindowsAcc", "IsChecked" }, { "txtLogin", "Text" }
            };
            foreach (var field in remote)
            {
                // each binds a property of the page's ProxyServiceParameters
                var binding = Xaml.Attribute(view, field.Key, field.Value);
                Assert.EndsWith(", ElementName=root}", binding);
                var property = binding.Substring("{Binding ProxyServiceParameters.".Length).Split(',')[0];
                Assert.NotNull(typeof(RemoteParametersHelper).GetProperty(property));
            }

            var service = new Calls<IQcService>();
            using (var data = new CreateConnectionDataContext())
            {
                // what the page's bindings set (the remote check sends the same connection)
                data.Connection.Name = "HR";
                new RemoteParametersHelper(data.Connection.RemoteAccessParameters)
                {
                    UseRemoteConnector = true, RemoteServer = "rc01", RemoteServerPort = "8090", NotUseServiceAccountForRemoteConnector = true,
                    RemoteServerLogin = @"EXAMPLE\qcsvc", RemoteServerPassword = "S3cret" // the last as the password box's handler sets it
                };

                // the wizard's Finish: ConnectionsTabViewModel.AddConnection, LocalConfiguration.Connections
                new ConnectionsManager(service.Client).SetItemData(data.Connection);
            }

            var saved = (Connection)service.Made.Single(c => c.MethodName == "SaveConnection").Args[0];
            Assert.Equal("HR", saved.Name);
            var parameters = saved.RemoteAccessParameters;
            Assert.Equal(new[] { "True", "rc01", "8090", "False", @"EXAMPLE\qcsvc", "S3cret" },
                new[] { "useRemotedConnector", "remotedServer", "remotedServerPort", "useServiceAccountForRemotedConnector", "remotedServerLogin", "remotedServerPassword" }
                .Select(n => parameters[n].Value));
        }

        [Theory]
        [InlineData("AddConnectionPage")]
        [InlineData("EditGeneralTab")]
        public void WindowsAccountTakesALoginAndAPasswordOnTheAddAndEditPages(string page)
        {
            var view = Xaml.Load(Views + "Tabs/ConnectionsTab/" + page + ".xaml");
            Assert.Equal("{Binding ProxyServiceParameters." + nameof(RemoteParametersHelper.RemoteServerLogin) + ", ElementName=root}", Xaml.Attribute(view, "txtLogin", "Text"));
            // a password box can't be bound: its handler sets RemoteServerPassword (the build checks that the page has it)
            var password = Xaml.Element(view, "pwdPassword");
            Assert.Equal("PasswordBox", password.Name.LocalName);
            Assert.Equal("pwdPassword_PasswordChanged", (string)password.Attribute("PasswordChanged"));
        }

        [Fact]
        public void EditDialogReachesTheAnchorPageAndEncryptedParametersTakeAPasswordBox()
        {
            // ConnectionEditPage.ValidateData validates the anchor page among infoControl.PagesToShow
            var edit = Xaml.Load(Views + "Tabs/ConnectionsTab/ConnectionEditPage.xaml");
            var info = Xaml.Element(edit, "infoControl");
            Assert.Equal("EditConnectionInformationTab", info.Name.LocalName);

            var page = Xaml.Load(Views + "Tabs/ConnectionsTab/DefaultConnectorUI.xaml");
            Assert.Equal("OnPasswordChanged", Xaml.Attribute(page, "pwdValue", "PasswordChanged"));
            Assert.Equal("OnTextChanged", Xaml.Attribute(page, "txtValue", "TextChanged"));
            var trigger = page.Descendants().Single(e => e.Name.LocalName == "DataTrigger");
            Assert.Equal("{Binding IsEncrypted}", (string)trigger.Attribute("Binding"));
            Assert.Equal(new[] { "txtValue:Collapsed", "pwdValue:Visible" },
                trigger.Elements().Select(s => (string)s.Attribute("TargetName") + ":" + (string)s.Attribute("Value")));
            Assert.Equal("Collapsed", Xaml.Attribute(page, "pwdValue", "Visibility"));
        }

        private class HostConfiguration : IQcServiceHostConfiguration
        {
            public int? GetNetTcpBindingPort()
            {
                return 8080;
            }

            public ServiceHostOpeningStatus ChangeNetTcpBindingPort(int? port)
            {
                throw new NotSupportedException();
            }

            public ServiceHostOpeningStatus GetServiceHostStatus()
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A service client that records the calls made on it and answers each with its type's
        /// default value.
        /// </summary>
        private class Calls<T> : RealProxy
        {
            public readonly List<IMethodCallMessage> Made = new List<IMethodCallMessage>();

            public Calls() : base(typeof(T))
            {
            }

            public T Client
            {
                get { return (T)GetTransparentProxy(); }
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                Made.Add(call);
                var type = ((MethodInfo)call.MethodBase).ReturnType;
                var result = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
