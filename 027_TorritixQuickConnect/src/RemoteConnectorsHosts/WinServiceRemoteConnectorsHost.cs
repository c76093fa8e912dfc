/*
 * Windows service that owns one QCRemoteConnectorsServerRunner while running. OnStart creates and
 * starts it, and OnStop stops it and drops the reference. A SystemException during start stops any
 * runner already created, then rethrows so that the start is reported as failed.
 */
using System.ServiceProcess;
using Torritix.QuickConnect.RemoteConnectorsServer;

namespace Torritix.QuickConnect.RemoteConnectorsHosts
{
    public partial class WinServiceRemoteConnectorsHost : ServiceBase
    {
        private QCRemoteConnectorsServerRunner qcServerRunner;

        public WinServiceRemoteConnectorsHost()
        {
            this.InitializeComponent();
        }

        protected override void OnStart( string[] args )
        {
            try
            {
                this.qcServerRunner = new QCRemoteConnectorsServerRunner();
                this.qcServerRunner.Start();
            }
            catch ( System.SystemException )
            {
                // If the constructor threw, the field can still be null, and the helper skips it.
                this.StopQuickConnectServer();
                throw;
            }
        }

        protected override void OnStop()
        {
            this.StopQuickConnectServer();
            this.ExitCode = 0;
        }

        private void StopQuickConnectServer()
        {
            if (this.qcServerRunner != null)
            {
                this.qcServerRunner.Stop();
                // Clearing the field makes a later stop call do nothing.
                this.qcServerRunner = null;
            }
        }
    }
}
