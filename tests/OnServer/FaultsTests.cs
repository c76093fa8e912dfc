using System;
using System.Diagnostics;
using System.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>Faults of the running server's hosts (022 NetTcpBindingCustomizer, 029 SimpleErrorHandler).</summary>
    [Collection(RunningServer.Name)]
    public class FaultsTests
    {
        /// <summary>IQcService.GetConnectionById, from a client that sends the id as any text.</summary>
        [ServiceContract(Name = "IQcService", Namespace = "QuickConnect", SessionMode = SessionMode.Required)]
        public interface IQcServiceByTextId
        {
            [OperationContract]
            Connection GetConnectionById(string id);
        }

        public FaultsTests(RunningServer server) { }

        [Fact]
        public void ARequestWhoseParametersTheServerCannotReadFailsAtOnceWithTheServersFault()
        {
            var watch = Stopwatch.StartNew();
            var fault = Assert.Throws<FaultException>(() => RunningServer.Call(() =>
            {
                var factory = new ChannelFactory<IQcServiceByTextId>(new NetTcpBinding { SendTimeout = TimeSpan.FromSeconds(40) },
                    "net.tcp://localhost:8733/Torritix.QuickConnect.Server/QcService");
                try { factory.CreateChannel().GetConnectionById("not a guid"); }
                finally { factory.Abort(); }
            }));

            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), watch.Elapsed.ToString());
            // the fault of the hosts' error handler (029 SimpleErrorHandler), with the reading error as its reason
            Assert.Equal("Sender", fault.Code.Name);
            Assert.Contains("'not a guid'", fault.Message);
        }
    }
}
