using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Xunit;

namespace Torritix.QuickConnect.Tests.UICommon
{
    public class MvvmTests
    {
        private class FieldsViewModel : ViewModelBase
        {
            private bool _modified;

            public bool Modified
            {
                get { return _modified; }
                set { _modified = value; Notify("Modified"); }
            }

            public void Fail(string property, ValidationErrorMessage message)
            {
                SetError(property, message);
            }
        }

        [Fact]
        public void SetErrorMarksFieldInvalidUntilCleared()
        {
            var vm = new FieldsViewModel();
            var raised = new List<string>();
            vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            vm.Fail("Port", new ValidationErrorMessage("Wrong port", "Port must be a number"));
            vm.Fail("Server", new ValidationErrorMessage("Wrong server", "Server is empty"));

            Assert.Equal("Port must be a number", vm["Port"]);
            Assert.Null(vm["Name"]);
            Assert.Equal("Wrong port\r\nPort must be a number\r\n&&\r\nWrong server\r\nServer is empty", vm.Error);
            Assert.Equal(new[] { "Errors", "Error", "Item[]" }, raised.GetRange(0, 3));

            vm.Fail("Port", null);
            vm.Fail("Server", null);
            Assert.Null(vm["Port"]);
            Assert.Null(vm.Error);
        }

        [Fact]
        public void SetErrorWithoutPropertyNameIsIgnored()
        {
            var vm = new FieldsViewModel();
            bool raised = false;
            vm.PropertyChanged += (s, e) => raised = true;

            vm.Fail("", new ValidationErrorMessage("h", "m"));

            Assert.Empty(vm.Errors);
            Assert.False(raised);
        }

        [Fact]
        public void PropertyObserverCallsOnlyTheChangedPropertysHandler()
        {
            var vm = new FieldsViewModel();
            var calls = new List<string>();
            var observer = new PropertyObserver<FieldsViewModel>(vm)
                .RegisterHandler(m => m.Modified, m => calls.Add("Modified=" + m.Modified))
                .RegisterHandler("Errors", m => calls.Add("Errors"));

            vm.Modified = true;
            Assert.Equal(new[] { "Modified=True" }, calls);

            vm.Notify(null);
            Assert.Equal(3, calls.Count);
            Assert.Contains("Errors", calls);
        }

        [Fact]
        public void ObservableKeyedCollectionFindsByKeyAndReportsChanges()
        {
            var items = new ObservableKeyedCollection<Guid, Tuple<Guid, string>>(t => t.Item1);
            var changes = new List<NotifyCollectionChangedEventArgs>();
            items.CollectionChanged += (s, e) => changes.Add(e);
            var first = Tuple.Create(Guid.NewGuid(), "first");
            var second = Tuple.Create(Guid.NewGuid(), "second");

            items.Add(first);
            items.Insert(0, second);
            items.Remove(first.Item1);

            Assert.True(items.Contains(second.Item1));
            Assert.False(items.Contains(first.Item1));
            Assert.Same(second, items[second.Item1]);
            Assert.Equal(NotifyCollectionChangedAction.Add, changes[1].Action);
            Assert.Equal(0, changes[1].NewStartingIndex);
            Assert.Equal(NotifyCollectionChangedAction.Remove, changes[2].Action);
            Assert.Equal(1, changes[2].OldStartingIndex);
        }

        // Without a context the items are handed on in the worker thread, in order.
        private static void WithoutSyncContext(Action action)
        {
            SynchronizationContext old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try { action(); }
            finally { SynchronizationContext.SetSynchronizationContext(old); }
        }

        [Fact]
        public void BackgroundEnumeratorHandsOnEveryItemThenFinishes()
        {
            var enumerator = new BackgroundEnumerator<int>();
            var seen = new List<int>();
            var finished = new ManualResetEventSlim();
            enumerator.WorkFinished += (s, e) => finished.Set();

            WithoutSyncContext(() => enumerator.StartEnumerate(new[] { 1, 2, 3 }, seen.Add));

            Assert.True(finished.Wait(5000));
            Assert.Equal(new[] { 1, 2, 3 }, seen);
        }

        private static IEnumerable<int> Gated(ManualResetEventSlim firstTaken, ManualResetEventSlim gate, ManualResetEventSlim ended, bool fail)
        {
            try
            {
                yield return 1;
                firstTaken.Set();
                gate.Wait(5000);
                if (fail)
                {
                    throw new InvalidOperationException("source broke");
                }
                yield return 2;
            }
            finally
            {
                ended.Set();
            }
        }

        [Fact]
        public void BackgroundEnumeratorStopDropsTheRestAndDoesNotFinish()
        {
            var enumerator = new BackgroundEnumerator<int>();
            var seen = new List<int>();
            bool finished = false;
            enumerator.WorkFinished += (s, e) => finished = true;
            ManualResetEventSlim taken = new ManualResetEventSlim(), gate = new ManualResetEventSlim(), ended = new ManualResetEventSlim();

            WithoutSyncContext(() => enumerator.StartEnumerate(Gated(taken, gate, ended, false), seen.Add));
            Assert.True(taken.Wait(5000));
            enumerator.Stop();
            gate.Set();

            Assert.True(ended.Wait(5000));
            Assert.Equal(new[] { 1 }, seen);
            Assert.False(finished);
        }

        [Fact]
        public void BackgroundEnumeratorFinishesWhenTheSourceFails()
        {
            var enumerator = new BackgroundEnumerator<int>();
            var seen = new List<int>();
            var finished = new ManualResetEventSlim();
            enumerator.WorkFinished += (s, e) => finished.Set();
            ManualResetEventSlim taken = new ManualResetEventSlim(), gate = new ManualResetEventSlim(true), ended = new ManualResetEventSlim();

            WithoutSyncContext(() => enumerator.StartEnumerate(Gated(taken, gate, ended, true), seen.Add));

            Assert.True(finished.Wait(5000));
            Assert.Equal(new[] { 1 }, seen);
        }
    }
}
