using System;
using System.Threading;
using Torritix.QuickConnect.Common.LongOperation;
using Xunit;

namespace Torritix.QuickConnect.Tests.Common
{
    public class LongOperationTests
    {
        [Fact]
        public void StopOnParentReachesChildAndCannotBeClearedThere()
        {
            var parent = new LongOperation();
            bool seenBefore = true, seenAfter = false;
            var child = new NoArgLongOperation(op => seenBefore = op.ShouldStop);
            child.Execute(parent);

            parent.Stop();
            child.ShouldStop = false;
            child.IF_SHOULD_STOP(() => seenAfter = true);

            Assert.False(seenBefore);
            Assert.True(seenAfter);
            Assert.True(child.ParentShouldStop);
        }

        [Fact]
        public void OperationsAreEqualByDelegateAndArgument()
        {
            Action<LongOperation> body = op => { };
            Action<LongOperation, int> withArg = (op, i) => { };

            Assert.True(new NoArgLongOperation(body).Equals(new NoArgLongOperation(body)));
            Assert.False(new NoArgLongOperation(body).Equals(new NoArgLongOperation(op => { })));
            Assert.True(new OneArgLongOperation<int>(withArg, 1).Equals(new OneArgLongOperation<int>(withArg, 1)));
            Assert.False(new OneArgLongOperation<int>(withArg, 1).Equals(new OneArgLongOperation<int>(withArg, 2)));
        }

        [Fact]
        public void ContainersTurnRegisteredActionsIntoLongOperations()
        {
            Action plain = () => { };
            Action<string> plainWithArg = s => { };
            string got = null;
            var noArg = new NoArgLongOperationContainer();
            var oneArg = new OneArgLongOperationContainer<string>();
            noArg.AddNoArgOperation(plain, op => got = "none");
            oneArg.AddOneArgOperation(plainWithArg, (s, op) => got = s);

            noArg.AsLongOperation(plain).Execute();
            Assert.Equal("none", got);
            oneArg.AsLongOperation(plainWithArg, "arg").Execute();
            Assert.Equal("arg", got);
            Assert.Throws<ArgumentException>(() => noArg.AsLongOperation(() => { }));
            Assert.Throws<ArgumentException>(() => oneArg.AsLongOperation(s => { }, "x"));
        }

        [Fact]
        public void ParallelOperationRunsEveryItem()
        {
            int runs = 0;
            var parallel = new ParallelLongOperation();
            for (int i = 0; i < 5; i++)
                parallel.AddItem(new NoArgLongOperation(op => Interlocked.Increment(ref runs)));

            parallel.Execute();

            Assert.Equal(5, runs);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ParallelOperationRethrowsOnlyWhenStopOnError(bool stopOnError)
        {
            var parallel = new ParallelLongOperation(new LongOperation[]
            {
                new NoArgLongOperation(op => { throw new InvalidOperationException("x"); }),
                new NoArgLongOperation(op => { })
            }, stopOnError);

            var error = Record.Exception(() => parallel.Execute());

            Assert.Equal(stopOnError, error is InvalidOperationException);
            Assert.Equal(stopOnError, parallel.ShouldStop);
        }

        [Fact]
        public void AsyncExecutorRunsUnderTheGivenParent()
        {
            var parent = new LongOperation();
            parent.Stop();
            bool? stopped = null;
            var result = AsyncOperationExecutor.Execute(new NoArgLongOperation(op => stopped = op.ShouldStop), parent);

            Assert.True(result.AsyncWaitHandle.WaitOne(5000));
            Assert.True(stopped);
        }

        [Fact]
        public void QueuedWorkerMergesEqualRequestsAndStopsOnClose()
        {
            var gate = new ManualResetEvent(false);
            var started = new ManualResetEvent(false);
            int runs = 0;
            var worker = new QueuedActionWorker(new NoArgLongOperation(op =>
            {
                started.Set();
                gate.WaitOne(5000);
                Interlocked.Increment(ref runs);
            }));

            worker.AppendWorkQueue();
            Assert.True(started.WaitOne(5000));
            worker.AppendWorkQueue();
            worker.AppendWorkQueue();
            Assert.Equal(1, worker.QueueLength);
            Assert.True(worker.IsActive);

            gate.Set();
            for (int i = 0; i < 100 && worker.IsActive; i++)
                Thread.Sleep(50);
            Assert.False(worker.IsActive);
            int afterQueue = runs;
            Assert.True(afterQueue >= 2);

            worker.Close();
            worker.AppendWorkQueue();
            Thread.Sleep(200);
            Assert.Equal(afterQueue, runs);
        }

        [Fact]
        public void QueuedWorkerCloseDoesNotWaitHoldingTheLock()
        {
            var gate = new ManualResetEvent(false);
            var started = new ManualResetEvent(false);
            var worker = new QueuedActionWorkerForDifferentOperation();
            var action = new NoArgLongOperation(op => { started.Set(); gate.WaitOne(5000); });
            worker.AppendWorkQueue(action);
            Assert.True(started.WaitOne(5000));
            worker.AppendWorkQueue(action);

            var closer = new Thread(() =>
            {
                lock (worker)
                {
                    gate.Set();
                    // The background loop has passed the stop check and waits for the lock.
                    Thread.Sleep(300);
                }
                worker.Close();
            }) { IsBackground = true };
            closer.Start();

            Assert.True(closer.Join(5000));
        }
    }
}
