using System;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>The script extension (037) as the running server installs it (extensions.config beside the host program) and runs it.</summary>
    [Collection(RunningServer.Name)]
    public class ScriptExtensionTests
    {
        private readonly RunningServer server;

        public ScriptExtensionTests(RunningServer server) { this.server = server; }

        [Fact]
        public void TheServerListsTheScriptExtension_ForStepsAndValueRules()
        {
            ExtensionInfo[] extensions = RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return client.Client.EnumerateExtensions(); });

            var script = Assert.Single(extensions, e => e.Id == QcExtensionsManager.PowerShellScriptExtensionId);
            Assert.Equal(ExtensionTargets.ValueGenerationRule | ExtensionTargets.WorkflowStepHandler, script.ExtensionUsage);
        }

        /// <summary>A connection of the AD connector to the directory stand-in (slapd).</summary>
        private static Connection Directory(string name)
        {
            var connection = new Connection(Guid.NewGuid()) { Name = name, ConnectorId = "AdConnector" };
            string[] parameters = { "bindOptions", "DomainController", "domainController", "127.0.0.1", "user", "cn=admin,dc=example,dc=local", "use-service-account", "false", "ssl-options", "None" };
            for (int i = 0; i < parameters.Length; i += 2)
                connection.ConnectionParameters.Add(parameters[i], parameters[i + 1], false);
            connection.ConnectionParameters.Add("password", "secret", true);
            return connection;
        }

        [Fact]
        public void AStepHandler_RunsItsScript_WhenTheServerRunsTheWorkflow()
        {
            string tag = Guid.NewGuid().ToString("N");
            Connection source = Directory("script source " + tag), target = Directory("script target " + tag);
            var pair = new LinkedConnectionsPair(source.Id, target.Id);
            var types = pair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(source.Id, target.Id, "user", "user", out _);
            var workflow = new Workflow { Name = "script workflow " + tag };
            var step = new WorkflowStep
            {
                Name = "step", SourceConnectionId = source.Id, TargetConnectionId = target.Id, SourceObjectType = "user", TargetObjectType = "user",
                LinkedConnectionsPairId = pair.Id, LinkedObjectTypesPairId = types.Id, StepSyncSettings = SyncSettingsFactory.CreateUpdateSyncSettings(),
            };
            var command = new ExtensionCommand { Id = QcExtensionsManager.PowerShellScriptExtensionId };
            command.Parameters.Add(new ExtensionParameter("ScriptText", "$log.Info(\"step hook \" + $tag + \": \" + $srcConnection.Name + \" -> \" + $dstConnection.Name)", false));
            command.DynamicParameters.Add(new ExtensionParameter("tag", tag, false));
            // a Pre handler runs first in a test-mode run, before the step imports
            step.ExtensionHandlers.Add(new WorkflowStepExtensionHandler { Name = "pre", HandlingMethodSeq = HandlingMethodsSeq.Pre, ExtensionCommand = command });
            workflow.Steps.Add(step);

            long runId = RunningServer.Call(() =>
            {
                using (var client = server.Clients.CreateQcServiceClient())
                {
                    client.Client.SaveConnection(source);
                    client.Client.SaveConnection(target);
                    client.Client.SaveLinkedConnectionsPair(pair);
                    client.Client.SaveWorkflow(workflow);
                    return client.Client.StartWorkflowRun(workflow.Id, null, false);
                }
            });
            QcWorkflowRunSummary run = null;
            for (int i = 0; i < 120 && (run == null || !run.IsFinished); i++, Thread.Sleep(500))
                run = RunningServer.Call(() => server.Clients.GetQCSyncHistoryManager().GetWorkflowRunSummary(runId));

            // the script's $log is the extension's logger, written to the server's log file
            string log = Path.Combine(Path.GetDirectoryName(server.ServerExe), "logs", "QuickConnectServer.log"), line;
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                line = reader.ReadToEnd().Split('\n').FirstOrDefault(l => l.Contains("step hook " + tag));
            Assert.True(line != null, run == null ? "no run" : run.Status + " " + run.IsFinished + " " + run.ErrorMessage);
            Assert.EndsWith(": script source " + tag + " -> script target " + tag, line.TrimEnd());
        }
    }
}
