using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.RunHistory;
using Torritix.QuickConnect.UI.Tabs.FindUserTab.ViewModels;
using Torritix.QuickConnect.UI.Tabs.PasswordSyncTab.ViewModels;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.Console
{
    /// <summary>
    /// Run counters (details, manual mapping and undo start from a counter value), the licences
    /// dialog, the found users of the Find user tab and the password sync rules list: what the views
    /// bind is what the view-models hold, and the rules the jobs rest on.
    /// </summary>
    public class HistoryLicencesAndFindTests
    {
        private const string Ui = "034_TorritixQuickConnectUI/src/";

        [Fact]
        public void CounterValuesOpenTheirCountersDetailsWhereverRunsAreListed()
        {
            var template = Xaml.Load(Ui + "App.xaml").Descendants().Single(e => e.Name.LocalName == "DataTemplate" && (string)e.Attribute("DataType") == "{x:Type rh:RunHistoryItemEntry}");
            var setter = template.Descendants().Single(e => e.Name.LocalName == "Setter" && (string)e.Attribute("Property") == "Command");
            Assert.Equal("Owner.ShowCounterDetailsCommand", Path((string)setter.Attribute("Value")));

            var buttons = template.Descendants().Where(e => e.Name.LocalName == "Button").ToList();
            Assert.Equal(6, buttons.Count);
            foreach (var button in buttons)
            {
                // each value hands its own counter's descriptor to the command
                var value = Path((string)button.Attribute("Content"));
                Assert.Equal(value.Replace("Value", "CounterDescriptor"), Path((string)button.Attribute("CommandParameter")));
                Assert.True(Resolves(typeof(SyncHistoryCountersLine), value));
            }

            // the history page and the run panels list their entries with that template
            foreach (var view in new[] { "Tabs/SyncHistoryTab/RunCountersPage.xaml", "Tabs/MappingTab/MappingPairPage.xaml", "Tabs/WorkflowsTab/WorkflowPage.xaml" })
            {
                var list = Xaml.Load(Ui + view).Descendants().Single(e => e.Name.LocalName == "ItemsControl" && new[] { "RunHistoryItems", "LogItems" }.Contains(Path((string)e.Attribute("ItemsSource"))));
                Assert.Empty(list.Elements());
                Assert.Null(list.Attribute("ItemTemplate"));
            }
        }

        [Fact]
        public void MappingRunLinesBelongToTheirEntryAndNameTheCountersThatEditModeMapsAndUndoes()
        {
            var left = Guid.NewGuid();
            var right = Guid.NewGuid();
            var entry = new MappingRunItemEntry { LeftConnectionId = left, RightConnectionId = right };
            entry.SetCounterValues(new QcCounterCollection { new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.NotMappedObjects, left), 4) }, ExecutionMode.TestMode);

            Assert.All(entry.CounterLines, line => Assert.Same(entry, line.Owner));
            // SearchListFactory opens manual mapping for NotMappedObjects and undo for ObjectsToMap in edit mode
            var notMapped = entry.CounterLines.Single(l => l.Caption == "Not mapped objects:");
            Assert.Equal(new ObjectsCounterDescriptor(QcCounterType.NotMappedObjects, left), notMapped.SourceCounters.SuccessCounterDescriptor);
            Assert.Equal(4, notMapped.SourceCounters.SuccessValue);
            Assert.Null(notMapped.TargetCounters.SuccessValue);
            var toMap = entry.CounterLines.Single(l => l.Caption == "Objects to map:");
            Assert.Equal(new ObjectsCounterDescriptor(QcCounterType.ObjectsToMap, right), toMap.TargetCounters.SuccessCounterDescriptor);
        }

        [Fact]
        public void LicencesShowTheImportedObjectFiguresAndUpdateIsWired()
        {
            var view = Xaml.Load(Ui + "LicenseDialog.xaml");
            var columns = view.Descendants().Where(e => e.Name.LocalName == "GridViewColumn").Select(e => Path((string)e.Attribute("DisplayMemberBinding"))).ToList();

            Assert.All(columns, path => Assert.True(Resolves(typeof(ConnectionLicenseInformation), path), path));
            Assert.Equal(typeof(ImportedObjectsStats).GetProperties().Select(p => "ImportedObjects." + p.Name).OrderBy(p => p),
                         columns.Where(c => c.StartsWith("ImportedObjects.")).OrderBy(p => p));
            Assert.Equal("btnUpdate_Click", Xaml.Attribute(view, "btnUpdate", "Click"));
        }

        [Fact]
        public void AFoundUserGoesToTheStepsThatTakeItFromItsConnection()
        {
            var view = Xaml.Load(Ui + "Tabs/FindUserTab/UserSearchControl.xaml");
            var click = view.Descendants().Single(e => e.Name.LocalName == "MouseBinding");
            Assert.Equal("UserClickCommand", Path((string)click.Attribute("Command")));
            Assert.Equal("{Binding SelectedItem, ElementName=listUsers}", (string)click.Attribute("CommandParameter"));

            var hr = Guid.NewGuid();
            var steps = new[]
            {
                new WorkflowStep { Name = "Provision", SourceConnectionId = hr, SourceObjectType = "user" },
                new WorkflowStep { Name = "Other class", SourceConnectionId = hr, SourceObjectType = "group" },
                new WorkflowStep { Name = "Other connection", SourceConnectionId = Guid.NewGuid(), SourceObjectType = "user" },
                new WorkflowStep { Name = "Update", SourceConnectionId = hr, SourceObjectType = "User" },
            };
            Assert.Equal(new[] { "Provision", "Update" }, UserSearchControlViewModel.StepsTakingObject(steps, hr, "user").Select(s => s.Name));

            Assert.Equal("Step 1: Provision: CN=Jo,OU=Sales", UserSearchControlViewModel.DescribeMapping(steps[0], new SystemEntry { Path = "CN=Jo,OU=Sales" }));
            Assert.Equal("Step 1: Provision: not mapped", UserSearchControlViewModel.DescribeMapping(steps[0], null));
        }

        [Fact]
        public void PasswordSyncRulesShowTheirObjectTypes()
        {
            var list = Xaml.Element(Xaml.Load(Ui + "Tabs/PasswordSyncTab/PasswordSyncTab.xaml"), "listRules");
            var shown = list.Descendants().Where(e => e.Name.LocalName == "Run").Select(e => Path((string)e.Attribute("Text"))).ToList();

            Assert.Equal(new[] { "Rule.SourceObjectType", "Rule.TargetObjectType" }, shown);
            Assert.All(shown, path => Assert.True(Resolves(typeof(PassSyncRuleItem), path)));
        }

        /// <summary>The path of a "{Binding Path, ...}" markup.</summary>
        private static string Path(string binding)
        {
            var match = Regex.Match(binding ?? string.Empty, @"^\{Binding\s+(?:Path=)?([^,}\s]+)");
            return match.Success ? match.Groups[1].Value : null;
        }

        private static bool Resolves(Type type, string path)
        {
            foreach (var name in path.Split('.'))
            {
                var property = type.GetProperty(name);
                if (property == null)
                {
                    return false;
                }
                type = property.PropertyType;
            }
            return true;
        }
    }
}
