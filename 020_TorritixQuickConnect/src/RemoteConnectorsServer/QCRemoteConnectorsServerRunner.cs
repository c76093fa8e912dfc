using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.ServerCommon;
using NLog;

namespace Torritix.QuickConnect.RemoteConnectorsServer {
    public class QCRemoteConnectorsServerRunner {
        static Logger log = LogManager.GetCurrentClassLogger();
        private QCRemoteConnectorsServer qcServer;

        public void Start() {
            log.Debug("{");
            try {
                var assembly = Assembly.GetExecutingAssembly();
                var dirPath = Path.GetDirectoryName(assembly.Location);
                var directories = Directory.GetDirectories(dirPath);

                // Every subdirectory next to this assembly is added to the probing path, so
                // connector assemblies placed there can be resolved. The new domain reuses the
                // host's configuration file so that WCF and NLog settings still apply. Its base is
                // this assembly's folder, also where a service launcher runs from elsewhere.
                var domainArgs = new AppDomainSetup {
                    ApplicationBase = dirPath,
                    PrivateBinPath = string.Join(";", directories),
                    DisallowCodeDownload = true,
                    ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
                };

                var domain = AppDomain.CreateDomain("QCRemoteConnectorsServer", null, domainArgs);
                // The server is a MarshalByRefObject, so this returns a proxy and the server
                // actually runs inside the new domain.
                qcServer = (QCRemoteConnectorsServer)domain.CreateInstanceAndUnwrap(assembly.FullName, typeof(QCRemoteConnectorsServer).FullName);

                // The server is started on its own thread, so Start returns without waiting for
                // the hosts to open.
                var thread = new Thread(qcServer.Start);
                thread.Start();
            } catch(Exception exc) {
                log.ErrorException("Error!", exc);
                throw exc;
            } finally {
                log.Debug("}");
            }
        }

        /// <summary>
        /// A Stop call before Start succeeded does nothing.
        /// </summary>
        public void Stop() {
            if(qcServer != null) {
                qcServer.Stop();
            }
        }
    }
}
