using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.Common.Tools;
using Xunit;

namespace Torritix.QuickConnect.Tests.Common
{
    public class ToolsTests
    {
        [Fact]
        public void AppConfigHelperWritesAndReadsBackSettings()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"netTcpBindingPort\" value=\"Default\"/><add key=\"eventLogLevel\" value=\"x\"/></appSettings></configuration>");
            try
            {
                var helper = AppConfigHelper.CreateAppConfigHelperForConfigFile(path);
                Assert.Null(helper.ReadNetTcpBindingPort());
                Assert.Equal(7, helper.ReadEventLogLevel());

                Assert.True(helper.WriteEventLogLevel(3));
                helper.WriteNetTcpBindingPortConfig(8733);

                var reread = AppConfigHelper.CreateAppConfigHelperForConfigFile(path);
                Assert.Equal(3, reread.ReadEventLogLevel());
                Assert.Equal(8733, reread.ReadNetTcpBindingPort());

                reread.WriteNetTcpBindingPortConfig(null);
                Assert.Null(helper.ReadNetTcpBindingPort());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CopyOnWriteSwapsInANewInstanceWithTheSameComparer()
        {
            var dict = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase) { { "a", 1 } };
            var before = dict;

            int old;
            Assert.True(CopyOnWrite.SetValue(ref dict, "A", 2, out old));
            Assert.Equal(1, old);
            Assert.NotSame(before, dict);
            Assert.Equal(1, before["a"]);
            Assert.Equal(2, dict["a"]);

            var beforeFailure = dict;
            Assert.Throws<ArgumentException>(() => CopyOnWrite.Add(ref dict, "a", 3));
            Assert.Same(beforeFailure, dict);
        }

        [Fact]
        public void DataContractCopyIsDeep()
        {
            var source = new List<string> { "x" };
            var copy = DataContractSerializationTools.Copy(source);
            source.Add("y");
            Assert.Equal(new[] { "x" }, copy);
            Assert.Null(DataContractSerializationTools.Serialize<List<string>>(null));
        }

        [Fact]
        public void ExceptionUtilsReportsOrConvertsFailures()
        {
            Exception seen = null;
            Assert.False(ExceptionUtils.TryExecute(() => { throw new InvalidOperationException(); }, e => { seen = e; throw e; }));
            Assert.IsType<InvalidOperationException>(seen);

            var ex = Assert.Throws<ApplicationException>(() =>
                ExceptionUtils.Execute<int, ApplicationException>(() => { throw new IOException("io"); }, e => new ApplicationException("wrapped", e)));
            Assert.IsType<IOException>(ex.InnerException);
        }
    
        [Fact]
        public void SimpleTimerRearmsAfterAFailingAction()
        {
            var runs = new CountdownEvent(3);
            var timer = new SimpleTimer(() => { runs.Signal(); throw new InvalidOperationException(); }, TimeSpan.FromMilliseconds(20));
            timer.Start();
            try
            {
                Assert.True(runs.Wait(5000));
            }
            finally
            {
                timer.Close();
            }
        }

        [Fact]
        public void SimpleTimerRunsAgainWhenStartedAfterStop()
        {
            var ran = new ManualResetEvent(false);
            var timer = new SimpleTimer(() => ran.Set(), TimeSpan.FromMilliseconds(300), false);
            timer.Start();
            timer.Stop();
            timer.Start();
            try
            {
                Assert.True(ran.WaitOne(5000));
            }
            finally
            {
                timer.Close();
            }
        }

        [Fact]
        public void QueuedCommandsRunInOrderOnTheWorkerThread()
        {
            var done = new CountdownEvent(3);
            var seen = new List<int>();
            using (var executor = new QueuedAsyncCommandExecutor<int>(i => { seen.Add(i); done.Signal(); }))
            {
                for (int i = 1; i <= 3; i++)
                    executor.AddCommand(i);
                Assert.True(done.Wait(5000));
            }
            Assert.Equal(new[] { 1, 2, 3 }, seen);
        }
    }
}
