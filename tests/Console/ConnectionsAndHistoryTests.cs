using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UI.Enums;
using Torritix.QuickConnect.UI.RunHistory;
using Xunit;

namespace Torritix.QuickConnect.Tests.Console
{
    /// <summary>
    /// Connections tab (anchor check, extension handlers), workflow rule lists and the sync
    /// history tab (run counters, result ordering).
    /// </summary>
    public class ConnectionsAndHistoryTests
    {
        [Fact]
        public void AnchorIsRequiredOnlyWhenAsked()
        {
            var connection = new Connection();

            Assert.False(ConfigurationValidator.ValidateConnection(connection, ValidationOptions.ValidateAnchor | ValidationOptions.ValidateDN).Key);
            Assert.True(ConfigurationValidator.ValidateConnection(connection, ValidationOptions.None).Key);
            Assert.False(ConfigurationValidator.ValidateConnection(null, ValidationOptions.None).Key);

            connection.UniqueIdAttributes.Add("objectGUID");
            Assert.True(ConfigurationValidator.ValidateConnection(connection, ValidationOptions.ValidateAnchor).Key);
        }

        [Theory]
        [InlineData(true, HandlingMethodsSeq.Override, HandlingMethods.Create, true)]
        [InlineData(false, HandlingMethodsSeq.Override, HandlingMethods.Create, false)]
        [InlineData(true, HandlingMethodsSeq.Pre, HandlingMethods.Create, false)]
        [InlineData(true, HandlingMethodsSeq.Override, HandlingMethods.Delete, false)]
        public void ConnectionHandlerCountsWhenEnabledAtThePointForTheMethod(bool enabled, HandlingMethodsSeq seq, HandlingMethods method, bool expected)
        {
            var connection = new Connection();
            connection.ExtensionHandlers.Add(new ConnectionExtensionHandler { IsEnabled = enabled, HandlingMethodSeq = seq, HandlingMethod = method });

            Assert.Equal(expected, ExtensionsHelper.ConnectionHasHandler(connection, HandlingMethodsSeq.Override, HandlingMethods.Create, HandlingMethods.Modify));
        }

        [Fact]
        public void ClassesAreLoadedWhenOnlyAnAttributeSchemaWasCached()
        {
            var cache = new SchemaCache();
            var connection = new Connection();
            cache.SetCachedConnectionSchemaAttributes(connection, connection.ConnectionParameters, "user", new AttributeSchemaCollection());

            ClassSchemaCollection classes;
            Assert.False(cache.TryGetCachedConnectionSchemaClasses(connection, connection.ConnectionParameters, out classes));
        }

        [Fact]
        public void RuleListEntryIsFoundByRuleType()
        {
            var rules = new List<ValueGenerationRule> { ValueGenerationRuleFactory.CreateByRuleValueRule(), null, ValueGenerationRuleFactory.CreateParentObjectRule() };

            Assert.Equal(2, ExtensionsHelper.FindIndexByRuleType(rules, ValueGenerationRuleFactory.CreateParentObjectRule()));
            Assert.Equal(0, ExtensionsHelper.FindIndexByRuleType(rules, ValueGenerationRuleFactory.CreateByRuleValueRule()));
            Assert.Equal(-1, ExtensionsHelper.FindIndexByRuleType(rules, null));
        }

        [Fact]
        public void CounterLineReadsItsSidesFromTheRunCounters()
        {
            var source = Guid.NewGuid();
            var target = Guid.NewGuid();
            var line = new SyncHistoryCountersLine("Mapped objects:", null);
            line.SourceCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.MappedObjects, source);
            line.SourceCounters.ErrorCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.AmbiguityObjects, source);
            line.TargetCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.MappedObjects, target);

            var counters = new QcCounterCollection
            {
                new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.MappedObjects, source), 7),
                new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.MappedObjects, target), 3)
            };
            line.SetCounterValues(counters);

            Assert.Equal(7, line.SourceCounters.SuccessValue);
            Assert.Null(line.SourceCounters.ErrorValue);
            Assert.Null(line.SourceCounters.WarningValue);
            Assert.Equal(3, line.TargetCounters.SuccessValue);
        }

        [Theory]
        [InlineData(SortType.Ascending, new[] { "", "alpha", "Beta" })]
        [InlineData(SortType.Descending, new[] { "Beta", "alpha", "" })]
        public void ResultsSortByColumnTextIgnoringCase(SortType direction, string[] expected)
        {
            var column = new QcPropertyPropertyDescriptor("Name");
            var rows = new List<object> { new Row("Beta"), new Row(null), new Row("alpha") };

            rows.Sort(new ItemsSorter<string>(column, direction).Compare);

            Assert.Equal(expected, rows.ConvertAll(r => ((Row)r).SourceItem ?? string.Empty).ToArray());
        }

        private class Row : IItemWithView<string>
        {
            public Row(string text)
            {
                SourceItem = text;
            }

            public QcPropertyViewCollection ItemView
            {
                get { return null; }
            }

            public string SourceItem { get; private set; }

            public object GetValue(QcPropertyDescriptor descr)
            {
                return SourceItem;
            }
        }
    }
}
