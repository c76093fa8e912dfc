using System.Collections.Generic;
using System.Diagnostics;
using Torritix.QuickConnect.EventLogging;
using Xunit;

namespace Torritix.QuickConnect.Tests.EventLogging
{
    public class QCEventLogTests
    {
        private class RecordingWriter : IEventLogWriter
        {
            public readonly List<KeyValuePair<EventInstance, object[]>> Events = new List<KeyValuePair<EventInstance, object[]>>();
            public OverflowAction Overflow;
            public string Log { get; set; }
            public string MachineName { get; set; }
            public string Source { get; set; }
            public long MaximumKilobytes { get; set; }
            public int MinimumRetentionDays { get; private set; }
            public void ModifyOverflowPolicy(OverflowAction overflowAction, int retentionDays) { Overflow = overflowAction; MinimumRetentionDays = retentionDays; }
            public void WriteEvent(EventInstance eventInstance, params object[] values) { Events.Add(new KeyValuePair<EventInstance, object[]>(eventInstance, values)); }
        }

        [Fact]
        public void FailedUpdateIsWrittenToQcLogWithDestinationBeforeSource()
        {
            var writer = new RecordingWriter();
            var eventLog = new QCEventLog(writer);

            eventLog.WriteObjectUpdateFailedEvent(CategoryIds.Ui, EventLogEntryType.Error, 42,
                "src", "s1", "user", null,
                "dst", "d1", "person", new Dictionary<string, string> { { "cn", "\n          x" } },
                "boom");

            Assert.Equal(new object[] { "QC Server", "QC", ".", 131072L, OverflowAction.OverwriteAsNeeded },
                new object[] { writer.Log, writer.Source, writer.MachineName, writer.MaximumKilobytes, writer.Overflow });
            var written = Assert.Single(writer.Events);
            Assert.Equal(10111L, written.Key.InstanceId);
            Assert.Equal((int)CategoryIds.Run, written.Key.CategoryId);
            Assert.Equal(new object[] { 42L, "dst", "d1", "person", "\n   Attributes:\n      cn\n          x", "src", "s1", "user", "-", "boom" }, written.Value);
        }

        [Fact]
        public void CaptureAgentCriticalStartErrorHasItsOwnMessageId()
        {
            var writer = new RecordingWriter();
            new QCEventLog(writer).WriteCaptureAgentServiceCriticalErrorOnServiceStartOccurredEvent(
                CategoryIds.CaptureAgentService, EventLogEntryType.Error, "6.0", "x64", "os", "svc", "err");

            Assert.Equal(10303L, Assert.Single(writer.Events).Key.InstanceId);
        }

        [Theory]
        [InlineData(EventLogEntryType.Information, 1)]
        [InlineData(EventLogEntryType.Warning, 1)]
        [InlineData(EventLogEntryType.SuccessAudit, 0)]
        public void DefaultEventLogLevelDropsAuditEntries(EventLogEntryType severity, int expectedCount)
        {
            var writer = new RecordingWriter();
            new QCEventLog(writer).WriteServiceStoppedEvent(CategoryIds.Application, severity);

            Assert.Equal(expectedCount, writer.Events.Count);
        }

        [Fact]
        public void LogProviderKeepsOneEventLog()
        {
            Assert.Same(LogProviders.QCEventLog, LogProviders.QCEventLog);
        }
    }
}
