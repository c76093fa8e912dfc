using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Extensions.ScriptExtension;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.ScriptExtension
{
    /// <summary>
    /// The PowerShell script extension as the server loads it (extensions.config beside the program,
    /// QcExtensionsManager) and runs it in a workflow step (Begin, one ProcessRecord per item, End,
    /// as QcExtensionCommandExecutor does), its scripts run by the stand-in of stubs/PowerShell.
    /// </summary>
    [Collection("PowerShell stand-in")]
    public class ScriptExtensionTests
    {
        sealed class Vars : IQcExtensionServices, IQcWellKnownVars, IQcCommonVars, IQcOperationVars
        {
            public readonly List<object> Written = new List<object>();
            public void WriteDebug(string text) { }
            public void WriteError(string text) { }
            public void WriteObject(object item) { Written.Add(item); }
            public void WriteVerbose(string text) { }
            public void WriteWarning(string text) { }
            public IQcWellKnownVars WellKnownVars { get { return this; } }
            public IQcCommonVars CommonVars { get { return this; } }
            public IQcOperationVars OperationVars { get { return this; } }
            public IQcPasswordServiceOperationVars PasswordServiceVars { get { return null; } }
            public IQcWorkflowVars WorkflowVars { get { return null; } }
            public SystemEntry SourceObject { get; set; }
            public SystemEntry TargetObject { get; set; }
            public QcConnection SourceConnection { get { return null; } }
            public QcConnection TargetConnection { get { return null; } }
            public ICreateRequest CreateRequest { get; set; }
            public IModifyAttributesRequest ModifyAttributesRequest { get; set; }
            public IMoveRequest MoveRequest { get; set; }
            public IRenameRequest RenameRequest { get; set; }
            public DeprovisionAction? DeprovisionAction { get; set; }
        }

        static SystemEntry Ann()
        {
            var entry = new SystemEntry();
            entry.Attributes.Add("givenName", "Ann");
            entry.Attributes.Add("sn", "Lee");
            return entry;
        }

        static IExtensionAdapter Extension(string script, params ExtensionParameter[] custom)
        {
            var command = new ExtensionCommand { Id = QcExtensionsManager.PowerShellScriptExtensionId };
            command.Parameters.Add(new ExtensionParameter("ScriptText", script, false));
            foreach (var p in custom) command.DynamicParameters.Add(p);
            return new QcExtensionsManager().CreateExtensionAdapter(command);
        }

        /// <summary>Begin, one record per Vars, End; returns what the extension wrote.</summary>
        static List<object> Run(IExtensionAdapter extension, params Vars[] records)
        {
            var written = new List<object>();
            extension.ExtensionServices = records[0];
            extension.BeginProcessing();
            foreach (var vars in records)
            {
                extension.ExtensionServices = vars;
                extension.SetPipelineConfiguration(null);
                extension.ProcessRecord();
                written.AddRange(vars.Written);
            }
            extension.EndProcessing();
            return written;
        }

        [Fact]
        public void InstalledExtension_IsListed_AndItsStepHookRunsTheScriptOnTheRequest()
        {
            var info = new QcExtensionsManager().GetExtensionInfos(ExtensionTargets.WorkflowStepHandler).Single(i => i.Id == "PowerShell script");
            Assert.Equal("PowerShell Script", info.Name);

            var request = new ProvisionRequest { ObjectType = "user" };
            var ann = Ann();
            var extension = Extension("$request[\"mail\"] = $srcObj[\"givenName\"] + \".\" + $srcObj[\"sn\"] + \"@\" + $domain\n$srcObj",
                new ExtensionParameter("domain", "example.local", false));

            var written = Run(extension, new Vars { SourceObject = ann, CreateRequest = request });

            Assert.Equal("Ann.Lee@example.local", request.Attributes.GetStringValue("mail"));
            Assert.Same(ann, Assert.Single(written));
        }

        [Theory]
        [InlineData(true, null, typeof(ProvisionRequestAdapter))]
        [InlineData(false, DeprovisionAction.Deprovision, typeof(DeprovisionRequestAdapter))]
        [InlineData(false, null, typeof(UpdateRequestAdapter))]
        public void RequestVariable_FollowsTheOperation(bool create, DeprovisionAction? action, Type adapter)
        {
            var vars = new Vars { DeprovisionAction = action, CreateRequest = create ? new ProvisionRequest() : null };
            Assert.IsType(adapter, Assert.Single(Run(Extension("$request"), vars)));
        }

        [Fact]
        public void CustomParameters_HideTheCommonVariableOfTheirName()
        {
            var written = Run(Extension("$srcObj", new ExtensionParameter("SRCOBJ", "custom", false)), new Vars { SourceObject = Ann() });
            Assert.Equal("custom", Assert.Single(written));
        }

        [Fact]
        public void Variables_LiveFromBeginToEnd_AndANewBeginForgetsThem()
        {
            var extension = Extension("$count = $count + 1\n$count");
            Assert.Equal(new object[] { 1, 2 }, Run(extension, new Vars(), new Vars()));
            Assert.Equal(new object[] { 1 }, Run(extension, new Vars()));
        }

        [Fact]
        public void AScriptThatThrows_FailsTheRecord()
        {
            var extension = Extension("throw \"no mail for \" + $srcObj[\"sn\"]");
            extension.ExtensionServices = new Vars { SourceObject = Ann() };
            extension.BeginProcessing();
            var error = Assert.Throws<ApplicationException>(() => extension.ProcessRecord());
            Assert.Equal("no mail for Lee", error.InnerException.Message);
        }

        [Fact]
        public void Configuration_KeepsTheScriptAndTheCustomParameters()
        {
            var command = Extension("$x", new ExtensionParameter("pwd", "s3cret", true)).GetConfiguration();
            Assert.Equal("$x", command.Parameters["ScriptText"].Value);
            var pwd = Assert.Single(command.DynamicParameters);
            Assert.Equal(new object[] { "pwd", "s3cret", true }, new object[] { pwd.Name, pwd.Value, pwd.IsSecure });
        }

        [Theory]
        [InlineData("$dstObj[\"mail\"] = $srcObj['cn']", "mail,cn", "mail,cn", "<Generated by script($dstObj...)>")]
        [InlineData("$srcObj[\"cn\"]", "cn", "", "<Generated by script($srcObj...)>")]
        [InlineData("$REQUEST['sn']", "", "sn", "<Generated by script($REQUES...)>")]
        [InlineData("'x'", "", "", "<Generated by script('x'...)>")]
        public void UsedAttributesAndDisplay_AreReadFromTheScriptText(string script, string source, string target, string display)
        {
            var extension = Extension(script);
            Assert.Equal(source, string.Join(",", extension.GetUsedSourceAttributes()));
            Assert.Equal(target, string.Join(",", extension.GetUsedTargetAttributes()));
            Assert.Equal(display, extension.GetDisplayView());
        }
    }
}
