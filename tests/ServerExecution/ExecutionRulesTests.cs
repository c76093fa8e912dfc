using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.QuickConnect.QcPasswordService.StatusManager;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.Server.Execution;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.Server.PasswordService.RequestAppliers;
using Torritix.QuickConnect.ServerCommon.Exceptions;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.ServerExecution
{
    public class ExecutionRulesTests
    {
        /// <summary>
        /// A job that runs its action, then waits for Stop when asked to block.
        /// </summary>
        private class Job : ExecutionBaseImpl
        {
            private readonly Action action;
            public readonly ManualResetEvent Stopped = new ManualResetEvent(false);
            public readonly ManualResetEvent Started = new ManualResetEvent(false);
            public Guid ItemId = Guid.NewGuid();
            public long RunId;

            public Job(Action action = null)
            {
                this.action = action;
            }

            public bool WaitForStop { get; set; }

            public override void Execute()
            {
                Started.Set();
                if (action != null) action();
                if (WaitForStop) Stopped.WaitOne(5000);
            }

            public override void Stop()
            {
                base.Stop();
                Stopped.Set();
            }

            public bool StopRequested { get { return shouldStop; } }
        }

        private class Controller : ExecutionControllerBase<Job, Job>
        {
            protected override Job CreateExecutor(Job runContext) { return runContext; }
            protected override long GetRunId(Job executor) { return executor.RunId; }
            protected override Guid GetExecutedItemId(Job executor) { return executor.ItemId; }
            protected override string GetAlreadyRunningStringError(Job executor) { return "running"; }
        }

        [Fact]
        public void TheDeprovisionMarkerIsABooleanModification()
        {
            var entry = Torritix.QuickConnect.UnifiedConnectorModel.Internal.XmlTools.CreateFromXmlString<DeprovisionConfigurationEntry>("<DeprovisionConfigurationEntry><ObjectType>user</ObjectType><DeprovisionAttr>isDeleted</DeprovisionAttr></DeprovisionConfigurationEntry>");
            var operation = new OperationBase { TargetObject = new SystemEntry { ObjectType = "user" }, OperationRequest = RequestFactory.CreateDeprovisionRequest() };

            new DeprovisionActionCalculator(new Dictionary<string, DeprovisionConfigurationEntry> { { "user", entry } }).CalcDeprovisionAction(operation);

            var marker = operation.OperationRequest.AsDeprovisionRequest().Attributes.Single();
            Assert.Equal("isDeleted", marker.Name);
            Assert.Equal(QcAttributeType.Boolean, marker.Type);
        }

        [Fact]
        public void ParallelExecutorStopsAllItemsWhenOneFailsAndRethrows()
        {
            var failure = new InvalidOperationException("boom");
            var waiting = new Job { WaitForStop = true };
            var failing = new Job(() => { waiting.Started.WaitOne(5000); throw failure; });

            var executor = new ParallelExecutor<Job>(new[] { waiting, failing });

            var thrown = Assert.Throws<InvalidOperationException>(() => executor.Execute());
            Assert.Same(failure, thrown);
            Assert.True(waiting.StopRequested);
        }

        [Fact]
        public void ControllerRunsOneRunPerItemAndRefusesStartsAfterStopAll()
        {
            var controller = new Controller();
            var first = new Job { WaitForStop = true, RunId = 1 };
            controller.StartRun(first);
            Assert.True(first.Started.WaitOne(5000));

            var sameItem = new Job { ItemId = first.ItemId, RunId = 2 };
            Assert.Throws<AlreadyRunningException>(() => controller.StartRun(sameItem));

            WaitHandle allStopped = controller.StopAllRuns();
            Assert.True(first.StopRequested);
            Assert.True(allStopped.WaitOne(5000));
            Assert.Throws<QcServiceException>(() => controller.StartRun(new Job { RunId = 3 }));
        }

        [Fact]
        public void ItemStatusEventsCountItemsAndErrorsApartAndCarrySnapshots()
        {
            var events = new List<ItemStatus<Status>>();
            var manager = new ItemStatusManager<Status>(args => events.Add(args.Status), 2, 1);

            manager.OnItem(new Status());
            manager.OnItem(new Status { ErrorMessage = "failed" });
            manager.OnItem(new Status());
            manager.OnEndProcessing();

            // One event for the error, one for the second good item, one at the end.
            Assert.Equal(3, events.Count);
            Assert.Equal(new[] { 1, 2, 2 }, events.Select(e => e.Items));
            Assert.Equal(new[] { 1, 1, 1 }, events.Select(e => e.Errors));
            Assert.Equal("failed", events[0].Item.ErrorMessage);
            Assert.True(events[2].Complete);
            Assert.Null(events[2].Item);
            Assert.False(events[1].Complete);
        }

        /// <summary>
        /// A filter that only lists anchors to exclude passes every other entry.
        /// </summary>
        [Fact]
        public void FilterWithOnlyExcludedAnchorsPassesTheOtherEntries()
        {
            var uid = new QcAttributeNameCollection { "uid" };
            var kept = new SystemEntry();
            kept.Attributes.Add(new QcAttribute("uid", "ann"));
            var excluded = new SystemEntry();
            excluded.Attributes.Add(new QcAttribute("uid", "bob"));
            var filter = new Filter();
            filter.ExplExcludeAnchors.Add(AnchorBuilder.CreateAnchor(excluded, uid));

            var calculator = new FilterCalculator(filter, new QcExtensionCommandProcessor(), uid);
            Assert.True(calculator.MeetFilter(kept));
            Assert.False(calculator.MeetFilter(excluded));
        }

        [Fact]
        public void EitherChainStopsAtTheFirstError()
        {
            bool laterStepRan = false;
            Either<string, int> result =
                from a in 1.ToEither<string, int>()
                from b in (Either<string, int>)new Left<string, int>("no value")
                from c in Step(() => laterStepRan = true)
                select a + b + c;

            string error = null;
            result.OnError(e => error = e);
            result.OnSuccess(v => Assert.True(false));
            Assert.Equal("no value", error);
            Assert.False(laterStepRan);
        }

        private static Either<string, int> Step(Action ran)
        {
            ran();
            return 1.ToEither<string, int>();
        }
    }
}
