using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using Torritix.QuickConnect.Extensions.ScriptExtension.ViewModels;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Xunit;
using ConnectionHandlerPage = Torritix.QuickConnect.UI.Tabs.ConnectionsTab.AddConnectionExtensionWizard.ViewModels.Page1_ChooseExtensionViewModel;
using StepHandlerPage = Torritix.QuickConnect.UI.Tabs.WorkflowsTab.EditStep.ViewModels.Page1_ChooseExtensionViewModel;

namespace Torritix.QuickConnect.Tests.Console
{
    /// <summary>
    /// Step handlers and the password transformation script: the console finds the script extension
    /// (037) beside itself and opens its page (FirstPage on a FirstPageViewModel of the configured
    /// extension, as GetUIPages builds it); the handler it saves carries the extension's
    /// configuration (GetConfiguration). WPF does not run here: the pages are read from their XAML
    /// and metadata, and FirstPageViewModel.Validate, which names QCMessageBox (a WPF window), can't
    /// be compiled under Mono.
    /// </summary>
    public class ExtensionHandlerTests
    {
        [Fact]
        public void ConsoleListsTheScriptExtension_AndItsPageOpensOnTheScriptTheHandlerSaves()
        {
            // LocalConfiguration's manager reads extensions.config in the console's folder; under Mono
            // without WPF, ScriptExtension's class (GetUIPages names a WPF page) sets up only after
            // the manager has loaded its assembly's types, so the code naming it comes after.
            var console = Path.Combine(Xaml.Repo, "034_TorritixQuickConnectUI", "bin", "Debug");
            var manager = new QcExtensionsManager(Path.Combine(console, QcExtensionsManager.ConfigurationFileName));
            var info = manager.GetExtensionInfos(ExtensionTargets.WorkflowStepHandler).Single();
            Assert.Equal(QcExtensionsManager.PowerShellScriptExtensionId, info.Id);
            Assert.Equal(info.Id, manager.CreatePowerShellScriptExtensionAdapter().Id);

            var command = new ExtensionCommand { Id = info.Id };
            command.Parameters.Add(new ExtensionParameter("ScriptText", "$srcObj[\"cn\"]", false));
            command.DynamicParameters.Add(new ExtensionParameter("domain", "example.local", true));
            var saved = new WorkflowStepExtensionHandler { Name = "PowerShell Script (pre)", ExtensionCommand = command }.Clone();
            EditAndSave(saved);

            var stored = saved.Clone().ExtensionCommand;
            var domain = stored.DynamicParameters.Single();
            Assert.Equal("$srcObj[\"cn\"]", stored.Parameters["ScriptText"].Value);
            Assert.Equal(("domain", "example.local", true), (domain.Name, domain.Value, domain.IsSecure));
        }

        /// <summary>The step editor's edit: adapter configured by the handler, its page, the handler's command from the adapter.</summary>
        static void EditAndSave(WorkflowStepExtensionHandler handler)
        {
            var extension = new Extensions.ScriptExtension.ScriptExtension();
            var adapter = new QcExtensionAdapter(extension);
            adapter.SetConfiguration(handler.ExtensionCommand);

            var page = new FirstPageViewModel(extension);
            Assert.Equal("$srcObj[\"cn\"]", page.ScriptText);
            Assert.Equal("domain", page.CustomParameters.Single().Name);

            // the page edits a copy: what it holds reaches the extension on Validate only
            page.ScriptText = "$dstObj";
            handler.ExtensionCommand = adapter.GetConfiguration();
        }

        [Fact]
        public void ScriptPageBindsItsViewModel()
        {
            var view = Xaml.Load("037_Torritix/src/ValbeRia/Extensions/ScriptExtension/FirstPage.xaml");
            var bindings = view.Descendants().SelectMany(e => e.Attributes()).Select(a => a.Value).Where(v => v.StartsWith("{Binding")).ToList();

            Assert.Contains(bindings, b => b.StartsWith("{Binding " + nameof(FirstPageViewModel.ScriptText) + ","));
            Assert.Equal("{Binding " + nameof(FirstPageViewModel.CustomParameters) + "}", Xaml.Attribute(view, "listCustomParameters", "ItemsSource"));
            Assert.Contains("{Binding DataContext." + nameof(FirstPageViewModel.RemoveParameterCommand) + ", ElementName=root}", bindings);

            // AddParameterCommand takes a number: 0 adds a plain parameter, any other a secret one
            var add = view.Descendants().Where(e => (string)e.Attribute("Command") == "{Binding " + nameof(FirstPageViewModel.AddParameterCommand) + "}");
            Assert.Equal(new[] { false, true }, add.Select(e => int.Parse((string)e.Attribute("CommandParameter")) != 0).OrderBy(s => s));
        }

        [Theory]
        [InlineData("034_TorritixQuickConnectUI/src/Tabs/WorkflowsTab/EditStep/Page1_ChooseExtension.xaml", nameof(StepHandlerPage.NextPage), nameof(StepHandlerPage.IsNextPageEnabled))]
        [InlineData("034_TorritixQuickConnectUI/src/Tabs/ConnectionsTab/AddConnectionExtensionWizard/Page1_ChooseExtension.xaml", nameof(ConnectionHandlerPage.NextPage), nameof(ConnectionHandlerPage.IsNextPageEnabled))]
        public void AddHandlerWizardGoesOnOnlyWithAnExtensionChosen_ToItsPages(string path, string nextPage, string nextEnabled)
        {
            var view = Xaml.Load(path);
            Assert.Equal("{Binding " + nextPage + "}", Xaml.Attribute(view, "root", "NextPage"));
            // the wizard's Next is enabled by the page's DataReady (NavigationWizard.CanExecuteNext)
            Assert.Equal("{Binding " + nextEnabled + "}", Xaml.Attribute(view, "root", "DataReady"));
        }

        [Fact]
        public void ExtensionPagesAreTheSimpleDialogPagesThatTheConsoleCastsThemTo()
        {
            // read from metadata: WPF's types do not load here
            using (var file = new PEReader(File.OpenRead(typeof(QcExtensionsManager).Assembly.Location)))
            {
                var metadata = file.GetMetadataReader();
                var page = metadata.TypeDefinitions.Select(metadata.GetTypeDefinition).Single(t => metadata.GetString(t.Name) == nameof(QcExtensionPage));
                var baseType = metadata.GetTypeReference((TypeReferenceHandle)page.BaseType);
                Assert.Equal("Torritix.QuickConnect.UnifiedConnectorModel.UI.SimpleDialogPage", metadata.GetString(baseType.Namespace) + "." + metadata.GetString(baseType.Name));
            }
        }
    }
}
